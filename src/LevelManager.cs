using System.IO;
using UnityEngine;

/// <summary>Loads the chapters of a source and answers which chapter follows another, across scene loads.</summary>
public class LevelManager : ComponentSingleton<LevelManager>
{
    public enum SourceMode { Chapters, EditorCustomLevels }

    public ChapterIndex Index { get; private set; }

    protected override void OnCreate()
    {
        DontDestroyOnLoad();
    }

    public ChapterIndex Load(SourceMode mode)
    {
        Index = ChapterIndex.Create(mode);
        return Index;
    }

    /// <summary>The game's chapters ship with it; the editor's levels sit in the player's data.</summary>
    public static string GetChaptersPath(SourceMode mode)
    {
        return mode == SourceMode.EditorCustomLevels
            ? Path.Combine(Application.persistentDataPath, "EditorCustomLevels")
            : Path.Combine(Application.streamingAssetsPath, "Chapters");
    }

    public static Chapter GetNextChapter(Chapter chapter)
    {
        return Instance.Index == null ? null : Instance.Index.GetNextChapter(chapter);
    }
}
