using DrawingCleanupTool.DAS.Client.Constants;
using Microsoft.Win32;

namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Reads the AutoCAD installations from HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD.
/// </summary>
internal class RegistryHelper : IRegistryHelper
{
    /// <summary>
    ///     For each supported version key, the AcadLocation of its current product subkey (CurVer); keys that aren't there are skipped.
    /// </summary>
    public Dictionary<string, string> GetAcadVersionsFromRegistry()
    {
        var versions = new Dictionary<string, string>();

        foreach (var versionKey in ApplicationConstants.SupportedAcadVersionKeys)
        {
            using var key = Registry.LocalMachine.OpenSubKey($@"{ApplicationConstants.AutoCADRegistryPath}\{versionKey}");
            if (key?.GetValue("CurVer") is not string product)
            {
                continue;
            }

            using var productKey = key.OpenSubKey(product);
            if (productKey?.GetValue("AcadLocation") is string location && !string.IsNullOrWhiteSpace(location))
            {
                versions[versionKey] = location;
            }
        }

        return versions;
    }
}
