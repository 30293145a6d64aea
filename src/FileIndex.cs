/*
 * Rebuilds the index from a folder on each Refresh. The paths with the extension are sorted
 * ordinally, and each is read as the whole file or as only the id from its metadata file. Each
 * file is then named after its path and indexed by id. Refresh replaces both collections instead
 * of clearing them, so earlier references to Files or FilesById keep the old contents. GetNewId
 * draws ids absent from the current index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C5;

/// <summary>
/// The files of one extension in a folder, in name order, by id. With LoadFileFromDisk each file is read
/// whole; otherwise only the metadata beside it.
/// </summary>
public class FileIndex<TFile, TMetadata>
    where TFile : IIndexedFile, new()
    where TMetadata : IMetadata
{
    public HashedArrayList<TFile> Files { get; private set; } = new HashedArrayList<TFile>();
    public Dictionary<ulong, TFile> FilesById { get; private set; } = new Dictionary<ulong, TFile>();
    public bool LoadFileFromDisk { get; set; }
    public string FileExtension { get; set; }
    public string MetadataExtension { get; set; }
    public string FilesPath { get; set; }
    public bool UseBinary { get; set; }

    private readonly Random random = new Random();

    public void Refresh()
    {
        Files = new HashedArrayList<TFile>();
        FilesById = new Dictionary<ulong, TFile>();
        if (!Directory.Exists(FilesPath))
            return;

        // The comparison is ordinal and case-sensitive, and Path.GetExtension keeps the leading
        // dot, so FileExtension must include it.
        var paths = Directory.GetFiles(FilesPath).Where(p => Path.GetExtension(p) == FileExtension).OrderBy(p => p, StringComparer.Ordinal);
        foreach (string path in paths)
        {
            TFile file = LoadFileFromDisk ? Serializer.DeserializeObjectFromFile<TFile>(path, null, UseBinary) : FromMetadata(path);
            // Name and Path come from the disk and replace whatever the deserialized file held.
            file.Name = Path.GetFileNameWithoutExtension(path);
            file.Path = path;
            // Files is a hashed list whose Add returns false for a file it already holds; such a
            // file is then left out of FilesById as well.
            if (Files.Add(file))
                FilesById[file.Id] = file;
        }
    }

    private TFile FromMetadata(string path)
    {
        // Path.ChangeExtension swaps only the last extension, so the metadata is read from the
        // same folder and name with MetadataExtension.
        var metadata = Serializer.DeserializeObjectFromFile<TMetadata>(Path.ChangeExtension(path, MetadataExtension), null, UseBinary);
        return new TFile { Id = metadata.Id };
    }

    /// <summary>A random non-zero id that no file holds.</summary>
    protected ulong GetNewId()
    {
        ulong id;
        do
            id = (ulong)random.NextInt64(1, long.MaxValue);
        while (FilesById.ContainsKey(id));
        return id;
    }
}
