/*
 * Holds a drawing's short name and full path, accepted only after validation. The constructor and
 * TryValidate run the same four checks in the same order: a non-blank name, the PathSecurityHelper
 * file-name check, a non-blank full path, and the PathSecurityHelper path check against the
 * optional allowed base path. The constructor throws ArgumentException at the first failure, while
 * TryValidate returns false with the matching message.
 */
using DrawingCleanupTool.DAS.Client.Utils;
using System;

namespace DrawingCleanupTool.DAS.Client.Models
{
    internal class DrawingModel
    {
        /// <summary>
        /// Because the checks run in order, a blank name is reported even when fullName is also
        /// invalid; allowedBasePath is only forwarded to the path check.
        /// </summary>
        public DrawingModel(string name, string fullName, string? allowedBasePath = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Name cannot be null or empty", nameof(name));
            }

            if (!PathSecurityHelper.IsValidFileName(name))
            {
                throw new ArgumentException("Invalid or potentially dangerous file name", nameof(name));
            }

            if (string.IsNullOrWhiteSpace(fullName))
            {
                throw new ArgumentException("FullName cannot be null or empty", nameof(fullName));
            }

            if (!PathSecurityHelper.IsValidFilePath(fullName, allowedBasePath))
            {
                throw new ArgumentException("Invalid or potentially dangerous file path", nameof(fullName));
            }

            Name = name;
            FullName = fullName;
        }

        public string Name { get; private set; }
        public string FullName { get; private set; }

        /// <summary>
        /// Validates the values for a DrawingModel, returning false with an error message if validation fails.
        /// </summary>
        public static bool TryValidate(string? name, string? fullName, out string? error, string? allowedBasePath = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                error = "Name cannot be null or empty";
                return false;
            }

            if (!PathSecurityHelper.IsValidFileName(name))
            {
                error = "Invalid or potentially dangerous file name";
                return false;
            }

            if (string.IsNullOrWhiteSpace(fullName))
            {
                error = "FullName cannot be null or empty";
                return false;
            }

            if (!PathSecurityHelper.IsValidFilePath(fullName, allowedBasePath))
            {
                error = "Invalid or potentially dangerous file path";
                return false;
            }

            // Error is set to null only on success, so a null error always pairs with a true
            // result.
            error = null;
            return true;
        }
    }
}
