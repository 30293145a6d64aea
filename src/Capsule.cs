using UnityEngine;

/// <summary>A character's collision capsule; its centre is where others aim.</summary>
public class Capsule : Collider2D
{
    public Vector3 Offset = new Vector3(0f, 0.9f);

    public Vector3 GetPosition()
    {
        return transform.position + Offset;
    }
}
