/*
 * Opens WebSocket connections to the local DAS server whose process DasProcessManager controls.
 * ConnectAsync starts the server and connects inside a Polly retry pipeline, so a
 * WebSocketException from either step causes a fresh start-and-connect attempt. ReconnectAsync
 * only connects and requires the process to be running already.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Logging;
using Polly;
using Polly.Retry;
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace DrawingCleanupTool.DAS.Client.Servers
{
    internal class DasConnectionManager
    {
        private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(DasConnectionManager));
        private readonly DasProcessManager _processManager;
        private readonly ResiliencePipeline _retryPipeline;

        internal ResiliencePipeline RetryPipeline => _retryPipeline;

        public DasConnectionManager(DasProcessManager processManager)
        {
            _processManager = processManager ?? throw new ArgumentNullException(nameof(processManager));
            _retryPipeline = CreateRetryPipeline();
        }

        /// <summary>
        /// Up to three retries follow the first attempt, four tries in all. Delays grow linearly
        /// from ConnectionTimeoutSeconds with no jitter, and only WebSocketException is retried, so
        /// any other failure propagates at once.
        /// </summary>
        private static ResiliencePipeline CreateRetryPipeline()
        {
            var pipelineBuilder = new ResiliencePipelineBuilder();
            var retryOptions = new RetryStrategyOptions
            {
                MaxRetryAttempts = 3,
                Delay = TimeSpan.FromSeconds(ApplicationConstants.ConnectionTimeoutSeconds),
                BackoffType = DelayBackoffType.Linear,
                UseJitter = false,
                ShouldHandle = new PredicateBuilder().Handle<WebSocketException>()
            };
            return pipelineBuilder.AddRetry(retryOptions).Build();
        }

        public async Task<ClientWebSocket> ConnectAsync(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            
            ClientWebSocket? ws = null;

            await _retryPipeline.ExecuteAsync(async token =>
            {
                token.ThrowIfCancellationRequested();
                
                // StartServer returns early while its process task is still running, so a retry
                // after a failed connect reuses the existing process.
                _processManager.StartServer();
                _logger.Info($"Local DAS server started successfully on port {_processManager.Port}.");

                // Each attempt assigns a new socket to the captured ws, so the value returned is
                // the one from the last attempt.
                ws = new ClientWebSocket();
                var uri = new Uri($"{ApplicationConstants.WebSocketScheme}://{ApplicationConstants.WebSocketHost}:{_processManager.Port}");
                await ws.ConnectAsync(uri, token);
            }, ct);

            // Reaching here means ExecuteAsync completed, which only happens after ConnectAsync on
            // the last socket succeeded, so ws is non-null.
            return ws!;
        }

        public async Task<ClientWebSocket> ReconnectAsync(CancellationToken ct)
        {
            if (!_processManager.IsRunning)
            {
                throw new InvalidOperationException("Server is not running. Cannot reconnect.");
            }

            ClientWebSocket ws = new ClientWebSocket();
            var uri = new Uri($"{ApplicationConstants.WebSocketScheme}://{ApplicationConstants.WebSocketHost}:{_processManager.Port}");
            await ws.ConnectAsync(uri, ct);
            _logger.Info($"Successfully reconnected to WebSocket on port {_processManager.Port}");

            return ws;
        }
    }
}
