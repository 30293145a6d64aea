using UnityEngine;

/// <summary>The camera: its scroll, its zoom, and what it follows.</summary>
public class CameraManager : ComponentSingleton<CameraManager>
{
    public CameraScroll Scroll { get { return CameraScroll.Instance; } }
    public CameraZoom Zoom { get { return CameraZoom.Instance; } }

    /// <summary>Follows the target from where the camera stands now.</summary>
    public Follower Follow(Transform target)
    {
        var follower = Scroll.GetComponent<Follower>() ?? Scroll.gameObject.AddComponent<Follower>();
        follower.enabled = true;
        follower.Target = target;
        follower.Offset = Scroll.Position - target.position;
        return follower;
    }
}
