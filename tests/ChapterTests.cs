/*
 * Checks chapter navigation, duplicate container ids, chapter files on disk and saved progression.
 * Index gives each test a fresh scene and a new random folder for both persistent and streaming
 * data before loading the chapter index, so tests never see each other's files. Build makes a
 * chapter whose containers hold the given level ids and whose end cutscene has the given id. Next
 * turns GetNextLevel's result into a nullable id.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChapterTests
{
    static ChapterIndex Index(LevelManager.SourceMode mode)
    {
        Scene.Start();
        string folder = Path.Combine(Path.GetTempPath(), "chapter-tests", Path.GetRandomFileName());
        // Both paths point at the same folder, so the test works whichever one the mode reads.
        Application.persistentDataPath = Application.streamingAssetsPath = folder;
        return LevelManager.Instance.Load(mode);
    }

    static Chapter Build(ChapterIndex index, string name, ulong cutscene, params ulong[][] containers)
    {
        var chapter = index.CreateChapter(name);
        foreach (var ids in containers)
        {
            var container = chapter.AddLevelContainer();
            foreach (var id in ids)
                chapter.AddLevelToContainer(container, new ChapterLevel(id));
        }
        chapter.PlayEndCutscene = true;
        chapter.EndCutscene = new ChapterLevel(cutscene);
        return chapter;
    }

    static ulong? Next(Chapter chapter, ulong id, out Chapter nextChapter)
    {
        ChapterLevel level;
        // The returned bool decides the result: false gives null, and level is read only when it
        // is true.
        return chapter.GetNextLevel(id, out level, out nextChapter) ? level.LevelId : (ulong?)null;
    }

    [Fact]
    public void LevelsFollowEachOtherIntoTheNextChapter()
    {
        var index = Index(LevelManager.SourceMode.EditorCustomLevels);
        // Chapter A has containers {1, 2} and {3}, level 11 as the alternate of the first level,
        // and end cutscene 99. Chapter B has {5} and cutscene 98. Both are saved and read back by
        // name before the walk.
        var a = Build(index, "A", 99, new ulong[] { 1, 2 }, new ulong[] { 3 });
        a.GetLevelContainer(1).Levels[0].AlternateLevel = new ChapterLevel(11);
        index.SaveChapter(a);
        index.SaveChapter(Build(index, "B", 98, new ulong[] { 5 }));
        a = index.GetChapterByName("A", false);
        var b = index.GetChapterByName("B", false);

        Chapter next;
        // Inside A, the expected moves are 1 to 2, the alternate 11 also to 2, 2 to 3, and 3 to
        // cutscene 99. Then 99 leads to B's first level, 5, with next set to B. B's cutscene leads
        // nowhere, and an unknown id gives null.
        Assert.Equal(2UL, Next(a, 1, out next));
        Assert.Equal(3UL, Next(a, 2, out next));
        Assert.Equal(2UL, Next(a, 11, out next));
        Assert.Equal(99UL, Next(a, 3, out next));
        Assert.Equal(5UL, Next(a, 99, out next));
        Assert.Equal(b, next);
        Assert.Null(Next(b, 98, out next));
        Assert.Null(Next(a, 1234, out next));

        ChapterLevel alternate;
        Assert.True(a.GetAlternateLevel(1, out alternate));
        Assert.Equal(11UL, alternate.LevelId);
        Assert.False(a.GetAlternateLevel(2, out alternate));
        // The alternate is listed right after the level it belongs to.
        Assert.Equal(new ulong[] { 1, 11, 2, 3 }, a.GetAllLevelIds().ToArray());
    }

    [Fact]
    public void DuplicatedContainerIdsAreFoundAndFixed()
    {
        var chapter = new Chapter();
        var first = chapter.AddLevelContainer();
        // The second container is given the first one's id. The fix is expected to leave the first
        // container in place at index 0.
        chapter.AddLevelContainer().Id = first.Id;
        Assert.True(chapter.HasDuplicatedLevelIds());
        chapter.FixDuplicatedLevelIdentifiers();
        Assert.False(chapter.HasDuplicatedLevelIds());
        Assert.Equal(first, chapter.LevelContainers[0]);
    }

    [Theory]
    [InlineData(LevelManager.SourceMode.EditorCustomLevels)]
    [InlineData(LevelManager.SourceMode.Chapters)]
    public void ChapterFilesRoundTrip(LevelManager.SourceMode mode)
    {
        var index = Index(mode);
        // Level id ulong.MaxValue - 1 shows that very large ids survive the files unchanged.
        var chapter = Build(index, "Story", 99, new ulong[] { ulong.MaxValue - 1, 2 }, new ulong[] { 3 });
        index.SaveChapter(chapter);
        string folder = LevelManager.GetChaptersPath(mode);
        Assert.True(File.Exists(Path.Combine(folder, "Story.chp")) && File.Exists(Path.Combine(folder, "Story.chpm")));
        // Only the custom-levels mode is expected to write a .chp that starts with "{".
        Assert.Equal(mode == LevelManager.SourceMode.EditorCustomLevels, File.ReadAllText(Path.Combine(folder, "Story.chp")).StartsWith("{"));

        // Both lookups pass true as the second argument. The loaded chapter must match in
        // container ids, level ids, container links, cutscene and file path.
        foreach (var loaded in new[] { index.GetChapterById(chapter.Id, true), index.GetChapterByName("Story", true) })
        {
            Assert.Equal(chapter.LevelContainers.Select(c => c.Id), loaded.LevelContainers.Select(c => c.Id));
            Assert.Equal(new[] { ulong.MaxValue - 1, 2UL }, loaded.FirstLevel.Levels.Select(l => l.LevelId));
            // Each loaded level points back to the same container object that holds it.
            Assert.Same(loaded.FirstLevel, loaded.FirstLevel.Levels[1].Container);
            Assert.Equal(99UL, loaded.EndCutscene.LevelId);
            Assert.Equal(Path.Combine(folder, "Story.chp"), loaded.Path);
        }

        // Creating a second chapter named Story gives "Story 1", so chapter names stay unique.
        Assert.Equal("Story 1", index.CreateChapter("Story").Name);
        // An empty Story.png shows that the rename moves files sharing the chapter's name: it
        // becomes Told.png. Renaming to a name already in use returns false.
        File.WriteAllText(Path.Combine(folder, "Story.png"), "");
        Assert.False(index.RemameChapter(chapter, "Story 1"));
        Assert.True(index.RemameChapter(chapter, "Told"));
        Assert.Equal(new[] { "Story 1.chp", "Story 1.chpm", "Told.chp", "Told.chpm", "Told.png" },
            Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));
        // Story 1 is expected to come before Told in chapter order, and Told has no next chapter.
        Assert.Equal("Told", index.GetNextChapter(index.GetChapterByName("Story 1", false)).Name);
        Assert.Null(index.GetNextChapter(index.GetChapterByName("Told", false)));

        // Deleting the chapter removes all its files, the picture included, and the lookup by id
        // then returns null.
        index.DeleteChapter(chapter);
        Assert.Equal(new[] { "Story 1.chp", "Story 1.chpm" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
        Assert.Null(index.GetChapterById(chapter.Id, false));
    }

    [Fact]
    public void CompletionIsCountedAndSavedWithTheProgression()
    {
        var index = Index(LevelManager.SourceMode.EditorCustomLevels);
        var chapter = Build(index, "A", 99, new ulong[] { 1 }, new ulong[] { 2 }, new ulong[] { 3 });
        var containers = chapter.LevelContainers.ToArray();
        var progression = PlayerProgression.Instance;
        var completion = progression.GetCompletion(chapter);
        // The second container is locked before anything has been played.
        Assert.False(completion.IsLevelUnlocked(containers[1]));

        progression.RegisterLevelAsPlayed(chapter, containers[0]);
        Assert.True(completion.IsLevelPlayed(containers[0]) && !completion.IsLevelFinished(containers[0]));
        // Completing once with true and then with false leaves the challenge complete, so a later
        // false does not undo it. Finishing the first container unlocks the second.
        progression.RegisterLevelCompletion(chapter, containers[0], true);
        progression.RegisterLevelCompletion(chapter, containers[0], false);
        Assert.True(completion.IsLevelChallengeComplete(containers[0]));
        Assert.True(completion.IsLevelUnlocked(containers[1]));
        // Finishing the third container without its challenge gives two finished levels and one
        // challenge.
        progression.RegisterLevelCompletion(chapter, containers[2], false);
        Assert.Equal((2, 1), (completion.FinishedLevels, completion.UnlockedChallenges));

        (int, int) saved = (0, 0);
        // OnSaveProgression is static and passes finished levels and challenges. The handler is
        // removed at the end so later tests do not call it.
        System.Action<int, int> onSave = (levels, challenges) => saved = (levels, challenges);
        PlayerProgression.OnSaveProgression += onSave;
        progression.SaveProgression();
        Assert.Equal((2, 1), saved);

        // The next start reads the saved file, and a later save adds to it.
        Object.Destroy(progression.gameObject);
        progression = PlayerProgression.Instance;
        // The newly made progression has read the saved counts and flags back.
        var loaded = progression.Chapters[chapter.Id];
        Assert.Equal((2, 1), (loaded.FinishedLevels, loaded.UnlockedChallenges));
        Assert.True(loaded.IsLevelChallengeComplete(containers[0]) && !loaded.IsLevelPlayed(containers[1]));
        // Marking a level only as played leaves the next save at (2, 1).
        progression.RegisterLevelAsPlayed(chapter, containers[1]);
        progression.SaveProgression();
        PlayerProgression.OnSaveProgression -= onSave;
        Assert.Equal((2, 1), saved);
    }
}
