// Stand-in for the tk2d 2D Toolkit sprite animation: clips of frames played by time, raising frame
// events and clip completion. Nothing is drawn (art is a blank placeholder).
using System;
using UnityEngine;

/// <summary>A library of clips.</summary>
public class tk2dSpriteAnimation : UnityEngine.Object
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        return Array.Find(clips, c => c.name == name);
    }
}

public class tk2dSpriteAnimationClip
{
    /// <summary>
    /// Only Loop and Once exist here; tk2d also offers wrap modes such as PingPong and LoopSection.
    /// </summary>
    public enum WrapMode { Loop, Once }

    public string name;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public WrapMode wrapMode = WrapMode.Once;
}

public class tk2dSpriteAnimationFrame
{
    public bool triggerEvent;
    public string eventInfo = "";
    public int eventInt;
    public float eventFloat;
    public FMODAsset soundAsset;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

    public tk2dSpriteAnimationClip CurrentClip { get; private set; }
    public int CurrentFrame { get; private set; }
    float clipTime;

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        return Library ? Library.GetClipByName(name) : null;
    }

    public void Play(string name)
    {
        var clip = GetClipByName(name);
        if (clip == null) return;
        CurrentClip = clip;
        clipTime = 0;
        CurrentFrame = -1;
        Advance();
    }

    void Update()
    {
        if (CurrentClip == null) return;
        clipTime += Time.deltaTime;
        Advance();
    }

    void Advance()
    {
        var clip = CurrentClip;
        int count = clip.frames.Length;
        int target = (int)(clipTime * clip.fps);
        while (CurrentClip == clip && CurrentFrame < target)
        {
            if (++CurrentFrame >= count)
            {
                if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop && count > 0)
                {
                    clipTime -= count / clip.fps;
                    target -= count;
                    CurrentFrame = 0;
                }
                else
                {
                    CurrentClip = null;
                    AnimationCompleted?.Invoke(this, clip);
                    return;
                }
            }
            if (clip.frames[CurrentFrame].triggerEvent)
                AnimationEventTriggered?.Invoke(this, clip, CurrentFrame);
        }
    }
}
