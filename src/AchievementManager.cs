using System;
using System.Collections.Generic;

/// <summary>
/// Keeps which achievements are unlocked, unlocks each once on the platform too, and stores the stats
/// and achievements on the frame after storing is asked. While disabled it neither unlocks nor stores.
/// It lives across scene loads.
/// </summary>
public class AchievementManager : ComponentSingleton<AchievementManager>
{
    private readonly HashSet<AchievementType> unlocked = new HashSet<AchievementType>();
    private bool storingRequested;

    protected override void OnCreate()
    {
        DontDestroyOnLoad();
    }

    public void OnUserStatsReceived()
    {
        AchievementStats.Load();
        unlocked.Clear();
        foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
        {
            bool isUnlocked = false;
            uint unlockTime = 0;
            GalaxyManager.Instance.Stats.GetAchievement(type.ToString(), ref isUnlocked, ref unlockTime);
            if (isUnlocked)
                unlocked.Add(type);
        }
    }

    public void UnlockAchievement(AchievementType type)
    {
        if (!enabled || !unlocked.Add(type))
            return;
        if (GalaxyManager.IsUserSignedIn)
            GalaxyManager.Instance.Stats.SetAchievement(type.ToString());
        RequestStoring();
    }

    public bool IsAchievementLocked(AchievementType type)
    {
        return !unlocked.Contains(type);
    }

    public void RequestStoring()
    {
        storingRequested = true;
    }

    private void Update()
    {
        if (!storingRequested)
            return;
        storingRequested = false;
        AchievementStats.Save();
        if (GalaxyManager.IsUserSignedIn)
            GalaxyManager.Instance.Stats.StoreStatsAndAchievements();
    }
}
