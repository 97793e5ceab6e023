/*
 * Reads an environment variable and returns an empty string when it is unset.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

public class EnvironmentProvider : IEnvironmentProvider
{
    public string GetEnvironmentVariable(string variable) => Environment.GetEnvironmentVariable(variable) ?? string.Empty;
}
