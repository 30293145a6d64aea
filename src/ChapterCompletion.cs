/*
 * Tracks per-container progress for one chapter in LevelCompletion, keyed by container Id, and
 * keeps two counters derived from it. Every query and register call goes through
 * GetLevelCompletion, which creates a default entry on first use, so even a read adds an entry.
 * The counters are recomputed by Load and after each RegisterLevelCompletion.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChapterCompletion
{
	public ulong ChapterId;
	public Chapter Chapter;

	public Dictionary<ulong, LevelCompletion> LevelCompletion = new Dictionary<ulong, LevelCompletion>(10);

	public int UnlockedChallenges { get; private set; }
	public int FinishedLevels { get; private set; }

	public ChapterCompletion(ulong chapterId)
	{
		ChapterId = chapterId;
	}

	public void Load()
	{
		UpdateCompletion();
	}

	// Check
	public bool IsLevelPlayed(ChapterLevelContainer level)
	{
		LevelCompletion completion = GetLevelCompletion(level);
		// A finished level counts as played even if Played was never set.
		return completion.Played || completion.Finished;
	}
	public bool IsLevelFinished(ChapterLevelContainer level)
	{
		return GetLevelCompletion(level).Finished;
	}
	public bool IsLevelUnlocked(ChapterLevelContainer level)
	{
		return !GetLevelCompletion(level).Locked;
	}
	public bool IsLevelChallengeComplete(ChapterLevelContainer level)
	{
		return GetLevelCompletion(level).ChallengeComplete;
	}

	// Registers
	public void UnlockLevel(ChapterLevelContainer level)
	{
		// Register methods ignore null, while the Is* queries throw ArgumentNullException through
		// GetLevelCompletion.
		if(level == null)
		{
			return;
		}

		LevelCompletion completion = GetLevelCompletion(level);
		completion.Locked = false;
	}
	public void RegisterLevelAsPlayed(ChapterLevelContainer level)
	{
		if (level == null)
		{
			return;
		}

		LevelCompletion completion = GetLevelCompletion(level);
		completion.Played = true;
	}
	public void RegisterLevelCompletion(ChapterLevelContainer level, bool challengeComplete)
	{
		if (level == null)
		{
			return;
		}

		LevelCompletion completion = GetLevelCompletion(level);
		completion.Locked = false;
		completion.Finished = true;
		completion.Played = true;

		// The challenge flag is sticky: a later completion without the challenge leaves an earlier
		// success in place.
		if (!completion.ChallengeComplete)
		{
			completion.ChallengeComplete = challengeComplete;
		}

		UpdateCompletion();
	}

	/// <summary>
	/// Counts only finished entries, and challenges only among those. Example: entries finished
	/// with challenge, finished without challenge, and played only give FinishedLevels 2 and
	/// UnlockedChallenges 1.
	/// </summary>
	private void UpdateCompletion()
	{
		UnlockedChallenges = 0;
		FinishedLevels = 0;

		foreach (LevelCompletion levelCompletion in LevelCompletion.Values)
		{
			if (levelCompletion.Finished)
			{
				++FinishedLevels;

				if (levelCompletion.ChallengeComplete)
				{
					++UnlockedChallenges;
				}
			}
		}
	}
	private LevelCompletion GetLevelCompletion(ChapterLevelContainer levelContainer)
	{
		if (levelContainer == null)
		{
			throw new ArgumentNullException("levelContainer");
		}

		if (!LevelCompletion.ContainsKey(levelContainer.Id))
		{
			LevelCompletion completion = new LevelCompletion(levelContainer.Id);
			LevelCompletion.Add(levelContainer.Id, completion);
		}

		return LevelCompletion[levelContainer.Id];
	}
}
