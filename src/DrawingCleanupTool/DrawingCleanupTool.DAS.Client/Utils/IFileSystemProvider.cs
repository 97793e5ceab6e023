/*
 * Declares a directory existence check and the creation of an IDirectoryInfoWrapper for a path.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

public interface IFileSystemProvider
{
    public bool DirectoryExists(string path);
    public IDirectoryInfoWrapper CreateDirectoryInfo(string path);
}
