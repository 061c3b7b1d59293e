/*
 * Xunit tests that run the game through GameTest helpers and check its rules, branches and error
 * paths. Each test starts a level with Play or Load, some passing name and value pairs. It then
 * drives the game with Commands touches, drags and frame steps, and asserts on the hero, level
 * config, saved prefs and logged messages.
 */
using System.Linq;
using rentevik.circle.hero;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths the jobs rest on.
/// </summary>
public class RuleTests : GameTest
{
    [Fact]
    public void CageLevelsAreEveryTenthUpToEightiethAndTheIntro()
    {
        Play();
        // Of these eight levels only 9 and 79 are expected to be cage levels, so 8, 10, 78, 80, 88
        // and 89 must all come back false.
        Assert.Equal(new[] { false, true, false, false, true, false, false, false },
            new[] { 8, 9, 10, 78, 79, 80, 88, 89 }.Select(Level.IsCageLevel));
        // With the intro pair passed to Play, level 3 must count as a cage level too.
        Play(0, ("intro", 0));
        Assert.True(Level.IsCageLevel(3));
    }

    [Fact]
    public void FlyByPlaysOncePerCageLevel()
    {
        Play(9, ("freedom9", 1));
        // The hero's height is read before five frames are stepped, and the assertion passes only
        // if it has changed.
        float y = Hero.transform.position.y;
        Commands.Frames(5);
        Assert.NotEqual(y, Hero.transform.position.y);
    }

    [Fact]
    public void GetLevelKeepsLastEntryPastTableAndIntroLevelInIntro()
    {
        Play();
        Assert.Same(Config.levels[2], Config.GetLevel(2));
        // Level 50 is past the table, so the last entry is expected back.
        Assert.Same(Config.levels[Config.levels.Length - 1], Config.GetLevel(50));
        Play(0, ("intro", 0));
        Assert.Same(Config.introLevel, Config.GetLevel(0));
    }

    [Fact]
    public void BonusLimitsRunOutAndOnlyCoinsNearTheEnd()
    {
        Load(0);
        // By the assertions below, a limit of 0 in slot 0 yields no Speed bonus and 2 in slot 1
        // yields exactly two Armor bonuses.
        Level.instance.gameConfig.bonusLimits = new[] { 0, 2, -1, -1 };
        Commands.Frames(1);
        Bonus[] bonuses = All<Bonus>();
        Assert.DoesNotContain(bonuses, b => b.bonusType == BonusType.Speed);
        Assert.Equal(2, bonuses.Count(b => b.bonusType == BonusType.Armor));
        Assert.All(bonuses.Where(b => b.transform.position.y < -63), b => Assert.NotNull(b.GetComponent<Coin>()));
        // This keeps the coin check above from passing on an empty set.
        Assert.Contains(bonuses, b => b.transform.position.y < -63);
    }

    [Fact]
    public void FinishSavesOnce()
    {
        Play(3);
        Commands.Touch("end");
        Commands.Touch("end");
        // Touching the end twice from level 3 must still save 4 and log completion only once.
        Assert.Equal(4, PlayerPrefs.GetInt("level"));
        Assert.Equal(1, Logged("analytics level_complete"));
    }

    [Fact]
    public void TrapDoesNotKillWithinHalfSecondOfSmash()
    {
        Play(4);
        // Three platforms in a row make the next platform touch a smash, so the trap right after
        // it must not kill.
        FramesUntil(() => Hero.platformsInRow == 3);
        Commands.Touch("platform");
        Commands.Touch("trap");
        Assert.True(Hero.enabled);
        Commands.Frames(25);
        Commands.Touch("trap");
        Assert.False(Hero.enabled);
    }

    [Fact]
    public void ArmorTakesOneTrapAndHighTrapTurnsTower()
    {
        Play();
        Commands.Touch("armor");
        Collider high = All<Trap>().First(t => t.isHigh).GetComponent<Collider>();
        // The trap's collider is sent straight to the hero's trigger handler.
        Hero.gameObject.SendMessage("OnTriggerEnter", high);
        Commands.Frames(30);
        Assert.True(Hero.enabled);
        Assert.False(Hero.shield.activeSelf);
        Assert.Equal(1, Logged("sound shield_lost"));
        // The tower must turn 35 degrees either way, compared to zero decimal places.
        Assert.Equal(35, System.Math.Abs(TowerAngle), 0);
    }

    [Fact]
    public void DragDoesNothingWhenDeadOrInIntro()
    {
        Play(0, ("intro", 0));
        Commands.Drag(108);
        Assert.Equal(0, TowerAngle, 1);
        Play();
        Commands.Touch("trap");
        // Drags after death must leave the tower still while the main menu is open.
        Commands.Drag(108);
        Assert.Equal(0, TowerAngle, 1);
        Assert.True(Open<MainMenu>());
    }

    [Fact]
    public void SmashesUseRowOrSpeedLook()
    {
        Play(4);
        Commands.Touch("speed");
        Commands.Frames(2);
        Assert.Contains(All<MeshRenderer>(), r => r.sharedMaterial == Level.instance.rowMaterial);
        Assert.All(All<SparksExecutioner>(), s => Assert.Equal("RowParticles", s.name));
        FramesUntil(() => Hero.platformsInRow > 2 && Hero.speed > 0);
        Commands.Touch("platform");
        // A smash at more than two in a row while speed is above zero switches to the speed
        // material.
        Assert.Contains(All<MeshRenderer>(), r => r.sharedMaterial == Level.instance.speedMaterial);
    }

    [Fact]
    public void FailedAdLoadIsAskedForAgainFiveSecondsLater()
    {
        Play();
        MoPubAndroid.Fill = false;
        Commands.Frames(150);
        // With fill turned off, 150 frames give one rewarded request and 250 more give a second.
        Assert.Equal(1, Logged("mopub request rewarded"));
        Commands.Frames(250);
        Assert.Equal(2, Logged("mopub request rewarded"));
    }
}
