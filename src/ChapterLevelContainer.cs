/*
 * Groups the levels played at one step of a chapter together with that step's texts and display
 * options.
 */
using C5;

public class ChapterLevelContainer
{
	public ulong Id;

	public LocalizableString Title = new LocalizableString();
	public LocalizableString Objective = new LocalizableString();
	public LocalizableString ChallengeTitle = new LocalizableString();
	public LocalizableString Challenge = new LocalizableString();
	public HashedArrayList<ChapterLevel> Levels = new HashedArrayList<ChapterLevel>();

	public bool ShowControls;
	public bool ShowMutationChart;

	/// <summary>
	/// Falls back to the first level when none is marked main; with an empty Levels list the
	/// fallback index fails.
	/// </summary>
	public ChapterLevel GetMainLevel()
	{
		foreach (ChapterLevel level in Levels)
		{
			if (level.IsMain)
			{
				return level;
			}
		}
		return Levels[0];
	}
}
