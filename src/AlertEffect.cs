using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled alert: from the frame after it spawns, alerts each character within AlertRadius once, naming
/// its Alerter; a one-shot alert then despawns itself.
/// </summary>
public class AlertEffect : BaseComponent
{
    public bool OneShot = true;
    public float AlertRadius { get; set; }
    public GameObject Alerter { get; set; }

    private readonly HashSet<Character> alerted = new HashSet<Character>();

    private void OnSpawned()
    {
        alerted.Clear();
    }

    private void Update()
    {
        foreach (var collider in Physics2D.OverlapCircleAll(transform.position, AlertRadius))
        {
            var character = collider.GetComponent<Character>();
            if (character && alerted.Add(character) && character.Behaviour && character.Components.AlertZone.enabled)
                character.OnAlert(Alerter);
        }
        if (OneShot)
            GamePoolManager.Instance.Despawn(transform);
    }
}
