/*
 * Declares a disposable local server that exposes a Guid key and a port, and opens a cancellable
 * ClientWebSocket connection.
 */
using System.Net.WebSockets;

namespace DrawingCleanupTool.DAS.Client.Servers;

internal interface IDasLocalServer : IDisposable
{
    public Guid ApiKey { get; }
    public int Port { get; }
    public Task<ClientWebSocket> ConnectAsync(CancellationToken ct);
}
