using System.IO;
using System.Linq;

namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Checks file names, paths and file URLs before they are used or sent to the server.
/// </summary>
internal static class PathSecurityHelper
{
    private static readonly char[] _separators = { '/', '\\' };

    /// <summary>
    ///     A valid file name is not empty, holds no invalid characters, is not a path and is not '..'.
    /// </summary>
    public static bool IsValidFileName(string? name)
    {
        return !string.IsNullOrWhiteSpace(name)
            && name!.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && name.IndexOfAny(_separators) < 0
            && name != "..";
    }

    /// <summary>
    ///     A valid file path is not empty, holds no invalid characters nor a '..' segment
    ///     and, where <paramref name="allowedBasePath" /> is given, lies inside that folder.
    /// </summary>
    public static bool IsValidFilePath(string? path, string? allowedBasePath)
    {
        if (string.IsNullOrWhiteSpace(path)
            || path!.IndexOfAny(Path.GetInvalidPathChars()) >= 0
            || path.Split(_separators).Contains(".."))
        {
            return false;
        }

        if (allowedBasePath == null)
        {
            return true;
        }

        try
        {
            var basePath = Path.GetFullPath(allowedBasePath).TrimEnd(_separators) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    /// <summary>
    ///     A valid file URL is a valid file path that makes an absolute file:// URI.
    /// </summary>
    public static bool IsValidFileUrl(string? path, string? allowedBasePath)
    {
        return IsValidFilePath(path, allowedBasePath)
            && Uri.TryCreate(path, UriKind.Absolute, out var uri)
            && uri.IsFile;
    }
}
