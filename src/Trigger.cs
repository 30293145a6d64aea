using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sensor zone: reports what enters it, each frame what stays in it, and what leaves it, while active.
/// </summary>
public class Trigger : BaseComponent
{
    public event Action<GameObject> Entered, Stayed, Exited;

    private readonly List<GameObject> inside = new List<GameObject>();

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!enabled || inside.Contains(other.gameObject))
            return;
        inside.Add(other.gameObject);
        Entered?.Invoke(other.gameObject);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (inside.Remove(other.gameObject))
            Exited?.Invoke(other.gameObject);
    }

    private void Update()
    {
        inside.RemoveAll(o => !o || !o.activeInHierarchy);
        foreach (var o in inside.ToArray())
            Stayed?.Invoke(o);
    }

    private void OnDisable()
    {
        inside.Clear();
    }
}
