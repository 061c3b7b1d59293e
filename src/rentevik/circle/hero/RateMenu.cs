using UnityEngine;

namespace rentevik.circle.hero
{
    /// <summary>
    /// Asks for a store rating; while open it pauses play.
    /// </summary>
    public class RateMenu : MonoBehaviour
    {
        public static RateMenu instance;

        public string storeUrl = "market://details?id=rentevik.circle.hero";

        private void Awake()
        {
            instance = this;

            Hide();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens the store page and remembers it, so the level-10 prompt is not shown.
        /// </summary>
        public void Rate()
        {
            Application.OpenURL(storeUrl);
            PlayerPrefs.SetInt("rate", 1);
            Hide();
        }
    }
}
