/*
 * Returns the machine's active TCP connections and listeners from IPGlobalProperties. It queries
 * them again on each call and sits behind an interface that port checking can use with other data.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Reads the system's network information through <see cref="IPGlobalProperties" />.
/// </summary>
internal class NetworkInformationProvider : INetworkInformationProvider
{
    public TcpConnectionInformation[] GetActiveTcpConnections() =>
        IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections();

    public IPEndPoint[] GetActiveTcpListeners() =>
        IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
}
