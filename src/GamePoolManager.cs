/*
 * Spawn pops an inactive copy from the prefab's stack, or instantiates a new one and records its
 * prefab. Despawn deactivates a copy and pushes it onto the stack of its recorded prefab. The
 * prefabs map links each copy to its pool key, and reuse depends on that link.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Reuses despawned copies of a prefab; sends OnSpawned and OnDespawned.</summary>
public class GamePoolManager : ComponentSingleton<GamePoolManager>
{
    private readonly Dictionary<Transform, Stack<Transform>> pools = new Dictionary<Transform, Stack<Transform>>();
    private readonly Dictionary<Transform, Transform> prefabs = new Dictionary<Transform, Transform>();

    public Transform Spawn(Transform prefab, Transform parent)
    {
        Stack<Transform> pool;
        Transform spawned;
        if (pools.TryGetValue(prefab, out pool) && pool.Count > 0)
        {
            spawned = pool.Pop();
            spawned.SetParent(parent);
            // A reused copy takes the prefab's local position; its rotation and scale stay as they
            // were left.
            spawned.localPosition = prefab.localPosition;
            spawned.gameObject.SetActive(true);
        }
        else
        {
            spawned = Instantiate(prefab, parent);
            spawned.gameObject.SetActive(true);
            prefabs[spawned] = prefab;
        }
        // The message is sent after activation, so the active object's components receive
        // OnSpawned. By default SendMessage logs an error when no component receives it.
        spawned.gameObject.SendMessage("OnSpawned");
        return spawned;
    }

    /// <summary>An object that did not come from the pool is pooled under itself.</summary>
    public void Despawn(Transform instance)
    {
        // An inactive object is ignored, so a copy is not pushed onto its stack twice.
        if (!instance.gameObject.activeSelf)
            return;
        instance.gameObject.SendMessage("OnDespawned");
        instance.gameObject.SetActive(false);
        Transform prefab;
        if (!prefabs.TryGetValue(instance, out prefab))
            prefabs[instance] = prefab = instance;
        if (!pools.ContainsKey(prefab))
            pools[prefab] = new Stack<Transform>();
        pools[prefab].Push(instance);
    }
}
