/*
 * Shop button for a coin skin. An owned skin, or index 0, is simply selected and its button
 * refreshed. Otherwise, if the player has at least price coins, the coins are deducted and saved,
 * the skin is marked purchased and selected, the button refreshes, and the new-skin popup opens.
 * With too few coins nothing happens.
 */
using UnityEngine;

namespace rentevik.circle.hero
{
    public class SkinButtonCoins : MonoBehaviour
    {
        public int index;
        public int price;

        public void Purchase()
        {
            if (PlayerPrefs.GetInt("purchased" + index, 0) == 1 || index == 0)
            {
                Player.instance.SetSkin(index);
                MarketMenu.instance.SetSkin(index);
                MarketMenu.instance.UpdateCoinData(gameObject, index);   
            }
            else
            {
                if (Player.instance.coins >= price)
                {
                    Player.instance.coins -= price;
                    Player.instance.UpdateCoins();
                    PlayerPrefs.SetInt("purchased" + index, 1);
                    Player.instance.SetSkin(index);
                    MarketMenu.instance.SetSkin(index);
                    MarketMenu.instance.UpdateCoinData(gameObject, index);
                    MainMenu.instance.ShowNewSkin(index);
                }
            }
        }
    }
}
