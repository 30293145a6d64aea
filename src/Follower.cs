/*
 * Moves the camera scroll to the target's position plus Offset each frame, but only while
 * UpdateMode is Update and a target is set. In Manual mode the camera moves only when Follow is
 * called.
 */
using UnityEngine;

/// <summary>Keeps the camera at its offset from a target.</summary>
public class Follower : BaseComponent
{
    public enum Mode { Update, Manual }

    public Mode UpdateMode { get; set; }
    public bool FollowRotation { get; set; }
    public Transform Target { get; set; }
    public Vector3 Offset { get; set; }

    private void Update()
    {
        if (UpdateMode == Mode.Update && Target)
            Follow();
    }

    public void Follow()
    {
        CameraScroll.Instance.Position = Target.position + Offset;
        if (FollowRotation)
            CameraScroll.Instance.transform.localRotation = Target.localRotation;
    }
}
