/*
 * Popup that presents a skin. Show sets the big icon and drops it from one screen height above
 * into place with a slight overshoot. It also grows the glow after a 0.1 s delay and plays a
 * sound. Update keeps the glow turning at 10 degrees per second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace rentevik.circle.hero
{
    public class NewSkinMenu : MonoBehaviour
    {
        public Image glow;
        public Image icon;
        public static NewSkinMenu instance;
        public GameConfig gameConfig;

        private void Awake()
        {
            instance = this;
            
            // Hiding in Awake makes the popup start closed and keeps Player.IsActiveInterface from
            // treating it as open.
            Hide();
        }

        public void Show(int index)
        {
            icon.sprite = gameConfig.skins.bigIcon[index];
            
            gameObject.SetActive(true);
            glow.transform.localScale = Vector3.zero;
            glow.transform.DOScale(Vector3.one, 0.3f).SetDelay(0.1f);

            icon.GetComponent<RectTransform>().anchoredPosition = Vector2.up * Screen.height;
            icon.GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutBack, 1.02f);
            
            SoundManager.instance.PlayNewHero();
        }

        private void Update()
        {
            glow.transform.rotation = Quaternion.Euler(0, 0, 10 * Time.deltaTime) * glow.transform.rotation;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
