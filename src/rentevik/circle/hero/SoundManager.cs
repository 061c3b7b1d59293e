/*
 * Awake stores the latest instance in a static field for callers. Every effect except the fireball
 * goes through Play, which checks mute before PlayOneShot on the shared source. The fireball
 * checks mute itself and plays at a world position instead.
 */
using UnityEngine;

namespace rentevik.circle.hero
{
    /// <summary>
    /// Plays the game's sound effects through one source; nothing plays while mute is set.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        public static SoundManager instance;

        public bool mute;

        public AudioSource source;

        public AudioClip newHero;
        public AudioClip fireBall;
        public AudioClip[] platforms;
        public AudioClip openCage;
        public AudioClip bonusSpeed;
        public AudioClip bonusShield;
        public AudioClip bonusCoin;
        public AudioClip death;
        public AudioClip shieldLost;
        public AudioClip shieldPlatform;
        public AudioClip jump;

        private void Awake()
        {
            instance = this;
        }

        void Play(AudioClip clip)
        {
            // With mute set, the call does nothing; the clip is not queued for later.
            if (!mute)
            {
                source.PlayOneShot(clip);
            }
        }

        public void PlayNewHero()
        {
            Play(newHero);
        }

        public void PlayFireBall(Vector3 position)
        {
            if (!mute)
            {
                // PlayClipAtPoint plays through a temporary source at that position, not through
                // source, so settings on source do not apply to the fireball.
                AudioSource.PlayClipAtPoint(fireBall, position);
            }
        }

        /// <summary>
        /// Each streak length has its clip; longer streaks play the last one.
        /// </summary>
        public void PlayPlatform(int inRow)
        {
            // With the four clips Scene0 assigns, inRow 2 plays clip 2, while inRow 3 and inRow 7
            // both play clip 3.
            Play(platforms[inRow < platforms.Length ? inRow : platforms.Length - 1]);
        }

        public void PlayOpenCage()
        {
            Play(openCage);
        }

        public void PlayBonusSpeed()
        {
            Play(bonusSpeed);
        }

        public void PlayBonusShield()
        {
            Play(bonusShield);
        }

        public void PlayBonusCoin()
        {
            Play(bonusCoin);
        }

        public void PlayDeath()
        {
            Play(death);
        }

        public void PlayShieldLost()
        {
            Play(shieldLost);
        }

        public void PlayShieldPlatform()
        {
            Play(shieldPlatform);
        }

        public void PlayJump()
        {
            Play(jump);
        }
    }
}
