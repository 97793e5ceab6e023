/*
 * Describes a directory by its full name and an optional parent of the same wrapper type.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

public interface IDirectoryInfoWrapper
{
    public IDirectoryInfoWrapper? Parent { get; }

    public string FullName { get; }
}
