/*
 * Builds scene 0 in code whenever the host loads it; Register hands Build to the host as the
 * scene's builder. Make creates each object inactive and adds its components. A parentless object
 * is recorded in roots; a child is switched on at once but stays inactive in the hierarchy until
 * its root wakes. Build fills GameConfig through BuildConfig and its prefab helpers. It then
 * creates the managers, canvas menus, tower and player and cross-links their fields. Its last loop
 * activates the roots in creation order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rentevik.circle.hero;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene 0 as the Unity scene would hold it, built in code with blank placeholders for art.
/// Each root is built inactive and woken once its fields are set; prefabs stay under an inactive
/// holder, so they never wake.
/// </summary>
public static class Scene0
{
    /// <summary>
    /// Shared by every helper during one Build; Build clears it first, so a reload does not
    /// re-activate objects from an earlier build.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// The parent of every prefab; Build drops it from roots, so it is never activated.
    /// </summary>
    static Transform holder;

    public static void Register()
    {
        EngineHost.RegisterScene(0, Build);
    }

    static GameObject Make(string name, Transform parent, params Type[] types)
    {
        // RectTransform is the only type handed to the constructor; every other component is added
        // after the object is switched off and parented.
        var gameObject = new GameObject(name, types.Where(t => t == typeof(RectTransform)).ToArray());
        // The object is switched off before any component is added, so no component wakes before
        // its fields are set.
        gameObject.SetActive(false);
        // With false, the child keeps its local position instead of its world position.
        gameObject.transform.SetParent(parent, false);
        foreach (Type type in types.Where(t => t != typeof(RectTransform)))
        {
            gameObject.AddComponent(type);
        }

        if (parent == null)
        {
            roots.Add(gameObject);
        }
        else
        {
            // A child may be switched on here because its root is still inactive. A child of the
            // holder stays inactive in the hierarchy for good.
            gameObject.SetActive(true);
        }

        return gameObject;
    }

    static T Make<T>(string name, Transform parent, params Type[] types) where T : Component
    {
        // T is put first, so it is added before the extra types; for example, Player comes before
        // Animator, MeshFilter and the rest.
        return Make(name, parent, types.Prepend(typeof(T)).ToArray()).GetComponent<T>();
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
    }

    /// <summary>
    /// Switches a child back off so it stays hidden after its root wakes; it returns the object so
    /// a field can be assigned in the same line.
    /// </summary>
    static GameObject Hidden(GameObject gameObject)
    {
        gameObject.SetActive(false);
        return gameObject;
    }

    static T[] Blank<T>(int count, string name) where T : UnityEngine.Object, new()
    {
        // Names run from 0, so Blank<AudioClip>(4, "platform") gives platform0 to platform3.
        return Enumerable.Range(0, count).Select(i => new T { name = name + i }).ToArray();
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    public static void Build()
    {
        roots.Clear();
        holder = Make("Prefabs", null).transform;
        // The holder is created as a root and removed from roots again, so the final loop skips it
        // and the prefabs under it never wake.
        roots.Remove(holder.gameObject);
        var unitSet = ScriptableObject.CreateInstance<UnitSet>();
        var decalSet = ScriptableObject.CreateInstance<DecalSet>();
        var levelMaterial = new Material { name = "level" };
        // The config and its prefabs are built before the scene objects that reference them.
        GameConfig config = BuildConfig(unitSet, levelMaterial);

        Make<Camera>("Main Camera", null).transform.position = new Vector3(0, 5, -10);
        Make<EventSystem>("EventSystem", null);

        var sound = Make<SoundManager>("SoundManager", null, typeof(AudioSource));
        sound.source = sound.GetComponent<AudioSource>();
        sound.newHero = Clip("new_hero");
        sound.fireBall = Clip("fireball");
        // Four platform clips; SoundManager.PlayPlatform plays the last one for any streak of 3 or
        // more.
        sound.platforms = Blank<AudioClip>(4, "platform");
        sound.openCage = Clip("open_cage");
        sound.bonusSpeed = Clip("bonus_speed");
        sound.bonusShield = Clip("bonus_shield");
        sound.bonusCoin = Clip("bonus_coin");
        sound.death = Clip("death");
        sound.shieldLost = Clip("shield_lost");
        sound.shieldPlatform = Clip("shield_platform");
        sound.jump = Clip("jump");
        var music = Make<Music>("Music", null, typeof(AudioSource));
        music.source = music.GetComponent<AudioSource>();
        Make<AdsAnaliticsManager>("AdsAnaliticsManager", null);

        Transform canvas = Make("Canvas", null, typeof(RectTransform)).transform;
        Transform hud = Make("Hud", canvas, typeof(RectTransform)).transform;
        GameObject normalView = Make("NormalView", hud, typeof(RectTransform));
        GameObject timerView = Make("TimerView", hud, typeof(RectTransform));
        var scoreIncome = Ui<Text>("ScoreIncome", hud);
        // Kept hidden as a template; the player receives it as scoreIncomeTemplate.
        Hidden(scoreIncome.gameObject);

        var menu = Make<MainMenu>("Menu", canvas, typeof(RectTransform));
        menu.mainPanel = Make("MainPanel", menu.transform, typeof(RectTransform));
        // The settings panel starts hidden, while the main panel under the same menu starts
        // visible.
        menu.settingsPanel = Hidden(Make("SettingsPanel", menu.transform, typeof(RectTransform)));
        menu.soundOn = Make("SoundOn", menu.settingsPanel.transform, typeof(RectTransform));
        menu.soundOff = Make("SoundOff", menu.settingsPanel.transform, typeof(RectTransform));
        menu.musicOn = Make("MusicOn", menu.settingsPanel.transform, typeof(RectTransform));
        menu.musicOff = Make("MusicOff", menu.settingsPanel.transform, typeof(RectTransform));
        menu.noAds = Make("NoAds", menu.mainPanel.transform, typeof(RectTransform));

        var market = Make<MarketMenu>("Shop", canvas, typeof(RectTransform));
        // The shop starts hidden, and the main menu reaches it through shopPanel.
        Hidden(market.gameObject);
        menu.shopPanel = market.gameObject;
        market.gameConfig = config;
        market.tabRoot = Make("Tabs", market.transform, typeof(RectTransform)).transform;
        market.selector = (RectTransform)Make("Selector", market.transform, typeof(RectTransform)).transform;
        // Both skin button prefabs sit under the holder, so they never wake themselves.
        market.skinCoinPrefab = SkinButton(typeof(SkinButtonCoins));
        market.skinLevelPrefab = SkinButton(typeof(SkinButtonLevels));

        var newSkin = Make<NewSkinMenu>("NewSkin", canvas, typeof(RectTransform));
        newSkin.gameConfig = config;
        newSkin.glow = Ui<Image>("Glow", newSkin.transform);
        newSkin.icon = Ui<Image>("Icon", newSkin.transform);
        Make<RateMenu>("Rate", canvas, typeof(RectTransform));
        var gameOver = Make<GameOverMenu>("GameOver", canvas, typeof(RectTransform));
        gameOver.video = Make("Video", gameOver.transform, typeof(RectTransform));
        var finish = Make<NextLevelMenu>("Finish", canvas, typeof(RectTransform));
        finish.finishLabel = Ui<Text>("Label", finish.transform);

        // The level is a child of the tower, so turning the tower turns the level with it.
        var cilinder = Make<MainCilinder>("Cilinder", null);
        cilinder.menu = menu.gameObject;
        var level = Make<Level>("Level", cilinder.transform);
        level.gameConfig = config;
        level.fill = (RectTransform)Make("Fill", hud, typeof(RectTransform)).transform;
        // The fill starts 180 wide, which State shows as "180/180".
        level.fill.sizeDelta = new Vector2(180, 10);
        level.percentLabel = Ui<Text>("Percent", hud);
        level.units = unitSet;
        level.decals = decalSet;
        level.speedMaterial = new Material { name = "speed" };
        level.rowMaterial = new Material { name = "row" };
        level.speedParticles = Particles("SpeedParticles");
        level.rowParticles = Particles("RowParticles");
        // The cage prefab carries both End and Cage, which is why Touch must tell the two apart.
        level.cagePrefab = Make("Cage", holder, typeof(End), typeof(Cage), typeof(Collider));
        var cageUnit = Make<CageUnit>("CageUnit", holder);
        cageUnit.bubble = Make("Bubble", cageUnit.transform);
        Make("Body", cageUnit.transform, typeof(MeshFilter), typeof(MeshRenderer));
        level.cageUnitPrefab = cageUnit.gameObject;

        var player = Make<Player>("Player", null, typeof(Animator), typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody), typeof(Collider));
        player.transform.position = new Vector3(0, 1, -1.5f);
        // Gravity is off and the collider is a trigger, so the hero stays put until game code
        // moves it. Contacts reach it through Touch's OnTriggerEnter message.
        player.GetComponent<Rigidbody>().useGravity = false;
        player.GetComponent<Collider>().isTrigger = true;
        level.player = player.transform;
        player.gameConfig = config;
        player.scoreLabel = Ui<Text>("Score", normalView.transform);
        player.bestLabel = Ui<Text>("Best", hud);
        player.currentLevelLabel = Ui<Text>("CurrentLevel", hud);
        player.nextLevelLabel = Ui<Text>("NextLevel", hud);
        player.coinsLabel = Ui<Text>("Coins", hud);
        player.scoreIncomeTemplate = scoreIncome;
        player.normalView = normalView;
        player.timerView = timerView;
        player.timerFill = Ui<Image>("TimerFill", timerView.transform);
        player.timerText = Ui<Text>("TimerText", timerView.transform);
        // Finish and GameOver were made under the canvas and are hidden now. They are stored on
        // the player so game code can show them later.
        player.finishMenu = Hidden(finish.gameObject);
        player.GameOverMenu = Hidden(gameOver.gameObject);
        player.shield = Hidden(Make("Shield", player.transform, typeof(MeshFilter), typeof(MeshRenderer)));
        player.tail = Hidden(Make("Tail", player.transform));
        player.death = Hidden(Make("Death", player.transform));
        // Unlike the shield, tail and death children, the bubble stays visible when the player
        // wakes.
        player.bubble = Make("Bubble", player.transform);
        var decal = Make<Decal>("Decal", holder, typeof(MeshRenderer));
        decal.decals = decalSet;
        player.decalPrefab = decal.gameObject;
        player.levelMaterial = levelMaterial;
        player.splatMaterial = new Material { name = "splat" };

        // Roots wake in creation order: camera, EventSystem, SoundManager, Music,
        // AdsAnaliticsManager, Canvas, Cilinder, then Player. Each Awake therefore runs after
        // every field is assigned.
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    static GameConfig BuildConfig(UnitSet unitSet, Material levelMaterial)
    {
        var config = ScriptableObject.CreateInstance<GameConfig>();
        // With the prices below, skin 5 costs 250 coins, skin 11 costs 550 coins, skin 12 holds 10
        // and skin 19 holds 80.
        config.skins = new UnitsConfig
        {
            mesh = Blank<Mesh>(20, "skin"),
            material = Blank<Material>(20, "skin"),
            icon = Blank<Sprite>(20, "icon"),
            bigIcon = Blank<Sprite>(20, "big_icon"),
            grey = Blank<Sprite>(20, "grey"),
            // Skin 0 is free, 1 to 11 cost coins, 12 to 19 need the level after each cage level.
            price = Enumerable.Range(0, 20).Select(i => i < 12 ? i * 50 : (i - 11) * 10).ToArray()
        };
        // Three theme textures and three splat textures.
        config.levelConfig = new LevelConfig { themes = Blank<Texture2D>(3, "theme"), splatColors = Blank<Texture2D>(3, "splat") };

        // The fireball is a Unit that is also a Trap, so touching it counts as a trap hit.
        var fireball = Make<Unit>("Fireball", holder, typeof(Trap), typeof(Collider));
        fireball.units = unitSet;
        fireball.isFireball = true;
        // Units are Patrol at index 0 without a fireball and Mage at index 1 with one; unitChances
        // below follow the same order.
        config.units = new[] { UnitPrefab("Patrol", unitSet, null), UnitPrefab("Mage", unitSet, fireball.gameObject) };
        // The bonus order is Speed, Armor, Coin, Time, which is why bonusCoin is index 2 and why
        // bonusChances and bonusLimits follow this order.
        config.bonuses = new[] { BonusType.Speed, BonusType.Armor, BonusType.Coin, BonusType.Time }.Select(BonusPrefab).ToArray();
        config.bonusCoin = config.bonuses[2];
        // Each limit belongs to the bonus at the same index: 3 for speed and armor, -1 for coin
        // and time.
        config.bonusLimits = new[] { 3, 3, -1, -1 };
        config.tubes = new[] { Make("Tube", holder) };
        config.walls = new[] { Make("Wall", holder) };
        config.platformEnd = Make("End", holder, typeof(End), typeof(Collider));
        // Platform0 has no traps, and Platform1 has traps on segments 0 to 5.
        config.platforms = new[] { PlatformPrefab("Platform0", levelMaterial, 0), PlatformPrefab("Platform1", levelMaterial, 6) };
        // Each set pairs two indexes into platforms with an angle between them.
        config.platformSets = new[]
        {
            new PlatformSet { first = 0, second = 1, angle = 45 },
            new PlatformSet { first = 1, second = 0, angle = 90 }
        };
        // Time bonuses get chance 0 here; only the third level, the one marked isBonus, gives them
        // 2.
        LevelChances plain = Chances(new float[0], new float[] { 1, 1, 3, 0 }, false);
        LevelChances units = Chances(new float[] { 2, 1 }, new float[] { 1, 1, 3, 0 }, false);
        // Levels 0 and 1 are plain, level 2 is the bonus level, and level 3 adds units weighted 2
        // Patrol to 1 Mage; introLevel is the same object as levels[3].
        config.levels = new[] { plain, plain, Chances(new float[0], new float[] { 1, 1, 3, 2 }, true), units };
        config.introLevel = units;
        return config;
    }

    static LevelChances Chances(float[] unitChances, float[] bonusChances, bool isBonus)
    {
        // platformChances follows config.platforms, so Platform0 is weighted 2 against Platform1's
        // 1; both platform sets are weighted equally.
        return new LevelChances
        {
            platformChances = new float[] { 2, 1 },
            platformSetChances = new float[] { 1, 1 },
            unitChances = unitChances,
            bonusChances = bonusChances,
            isBonus = isBonus
        };
    }

    static GameObject UnitPrefab(string name, UnitSet unitSet, GameObject fireball)
    {
        var unit = Make<Unit>(name, holder);
        unit.units = unitSet;
        // A unit counts as a mage exactly when it gets a fireball prefab.
        unit.isMage = fireball != null;
        unit.fireball = fireball;
        Make("Body", unit.transform, typeof(Animator));
        return unit.gameObject;
    }

    static GameObject BonusPrefab(BonusType type)
    {
        // Every bonus prefab carries Bonus, a Collider and rotate; only the coin also gets Coin
        // below.
        GameObject bonus = Make(type.ToString(), holder, typeof(Bonus), typeof(Collider), typeof(rotate));
        bonus.GetComponent<Bonus>().bonusType = type;
        // The collider is a trigger, so the hero passes through the bonus.
        bonus.GetComponent<Collider>().isTrigger = true;
        if (type == BonusType.Coin)
        {
            bonus.AddComponent<Coin>();
        }

        return bonus;
    }

    /// <summary>
    /// 24 segments round the ring, the first traps of them deadly and every other trap high,
    /// then two unit spawn points.
    /// </summary>
    static GameObject PlatformPrefab(string name, Material material, int traps)
    {
        // The ring has 24 segments, 15 degrees apart at radius 1.5; segment 6, for example, sits
        // at 90 degrees, at local position (1.5, 0, 0).
        var platform = Make<Platform>(name, holder);
        for (int i = 0; i < 24; i++)
        {
            GameObject segment = Make("Segment" + i, platform.transform, typeof(MeshRenderer), typeof(MeshFilter), typeof(Collider), typeof(Fireable));
            // Layer 9 is what Touch's "platform" looks for.
            segment.layer = 9;
            segment.transform.localPosition = Quaternion.Euler(0, i * 15, 0) * Vector3.forward * 1.5f;
            segment.transform.localRotation = Quaternion.Euler(0, i * 15, 0);
            segment.GetComponent<MeshRenderer>().sharedMaterial = material;
            segment.GetComponent<Collider>().isTrigger = true;
            if (i < traps)
            {
                // Only the first traps segments are deadly, and the odd ones among them are high:
                // with traps = 6, segments 1, 3 and 5 are high and 0, 2 and 4 are not.
                segment.AddComponent<Trap>().isHigh = i % 2 == 1;
            }
        }

        platform.unitLocations = new[] { 90f, 60f }.Select((distance, i) =>
        {
            var location = Make<Location>("Location" + i, platform.transform);
            location.distance = distance;
            // Location i sits at 90 + 120 * i degrees, so the first is at 90 with distance 90 and
            // the second at 210 with distance 60, both raised 0.3.
            location.transform.localPosition = Quaternion.Euler(0, 90 + i * 120, 0) * Vector3.forward * 1.5f + Vector3.up * 0.3f;
            return location.transform;
        }).ToArray();
        return platform.gameObject;
    }

    static GameObject SkinButton(Type type)
    {
        // The button root carries a RectTransform and the given button type, with icon, current,
        // coin and level children below it.
        GameObject button = Make(type.Name, holder, typeof(RectTransform), type);
        Ui<Image>("icon", button.transform);
        Ui<Text>("current", button.transform);
        Make("coin", button.transform, typeof(RectTransform));
        Make("level", button.transform, typeof(RectTransform));
        return button;
    }

    static GameObject Particles(string name)
    {
        // Each particle prefab pairs a ParticleSystem with SparksExecutioner and sits under the
        // holder.
        return Make(name, holder, typeof(ParticleSystem), typeof(SparksExecutioner));
    }
}
