using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework
{
    /// <summary>
    /// Utility methods for working with files and paths. Can be used to get locations of temp files.
    /// </summary>
    [ApiVersion("2.0")]
    [ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.NoFileSystemIO, approvalInfo: "No file system IO")]
    public static class PathUtilities
    {
        /// <summary>
        /// Gets the path to the temporary directory.
        /// </summary>
        /// <returns>The path to the temporary directory.</returns>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.NoFileSystemIO, approvalInfo: "No file system IO")]
        public static string GetTempPath()
        {
            // Just returns the configured directory; nothing is created or checked here.
            return ProductConstants.TempDirectory;
        }

        /// <summary>
        /// Gets the path and file name for a new temporary file. The caller is responsible for removing the file when done.
        /// To make the temporary file look nice in the "Window" menu of the application, use the <see cref="Document.Title"/> property.
        /// </summary>
        /// <param name="prefix">A string of 3 characters that will be added to the generated file name before the file extension.</param>
        internal static string GetTempFileName(string prefix)
        {
            // Prefix is handed on unchanged; the three-character length in the summary is not
            // checked here.
            return ProductConstants.GetTempFileName(prefix);
        }

        /// <summary>
        /// Creates a verified path and file name for a new temporary file under the
        /// directory given by the <see cref="GetTempPath"/> method. The caller is
        /// responsible for removing the file when done.
        /// </summary>        
        /// <returns>The path and file name for a new temporary file.</returns>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.NoFileSystemIO, approvalInfo: "No file system IO")]
        public static string GetTempFileName()
        {
            // Public callers always get the fixed prefix "tap".
            return ProductConstants.GetTempFileName("tap");
        }

        /// <summary>
        /// Returns the last segment after either '/' or '\\'; for example, "a/b\\c.txt" gives
        /// "c.txt". A path ending in a separator gives an empty string, and null gives null.
        /// </summary>
        internal static string GetDisplayFileName(string filepath)
        {
            if (filepath == null)
            {
                return null;
            }
            string[] dirparts = filepath.Split('/', '\\');
            // Split always returns at least one element, so this branch never runs in practice.
            if (dirparts.Length == 0)
            {
                return string.Empty;
            }
            return dirparts[dirparts.Length - 1];
        }
    }
}
