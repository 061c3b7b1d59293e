using UnityEngine;

namespace rentevik.circle.hero
{
    /// <summary>
    /// Marks a deadly platform piece or a fireball. Losing a shield on a high trap turns the tower
    /// away.
    /// </summary>
    public class Trap : MonoBehaviour
    {
        public bool isHigh;
    }
}
