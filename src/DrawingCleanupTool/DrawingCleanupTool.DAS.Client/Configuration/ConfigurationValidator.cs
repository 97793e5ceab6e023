/*
 * Checks the application's settings and reports every problem as a readable message instead of
 * throwing. ValidateConfiguration runs five section checks in a fixed order and concatenates their
 * messages, so the result lists port problems first and extension problems last. Each value is
 * read through ConfigurationHelper, which quietly substitutes a default when a key is missing or
 * unparsable, so such keys are judged by their default. The three public single-value checks serve
 * callers validating one number at runtime and return null on success.
 */
using System;
using System.Collections.Generic;

namespace DrawingCleanupTool.DAS.Client.Configuration;

/// <summary>
/// Validates configuration values at application startup.
/// Provides comprehensive validation of port ranges, timeout values, buffer sizes, and string configurations.
/// </summary>
/// <remarks>
/// This validator ensures that all configuration values are valid before the application
/// begins processing. It validates:
/// - Port ranges (MinPort, MaxPort, DefaultStartPort, DefaultEndPort)
/// - Timeout values (IdleTimeoutDelayMs, PerOperationTimeoutSeconds, ServerIdleTimeout, etc.)
/// - Buffer sizes (WebSocketReceiveBufferSize, WebSocketSendBufferSize)
/// - String configurations (ServerDllName, DotNetCliCommand, etc.)
/// - File extensions (SupportedDrawingExtensions)
/// </remarks>
public static class ConfigurationValidator
{
    /// <summary>
    /// Validates the entire configuration and returns a list of errors.
    /// </summary>
    /// <returns>A list of validation error messages. Empty if configuration is valid.</returns>
    public static List<string> ValidateConfiguration()
    {
        // Each section builds its own list, so one section's findings never suppress another's; an
        // empty result means all checks passed.
        var errors = new List<string>();

        errors.AddRange(ValidatePortConfiguration());
        errors.AddRange(ValidateTimeoutConfiguration());
        errors.AddRange(ValidateBufferSizeConfiguration());
        errors.AddRange(ValidateStringConfiguration());
        errors.AddRange(ValidateFileExtensionConfiguration());

        // The caller owns the returned list; nothing here caches it, so every call re-reads the
        // settings.
        return errors;
    }

    /// <summary>
    /// Validates port-related configuration values.
    /// </summary>
    private static List<string> ValidatePortConfiguration()
    {
        var errors = new List<string>();

        // Defaults give MinPort 49152, MaxPort 65535 and a scan range of 49152 to 49252, which
        // pass every check below.
        var minPort = ConfigurationHelper.GetIntValue("MinPort", 49152);
        var maxPort = ConfigurationHelper.GetIntValue("MaxPort", 65535);
        var defaultStartPort = ConfigurationHelper.GetIntValue("DefaultStartPort", 49152);
        var defaultEndPort = ConfigurationHelper.GetIntValue("DefaultEndPort", 49252);

        // The checks are independent, so one bad value can yield several messages. With MinPort
        // 70000, this line, the MinPort >= MaxPort line and both default-port lines all fire,
        // giving four messages.
        if (minPort < 1 || minPort > 65535)
            errors.Add($"MinPort must be between 1 and 65535. Current value: {minPort}");
        if (maxPort < 1 || maxPort > 65535)
            errors.Add($"MaxPort must be between 1 and 65535. Current value: {maxPort}");
        // Equal bounds are rejected, so the range must hold at least two ports.
        if (minPort >= maxPort)
            errors.Add($"MinPort ({minPort}) must be less than MaxPort ({maxPort})");

        // Both default ports use inclusive bounds; 49152 and 65535 themselves are allowed.
        if (defaultStartPort < minPort || defaultStartPort > maxPort)
            errors.Add($"DefaultStartPort ({defaultStartPort}) must be between MinPort ({minPort}) and MaxPort ({maxPort})");
        if (defaultEndPort < minPort || defaultEndPort > maxPort)
            errors.Add($"DefaultEndPort ({defaultEndPort}) must be between MinPort ({minPort}) and MaxPort ({maxPort})");
        // A start equal to the end fails, so the scan range always spans at least two ports.
        if (defaultStartPort >= defaultEndPort)
            errors.Add($"DefaultStartPort ({defaultStartPort}) must be less than DefaultEndPort ({defaultEndPort})");

        return errors;
    }

    /// <summary>
    /// Validates timeout-related configuration values.
    /// </summary>
    private static List<string> ValidateTimeoutConfiguration()
    {
        var errors = new List<string>();

        var idleTimeoutDelayMs = ConfigurationHelper.GetIntValue("IdleTimeoutDelayMs", 1000);
        var perOperationTimeoutSeconds = ConfigurationHelper.GetIntValue("PerOperationTimeoutSeconds", 30);
        var overallTimeoutMinutes = ConfigurationHelper.GetIntValue("OverallTimeoutMinutes", 5);
        var connectionTimeoutSeconds = ConfigurationHelper.GetIntValue("ConnectionTimeoutSeconds", 1);
        var serverProcessWaitTimeoutSeconds = ConfigurationHelper.GetIntValue("ServerProcessWaitTimeoutSeconds", 5);
        // Read as a string so a malformed value can be reported; a blank value never reaches the
        // parse because the helper substitutes "0:0:30" instead.
        var serverIdleTimeoutString = ConfigurationHelper.GetStringValue("ServerIdleTimeout", "0:0:30");

        // Each integer timeout only has to be positive; none has an upper limit here.
        if (idleTimeoutDelayMs <= 0)
            errors.Add($"IdleTimeoutDelayMs must be greater than 0. Current value: {idleTimeoutDelayMs}");
        if (perOperationTimeoutSeconds <= 0)
            errors.Add($"PerOperationTimeoutSeconds must be greater than 0. Current value: {perOperationTimeoutSeconds}");
        if (overallTimeoutMinutes <= 0)
            errors.Add($"OverallTimeoutMinutes must be greater than 0. Current value: {overallTimeoutMinutes}");
        if (connectionTimeoutSeconds <= 0)
            errors.Add($"ConnectionTimeoutSeconds must be greater than 0. Current value: {connectionTimeoutSeconds}");
        if (serverProcessWaitTimeoutSeconds <= 0)
            errors.Add($"ServerProcessWaitTimeoutSeconds must be greater than 0. Current value: {serverProcessWaitTimeoutSeconds}");

        // Uses standard TimeSpan parsing, so "0:0:30" is 30 seconds but a bare "30" parses as 30
        // days. A negative or zero span parses and is rejected by the next branch instead.
        if (!TimeSpan.TryParse(serverIdleTimeoutString, out var serverIdleTimeout))
            errors.Add($"ServerIdleTimeout must be a valid TimeSpan format (e.g., '0:0:30'). Current value: {serverIdleTimeoutString}");
        else if (serverIdleTimeout <= TimeSpan.Zero)
            errors.Add($"ServerIdleTimeout must be greater than zero. Current value: {serverIdleTimeoutString}");

        // Both limits are converted to TimeSpan so that minutes and seconds can be compared
        // directly.
        var overallTimeout = TimeSpan.FromMinutes(overallTimeoutMinutes);
        var operationTimeout = TimeSpan.FromSeconds(perOperationTimeoutSeconds);
        // With the defaults, 30 seconds against 5 minutes (300 seconds) passes; 301 seconds fails,
        // and exactly 300 is allowed. An OverallTimeoutMinutes of 0 reports both its own error and
        // this one.
        if (operationTimeout > overallTimeout)
            errors.Add($"PerOperationTimeoutSeconds ({perOperationTimeoutSeconds}) cannot be greater than OverallTimeoutMinutes ({overallTimeoutMinutes})");

        return errors;
    }

    /// <summary>
    /// Validates buffer size configuration values.
    /// </summary>
    private static List<string> ValidateBufferSizeConfiguration()
    {
        var errors = new List<string>();

        var webSocketReceiveBufferSize = ConfigurationHelper.GetIntValue("WebSocketReceiveBufferSize", 8192);
        var webSocketSendBufferSize = ConfigurationHelper.GetIntValue("WebSocketSendBufferSize", 8192);

        // The else-if gives each size at most one message; the limit is inclusive, so 1048576
        // passes and 1048577 fails.
        if (webSocketReceiveBufferSize <= 0)
            errors.Add($"WebSocketReceiveBufferSize must be greater than 0. Current value: {webSocketReceiveBufferSize}");
        else if (webSocketReceiveBufferSize > 1024 * 1024)
            errors.Add($"WebSocketReceiveBufferSize should not exceed 1MB (1048576 bytes). Current value: {webSocketReceiveBufferSize}");

        if (webSocketSendBufferSize <= 0)
            errors.Add($"WebSocketSendBufferSize must be greater than 0. Current value: {webSocketSendBufferSize}");
        else if (webSocketSendBufferSize > 1024 * 1024)
            errors.Add($"WebSocketSendBufferSize should not exceed 1MB (1048576 bytes). Current value: {webSocketSendBufferSize}");

        return errors;
    }

    /// <summary>
    /// Validates string configuration values.
    /// </summary>
    private static List<string> ValidateStringConfiguration()
    {
        var errors = new List<string>();

        // Each of these has a non-blank default, which the helper returns for a blank setting.
        var serverDllName = ConfigurationHelper.GetStringValue("ServerDllName", "Das.Local.dll");
        var serverFolderPath = ConfigurationHelper.GetStringValue("ServerFolderPath", "Design Automation");
        var serverBinFolderPath = ConfigurationHelper.GetStringValue("ServerBinFolderPath", "Bin");
        var serverLogFileName = ConfigurationHelper.GetStringValue("ServerLogFileName", "Das.Local.log");
        var dotNetCliCommand = ConfigurationHelper.GetStringValue("DotNetCliCommand", "dotnet");

        var webSocketScheme = ConfigurationHelper.GetStringValue("WebSocketScheme", "ws");
        var webSocketHost = ConfigurationHelper.GetStringValue("WebSocketHost", "localhost");
        var cleanupActivityId = ConfigurationHelper.GetStringValue("CleanupActivityId", "AutoCAD.CleanDrawingCmd+prod");

        // The emptiness checks come first; the format checks below repeat the blank test so a
        // blank value never gets a second message.
        if (string.IsNullOrWhiteSpace(serverDllName))
            errors.Add("ServerDllName cannot be empty or whitespace");
        if (string.IsNullOrWhiteSpace(serverFolderPath))
            errors.Add("ServerFolderPath cannot be empty or whitespace");
        if (string.IsNullOrWhiteSpace(serverBinFolderPath))
            errors.Add("ServerBinFolderPath cannot be empty or whitespace");
        if (string.IsNullOrWhiteSpace(serverLogFileName))
            errors.Add("ServerLogFileName cannot be empty or whitespace");
        if (string.IsNullOrWhiteSpace(dotNetCliCommand))
            errors.Add("DotNetCliCommand cannot be empty or whitespace");
        if (string.IsNullOrWhiteSpace(webSocketScheme))
            errors.Add("WebSocketScheme cannot be empty or whitespace");
        if (string.IsNullOrWhiteSpace(webSocketHost))
            errors.Add("WebSocketHost cannot be empty or whitespace");
        if (string.IsNullOrWhiteSpace(cleanupActivityId))
            errors.Add("CleanupActivityId cannot be empty or whitespace");

        // Comparison ignores case, so "WSS" or "Ws" is accepted.
        if (!string.IsNullOrWhiteSpace(webSocketScheme) &&
            !webSocketScheme.Equals("ws", StringComparison.OrdinalIgnoreCase) &&
            !webSocketScheme.Equals("wss", StringComparison.OrdinalIgnoreCase))
            errors.Add($"WebSocketScheme must be 'ws' or 'wss'. Current value: {webSocketScheme}");

        // The suffix test also ignores case, so "Server.DLL" passes.
        if (!string.IsNullOrWhiteSpace(serverDllName) && !serverDllName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            errors.Add($"ServerDllName should end with '.dll'. Current value: {serverDllName}");

        if (!string.IsNullOrWhiteSpace(serverLogFileName) && !serverLogFileName.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
            errors.Add($"ServerLogFileName should end with '.log'. Current value: {serverLogFileName}");

        return errors;
    }

    /// <summary>
    /// Validates file extension configuration values.
    /// </summary>
    private static List<string> ValidateFileExtensionConfiguration()
    {
        var errors = new List<string>();

        // The helper splits on commas, trims each entry, drops blanks and de-duplicates ignoring
        // case, so ".DWG, .dwg" becomes one entry. If nothing remains, the default .dwg/.dxf set
        // is used.
        var supportedExtensions = ConfigurationHelper.GetStringSetValue(
            "SupportedDrawingExtensions",
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".dwg", ".dxf" }
        );

        // Guards the rare case of an empty or null set; returning early skips the per-extension
        // loop.
        if (supportedExtensions == null || supportedExtensions.Count == 0)
        {
            errors.Add("SupportedDrawingExtensions must contain at least one file extension");
            return errors;
        }

        // The else-if chain gives each extension at most one message: "dwg" fails the dot test,
        // and "." passes it but fails the length test.
        foreach (var ext in supportedExtensions)
        {
            if (string.IsNullOrWhiteSpace(ext))
            {
                errors.Add("SupportedDrawingExtensions cannot contain empty or whitespace extensions");
            }
            else if (!ext.StartsWith(".", StringComparison.Ordinal))
            {
                errors.Add($"File extension '{ext}' must start with a dot (.)");
            }
            else if (ext.Length < 2)
            {
                errors.Add($"File extension '{ext}' must be at least 2 characters long");
            }
        }

        return errors;
    }

    /// <summary>
    /// Validates a port number against configured limits.
    /// </summary>
    /// <param name="port">The port number to validate.</param>
    /// <param name="parameterName">The name of the parameter being validated (for error messages).</param>
    /// <returns>null if valid, error message string if invalid.</returns>
    public static string? ValidatePort(int port, string parameterName = "Port")
    {
        // The limits are re-read on every call, so runtime checks follow the current settings even
        // if ValidateConfiguration has already run.
        var minPort = ConfigurationHelper.GetIntValue("MinPort", 49152);
        var maxPort = ConfigurationHelper.GetIntValue("MaxPort", 65535);

        // Both bounds are inclusive, so 49152 and 65535 pass with the defaults. Min and max are
        // not cross-checked here; that is done only by ValidatePortConfiguration.
        if (port < minPort || port > maxPort)
            return $"{parameterName} must be between {minPort} and {maxPort}. Current value: {port}";

        // Null signals success, so callers test for null instead of an empty string.
        return null;
    }

    /// <summary>
    /// Validates a timeout value.
    /// </summary>
    /// <param name="timeoutMs">The timeout value in milliseconds.</param>
    /// <param name="parameterName">The name of the parameter being validated (for error messages).</param>
    /// <returns>null if valid, error message string if invalid.</returns>
    public static string? ValidateTimeout(int timeoutMs, string parameterName = "Timeout")
    {
        // Only positivity is enforced; any positive millisecond value, however large, passes.
        if (timeoutMs <= 0)
            return $"{parameterName} must be greater than 0. Current value: {timeoutMs}";

        return null;
    }

    /// <summary>
    /// Validates a buffer size value.
    /// </summary>
    /// <param name="bufferSize">The buffer size in bytes.</param>
    /// <param name="parameterName">The name of the parameter being validated (for error messages).</param>
    /// <returns>null if valid, error message string if invalid.</returns>
    public static string? ValidateBufferSize(int bufferSize, string parameterName = "BufferSize")
    {
        if (bufferSize <= 0)
            return $"{parameterName} must be greater than 0. Current value: {bufferSize}";
        // Uses the same inclusive 1 MB limit as the startup buffer checks, so runtime and startup
        // validation agree.
        if (bufferSize > 1024 * 1024)
            return $"{parameterName} should not exceed 1MB (1048576 bytes). Current value: {bufferSize}";

        return null;
    }
}
