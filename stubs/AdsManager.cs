// Stand-in for the ad service (not the real service): a rewarded video completes at once.
using System;
using UnityEngine;

public class AdsManager
{
    static AdsManager instance;

    public static event Action OnUnityRewVideoFinished;

    public static AdsManager GetInstance()
    {
        if (instance == null)
            instance = new AdsManager();
        return instance;
    }

    // Raises the finished event, then drops its subscribers, so that each reward is granted once.
    public void RewardedVideoUnity()
    {
        Debug.Log("Rewarded video played");
        Action finished = OnUnityRewVideoFinished;
        OnUnityRewVideoFinished = null;
        if (finished != null)
            finished();
    }
}
