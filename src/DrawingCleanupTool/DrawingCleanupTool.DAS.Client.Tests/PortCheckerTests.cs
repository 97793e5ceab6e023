/*
 * Checks FindAvailablePort against a fake network where port 50000 has a listener and 50001 an
 * established connection. The first free port from 50000 is therefore 50002. A range holding only
 * busy ports throws InvalidOperationException with the no-ports message, and a start below MinPort
 * throws ArgumentOutOfRangeException.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Utils;
using System.Net;
using System.Net.NetworkInformation;
using Xunit;

namespace DrawingCleanupTool.DAS.Client.Tests;

public class PortCheckerTests
{
    /// <summary>
    /// Sets only the local endpoint; the remote endpoint and state are fixed.
    /// </summary>
    private sealed class Connection : TcpConnectionInformation
    {
        public Connection(int port) => LocalEndPoint = new IPEndPoint(IPAddress.Loopback, port);
        public override IPEndPoint LocalEndPoint { get; }
        public override IPEndPoint RemoteEndPoint => new(IPAddress.Loopback, 80);
        public override TcpState State => TcpState.Established;
    }

    private sealed class Network : INetworkInformationProvider
    {
        public TcpConnectionInformation[] GetActiveTcpConnections() => new TcpConnectionInformation[] { new Connection(50001) };
        /// <summary>
        /// Bound to IPAddress.Any, yet port 50000 must still count as taken.
        /// </summary>
        public IPEndPoint[] GetActiveTcpListeners() => new[] { new IPEndPoint(IPAddress.Any, 50000) };
    }

    [Fact]
    public void FindsTheFirstPortThatNoListenerOrConnectionHolds()
    {
        var checker = new PortChecker(new Network());

        Assert.Equal(50002, checker.FindAvailablePort(50000, 50010));
        var none = Assert.Throws<InvalidOperationException>(() => checker.FindAvailablePort(50000, 50001));
        Assert.Equal(ApplicationConstants.GetNoAvailablePortsMessage(), none.Message);
        var outside = Assert.Throws<ArgumentOutOfRangeException>(() => checker.FindAvailablePort(ApplicationConstants.MinPort - 1, 50010));
        // StartsWith, because ArgumentOutOfRangeException appends the parameter name to its
        // message.
        Assert.StartsWith(ApplicationConstants.GetInvalidPortRangeMessage(), outside.Message);
    }
}
