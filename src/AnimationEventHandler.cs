/*
 * Routes tk2d sprite animation callbacks to actions registered by frame event name or by clip. The
 * Register methods fill the dictionaries, and Activate installs the two delegates given to the
 * constructor on the animator. TriggerEventHandler and EndEventHandler look up and run the
 * matching actions. Enabled pauses dispatch for everything except names and clips registered with
 * forcePlay. During a trigger, EventInt, EventFloat and EventSound hold the firing frame's data so
 * actions can read it.
 */
using System;
using System.Collections.Generic;

public class AnimationEventHandler
{
    public delegate void EventAction(tk2dSpriteAnimationFrame frame);

    #region Events

    /// <summary>
    /// One action per clip; registering again for the same clip replaces the earlier action.
    /// </summary>
    private readonly Dictionary<tk2dSpriteAnimationClip, Action> endEvents = new Dictionary<tk2dSpriteAnimationClip, Action>();
    /// <summary>
    /// Clips and event names that still dispatch while Enabled is false.
    /// </summary>
    private readonly HashSet<tk2dSpriteAnimationClip> forceEndEvents = new HashSet<tk2dSpriteAnimationClip>(); 

    /// <summary>
    /// One name can have both a plain and a frame-taking action. Both run, the plain one first.
    /// </summary>
    private readonly Dictionary<string, Action> triggerEvents = new Dictionary<string, Action>();
    private readonly Dictionary<string, EventAction> triggerEventsParams = new Dictionary<string, EventAction>();
    private readonly HashSet<string> forceTriggerEvents = new HashSet<string>();

    #endregion

    private readonly tk2dSpriteAnimator animator;

    private readonly Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> triggerEventHandler;
    private readonly Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> endEventHandler;

	public bool Enabled = true;

    public int EventInt { get; private set; }
    public float EventFloat { get; private set; }
    public FMODAsset EventSound { get; private set; }

    public AnimationEventHandler(SpriteAnimator spriteAnimator, Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> triggerEventHandler, Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> endEventHandler)
    {
        animator = spriteAnimator.Animator;

        this.triggerEventHandler = triggerEventHandler;
        this.endEventHandler = endEventHandler;
    }

    /// <summary>
    /// Plain assignment, so this replaces any handlers already set on the animator instead of
    /// adding to them.
    /// </summary>
    public void Activate()
    {
        animator.AnimationEventTriggered = triggerEventHandler;
        animator.AnimationCompleted = endEventHandler;
    }

    public void TriggerEventHandler(tk2dSpriteAnimator spriteAnimator, tk2dSpriteAnimationClip clip, int frameNum)
    {
        tk2dSpriteAnimationFrame frame;
        // Returns early for frames that cannot be read or that carry no event name.
        if (!clip.GetFrame(frameNum, out frame))
        {
            return;
        }

        var eventName = frame.eventInfo;
        if (eventName.IsNullOrEmpty())
        {
            return;
        }

		// When disabled and not forced, returns before the Event properties change, so they keep
		// the values of the last dispatched frame.
		if(!Enabled && !forceTriggerEvents.Contains(eventName))
			return;
		
        // Set before any action runs, so actions can read the current frame's int, float and
        // sound.
        EventInt = frame.eventInt;
        EventFloat = frame.eventFloat;
        EventSound = frame.soundAsset;


        

        if (triggerEvents.ContainsKey(eventName))
        {
            var action = triggerEvents[eventName];
            if (action != null)
            {
                action();
            }
        }

        if (triggerEventsParams.ContainsKey(eventName))
        {
            var action = triggerEventsParams[eventName];
            if (action != null)
            {
                action(frame);
            }
        }
    }

    public void EndEventHandler(tk2dSpriteAnimator spriteAnimator, tk2dSpriteAnimationClip clip)
    {

        // Clips with no registered end action are ignored whatever the value of Enabled.
        if (!endEvents.ContainsKey(clip))
        {
            return;
        }
		
		if(!Enabled && !forceEndEvents.Contains(clip))
			return;
		
        var action = endEvents[clip];
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Registers the action on every non-empty clip name in the settings. A name the animator
    /// cannot resolve gives a null clip, which the clip overload ignores.
    /// </summary>
    public void RegisterEndEvent(AnimationSettings animSetting, Action action, bool forcePlay = false)
    {
        if (animSetting != null)
        {
            if (action != null)
            {
                for (int i = 0; i < animSetting.Clips.Length; i++)
                {
                    var name = animSetting.Clips[i];
                    if (!name.IsNullOrEmpty())
                    {
                        var clip = animator.GetClipByName(name);

                        RegisterEndEvent(clip, action, forcePlay);
                    }
                }
            }
        }
    }

    public void RegisterEndEvent(string animName, Action action, bool forcePlay = false)
    {
        if (!animName.IsNullOrEmpty() && action != null)
        { 
            var clip = animator.GetClipByName(animName);

            RegisterEndEvent(clip, action, forcePlay);
        }
    }

    public void RegisterEndEvent(AnimationSettings[] animSettings, Action action, bool forcePlay = false)
    {
        for (int i = 0; i < animSettings.Length; i++)
        {
            RegisterEndEvent(animSettings[i], action, forcePlay);
        }
    }

    public void RegisterEndEvent(string[] animNames, Action action, bool forcePlay = false)
    {
        for (int i = 0; i < animNames.Length; i++)
        {
            RegisterEndEvent(animNames[i], action, forcePlay);
        }
    }

    public void RegisterEndEvent(tk2dSpriteAnimationClip clip, Action action, bool forcePlay = false)
    {
        if (clip != null && action != null)
        {
            endEvents[clip] = action;

            // forcePlay only adds to the forced set. Registering again with false does not remove
            // the clip.
            if (forcePlay)
            {
                if (!forceEndEvents.Contains(clip))
                    forceEndEvents.Add(clip);
            }
        }
    }

    public void RegisterEndEvent(tk2dSpriteAnimationClip[] clips, Action action, bool forcePlay = false)
    {
        for (int i = 0; i < clips.Length; i++)
        {
            RegisterEndEvent(clips[i], action, forcePlay);
        }
    }

    public void RegisterTriggerEvent(string triggerName, Action action, bool forcePlay = false)
    {
        if (!triggerName.IsNullOrEmpty() && action != null)
        {
            triggerEvents[triggerName] = action;

            if (forcePlay)
            {
                if (!forceTriggerEvents.Contains(triggerName))
                    forceTriggerEvents.Add(triggerName);
            }
        }
    }

    public void RegisterTriggerEvent(string[] triggerNames, Action action, bool forcePlay = false)
    {
        for (int i = 0; i < triggerNames.Length; i++)
        {
            RegisterTriggerEvent(triggerNames[i], action, forcePlay);
        }
    }

    public void RegisterTriggerEvent(string triggerName, EventAction action, bool forcePlay = false)
    {
        if (!triggerName.IsNullOrEmpty() && action != null)
        {
            triggerEventsParams[triggerName] = action;

            if (forcePlay)
            {
                if (!forceTriggerEvents.Contains(triggerName))
                    forceTriggerEvents.Add(triggerName);
            }
        }
    }

    public void RegisterTriggerEvent(string[] triggerNames, EventAction action, bool forcePlay = false)
    {
        for (int i = 0; i < triggerNames.Length; i++)
        {
            RegisterTriggerEvent(triggerNames[i], action, forcePlay);
        }
    }

    /// <summary>
    /// Leaves forceEndEvents intact, so a clip forced earlier stays forced if it is registered
    /// again.
    /// </summary>
    public void ClearEndEvents()
    {
        endEvents.Clear();
    }

    /// <summary>
    /// Clears only the plain trigger actions; frame-taking actions and forced names stay
    /// registered.
    /// </summary>
    public void ClearTriggerEvents()
    {
        triggerEvents.Clear();
    }
}
