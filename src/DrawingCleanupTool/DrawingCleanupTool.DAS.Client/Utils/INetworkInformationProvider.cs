using System.Net;
using System.Net.NetworkInformation;

namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     A provider for accessing system Network information.
/// </summary>
internal interface INetworkInformationProvider
{
    /// <summary>
    ///     Retrieves information about active TCP connections.
    /// </summary>
    /// <returns>
    ///     An array of <see cref="TcpConnectionInformation" /> objects representing the active TCP connections.
    /// </returns>
    public TcpConnectionInformation[] GetActiveTcpConnections();

    /// <summary>
    ///     Retrieves an array of active TCP listeners.
    /// </summary>
    /// <returns>An array of <see cref="IPEndPoint" /> representing the active TCP listeners.</returns>
    public IPEndPoint[] GetActiveTcpListeners();
}
