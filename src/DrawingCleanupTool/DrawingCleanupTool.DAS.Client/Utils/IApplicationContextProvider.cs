/*
 * Declares one method that returns the application's base directory as a string.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

public interface IApplicationContextProvider
{
    public string GetBaseDirectory();
}
