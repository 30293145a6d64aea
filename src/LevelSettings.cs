using System.Collections.Generic;
using System.Linq;

/// <summary>The rules of the level being played.</summary>
public class LevelSettings : ComponentSingleton<LevelSettings>
{
    public bool AllowRiseFromTheDead = true;
    public Challenge Challenge { get; private set; } = new Challenge();
}

/// <summary>The level's challenge: the rules it is made of.</summary>
public class Challenge
{
    public readonly List<ChallengeRule> Rules = new List<ChallengeRule>();

    /// <summary>The first rule of type T, or null.</summary>
    public T GetRule<T>() where T : ChallengeRule
    {
        return Rules.OfType<T>().FirstOrDefault();
    }
}

public abstract class ChallengeRule
{
}

/// <summary>A challenge rule that counts the challenge targets killed.</summary>
public class KillTargetRule : ChallengeRule
{
    public int KilledTargets { get; private set; }

    public void RegisterKilledTarget()
    {
        KilledTargets++;
    }
}
