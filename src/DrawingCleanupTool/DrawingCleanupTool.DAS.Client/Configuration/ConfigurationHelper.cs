using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace DrawingCleanupTool.DAS.Client.Configuration;

/// <summary>
/// Helper methods for reading and validating configuration values.
/// Provides unified configuration access with consistent parsing and validation.
/// </summary>
public static class ConfigurationHelper
{
    /// <summary>
    /// Gets an integer value from configuration, with fallback to default.
    /// </summary>
    /// <param name="key">The configuration key.</param>
    /// <param name="defaultValue">The default value if key is missing or invalid.</param>
    /// <returns>The integer value from configuration or the default value.</returns>
    public static int GetIntValue(string key, int defaultValue)
    {
        // AppSettings gives null for a missing key and int.TryParse(null) fails, so a missing or
        // unparseable value yields defaultValue. Zero and negative numbers parse and are returned
        // unchanged; ConfigurationValidator does the range checks.
        var value = ConfigurationManager.AppSettings[key];
        return int.TryParse(value, out var result) ? result : defaultValue;
    }

    /// <summary>
    /// Gets a string value from configuration, with fallback to default.
    /// </summary>
    /// <param name="key">The configuration key.</param>
    /// <param name="defaultValue">The default value if key is missing or empty.</param>
    /// <returns>The string value from configuration or the default value.</returns>
    public static string GetStringValue(string key, string defaultValue)
    {
        var value = ConfigurationManager.AppSettings[key];
        // A whitespace-only value counts as missing. Any other value is returned untrimmed.
        return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
    }

    /// <summary>
    /// Gets a comma-separated string value as a HashSet.
    /// </summary>
    /// <param name="key">The configuration key.</param>
    /// <param name="defaultValues">The default values if key is missing or empty.</param>
    /// <returns>The set of values from configuration or the default values.</returns>
    public static HashSet<string> GetStringSetValue(string key, HashSet<string> defaultValues)
    {
        var value = ConfigurationManager.AppSettings[key];
        if (string.IsNullOrWhiteSpace(value))
            return defaultValues;

        // Example: " .dwg, ,.DXF,.dwg" becomes {".dwg", ".DXF"}. Entries are trimmed, blanks are
        // dropped, and a later entry that matches an earlier one by case is not added.
        var result = value.Split(',')
            .Select(v => v.Trim())
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // A value made only of commas or blanks, such as ",,", returns defaultValues rather than
        // an empty set.
        return result.Count > 0 ? result : defaultValues;
    }

    /// <summary>
    /// Gets a TimeSpan value from configuration, with fallback to default.
    /// </summary>
    /// <param name="key">The configuration key.</param>
    /// <param name="defaultValue">The default value if key is missing or invalid.</param>
    /// <returns>The TimeSpan value from configuration or the default value.</returns>
    public static TimeSpan GetTimeSpanValue(string key, TimeSpan defaultValue)
    {
        var value = ConfigurationManager.AppSettings[key];
        // A bare number is read as days, so "30" means 30 days and "0:0:30" means 30 seconds.
        return TimeSpan.TryParse(value, out var result) ? result : defaultValue;
    }
}
