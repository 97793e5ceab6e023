/*
 * Drives WebSocketService.SubmitWorkItems through a subclass whose ConnectAsync hands out scripted
 * sockets, so no server process runs. The first test sends one drawing per scripted reply and
 * checks which replies count as success. It also checks that a relative path fails without being
 * sent, that each message carries the API key and a file URL, and that the socket ends closed. The
 * second test checks that after a receive times out, that drawing fails and the next one goes over
 * a new connection.
 */
using DrawingCleanupTool.DAS.Client.Models;
using DrawingCleanupTool.DAS.Client.Servers;
using DrawingCleanupTool.DAS.Client.Services;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using Xunit;

namespace DrawingCleanupTool.DAS.Client.Tests;

public class WebSocketServiceTests
{
    /// <summary>
    /// Supplies only the API key; ConnectAsync throws if called, because sockets come from
    /// Service.ConnectAsync instead.
    /// </summary>
    private sealed class Server : IDasLocalServer
    {
        public Guid ApiKey { get; } = Guid.NewGuid();
        public int Port => 49152;
        public Task<ClientWebSocket> ConnectAsync(CancellationToken ct) => throw new NotSupportedException();
        public void Dispose() { }
    }

    /// <summary>Answers each message with the next of its replies, a null one timing out as a ClientWebSocket does, and keeps what it was sent.</summary>
    private sealed class Socket : IClientWebSocket
    {
        /// <summary>
        /// One reply is dequeued per ReceiveAsync; running out throws InvalidOperationException.
        /// </summary>
        private readonly Queue<string?> _replies;
        public List<JObject> Sent { get; } = new();
        public Socket(IEnumerable<string?> replies) => _replies = new Queue<string?>(replies);
        public WebSocketState State { get; private set; } = WebSocketState.Open;

        public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken ct)
        {
            // Parsing each buffer as JSON needs the whole message in one SendAsync call.
            Sent.Add(JObject.Parse(Encoding.UTF8.GetString(buffer.Array!, buffer.Offset, buffer.Count)));
            return Task.CompletedTask;
        }

        public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken ct)
        {
            var text = _replies.Dequeue();
            if (text == null)
            {
                State = WebSocketState.Aborted;
                throw new OperationCanceledException();
            }
            var reply = Encoding.UTF8.GetBytes(text);
            // The reply must fit the caller's buffer, or Array.Copy throws; it is always sent as
            // one complete text message.
            Array.Copy(reply, 0, buffer.Array!, buffer.Offset, reply.Length);
            return Task.FromResult(new WebSocketReceiveResult(reply.Length, WebSocketMessageType.Text, true));
        }

        /// <summary>
        /// Both close calls leave the state Closed, which the first test asserts.
        /// </summary>
        public Task CloseAsync(WebSocketCloseStatus status, string description, CancellationToken ct) => CloseOutputAsync(status, description, ct);

        public Task CloseOutputAsync(WebSocketCloseStatus status, string description, CancellationToken ct)
        {
            State = WebSocketState.Closed;
            return Task.CompletedTask;
        }

        public void Dispose() { }
    }

    private sealed class Service : WebSocketService
    {
        /// <summary>
        /// Each ConnectAsync takes the next socket; one connect too many throws
        /// InvalidOperationException.
        /// </summary>
        private readonly Queue<Socket> _sockets;
        public Service(IDasLocalServer server, params Socket[] sockets) : base(server) => _sockets = new Queue<Socket>(sockets);
        protected override Task<IClientWebSocket> ConnectAsync(CancellationToken ct) => Task.FromResult<IClientWebSocket>(_sockets.Dequeue());
    }

    [Fact]
    public async Task CountsEachDrawingByTheServersAnswer()
    {
        // Reply and expected outcome: an error field, status "failed" (top-level or under data)
        // and success false count as failures, as does text that isn't JSON. "{}" counts as
        // success.
        var answers = new (string Reply, bool Succeeds)[]
        {
            ("{\"status\":\"completed\"}", true),
            ("{\"error\":\"Invalid API key\"}", false),
            ("{\"status\":\"failed\",\"message\":\"Input file not found\"}", false),
            ("{\"success\":false}", false),
            ("{\"data\":{\"status\":\"completed\"}}", true),
            ("{\"data\":{\"status\":\"failed\"}}", false),
            ("not json", false),
            ("{}", true),
        };
        var folder = Path.Combine(Path.GetTempPath(), "drawings");
        var drawings = answers.Select((_, i) => new DrawingModel($"{i}.dwg", Path.Combine(folder, $"{i}.dwg"))).ToList();
        // Its full name is relative, so it can't make a file URL. It is reported first among the
        // failures and never sent, which keeps Sent.Count equal to answers.Length.
        drawings.Insert(0, new DrawingModel("relative.dwg", "relative.dwg"));
        var server = new Server();
        var socket = new Socket(answers.Select(a => a.Reply));

        var summary = await new Service(server, socket).SubmitWorkItems(drawings);

        // After Skip(1), index i lines up with answers[i].
        Assert.Equal(drawings.Skip(1).Where((_, i) => answers[i].Succeeds).Select(d => d.FullName), summary.SuccessfulDrawings);
        Assert.Equal(new[] { "relative.dwg" }.Concat(drawings.Skip(1).Where((_, i) => !answers[i].Succeeds).Select(d => d.FullName)), summary.FailedDrawings);
        Assert.Equal(answers.Length, socket.Sent.Count);
        Assert.All(socket.Sent, message => Assert.Equal(server.ApiKey.ToString(), (string?)message["headers"]!["apiKey"]));
        // The first message sent belongs to drawings[1], since the relative drawing was skipped.
        Assert.Equal(new Uri(drawings[1].FullName).ToString(), (string?)socket.Sent[0]["data"]!["arguments"]!["inputFile"]!["url"]);
        // All drawings go over one socket, closed at the end.
        Assert.Equal(WebSocketState.Closed, socket.State);
    }

    [Fact]
    public async Task ReconnectsAfterAReceiveTimesOut()
    {
        var drawings = new[] { "late.dwg", "next.dwg" }.Select(name => new DrawingModel(name, Path.Combine(Path.GetTempPath(), name))).ToList();
        var next = new Socket(new[] { "{\"status\":\"completed\"}" });

        // The first socket aborts on its only receive, so next.dwg needs a second connection.
        var summary = await new Service(new Server(), new Socket(new string?[] { null }), next).SubmitWorkItems(drawings);

        Assert.Equal(new[] { drawings[0].FullName }, summary.FailedDrawings);
        Assert.Equal(new[] { drawings[1].FullName }, summary.SuccessfulDrawings);
        // late.dwg isn't sent again on the new socket.
        Assert.Single(next.Sent);
    }
}
