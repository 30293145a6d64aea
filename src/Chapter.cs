/*
 * Holds a chapter's ordered list of level containers and answers progression queries over them.
 * Each container holds one or more levels, and each level may have an alternate. Containers get
 * random ids unique within the chapter, tracked in existingIds, which is rebuilt after
 * deserialization and by FixDuplicatedLevelIdentifiers. GetNextLevel and GetAlternateLevel resolve
 * a level id to its container through GetLevelContainer. They then step to the next level, then
 * the next container, then hand off to LevelManager for the next chapter, with an optional end
 * cutscene placed after the last container.
 */
using System;
using System.Linq;
using C5;
using Newtonsoft.Json;
using System.Runtime.Serialization;

[Serializable]
public class Chapter : IIndexedFile
{
	public LocalizableString Title = new LocalizableString();
	public string Description = "";
	public string IconPath = "";
	public bool Visible = true;
	public bool NeedUnlock = true;

	public bool PlayEndCutscene = false;
	public ChapterLevel EndCutscene;
	/// <summary>
	/// Serialized despite being private so the container order survives saving and loading; other
	/// code reaches it through LevelContainers.
	/// </summary>
	[JsonProperty]
	private readonly HashedArrayList<ChapterLevelContainer> levels = new HashedArrayList<ChapterLevelContainer>();

	/// <summary>
	/// Container ids only, not level ids; rebuilt on deserialization and by
	/// FixDuplicatedLevelIdentifiers, otherwise kept current by GetNewId and RemoveId.
	/// </summary>
	private readonly HashSet<ulong> existingIds = new HashSet<ulong>();

	/// <summary>
	/// Draws random values until one is absent from existingIds, then records it, so the result
	/// differs from every id currently tracked.
	/// </summary>
	private ulong GetNewId()
	{
		ulong id = (ulong)UnityEngine.Random.Range(1, ulong.MaxValue);
		while (existingIds.Contains(id))
		{
			id = (ulong)UnityEngine.Random.Range(1, ulong.MaxValue);
		}
		existingIds.Add(id);

		return id;
	}
	private void RemoveId(ulong id)
	{
		existingIds.Remove(id);
	}

	public ulong Id { get; set; }
	[JsonIgnore] public string Name { get; set; }
	[JsonIgnore] public string Path { get; set; }

	/// <summary>
	/// Identity is Id alone, so a copy freshly deserialized from disk equals the indexed instance
	/// and collections can find or remove it.
	/// </summary>
	public override int GetHashCode() { return Id.GetHashCode(); }
	public override bool Equals(object obj)
	{
		Chapter other = obj as Chapter;
		if (other == null)
			return false;
		return other.Id == Id;
	}

	/// <summary>
	/// Rebuilds existingIds from the loaded containers so later GetNewId calls cannot hand out an
	/// id a loaded container already uses.
	/// </summary>
	[OnDeserialized]
	internal void OnDeserialized(StreamingContext context)
	{// Recalculate existing ids
		existingIds.Clear();
		foreach (ChapterLevelContainer container in LevelContainers)
		{
			existingIds.Add(container.Id);
		}
	}

	/// <summary>
	/// Walks containers in order and keeps the first holder of each id; a later repeat gets a new
	/// id. Example: ids 5, 5, 7 keep the first 5, give the second container a fresh random id, and
	/// keep 7.
	/// </summary>
	public void FixDuplicatedLevelIdentifiers()
	{
		existingIds.Clear();
		foreach (ChapterLevelContainer container in LevelContainers)
		{
			if (existingIds.Contains(container.Id))
			{
				container.Id = GetNewId();
			}
			existingIds.Add(container.Id);
		}
	}
	/// <summary>
	/// Uses its own set, leaving existingIds untouched, and stops at the first repeat.
	/// </summary>
	public bool HasDuplicatedLevelIds()
	{
		HashSet<ulong> ids = new HashSet<ulong>();
		foreach (ChapterLevelContainer container in LevelContainers)
		{
			if (ids.Contains(container.Id))
			{
				return true;
			}
			ids.Add(container.Id);
		}
		return false;
	}

	[JsonIgnore]
	public bool Empty { get { return levels.Count <= 0; } }
	[JsonIgnore]
	public ChapterLevelContainer FirstLevel { get { return levels[0]; } }
	[JsonIgnore]
	public ChapterLevelContainer LastLevel { get { return levels[MainLevelCount - 1]; } }
	[JsonIgnore]
	public HashedArrayList<ChapterLevelContainer> LevelContainers { get { return levels; } }
	[JsonIgnore]
	public int MainLevelCount { get { return levels.Count; } }

	// Level Container Managing
	public bool ContainsLevel(ulong levelId)
	{
		ChapterLevelContainer _;
		// Matches container ids, not the LevelId of the ChapterLevel entries.
		return levels.Find(level => level.Id == levelId, out _);
	}
	public ChapterLevelContainer AddLevelContainer()
	{
		ChapterLevelContainer newContainer = new ChapterLevelContainer() { Id = GetNewId() };
		levels.Add(newContainer);
		return newContainer;
	}
	public ChapterLevel AddLevelToContainer(ChapterLevelContainer container, ChapterLevel level)
	{
		container.Levels.Add(level);

		level.Container = container;

		// The first level put into a container becomes its main level; later additions leave
		// IsMain unchanged.
		if (container.Levels.Count == 1)
		{
			level.IsMain = true;
		}

		return level;
	}
	public void RemoveLevelContainer(ChapterLevelContainer chapterLevel)
	{
		// Frees the id so GetNewId may hand it out again.
		RemoveId(chapterLevel.Id);
		levels.Remove(chapterLevel);
	}
	public void RemoveLevelFromContainer(ChapterLevelContainer container, ChapterLevel chapterLevel)
	{
		container.Levels.Remove(chapterLevel);
	}

	public ChapterLevelContainer GetLevel(ulong levelId)
	{
		ChapterLevelContainer container;
		if (levels.Find(level => level.Id == levelId, out container))
		{
			return container;
		}

		return null;
	}
	private int GetLevelIndex(ulong levelId, HashedArrayList<ChapterLevel> source)
	{
		return source.FindIndex(level => level.LevelId == levelId);
	}

	/// <summary>
	/// Trace with containers A [1, 2] and B [3]. From 1 the next level is 2 in A, and from 2, the
	/// last of A, it is 3, the first of B. From 3, in the last container, it is EndCutscene if
	/// PlayEndCutscene is set, otherwise the first level of the next chapter's first container.
	/// </summary>
	public bool GetNextLevel(ulong currentLevelId, out ChapterLevel nextLevel, out Chapter nextChapter)
	{
		nextChapter = this;
		// Cut scene logic
		if (PlayEndCutscene && currentLevelId == EndCutscene.LevelId)
		{
			// Get next chapter
			nextChapter = LevelManager.GetNextChapter(this);
			// Confirm it exists
			if (nextChapter != null)
			{
				// Set next level as it's first
				nextLevel = nextChapter.FirstLevel.Levels[0];
				return true;
			}
			nextLevel = null;
			return false;
		}

		ulong parentId;
		// parentId is the id of the listed level, so an alternate level continues from the
		// position of the level it is attached to.
		ChapterLevelContainer currentLevel = GetLevelContainer(currentLevelId, out parentId);
		if (currentLevel != null)
		{
			// Get Level index
			int index = GetLevelIndex(parentId, currentLevel.Levels);
			// If last level
			if (index == currentLevel.Levels.Count - 1)
			{
				// Get container index
				int containerIndex = levels.IndexOf(currentLevel);
				// Check if it it last level on the chapter
				if (containerIndex == levels.Count - 1)
				{
					// Chapter end
					// Set cut scene level if it is on
					if (PlayEndCutscene)
					{
						// Set as next cut scene
						nextLevel = EndCutscene;
						return true;
					}
					else
					{
						// Get next chapter
						nextChapter = LevelManager.GetNextChapter(this);
						// Confirm it exists
						if (nextChapter != null)
						{
							// Set next level as it's first
							nextLevel = nextChapter.FirstLevel.Levels[0];
							return true;
						}
					}
				}
				else
				{
					// It is not last level of the chapter so we move to the next container
					ChapterLevelContainer nextContainer = levels[containerIndex + 1];
					// Set next level as the first one of the next container
					nextLevel = nextContainer.Levels[0];
					return true;
				}
			}
			else
			{
				// Same container different level
				nextLevel = currentLevel.Levels[index + 1];
				return true;
			}
		}
		// Reached when the id is in no container, or when the chapter ends with no cutscene and
		// LevelManager has no next chapter.
		nextLevel = null;
		return false;
	}
	/// <summary>
	/// Only a level found directly in its container's Levels yields its AlternateLevel; the end
	/// cutscene never has one.
	/// </summary>
	public bool GetAlternateLevel(ulong currentLevelId, out ChapterLevel alternateLevel)
	{
		// Cut scene logic
		if (PlayEndCutscene && currentLevelId == EndCutscene.LevelId)
		{
			alternateLevel = null;
			return false;
		}

		ulong parentId;
		ChapterLevelContainer currentContainer = GetLevelContainer(currentLevelId, out parentId);
		if (currentContainer != null)
		{
			ChapterLevel currentLevel = currentContainer.Levels.FirstOrDefault(level => level.LevelId == currentLevelId);
			if (currentLevel != null)
			{
				alternateLevel = currentLevel.AlternateLevel;
				return alternateLevel != null;
			}
		}
		alternateLevel = null;
		return false;
	}

	/// <summary>
	/// Collects listed levels and their alternates; EndCutscene is not visited.
	/// </summary>
	public HashSet<ulong> GetAllLevelIds()
	{
		HashSet<ulong> ids = new HashSet<ulong>();
		foreach (ChapterLevelContainer levelContainer in levels)
		{
			foreach (ChapterLevel level in levelContainer.Levels)
			{
				ids.Add(level.LevelId);
				if (level.AlternateLevel != null)
				{
					ids.Add(level.AlternateLevel.LevelId);
				}
			}
		}
		return ids;
	}

	// Iteration
	public ChapterLevelContainer GetLevelContainer(ulong id)
	{
		ulong parentLevel;
		return GetLevelContainer(id, out parentLevel);
	}
	/// <summary>
	/// Matches either a listed level or its alternate and reports the listed level's id as
	/// parentLevel. The end cutscene maps to the last container with that container's Id as
	/// parentLevel, and an unknown id gives null and 0.
	/// </summary>
	public ChapterLevelContainer GetLevelContainer(ulong id, out ulong parentLevel)
	{
		if (PlayEndCutscene && id == EndCutscene.LevelId)
		{
			parentLevel = levels.Last.Id;
			return levels.Last;
		}

		foreach (ChapterLevelContainer chapterContainer in levels)
		{
			foreach (ChapterLevel level in chapterContainer.Levels)
			{
				if (level.LevelId == id || (level.AlternateLevel != null && level.AlternateLevel.LevelId == id))
				{
					parentLevel = level.LevelId;
					return chapterContainer;
				}
			}
		}
		parentLevel = 0;
		return null;
	}
}
