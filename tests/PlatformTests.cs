/*
 * Tests sign-in and stats through the Galaxy API. A cleared scene should sign in within two ticks,
 * and an unlocked achievement and the killed_cops stat should survive a second clear. Empty
 * credentials should leave the user signed out, and a failed stats request should disable
 * achievements.
 */
using System.Collections.Generic;
using Galaxy.Api;
using UnityEngine;
using Xunit;

public class PlatformTests
{
    static void KillCop()
    {
        // Spawns a Cop and reports it killed by a bite, which the first test expects to raise
        // killed_cops by one.
        var cop = Scene.Human("Cop", Vector3.zero, HumanAttitude.Neutral, CharacterType.Cop);
        cop.GetComponent<AchievementTracker>().AddKilledHuman(Scene.Damage(DamageType.Bite, null));
    }

    [Fact]
    public void SignsInAndStatsRoundTripThroughThePlatform()
    {
        Scene.Clear();
        Assert.NotNull(GalaxyManager.Instance);
        Scene.Tick(2);
        Assert.True(GalaxyManager.IsUserSignedIn);
        KillCop();
        AchievementManager.Instance.UnlockAchievement(AchievementType.BaseJump);
        Scene.Tick();
        int stored = GalaxyInstance.Stats().GetStatInt("killed_cops");

        Scene.Clear();
        // Right after the clear the achievement is locked again and reads unlocked only after
        // sign-in, so its state is expected to come back from the platform.
        Assert.True(AchievementManager.Instance.IsAchievementLocked(AchievementType.BaseJump));
        Assert.NotNull(GalaxyManager.Instance);
        Scene.Tick(2);
        Assert.False(AchievementManager.Instance.IsAchievementLocked(AchievementType.BaseJump));
        KillCop();
        Scene.Tick();
        Assert.Equal(stored + 1, GalaxyInstance.Stats().GetStatInt("killed_cops"));
    }

    [Fact]
    public void EmptyCredentialsLeaveItSignedOut()
    {
        Scene.Clear();
        var logs = new List<LogType>();
        System.Action<string, string, LogType> log = (message, trace, type) => logs.Add(type);
        Application.logMessageReceived += log;
        Scene.Galaxy("", "secret");
        Application.logMessageReceived -= log;
        Scene.Tick(2);
        // Exactly one log entry, of type Exception, is expected for the empty user name, and Save
        // must not throw while signed out.
        Assert.Equal(new[] { LogType.Exception }, logs);
        Assert.False(GalaxyManager.IsUserSignedIn);
        AchievementStats.Save();
        Assert.Throws<System.InvalidOperationException>(() => GalaxyInstance.Stats());
    }

    [Fact]
    public void AStatsFailureDisablesAchievements()
    {
        Scene.Start();
        GalaxyManager.Instance.User.SignOut();
        GalaxyManager.Instance.Stats.RequestUserStatsAndAchievements();
        Scene.Tick();
        Assert.False(AchievementManager.Instance.enabled);
        AchievementManager.Instance.UnlockAchievement(AchievementType.Pancake);
        Assert.True(AchievementManager.Instance.IsAchievementLocked(AchievementType.Pancake));
    }
}
