using System;
using UnityEngine;

/// <summary>
/// Base of a character's behaviour: its state, senses and the components it drives. The Character hub,
/// its sensors, mover, weapon and health call the handlers below.
/// </summary>
public abstract class CharacterBehaviour : BaseBehaviour
{
    public AssetReference Asset = new AssetReference();
    public MoveSpeed DefaultSpeed { get; set; }
    public float MinLandingVelocity = 10f;
    public float FallDamagePerVelocity = 10f;
    public Tag EnemyTag = Tag.Zombie;

    private BehaviourState state;
    /// <summary>Setting another state calls OnStateChanged.</summary>
    public BehaviourState State
    {
        get { return state; }
        set
        {
            // Setting the same state returns early, so OnStateChanged runs only on a real change.
            if (state == value)
                return;
            state = value;
            OnStateChanged();
        }
    }

    public bool Frozen { get; private set; }
    public bool SensesEnabled { get; set; }
    public bool SensesIgnored { get; private set; }
    public bool Selectable { get; private set; }
    public bool IgnoredByAttackers { get; private set; }
    public Attacker Assailant { get; set; }

    public Character Character { get { return GetComponent<Character>(); } }
    public CharacterAnimationController AnimationController { get { return GetComponent<CharacterAnimationController>(); } }
    public Capsule Capsule { get { return Character.Components.Capsule; } }
    public Mover Mover { get { return GetComponent<Mover>(); } }
    /// <summary>
    /// These look the component up on every call; nothing is cached.
    /// </summary>
    public Weapon Weapon { get { return GetComponentInChildren<Weapon>(); } }
    public Attacker Attacker { get { return GetComponentInChildren<Attacker>(); } }
    public VisionCone VisionCone { get { return GetComponentInChildren<VisionCone>(); } }
    public Climber Climber { get { return GetComponentInChildren<Climber>(); } }
    public Health Health { get { return GetComponent<Health>(); } }
    public Mutation Mutation { get { return Character.Components.Mutation; } }
    public Rage Rage { get { return GetComponentInChildren<Rage>(); } }
    public EndGameTarget EndGameTarget { get { return GetComponentInChildren<EndGameTarget>(); } }
    public Rigidbody2D Body { get { return Character.Components.Body; } }
    public Trigger Vision { get { return Character.Components.Vision; } }
    public Trigger DangerZone { get { return Character.Components.DangerZone; } }

    /// <summary>
    /// Subclasses that override this call it to get the default speed, senses and selection.
    /// </summary>
    public virtual void Initialize()
    {
        InitializeDefaultSpeed();
        SensesEnabled = true;
        Selectable = true;
    }

    public void Freeze(bool freeze)
    {
        Frozen = freeze;
    }

    public void EnableSelection(bool enable)
    {
        Selectable = enable;
    }

    public void IgnoredByAttacker(bool ignored)
    {
        IgnoredByAttackers = ignored;
    }

    public void ApplyFallDamage(float velocity)
    {
        // Damage grows with the speed above MinLandingVelocity: at velocity 15 with the defaults,
        // (15 - 10) * 10 = 50. The character itself is named as the attacker.
        Health.TakeDamage((velocity - MinLandingVelocity) * FallDamagePerVelocity,
            new Parameters { { "DamageType", DamageType.Fall }, { "Attacker", transform } });
    }

    public virtual void SetIdle()
    {
        State = BehaviourState.Idle;
    }

    protected virtual void OnStateChanged()
    {
        // Returning to Idle clears who attacked it.
        if (State == BehaviourState.Idle)
            Assailant = null;
    }

    public virtual bool CanAttack()
    {
        // Requires a Weapon among the children; a disabled weapon blocks attacks.
        return !Frozen && Weapon.enabled;
    }

    public virtual bool CanMove()
    {
        // A character in the air cannot move even when not frozen.
        return !Frozen && Mover.IsGrounded;
    }

    public virtual void IgnoreSenses(bool ignored)
    {
        SensesIgnored = ignored;
    }

    public virtual void StopCurrentAction()
    {
        Mover.Stop();
    }

    public abstract void OnGameObjectDeserialized();
    public abstract void InitializeDefaultSpeed();
    public abstract void EnableSenses(bool state);
    public abstract void OnMutationStart(CharacterMutation mutation, bool playAnimation);
    public abstract void OnDirectionChange();
    public abstract void OnSpeedChange();
    protected abstract void CancelClimb();
    public abstract void OnStuck();
    public abstract void OnImminentFall();
    public abstract void OnApplyForce();
    public abstract void OnHitGround(float velocity);
    public abstract void OnHitWall(Vector2 normal);
    public abstract void WillExplodeNearby(Vector3 position, float radius);
    public abstract void CanStepOverWall();
    public abstract void OnInteractNearby(GameObject interact);
    public abstract void OnVision(GameObject target);
    public abstract void OnVisionLost(GameObject target);
    public abstract void AimToward(float angle, bool speedBased, float setAngleDuration, bool playStartAim, bool playDeviations,
        bool keepAlerted, Range stayDeviationAngle, float deviationDuration, bool saveCurrentAngle, Action onComplete = null);
    public abstract void StopAiming(bool playStopAim, bool resetVision);
    public abstract void OnDanger(GameObject danger);
    public abstract void OnWakeUp(GameObject waker);
    public abstract void OnAlert(GameObject alert);
    public abstract void OnAlert(GameObject alert, Vector3 position, float radius);
    public abstract void OnIdle();
    public abstract void ApplyMutationFromBlocker(CharacterMutation mutation);
    public abstract void OnTargetAcquired();
    public abstract void OnTargetLost();
    public abstract void OnStopAiming();
    public abstract void OnTargetMissed();
    public abstract void OnGrabbed(Transform assailant);
    public abstract void OnAttackStart();
    public abstract void OnAttack();
    public abstract void OnAttackHit();
    public abstract void OnAttackStop();
    public abstract void OnReloaded();
    public abstract void ApplyMutationEffect(CharacterMutation mutation);
    public abstract void CancelMutationEffect();
    public abstract void OnSacrificeStart();
    public abstract void OnStartPatroll(bool ignoreSenses);
    public abstract void StartJump();
    public abstract void OnJump();
    public abstract void JumpFall();
    public abstract void StartSpit();
    public abstract void OnSpit();
    public abstract void StopSpit();
    public abstract void OnMagazineEmpty();
    public abstract void OnWeaponEmpty();
    public abstract void OnFall();
    public abstract void OnDamage(Parameters param = null);
    public abstract void OnDie(Parameters param = null);
    public abstract void Select();
    public abstract void DeSelect();
    public abstract void Mutate(CharacterMutation mutation);
    public abstract void OnScared();
    public abstract void OnScreamStart(Vector3 screamPosition);
    public abstract void OnScreamEnd();

    /// <summary>What every pooled character behaviour gets back on reuse.</summary>
    protected class ResetCharacterBehaviour : IResetComponent<BaseComponent>
    {
        private MoveSpeed defaultSpeed;

        /// <summary>
        /// Only the default speed is saved; Reset restores it and puts the flags below back to
        /// their defaults.
        /// </summary>
        public void Save(BaseComponent component)
        {
            defaultSpeed = ((CharacterBehaviour)component).DefaultSpeed;
        }

        public void Reset(BaseComponent component)
        {
            var behaviour = (CharacterBehaviour)component;
            behaviour.DefaultSpeed = defaultSpeed;
            behaviour.Freeze(false);
            behaviour.IgnoreSenses(false);
            behaviour.IgnoredByAttacker(false);
            behaviour.Assailant = null;
            // The field is written directly, so a reset never calls OnStateChanged.
            behaviour.state = BehaviourState.Idle;
        }
    }
}
