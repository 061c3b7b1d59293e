/*
 * Game-over panel. It shows the rewarded-video button only while a rewarded ad can be shown. After
 * a rewarded ad completes, it revives the player and hides itself.
 */
using UnityEngine;

namespace rentevik.circle.hero
{
    public class GameOverMenu : MonoBehaviour
    {
        public GameObject video;

        void Start()
        {

        }

        void Update()
        {
            video.SetActive(AdsAnaliticsManager.instance.CanShowRewarded());
        }

        public void Revive()
        {
            if (AdsAnaliticsManager.instance.CanShowRewarded())
            {
                // The panel stays open until the ad callback runs, so a skipped or failed ad
                // leaves the player dead.
                AdsAnaliticsManager.instance.ShowRewarded(() =>
                {
                    Player.instance.Revive();
                    gameObject.SetActive(false);
                });
            }
        }
    }
}
