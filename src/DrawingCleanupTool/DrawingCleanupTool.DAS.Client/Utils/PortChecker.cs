/*
 * Scans a port range in ascending order and returns the first port that is used neither by an
 * active TCP listener nor by the local end of an active TCP connection. The network information is
 * read again for every port checked.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using System.Linq;

namespace DrawingCleanupTool.DAS.Client.Utils;

/// <summary>
///     Finds a port that no active TCP listener or connection holds.
/// </summary>
internal class PortChecker : IPortChecker
{
    private readonly INetworkInformationProvider _networkInformationProvider;

    public PortChecker(INetworkInformationProvider networkInformationProvider)
    {
        _networkInformationProvider = networkInformationProvider ?? throw new ArgumentNullException(nameof(networkInformationProvider));
    }

    /// <exception cref="ArgumentOutOfRangeException">The range is outside MinPort..MaxPort.</exception>
    /// <exception cref="InvalidOperationException">No port of the range is available.</exception>
    public int FindAvailablePort(int startPort, int endPort)
    {
        // Only the two bounds are checked, not that startPort is at most endPort; a reversed range
        // runs no loop and throws InvalidOperationException.
        if (startPort < ApplicationConstants.MinPort || endPort > ApplicationConstants.MaxPort)
        {
            throw new ArgumentOutOfRangeException(nameof(startPort), ApplicationConstants.GetInvalidPortRangeMessage());
        }

        for (var port = startPort; port <= endPort; port++)
        {
            if (IsPortAvailable(port))
            {
                return port;
            }
        }

        throw new InvalidOperationException(ApplicationConstants.GetNoAvailablePortsMessage());
    }

    public bool IsPortAvailable(int port)
    {
        // Listeners are checked first, and connections are read only when no listener matches. For
        // example, with a listener on port 8080, checking 8080 returns false without reading the
        // connections.
        return _networkInformationProvider.GetActiveTcpListeners().All(endPoint => endPoint.Port != port)
            && _networkInformationProvider.GetActiveTcpConnections().All(connection => connection.LocalEndPoint.Port != port);
    }
}
