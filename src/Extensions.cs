/*
 * Extension helpers for strings, arrays, collections, game objects, sprite clips and orientation;
 * the range checks return a flag rather than throwing.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    public static bool IsNullOrEmpty(this string value)
    {
        return string.IsNullOrEmpty(value);
    }

    /// <summary>A random element, or the default for a null or empty array.</summary>
    public static T GetRandom<T>(this T[] array)
    {
        // Integer Random.Range excludes its upper bound, so a 3-element array yields index 0, 1 or
        // 2.
        return array == null || array.Length == 0 ? default(T) : array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static bool IsIndexValid<T>(this ICollection<T> collection, int index)
    {
        return index >= 0 && index < collection.Count;
    }

    public static bool GetComponent<T>(this GameObject gameObject, out T component)
    {
        component = gameObject.GetComponent<T>();
        return component != null;
    }

    public static Tags GetTags(this GameObject gameObject)
    {
        // A game object without a Tags component gets one added here, so HasAnyTags and HasAllTags
        // can change the object they inspect.
        return gameObject.GetComponent<Tags>() ?? gameObject.AddComponent<Tags>();
    }

    public static bool HasAnyTags(this GameObject gameObject, Tag tags)
    {
        return gameObject.GetTags().HasAny(tags);
    }

    public static bool HasAllTags(this GameObject gameObject, Tag tags)
    {
        return gameObject.GetTags().HasAll(tags);
    }

    public static bool GetFrame(this tk2dSpriteAnimationClip clip, int frameNum, out tk2dSpriteAnimationFrame frame)
    {
        bool valid = clip != null && frameNum >= 0 && frameNum < clip.frames.Length;
        // An out-of-range number gives a null frame and false; a 5-frame clip accepts 0 to 4, so
        // frameNum 5 fails.
        frame = valid ? clip.frames[frameNum] : null;
        return valid;
    }

    public static Orientation Invert(this Orientation orientation)
    {
        // Any value other than Left becomes Left.
        return orientation == Orientation.Left ? Orientation.Right : Orientation.Left;
    }
}
