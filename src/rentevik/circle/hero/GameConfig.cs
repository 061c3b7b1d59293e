/*
 * Holds the game's content, assigned in the editor: skin meshes, materials, icons and prices,
 * level textures, prefabs for units, bonuses, tubes, walls and platforms, and the per-level weight
 * tables. GetLevel chooses which weight table a level uses. While the player is in the intro it
 * returns the intro table. Level numbers past the end of the array reuse the last table.
 */
using UnityEngine;

namespace rentevik.circle.hero
{
    [System.Serializable]
    public class PlatformSet
    {
        public int first;
        public int second;
        public float angle;
    }

    /// <summary>
    /// One level's weights, each array parallel to its GameConfig list; isBonus marks a timed
    /// bonus level.
    /// </summary>
    [System.Serializable]
    public class LevelChances
    {
        public float[] platformChances;
        public float[] platformSetChances;
        public float[] unitChances;
        public float[] bonusChances;
        public bool isBonus;
    }
    
    [System.Serializable]
    public class UnitsConfig
    {
        public Mesh[] mesh;
        public Material[] material;
        public Sprite[] icon;
        public Sprite[] bigIcon;
        public Sprite[] grey;
        /// <summary>
        /// For indexes 0–11 MarketMenu and SkinButtonCoins treat this as a coin cost. For indexes
        /// 12–19 MarketMenu treats it as the player level needed to unlock the skin.
        /// </summary>
        public int[] price;
    }

    [System.Serializable]
    public class LevelConfig
    {
        public Texture2D[] themes;
        public Texture2D[] splatColors;
    }

    [CreateAssetMenu]
    public class GameConfig : ScriptableObject
    {
        public UnitsConfig skins;
        public LevelConfig levelConfig;
        
        public GameObject[] units;

        public GameObject[] bonuses;
        public GameObject bonusCoin;
        public int[] bonusLimits;
        
        public GameObject[] tubes;
        public GameObject[] walls;
        public GameObject platformEnd;
        
        public GameObject[] platforms;
        public PlatformSet[] platformSets;

        public LevelChances[] levels;

        public LevelChances introLevel;

        public LevelChances GetLevel(int level)
        {
            // The intro check runs first, so during the intro the level number is ignored and
            // Player.instance must already exist.
            if (Player.instance.isIntro)
            {
                return introLevel;
            }
            
            // levels needs at least one entry, because Length - 1 is read here. For example, with
            // 10 entries, level 15 returns levels[9].
            if (level >= levels.Length)
            {
                return levels[levels.Length - 1];
            }
            return levels[level];
        }
    }
}
