/*
 * Checks how the human animation controller's Events object dispatches frame events and clip-end
 * callbacks, and how animation settings dictionaries answer lookups. Controller() starts a scene,
 * spawns a human and keeps its sprite animator in a static field. It also appends a four-frame
 * Attack clip whose frames 1 and 2 carry the hit and forced events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AnimationTests
{
    static tk2dSpriteAnimator animator;

    static HumanAnimationController Controller()
    {
        Scene.Start();
        var human = Scene.Human("Human", Vector3.zero, HumanAttitude.Neutral);
        Scene.Tick();
        var controller = human.HumanAnimation;
        animator = controller.SpriteAnimator.Animator;
        var clip = Scene.Clip("Attack", 4);
        clip.frames[1] = new tk2dSpriteAnimationFrame { triggerEvent = true, eventInfo = "hit", eventInt = 7, eventFloat = 0.5f };
        clip.frames[2] = new tk2dSpriteAnimationFrame { triggerEvent = true, eventInfo = "forced" };
        animator.Library.clips = animator.Library.clips.Concat(new[] { clip }).ToArray();
        return controller;
    }

    static void PlayAttack()
    {
        animator.Play("Attack");
        // The first test expects half a second to carry the clip past both event frames and on to
        // its end.
        Scene.Seconds(0.5f);
    }

    [Fact]
    public void FrameEventsAndClipEndsReachTheirCallbacks()
    {
        var events = Controller().Events;
        var calls = new List<string>();
        events.RegisterTriggerEvent("hit", () => calls.Add($"plain {events.EventInt} {events.EventFloat}"));
        events.RegisterTriggerEvent("hit", frame => calls.Add($"frame {frame.eventInt}"));
        events.RegisterTriggerEvent("forced", () => calls.Add("forced"), true);
        events.RegisterEndEvent("Attack", () => calls.Add("end"));
        events.RegisterEndEvent("Unknown", () => calls.Add("unknown"));
        events.RegisterTriggerEvent("", () => calls.Add("empty"));
        PlayAttack();
        // Both hit handlers run in registration order, and the argumentless one sees EventInt 7
        // and EventFloat 0.5. The Unknown end event and the empty-name trigger must never fire.
        Assert.Equal(new[] { "plain 7 0.5", "frame 7", "forced", "end" }, calls);

        calls.Clear();
        // With Events disabled, only handlers registered with true as their last argument are
        // expected to run, so the plain Attack end callback is skipped.
        events.Enabled = false;
        PlayAttack();
        Assert.Equal(new[] { "forced" }, calls);
        events.RegisterEndEvent(new[] { "Attack" }, () => calls.Add("forced end"), true);
        PlayAttack();
        Assert.Equal(new[] { "forced", "forced", "forced end" }, calls);
    }

    [Fact]
    public void SettingsAreFoundByKeyAfterDeserialization()
    {
        var damage = new DamageAnimations { Keys = { DamageType.Bite, DamageType.Fire }, Values = { new AnimationSettings { Clips = new[] { "Damage" } }, new AnimationSettings() } };
        var clips = new AnimationsSettingsDictionary { Keys = { Animations.Aim }, Values = { new AnimationSettings { Clips = new[] { "Aim" } } } };
        AnimationSettings settings;
        // Keys and Values are already filled, but lookups only succeed after OnAfterDeserialize.
        Assert.False(damage.TryGetValue(DamageType.Bite, out settings));
        ((ISerializationCallbackReceiver)damage).OnAfterDeserialize();
        ((ISerializationCallbackReceiver)clips).OnAfterDeserialize();
        Assert.True(damage.TryGetValue(DamageType.Bite, out settings) && settings.GetRandom() == "Damage");
        Assert.False(damage.TryGetValue(DamageType.Spit, out settings));
        Assert.True(clips.TryGetValue(Animations.Aim, out settings) && settings.HasClips());

        var controller = Controller();
        // Retargeting the first damage entry to Spit takes effect only after OnAfterDeserialize
        // runs again. After that, one point of Spit damage is expected to start the Damage clip.
        controller.DamageAnimations.Keys[0] = DamageType.Spit;
        ((ISerializationCallbackReceiver)controller.DamageAnimations).OnAfterDeserialize();
        controller.GetComponent<Health>().TakeDamage(1f, Scene.Damage(DamageType.Spit, null));
        Assert.Equal("Damage", animator.CurrentClip.name);
    }
}
