/*
 * Checks whether a folder exists and wraps a DirectoryInfo for a path, through a replaceable
 * interface.
 */
using System.IO;

namespace DrawingCleanupTool.DAS.Client.Utils;

public class FileSystemProvider : IFileSystemProvider
{
    public bool DirectoryExists(string path) => Directory.Exists(path);

    public IDirectoryInfoWrapper CreateDirectoryInfo(string path) => new DirectoryInfoWrapper(new DirectoryInfo(path));
}
