/*
 * Per-unit state fields that other code reads and writes. The component adds itself to the shared
 * UnitSet while enabled. On disable it removes itself and kills tweens on its transform. The units
 * asset must be assigned before the object is enabled.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace rentevik.circle.hero
{
    public class Unit : MonoBehaviour
    {
        public Location location;
        public int direction = 1;
        public float distance;
        public bool isMage;
        public bool isFireball;
        public GameObject fireball;
        public float mageTimer;
        public bool isFire;
        public bool isDestroyd;
        public bool canMove = true;
        public UnitSet units;
        private void OnEnable()
        {
            units.Add(this);
        }

        private void OnDisable()
        {
            units.Remove(this);
            transform.DOKill();
        }
    }
}
