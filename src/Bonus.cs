using UnityEngine;

public enum BonusType
{
    Multiplier,
    Sparks,
    Speed,
    Armor,
    Coin,
    Time
}

/// <summary>
/// Marks a pickup. bonusType selects its effect: speed smashes, an armor shield, a coin or extra
/// time on a bonus level.
/// </summary>
public class Bonus : MonoBehaviour
{
    public BonusType bonusType;
}
