using DG.Tweening;
using UnityEngine;

/// <summary>Where the camera looks.</summary>
public class CameraScroll : ComponentSingleton<CameraScroll>
{
    private Tween move;

    public Vector3 Position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    /// <summary>Stops following and pans to the target over time seconds.</summary>
    public void LooAt(Transform target, float time)
    {
        var follower = GetComponent<Follower>();
        if (follower)
            follower.enabled = false;
        move.Kill();
        Vector3 from = Position, to = target.position;
        float t = 0f;
        move = DOTween.To(() => t, value => { t = value; Position = from + (to - from) * t; }, 1f, time);
    }
}
