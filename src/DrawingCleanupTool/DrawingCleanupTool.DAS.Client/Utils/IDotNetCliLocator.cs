/*
 * Declares two ways to get a dotnet CLI path: from a given folder name, or with defaults.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

public interface IDotNetCliLocator
{
    public string GetDotNetCliPath(string folderName);
    public string GetDotNetCliPathWithDefaults();
}
