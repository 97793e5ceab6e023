/*
 * Asks the registry helper for the installed AutoCAD versions and returns the install path of the
 * first supported version key whose folder exists on disk. Which version is taken first depends on
 * the order of SupportedAcadVersionKeys. If no key qualifies, it throws.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Logging;
using System.IO;

namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Picks the install folder of the newest installed AutoCAD.
/// </summary>
internal class FolderHelper : IFolderHelper
{
    private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(FolderHelper));

    /// <exception cref="DirectoryNotFoundException">No supported AutoCAD installation was found.</exception>
    public string GetHighestVersionPath(IRegistryHelper registryHelper)
    {
        var versions = registryHelper.GetAcadVersionsFromRegistry();

        foreach (var versionKey in ApplicationConstants.SupportedAcadVersionKeys)
        {
            // A path that is registered but missing from disk is skipped, so a leftover registry
            // entry falls through to the next key.
            if (versions.TryGetValue(versionKey, out var path) && Directory.Exists(path))
            {
                _logger.Info($"Using {ApplicationConstants.AcadVersionNames[versionKey]} ({versionKey}) installed in {path}");
                return path;
            }
        }

        throw new DirectoryNotFoundException("No supported AutoCAD installation was found.");
    }
}
