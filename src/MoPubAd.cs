/*
 * Drives MoPub ads on Android for one interstitial unit and one rewarded-video unit. Init starts a
 * coroutine on AdsAnaliticsManager.instance. The coroutine initializes the SDK, pauses, loads
 * plugins, pauses again, subscribes the event handlers, and then requests the ads in order. Two
 * flags record whether each ad is ready. Loaded events set the flags. Show, failure, expiry and
 * dismissal clear them, and most of these paths request a new ad. Load failures retry after five
 * seconds. A granted reward invokes rewardedCallback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MoPubAd : BaseAd
{
    /// <summary>
    /// Requests and shows use only index 0. The whole array is passed when loading interstitial
    /// plugins.
    /// </summary>
    private string[] _interstitialAdUnits = new string[]
    {
        "YOUR_INTERSTITIAL_AD_UNIT_ID",
    };

    private string[] _rewardedVideoAdUnits = new string[]
    {
        "YOUR_REWARDED_VIDEO_AD_UNIT_ID"
    };
    /// <summary>
    /// Callers read these flags through IsLoadedInterstitial and IsLoadedVideo. The loaded events
    /// are the only place that sets them to true.
    /// </summary>
    private bool isLoadedInterstitial = false;
    private bool isLoadedReward = false;

    IEnumerator CoroutineInit()
    {
        // The SDK is initialized with the rewarded-video unit id.
        MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration()
        {
            AdUnitId = _rewardedVideoAdUnits[0],
            LogLevel = MoPubBase.LogLevel.MPLogLevelDebug
        });

        // This checks once per frame until the SDK reports that it is initialized.
        yield return new WaitUntil(() => MoPubAndroid.IsSdkInitialized);
        Debug.Log("mopublog INITED");

        // A fixed one-second pause separates initialization from plugin loading, and another
        // separates plugin loading from handler registration.
        yield return new WaitForSeconds(1.0f);
        MoPubAndroid.LoadInterstitialPluginsForAdUnits(_interstitialAdUnits);
        MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(_rewardedVideoAdUnits);

        yield return new WaitForSeconds(1.0f);

        MoPubManager.OnRewardedVideoLoadedEvent += (adUnitId) =>
        {
            Debug.Log("OnRewardedVideoLoadedEvent");
            isLoadedReward = true;
        };

        MoPubManager.OnRewardedVideoFailedEvent += (adUnitId, errorCode) =>
        {
            Debug.Log("OnRewardedVideoFailedEvent");
            isLoadedReward = false;

            // The retry is scheduled as a five-second DOTween sequence, so the coroutine and event
            // callback are not blocked. It only fires while DOTween is updating.
            var seq = DOTween.Sequence();
            seq.AppendInterval(5.0f)
                .AppendCallback(() =>
                {
                    MoPubAndroid.RequestRewardedVideo(_rewardedVideoAdUnits[0], null, null, null, 99999, 99999, null);
                });
        };

        MoPubManager.OnRewardedVideoReceivedRewardEvent += (adUnitId, json, value) =>
        {
            Debug.Log("OnRewardedVideoReceivedRewardEvent");
            // The reward is delivered through rewardedCallback, which the caller assigns before
            // calling ShowVideo.
            rewardedCallback();
        };

        // FAILED TO PLAY
        MoPubManager.OnRewardedVideoFailedToPlayEvent += (adUnitId, json) =>
        {
            Debug.Log("OnRewardedVideoFailedToPlayEvent");
            isLoadedReward = false;
            // A video that fails to play is re-requested at once, unlike a load failure, which
            // waits five seconds.
            MoPubAndroid.RequestRewardedVideo(_rewardedVideoAdUnits[0], null, null, null, 99999, 99999, null);
        };

        MoPubManager.OnRewardedVideoExpiredEvent += (adUnitId) =>
        {
            Debug.Log("OnRewardedVideoExpiredEvent");
            isLoadedReward = false;
            MoPubAndroid.RequestRewardedVideo(_rewardedVideoAdUnits[0], null, null, null, 99999, 99999, null);
        };

        MoPubManager.OnRewardedVideoShownEvent += (adUnitId) =>
        {
            Debug.Log("OnRewardedVideoShownEvent");
            isLoadedReward = false;
        };

        MoPubManager.OnRewardedVideoClickedEvent += (adUnitId) =>
        {
            Debug.Log("OnRewardedVideoClickedEvent");
        };

        MoPubManager.OnRewardedVideoClosedEvent += (adUnitId) =>
        {
            Debug.Log("OnRewardedVideoClosedEvent");
            // The flag was already cleared by ShowVideo and the shown event, so closing only needs
            // to request the next video.
            MoPubAndroid.RequestRewardedVideo(_rewardedVideoAdUnits[0], null, null, null, 99999, 99999, null);
        };

        MoPubManager.OnInterstitialLoadedEvent += (adUnitId) =>
        {
            isLoadedInterstitial = true;
        };

        MoPubManager.OnInterstitialFailedEvent += (adUnitId, errorCode) =>
        {
            isLoadedInterstitial = false;

            var seq = DOTween.Sequence();
            seq.AppendInterval(5.0f)
                .AppendCallback(() =>
                {
                    MoPubAndroid.RequestInterstitialAd(_interstitialAdUnits[0], "", "");
                });
        };


        // Dismissal and expiry both clear the flag and request a new interstitial through the
        // named methods below.
        MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissedEvent;

        MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpiredEvent;

        MoPubManager.OnInterstitialShownEvent += (adUnitId) =>
        {
            isLoadedInterstitial = false;
        };

        // The rewarded video is requested first. The coroutine then waits until it has loaded, so
        // the interstitial is requested only after that. Load failures keep retrying every five
        // seconds in the meantime.
        MoPubAndroid.RequestRewardedVideo(_rewardedVideoAdUnits[0], null, null, null, 99999, 99999, null);
        yield return new WaitUntil(() => isLoadedReward);

        MoPubAndroid.RequestInterstitialAd(_interstitialAdUnits[0], "", "");
        yield return null;
    }

    private void OnInterstitialDismissedEvent(string adUnitId)
    {
        isLoadedInterstitial = false;
        MoPubAndroid.RequestInterstitialAd(_interstitialAdUnits[0], "", "");
    }

    private void OnInterstitialExpiredEvent(string adUnitId)
    {
        isLoadedInterstitial = false;
        MoPubAndroid.RequestInterstitialAd(_interstitialAdUnits[0], "", "");
    }

    private void OnInterstitialShownEvent(string adUnitId)
    {
        AdsAnaliticsManager.instance.PauseGame();
    }


    public override void Init()
    {
        // BaseAd is not a MonoBehaviour, so the coroutine has to run on the manager's instance.
        AdsAnaliticsManager.instance.StartCoroutine(CoroutineInit());
    }

    public override bool IsLoadedInterstitial()
    {
        return isLoadedInterstitial;
    }

    public override bool IsLoadedVideo()
    {
        return isLoadedReward;
    }

    public override void Showinterstitial()
    {
        // The flag is cleared before showing, so IsLoadedInterstitial returns false until the next
        // loaded event arrives.
        isLoadedInterstitial = false;
        MoPubAndroid.ShowInterstitialAd(_interstitialAdUnits[0]);
    }

    public override void ShowVideo()
    {
        // The flag is cleared before showing, so a repeat call to IsLoadedVideo returns false
        // until a new video loads.
        isLoadedReward = false;
        MoPubAndroid.ShowRewardedVideo(_rewardedVideoAdUnits[0], null);
    }
}
