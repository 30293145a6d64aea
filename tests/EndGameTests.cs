/*
 * Exercises EndGameTarget. Target() starts a scene, optionally adds a KillTargetRule, spawns a
 * combative Boss at (3, 1) and switches on every flag, with a follow offset of (0, 2) and zoom 7.
 * The tests check that OnGameObjectDeserialized registers the target and what killing it changes.
 * They also check that a missing rule is logged while the other effects still run, and which of
 * preview mode, despawn, scene load and destroy undo the registration.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EndGameTests
{
    static EndGameTarget Target(bool withRule = true)
    {
        Scene.Start();
        if (withRule)
            LevelSettings.Instance.Challenge.Rules.Add(new KillTargetRule());
        var target = Scene.Human("Boss", new Vector3(3f, 1f), HumanAttitude.Combative).EndGameTarget;
        target.RegisterAsTarget = target.ShowHealthBar = target.ChallengeTarget = target.LoseLevelOnDeath = true;
        target.FocusOnDeath = target.ResetTimeOnDeath = target.ChangeSoundOnDeath = target.CameraFollowTarget = true;
        target.AchievementTarget = true;
        target.AchievementId = AchievementType.Pancake;
        target.FollowOffset = new Vector2(0f, 2f);
        target.FollowZoom = 7f;
        return target;
    }

    /// <summary>
    /// All three must hold: exactly one kill target remains, the health bar shows this Health, and
    /// the Target selection list holds the target.
    /// </summary>
    static bool Registered(EndGameTarget target)
    {
        List<ISelectable> selections;
        return EndGameCondition.Instance.KillTargetCondition.Remaining == 1 && HealthBar.Instance.Shown.Contains(target.GetComponent<Health>()) &&
            CharacterSelectionManager.Instance.Selections.TryGetValue(SelectionType.Target, out selections) && selections.Contains(target);
    }

    [Fact]
    public void KillingATargetAppliesEachFlag()
    {
        var target = Target();
        int lost = 0;
        System.Action onLose = () => lost++;
        EndGameCondition.OnLoseLevel += onLose;
        target.SendMessage("OnGameObjectDeserialized");
        Assert.True(Registered(target));
        var camera = CameraScroll.Instance;
        // Following is expected to take one tick: target (3, 1) plus offset (0, 2) gives (3, 3).
        Assert.NotEqual(new Vector3(3f, 3f), camera.Position);
        Scene.Tick();
        Assert.Equal(new Vector3(3f, 3f), camera.Position);
        Assert.Equal(7f, CameraZoom.Instance.Zoom);

        // A slowed time scale lets the test see ResetTimeOnDeath bring it back to 1.
        Time.timeScale = 0.5f;
        target.GetComponent<Health>().Kill();
        Scene.Seconds(target.DeathFocusTime * 2f);
        EndGameCondition.OnLoseLevel -= onLose;
        Assert.Equal((0, 1), (EndGameCondition.Instance.KillTargetCondition.Remaining, EndGameCondition.Instance.KillTargetCondition.Killed));
        Assert.Equal(1, LevelSettings.Instance.Challenge.GetRule<KillTargetRule>().KilledTargets);
        Assert.Equal(1, lost);
        // After the death focus, the camera is expected on the target itself at (3, 1), without
        // the follow offset.
        Assert.Equal(new Vector3(3f, 1f), camera.Position);
        Assert.Equal(target.DeathFocusZoom, CameraZoom.Instance.Zoom);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(MusicPlayer.Instance.BossDeath);
        Assert.False(AchievementManager.Instance.IsAchievementLocked(AchievementType.Pancake));

        Time.timeScale = 0.5f;
        MusicPlayer.Instance.SetBossDeath(false);
        camera.Position = Vector3.zero;
        // A second kill of the same target is expected to change nothing: time scale, music flag
        // and camera keep the values set just before it.
        target.KillTarget();
        Scene.Tick(2);
        Assert.Equal((0.5f, false), (Time.timeScale, MusicPlayer.Instance.BossDeath));
        Assert.Equal(Vector3.zero, camera.Position);
    }

    [Fact]
    public void AMissingRuleIsLoggedAndTheOtherEffectsRun()
    {
        var target = Target(false);
        var errors = new List<string>();
        System.Action<string, string, LogType> log = (message, trace, type) => { if (type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += log;
        target.KillTarget();
        Application.logMessageReceived -= log;
        Assert.Equal(new[] { "Kill Target is not set or null" }, errors);
        Assert.True(EndGameCondition.Instance.LevelLost && MusicPlayer.Instance.BossDeath);
    }

    [Fact]
    public void PreviewDespawnAndSceneLoads()
    {
        var target = Target();
        Execution.Current = Execution.Mode.Preview;
        target.SendMessage("OnGameObjectDeserialized");
        Assert.Equal(0, EndGameCondition.Instance.KillTargetCondition.Remaining);
        Assert.Empty(HealthBar.Instance.Shown);

        target = Target();
        target.SendMessage("OnGameObjectDeserialized");
        GamePoolManager.Instance.Despawn(target.transform);
        Assert.Empty(HealthBar.Instance.Shown);
        Assert.False(target.RegisterAsTarget || target.ShowHealthBar || target.LoseLevelOnDeath || target.AchievementTarget);
        // Despawning cleared LoseLevelOnDeath, so this kill is expected not to lose the level.
        target.KillTarget();
        Assert.False(EndGameCondition.Instance.LevelLost);

        target = Target();
        SceneLoader.LoadScene("Next");
        Assert.True(target.RegisterAsTarget && target.ShowHealthBar);
        target = Target();
        target.SendMessage("OnGameObjectDeserialized");
        // The stub destroys immediately, so the flags and selections can be checked on the next
        // lines.
        Object.Destroy(target.gameObject);
        Assert.False(target.RegisterAsTarget || target.ShowHealthBar);
        Assert.DoesNotContain(target, CharacterSelectionManager.Instance.Selections[SelectionType.Target]);
    }
}
