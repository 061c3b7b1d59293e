/*
 * Level-complete banner. On Start it shows the intro message or the number of the level just
 * passed, and slides the label in from 300 units above. It then waits 2 s in the intro or 0.5 s
 * otherwise, and loads scene 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;

namespace rentevik.circle.hero
{
    public class NextLevelMenu : MonoBehaviour
    {

        public Text finishLabel;

        void Start()
        {
            if (Player.instance.isIntro)
            {
                finishLabel.text = "Save The Princess!!!";
            }
            else
            {
                // level is 0-based here because Finish only saves the increment. For example,
                // level 0 shows "Level 1 Passed".
                finishLabel.text = "Level " + (Player.instance.level + 1) + " Passed";
            }
            DOTween.Sequence()
                .Append(finishLabel.transform.DOMoveY(finishLabel.transform.position.y + 300, 0.8f).From())
                .AppendInterval(Player.instance.isIntro ? 2 : 0.5f)
                .AppendCallback(() =>
                {
                    SceneManager.LoadSceneAsync(0);
                });
        }
    }
}
