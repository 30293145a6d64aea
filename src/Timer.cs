using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A countdown on the engine's clock. IsComplete is true once when the time is up, and stops the timer.
/// </summary>
[Serializable]
public struct Timer
{
    [SerializeField]
    private float duration;
    private float startTime;
    private float runDuration;

    public Timer(float duration)
    {
        this.duration = duration;
        startTime = 0;
        runDuration = 0;
        Started = false;
    }

    public bool Started { get; private set; }
    public float Duration { get { return duration; } }
    public float Timespan { get { return Time.time - startTime; } }

    public void Start()
    {
        Start(duration);
    }

    /// <summary>Times this run only; Duration stays what was configured.</summary>
    public void Start(float seconds)
    {
        runDuration = seconds;
        startTime = Time.time;
        Started = true;
    }

    public void Stop()
    {
        Started = false;
    }

    public bool IsComplete()
    {
        if (!Started || Timespan < runDuration)
            return false;
        Started = false;
        return true;
    }

    public void Update()
    {
        IsComplete();
    }

    /// <summary>Calls back after delay seconds, as a tween that Kill cancels.</summary>
    public static Tween DelayedCall(float delay, Action callback)
    {
        float elapsed = 0f;
        return DOTween.To(() => elapsed, value => elapsed = value, delay, delay).OnComplete(() => callback());
    }
}
