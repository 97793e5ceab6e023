/*
 * Submits drawings to the local DAS server as cleanup work items over one WebSocket and tallies
 * the outcomes. SubmitWorkItems connects once, then for each drawing checks its URL, sends a
 * PostWorkItem request built by CreateJson through SendAsync, waits a fixed delay, reads one reply
 * with ReceiveAsync and classifies it with ValidateAndProcessResponse. Every step runs under an
 * overall timeout and a shorter per-drawing timeout linked to it. Errors for one drawing are
 * recorded in the summary and the loop moves on. After a socket error or timeout that leaves the
 * socket not open, it connects again and stops the loop if that fails. Failures, including the
 * first connect, end up in the returned summary instead of propagating.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Logging;
using DrawingCleanupTool.DAS.Client.Models;
using DrawingCleanupTool.DAS.Client.Servers;
using DrawingCleanupTool.DAS.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DrawingCleanupTool.DAS.Client.Services
{
    internal class WebSocketService : IWebSocketService
    {
        private readonly IDasLocalServer _server;
        private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(WebSocketService));
        public int Port { get; set; }
        public WebSocketService(IDasLocalServer server)
        {
            _server = server ?? throw new ArgumentNullException(nameof(server));
        }
        /// <summary>
        /// Connects to the DAS server and returns a WebSocket wrapped in IClientWebSocket.
        /// Override this method in tests to return a mock implementation.
        /// </summary>
        protected virtual async Task<IClientWebSocket> ConnectAsync(CancellationToken ct)
        {
            try
            {
                var webSocket = await _server.ConnectAsync(ct);
                return new ClientWebSocketWrapper(webSocket);
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so SubmitWorkItems decides whether the failure ends the
                // whole run or only the reconnect.
                _logger.Error($"Failed to connect to DAS server: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Each kind of bad reply maps to a distinct exception. A close frame raises
        /// WebSocketException, which SubmitWorkItems treats as a lost connection, while binary
        /// frames, blank text and unparsable JSON raise InvalidOperationException. One ReceiveAsync
        /// call supplies the whole reply, decoded from the first result.Count bytes of the buffer.
        /// </summary>
        private async Task<JObject> ReceiveAsync(IClientWebSocket ws, ArraySegment<byte> buffer, CancellationToken ct)
        {
            var result = await ws.ReceiveAsync(buffer, ct);
            
            if (result.MessageType == WebSocketMessageType.Close)
            {
                throw new WebSocketException("WebSocket connection was closed by the server");
            }
            
            if (result.MessageType != WebSocketMessageType.Text)
            {
                throw new InvalidOperationException($"Unexpected message type: {result.MessageType}");
            }
            
            var message = Encoding.UTF8.GetString(buffer.Array!, 0, result.Count);
            _logger.Debug("RECEIVED: " + message);

            if (string.IsNullOrWhiteSpace(message))
            {
                throw new InvalidOperationException("Received empty response from server");
            }

            try
            {
                return JObject.Parse(message);
            }
            catch (JsonException jsonEx)
            {
                // SubmitWorkItems recognises this case by the JsonException inner exception or by
                // this message text, so the wording and that check have to stay in step.
                throw new InvalidOperationException($"Failed to parse server response as JSON: {jsonEx.Message}", jsonEx);
            }
        }
        private async Task SendAsync(IClientWebSocket ws, string msg, CancellationToken ct)
        {
            // Throws InvalidOperationException rather than WebSocketException, so a socket that is
            // already closed here lands in the invalid-operation handler of SubmitWorkItems, which
            // does not reconnect.
            if (ws == null || ws.State != WebSocketState.Open)
            {
                throw new InvalidOperationException($"WebSocket is not in a valid state for sending. Current state: {ws?.State}");
            }
            
            // Each message is sent as one complete UTF-8 text frame.
            var buffer = Encoding.UTF8.GetBytes(msg);
            await ws.SendAsync(new ArraySegment<byte>(buffer),
                    WebSocketMessageType.Text, true, ct);
            _logger.Debug("SENT: " + msg);
        }
        // Validates the response and processes it accordingly
        private bool ValidateAndProcessResponse(JObject response, string? drawingName)
        {
            if (response == null)
            {
                _logger.Error($"Received null response for drawing: {drawingName}");
                return false;
            }

            // Check for common response formats
            var status = response["status"]?.ToString();
            var error = response["error"]?.ToString();
            var message = response["message"]?.ToString();
            // A success value that cannot convert to bool throws here, and SubmitWorkItems then
            // counts the drawing as failed.
            var success = response["success"]?.Value<bool>();

            // Handle error responses
            if (!string.IsNullOrEmpty(error))
            {
                _logger.Error($"ERROR processing {drawingName}: {error}");
                return false;
            }

            // Handle explicit status responses
            if (!string.IsNullOrEmpty(status))
            {
                // Status values other than error, failed, success and completed, such as pending,
                // leave the decision to the later checks.
                if (status.Equals("error", StringComparison.OrdinalIgnoreCase) || 
                    status.Equals("failed", StringComparison.OrdinalIgnoreCase))
                {
                    var errorMsg = !string.IsNullOrEmpty(message) ? message : "Unknown error";
                    _logger.Error($"ERROR processing {drawingName}: {errorMsg}");
                    return false;
                }
                
                if (status.Equals("success", StringComparison.OrdinalIgnoreCase) || 
                    status.Equals("completed", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Info($"SUCCESS: {drawingName} processed successfully");
                    return true;
                }
            }

            // Handle boolean success responses
            if (success.HasValue)
            {
                if (success.Value)
                {
                    _logger.Info($"SUCCESS: {drawingName} processed successfully");
                    return true;
                }
                else
                {
                    var errorMsg = !string.IsNullOrEmpty(message) ? message : "Processing failed";
                    _logger.Error($"ERROR processing {drawingName}: {errorMsg}");
                    return false;
                }
            }

            // Handle work item specific responses
            var workItemStatus = response["data"]?["status"]?.ToString();
            if (!string.IsNullOrEmpty(workItemStatus))
            {
                if (workItemStatus.Equals("success", StringComparison.OrdinalIgnoreCase) || 
                    workItemStatus.Equals("completed", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Info($"SUCCESS: {drawingName} processed successfully");
                    return true;
                }
                else if (workItemStatus.Equals("error", StringComparison.OrdinalIgnoreCase) || 
                         workItemStatus.Equals("failed", StringComparison.OrdinalIgnoreCase))
                {
                    var workItemError = response["data"]?["error"]?.ToString() ?? "Processing failed";
                    _logger.Error($"ERROR processing {drawingName}: {workItemError}");
                    return false;
                }
            }

            // If the status can't be determined, assume success but log a warning
            _logger.Warn($"Unable to determine processing status for {drawingName}. Response: {response}");
            // A reply with none of these fields, such as an empty object, therefore counts as a
            // success.
            return true;
        }
        /// <summary>
        /// A null list throws inside the outer try and is reported as a critical error; an empty
        /// list still connects and returns zero counts.
        /// </summary>
        public async Task<JobSubmissionsSummary> SubmitWorkItems(List<DrawingModel> drawings)
        {
            JobSubmissionsSummary summary = new JobSubmissionsSummary();

            // Bounds the whole run, including connecting, every drawing and any reconnect.
            var overallTimeoutCts = new CancellationTokenSource(TimeSpan.FromMinutes(ApplicationConstants.OverallTimeoutMinutes));

            IClientWebSocket? ws = null;
            try
            {
                // Connect to the server
                ws = await ConnectAsync(overallTimeoutCts.Token);
                // One segment from CreateClientBuffer is reused for every reply; each reply is
                // parsed before the next receive overwrites it.
                var receiveBuffer = WebSocket.CreateClientBuffer(ApplicationConstants.WebSocketReceiveBufferSize, ApplicationConstants.WebSocketSendBufferSize);

                foreach (var drawing in drawings)
                {
                    _logger.Info("Processing drawing: " + drawing.FullName + "...");

                    // An invalid URL is counted as failed without touching the socket.
                    if (!PathSecurityHelper.IsValidFileUrl(drawing.FullName, null))
                    {
                        _logger.Warn($"Skipping invalid file URL: {drawing.FullName}");
                        summary.FailedCount++;
                        summary.FailedDrawings.Add(drawing.FullName);
                        summary.Errors.Add($"Invalid file URL: {drawing.FullName}");
                        continue;
                    }

                    Uri uri = new Uri(drawing.FullName);

                    try
                    {
                        var json = CreateJson(uri.ToString());

                        // Cancels when either the per-drawing timeout or the overall timeout
                        // expires; it is disposed at the end of each iteration.
                        using var operationCts = CancellationTokenSource.CreateLinkedTokenSource(overallTimeoutCts.Token);
                        operationCts.CancelAfter(TimeSpan.FromSeconds(ApplicationConstants.PerOperationTimeoutSeconds));

                        await SendAsync(ws, json, operationCts.Token);
                        // The fixed delay counts against the per-drawing timeout too.
                        await Task.Delay(ApplicationConstants.IdleTimeoutDelayMs, operationCts.Token);
                        var response = await ReceiveAsync(ws, receiveBuffer, operationCts.Token);

                        // A false result counts the drawing as failed but, unlike the exception
                        // paths, adds nothing to Errors.
                        if (ValidateAndProcessResponse(response, drawing.FullName))
                        {
                            summary.SuccessfulCount++;
                            summary.SuccessfulDrawings.Add(drawing.FullName);
                        }
                        else
                        {
                            summary.FailedCount++;
                            summary.FailedDrawings.Add(drawing.FullName);
                        }
                    }
                    catch (WebSocketException wsEx)
                    {
                        _logger.Error($"WebSocket error processing {drawing.FullName}: {wsEx.Message}", wsEx);
                        summary.FailedCount++;
                        summary.FailedDrawings.Add(drawing.FullName);
                        summary.Errors.Add($"WebSocket error for {drawing.FullName}: {wsEx.Message}");
                        
                        // The socket is replaced only when it is no longer open; an open socket is
                        // reused for the next drawing.
                        if (ws == null || ws.State != WebSocketState.Open)
                        {
                            _logger.Info("WebSocket connection lost. Attempting to reconnect...");
                            try
                            {
                                if (ws != null)
                                {
                                    try
                                    {
                                        // Inside this branch the socket is not Open, so a close
                                        // handshake is attempted only when the server's close has
                                        // been received.
                                        if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
                                        {
                                            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Reconnecting", CancellationToken.None);
                                        }
                                    }
                                    catch (Exception closeEx)
                                    {
                                        _logger.Warn($"Error closing WebSocket during reconnect: {closeEx.Message}");
                                    }
                                    finally
                                    {
                                        ws.Dispose();
                                    }
                                }
                                
                                ws = await ConnectAsync(overallTimeoutCts.Token);
                            }
                            catch (Exception reconnectEx)
                            {
                                _logger.Error($"Failed to reconnect: {reconnectEx.Message}", reconnectEx);
                                summary.Errors.Add($"Failed to reconnect WebSocket: {reconnectEx.Message}");
                                // Stopping here leaves the remaining drawings uncounted, so
                                // TotalCount can be smaller than the number submitted.
                                break;
                            }
                        }
                    }
                    catch (OperationCanceledException opEx)
                    {
                        // Covers both the per-drawing and the overall timeout. When the server is
                        // a DasLocalServer and the overall token has expired, its ConnectAsync
                        // throws at the first cancellation check, so the reconnect below ends the
                        // loop.
                        _logger.Error($"Operation timeout processing {drawing.FullName}: {opEx.Message}");
                        summary.FailedCount++;
                        summary.FailedDrawings.Add(drawing.FullName);
                        summary.Errors.Add($"Operation timeout for {drawing.FullName}: The operation was canceled due to timeout");

                        // A timed-out send or receive aborts the socket
                        if (ws.State != WebSocketState.Open)
                        {
                            _logger.Info("WebSocket connection lost. Attempting to reconnect...");
                            // No close handshake is tried here, unlike the WebSocketException
                            // path; the socket is simply disposed before connecting again.
                            ws.Dispose();
                            try
                            {
                                ws = await ConnectAsync(overallTimeoutCts.Token);
                            }
                            catch (Exception reconnectEx)
                            {
                                _logger.Error($"Failed to reconnect: {reconnectEx.Message}", reconnectEx);
                                summary.Errors.Add($"Failed to reconnect WebSocket: {reconnectEx.Message}");
                                break;
                            }
                        }
                    }
                    catch (InvalidOperationException invEx)
                    {
                        // Both branches count the drawing as failed; they differ only in how the
                        // error is labelled.
                        if (invEx.InnerException is JsonException || 
                            invEx.Message.Contains("Failed to parse server response as JSON"))
                        {
                            _logger.Error($"JSON parsing error processing {drawing.FullName}: {invEx.Message}", invEx);
                            summary.FailedCount++;
                            summary.FailedDrawings.Add(drawing.FullName);
                            summary.Errors.Add($"JSON parsing error for {drawing.FullName}: {invEx.Message}");
                        }
                        else
                        {
                            _logger.Error($"Invalid operation error processing {drawing.FullName}: {invEx.Message}", invEx);
                            summary.FailedCount++;
                            summary.FailedDrawings.Add(drawing.FullName);
                            summary.Errors.Add($"Invalid operation for {drawing.FullName}: {invEx.Message}");
                        }
                    }
                    catch (JsonException jsonEx)
                    {
                        // ReceiveAsync wraps its parse errors, so this handles a JsonException
                        // thrown by another call in the try block.
                        _logger.Error($"JSON parsing error processing {drawing.FullName}: {jsonEx.Message}", jsonEx);
                        summary.FailedCount++;
                        summary.FailedDrawings.Add(drawing.FullName);
                        summary.Errors.Add($"JSON parsing error for {drawing.FullName}: {jsonEx.Message}");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Unexpected error processing {drawing.FullName}: {ex.Message}", ex);
                        summary.FailedCount++;
                        summary.FailedDrawings.Add(drawing.FullName);
                        summary.Errors.Add($"Unexpected error for {drawing.FullName}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed first connect ends here, leaving the counts at zero and the reason in
                // Errors.
                _logger.Error($"Critical error in SubmitWorkItems: {ex.Message}", ex);
                summary.Errors.Add($"Critical error: {ex.Message}");
            }
            finally
            {
                if (ws != null && ws.State == WebSocketState.Open)
                {
                    try
                    {
                        // CloseOutputAsync sends the close frame without waiting for the server's
                        // reply. It uses the overall token, so once that has expired the close
                        // fails and is only logged.
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Done", overallTimeoutCts.Token);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn($"Error closing WebSocket: {ex.Message}");
                    }
                }
                // Disposed whatever its state, including after a failed close.
                ws?.Dispose();
            }
            _logger.Info($"Processing completed. Success: {summary.SuccessfulCount}, Failed: {summary.FailedCount}");
            if (summary.Errors.Any())
            {
                _logger.Error("Errors encountered: " + string.Join("; ", summary.Errors));
            }
            return summary;
        }
        // Creates the JSON payload for the work item
        private string CreateJson(string fileUrl)
        {
            // Serializes to headers.apiKey, a new requestId on each call, request PostWorkItem,
            // and data.activityId with arguments.inputFile.url set to fileUrl.
            return JsonConvert.SerializeObject(new
            {
                headers = new
                {
                    apiKey = _server.ApiKey.ToString()
                },
                requestId = Guid.NewGuid().ToString(),
                request = "PostWorkItem",
                data = new
                {
                    activityId = ApplicationConstants.CleanupActivityId,
                    arguments = new
                    {
                        inputFile = new
                        {
                            url = fileUrl
                        }
                    }
                }
            });
        }
    }
}
