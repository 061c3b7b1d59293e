/*
 * Base ad provider: both load checks return false, and Init and both show calls do nothing until a
 * subclass overrides them.
 */
using System;
using UnityEngine;

public class BaseAd
{
    public Action rewardedCallback;
    public virtual void Init()
    {

    }

    public virtual bool IsLoadedInterstitial()
    {
        return false;
    }

    public virtual bool IsLoadedVideo()
    {
        return false;
    }

    public virtual void Showinterstitial()
    {

    }

    public virtual void ShowVideo()
    {

    }
}
