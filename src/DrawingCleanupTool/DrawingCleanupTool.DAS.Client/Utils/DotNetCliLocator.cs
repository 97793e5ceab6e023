using DrawingCleanupTool.DAS.Client.Constants;
using System.IO;

namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Locates the dotnet CLI that starts the Design Automation local server.
/// </summary>
public class DotNetCliLocator : IDotNetCliLocator
{
    /// <summary>
    ///     The name of the folder that holds the dotnet CLI.
    /// </summary>
    public const string DefaultFolderName = "dotnet";

    private readonly IEnvironmentProvider _environmentProvider;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IApplicationContextProvider _applicationContextProvider;

    public DotNetCliLocator()
        : this(new EnvironmentProvider(), new FileSystemProvider(), new ApplicationContextProvider())
    {
    }

    public DotNetCliLocator(IEnvironmentProvider environmentProvider, IFileSystemProvider fileSystemProvider,
        IApplicationContextProvider applicationContextProvider)
    {
        _environmentProvider = environmentProvider ?? throw new ArgumentNullException(nameof(environmentProvider));
        _fileSystemProvider = fileSystemProvider ?? throw new ArgumentNullException(nameof(fileSystemProvider));
        _applicationContextProvider = applicationContextProvider ?? throw new ArgumentNullException(nameof(applicationContextProvider));
    }

    /// <summary>
    ///     The dotnet CLI in a folder named <paramref name="folderName" /> under the application's folder or one of its parents,
    ///     else under the ProgramFiles folder, else <see cref="ApplicationConstants.DotNetCliCommand" /> as it is (found on PATH).
    /// </summary>
    public string GetDotNetCliPath(string folderName)
    {
        var folders = new List<string>();
        for (var directory = _fileSystemProvider.CreateDirectoryInfo(_applicationContextProvider.GetBaseDirectory());
             directory != null;
             directory = directory.Parent)
        {
            folders.Add(directory.FullName);
        }

        var programFiles = _environmentProvider.GetEnvironmentVariable("ProgramFiles");
        if (!string.IsNullOrEmpty(programFiles))
        {
            folders.Add(programFiles);
        }

        var cliFolder = folders.Select(folder => Path.Combine(folder, folderName)).FirstOrDefault(_fileSystemProvider.DirectoryExists);
        return cliFolder == null ? ApplicationConstants.DotNetCliCommand : Path.Combine(cliFolder, ApplicationConstants.DotNetCliCommand);
    }

    public string GetDotNetCliPathWithDefaults() => GetDotNetCliPath(DefaultFolderName);
}
