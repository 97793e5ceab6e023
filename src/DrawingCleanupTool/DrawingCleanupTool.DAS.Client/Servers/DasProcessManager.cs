/*
 * Launches and supervises the local DAS server as a child process run through the dotnet CLI.
 * StartServer locates the newest AutoCAD installation and checks that the server DLL and the
 * cleanup activity JSON exist. It then starts the process with the port, idle timeout and API key
 * on its command line, copies its standard output and error into a log file in the temp folder,
 * and runs a background task that waits for exit and then flushes that log. _lockObject guards
 * _server, _serverProcessTask and _logWriter across StartServer, IsRunning, the output callbacks
 * (which arrive on other threads) and Dispose. Dispose kills the process, waits a bounded time for
 * the background task, then closes the log writer.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Logging;
using DrawingCleanupTool.DAS.Client.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace DrawingCleanupTool.DAS.Client.Servers
{
    internal class DasProcessManager : IDisposable
    {
        /// <summary>
        /// Volatile because StartServer and InitializeServerProcess read it without holding
        /// _lockObject.
        /// </summary>
        private volatile bool _disposed;
        private readonly object _lockObject = new object();
        private StreamWriter? _logWriter;
        /// <summary>
        /// Completes after the server process exits; its status drives IsRunning and the
        /// already-running check in StartServer.
        /// </summary>
        private Task? _serverProcessTask;
        private Process? _server;
        private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(DasProcessManager));

        public Guid ApiKey { get; }
        public int Port { get; }

        public bool IsRunning
        {
            get
            {
                lock (_lockObject)
                {
                    // Both conditions must hold: the watcher task is running and the process has
                    // not exited. A Task.Run task that is still queued reports WaitingToRun, so
                    // this can read false just after StartServer returns.
                    return _serverProcessTask is { Status: TaskStatus.Running } && _server is { HasExited: false };
                }
            }
        }

        public DasProcessManager(int port, Guid apiKey)
        {
            // ValidatePort returns null for an acceptable port and an error message otherwise.
            var portError = ApplicationConstants.ValidatePort(port, nameof(port));
            if (portError != null)
            {
                throw new ArgumentOutOfRangeException(nameof(port), portError);
            }

            if (apiKey == Guid.Empty)
            {
                throw new ArgumentException("API key cannot be empty (Guid.Empty).", nameof(apiKey));
            }

            Port = port;
            ApiKey = apiKey;
        }

        public void StartServer()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(DasProcessManager));
            }

            lock (_lockObject)
            {
                // Checked again under the lock because Dispose may have completed between the
                // first check and acquiring it.
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(DasProcessManager));
                }

                // Only a task still in the Running state counts. Once the previous process has
                // exited, or before its task has been scheduled, a new process is initialized.
                if (_serverProcessTask is { Status: TaskStatus.Running })
                {
                    return; // Server already running
                }

                InitializeServerProcess();
            }
        }

        /// <summary>
        /// Kills the process but leaves _server and the log writer in place. A failure, for example
        /// when the process exits between the HasExited check and Kill, is logged rather than
        /// thrown.
        /// </summary>
        public void StopServer()
        {
            lock (_lockObject)
            {
                if (_server != null && !_server.HasExited)
                {
                    try
                    {
                        _server.Kill();
                        _logger.Info("Server process stopped.");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Error stopping server process: {ex.Message}", ex);
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each cleanup step has its own try, so a failure in one still lets the later steps run.
        /// The order is: kill, release the Process object, wait up to
        /// ServerProcessWaitTimeoutSeconds for the watcher task, then close the log writer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                lock (_lockObject)
                {
                    if (!_disposed)
                    {
                        if (disposing)
                        {
                            // Stop the server process
                            try
                            {
                                if (_server != null && !_server.HasExited)
                                {
                                    _server.Kill();
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error($"Error killing server process: {ex.Message}", ex);
                            }
                            finally
                            {
                                _server?.Dispose();
                                _server = null;
                            }

                            // Wait for the server process task to complete with timeout
                            try
                            {
                                _serverProcessTask?.Wait(TimeSpan.FromSeconds(ApplicationConstants.ServerProcessWaitTimeoutSeconds));
                            }
                            catch (Exception ex)
                            {
                                _logger.Error($"Error waiting for server process: {ex.Message}", ex);
                            }

                            // Dispose log writer
                            try
                            {
                                _logWriter?.Dispose();
                            }
                            catch (Exception ex)
                            {
                                _logger.Error($"Error disposing log writer: {ex.Message}", ex);
                            }
                            finally
                            {
                                _logWriter = null;
                            }
                        }
                        // Set even when called with disposing false, so later StartServer calls
                        // throw.
                        _disposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs while StartServer holds _lockObject, so it is not entered twice at once.
        /// </summary>
        private void InitializeServerProcess()
        {
            RegistryHelper registryHelper = new RegistryHelper();
            FolderHelper folderHelper = new FolderHelper();

            var autocadInstallationFolder = folderHelper.GetHighestVersionPath(registryHelper);
            _logger.Info("Found most recent AutoCAD installation folder: " + autocadInstallationFolder);

            // This folder is also the process working directory, which is why the arguments name
            // the DLL without a path.
            string autocadServerFolder = Path.Combine(autocadInstallationFolder,
                ApplicationConstants.ServerFolderPath,
                ApplicationConstants.ServerBinFolderPath);

            string serverDllPath = Path.Combine(autocadServerFolder, ApplicationConstants.ServerDllName);

            // Verify the DLL exists
            if (!File.Exists(serverDllPath))
            {
                _logger.Error($"DLL file not found at {serverDllPath}");
                throw new FileNotFoundException("DLL file not found", serverDllPath);
            }

            // Verify the activity JSON file exists in the AutoCAD activities folder
            // Server expects the activity to be in the activities folder, not in autocadServerFolder
            string activitiesFolderPath = Path.Combine(autocadInstallationFolder,
                ApplicationConstants.ServerFolderPath,
                "bin", "activities");
            // The file is named after CleanupActivityId, the same activity id that each work item
            // request names.
            string activityJsonPath = Path.Combine(activitiesFolderPath, $"{ApplicationConstants.CleanupActivityId}.json");
            if (!File.Exists(activityJsonPath))
            {
                string errorMessage = ApplicationConstants.GetActivityFileNotFoundMessage(activityJsonPath, activitiesFolderPath);
                _logger.Error(errorMessage);
                throw new FileNotFoundException($"Activity JSON file not found. The file '{ApplicationConstants.CleanupActivityId}.json' must be present in the AutoCAD activities folder.", activityJsonPath);
            }
            _logger.Info($"Activity JSON file validated at: {activityJsonPath}");

            // Check if disposed before accessing _server
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(DasProcessManager));
            }

            // Prepare arguments
            var arguments = $"--EngineFolder=\"{autocadInstallationFolder}\" --urls http://{ApplicationConstants.WebSocketHost}:{Port}";
            // ApiKey formats as the standard hyphenated GUID string, the same form sent in the
            // apiKey header of each work item.
            arguments += $" --IdleTimeout={ApplicationConstants.ServerIdleTimeout} --ApiKey={ApiKey}";
            arguments += " --PrioritySchedulingFlag=true";

            _server = new Process();
            // The executable is the dotnet CLI and the arguments start with the server DLL name,
            // so the command is dotnet, the DLL, then the options.
            _server.StartInfo.FileName = new DotNetCliLocator().GetDotNetCliPathWithDefaults();
            _server.StartInfo.Arguments = $"{ApplicationConstants.ServerDllName} {arguments}";
            _server.StartInfo.UseShellExecute = false;
            _server.StartInfo.CreateNoWindow = false;

            // Setup logging - create log file in temp directory
            var logFilePath = Path.Combine(Path.GetTempPath(), ApplicationConstants.ServerLogFileName);
            _logger.Info($"Server log file: {logFilePath}");
            // Opened with append set to false, so each start overwrites the previous server log.
            _logWriter = new StreamWriter(logFilePath, false);

            // Redirection is required for OutputDataReceived and ErrorDataReceived to fire; both
            // streams go to the same handler and file.
            _server.StartInfo.RedirectStandardOutput = true;
            _server.StartInfo.RedirectStandardError = true;
            _server.StartInfo.WorkingDirectory = autocadServerFolder;

            _server.OutputDataReceived += OnDataReceived;
            _server.ErrorDataReceived += OnDataReceived;
            _server.EnableRaisingEvents = true;

            _logger.Info($"Starting server with command: {_server.StartInfo.FileName} {_server.StartInfo.Arguments}");
            
            try
            {
                _server.Start();
            }
            catch (Exception ex)
            {
                // The log writer is closed before rethrowing, so a failed start leaves no open
                // handle on the log file.
                _logger.Error($"Failed to start server: {ex.Message}", ex);
                _logWriter?.Dispose();
                _logWriter = null;
                throw;
            }
            
            // Asynchronous reads can begin only after Start; from here each line arrives in
            // OnDataReceived.
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();

            // The watcher blocks on WaitForExit, then takes the writer under the lock and flushes
            // it outside the lock. Exceptions are logged, so the task itself does not fault.
            _serverProcessTask = Task.Run(() =>
            {
                try
                {
                    _server.WaitForExit();
                    // Ensure log is flushed
                    StreamWriter? writer;
                    lock (_lockObject)
                    {
                        writer = _logWriter;
                    }
                    if (writer != null)
                    {
                        writer.Flush();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error in server process task: {ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Called for each line of output or error. The writer and the disposed flag are read
        /// together under the lock, and the write happens outside it. ObjectDisposedException is
        /// ignored because Dispose can close the writer after that snapshot. At end of stream Data
        /// is null, which WriteLine writes as an empty line.
        /// </summary>
        private void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                StreamWriter? writer;
                bool disposed;
                lock (_lockObject)
                {
                    writer = _logWriter;
                    disposed = _disposed;
                }
                
                if (writer != null && !disposed)
                {
                    // Always write to file for server output
                    writer.WriteLine(e.Data);
                    // Flushing every line keeps the log file current while the server runs.
                    writer.Flush();
                }
            }
            catch (ObjectDisposedException)
            {
                // Ignore if disposed
            }
            catch (Exception ex)
            {
                _logger.Error($"Error writing to log: {ex.Message}", ex);
            }
        }
    }
}
