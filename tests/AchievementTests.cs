/*
 * Checks that achievements unlock through the game's trackers and counters when they reach their
 * thresholds, and stay locked just below a threshold or in the wrong circumstances. Each test
 * starts a fresh scene with Scene.Start, makes characters whose AchievementTracker receives kills,
 * and reads the result through AchievementManager.IsAchievementLocked. Thresholds are taken from
 * AchievementStats, so the tests follow whatever values it holds. Some unlocks are expected at
 * once, and others only after a scene change.
 */
using UnityEngine;
using Xunit;

public class AchievementTests
{
    static bool Unlocked(AchievementType type)
    {
        return !AchievementManager.Instance.IsAchievementLocked(type);
    }

    /// <summary>
    /// Makes a zombie or a human of the given type, ticks once, then returns the tracker on that
    /// character. The kills below are reported to this tracker.
    /// </summary>
    static AchievementTracker Tracker(CharacterType type = CharacterType.Human)
    {
        var character = type == CharacterType.Zombie ? Scene.Zombie("Zombie", Vector3.zero)
            : Scene.Human("Human", Vector3.zero, HumanAttitude.Neutral, type).Character;
        Scene.Tick();
        return character.GetComponent<AchievementTracker>();
    }

    /// <summary>
    /// Reports the given number of kills of one damage type to the tracker, each with no attacker
    /// in the damage.
    /// </summary>
    static void Kill(AchievementTracker victim, DamageType type, int times = 1)
    {
        for (int i = 0; i < times; i++)
            victim.AddKilledHuman(Scene.Damage(type, null));
    }

    [Fact]
    public void ThresholdsUnlockThroughTheTracker()
    {
        Scene.Start();
        var cop = Tracker(CharacterType.Cop);
        // The cop tracker gets one bite short of CopKillNeeded. Then come a bite on an Inhuman and
        // a Melee kill, and the test expects neither to count, so KilledCops stays locked until
        // the final cop bite.
        Kill(cop, DamageType.Bite, AchievementStats.CopKillNeeded - 1);
        Kill(Tracker(CharacterType.Inhuman), DamageType.Bite);
        Kill(cop, DamageType.Melee);
        Assert.False(Unlocked(AchievementType.KilledCops));
        Kill(cop, DamageType.Bite);
        Assert.True(Unlocked(AchievementType.KilledCops));

        // Two explosions with three Boomer kills each leave Kamikaze locked. A fourth kill after
        // the second explosion unlocks it once the scene changes, so four kills within one
        // StartExplosion are what the test expects to count.
        cop.StartExplosion();
        Kill(cop, DamageType.Boomer, 3);
        cop.StartExplosion();
        Kill(cop, DamageType.Boomer, 3);
        Assert.False(Unlocked(AchievementType.Kamikaze));
        Kill(cop, DamageType.Boomer);
        SceneLoader.LoadScene("Next");
        Assert.True(Unlocked(AchievementType.Kamikaze));

        Scene.Start();
        // With PlayingCutscene set, four Boomer kills leave Kamikaze locked. No StartExplosion is
        // called in this part.
        GameManager.Instance.PlayingCutscene = true;
        Kill(Tracker(), DamageType.Boomer, 4);
        Assert.False(Unlocked(AchievementType.Kamikaze));
    }

    [Fact]
    public void FastFoodNeedsTenBitesInFifteenSecondsOfOneLevel()
    {
        Scene.Start();
        var human = Tracker();
        // Bites come one second apart, HumanKillTimingNeeded - 1 of them, and then one more at
        // once. With ten needed, that is nine bites over nine seconds plus a tenth at the
        // nine-second mark.
        for (int i = 0; i < AchievementStats.HumanKillTimingNeeded - 1; i++)
        {
            Kill(human, DamageType.Bite);
            Scene.Seconds(1f);
        }
        Assert.False(Unlocked(AchievementType.FastFood));
        Kill(human, DamageType.Bite);
        Assert.True(Unlocked(AchievementType.FastFood));

        Scene.Start();
        human = Tracker();
        // After 20 idle seconds come five bites, a scene change and five more bites. Ten bites
        // close together still leave FastFood locked, because the count is expected not to carry
        // across scenes.
        Scene.Seconds(20f);
        Kill(human, DamageType.Bite, 5);
        SceneLoader.LoadScene("Next");
        human = Tracker();
        Kill(human, DamageType.Bite, 5);
        Assert.False(Unlocked(AchievementType.FastFood));
    }

    [Fact]
    public void FallsAndLandingsOfZombies()
    {
        Scene.Start();
        var zombie = Tracker(CharacterType.Zombie);
        var mover = zombie.GetComponent<Mover>();
        // The tracker is disabled during the first fall, yet LongFall is expected to unlock on
        // landing.
        zombie.enabled = false;
        mover.Fall();
        Scene.Seconds(AchievementStats.ZombieFallTime + 0.5f);
        Scene.Land(zombie, 5f);
        Assert.True(Unlocked(AchievementType.LongFall));

        Scene.Start();
        zombie = Tracker(CharacterType.Zombie);
        zombie.GetComponent<Mover>().Fall();
        // In the second fall, LongFall is still locked one second short of ZombieFallTime. It
        // unlocks half a second past it, while the zombie is still in the air.
        Scene.Seconds(AchievementStats.ZombieFallTime - 1f);
        Assert.False(Unlocked(AchievementType.LongFall));
        Scene.Seconds(1.5f);
        Assert.True(Unlocked(AchievementType.LongFall));

        // An upward speed of 25 and a Boomer repulse, followed by a landing at speed 5, are what
        // SoftLanding expects.
        zombie.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 25f);
        zombie.RepulseZombie(DamageType.Boomer);
        Scene.Land(zombie, 5f);
        Assert.True(Unlocked(AchievementType.SoftLanding));

        // A repulse, a jump and a Fall death give RocketJump but not BaseJump. A jump, a fall and
        // a landing before a Spikes death also do not give BaseJump. Only a jump straight into a
        // Spikes death does.
        zombie.RepulseZombie(DamageType.Boomer);
        zombie.StartJump();
        zombie.GetComponent<Health>().TakeDamage(1000f, Scene.Damage(DamageType.Fall, null));
        Assert.True(Unlocked(AchievementType.RocketJump));
        Assert.False(Unlocked(AchievementType.BaseJump));

        var landed = Tracker(CharacterType.Zombie);
        landed.StartJump();
        landed.GetComponent<Mover>().Fall();
        Scene.Land(landed, 5f);
        landed.GetComponent<Health>().TakeDamage(1000f, Scene.Damage(DamageType.Spikes, null));
        Assert.False(Unlocked(AchievementType.BaseJump));

        var jumper = Tracker(CharacterType.Zombie);
        jumper.StartJump();
        jumper.GetComponent<Health>().TakeDamage(1000f, Scene.Damage(DamageType.Spikes, null));
        Assert.True(Unlocked(AchievementType.BaseJump));

        var tank = Tracker(CharacterType.Zombie);
        // With a tank mutation on the victim, a Squashed death counts as Pancake.
        tank.GetComponent<Mutation>().Mutate(new TankMutation());
        tank.GetComponent<Health>().TakeDamage(1000f, Scene.Damage(DamageType.Squashed, null));
        Assert.True(Unlocked(AchievementType.Pancake));
    }

    [Fact]
    public void LastSacrificeWhenTheLastZombieIsSacrificed()
    {
        Scene.Start();
        var first = Tracker(CharacterType.Zombie);
        var last = Tracker(CharacterType.Zombie);
        // The first Sacrifice leaves one zombie standing, so the level is not lost. Sacrificing
        // the last one loses the level and gives LastSacrifice, while a last zombie dying by Fire
        // loses the level without it.
        first.GetComponent<Health>().TakeDamage(1000f, Scene.Damage(DamageType.Sacrifice, null));
        Assert.False(EndGameCondition.Instance.LevelLost);
        last.GetComponent<Health>().TakeDamage(1000f, Scene.Damage(DamageType.Sacrifice, null));
        Assert.True(EndGameCondition.Instance.LevelLost);
        Assert.True(Unlocked(AchievementType.LastSacrifice));

        Scene.Start();
        Tracker(CharacterType.Zombie).GetComponent<Health>().TakeDamage(1000f, Scene.Damage(DamageType.Fire, null));
        Assert.True(EndGameCondition.Instance.LevelLost);
        Assert.False(Unlocked(AchievementType.LastSacrifice));
    }

    [Fact]
    public void DnaContaminationsAndProgressionCount()
    {
        Scene.Start();
        var mutations = MutationSelector.Instance;
        // DNA gained reaches DnaCollectionNeeded - 1 before the last point, even though 100 is
        // spent on a Boomer in between. So the count is of DNA gained, not DNA held.
        mutations.GainDna(AchievementStats.DnaCollectionNeeded - 2);
        mutations.UseMutation(MutationType.Boomer, 100);
        mutations.GainDna(1);
        Assert.False(Unlocked(AchievementType.CollectedDna));
        mutations.GainDna(1);
        Assert.True(Unlocked(AchievementType.CollectedDna));

        // Locked is checked before each use, so the achievement must stay locked through
        // ContaminationUseNeeded - 1 uses and open on the last.
        for (int i = 0; i < AchievementStats.ContaminationUseNeeded; i++)
        {
            Assert.False(Unlocked(AchievementType.UsedContaminations));
            mutations.UseMutation(MutationType.Contamination, 0);
        }
        Assert.True(Unlocked(AchievementType.UsedContaminations));

        // A new random folder keeps this progression save apart from files written by other runs.
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
        var chapter = new Chapter();
        var progression = PlayerProgression.Instance;
        for (int i = 0; i < AchievementStats.LevelsCompletionNeeded; i++)
            progression.RegisterLevelCompletion(chapter, chapter.AddLevelContainer(), i > 0);
        progression.SaveProgression();
        Assert.True(Unlocked(AchievementType.CompleteLevels));
        Assert.False(Unlocked(AchievementType.CompleteChallenges));
    }
}
