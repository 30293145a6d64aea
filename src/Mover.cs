using System;
using UnityEngine;

/// <summary>
/// Keeps a character's speed, facing and movement state, moves it each frame, and raises an event when
/// the speed or direction changes and when physics reports a fall, a landing or a wall.
/// </summary>
public class Mover : BaseComponent
{
    public float WalkSpeed = 1.5f;
    public float RunSpeed = 3f;
    public float SprintSpeed = 4.5f;
    public bool MoveOnStart;
    public bool IsGrounded = true;
    public bool OnMovingObject;

    public MoveableState State { get; private set; }
    public MoveSpeed CurrentSpeed { get; private set; }
    public Orientation Orientation { get; private set; }

    public event Action DirectionChanged, SpeedChanged, Stuck, Fell;
    public event Action<float> HitGround;
    public event Action<Vector2> HitWall;

    public void Move(MoveSpeed speed, bool restart = false)
    {
        if (State != MoveableState.Falling && State != MoveableState.Stepping)
            State = speed == MoveSpeed.None ? MoveableState.Stand : MoveableState.Moving;
        if (CurrentSpeed == speed && !restart)
            return;
        CurrentSpeed = speed;
        SpeedChanged?.Invoke();
    }

    /// <summary>Sets the speed, then turns: what the turn sets (a stop when cornered) wins.</summary>
    public void Move(Orientation direction, MoveSpeed speed)
    {
        Move(speed);
        Turn(direction);
    }

    public void MoveToward(Vector3 target, MoveSpeed speed)
    {
        LookToward(target);
        Move(speed);
    }

    public void MoveOpposite(Vector3 target, MoveSpeed speed)
    {
        Move(Toward(target).Invert(), speed);
    }

    public void LookToward(Vector3 target)
    {
        Turn(Toward(target));
    }

    /// <summary>Stops and gives back the speed it was moving at.</summary>
    public MoveSpeed Stop(bool restart = false)
    {
        var last = CurrentSpeed;
        Move(MoveSpeed.None, restart);
        return last;
    }

    public void InvertOrientation()
    {
        Turn(Orientation.Invert());
    }

    public void Fall()
    {
        IsGrounded = false;
        State = MoveableState.Falling;
        Fell?.Invoke();
    }

    public void CanStepOver()
    {
        State = MoveableState.Stepping;
    }

    public void EndStepping(bool stepped)
    {
        if (State != MoveableState.Stepping)
            return;
        if (stepped)
            State = CurrentSpeed == MoveSpeed.None ? MoveableState.Stand : MoveableState.Moving;
        else
            Fall();
    }

    private Orientation Toward(Vector3 target)
    {
        return target.x < transform.position.x ? Orientation.Left : Orientation.Right;
    }

    private void Turn(Orientation orientation)
    {
        if (orientation == Orientation)
            return;
        Orientation = orientation;
        transform.localRotation = Quaternion.Euler(0f, orientation == Orientation.Left ? 180f : 0f, 0f);
        DirectionChanged?.Invoke();
    }

    /// <summary>A pooled character comes back standing.</summary>
    private void OnDespawned()
    {
        CurrentSpeed = MoveSpeed.None;
        State = MoveableState.Stand;
    }

    private void Update()
    {
        if (State != MoveableState.Moving || !IsGrounded)
            return;
        float speed = CurrentSpeed == MoveSpeed.Walk ? WalkSpeed : CurrentSpeed == MoveSpeed.Run ? RunSpeed : CurrentSpeed == MoveSpeed.Sprint ? SprintSpeed : 0f;
        transform.position += new Vector3(Orientation == Orientation.Left ? -speed : speed, 0f) * Time.deltaTime;
    }

    /// <summary>Physics' report: ground under it ends a fall, a wall in front stops it.</summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        foreach (var contact in collision.contacts)
        {
            if (contact.normal.y > 0.5f && !IsGrounded)
            {
                IsGrounded = true;
                State = CurrentSpeed == MoveSpeed.None ? MoveableState.Stand : MoveableState.Moving;
                HitGround?.Invoke(Mathf.Abs(collision.relativeVelocity.y));
            }
            else if (Mathf.Abs(contact.normal.x) > 0.5f)
            {
                HitWall?.Invoke(contact.normal);
                if (IsGrounded && State == MoveableState.Moving)
                    Stuck?.Invoke();
            }
        }
    }
}
