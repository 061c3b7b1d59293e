/*
 * Awake stores the latest instance statically; Mute and Unmute only set the mute flag on the
 * assigned source.
 */
using UnityEngine;

namespace rentevik.circle.hero
{
    public class Music : MonoBehaviour
    {
        public static Music instance;

        public AudioSource source;

        private void Awake()
        {
            instance = this;
        }

        public void Mute()
        {
            source.mute = true;
        }

        public void Unmute()
        {
            source.mute = false;
        }
    }
}
