/*
 * Holds the shared enums, attributes, interfaces and small data types that the rest of the game
 * builds on. Parameters carries event data such as damage in a string-keyed dictionary read
 * through typed lookups. Range gives clamped values and random values that repeat for the same
 * seed. ExplosionAsset spawns its prefab either from the pool or as a new instance.
 * LevelCompletion starts out locked, and HumanAsset holds a human's vision and aiming defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum DamageType { None, Fall, Sacrifice, Bite, Boomer, Crawler, Contamination, Tank, TankDash, Spit, Spikes, Squashed, Melee, Fire, Gasoline, Electricity, Explosion, Laser, Plasma, Ripped, Bullet }

public enum AchievementType { KilledHumans, Kamikaze, Scream, ZombieCentipede, EatenHumans, KilledCops, KilledZombies, FallenZombies, FastFood, LongFall, LastSacrifice, CollectedDna, CollectedBarrels, CreditTime, UsedContaminations, CompleteLevels, CompleteChallenges, DestroyedWalls, PaintedBlood, DestroyedDoors, SoftLanding, RocketJump, BaseJump, Pancake }

public enum MutationType { Contamination, Boomer, Tank, Spit }

public enum CharacterType { Human, Cop, Inhuman, Zombie }

public enum HumanAttitude { Nothing, Combative, Neutral, Fearfull }

public enum BehaviourState { Idle, Alerted, Fleeing, Attacked, Scared, Screamed, Charging, StartAlert, Attacking }

public enum MoveableState { Stand, Moving, Climbing, Falling, Pushed, Stepping }

public enum MoveSpeed { None, Walk, Run, Sprint }

public enum AttackerState { Idle, Attacking, FinishAttack, StartAiming, Aiming }

public enum WeaponState { Idle, Aiming, Firing, Empty, Reloading }

public enum ReloadType { Magazine, ShellByShell }

public enum InteractableState { Inactive, Active }

public enum SelectionType { Character, Target }

public enum Orientation { Right, Left }

/// <summary>
/// The values are powers of two so several tags can be combined on one object. None is zero and
/// sets no bit.
/// </summary>
[Flags]
public enum Tag { None = 0, Human = 1, Zombie = 2, Vip = 4, Interactable = 8, NoDanger = 16, Sneaky = 32, NoForce = 64 }

/// <summary>The clips a character's animation controller plays.</summary>
public enum Animations { Idle, Turn, AlertStart, AlertStand, AlertEnd, Scream, ScreamEnd, StartAim, Aim, StopAim, Land, Stepping, StopperBreak }

public static class Execution
{
    /// <summary>
    /// Play and Preview are separate bits, so one value can name both modes at once.
    /// </summary>
    [Flags]
    public enum Mode { Play = 1, Preview = 2 }

    /// <summary>Play in the game; Preview while the level editor previews a level.</summary>
    public static Mode Current = Mode.Play;
}

/// <summary>Shows a class or field in the in-game level editor under a label.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
public class SerializeInEditor : Attribute
{
    public readonly string Name;
    public readonly bool Visible, ReadOnly, Advanced;

    /// <summary>
    /// Only the label is required. Visible, ReadOnly and Advanced are all false unless they are
    /// passed.
    /// </summary>
    public SerializeInEditor(string name, bool visible = false, bool readOnly = false, bool advanced = false)
    {
        Name = name;
        Visible = visible;
        ReadOnly = readOnly;
        Advanced = advanced;
    }
}

/// <summary>Called by the level loader once a level object is read.</summary>
public interface IDeserializable
{
    void OnDeserialized();
    void OnGameObjectDeserialized();
}

public interface ISelectable
{
    Transform Root { get; }
}

public interface IIndexedFile
{
    ulong Id { get; set; }
    string Name { get; set; }
    string Path { get; set; }
}

public interface IMetadata
{
    ulong Id { get; set; }
}

public static class GameConf
{
    public const int AdnGain = 10;
}

/// <summary>A damage or event payload by key ("DamageType", "Attacker", "Id").</summary>
public class Parameters : Dictionary<string, object>
{
    /// <summary>The value under key, or the default of T when it is missing.</summary>
    public T GetValue<T>(string key)
    {
        object value;
        // A missing key and a value of another type both give default(T). A stored null fails the
        // is test too, and a boxed int read as float gives 0f, because is does no numeric
        // conversion.
        return TryGetValue(key, out value) && value is T ? (T)value : default(T);
    }
}

[Serializable]
public struct Range
{
    public float MinValue;
    public float MaxValue;

    public Range(float min, float max)
    {
        MinValue = min;
        MaxValue = max;
    }

    /// <summary>The same value in [MinValue, MaxValue] for the same seed.</summary>
    public float GetRandom(int seed)
    {
        // A Random seeded with seed gives the same first NextDouble in [0, 1), which is scaled
        // into the range. For example, with -45 and 45 and a draw of 0.25, the result is -45 +
        // 0.25 × 90 = -22.5. MaxValue itself is never returned, because NextDouble stays below 1.
        return MinValue + (float)new System.Random(seed).NextDouble() * (MaxValue - MinValue);
    }

    public float Clamp(float value)
    {
        // Values below MinValue give MinValue, and values above MaxValue give MaxValue.
        return Mathf.Clamp(value, MinValue, MaxValue);
    }
}

[Serializable]
public class LocalizableString
{
    public bool Localize;
    public string Content;
}

public class LevelCompletion
{
    public ulong Id { get; private set; }
    public bool Played { get; set; }
    public bool Finished { get; set; }
    public bool Locked { get; set; }
    public bool ChallengeComplete { get; set; }

    public LevelCompletion(ulong id)
    {
        Id = id;
        // A new completion starts locked, with every other flag false until progression marks it.
        Locked = true;
    }
}

public class CharacterMutation
{
}

public class TankMutation : CharacterMutation
{
}

/// <summary>The character's shared asset.</summary>
[Serializable]
public class AssetReference
{
    public ScriptableObject Asset;
}

[Serializable]
public class ExplosionAsset
{
    public GameObject Prefab;

    public GameObject CreateGameObject(Transform parent, Vector3 position, bool pooled)
    {
        // pooled chooses GamePoolManager.Spawn over Object.Instantiate. Either way the copy goes
        // under parent and is then moved to position in world space.
        Transform spawned = pooled
            ? GamePoolManager.Instance.Spawn(Prefab.transform, parent)
            : UnityEngine.Object.Instantiate(Prefab.transform, parent);
        spawned.position = position;
        return spawned.gameObject;
    }
}

public class HumanAsset : ScriptableObject
{
    public bool VisionFollowTarget;
    public bool OverrideOnAim;
    /// <summary>
    /// There are two sets of vision settings, plain and Aim. By default the Aim set is narrower and
    /// reaches further: 20 against 60 degrees, and 12 against 8 units.
    /// </summary>
    public int RayCount = 5;
    public float FieldOfView = 60f;
    public float Distance = 8f;
    public int AimRayCount = 3;
    public float AimFieldOfView = 20f;
    public float AimDistance = 12f;
    public Range VisionAngleRange = new Range(-45f, 45f);
    /// <summary>
    /// Both collections start empty, not null.
    /// </summary>
    public ExplosionAsset[] ExplosionAssets = new ExplosionAsset[0];
    public Dictionary<string, GameObject> Attachments = new Dictionary<string, GameObject>();
}
