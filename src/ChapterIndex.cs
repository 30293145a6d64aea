/*
 * Indexes chapter files and their metadata files in one folder through the FileIndex base, and
 * creates, saves, renames and deletes them on disk. Files are named after Chapter.Name, so every
 * path is rebuilt from the name. Each change ends with Refresh so the in-memory index matches the
 * folder. Lookups return either the indexed instance or, with fromDisk, a fresh deserialized copy.
 */
using C5;
using System.IO;

public class ChapterIndex : FileIndex<Chapter, ChapterMetadata>
{
	private const string ChapterExtension = ".chp";
	private const string ChapterMetadataExtension = ".chpm";
	private const string ChapterImageExtension = ".png";

	public HashedArrayList<Chapter> Chapters { get { return Files; } }

	/// <summary>
	/// Editor custom levels are stored as text and other modes as binary; Refresh loads the index
	/// before it is returned.
	/// </summary>
	public static ChapterIndex Create(LevelManager.SourceMode mode)
	{
		ChapterIndex index = new ChapterIndex()
		{
			LoadFileFromDisk = true,
			FileExtension = ChapterExtension,
			MetadataExtension = ChapterMetadataExtension,
			FilesPath = LevelManager.GetChaptersPath(mode),
			UseBinary = mode != LevelManager.SourceMode.EditorCustomLevels
		};
		index.Refresh();
		return index;
	}
	public Chapter GetChapterById(ulong chapterId, bool fromDisk)
	{
		Chapter chapter = FilesById.ContainsKey(chapterId) ? FilesById[chapterId] : null;

		// A fresh copy is read from the file; Path and Name are JSON-ignored, so they are copied
		// over from the indexed entry.
		if (fromDisk && chapter != null)
		{
			Chapter result = Serializer.DeserializeObjectFromFile<Chapter>(chapter.Path, null, UseBinary);
			result.Path = chapter.Path;
			result.Name = chapter.Name;
			return result;
		}
		else
		{
			return chapter;
		}
	}
	public Chapter GetChapterByName(string chapterName, bool fromDisk)
	{
		for (int i = 0; i < Files.Count; ++i)
		{
			Chapter chapter = Files[i];
			if (chapter.Name == chapterName)
			{
				if (fromDisk)
				{
					Chapter result = Serializer.DeserializeObjectFromFile<Chapter>(chapter.Path, null, UseBinary);
					result.Path = chapter.Path;
					result.Name = chapter.Name;
					return result;
				}
				return chapter;
			}
		}

		return null;
	}
	public Chapter CreateChapter(string chapterName)
	{
		FileHelper.CreateDirectoryIfNotExist(FilesPath);

		// The requested name may be altered to avoid an existing file, so the final name is read
		// back from the unique file name and reused for the metadata file.
		string chapterFileName = FileHelper.GetUniqueFileName(FilesPath, chapterName + ChapterExtension);
		chapterName = Path.GetFileNameWithoutExtension(chapterFileName);
		string filePath = Path.Combine(FilesPath, chapterFileName);
		string metadataPath = Path.Combine(FilesPath, chapterName + ChapterMetadataExtension);

		Chapter chapter = new Chapter() { Id = GetNewId(), Name = chapterName };
		// New metadata shows the file name as a plain, unlocalized title.
		ChapterMetadata metadata = new ChapterMetadata() { Id = chapter.Id, Title = new LocalizableString() { Localize = false, Content = chapterName } };

		Serializer.SerializeObjectToFile(filePath, chapter, null, UseBinary, !UseBinary);
		Serializer.SerializeObjectToFile(metadataPath, metadata, null, UseBinary, !UseBinary);

		Refresh();

		return chapter;
	}
	public void SaveChapter(Chapter chapter)
	{
		FileHelper.CreateDirectoryIfNotExist(FilesPath);

		string filePath = Path.Combine(FilesPath, chapter.Name + ChapterExtension);
		string metadataPath = Path.Combine(FilesPath, chapter.Name + ChapterMetadataExtension);

		// Metadata is regenerated from the chapter's Title on every save.
		ChapterMetadata metadata = new ChapterMetadata() { Id = chapter.Id, Title = chapter.Title };

		Serializer.SerializeObjectToFile(filePath, chapter, null, UseBinary, !UseBinary);
		Serializer.SerializeObjectToFile(metadataPath, metadata, null, UseBinary, !UseBinary);

		Refresh();
	}

	/// <summary>
	/// Old paths are built from chapter.Name before it is changed, so that order matters. The image
	/// file is optional and is moved only if present. Returns false if the chapter is not indexed
	/// or the new path fails IsPathValid.
	/// </summary>
	public bool RemameChapter(Chapter chapter, string newName)
	{
		FileHelper.CreateDirectoryIfNotExist(FilesPath);

		if(!Files.Contains(chapter))
		{
			return false;
		}

		string newPath = Path.Combine(FilesPath, newName + ChapterExtension);

		if (FileHelper.IsPathValid(newPath))
		{
			string newMetadataPath = Path.Combine(FilesPath, newName + ChapterMetadataExtension);
			string newImagePath = Path.Combine(FilesPath, newName + ChapterImageExtension);

			string oldPath = Path.Combine(FilesPath, chapter.Name + ChapterExtension);
			string oldMetadataPath = Path.Combine(FilesPath, chapter.Name + ChapterMetadataExtension);
			string oldImagePath = Path.Combine(FilesPath, chapter.Name + ChapterImageExtension);

			// Only File location and Name property will change file so we don't need to serialize
			File.Move(oldPath, newPath);
			File.Move(oldMetadataPath, newMetadataPath);
			if (File.Exists(oldImagePath))
			{
				File.Move(oldImagePath, newImagePath);
			}

			chapter.Name = newName;

			Refresh();

			return true;
		}
		else
		{
			return false;
		}
	}

	public void DeleteChapter(Chapter chapter)
	{
		// Dropped from Files before its files are deleted; Refresh then rescans the folder.
		Files.Remove(chapter);

		FileHelper.CreateDirectoryIfNotExist(FilesPath);

		string filePath = Path.Combine(FilesPath, chapter.Name + ChapterExtension);
		string metadataPath = Path.Combine(FilesPath, chapter.Name + ChapterMetadataExtension);
		string imagePath = Path.Combine(FilesPath, chapter.Name + ChapterImageExtension);

		File.Delete(filePath);
		File.Delete(metadataPath);
		if (File.Exists(imagePath))
		{
			File.Delete(imagePath);
		}

		Refresh();
	}

	/// <summary>
	/// Returns the chapter after this one in index order, or null past the end.
	/// </summary>
	public Chapter GetNextChapter(Chapter chapter)
	{
		int chapterIndex = Files.IndexOf(chapter) + 1;

		if (Files.IsIndexValid(chapterIndex))
		{
			return Files[chapterIndex];
		}

		return null;
	}
}
