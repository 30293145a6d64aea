/*
 * Serializable animation setup: a list of clip names with an optional library override. The two
 * dictionaries, keyed by DamageType and by Animations, install their enum comparers after
 * deserialization.
 */
using System;

[Serializable]
public class AnimationSettings
{
	public bool OverrideLibrary;
    public tk2dSpriteAnimation Library;
    public string[] Clips;
    public bool PlayAnimation = true;
	
	public string GetRandom()
    {
        return Clips.GetRandom();
    }
	
	public bool HasClips()
    {
        return Clips != null && Clips.Length > 0;
    }
	
	public override int GetHashCode()
    {
        return Clips.GetHashCode();
    }
	
	/// <summary>
	/// Equality and hash both use the Clips array reference, so two settings holding equal but
	/// separate arrays are not equal.
	/// </summary>
	public override bool Equals(object obj)
    {
        var other = obj as AnimationSettings;
        return other != null &&
            other.Clips == Clips;
    }
}

[Serializable]
public class DamageAnimations : UnityDictionary<DamageType, AnimationSettings>
{
	public tk2dSpriteAnimation AnimationLibrary;

    protected override void OnDeserialize()
	{
        SetComparer(DamageTypeComparer.Instance);
	}
}

[Serializable]
public class AnimationsSettingsDictionary : UnityDictionary<Animations, AnimationSettings>
{
	public tk2dSpriteAnimation AnimationLibrary;

    protected override void OnDeserialize()
	{
        SetComparer(AnimationsComparer.Instance);
	}
}
