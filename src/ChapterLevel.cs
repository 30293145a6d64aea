/*
 * One playable level inside a container, identified by LevelId, with flags marking it main or
 * alternate and an optional AlternateLevel. Changing either flag invokes OnChange, which is
 * excluded from JSON.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class ChapterLevel
{
	public ulong LevelId { get; private set; }
	public ChapterLevelContainer Container;

	private bool isMain = false;
	public bool IsMain
	{
		get
		{
			return isMain;
		}
		set
		{
			// Fires only on a real change, so setting the same value twice notifies once.
			if (value != isMain)
			{
				isMain = value;

				if(OnChange != null)
				{
					OnChange();
				}
			}
		}
	}
	private bool isAlternate = false;
	public bool IsAlternate
	{
		get
		{
			return isAlternate;
		}
		set
		{
			if (value != isAlternate)
			{
				isAlternate = value;

				if (OnChange != null)
				{
					OnChange();
				}
			}
		}
	}

	public ChapterLevel AlternateLevel;

	[JsonIgnore]
	public Action OnChange;

	public ChapterLevel(ulong levelId)
	{
		LevelId = levelId;
	}

	public override bool Equals(object obj)
	{
		ChapterLevel other = obj as ChapterLevel;
		return other != null && other.LevelId == LevelId;
	}
	public override int GetHashCode() { return (int)LevelId; }
}
