using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's end: won when no target and no human is left to kill, lost by LoseLevel (a lost target, or
/// the last zombie dead).
/// </summary>
public class EndGameCondition : ComponentSingleton<EndGameCondition>
{
    public static event Action OnLoseLevel;

    public KillCondition<HumanBehaviour> KillHumanCondition { get; private set; } = new KillCondition<HumanBehaviour>();
    public KillCondition<GameObject> KillTargetCondition { get; private set; } = new KillCondition<GameObject>();
    public ZombiesRemainingCondition ZombiesRemainingCondition { get; private set; } = new ZombiesRemainingCondition();

    public bool LevelLost { get; private set; }
    public bool LevelWon { get { return !LevelLost && KillTargetCondition.IsMet && KillHumanCondition.IsMet; } }

    public void LoseLevel()
    {
        if (LevelLost)
            return;
        LevelLost = true;
        OnLoseLevel?.Invoke();
    }
}

/// <summary>What is still to kill; met when nothing is left.</summary>
public class KillCondition<T>
{
    private readonly HashSet<T> remaining = new HashSet<T>();

    public int Killed { get; private set; }
    public int Remaining { get { return remaining.Count; } }
    public bool IsMet { get { return remaining.Count == 0; } }

    public void Add(T item)
    {
        remaining.Add(item);
    }

    public void Remove(T item)
    {
        remaining.Remove(item);
    }

    public void Kill(T item)
    {
        if (remaining.Remove(item))
            Killed++;
    }
}

/// <summary>The zombies alive and dead; the level is lost when none is left alive.</summary>
public class ZombiesRemainingCondition
{
    public int Alive { get; private set; }
    public int Dead { get; private set; }

    public void Add()
    {
        Alive++;
    }

    public void Kill()
    {
        Alive--;
        Dead++;
        if (Alive == 0)
            EndGameCondition.Instance.LoseLevel();
    }
}
