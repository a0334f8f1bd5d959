using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Framework.Utilities
{
    using log4net;

    /// <summary>
    /// Resolves and checks file paths. An installed Event handler replaces the default existence
    /// check entirely.
    /// </summary>
    internal static class ValidateFilePath
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidateFilePath));

        internal delegate string ValidatePathEventHandler(object sender, Args args);

        internal sealed class Args : EventArgs
        {
            internal string FilePath
            {
                get;
                private set;
            }

            internal bool ValidateFileExistence
            {
                get;
                private set;
            }

            public Args(string filePath, bool validateFileExistence = true)
            {
                this.FilePath = filePath;
                this.ValidateFileExistence = validateFileExistence;
            }
        }

        internal static ValidatePathEventHandler Event
        {
            get;
            set;
        }

        /// <summary>
        /// When Event is set its result is returned as is, and validateFileExistence is only passed
        /// along in Args. Without a handler, null means the file was not found.
        /// </summary>
        internal static string Validate(string filePath, bool validateFileExistence = true)
        {
            var handler = Event;
            if (handler != null)
            {
                return handler(null, new Args(filePath, validateFileExistence));
            }

            if (!validateFileExistence)
            {
                return filePath;
            }

            if (File.Exists(filePath))
            {
                return filePath;
            }

            return null;
        }

        internal static bool IsInsideAny(string filePath, IEnumerable<string> directories)
        {
            var absoluteFilePath = Path.GetFullPath(filePath);
            // A plain case-insensitive prefix test, so a directory "C:\data" also matches
            // "C:\database\x". Null or empty directory entries are skipped.
            return directories.Where(d => !String.IsNullOrEmpty(d)).Any(localPath => absoluteFilePath.StartsWith(localPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the first matching directory, or null if none match. Paths that look rooted but
        /// are not rooted on the current platform are left unnormalized, so ".." segments inside
        /// them are not resolved.
        /// </summary>
        internal static string IsInside(string filePath, IEnumerable<string> directories)
        {
            var absolutePath = filePath;
            if (!PathLooksRooted(filePath) || Path.IsPathRooted(filePath))
                absolutePath = Path.GetFullPath(filePath);
            return directories.Where(path => !String.IsNullOrEmpty(path)).FirstOrDefault(localPath => absolutePath.StartsWith(localPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Given a path that matches (or starts with) a path on the server, combines the matched path with the other folder aliases to
        /// create a valid path to an existing file, or null if no file exists.
        /// </summary>
        /// <param name="stringMatchingPath">Should either match or be a prefix to the specified path.</param>
        /// <param name="specifiedFilePath">the path to be transformed to a valid path.</param>
        /// <param name="folderAliases">folder aliases that we will try to combine with the right relative path for the provided file path.</param>
        internal static string GetValidFilePathForFile(string stringMatchingPath, string specifiedFilePath, IEnumerable<string> folderAliases)
        {
            // The separator is trimmed so that Length + 1 below skips exactly the separator after
            // the matched prefix.
            stringMatchingPath = TrimEndingDirectorySeparator(stringMatchingPath);
            var filePath = specifiedFilePath;
            if (!PathLooksRooted(specifiedFilePath) || Path.IsPathRooted(specifiedFilePath))
                filePath = Path.GetFullPath(specifiedFilePath);

            // If the path is no longer than the prefix plus one separator, there is no relative
            // part to take. For example, the prefix "C:\a" (4 characters) needs a path of at least
            // 5 characters.
            if (filePath.Length < stringMatchingPath.Length + 1)
            {
                log.Warn("Specified path '" + filePath + "' does not contain matched path '" + stringMatchingPath + "' as a substring or points to the same directory.");
                return null;
            }
            // The prefix itself is never compared here; the caller has to make sure filePath
            // really starts with stringMatchingPath. For example, "C:\a" and "C:\a\b\c.txt" give
            // "b\c.txt".
            var relativeFilePath = filePath.Substring(stringMatchingPath.Length + 1);
            
            // Foreign separators are rewritten so Path.Combine and File.Exists work on the current
            // OS.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                relativeFilePath = relativeFilePath.Replace('\\', Path.DirectorySeparatorChar);
            }
            else
            { 
                relativeFilePath = relativeFilePath.Replace('/', Path.DirectorySeparatorChar);
            }
            

            // Aliases are tried in order and the first existing candidate wins.
            foreach (var filePathCandidate in folderAliases.Select(folderAlias => Path.Combine(folderAlias, relativeFilePath)))
            {
                if (File.Exists(filePathCandidate))
                    return filePathCandidate;
            }

            return null;
        }

        internal static void Validate(Uri uri)
        {
            if (uri.IsFile)
                Validate(uri.LocalPath);
        }

        private static string TrimEndingDirectorySeparator(string path)
        {
            if (!path.EndsWith("\\") && !path.EndsWith("/"))
                return path;
            return path.Substring(0, path.Length - 1);
        }

        /// <summary>
        /// A lexical check only: UNC, a leading slash, or a drive letter followed by a colon. A
        /// path like "C:foo" counts as rooted here.
        /// </summary>
        private static bool PathLooksRooted(string path)
        {
            return path.StartsWith(@"\\") || path.StartsWith("/") || (path.Length > 1 && char.IsLetter(path[0]) && path[1] == ':');
        }
    }
}
