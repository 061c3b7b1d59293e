using UnityEngine;

namespace rentevik.circle.hero
{
    /// <summary>
    /// A unit spawn point on a platform; distance is the arc in degrees a unit walks before it
    /// turns.
    /// </summary>
    public class Location : MonoBehaviour
    {
        public float distance;
    }
}
