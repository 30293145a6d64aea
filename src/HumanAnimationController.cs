/*
 * Drives a human's sprite animation. At Start it wires an AnimationEventHandler on SpriteAnimator
 * so that chosen clip ends and named frame triggers call into the HumanBehaviour. It also
 * subscribes to the character's signals, its mover's landing and its health's damage, playing the
 * matching clips. Clips are found by animation key in Animations or by damage type in
 * DamageAnimations. Missing or switched-off settings play nothing.
 */
using UnityEngine;

/// <summary>
/// Plays a human's clips from its settings and hands the clip ends and frame events to its behaviour
/// through an AnimationEventHandler on its sprite.
/// </summary>
public class HumanAnimationController : CharacterAnimationController
{
    public SpriteAnimator SpriteAnimator;
    public SpriteAnimator EffectAnimator;
    public AnimationsSettingsDictionary Animations = new AnimationsSettingsDictionary();
    public DamageAnimations DamageAnimations = new DamageAnimations();

    public AnimationEventHandler Events { get; private set; }

    protected override void Start()
    {
        base.Start();
        var behaviour = GetComponent<HumanBehaviour>();
        // The lambdas read the Events property when they run, so they reach the handler assigned
        // in this same statement.
        Events = new AnimationEventHandler(SpriteAnimator,
            (animator, clip, frame) => Events.TriggerEventHandler(animator, clip, frame),
            (animator, clip) => Events.EndEventHandler(animator, clip));
        Events.Activate();
        // global:: names the Animations enum type rather than this class's Animations field.
        Events.RegisterEndEvent(Settings(global::Animations.AlertStart), behaviour.HandleAlert);
        Events.RegisterEndEvent(Settings(global::Animations.AlertEnd), behaviour.OnAlertEnd);
        Events.RegisterEndEvent(Settings(global::Animations.Land), behaviour.AfterHitGround);
        Events.RegisterEndEvent(Settings(global::Animations.ScreamEnd), behaviour.OnScreamEnd);
        // The end of any damage clip runs OnDamageEnd, whichever damage type chose it.
        Events.RegisterEndEvent(DamageAnimations.Values.ToArray(), behaviour.OnDamageEnd);
        // EventInt is read when the frame event fires, so each call gets the integer of the frame
        // that triggered it.
        Events.RegisterTriggerEvent("explode", () => behaviour.Explode(Events.EventInt), true);
        Events.RegisterTriggerEvent("start_moving_attack", behaviour.StartMovingAttack);
        Events.RegisterTriggerEvent("stop_moving_attack", behaviour.StopMovingAttack);
        // A frame integer of zero turns invincibility off; any other value turns it on.
        Events.RegisterTriggerEvent("invincible", () => behaviour.SetInvincible(Events.EventInt != 0));

        var character = GetComponent<Character>();
        var signals = character.Components.CharacterSignalProxy;
        signals.Alerted += () => Play(global::Animations.AlertStart);
        signals.Screamed += () => Play(global::Animations.Scream);
        // A landing that hurts keeps the damage clip, whose end runs OnDamageEnd.
        character.Components.Mover.HitGround += velocity => { if (behaviour.State != BehaviourState.Attacked) Play(global::Animations.Land); };
        GetComponent<Health>().Damaged += PlayDamage;
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);
        // Events is null until Start runs, so a SetActive call before then only reaches the base.
        if (Events != null)
            Events.Enabled = active;
    }

    public void PlayTurn() { Play(global::Animations.Turn); }
    public void PlayAlertEnd() { Play(global::Animations.AlertEnd); }
    public void PlayAlertStand() { Play(global::Animations.AlertStand); }
    public void OnScreamEnd() { Play(global::Animations.ScreamEnd); }
    public void ResetStepping() { Play(global::Animations.Idle); }
    public void StartAim() { Play(global::Animations.StartAim); }
    public void Aim() { Play(global::Animations.Aim); }
    public void StopAim() { Play(global::Animations.StopAim); }
    public void PlayStopperBreak() { Play(global::Animations.StopperBreak); }

    public void Play(Animations animation)
    {
        // Named animations play from the dictionary's library unless their settings override it.
        Play(Settings(animation), Animations.AnimationLibrary);
    }

    /// <summary>Damage the behaviour ignores (frozen, or IgnoreDamages) plays nothing.</summary>
    private void PlayDamage(Parameters param)
    {
        AnimationSettings settings;
        var behaviour = GetComponent<HumanBehaviour>();
        // Health lowers Current before raising Damaged, so a killing hit sees IsDead true and
        // plays no damage clip. A damage type with no entry plays nothing as well.
        if (param != null && !GetComponent<Health>().IsDead && !behaviour.Frozen && !behaviour.IgnoreDamages &&
            DamageAnimations.TryGetValue(param.GetValue<DamageType>("DamageType"), out settings))
            Play(settings, DamageAnimations.AnimationLibrary);
    }

    private AnimationSettings Settings(Animations animation)
    {
        AnimationSettings settings;
        // An animation with no entry gives null, which the private Play treats as nothing to play.
        return Animations.TryGetValue(animation, out settings) ? settings : null;
    }

    /// <summary>A random clip of the settings, from their own library where they override it.</summary>
    private void Play(AnimationSettings settings, tk2dSpriteAnimation library)
    {
        if (settings == null || !settings.PlayAnimation || !settings.HasClips())
            return;
        var animator = SpriteAnimator.Animator;
        var use = settings.OverrideLibrary ? settings.Library : library;
        // With no library to use, the animator keeps the library it already has.
        if (use)
            animator.Library = use;
        animator.Play(settings.GetRandom());
    }
}
