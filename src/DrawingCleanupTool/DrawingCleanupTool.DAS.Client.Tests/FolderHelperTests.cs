/*
 * Writes AutoCAD version keys under HKEY_LOCAL_MACHINE and checks that FolderHelper, reading
 * through RegistryHelper, picks the first supported version whose AcadLocation folder exists. When
 * no version is registered, it throws DirectoryNotFoundException. The values already there are
 * read first and written back in finally, so the test needs write access to that hive.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Utils;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using Xunit;

namespace DrawingCleanupTool.DAS.Client.Tests;

public class FolderHelperTests
{
    /// <summary>
    /// Product subkey written under every version key; finally deletes its subtree before
    /// restoring.
    /// </summary>
    private const string Product = "ACAD-TEST:409";

    private static string KeyPath(string version) => $@"{ApplicationConstants.AutoCADRegistryPath}\{version}";

    /// <summary>
    /// A null product removes only CurVer, which is enough for RegistryHelper to skip that version,
    /// since it needs CurVer as a string.
    /// </summary>
    private static void Register(string version, string? product, string? location)
    {
        using var key = Registry.LocalMachine.CreateSubKey(KeyPath(version));
        if (product == null)
        {
            key.DeleteValue("CurVer", false);
            return;
        }
        key.SetValue("CurVer", product);
        using var productKey = key.CreateSubKey(product);
        productKey.SetValue("AcadLocation", location!);
    }

    [Fact]
    public void PicksTheNewestRegisteredVersionWhoseFolderExists()
    {
        var versions = ApplicationConstants.SupportedAcadVersionKeys; // newest first
        // Snapshot per version of CurVer and AcadLocation; a null means the value was absent.
        var saved = versions.ToDictionary(v => v, v =>
        {
            using var key = Registry.LocalMachine.OpenSubKey(KeyPath(v));
            var product = key?.GetValue("CurVer") as string;
            using var productKey = product == null ? null : key!.OpenSubKey(product);
            return (Product: product, Location: productKey?.GetValue("AcadLocation") as string);
        });
        string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        // Never created, so the newest version points at a folder that doesn't exist.
        var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var (newer, older) = (NewFolder(), NewFolder());
        try
        {
            Register(versions[0], Product, missing);
            Register(versions[1], Product, newer);
            Register(versions[2], Product, older);

            // versions[0] points at the missing folder, so versions[1] is the newest with an
            // existing folder. The test needs at least three supported version keys.
            Assert.Equal(newer, new FolderHelper().GetHighestVersionPath(new RegistryHelper()));

            foreach (var version in versions)
            {
                Register(version, null, null);
            }
            // With CurVer gone from every key, no version is found.
            Assert.Throws<DirectoryNotFoundException>(() => new FolderHelper().GetHighestVersionPath(new RegistryHelper()));
        }
        finally
        {
            foreach (var version in versions)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(KeyPath(version), true))
                {
                    // The test's subtree goes first; Register then rewrites the saved CurVer and
                    // AcadLocation, or removes CurVer again where none was saved.
                    key?.DeleteSubKeyTree(Product, false);
                }
                Register(version, saved[version].Product, saved[version].Location);
            }
        }
    }
}
