/*
 * Chainable DirectoryInfo helpers that create a directory only when it is absent, or delete it
 * with all its contents only when present, and return the same instance. Further helpers build
 * child directory and file objects by combining paths, touching nothing on disk.
 */
using System.IO;

namespace PGui.Util;

public static class DirectoryInfoExtensions
{
    public static DirectoryInfo CreateIfNotExists(this DirectoryInfo directory)
    {
        if (!directory.Exists)
        {
            directory.Create();
        }
        return directory;
    }

    public static DirectoryInfo DeleteIfExists(this DirectoryInfo directory)
    {
        if (directory.Exists)
        {
            directory.Delete(true);
        }
        return directory;
    }

    public static DirectoryInfo SubDirectory(this DirectoryInfo directory, string subDirectoryName) =>
        new(Path.Combine(directory.FullName, subDirectoryName));

    public static FileInfo File(this DirectoryInfo directory, string fileName) =>
        new(Path.Combine(directory.FullName, fileName));
}
