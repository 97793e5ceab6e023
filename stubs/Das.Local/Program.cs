// Stand-in for the Design Automation local server (Das.Local.dll) that AutoCAD installs in its
// "Design Automation" folder, which can't be had here. It does no drawing work: it takes the arguments
// that DasProcessManager passes, accepts WebSocket connections at --urls and answers each message with
// one JSON message computed from it: another apiKey → error; a request other than PostWorkItem, or an
// activity without <id>.json in its activities folder, or an input file that doesn't exist → failed;
// else completed.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var apiKey = app.Configuration["ApiKey"];
var activitiesFolder = Path.Combine(AppContext.BaseDirectory, "activities");

app.UseWebSockets();
app.Run(async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }

    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var buffer = new byte[8192];
    while (socket.State == WebSocketState.Open)
    {
        using var message = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, context.RequestAborted);
            message.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);

        if (result.MessageType == WebSocketMessageType.Close)
        {
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Done", CancellationToken.None);
            break;
        }

        var answer = Answer(Encoding.UTF8.GetString(message.ToArray()));
        await socket.SendAsync(Encoding.UTF8.GetBytes(answer.ToJsonString()), WebSocketMessageType.Text, true, context.RequestAborted);
    }
});
app.Run();

JsonObject Answer(string text)
{
    JsonNode? request;
    try
    {
        request = JsonNode.Parse(text);
    }
    catch (JsonException ex)
    {
        return new JsonObject { ["error"] = $"Invalid JSON: {ex.Message}" };
    }

    if (request is null || request["headers"]?["apiKey"]?.GetValue<string>() != apiKey)
    {
        return new JsonObject { ["error"] = "Invalid API key" };
    }

    var requestId = request["requestId"]?.GetValue<string>();
    if (request["request"]?.GetValue<string>() != "PostWorkItem")
    {
        return Failed(requestId, $"Unsupported request: {request["request"]}");
    }

    var activityId = request["data"]?["activityId"]?.GetValue<string>();
    if (string.IsNullOrEmpty(activityId) || !File.Exists(Path.Combine(activitiesFolder, $"{activityId}.json")))
    {
        return Failed(requestId, $"Activity not found: {activityId}");
    }

    var url = request["data"]?["arguments"]?["inputFile"]?["url"]?.GetValue<string>();
    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsFile || !File.Exists(uri.LocalPath))
    {
        return Failed(requestId, $"Input file not found: {url}");
    }

    return new JsonObject { ["requestId"] = requestId, ["status"] = "completed", ["message"] = $"Work item for {uri.LocalPath} completed" };
}

static JsonObject Failed(string? requestId, string message) =>
    new() { ["requestId"] = requestId, ["status"] = "failed", ["message"] = message };
