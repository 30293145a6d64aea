using DG.Tweening;

/// <summary>The camera's zoom.</summary>
public class CameraZoom : ComponentSingleton<CameraZoom>
{
    public float DefaultTime = 0.5f;
    public float Zoom = 10f;
    private Tween zooming;

    public void SetZoom(float zoom, float time)
    {
        // The running tween is stopped first, so an older tween cannot overwrite Zoom after this
        // one.
        zooming.Kill();
        zooming = DOTween.To(() => Zoom, value => Zoom = value, zoom, time);
    }

    public void SetZoom(float zoom, bool animate)
    {
        if (animate)
            SetZoom(zoom, DefaultTime);
        else
        {
            // Stopped here too, or a running tween would undo the instant set.
            zooming.Kill();
            Zoom = zoom;
        }
    }
}
