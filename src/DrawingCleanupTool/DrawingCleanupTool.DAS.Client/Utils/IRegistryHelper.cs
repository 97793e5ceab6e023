namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Interface for a helper to get the installed AutoCAD version path from the registry.
/// </summary>
internal interface IRegistryHelper
{
    /// <summary>
    ///     Retrieves the AutoCAD versions from the Windows registry.
    /// </summary>
    /// <returns>A dictionary containing the AutoCAD versions as keys and the corresponding install locations as values.</returns>
    public Dictionary<string, string> GetAcadVersionsFromRegistry();
}
