/*
 * Declares reading one environment variable by name and returning its value as a string.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

public interface IEnvironmentProvider
{
    public string GetEnvironmentVariable(string variable);
}
