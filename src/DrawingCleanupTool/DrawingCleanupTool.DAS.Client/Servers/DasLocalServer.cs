/*
 * Ties one local DAS server instance to a port and a freshly generated API key, delegating process
 * control to DasProcessManager and connection setup to DasConnectionManager. After Dispose,
 * ConnectAsync throws ObjectDisposedException.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace DrawingCleanupTool.DAS.Client.Servers
{
    internal class DasLocalServer : IDasLocalServer, IDisposable
    {
        private volatile bool _disposed;
        private readonly DasProcessManager _processManager;
        private readonly DasConnectionManager _connectionManager;

        public Guid ApiKey { get; }
        public int Port { get; }

        public DasLocalServer(int port)
        {
            // A new GUID per instance; the process manager passes it to the server on its command
            // line.
            ApiKey = Guid.NewGuid();
            Port = port;
            _processManager = new DasProcessManager(port, ApiKey);
            _connectionManager = new DasConnectionManager(_processManager);
        }

        public async Task<ClientWebSocket> ConnectAsync(CancellationToken ct)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(DasLocalServer));
            }
            return await _connectionManager.ConnectAsync(ct);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Only the process manager is disposed, which stops the server process and
                    // closes its log.
                    _processManager?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
