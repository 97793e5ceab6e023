namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Interface to find an available port.
/// </summary>
internal interface IPortChecker
{
    /// <summary>
    ///     Finds an available port within a specified range.
    /// </summary>
    /// <param name="startPort">The starting port number of the range.</param>
    /// <param name="endPort">The ending port number of the range.</param>
    /// <returns>The available port number.</returns>
    public int FindAvailablePort(int startPort, int endPort);

    /// <summary>
    ///     Checks if a given port is available.
    /// </summary>
    /// <param name="port">The port number to check.</param>
    /// <returns>True if the port is available, false otherwise.</returns>
    public bool IsPortAvailable(int port);
}
