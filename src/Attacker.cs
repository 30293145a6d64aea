using UnityEngine;

/// <summary>Who a character attacks, and in which phase of an attack it is.</summary>
public class Attacker : BaseComponent
{
    public DamageType DamageType = DamageType.Bullet;

    public Transform Target { get; private set; }
    public bool Targeting { get; set; }
    public AttackerState State { get; set; }

    private CharacterBehaviour Behaviour { get { return GetComponent<CharacterBehaviour>(); } }

    public bool HasTarget()
    {
        // A destroyed or inactive target counts as no target.
        return Target && Target.gameObject.activeInHierarchy;
    }

    public void SetTarget(Transform target)
    {
        Target = target;
        Targeting = true;
        // A new target always restarts at Aiming, and the behaviour is told.
        State = AttackerState.Aiming;
        if (Behaviour)
            Behaviour.OnTargetAcquired();
    }

    public bool IsCloserThanCurrentTarget(Transform target)
    {
        // With no live target any candidate wins, and the current target counts as closer than
        // itself.
        return !HasTarget() || target == Target || Distance(target) < Distance(Target);
    }

    public void RemoveTarget()
    {
        Target = null;
        Targeting = false;
        State = AttackerState.Idle;
    }

    /// <summary>In front along the way the character faces.</summary>
    public bool IsInFront(Transform target)
    {
        // The sign of right.x gives the facing. A target at the same x counts as in front.
        return (target.position.x - transform.position.x) * transform.right.x >= 0f;
    }

    public float Distance(Transform target)
    {
        return Vector3.Distance(target.position, transform.position);
    }

}
