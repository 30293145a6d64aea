/// <summary>A character's patrol: interrupted by what it notices, resumed afterwards.</summary>
public class Patroller : BaseComponent
{
    public enum PatrolState { None, Acting, Interrupted, Following, Pushed }

    public PatrolState State { get; set; }

    public void Interrupt()
    {
        // A character that is not patrolling stays None; any other state, Following or Pushed
        // included, becomes Interrupted.
        if (State != PatrolState.None)
            State = PatrolState.Interrupted;
    }

    public void Resume()
    {
        // Only an interrupted patrol resumes, as Acting.
        if (State == PatrolState.Interrupted)
            State = PatrolState.Acting;
    }

    public void OnHitGround()
    {
        // Landing sets Acting from any state, None included.
        State = PatrolState.Acting;
    }
}
