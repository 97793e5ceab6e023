/*
 * Declares getting the highest version path, with the caller supplying the IRegistryHelper for
 * registry lookups.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

internal interface IFolderHelper
{
    public string GetHighestVersionPath(IRegistryHelper registryHelper);
}
