/*
 * Declares the ClientWebSocket members that WebSocketService needs (state, send, receive and two
 * ways to close), so it can work against this interface instead of the concrete socket.
 */
using System.Net.WebSockets;

namespace DrawingCleanupTool.DAS.Client.Services;

/// <summary>
///     The members of <see cref="ClientWebSocket" /> that <see cref="WebSocketService" /> uses.
/// </summary>
internal interface IClientWebSocket : IDisposable
{
    public WebSocketState State { get; }

    public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

    public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

    public Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);

    /// <summary>
    /// CloseOutputAsync closes only the sending side, while CloseAsync performs the full close
    /// handshake.
    /// </summary>
    public Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
}
