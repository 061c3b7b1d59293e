using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Kept across scene loads: one ad backend for the whole run, and level analytics. A second copy
/// destroys itself.
/// </summary>
public class AdsAnaliticsManager : MonoBehaviour
{
    public static AdsAnaliticsManager instance;

    BaseAd ad;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
#if UNITY_ANDROID
        ad = new MoPubAd();
#else
        ad = new BaseAd();
#endif
        ad.Init();
    }

    public bool CanShowRewarded()
    {
        return ad.IsLoadedVideo();
    }

    /// <summary>
    /// The callback runs when the video grants its reward.
    /// </summary>
    public void ShowRewarded(Action callback)
    {
        ad.rewardedCallback = callback;
        ad.ShowVideo();
    }

    public void ShowInterstitial()
    {
        if (ad.IsLoadedInterstitial())
        {
            ad.Showinterstitial();
        }
    }

    public void PauseGame()
    {
        Time.timeScale = 0;
    }

    public void TrackLevel(int level, int score)
    {
        Analytics.CustomEvent("level_complete", new Dictionary<string, object>
        {
            { "level", level },
            { "score", score }
        });
    }
}
