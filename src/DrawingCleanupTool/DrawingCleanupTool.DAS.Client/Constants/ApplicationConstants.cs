using System;
using System.Collections.Generic;
using DrawingCleanupTool.DAS.Client.Configuration;

namespace DrawingCleanupTool.DAS.Client.Constants;

/// <summary>
/// Application constants for the DAS Host Console App.
/// </summary>
public static class ApplicationConstants
{
    #region Exit Codes

    /// <summary>
    /// Exit code when invalid arguments are provided.
    /// </summary>
    public const int InvalidArgumentsCode = 10;

    /// <summary>
    /// Exit code when folder is not found.
    /// </summary>
    public const int FolderNotFoundCode = 20;

    /// <summary>
    /// Exit code when no ports are available.
    /// </summary>
    public const int NoAvailablePortsCode = 30;

    /// <summary>
    /// Exit code when no drawings are found.
    /// </summary>
    public const int NoDrawingsFoundCode = 40;

    /// <summary>
    /// Exit code when some drawings fail to clean.
    /// </summary>
    public const int PartialSuccessCode = 50;

    /// <summary>
    /// Exit code when all drawings fail to clean.
    /// </summary>
    public const int CompleteFailureCode = 60;

    /// <summary>
    /// Exit code when configuration is invalid.
    /// </summary>
    public const int ConfigurationErrorCode = 70;

    /// <summary>
    /// Exit code when activity JSON file is not found.
    /// </summary>
    public const int ActivityFileNotFoundCode = 80;

    /// <summary>
    /// Exit code for general errors.
    /// </summary>
    public const int GeneralErrorCode = 1;

    /// <summary>
    /// Exit code for success.
    /// </summary>
    public const int SuccessCode = 0;

    #endregion

    #region Error Messages

    /// <summary>
    /// Error message template for invalid arguments.
    /// </summary>
    public const string InvalidArgumentsMessage = "Please provide a folder path and AutoCAD version.";

    /// <summary>
    /// Usage message template.
    /// </summary>
    public const string UsageMessage = "Usage: DrawingCleanupTool.DAS.Client.exe <folder path>";

    #endregion

    #region Registry Constants

    /// <summary>
    /// Registry path for AutoCAD installations.
    /// </summary>
    public const string AutoCADRegistryPath = @"SOFTWARE\Autodesk\AutoCAD";

    #endregion

    #region Configuration Validation

    /// <summary>
    /// Indicates whether the configuration is valid.
    /// </summary>
    /// <remarks>
    /// This property validates all configuration values on first access and caches the results.
    /// If the configuration is invalid, the application should not proceed with processing.
    /// </remarks>
    public static bool IsConfigurationValid => ValidationErrors.Count == 0;

    /// <summary>
    /// Validation runs once, on the first read of IsConfigurationValid or ValidationErrors; Lazy's
    /// default mode is thread-safe. The result is then fixed for the life of the process, while the
    /// properties in this class re-read AppSettings on every access. Their defaults must stay the
    /// same as those in ConfigurationValidator, or the app would use a value that was never
    /// validated.
    /// </summary>
    private static readonly Lazy<List<string>> _validationErrors = new(() => ConfigurationValidator.ValidateConfiguration());

    /// <summary>
    /// Gets the list of validation errors.
    /// </summary>
    public static List<string> ValidationErrors => _validationErrors.Value;

    #endregion

    #region Port Configuration

    /// <summary>
    /// Minimum port number to use.
    /// </summary>
    public static int MinPort => ConfigurationHelper.GetIntValue("MinPort", 49152);

    /// <summary>
    /// Maximum port number to use.
    /// </summary>
    public static int MaxPort => ConfigurationHelper.GetIntValue("MaxPort", 65535);

    /// <summary>
    /// Default start port for port scanning.
    /// </summary>
    public static int DefaultStartPort => ConfigurationHelper.GetIntValue("DefaultStartPort", 49152);

    /// <summary>
    /// Default end port for port scanning.
    /// </summary>
    public static int DefaultEndPort => ConfigurationHelper.GetIntValue("DefaultEndPort", 49252);

    #endregion

    #region Buffer Sizes

    /// <summary>
    /// WebSocket receive buffer size in bytes.
    /// </summary>
    public static int WebSocketReceiveBufferSize => ConfigurationHelper.GetIntValue("WebSocketReceiveBufferSize", 8192);

    /// <summary>
    /// WebSocket send buffer size in bytes.
    /// </summary>
    public static int WebSocketSendBufferSize => ConfigurationHelper.GetIntValue("WebSocketSendBufferSize", 8192);

    #endregion

    #region Timeout Values

    /// <summary>
    /// Idle timeout delay in milliseconds.
    /// </summary>
    public static int IdleTimeoutDelayMs => ConfigurationHelper.GetIntValue("IdleTimeoutDelayMs", 1000);

    /// <summary>
    /// Timeout for individual operations (seconds).
    /// </summary>
    public static int PerOperationTimeoutSeconds => ConfigurationHelper.GetIntValue("PerOperationTimeoutSeconds", 30);

    /// <summary>
    /// Overall timeout for entire process (minutes).
    /// </summary>
    public static int OverallTimeoutMinutes => ConfigurationHelper.GetIntValue("OverallTimeoutMinutes", 5);

    /// <summary>
    /// Connection timeout for HTTP health checks (seconds).
    /// </summary>
    public static int ConnectionTimeoutSeconds => ConfigurationHelper.GetIntValue("ConnectionTimeoutSeconds", 1);

    /// <summary>
    /// Server process wait timeout (seconds).
    /// </summary>
    public static int ServerProcessWaitTimeoutSeconds => ConfigurationHelper.GetIntValue("ServerProcessWaitTimeoutSeconds", 5);

    /// <summary>
    /// Idle timeout duration for the server.
    /// </summary>
    public static string ServerIdleTimeout => ConfigurationHelper.GetStringValue("ServerIdleTimeout", "0:0:30");

    #endregion

    #region Supported Extensions

    /// <summary>
    /// Supported drawing file extensions.
    /// </summary>
    public static HashSet<string> SupportedDrawingExtensions =>
        ConfigurationHelper.GetStringSetValue(
            "SupportedDrawingExtensions",
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".dwg", ".dxf" }
        );

    #endregion

    #region Server Configuration

    /// <summary>
    /// Name of the server DLL file.
    /// </summary>
    public static string ServerDllName => ConfigurationHelper.GetStringValue("ServerDllName", "Das.Local.dll");

    /// <summary>
    /// Server folder path within the AutoCAD bundle.
    /// </summary>
    public static string ServerFolderPath => ConfigurationHelper.GetStringValue("ServerFolderPath", "Design Automation");

    /// <summary>
    /// Server bin folder path within the server folder.
    /// </summary>
    public static string ServerBinFolderPath => ConfigurationHelper.GetStringValue("ServerBinFolderPath", "Bin");

    /// <summary>
    /// Server log file name.
    /// </summary>
    public static string ServerLogFileName => ConfigurationHelper.GetStringValue("ServerLogFileName", "Das.Local.log");

    /// <summary>
    /// DotNet CLI command.
    /// </summary>
    public static string DotNetCliCommand => ConfigurationHelper.GetStringValue("DotNetCliCommand", "dotnet");

    /// <summary>
    /// WebSocket scheme (ws or wss).
    /// </summary>
    public static string WebSocketScheme => ConfigurationHelper.GetStringValue("WebSocketScheme", "ws");

    /// <summary>
    /// WebSocket host (localhost or IP).
    /// </summary>
    public static string WebSocketHost => ConfigurationHelper.GetStringValue("WebSocketHost", "localhost");

    /// <summary>
    /// Cleanup activity ID.
    /// </summary>
    public static string CleanupActivityId => ConfigurationHelper.GetStringValue("CleanupActivityId", "AutoCAD.CleanDrawingCmd+prod");

    #endregion

    #region Helper Methods

    /// <summary>
    /// Gets the invalid port range error message.
    /// </summary>
    public static string GetInvalidPortRangeMessage() => $"Port number must be between {MinPort} and {MaxPort}.";

    /// <summary>
    /// Gets the no available ports error message.
    /// </summary>
    public static string GetNoAvailablePortsMessage() => $"No available ports found in the range {DefaultStartPort}-{DefaultEndPort}.";

    /// <summary>
    /// Gets the folder not found error message.
    /// </summary>
    /// <param name="folderPath">The folder path.</param>
    public static string GetFolderNotFoundMessage(string folderPath) => $"The folder '{folderPath}' does not exist.";

    /// <summary>
    /// Gets the no drawings found error message.
    /// </summary>
    /// <param name="folderPath">The folder path.</param>
    public static string GetNoDrawingsFoundMessage(string folderPath) => $"No drawings found in the folder '{folderPath}'.";

    /// <summary>
    /// Gets the activity JSON file not found error message.
    /// </summary>
    /// <param name="activityJsonFile">The activity JSON file path.</param>
    /// <param name="activitiesFolder">The activities folder path.</param>
    public static string GetActivityFileNotFoundMessage(string activityJsonFile, string activitiesFolder) =>
        $"Activity JSON file not found at '{activityJsonFile}'. " +
        $"Please ensure that the activity JSON file '{CleanupActivityId}.json' is copied to the AutoCAD Design Automation activities folder: {activitiesFolder}";

    #endregion

    #region AutoCAD Version Constants

    /// <summary>
    /// List of supported AutoCAD version registry keys (sorted newest to oldest).
    /// These are used to scan the Windows Registry for AutoCAD installations.
    /// Sorted newest to oldest so that the newest version is preferred when multiple versions are installed.
    /// </summary>
    public static string[] SupportedAcadVersionKeys => VersionConfigReader.GetSupportedRegistryKeys();

    /// <summary>
    /// Dictionary mapping registry keys to display names.
    /// </summary>
    public static Dictionary<string, string> AcadVersionNames => VersionConfigReader.GetVersionDisplayNames();

    #endregion

    #region Configuration Validation

    /// <summary>
    /// Validates a port number against configured limits.
    /// </summary>
    /// <param name="port">The port number to validate.</param>
    /// <param name="parameterName">The name of the parameter being validated (for error messages).</param>
    /// <returns>null if valid, error message string if invalid.</returns>
    public static string? ValidatePort(int port, string parameterName = "Port")
    {
        // Limits come from the current MinPort and MaxPort settings, not from DefaultStartPort and
        // DefaultEndPort. Both bounds are inclusive.
        return ConfigurationValidator.ValidatePort(port, parameterName);
    }

    /// <summary>
    /// Validates a timeout value.
    /// </summary>
    /// <param name="timeoutMs">The timeout value in milliseconds.</param>
    /// <param name="parameterName">The name of the parameter being validated (for error messages).</param>
    /// <returns>null if valid, error message string if invalid.</returns>
    public static string? ValidateTimeout(int timeoutMs, string parameterName = "Timeout")
    {
        // Only zero and negative values are rejected.
        return ConfigurationValidator.ValidateTimeout(timeoutMs, parameterName);
    }

    /// <summary>
    /// Validates a buffer size value.
    /// </summary>
    /// <param name="bufferSize">The buffer size in bytes.</param>
    /// <param name="parameterName">The name of the parameter being validated (for error messages).</param>
    /// <returns>null if valid, error message string if invalid.</returns>
    public static string? ValidateBufferSize(int bufferSize, string parameterName = "BufferSize")
    {
        // Accepts 1 to 1,048,576 bytes inclusive.
        return ConfigurationValidator.ValidateBufferSize(bufferSize, parameterName);
    }

    /// <summary>
    /// Ensures the configuration is valid before proceeding.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when configuration is invalid.</exception>
    public static void EnsureConfigurationValid()
    {
        // This covers only the AppSettings checks. acad-versions.json is not loaded here, so a
        // missing file surfaces later as FileNotFoundException when SupportedAcadVersionKeys or
        // AcadVersionNames is read.
        if (!IsConfigurationValid)
        {
            // Each error goes on its own line after the heading, so every problem shows up in a
            // single exception.
            throw new InvalidOperationException(
                $"Configuration validation failed:\n" +
                string.Join("\n", ValidationErrors));
        }
    }

    #endregion
}
