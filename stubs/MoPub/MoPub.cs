// Stand-in for the MoPub ad SDK, an ad service that is not rebuilt here: a request raises its ad
// unit's loaded event, or its failed event while a test has turned the fill off; showing an ad
// raises the events a finished ad would, or a video's failed-to-play event while a test has turned
// playing off. Each call is written to the log.
using System;
using UnityEngine;

public class MoPubBase
{
    public enum LogLevel
    {
        MPLogLevelDebug
    }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public LogLevel LogLevel;
    }
}

public class MoPubAndroid : MoPubBase
{
    /// <summary>
    /// Off makes every request fail, for a test.
    /// </summary>
    public static bool Fill = true;

    /// <summary>
    /// Off makes every rewarded video fail to play, for a test.
    /// </summary>
    public static bool Plays = true;

    public static bool IsSdkInitialized { get; private set; }

    public static void InitializeSdk(SdkConfiguration configuration)
    {
        Debug.Log("mopub init " + configuration.AdUnitId);
        IsSdkInitialized = true;
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) => Debug.Log("mopub interstitial plugins");

    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) => Debug.Log("mopub rewarded plugins");

    public static void RequestRewardedVideo(string adUnitId, object mediationSettings, string keywords, string userDataKeywords, double latitude, double longitude, string customerId)
    {
        Debug.Log("mopub request rewarded");
        if (Fill)
        {
            MoPubManager.OnRewardedVideoLoadedEvent?.Invoke(adUnitId);
        }
        else
        {
            MoPubManager.OnRewardedVideoFailedEvent?.Invoke(adUnitId, "no fill");
        }
    }

    public static void RequestInterstitialAd(string adUnitId, string keywords, string userDataKeywords)
    {
        Debug.Log("mopub request interstitial");
        if (Fill)
        {
            MoPubManager.OnInterstitialLoadedEvent?.Invoke(adUnitId);
        }
        else
        {
            MoPubManager.OnInterstitialFailedEvent?.Invoke(adUnitId, "no fill");
        }
    }

    public static void ShowInterstitialAd(string adUnitId)
    {
        Debug.Log("mopub show interstitial");
        MoPubManager.OnInterstitialShownEvent?.Invoke(adUnitId);
        MoPubManager.OnInterstitialDismissedEvent?.Invoke(adUnitId);
    }

    public static void ShowRewardedVideo(string adUnitId, string customData)
    {
        Debug.Log("mopub show rewarded");
        if (!Plays)
        {
            MoPubManager.OnRewardedVideoFailedToPlayEvent?.Invoke(adUnitId, "failed to play");
            return;
        }

        MoPubManager.OnRewardedVideoShownEvent?.Invoke(adUnitId);
        MoPubManager.OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "reward", 1);
        MoPubManager.OnRewardedVideoClosedEvent?.Invoke(adUnitId);
    }

    /// <summary>
    /// Drops every subscriber and turns the fill and playing back on.
    /// </summary>
    public static void Reset()
    {
        Fill = true;
        Plays = true;
        IsSdkInitialized = false;
        MoPubManager.Reset();
    }
}

public static class MoPubManager
{
    public static Action<string> OnRewardedVideoLoadedEvent;
    public static Action<string, string> OnRewardedVideoFailedEvent;
    public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static Action<string, string> OnRewardedVideoFailedToPlayEvent;
    public static Action<string> OnRewardedVideoExpiredEvent;
    public static Action<string> OnRewardedVideoShownEvent;
    public static Action<string> OnRewardedVideoClickedEvent;
    public static Action<string> OnRewardedVideoClosedEvent;
    public static Action<string> OnInterstitialLoadedEvent;
    public static Action<string, string> OnInterstitialFailedEvent;
    public static Action<string> OnInterstitialDismissedEvent;
    public static Action<string> OnInterstitialExpiredEvent;
    public static Action<string> OnInterstitialShownEvent;

    internal static void Reset()
    {
        OnRewardedVideoLoadedEvent = null;
        OnRewardedVideoFailedEvent = null;
        OnRewardedVideoReceivedRewardEvent = null;
        OnRewardedVideoFailedToPlayEvent = null;
        OnRewardedVideoExpiredEvent = null;
        OnRewardedVideoShownEvent = null;
        OnRewardedVideoClickedEvent = null;
        OnRewardedVideoClosedEvent = null;
        OnInterstitialLoadedEvent = null;
        OnInterstitialFailedEvent = null;
        OnInterstitialDismissedEvent = null;
        OnInterstitialExpiredEvent = null;
        OnInterstitialShownEvent = null;
    }
}
