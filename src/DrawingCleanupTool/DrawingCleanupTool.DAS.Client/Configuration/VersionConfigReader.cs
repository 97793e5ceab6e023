using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DrawingCleanupTool.DAS.Client.Configuration;

/// <summary>
/// Represents a single AutoCAD version entry from the canonical <c>acad-versions.json</c> file.
/// </summary>
public class VersionInfo
{
    /// <summary>
    /// Gets or sets the year (numeric) of the AutoCAD version.
    /// </summary>
    [JsonProperty("year")]
    public int Year { get; set; }

    /// <summary>
    /// Gets or sets the Windows registry key for the AutoCAD installation.
    /// </summary>
    /// <remarks>
    /// AutoCAD stores its product links in the registry under
    /// <c>SOFTWARE\Autodesk\AutoCAD\{registry_key}\...</c>.
    /// The subkey is required to query the installed version and locate the AutoCAD root directory.
    /// </remarks>
    [JsonProperty("registry_key")]
    public string RegistryKey { get; set; } = null!;

    /// <summary>
    /// Gets or sets the full ObjectARX SDK version string.
    /// </summary>
    [JsonProperty("objectarx_version")]
    public string ObjectArxVersion { get; set; } = null!;

    /// <summary>
    /// Gets or sets the ObjectARX library suffix.
    /// </summary>
    [JsonProperty("library_suffix")]
    public string LibrarySuffix { get; set; } = null!;

    /// <summary>
    /// Gets or sets the targeted .NET framework version.
    /// </summary>
    [JsonProperty("dotnet_framework")]
    public string DotNetFramework { get; set; } = null!;

    /// <summary>
    /// Gets or sets the relative path to the <c>.bundle</c> folder.
    /// </summary>
    [JsonProperty("bundle_path")]
    public string BundlePath { get; set; } = null!;

    /// <summary>
    /// Gets or sets the full APS Design Automation engine identifier.
    /// </summary>
    [JsonProperty("aps_engine")]
    public string ApsEngine { get; set; } = null!;

    /// <summary>
    /// Gets or sets the human-readable display name for the AutoCAD version.
    /// </summary>
    [JsonProperty("display_name")]
    public string DisplayName { get; set; } = null!;

    /// <summary>
    /// Gets or sets the AGET configuration file name.
    /// </summary>
    [JsonProperty("aget_config_file")]
    public string AgetConfigFile { get; set; } = null!;
}

/// <summary>
/// Represents the full <c>acad-versions.json</c> configuration file.
/// </summary>
public class AcadVersionsConfig
{
    /// <summary>
    /// Gets or sets the JSON schema version.
    /// </summary>
    [JsonProperty("schema_version")]
    public string SchemaVersion { get; set; } = null!;

    /// <summary>
    /// Gets or sets the default AutoCAD version to use.
    /// </summary>
    [JsonProperty("default_version")]
    public int DefaultVersion { get; set; }

    /// <summary>
    /// Gets or sets the list of supported AutoCAD versions.
    /// </summary>
    [JsonProperty("supported_versions")]
    public List<VersionInfo> SupportedVersions { get; set; } = null!;
}

/// <summary>
/// Reads version configuration from the canonical <c>acad-versions.json</c> file.
/// </summary>
public static class VersionConfigReader
{
    /// <summary>
    /// Null until Config is first read. After a successful load it is never reset, so edits to the
    /// file are not seen until restart. A load that throws leaves it null, so the next read tries
    /// again.
    /// </summary>
    private static AcadVersionsConfig? _config;
    private static readonly object _lock = new();

    /// <summary>
    /// Gets the loaded and cached configuration.
    /// </summary>
    public static AcadVersionsConfig Config
    {
        get
        {
            // The unlocked check skips locking once the config is loaded. The ??= inside the lock
            // ensures only one thread runs LoadConfig.
            if (_config == null)
            {
                lock (_lock)
                {
                    _config ??= LoadConfig();
                }
            }
            return _config;
        }
    }

    private static AcadVersionsConfig LoadConfig()
    {
        var assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
            ?? throw new InvalidOperationException("Could not determine assembly directory.");

        // Looks next to the assembly first, then three directory levels up. For example, an
        // assembly in C:\a\b\c\d falls back to C:\a\acad-versions.json.
        var configPath = Path.Combine(assemblyDir, "acad-versions.json");
        if (!File.Exists(configPath))
        {
            configPath = Path.Combine(assemblyDir, "..", "..", "..", "acad-versions.json");
            // GetFullPath collapses the ".." segments, so the error message shows a plain path.
            configPath = Path.GetFullPath(configPath);
        }

        if (!File.Exists(configPath))
        {
            throw new FileNotFoundException(
                $"AutoCAD version configuration not found. " +
                $"Searched in assembly directory and repository root. " +
                $"Last path tried: {configPath}");
        }

        var json = File.ReadAllText(configPath);
        // Content that deserializes to null, such as the literal null, throws here. JSON keys that
        // are absent leave their properties null, including SupportedVersions, in spite of the
        // null! initializers.
        return JsonConvert.DeserializeObject<AcadVersionsConfig>(json)
            ?? throw new InvalidOperationException(
                $"Failed to deserialize configuration from {configPath}.");
    }

    /// <summary>
    /// Returns the registry key array for AutoCAD versions (sorted newest to oldest).
    /// </summary>
    public static string[] GetSupportedRegistryKeys()
    {
        // Newest first, so a caller scanning the registry in this order finds the newest installed
        // version first. Entries with equal years keep their file order because OrderByDescending
        // is stable.
        return Config.SupportedVersions
            .OrderByDescending(v => v.Year)
            .Select(v => v.RegistryKey)
            .ToArray();
    }

    /// <summary>
    /// Returns the display-name dictionary (registry key -> display name).
    /// </summary>
    public static Dictionary<string, string> GetVersionDisplayNames()
    {
        // A duplicate registry_key throws ArgumentException, and keys are compared
        // case-sensitively. Each call builds a new dictionary.
        return Config.SupportedVersions.ToDictionary(
            v => v.RegistryKey,
            v => v.DisplayName);
    }
}
