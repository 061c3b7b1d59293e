using System;
using System.Linq;
using rentevik.circle.hero;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts scene 0 through the example's builder, from a clean engine and ad stand-in, and reads
/// what a player would see.
/// </summary>
public abstract class GameTest
{
    protected static Player Hero => Player.instance;

    protected static string Progress => Level.instance.percentLabel.text;

    protected static float TowerAngle
    {
        get
        {
            Vector3 facing = MainCilinder.instance.transform.rotation * Vector3.forward;
            return (float)(Math.Atan2(facing.x, facing.z) * 180 / Math.PI);
        }
    }

    /// <summary>
    /// A player past the intro, at the given level, with these PlayerPrefs, one frame in.
    /// </summary>
    protected static void Play(int level = 0, params (string key, int value)[] prefs)
    {
        Load(level, prefs);
        Commands.Frames(1);
    }

    /// <summary>
    /// As Play, but stops before the first frame, while the level is not yet built.
    /// </summary>
    protected static void Load(int level, params (string key, int value)[] prefs)
    {
        EngineHost.Reset();
        MoPubAndroid.Reset();
        UnityEngine.Random.InitState(7);
        PlayerPrefs.SetInt("intro", 1);
        PlayerPrefs.SetInt("level", level);
        foreach ((string key, int value) in prefs)
        {
            PlayerPrefs.SetInt(key, value);
        }

        Scene0.Register();
        EngineHost.LoadScene(0);
    }

    protected static void FramesUntil(Func<bool> condition, int limit = 2000)
    {
        for (int i = 0; i < limit && !condition(); i++)
        {
            EngineHost.Step();
        }

        Assert.True(condition());
    }

    protected static int Logged(string start) => EngineHost.Log.Count(l => l.StartsWith(start));

    protected static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    protected static bool Open<T>() where T : MonoBehaviour => All<T>().Length > 0;

    protected static GameConfig Config => Hero.gameConfig;
}
