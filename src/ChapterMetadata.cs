/// <summary>
/// Lightweight record of a chapter's Id and Title, written by ChapterIndex next to each chapter
/// file.
/// </summary>
public class ChapterMetadata : IMetadata
{
	public ulong Id { get; set; }

	public LocalizableString Title
	{
		get
		{
			return title;
		}
		set
		{
			title = value;
		}
	}
	private LocalizableString title = new LocalizableString();
}
