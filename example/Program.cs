/*
 * Runs five scenes in a fixed order and prints what each one shows: platform stats and
 * achievements, humans reacting to a zombie, an end-game boss target, the chapters in the given
 * folder, and clamping a tile index. Every scene except Tiles begins with Scene.Start. The Scene
 * helpers advance time by frames or seconds, and the scenes read their results back from
 * singletons such as AchievementManager, EndGameCondition and PlayerProgression. The folder
 * becomes Application.persistentDataPath before any scene runs, so every later read of that path
 * sees it. Watch is the shared frame loop that reports each human's state changes as they happen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galaxy.Api;
using Rotorz.Tile;
using UnityEngine;

/// <summary>
/// Plays the engine's part for small scenes and prints what the game's code does. The argument is a
/// folder of chapters (one is made there when it holds none).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // With no argument the folder is example-chapters under the system temp path. Because
        // Chapters creates a chapter only when none is found, repeated runs list the same saved
        // chapter.
        string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "example-chapters");
        Application.persistentDataPath = folder;
        Platform();
        HumanAI();
        EndGame();
        Chapters(folder);
        Tiles();
    }

    static void Title(string title)
    {
        Console.WriteLine();
        Console.WriteLine("== " + title);
    }

    static void Platform()
    {
        Title("Platform sign-in, stats and achievements");
        Scene.Start();
        Console.WriteLine("signed in: " + GalaxyManager.IsUserSignedIn);

        // Each step below drives one kind of event: a cop bitten to death, DNA gained, a
        // contamination used, a long fall landed, and a level completed with true as its last
        // argument. The stat list at the end reads these back.
        var zombie = Scene.Zombie("Zombie", new Vector3(20f, 0f));
        var cop = Scene.Human("Cop", new Vector3(21f, 0f), HumanAttitude.Neutral, CharacterType.Cop);
        Scene.Tick();
        cop.Health.TakeDamage(1000f, Scene.Damage(DamageType.Bite, zombie));
        MutationSelector.Instance.GainDna(120);
        MutationSelector.Instance.UseMutation(MutationType.Contamination, 0);
        zombie.GetComponent<Mover>().Fall();
        // The zombie falls for 10.5 seconds before landing. AchievementTests uses ZombieFallTime +
        // 0.5 for the same long-fall case.
        Scene.Seconds(10.5f);
        Scene.Land(zombie, 5f);
        var chapter = new Chapter();
        PlayerProgression.Instance.RegisterLevelCompletion(chapter, chapter.AddLevelContainer(), true);
        PlayerProgression.Instance.SaveProgression();
        // Loading another scene and ticking once lets work done on a scene change run before the
        // achievements are read. In AchievementTests, Kamikaze likewise unlocks only after
        // LoadScene.
        SceneLoader.LoadScene("Level 2");
        Scene.Tick();

        // Lists, in enum order, every AchievementType that IsAchievementLocked reports as open.
        var unlocked = Enum.GetValues(typeof(AchievementType)).Cast<AchievementType>().Where(a => !AchievementManager.Instance.IsAchievementLocked(a));
        Console.WriteLine("unlocked: " + string.Join(", ", unlocked));
        var stats = GalaxyInstance.Stats();
        // Each stat is read back from the Galaxy stats interface by its platform name, so the
        // printed counts are what was stored there and not the in-game counters.
        foreach (var stat in new[] { "killed_humans", "killed_cops", "eaten_humans", "collected_dna", "used_contaminations", "levels_completion", "challenges_completion" })
            Console.WriteLine($"stored {stat}: {stats.GetStatInt(stat)}");
    }

    /// <summary>Runs frames until the condition holds, printing each change of state; start runs first.</summary>
    static void Watch(float seconds, Action start, Func<bool> until, params HumanBehaviour[] humans)
    {
        // Snapshots each human's starting state so that only changes are printed. ToDictionary
        // throws if the same human is passed twice.
        var states = humans.ToDictionary(h => h, h => h.State);
        // t grows by Scene.Frame on each pass, and the loop stops at the time limit or when the
        // condition holds, whichever comes first. The condition is tested before start, so start
        // never runs if the condition already holds.
        for (float t = 0; t < seconds && !until(); t += Scene.Frame)
        {
            // On the first pass start is called instead of ticking, so the setup happens in the
            // first frame. The exact float compare works because t begins at the literal 0.
            if (t == 0)
                start();
            else
                Scene.Tick();
            foreach (var human in humans.Where(h => states[h] != h.State))
            {
                states[human] = human.State;
                // Time.time is printed right-aligned in six columns with two decimals; for
                // example, 1.5 seconds prints as "  1.50s".
                Console.WriteLine($"{Time.time,6:0.00}s {human.name}: {human.State}");
            }
        }
    }

    static void HumanAI()
    {
        Title("Human AI");
        Scene.Start();
        var combative = Scene.Human("Combative", new Vector3(0f, 0f), HumanAttitude.Combative);
        var fearful = Scene.Human("Fearful", new Vector3(2f, 0f), HumanAttitude.Fearfull);
        var zombie = Scene.Zombie("Zombie", new Vector3(5f, 0f));
        Scene.Tick();

        Console.WriteLine("the zombie comes into sight");
        var zombieHealth = zombie.GetComponent<Health>();
        // Both humans see the zombie in the same first frame. The watch ends once the zombie's
        // health reports dead, or after 10 seconds otherwise.
        Watch(10f, () => { Scene.Enter(combative.Vision, zombie); Scene.Enter(fearful.Vision, zombie); }, () => zombieHealth.IsDead, combative, fearful);
        Console.WriteLine($"zombie health: {zombieHealth.Current}");

        Console.WriteLine("a zombie bites the fearful one");
        var fearfulHealth = fearful.Health;
        // A new zombie named Biter is spawned on the fearful human's position and aimed at it in
        // the first frame. HumanTests shows that setting a weapon target at close range grabs the
        // human.
        Watch(10f, () => Scene.Zombie("Biter", fearful.transform.position).GetComponent<Weapon>().SetTarget(fearful.transform), () => fearfulHealth.IsDead, combative, fearful);
        Console.WriteLine($"fearful health: {fearfulHealth.Current}");
        // HumanTests expects a human's death to add AdnGainOnDeath to the DNA and one to the kill
        // counter, so these lines show what the deaths within the watches added.
        Console.WriteLine($"DNA: {MutationSelector.Instance.Dna}");
        Console.WriteLine($"humans killed: {EndGameCondition.Instance.KillHumanCondition.Killed}");
    }

    static void EndGame()
    {
        Title("End-game target");
        Scene.Start();
        // The challenge rule is added before the boss exists, so it is already in place to count
        // the kill made below.
        LevelSettings.Instance.Challenge.Rules.Add(new KillTargetRule());
        var boss = Scene.Human("Boss", new Vector3(3f, 1f), HumanAttitude.Combative);
        var target = boss.EndGameTarget;
        // The chained assignment sets all four flags to true, from right to left. The next line
        // does the same for four more flags.
        target.RegisterAsTarget = target.ShowHealthBar = target.ChallengeTarget = target.LoseLevelOnDeath = true;
        target.FocusOnDeath = target.ResetTimeOnDeath = target.ChangeSoundOnDeath = target.CameraFollowTarget = true;
        target.AchievementTarget = true;
        target.AchievementId = AchievementType.KilledCops;
        target.FollowOffset = new Vector2(0f, 2f);
        // OnLoseLevel is static, so LevelLost is subscribed only around the kill. Left attached,
        // it would print in every later scene.
        EndGameCondition.OnLoseLevel += LevelLost;
        // OnGameObjectDeserialized is sent by hand, as IDeserializable says the level loader does
        // once an object is read. It is sent only after every target flag is set.
        boss.SendMessage("OnGameObjectDeserialized");
        Scene.Tick(2);
        Console.WriteLine($"camera follows at {CameraScroll.Instance.Position}, zoom {CameraZoom.Instance.Zoom}");
        Console.WriteLine($"targets to kill: {EndGameCondition.Instance.KillTargetCondition.Remaining}");
        // The time scale is lowered to 0.5 before the kill, so the final print shows whether the
        // death, with ResetTimeOnDeath on, changed it.
        Time.timeScale = 0.5f;
        boss.Health.Kill();
        Scene.Seconds(1f);
        EndGameCondition.OnLoseLevel -= LevelLost;
        Console.WriteLine($"targets to kill: {EndGameCondition.Instance.KillTargetCondition.Remaining}");
        Console.WriteLine($"challenge targets killed: {LevelSettings.Instance.Challenge.GetRule<KillTargetRule>().KilledTargets}");
        Console.WriteLine($"camera at {CameraScroll.Instance.Position}, time scale {Time.timeScale}, boss death music {MusicPlayer.Instance.BossDeath}");
        Console.WriteLine($"achievement {target.AchievementId} locked: {AchievementManager.Instance.IsAchievementLocked(target.AchievementId)}");
    }

    static void LevelLost()
    {
        Console.WriteLine("level lost");
    }

    static void Chapters(string folder)
    {
        Title("Chapters in " + folder);
        Scene.Start();
        // ChapterTests shows that this mode writes chapter files as text starting with "{".
        var mode = LevelManager.SourceMode.EditorCustomLevels;
        var index = LevelManager.Instance.Load(mode);
        // A chapter is created only when the index has none. It holds two containers, with levels
        // 100 and 101 in the first and 102 and 103 in the second, and it is saved at once.
        if (index.Chapters.Count == 0)
        {
            var chapter = index.CreateChapter("First Chapter");
            ulong levelId = 100;
            for (int c = 0; c < 2; c++)
            {
                var container = chapter.AddLevelContainer();
                for (int l = 0; l < 2; l++)
                    chapter.AddLevelToContainer(container, new ChapterLevel(levelId++));
            }
            index.SaveChapter(chapter);
        }
        foreach (var chapter in index.Chapters)
        {
            var order = new List<ulong>();
            // The walk starts at the first level of the first container. An empty chapter gives a
            // null level and prints an empty order.
            ChapterLevel level = chapter.Empty ? null : chapter.FirstLevel.Levels[0];
            Chapter next = chapter;
            // The walk stops when no level comes back, when next names another chapter
            // (ChapterTests shows the end cutscene leading into the next chapter), or after 1000
            // steps so that a cycle cannot run forever.
            while (level != null && next == chapter && order.Count < 1000)
            {
                order.Add(level.LevelId);
                chapter.GetNextLevel(level.LevelId, out level, out next);
            }
            Console.WriteLine($"{chapter.Name}: {string.Join(" -> ", order)}");
        }
    }

    static void Tiles()
    {
        Title("Tiles");
        var tiles = new GameObject("Tiles").AddComponent<TileSystem>();
        tiles.RowCount = 4;
        tiles.ColumnCount = 5;
        // Row 9 and column -2 both lie outside the 4-row, 5-column grid. ClampIndex changes the
        // index in place through ref, so the pair printed is the clamped one.
        var index = new TileIndex(9, -2);
        tiles.ClampIndex(ref index);
        Console.WriteLine($"(9, -2) in a 4 x 5 grid: ({index.row}, {index.column})");
    }
}
