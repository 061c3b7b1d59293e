/*
 * Adds itself to the shared decal set while enabled and removes itself when disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace rentevik.circle.hero
{
    public class Decal : MonoBehaviour
    {
        public DecalSet decals;

        private void OnEnable()
        {
            decals.Add(this);
        }

        private void OnDisable()
        {
            decals.Remove(this);
        }
    }
}
