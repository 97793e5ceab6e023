/*
 * Checks the order in which DotNetCliLocator searches for the dotnet CLI, with one fake object
 * serving as environment, file system and application context. The test adds folders to the fake
 * step by step, so each lookup finds a candidate that the previous one lacked.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Utils;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace DrawingCleanupTool.DAS.Client.Tests;

public class DotNetCliLocatorTests
{
    /// <summary>
    /// DirectoryExists answers only from Folders, so no real folder is needed. DirectoryInfo just
    /// computes Parent from the path string, so the walk up from the base directory also works on
    /// folders that don't exist.
    /// </summary>
    private sealed class Machine : IEnvironmentProvider, IFileSystemProvider, IApplicationContextProvider
    {
        public HashSet<string> Folders { get; } = new();
        public string ProgramFiles { get; set; } = string.Empty;
        public string GetEnvironmentVariable(string variable) => variable == "ProgramFiles" ? ProgramFiles : string.Empty;
        public bool DirectoryExists(string path) => Folders.Contains(path);
        public IDirectoryInfoWrapper CreateDirectoryInfo(string path) => new DirectoryInfoWrapper(new DirectoryInfo(path));
        /// <summary>
        /// The base directory is temp/app/bin, so its parent temp/app is among the folders
        /// searched.
        /// </summary>
        public string GetBaseDirectory() => Path.Combine(Path.GetTempPath(), "app", "bin");
    }

    [Fact]
    public void LooksBesideTheApplicationThenInProgramFilesThenOnPath()
    {
        var machine = new Machine();
        var locator = new DotNetCliLocator(machine, machine, machine);
        // With no folders and an empty ProgramFiles, no candidate exists, and the bare command is
        // returned for PATH to resolve.
        Assert.Equal(ApplicationConstants.DotNetCliCommand, locator.GetDotNetCliPathWithDefaults());

        machine.ProgramFiles = Path.Combine(Path.GetTempPath(), "ProgramFiles");
        machine.Folders.Add(Path.Combine(machine.ProgramFiles, "dotnet"));
        Assert.Equal(Path.Combine(machine.ProgramFiles, "dotnet", ApplicationConstants.DotNetCliCommand), locator.GetDotNetCliPathWithDefaults());

        // This folder sits under the parent of the base directory and is found as the locator
        // walks up from bin.
        var besideTheApplication = Path.Combine(Path.GetTempPath(), "app", "runtime");
        machine.Folders.Add(besideTheApplication);
        Assert.Equal(Path.Combine(besideTheApplication, ApplicationConstants.DotNetCliCommand), locator.GetDotNetCliPath("runtime"));
    }
}
