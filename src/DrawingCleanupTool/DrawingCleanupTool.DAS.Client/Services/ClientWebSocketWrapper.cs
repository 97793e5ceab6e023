/*
 * Forwards every member of IClientWebSocket unchanged to the wrapped ClientWebSocket, so that code
 * written against the interface can run with another implementation.
 */
using System.Net.WebSockets;

namespace DrawingCleanupTool.DAS.Client.Services;

/// <summary>
///     Hands each <see cref="IClientWebSocket" /> call to a <see cref="ClientWebSocket" />.
/// </summary>
internal class ClientWebSocketWrapper : IClientWebSocket
{
    private readonly ClientWebSocket _webSocket;

    public ClientWebSocketWrapper(ClientWebSocket webSocket)
    {
        // Rejecting null here lets each forwarded call use _webSocket without a check.
        _webSocket = webSocket ?? throw new ArgumentNullException(nameof(webSocket));
    }

    public WebSocketState State => _webSocket.State;

    public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken) =>
        _webSocket.SendAsync(buffer, messageType, endOfMessage, cancellationToken);

    public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken) =>
        _webSocket.ReceiveAsync(buffer, cancellationToken);

    public Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken) =>
        _webSocket.CloseAsync(closeStatus, statusDescription, cancellationToken);

    public Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken) =>
        _webSocket.CloseOutputAsync(closeStatus, statusDescription, cancellationToken);

    /// <summary>
    /// Disposing the wrapper also disposes the wrapped socket, so the wrapper owns it; the socket
    /// passed in should not be used after the wrapper is disposed.
    /// </summary>
    public void Dispose() => _webSocket.Dispose();
}
