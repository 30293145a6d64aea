using UnityEngine;

/// <summary>Step-over and climb detection: a wall met ahead stops it moving forward until reset.</summary>
public class Climber : BaseComponent
{
    private bool wallAhead;

    public void ResetState()
    {
        wallAhead = false;
    }

    public bool CanMoveForward()
    {
        return enabled && !wallAhead;
    }

    public void Enable(bool enable)
    {
        enabled = enable;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        foreach (var contact in collision.contacts)
            if (contact.normal.x * transform.right.x < -0.5f)
                wallAhead = true;
    }
}
