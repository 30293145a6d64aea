using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary the engine can serialize: its Keys and Values lists are what is saved, and the lookup is
/// rebuilt from them after deserialization, then OnDeserialize runs.
/// </summary>
[Serializable]
public class UnityDictionary<TKey, TValue> : ISerializationCallbackReceiver
{
    public List<TKey> Keys = new List<TKey>();
    public List<TValue> Values = new List<TValue>();

    private Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

    public int Count { get { return dictionary.Count; } }

    public bool TryGetValue(TKey key, out TValue value)
    {
        return dictionary.TryGetValue(key, out value);
    }

    public void OnBeforeSerialize()
    {
        Keys = new List<TKey>(dictionary.Keys);
        Values = new List<TValue>(dictionary.Values);
    }

    public void OnAfterDeserialize()
    {
        dictionary = new Dictionary<TKey, TValue>(dictionary.Comparer);
        for (int i = 0; i < Math.Min(Keys.Count, Values.Count); i++)
            dictionary[Keys[i]] = Values[i];
        OnDeserialize();
    }

    protected virtual void OnDeserialize()
    {
    }

    protected void SetComparer(IEqualityComparer<TKey> comparer)
    {
        dictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
    }
}
