/*
 * Keeps an object's tags as one flag set that callers add bits to, clear bits from, and test for
 * any or all flags.
 */
using UnityEngine;

/// <summary>The tag set of a game object.</summary>
public class Tags : MonoBehaviour
{
    public Tag Value;

    public void AddTags(Tag tags)
    {
        Value |= tags;
    }

    public void RemoveTags(Tag tags)
    {
        Value &= ~tags;
    }

    public bool HasAny(Tag tags)
    {
        return (Value & tags) != 0;
    }

    public bool HasAll(Tag tags)
    {
        return (Value & tags) == tags;
    }
}
