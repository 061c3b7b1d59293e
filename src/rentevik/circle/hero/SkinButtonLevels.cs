using UnityEngine;

namespace rentevik.circle.hero
{
    public class SkinButtonLevels : MonoBehaviour
    {
        public int index;
        public int price;

        /// <summary>
        /// price holds the level the skin needs; once reached, the skin is equipped.
        /// </summary>
        public void Purchase()
        {
            if (Player.instance.level >= price)
            {
                Player.instance.SetSkin(index);
                MarketMenu.instance.SetSkin(index);
                MarketMenu.instance.UpdateLevelData(gameObject, index);
            }
        }
    }
}
