using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's completion of each chapter, saved beside the game's data. Saving hands the totals of
/// finished levels and completed challenges on. It starts from what was saved and lives across scene loads.
/// </summary>
public class PlayerProgression : ComponentSingleton<PlayerProgression>
{
    public static event Action<int, int> OnSaveProgression;

    public Dictionary<ulong, ChapterCompletion> Chapters = new Dictionary<ulong, ChapterCompletion>();

    protected override void OnCreate()
    {
        DontDestroyOnLoad();
        LoadProgression();
    }

    public static string FilePath { get { return Path.Combine(Application.persistentDataPath, "progression.json"); } }

    public ChapterCompletion GetCompletion(Chapter chapter)
    {
        ChapterCompletion completion;
        if (!Chapters.TryGetValue(chapter.Id, out completion))
            Chapters[chapter.Id] = completion = new ChapterCompletion(chapter.Id);
        completion.Chapter = chapter;
        return completion;
    }

    public void RegisterLevelAsPlayed(Chapter chapter, ChapterLevelContainer level)
    {
        GetCompletion(chapter).RegisterLevelAsPlayed(level);
    }

    /// <summary>Finishing a level unlocks the one after it in the chapter.</summary>
    public void RegisterLevelCompletion(Chapter chapter, ChapterLevelContainer level, bool challengeComplete)
    {
        var completion = GetCompletion(chapter);
        completion.RegisterLevelCompletion(level, challengeComplete);
        int index = chapter.LevelContainers.IndexOf(level);
        if (chapter.LevelContainers.IsIndexValid(index + 1))
            completion.UnlockLevel(chapter.LevelContainers[index + 1]);
    }

    public void SaveProgression()
    {
        FileHelper.CreateDirectoryIfNotExist(Application.persistentDataPath);
        Serializer.SerializeObjectToFile(FilePath, Chapters, null, false, true);
        OnSaveProgression?.Invoke(Chapters.Values.Sum(c => c.FinishedLevels), Chapters.Values.Sum(c => c.UnlockedChallenges));
    }

    public void LoadProgression()
    {
        Chapters = File.Exists(FilePath)
            ? Serializer.DeserializeObjectFromFile<Dictionary<ulong, ChapterCompletion>>(FilePath, null, false)
            : new Dictionary<ulong, ChapterCompletion>();
        foreach (var completion in Chapters.Values)
            completion.Load();
    }
}
