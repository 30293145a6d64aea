using System.IO;

public static class FileHelper
{
    public static void CreateDirectoryIfNotExist(string directory)
    {
        Directory.CreateDirectory(directory);
    }

    /// <summary>The file name, or the first of "name 1", "name 2"... not taken in the folder.</summary>
    public static string GetUniqueFileName(string directory, string fileName)
    {
        string name = Path.GetFileNameWithoutExtension(fileName), extension = Path.GetExtension(fileName);
        string unique = fileName;
        for (int i = 1; File.Exists(Path.Combine(directory, unique)); i++)
            unique = name + " " + i + extension;
        return unique;
    }

    /// <summary>A file can be made there: a legal name, an existing folder, and no file in its place.</summary>
    public static bool IsPathValid(string path)
    {
        string name = Path.GetFileName(path);
        return !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
            Directory.Exists(Path.GetDirectoryName(path)) && !File.Exists(path) && !Directory.Exists(path);
    }
}
