/*
 * Holds a platform's unit spawn points and the units placed on it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace rentevik.circle.hero
{
    public class Platform : MonoBehaviour
    {
        public Transform[] unitLocations;


        public List<Unit> units = new List<Unit>();
    }
}
