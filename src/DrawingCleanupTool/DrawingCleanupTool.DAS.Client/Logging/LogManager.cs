using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;

namespace DrawingCleanupTool.DAS.Client.Logging;

/// <summary>
/// Manages logging configuration and provides access to loggers.
/// </summary>
public static class LogManager
{
    /// <summary>
    /// Initializes logging with console output only (no file logging).
    /// </summary>
    /// <param name="logLevel">The log level (defaults to DEBUG).</param>
    public static void InitializeConsoleOnly(string logLevel = "DEBUG")
    {
        // Uses the same lock as Initialize so the two calls cannot interleave. Any earlier
        // initialization, whether console-only or full, makes this a no-op.
        lock (_lockObject)
        {
            if (_isInitialized)
            {
                return;
            }

            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

            var consoleLayout = new PatternLayout
            {
                ConversionPattern = "[%date{yyyy-MM-ddTHH:mm:ss.fffZ}] [%level] %message%newline"
            };
            // log4net applies property settings only in ActivateOptions, so it must run after the
            // initializer and before the layout is used.
            consoleLayout.ActivateOptions();

            var consoleAppender = new ConsoleAppender
            {
                Name = "ConsoleAppender",
                Layout = consoleLayout,
                Threshold = Level.Debug
            };
            consoleAppender.ActivateOptions();
            // With the appender threshold at Debug, the root level set below is the effective
            // filter.
            hierarchy.Root.AddAppender(consoleAppender);

            // An unrecognised or null level falls back to DEBUG.
            hierarchy.Root.Level = ParseLogLevel(logLevel);
            hierarchy.Configured = true;
            _isInitialized = true;
            _consoleOnlyMode = true;
        }
    }

    /// <summary>
    /// Initializes logging with console and file appenders.
    /// </summary>
    /// <param name="drawingFolderPath">The folder path where drawings to clean up are located.</param>
    /// <param name="logLevel">The log level (defaults to DEBUG).</param>
    public static void Initialize(string drawingFolderPath, string logLevel = "DEBUG")
    {
        lock (_lockObject)
        {
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

            // If already initialized with console-only, add file appender
            if (_isInitialized && _consoleOnlyMode)
            {
                // Upgrade path from console-only mode. Only a file appender is added; the root
                // level and console appender from the first call are kept, so the logLevel passed
                // here is ignored.
                var fileLayout = new PatternLayout
                {
                    ConversionPattern = "[%date{yyyy-MM-ddTHH:mm:ss.fffZ}] [%level] %message%newline"
                };
                fileLayout.ActivateOptions();

                // The UTC timestamp goes down to the second. Two runs in the same second against
                // the same folder share a name, and AppendToFile makes them write into one file.
                var timestamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
                var logFileName = $"DAS-Client-{timestamp}.log";
                var logFilePath = Path.Combine(drawingFolderPath, logFileName);

                // Rolls by size at 10MB and keeps 5 backups, so up to six files of about 10MB each
                // per log name. StaticLogFileName keeps writing to the same file name.
                var fileAppender = new RollingFileAppender
                {
                    Name = "FileAppender",
                    File = logFilePath,
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxSizeRollBackups = 5,
                    MaximumFileSize = "10MB",
                    StaticLogFileName = true,
                    Layout = fileLayout,
                    Threshold = Level.Debug
                };
                fileAppender.ActivateOptions();
                hierarchy.Root.AddAppender(fileAppender);
                // Cleared so a further call takes the "already initialized" branch and no second
                // file appender is added.
                _consoleOnlyMode = false;

                // Logged after the appender is attached, so the message also reaches the file.
                GetLogger(typeof(LogManager)).Info($"File logging added. Log file: {logFilePath}");
                return;
            }

            // If already fully initialized, don't re-initialize
            if (_isInitialized)
            {
                return;
            }

            // Fresh start: console and file appenders are set up together.
            var consoleLayout = new PatternLayout
            {
                ConversionPattern = "[%date{yyyy-MM-ddTHH:mm:ss.fffZ}] [%level] %message%newline"
            };
            consoleLayout.ActivateOptions();

            var consoleAppender = new ConsoleAppender
            {
                Name = "ConsoleAppender",
                Layout = consoleLayout,
                Threshold = Level.Debug
            };
            consoleAppender.ActivateOptions();

            var timestamp2 = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
            var logFileName2 = $"DAS-Client-{timestamp2}.log";
            var logFilePath2 = Path.Combine(drawingFolderPath, logFileName2);

            // Shares consoleLayout, so the file and console use one pattern.
            var fileAppender2 = new RollingFileAppender
            {
                Name = "FileAppender",
                File = logFilePath2,
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                Layout = consoleLayout,
                Threshold = Level.Debug
            };
            fileAppender2.ActivateOptions();

            hierarchy.Root.AddAppender(consoleAppender);
            hierarchy.Root.AddAppender(fileAppender2);

            // The root level is set after the appenders are attached and before the repository is
            // marked configured.
            hierarchy.Root.Level = ParseLogLevel(logLevel);
            hierarchy.Configured = true;
            _isInitialized = true;

            GetLogger(typeof(LogManager)).Info($"Logging initialized. Log file: {logFilePath2}");
        }
    }

    /// <summary>
    /// Gets a logger for the specified type.
    /// </summary>
    /// <param name="type">The type for which to get the logger.</param>
    /// <returns>A logger instance.</returns>
    public static ILog GetLogger(Type type)
    {
        return log4net.LogManager.GetLogger(type);
    }

    /// <summary>
    /// Gets a logger with the specified name.
    /// </summary>
    /// <param name="name">The logger name.</param>
    /// <returns>A logger instance.</returns>
    public static ILog GetLogger(string name)
    {
        return log4net.LogManager.GetLogger(name);
    }

    /// <summary>
    /// Parses a log level string to a log4net Level.
    /// </summary>
    private static Level ParseLogLevel(string? logLevel)
    {
        // Matching ignores case, so "warn" maps to Warn. Null or unknown text gives Debug.
        return logLevel?.ToUpperInvariant() switch
        {
            "DEBUG" => Level.Debug,
            "INFO" => Level.Info,
            "WARN" => Level.Warn,
            "ERROR" => Level.Error,
            "FATAL" => Level.Fatal,
            _ => Level.Debug
        };
    }

    /// <summary>
    /// Gets whether logging has been initialized.
    /// </summary>
    public static bool IsInitialized => _isInitialized;

    /// <summary>
    /// Indicates whether the logging system has been initialized.
    /// </summary>
    private static bool _isInitialized = false;

    /// <summary>
    /// Indicates whether the logging system is in console-only mode (no file logging).
    /// </summary>
    private static bool _consoleOnlyMode = false;

    /// <summary>
    /// Lock object for thread-safe initialization.
    /// </summary>
    private static readonly object _lockObject = new();
}
