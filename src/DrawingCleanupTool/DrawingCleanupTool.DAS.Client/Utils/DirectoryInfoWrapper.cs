/*
 * Exposes a DirectoryInfo's full name and parent through IDirectoryInfoWrapper. Parent creates a
 * new wrapper on each access and is null at a root, which ends a walk up the folder tree.
 */
using System.IO;

namespace DrawingCleanupTool.DAS.Client.Utils;

public class DirectoryInfoWrapper : IDirectoryInfoWrapper
{
    private readonly DirectoryInfo _directoryInfo;

    public DirectoryInfoWrapper(DirectoryInfo directoryInfo)
    {
        _directoryInfo = directoryInfo ?? throw new ArgumentNullException(nameof(directoryInfo));
    }

    public IDirectoryInfoWrapper? Parent => _directoryInfo.Parent is { } parent ? new DirectoryInfoWrapper(parent) : null;

    public string FullName => _directoryInfo.FullName;
}
