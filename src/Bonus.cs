using UnityEngine;

public enum BonusType
{
    Multiplier,
    Sparks
}

/// <summary>
/// Marks a pickup. bonusType selects a multiplier or a sparks effect.
/// </summary>
public class Bonus : MonoBehaviour
{
    public BonusType bonusType;
}
