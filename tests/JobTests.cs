/*
 * Each fact loads scene 0 through GameTest.Play at a chosen level and set of PlayerPrefs, drives
 * the game with Commands calls for frames, touches, drags and button clicks, and then checks what
 * a player would see: labels, open menus, sound, analytics and ad lines in the engine log, and
 * values saved to PlayerPrefs. Load resets EngineHost and MoPubAndroid and seeds Random with 7
 * before every load, so row counts and unit kinds come out the same on each run. The tests share
 * static engine state, which is why the assembly turns off parallel test runs.
 */
using System.Linq;
using ch.sycoforge.Decal;
using rentevik.circle.hero;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test a job of shared/JOBS.md, played as the example plays it.
/// </summary>
public class JobTests : GameTest
{
    [Fact]
    public void LevelBuildsRowsUnitsBonusesAndCage()
    {
        // The pairs passed to Play are written after intro and level, so freedom29=1 is already
        // saved when the scene loads.
        Play(29, ("freedom29", 1));
        Platform[] rows = Level.instance.GetComponentsInChildren<Platform>();
        Assert.Equal(32, rows.Length);
        Assert.Equal("Platform0", rows[0].name);
        // Rows are 2.4 apart, starting at 0.1 and falling to -2.3 for the next row.
        Assert.Equal(0.1f, rows[0].transform.position.y, 3);
        Assert.Equal(-2.3f, rows[1].transform.position.y, 3);
        // Row 31 sits at 0.1 - 31 * 2.4 = -74.3, so the end that has no Cage lies one more gap
        // below, at -76.7.
        Assert.Equal(-76.7f, All<End>().Single(e => e.GetComponent<Cage>() == null).transform.position.y, 3);
        // Only the top row is left empty; every later row carries exactly one unit, and both mages
        // and non-mages must appear among them.
        Assert.Empty(rows[0].units);
        Assert.All(rows.Skip(1), r => Assert.Single(r.units));
        Assert.Contains(rows.Skip(1), r => r.units[0].isMage);
        Assert.Contains(rows.Skip(1), r => !r.units[0].isMage);
        Assert.NotEmpty(All<Bonus>());
        Assert.Single(All<Cage>());
        // The caged unit's mesh must be the very object stored at skin index 14, not a copy.
        Assert.Same(Config.skins.mesh[14], All<CageUnit>().Single().GetComponentInChildren<MeshFilter>().sharedMesh);
    }

    [Fact]
    public void DragTurnsTowerAndHidesMenu()
    {
        Play();
        // A drag of 108 px, a tenth of the 1080 px screen width, must turn the tower to -40
        // degrees, read by TowerAngle as atan2 of the forward vector's x over z.
        Commands.Drag(108);
        Assert.Equal(-40, TowerAngle, 1);
        Assert.True(Hero.rotation < 0);
        Assert.False(Open<MainMenu>());
    }

    [Fact]
    public void HeroFallsAndBouncesOffPlatform()
    {
        Play();
        // The camera is sampled once the hero drops below 0.5, and it must keep moving down while
        // the hero falls.
        FramesUntil(() => Hero.transform.position.y < 0.5f);
        float camera = Camera.main.transform.position.y;
        Commands.Frames(5);
        Assert.True(Camera.main.transform.position.y < camera);
        // A bounce sets the speed to between -5 and -4.5, plays exactly one jump sound and leaves
        // exactly one decal.
        Commands.Touch("platform");
        Assert.InRange(Hero.speed, -5f, -4.5f);
        Assert.InRange(Hero.transform.position.y, 0.1f, 0.3f);
        Assert.Equal(1, Logged("sound jump"));
        Assert.Single(Level.instance.decals.items);
        camera = Camera.main.transform.position.y;
        Commands.Frames(5);
        // After the bounce the camera holds its height.
        Assert.Equal(camera, Camera.main.transform.position.y);
        // Opening the shop must freeze the hero in place.
        Commands.Click("MainMenu.ShowShop");
        float y = Hero.transform.position.y;
        Commands.Frames(5);
        Assert.Equal(y, Hero.transform.position.y);
    }

    [Fact]
    public void PassingRowsBreaksThemAndScores()
    {
        Play(4);
        // The first row's first piece is captured before any row is passed so that its later
        // detachment and destruction can be checked.
        GameObject piece = Level.instance.GetComponentInChildren<Platform>().transform.GetChild(0).gameObject;
        FramesUntil(() => Progress != "");
        Assert.Equal("0% complete", Progress);
        // Passing the first row gives 5 points and a "+5" label; after three rows in a row the
        // score reaches 30 and is saved as best.
        Assert.Equal(5, Hero.score);
        Assert.Contains(All<Text>(), t => t.text == "+5");
        FramesUntil(() => Hero.platformsInRow == 3);
        Assert.Equal("30", Hero.scoreLabel.text);
        Assert.Equal(30, PlayerPrefs.GetInt("best"));
        Assert.True(Hero.tail.activeSelf);
        Assert.Null(piece.transform.parent);
        Commands.Touch("platform");
        Commands.Frames(1);
        Assert.Equal("9% complete", Progress);
        Commands.Frames(100);
        // Checked with == on the held reference, because the variable itself still points at the
        // destroyed piece.
        Assert.True(piece == null);
    }

    [Fact]
    public void PickupsGiveTheirBonusWithoutBounce()
    {
        Play(2);
        Commands.Touch("speed");
        // After the speed pickup, five platform sounds must play within 25 frames.
        Commands.Frames(25);
        Assert.Equal(5, Logged("sound platform"));
        FramesUntil(() => Hero.speed > 0);
        Commands.Touch("coin");
        Assert.Equal(1, PlayerPrefs.GetInt("coins"));
        Commands.Touch("armor");
        Assert.True(Hero.shield.activeSelf);
        // The timer reads MM:SS, so the seconds are the part after the colon; the time pickup must
        // add 5 to them.
        float timer = float.Parse(Hero.timerText.text.Split(':')[1]);
        Commands.Touch("time");
        Assert.Equal(timer + 5, float.Parse(Hero.timerText.text.Split(':')[1]));
        Assert.True(Hero.speed > 0);
        // No pickup may trigger a bounce, so no jump sound is logged at all.
        Assert.Equal(0, Logged("sound jump"));
    }

    [Fact]
    public void TrapKillsUnarmoredHero()
    {
        // A saved score of 7 must be moved to last_score and the score reset to 0 when the
        // unarmored hero dies.
        Play(0, ("score", 7));
        Commands.Touch("trap");
        Assert.False(Hero.enabled);
        Assert.True(Open<GameOverMenu>());
        Assert.True(Hero.GetComponent<Animator>().GetBool("death"));
        Assert.Equal(7, PlayerPrefs.GetInt("last_score"));
        Assert.Equal(0, PlayerPrefs.GetInt("score"));
    }

    [Fact]
    public void RevivePlaysVideoAndRestoresRow()
    {
        Play(4);
        FramesUntil(() => Hero.score > 0);
        Commands.Touch("trap");
        Vector3 died = Hero.transform.position;
        // The revive video button stays hidden at first and appears within 100 frames.
        Assert.False(All<GameOverMenu>().Single().video.activeSelf);
        Commands.Frames(100);
        Assert.True(All<GameOverMenu>().Single().video.activeSelf);
        // With MoPubAndroid.Plays off, Revive must leave the hero dead and the video button
        // showing.
        MoPubAndroid.Plays = false;
        Commands.Click("GameOverMenu.Revive");
        Assert.False(Hero.enabled);
        Assert.True(All<GameOverMenu>().Single().video.activeSelf);
        MoPubAndroid.Plays = true;
        Commands.Click("GameOverMenu.Revive");
        Assert.True(Hero.enabled);
        Assert.False(Open<GameOverMenu>());
        // A revived hero is placed 2 to 2.4 above the point of death, keeps the score of 5, and
        // stands over a row whose colliders are all enabled again.
        Assert.InRange(Hero.transform.position.y, died.y + 2f, died.y + 2.4f);
        Assert.Equal("5", Hero.scoreLabel.text);
        Assert.Contains(All<Platform>(), p => p.transform.position.y > 0 && p.GetComponentsInChildren<Collider>().All(c => c.enabled));
        Assert.Equal(1, Logged("OnRewardedVideoReceivedRewardEvent"));
        // One reward event is logged, while three rewarded-video requests are logged across the
        // run.
        Assert.Equal(3, Logged("mopub request rewarded"));
    }

    [Fact]
    public void FinishSavesAndStartsNextLevel()
    {
        Play();
        FramesUntil(() => Hero.score > 0);
        Commands.Touch("end");
        // The level pref holds the next level's index, so finishing level 0 stores 1, and the
        // analytics line must match exactly.
        Assert.Equal(1, PlayerPrefs.GetInt("level"));
        Assert.Equal(1, Logged("analytics level_complete level=1 score=1"));
        Assert.Equal("Level 1 Passed", All<NextLevelMenu>().Single().finishLabel.text);
        Commands.Frames(80);
        Assert.Equal("2", Hero.currentLevelLabel.text);
        // After 80 frames the next level is running, labeled "2", with the score carried over.
        Assert.Equal(1, Hero.score);
    }

    [Fact]
    public void CageEndsCageLevelAndAwardsSkin()
    {
        Play(9);
        float y = Hero.transform.position.y;
        // On cage level 9 the hero must not move for 50 frames, and freedom9 is written as 1.
        Commands.Frames(50);
        Assert.Equal(y, Hero.transform.position.y);
        Assert.Equal(1, PlayerPrefs.GetInt("freedom9"));
        Commands.Touch("end");
        // Touching the end does nothing here; only touching the cage opens the next-level menu.
        Assert.False(Open<NextLevelMenu>());
        Commands.Touch("cage");
        Assert.Equal(1, Logged("sound open_cage"));
        Assert.True(Open<NextLevelMenu>());
        Commands.Frames(80);
        // Freeing the cage must award skin 12 and show its big icon.
        Assert.Equal(12, PlayerPrefs.GetInt("skin"));
        Assert.Same(Config.skins.bigIcon[12], NewSkinMenu.instance.icon.sprite);
        Assert.True(Open<NewSkinMenu>());
    }

    [Fact]
    public void IntroFreesPrincessThenStartsLevelOne()
    {
        // Overrides the intro=1 that Load writes, so the intro with the caged princess plays.
        Play(0, ("intro", 0));
        CageUnit princess = All<CageUnit>().Single();
        Assert.True(princess.bubble.activeSelf);
        Assert.Same(Config.skins.mesh[19], princess.GetComponentInChildren<MeshFilter>().sharedMesh);
        FramesUntil(() => Open<NextLevelMenu>());
        Commands.Frames(1);
        Assert.Equal("Save The Princess!!!", All<NextLevelMenu>().Single().finishLabel.text);
        // The level label must read "1" once the intro has ended.
        FramesUntil(() => !Hero.isIntro);
        Commands.Frames(1);
        Assert.Equal("1", Hero.currentLevelLabel.text);
    }

    [Fact]
    public void BonusLevelRunsOnTimer()
    {
        Play(2);
        // A bonus level starts on a 30-second timer, with the normal view hidden and no units.
        Assert.Equal("00:30", Hero.timerText.text);
        Assert.False(Hero.normalView.activeSelf);
        Assert.Empty(Level.instance.units.items);
        int rows = All<Platform>().Length;
        FramesUntil(() => Progress != "");
        // One extra row is added by the time the first progress label appears.
        Assert.Equal(rows + 1, All<Platform>().Length);
        float bottom = All<Platform>().Min(p => p.transform.position.y);
        Commands.Touch("trap");
        Commands.Frames(100);
        Commands.Click("GameOverMenu.Revive");
        rows = All<Platform>().Length;
        FramesUntil(() => All<Platform>().Length > rows);
        // After a revive, new rows must be built below the previous lowest row.
        Assert.True(All<Platform>().Min(p => p.transform.position.y) < bottom);
        Commands.Frames(50);
        Assert.Equal("00:29", Hero.timerText.text);
        Assert.Equal(0, Hero.score);
        FramesUntil(() => Open<NextLevelMenu>());
        // Finishing bonus level 2 stores 3 as the next level.
        Assert.Equal(3, PlayerPrefs.GetInt("level"));
    }

    [Fact]
    public void UnitsPatrolAndMagesCast()
    {
        Play(20);
        // Opening the shop holds the hero still while the mage is placed directly below it.
        Commands.Click("MainMenu.ShowShop");
        Unit mage = Level.instance.units.items.Last(u => u.isMage);
        Hero.transform.position = mage.transform.position + Vector3.up;
        Unit patrol = Level.instance.units.items.Last(u => !u.isMage);
        float distance = patrol.distance;
        Commands.Frames(25);
        // A patrolling unit must cover 20 units of distance in 25 frames, then stop, face -1 and
        // start moving again within 16 frames.
        Assert.Equal(distance - 20, patrol.distance, 1);
        FramesUntil(() => !patrol.canMove);
        Assert.Equal(-1, patrol.direction);
        Commands.Frames(16);
        Assert.True(patrol.canMove);
        FramesUntil(() => Logged("sound fireball") == 1);
        Assert.True(mage.GetComponentInChildren<Animator>().GetBool("fire"));
        Unit fireball = Level.instance.units.items.Single(u => u.isFireball);
        // The single fireball is waited on until it is destroyed.
        FramesUntil(() => fireball == null);
    }

    [Fact]
    public void MainMenuButtonsSwitchAndSave()
    {
        Play(0, ("no_ads", 1));
        MainMenu menu = MainMenu.instance;
        // With no_ads saved, the no-ads button is hidden from the start.
        Assert.False(menu.noAds.activeSelf);
        Commands.Click("MainMenu.SettongsOn");
        Assert.True(menu.settingsPanel.activeSelf && !menu.mainPanel.activeSelf);
        Commands.Click("MainMenu.SoundOff");
        Commands.Click("MainMenu.MusicOff");
        // The sound and music buttons mute their sources, and the music choice is saved as 0.
        Assert.True(SoundManager.instance.mute && Music.instance.source.mute);
        Assert.Equal(0, PlayerPrefs.GetInt("music"));
        Commands.Click("MainMenu.SettongsOff");
        Commands.Click("MainMenu.ShowShop");
        Assert.True(Open<MarketMenu>());
        Commands.Click("MainMenu.HideShop");
        Assert.False(Open<MarketMenu>());
        Commands.Click("MainMenu.DebugCoins");
        Assert.Equal("1000", Hero.coinsLabel.text);
        // A second load with sound=0 must start with the sound already muted.
        Play(0, ("sound", 0));
        Assert.True(SoundManager.instance.mute);
    }

    [Fact]
    public void ShopSellsCoinSkinsAndEquipsLevelSkins()
    {
        Play(10, ("coins", 120));
        Commands.Click("MainMenu.ShowShop");
        Commands.Frames(1);
        // The shop builds 20 tabs, and tab 1 is priced at 50.
        Assert.Equal(20, MarketMenu.instance.tabRoot.childCount);
        Transform tab = MarketMenu.instance.tabRoot.GetChild(1);
        Assert.Equal("50", tab.Find("current").GetComponent<Text>().text);
        Commands.Click("SkinButtonCoins.Purchase", 1);
        // Buying tab 1 takes 120 down to 70 coins, equips skin 1 and opens the new-skin menu.
        Assert.Equal(70, PlayerPrefs.GetInt("coins"));
        Assert.Equal(1, PlayerPrefs.GetInt("skin"));
        Assert.Same(Config.skins.icon[1], tab.Find("icon").GetComponent<Image>().sprite);
        Assert.True(Open<NewSkinMenu>());
        Commands.Frames(30);
        // The selector must slide under the bought tab within 30 frames.
        Assert.Equal(((RectTransform)tab).anchoredPosition.x, MarketMenu.instance.selector.anchoredPosition.x, 1);
        Commands.Click("SkinButtonLevels.Purchase", 12);
        Assert.Equal(12, PlayerPrefs.GetInt("skin"));
        Commands.Click("SkinButtonLevels.Purchase", 13);
        Commands.Click("SkinButtonCoins.Purchase", 3);
        // Level skin 12 is equipped, but the clicks for 13 and coin skin 3 must change neither the
        // skin nor the 70 coins.
        Assert.Equal(12, PlayerPrefs.GetInt("skin"));
        Assert.Equal(70, Hero.coins);
    }

    [Fact]
    public void RatePromptOpensStorePage()
    {
        // A saved score of 10 on level 5 opens the rate prompt and holds the hero still.
        Play(5, ("score", 10));
        Assert.True(Open<RateMenu>());
        float y = Hero.transform.position.y;
        Commands.Frames(5);
        Assert.Equal(y, Hero.transform.position.y);
        Commands.Click("RateMenu.Rate");
        Assert.Equal(1, Logged("open url market://"));
        Assert.False(Open<RateMenu>());
        // Once rate is saved as 1, the prompt no longer opens.
        Play(10, ("score", 10), ("rate", 1));
        Assert.False(Open<RateMenu>());
    }

    [Fact]
    public void AdsStartOnceAndShowInterstitialOnFreshRun()
    {
        Play();
        Commands.Frames(150);
        // No interstitial is shown during the first run, even after 150 frames.
        Assert.Equal(0, Logged("mopub show interstitial"));
        EngineHost.LoadScene(0);
        Commands.Frames(1);
        // A reload shows one interstitial, while ad init is logged only once across reloads.
        Assert.Equal(1, Logged("mopub show interstitial"));
        Assert.Equal(1, Logged("mopub init"));
        PlayerPrefs.SetInt("no_ads", 1);
        EngineHost.LoadScene(0);
        Commands.Frames(1);
        // With no_ads saved, a later reload shows no further interstitial.
        Assert.Equal(1, Logged("mopub show interstitial"));
    }

    [Fact]
    public void CombinerMergesDecalsPerAtlas()
    {
        Play();
        var roots = Commands.Combine(3);
        // The combiner returns two roots, one per atlas, with 8 and 4 vertices.
        Assert.Equal(new[] { 8, 4 }, roots.Select(r => r.GetComponent<MeshFilter>().sharedMesh.vertices.Length));
        Assert.Equal(new Vector3(3, 0, 0), roots[0].GetComponent<MeshFilter>().sharedMesh.vertices[5]);
        Assert.Empty(All<EasyDecal>());
        EasyDecal other = new GameObject("Other", typeof(EasyDecal)).GetComponent<EasyDecal>();
        // A decal outside the level yields no root and stays active.
        Assert.Empty(RuntimeDecalCombiner.Combine(new[] { other }));
        Assert.True(other.gameObject.activeSelf);
    }

    [Fact]
    public void EffectsSpinAndExpire()
    {
        Play();
        Transform bonus = All<rotate>().First().transform;
        Quaternion turned = bonus.rotation;
        Commands.Touch("speed");
        MainMenu.instance.ShowNewSkin(1);
        Quaternion glow = NewSkinMenu.instance.glow.transform.rotation;
        Commands.Frames(5);
        // Bonuses and the new-skin glow must keep spinning frame by frame.
        Assert.NotEqual(turned, bonus.rotation);
        Assert.NotEqual(glow, NewSkinMenu.instance.glow.transform.rotation);
        Assert.NotEmpty(All<SparksExecutioner>());
        Commands.Frames(80);
        // Sparks spawned by the pickup must be gone within 80 frames.
        Assert.Empty(All<SparksExecutioner>());
    }
}
