using UnityEngine;

/// <summary>
/// The geometry of a character's vision: its rays spread over Angle around the facing direction turned
/// by DeviationAngle, out to Distance.
/// </summary>
public class VisionCone : BaseComponent
{
    public int RayCount { get; set; } = 5;
    public float Angle { get; set; } = 60f;
    public float Distance { get; set; } = 8f;
    public float DeviationAngle { get; set; }
    public float Direction { get; private set; }

    /// <summary>The angle of each ray, set by UpdateAngles.</summary>
    public float[] RayAngles { get; private set; }

    public void ResetDirection()
    {
        Direction = 0f;
    }

    public void ResetDeviatonAngle()
    {
        DeviationAngle = 0f;
    }

    public void UpdateAngles(bool resetDirection)
    {
        if (resetDirection)
            ResetDirection();
        RayAngles = new float[RayCount];
        for (int i = 0; i < RayCount; i++)
            RayAngles[i] = Direction + DeviationAngle - Angle / 2f + (RayCount > 1 ? Angle * i / (RayCount - 1) : Angle / 2f);
    }

    /// <summary>The angle up or down to the target, within range, seen from the way it faces.</summary>
    public float GetAngle(Vector3 target, Range range)
    {
        return range.Clamp(Elevation(target - transform.position));
    }

    /// <summary>Within Distance, in front, and within half of Angle of the deviated direction.</summary>
    public bool Contains(Vector3 point)
    {
        var delta = point - transform.position;
        return delta.magnitude <= Distance && delta.x * transform.right.x >= 0f &&
            Mathf.Abs(Elevation(delta) - Direction - DeviationAngle) <= Angle / 2f;
    }

    /// <summary>The angle in degrees up or down to an offset, whichever way it lies.</summary>
    private static float Elevation(Vector3 delta)
    {
        return Mathf.Atan2(delta.y, Mathf.Abs(delta.x)) * 180f / Mathf.PI;
    }

    public float LookAt(Vector3 target, Range range)
    {
        DeviationAngle = GetAngle(target, range);
        UpdateAngles(false);
        return DeviationAngle;
    }
}
