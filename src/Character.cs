using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hub of a character: holds its components, hands what its sensors, mover and health report on to
/// its behaviour, and relays the behaviour's own alert, scare, idle and target-lost calls back to it.
/// </summary>
public class Character : BaseComponent
{
    public CharacterType CharacterType;

    private CharacterComponents components;
    public CharacterComponents Components
    {
        get { return components ?? (components = new CharacterComponents(gameObject)); }
    }

    private readonly HashSet<GameObject> seen = new HashSet<GameObject>();

    public CharacterBehaviour Behaviour { get { return GetComponent<CharacterBehaviour>(); } }

    /// <summary>The sensor zones, as the scene sets them.</summary>
    public Trigger Vision, DangerZone, AlertZone;

    protected override void Start()
    {
        base.Start();
        var behaviour = Behaviour;
        var health = GetComponent<Health>();
        if (CharacterType == CharacterType.Zombie)
        {
            EndGameCondition.Instance.ZombiesRemainingCondition.Add();
            health.Died += param => EndGameCondition.Instance.ZombiesRemainingCondition.Kill();
        }
        if (behaviour == null)
            return;

        health.Damaged += behaviour.OnDamage;
        health.Died += behaviour.OnDie;
        // Once dead, it no longer senses, moves, aims or fires.
        health.Died += param => behaviour.SetActive(false);
        var mover = Components.Mover;
        mover.DirectionChanged += behaviour.OnDirectionChange;
        mover.SpeedChanged += behaviour.OnSpeedChange;
        mover.Stuck += behaviour.OnStuck;
        mover.Fell += behaviour.OnFall;
        mover.HitGround += behaviour.OnHitGround;
        mover.HitWall += behaviour.OnHitWall;
        Components.Vision.Entered += See;
        Components.Vision.Stayed += See;
        Components.Vision.Exited += Unsee;
        Components.DangerZone.Entered += behaviour.OnDanger;
        Components.AlertZone.Entered += OnAlert;
        behaviour.Initialize();
    }

    /// <summary>What is in the vision zone is seen while its vision cone holds it; the dead are not looked at.</summary>
    private void See(GameObject target)
    {
        var health = target.GetComponent<Health>();
        if (health && health.IsDead)
            return;
        if (Behaviour.VisionCone.Contains(target.transform.position))
        {
            seen.Add(target);
            Behaviour.OnVision(target);
        }
        else
            Unsee(target);
    }

    /// <summary>Losing the aimed target from sight loses the target, as its death does.</summary>
    private void Unsee(GameObject target)
    {
        if (!seen.Remove(target))
            return;
        bool aimed = target.transform == Behaviour.Attacker.Target;
        Behaviour.OnVisionLost(target);
        if (aimed)
            OnTargetLost();
    }

    public void OnAlert(GameObject alert)
    {
        Behaviour.OnAlert(alert);
    }

    public void OnAlert(GameObject alert, Vector3 position, float radius)
    {
        Behaviour.OnAlert(alert, position, radius);
    }

    public void OnScared()
    {
        Behaviour.OnScared();
    }

    public void OnTargetLost()
    {
        Behaviour.OnTargetLost();
    }

    public void OnIdle()
    {
        Behaviour.OnIdle();
    }

    /// <summary>Ends a step-over; a cancelled one leaves the character falling where it stands.</summary>
    public void AfterStepping(bool stepped)
    {
        Components.Climber.ResetState();
        Components.Mover.EndStepping(stepped);
    }
}

/// <summary>The components of a character, looked up once on its object and children.</summary>
public class CharacterComponents
{
    public readonly Stopper Stopper;
    public readonly Patroller Patroller;
    public readonly Interact Interact;
    public readonly Trigger Vision, DangerZone, AlertZone;
    public readonly AlertReporter AlertReporter;
    public readonly PhysicObjectThrower PhysicObjectThrower;
    public readonly CharacterSignalProxy CharacterSignalProxy;
    public readonly Capsule Capsule;
    public readonly Rigidbody2D Body;
    public readonly FallDamage FallDamage;
    public readonly Mutation Mutation;
    public readonly Mover Mover;
    public readonly Climber Climber;

    public CharacterComponents(GameObject root)
    {
        var character = root.GetComponent<Character>();
        Stopper = root.GetComponentInChildren<Stopper>();
        Patroller = root.GetComponentInChildren<Patroller>();
        Interact = root.GetComponentInChildren<Interact>();
        Vision = character.Vision;
        DangerZone = character.DangerZone;
        AlertZone = character.AlertZone;
        AlertReporter = root.GetComponentInChildren<AlertReporter>();
        PhysicObjectThrower = root.GetComponentInChildren<PhysicObjectThrower>();
        CharacterSignalProxy = root.GetComponentInChildren<CharacterSignalProxy>();
        Capsule = root.GetComponentInChildren<Capsule>();
        Body = root.GetComponent<Rigidbody2D>();
        FallDamage = root.GetComponentInChildren<FallDamage>();
        Mutation = root.GetComponentInChildren<Mutation>();
        Mover = root.GetComponent<Mover>();
        Climber = root.GetComponentInChildren<Climber>();
    }

}
