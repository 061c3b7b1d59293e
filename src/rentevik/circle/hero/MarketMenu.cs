/*
 * Builds the skin shop. On Start it creates 12 coin-priced buttons and 8 level-locked buttons
 * under tabRoot in a grid four columns wide, and places the selector on the saved skin.
 * UpdateCoinData and UpdateLevelData switch a button between two looks: a grey locked look showing
 * the price or required level, and the unlocked icon. If the button is the saved skin, they also
 * slide the selector onto it. SkinButtonCoins calls back into this script after a purchase or
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace rentevik.circle.hero
{
    public class MarketMenu : MonoBehaviour
    {
        public static MarketMenu instance;
        
        public GameConfig gameConfig;

        public GameObject skinCoinPrefab;
        public GameObject skinLevelPrefab;

        public Transform tabRoot;
        
        public RectTransform selector;

        private void Awake()
        {
            instance = this;
        }

        void Start()
        {
            // The saved skin defaults to 0 when none is stored.
            int activeIndex = PlayerPrefs.GetInt("skin");
            
            // Cell i sits at x = (i % 4) * 55 - 80 and y = -(i / 4) * 55 + 135. For example, index
            // 5 lands at (-25, 80).
            for (int index = 0; index < 12; index++)
            {
                // The price array must cover indexes 0–19, and the prefab needs SkinButtonCoins,
                // RectTransform and children named icon, current and coin.
                var skinCoin = Instantiate(skinCoinPrefab, tabRoot);
                skinCoin.GetComponent<SkinButtonCoins>().index = index;
                skinCoin.GetComponent<SkinButtonCoins>().price = gameConfig.skins.price[index];
                var rectTransform = skinCoin.GetComponent<RectTransform>();
                rectTransform.anchoredPosition = new Vector2((index % 4) * 55 - 80, -(index / 4) * 55 + 135);
                if (activeIndex == index)
                {
                    selector.anchoredPosition = rectTransform.anchoredPosition;
                }

                UpdateCoinData(skinCoin, index);
            }

            // The level grid keeps the row numbering but uses a 105 offset, so it sits 30 units
            // lower than the coin grid. For example, index 12 is in row 3 and lands at (-80, -60).
            for (int index = 12; index < 20; index++)
            {
                var skinLevel = Instantiate(skinLevelPrefab, tabRoot);
                skinLevel.GetComponent<SkinButtonLevels>().index = index;
                skinLevel.GetComponent<SkinButtonLevels>().price = gameConfig.skins.price[index];
                var rectTransform = skinLevel.GetComponent<RectTransform>();
                rectTransform.anchoredPosition = new Vector2((index % 4) * 55 - 80, -(index / 4) * 55 + 105);
                if (activeIndex == index)
                {
                    selector.anchoredPosition = rectTransform.anchoredPosition;
                }

                UpdateLevelData(skinLevel, index);
            }
        }

        public void UpdateCoinData(GameObject skinCoin, int i)
        {
            // Index 0 counts as owned even without a purchased flag. Any other index is locked
            // until "purchased" + i is set.
            if (PlayerPrefs.GetInt("purchased" + i, 0) == 0 && i != 0)
            {
                skinCoin.transform.Find("icon").GetComponent<Image>().sprite = gameConfig.skins.grey[i];
                skinCoin.transform.Find("current").GetComponent<Text>().text = "" + gameConfig.skins.price[i];
                skinCoin.transform.Find("coin").gameObject.SetActive(true);
            }
            else
            {
                skinCoin.transform.Find("icon").GetComponent<Image>().sprite = gameConfig.skins.icon[i];
                skinCoin.transform.Find("current").gameObject.SetActive(false);
                skinCoin.transform.Find("coin").gameObject.SetActive(false);
            }

            if (PlayerPrefs.GetInt("skin") == i)
            {
                // Slides the selector over 0.5 s. During Start the selector has already been
                // placed here, so the tween does not visibly move it.
                selector.DOAnchorPos(skinCoin.GetComponent<RectTransform>().anchoredPosition, 0.5f);
            }
        }

        public void UpdateLevelData(GameObject skinLevel, int i)
        {
            // For these buttons price holds a level number, and the skin stays locked while
            // Player.level is below it.
            if (Player.instance.level < gameConfig.skins.price[i])
            {
                skinLevel.transform.Find("icon").GetComponent<Image>().sprite = gameConfig.skins.grey[i];
                skinLevel.transform.Find("current").GetComponent<Text>().text = "" + gameConfig.skins.price[i];
                skinLevel.transform.Find("level").gameObject.SetActive(true);
            }
            else
            {
                skinLevel.transform.Find("icon").GetComponent<Image>().sprite = gameConfig.skins.icon[i];
                skinLevel.transform.Find("current").gameObject.SetActive(false);
                skinLevel.transform.Find("level").gameObject.SetActive(false);
            }

            if (PlayerPrefs.GetInt("skin") == i)
            {
                selector.DOAnchorPos(skinLevel.GetComponent<RectTransform>().anchoredPosition, 0.5f);
            }
        }

        public void SetSkin(int index)
        {
        }
    }
}
