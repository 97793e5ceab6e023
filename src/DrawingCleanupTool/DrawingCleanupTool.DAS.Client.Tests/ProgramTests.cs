/*
 * Runs Program.Main on temp folders and checks the exit code for each outcome. A folder with
 * drawings succeeds and gets exactly one log file. Other runs cover no arguments, a missing
 * folder, a folder holding only a .txt file, and an AutoCAD install whose cleanup activity file
 * has been moved away.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Utils;
using System.IO;
using Xunit;

// The tests share the registry, the log and the installed stand-in AutoCAD.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrawingCleanupTool.DAS.Client.Tests;

/// <summary>
///     Runs the program against the stand-in AutoCAD that stubs/install-autocad.sh installs.
/// </summary>
public class ProgramTests
{
    /// <summary>
    /// Creates a new GUID-named folder under temp, writes each file with its own name as content,
    /// and never deletes the folder.
    /// </summary>
    private static string NewFolder(params string[] files)
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        foreach (var file in files)
        {
            File.WriteAllText(Path.Combine(folder, file), file);
        }
        return folder;
    }

    [Fact]
    public async Task CleansEveryDrawingOfAFolderAndEndsWithItsExitCode()
    {
        var folder = NewFolder("a.dwg", "b.dxf", "c.txt");
        Assert.Equal(ApplicationConstants.SuccessCode, await Program.Main(new[] { folder }));
        Assert.Single(Directory.GetFiles(folder, "DAS-Client-*.log"));

        Assert.Equal(ApplicationConstants.InvalidArgumentsCode, await Program.Main(new string[0]));
        Assert.Equal(ApplicationConstants.FolderNotFoundCode, await Program.Main(new[] { Path.Combine(folder, "missing") }));
        Assert.Equal(ApplicationConstants.NoDrawingsFoundCode, await Program.Main(new[] { NewFolder("c.txt") }));

        // Finds the AutoCAD folder that FolderHelper picks from the registry.
        var install = new FolderHelper().GetHighestVersionPath(new RegistryHelper());
        var activity = Path.Combine(install, ApplicationConstants.ServerFolderPath, "bin", "activities", $"{ApplicationConstants.CleanupActivityId}.json");
        // Moved back in finally, so later runs find the activity file even when the assert fails.
        File.Move(activity, activity + ".moved");
        try
        {
            Assert.Equal(ApplicationConstants.ActivityFileNotFoundCode, await Program.Main(new[] { folder }));
        }
        finally
        {
            File.Move(activity + ".moved", activity);
        }
    }
}
