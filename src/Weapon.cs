/*
 * Runs an attacker's fire cycle frame by frame. Update finishes a reload before anything else,
 * drops a target the Attacker no longer reports or whose Health is dead, and otherwise fires when
 * attacks are allowed, the target is within AimRange and the fire interval has passed. Fire spends
 * one round and hands the shot to the CharacterBehaviour, or lands it through AttackHit when there
 * is none.
 */
using UnityEngine;

/// <summary>
/// Aims at its attacker's target and fires at it: each shot hits the target's Health with the attacker's
/// damage type, empties the magazine, and reloads. Keeps the target seen this frame.
/// </summary>
public class Weapon : BaseComponent
{
    public float Damage = 25f;
    public float FireInterval = 0.5f;
    public float ReloadTime = 1f;
    public int MagazineSize = 6;
    public float AttackRange = 1f;
    public float MovingAttackRange = 2f;
    public float AimRange = 6f;
    public ReloadType ReloadType = ReloadType.Magazine;
    public bool AllowAttack = true;

    public WeaponState State { get; private set; }
    public Attacker Attack { get { return GetComponent<Attacker>(); } }
    public bool IsEmpty { get { return ammo <= 0; } }

    /// <summary>
    /// Filled to MagazineSize on create and after a reload, lowered by one per shot.
    /// </summary>
    private int ammo;
    private bool forceAim;
    private Transform visibleTarget;
    /// <summary>
    /// The target a bite last grabbed, so OnGrabbed goes out once per target; RemoveTarget clears
    /// it.
    /// </summary>
    private Transform grabbed;
    private Timer fireTimer;
    private Timer reloadTimer;

    private CharacterBehaviour Behaviour { get { return GetComponent<CharacterBehaviour>(); } }

    protected override void OnCreate()
    {
        ammo = MagazineSize;
    }

    public void SetVisibleTarget(Transform target) { visibleTarget = target; }
    public void RemoveVisibleTarget() { visibleTarget = null; }
    public bool HasVisibleTarget() { return visibleTarget; }

    public bool HasTarget() { return Attack.HasTarget(); }
    public void SetTarget(Transform target) { Attack.SetTarget(target); }
    public bool IsTarget(Transform target) { return Attack.Target == target; }
    public bool CloserThanCurrentTarget(Transform target) { return Attack.IsCloserThanCurrentTarget(target); }

    public void RemoveTarget()
    {
        Attack.RemoveTarget();
        grabbed = null;
        // Reloading and Empty are kept, so a reload under way still completes in Update.
        if (State == WeaponState.Aiming || State == WeaponState.Firing)
            State = WeaponState.Idle;
    }

    public void Idle(bool idle)
    {
        if (idle && State != WeaponState.Reloading && State != WeaponState.Empty)
            State = WeaponState.Idle;
    }

    public void Aim()
    {
        if (State != WeaponState.Reloading && State != WeaponState.Empty)
            State = WeaponState.Aiming;
    }

    /// <summary>
    /// The flag stays set even when Aim is refused during a reload, and applies after the next
    /// shot.
    /// </summary>
    public void ForceAim() { forceAim = true; Aim(); }
    public void StopForceAim() { forceAim = false; }

    public bool IsTargetMoving(Transform target)
    {
        var mover = target.GetComponent<Mover>();
        return mover && mover.CurrentSpeed != MoveSpeed.None;
    }

    /// <summary>
    /// With the defaults, a target 1.5 away is out of AttackRange (1) but within MovingAttackRange
    /// (2) and AimRange (6).
    /// </summary>
    public bool IsInAttackRange(Transform target) { return Attack.Distance(target) <= AttackRange; }
    public bool IsInMovingAttackRange(Transform target) { return Attack.Distance(target) <= MovingAttackRange; }
    public bool IsInAimRange(Transform target) { return Attack.Distance(target) <= AimRange; }

    public bool TargetHasSameDirection(Transform target)
    {
        var mover = target.GetComponent<Mover>();
        return mover && mover.Orientation == GetComponent<Mover>().Orientation;
    }

    /// <summary>The shot lands: the target's health takes the damage; a bite grabs its victim first.</summary>
    public void AttackHit()
    {
        var target = Attack.Target;
        var health = target.GetComponent<Health>();
        // Comparing with grabbed first makes repeated bites on one target go straight to damage.
        if (Attack.DamageType == DamageType.Bite && grabbed != target)
        {
            grabbed = target;
            var victim = target.GetComponent<CharacterBehaviour>();
            if (victim)
                victim.OnGrabbed(transform);
        }
        if (health)
            health.TakeDamage(Damage, new Parameters { { "DamageType", Attack.DamageType }, { "Attacker", transform } });
    }

    /// <summary>A pooled character comes back with no target.</summary>
    private void OnDespawned()
    {
        RemoveTarget();
        RemoveVisibleTarget();
    }

    public void StartReload()
    {
        State = WeaponState.Reloading;
        reloadTimer.Start(ReloadTime);
    }

    private void Update()
    {
        var behaviour = Behaviour;
        if (State == WeaponState.Reloading)
        {
            // On completion the magazine refills and the state goes Idle; firing waits for the
            // next frame because of the return below.
            if (reloadTimer.IsComplete())
            {
                ammo = MagazineSize;
                State = WeaponState.Idle;
                if (behaviour)
                    behaviour.OnReloaded();
            }
            return;
        }
        if (!HasTarget())
        {
            // The Attacker reports no target while Target is still set: it is cleared and the
            // character is told through OnTargetLost.
            if (Attack.Target)
            {
                Attack.RemoveTarget();
                if (behaviour)
                    behaviour.Character.OnTargetLost();
            }
            return;
        }
        var health = Attack.Target.GetComponent<Health>();
        if (health && health.IsDead)
        {
            RemoveTarget();
            if (behaviour)
                behaviour.Character.OnTargetLost();
            return;
        }
        // IsComplete stops the timer once true, so an unstarted timer lets a shot fire at once;
        // with FireInterval 0.5 and a shot at 2.0 the next waits until Time.time reaches 2.5.
        if (!AllowAttack || !IsInAimRange(Attack.Target) || (fireTimer.Started && !fireTimer.IsComplete()))
            return;
        Fire(behaviour);
    }

    private void Fire(CharacterBehaviour behaviour)
    {
        // The magazine shows as empty only on the attempt after its last round: with MagazineSize
        // 6 the seventh attempt sets Empty instead of firing.
        if (IsEmpty)
        {
            State = WeaponState.Empty;
            if (behaviour)
                behaviour.OnMagazineEmpty();
            else
                StartReload();
            return;
        }
        fireTimer.Start(FireInterval);
        State = WeaponState.Firing;
        Attack.State = AttackerState.Attacking;
        ammo--;
        if (behaviour)
        {
            behaviour.OnAttack();
            behaviour.OnAttackHit();
        }
        else
            AttackHit();
        // With no target left after the hit, state stays Firing, the attacker stays Attacking and
        // OnAttackStop is not sent.
        if (!Attack.Target)
            return;
        Attack.State = AttackerState.Aiming;
        State = forceAim ? WeaponState.Aiming : WeaponState.Idle;
        if (behaviour)
            behaviour.OnAttackStop();
    }
}
