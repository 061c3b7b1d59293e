/*
 * Main menu controller, reached through a static instance. It switches between the main and
 * settings panels and opens and closes the shop. It stores the sound and music switches in
 * PlayerPrefs and applies them to SoundManager and Music. Start replays the saved switches, which
 * default to on, so the icons and audio match the stored values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using DG.Tweening.Plugins.Options;

namespace rentevik.circle.hero
{
    public class MainMenu : MonoBehaviour
    {

        public static MainMenu instance;
        public GameObject mainPanel;
        public GameObject settingsPanel;

        public GameObject shopPanel;

        public GameObject soundOn;
        public GameObject soundOff;

        public GameObject musicOn;
        public GameObject musicOff;

        public GameObject noAds;

        private void Awake()
        {
            // Set in Awake so that Player.Start and SkinButtonCoins can call ShowNewSkin during
            // their own Start or on a click.
            instance = this;
            // no_ads defaults to 0, so the no-ads button is shown until that key holds a nonzero
            // value.
            noAds.SetActive(PlayerPrefs.GetInt("no_ads") == 0);
        }

        void Start()
        {
            if (PlayerPrefs.GetInt("sound", 1) == 1)
            {
                SoundOn();
            }
            else
            {
                SoundOff();
            }

            if (PlayerPrefs.GetInt("music", 1) == 1)
            {
                MusicOn();
            }
            else
            {
                MusicOff();
            }

        }

        public void SettongsOn()
        {
            mainPanel.SetActive(false);
            settingsPanel.SetActive(true);
        }

        public void SettongsOff()
        {
            mainPanel.SetActive(true);
            settingsPanel.SetActive(false);
        }

        /// <summary>
        /// Each toggle swaps the two icons, saves 1 or 0 and sets the audio state, so calling it
        /// twice has no extra effect.
        /// </summary>
        public void SoundOn()
        {
            soundOff.SetActive(false);
            soundOn.SetActive(true);
            PlayerPrefs.SetInt("sound", 1);
            SoundManager.instance.mute = false;
        }

        public void SoundOff()
        {
            soundOff.SetActive(true);
            soundOn.SetActive(false);
            PlayerPrefs.SetInt("sound", 0);
            SoundManager.instance.mute = true;
        }

        public void MusicOn()
        {
            musicOff.SetActive(false);
            musicOn.SetActive(true);
            PlayerPrefs.SetInt("music", 1);
            Music.instance.Unmute();
        }

        public void MusicOff()
        {
            musicOff.SetActive(true);
            musicOn.SetActive(false);
            PlayerPrefs.SetInt("music", 0);
            Music.instance.Mute();
        }

        public void ShowShop()
        {
            shopPanel.SetActive(true);
        }

        public void HideShop()
        {
            shopPanel.SetActive(false);
        }

        /// <summary>
        /// Forwards to NewSkinMenu, which needs its instance set by its own Awake.
        /// </summary>
        public void ShowNewSkin(int index)
        {
            NewSkinMenu.instance.Show(index);
        }
        
        /// <summary>
        /// Adds 1000 coins and saves the new total through UpdateCoins.
        /// </summary>
        public void DebugCoins()
        {
            Player.instance.coins += 1000;
            Player.instance.UpdateCoins();
        }
    }
}
