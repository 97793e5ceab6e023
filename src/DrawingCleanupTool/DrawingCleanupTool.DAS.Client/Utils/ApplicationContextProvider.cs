/*
 * Returns the current application domain's base directory through a replaceable interface.
 */
namespace DrawingCleanupTool.DAS.Client.Utils;

public class ApplicationContextProvider : IApplicationContextProvider
{
    public string GetBaseDirectory() => AppDomain.CurrentDomain.BaseDirectory;
}
