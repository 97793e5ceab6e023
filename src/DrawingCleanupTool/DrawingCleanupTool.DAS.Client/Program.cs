/*
 * Checks the configuration, the folder argument and the folder itself, then lists its drawings,
 * finds a free local port, starts the local server on it and submits every drawing as a work item.
 * Each failure along that path returns its own exit code, and any unexpected exception returns the
 * general error code. The submission summary decides the final code.
 */
using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Logging;
using DrawingCleanupTool.DAS.Client.Servers;
using DrawingCleanupTool.DAS.Client.Services;
using DrawingCleanupTool.DAS.Client.Utils;
using System.IO;
using System.Linq;

namespace DrawingCleanupTool.DAS.Client;

/// <summary>
///     Cleans every drawing of a folder through the Design Automation local server of the newest installed AutoCAD.
/// </summary>
internal static class Program
{
    private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(Program));

    public static async Task<int> Main(string[] args)
    {
        // Logging starts console-only because the target folder is not known yet; it is
        // initialized again with the folder once that folder has been checked.
        LogManager.InitializeConsoleOnly();

        try
        {
            if (!ApplicationConstants.IsConfigurationValid)
            {
                ApplicationConstants.ValidationErrors.ForEach(error => _logger.Error(error));
                return ApplicationConstants.ConfigurationErrorCode;
            }

            if (args.Length == 0 || string.IsNullOrWhiteSpace(args[0]))
            {
                _logger.Error(ApplicationConstants.InvalidArgumentsMessage);
                _logger.Info(ApplicationConstants.UsageMessage);
                return ApplicationConstants.InvalidArgumentsCode;
            }

            // A relative argument is made absolute against the current directory, so the existence
            // check, the log setup and the drawing paths all use the full path.
            var folderPath = Path.GetFullPath(args[0]);
            if (!Directory.Exists(folderPath))
            {
                _logger.Error(ApplicationConstants.GetFolderNotFoundMessage(folderPath));
                return ApplicationConstants.FolderNotFoundCode;
            }

            LogManager.Initialize(folderPath);

            var drawings = await new DrawingService().ListFiles(folderPath);
            if (drawings.Count == 0)
            {
                _logger.Error(ApplicationConstants.GetNoDrawingsFoundMessage(folderPath));
                return ApplicationConstants.NoDrawingsFoundCode;
            }

            int port;
            try
            {
                // Only InvalidOperationException, which FindAvailablePort throws when every port
                // of the default range is taken, gets its own exit code here; any other exception
                // reaches the outer catch.
                port = new PortChecker(new NetworkInformationProvider())
                    .FindAvailablePort(ApplicationConstants.DefaultStartPort, ApplicationConstants.DefaultEndPort);
            }
            catch (InvalidOperationException ex)
            {
                _logger.Error(ex.Message);
                return ApplicationConstants.NoAvailablePortsCode;
            }

            // The server is disposed when Main returns, which is after all work items have been
            // submitted.
            using var server = new DasLocalServer(port);
            var summary = await new WebSocketService(server).SubmitWorkItems(drawings);

            // A missing activity file is detected by its error text and takes precedence over the
            // partial and complete failure codes.
            if (summary.Errors.Any(error => error.Contains("Activity JSON file not found")))
            {
                return ApplicationConstants.ActivityFileNotFoundCode;
            }

            // For example, with 3 drawings and 2 successful the result is PartialSuccessCode; with
            // 0 successful it is CompleteFailureCode.
            return summary.AllSuccessful ? ApplicationConstants.SuccessCode
                : summary.SuccessfulCount > 0 ? ApplicationConstants.PartialSuccessCode
                : ApplicationConstants.CompleteFailureCode;
        }
        catch (Exception ex)
        {
            _logger.Error($"Unexpected error: {ex.Message}", ex);
            return ApplicationConstants.GeneralErrorCode;
        }
    }
}
