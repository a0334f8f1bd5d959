using System;
using System.IO;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// Defines utilities for using IO.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class IOUtilities
    {
        /// <summary>
        /// The number of retry attempts for a move/rename before giving up.
        /// </summary>
        private const int MaxRetryAttempts = 5;

        /// <summary>
        /// The delay in milliseconds between retry attempts.
        /// </summary>
        private const int DelayInMs = 300;

        /// <summary>
        /// Moves a directory retrying again a number of times if something goes wrong
        /// </summary>
        /// <param name="sourceDirName">Name of the source directory.</param>
        /// <param name="targetDirName">Name of the target directory.</param>
        public static void MoveDirectory(string sourceDirName, string targetDirName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(sourceDirName), sourceDirName);
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(targetDirName), targetDirName);

            var retryCounter = 0;
            var moveSucceeded = false;
            // At most 5 attempts with 300 ms between them, so a move that keeps failing gives up
            // after about 1.2 s of sleeping.
            while (!moveSucceeded && retryCounter < MaxRetryAttempts)
            {
                try
                {
                    // Counted before the move, so an attempt that throws still uses up a try.
                    ++retryCounter;
                    Directory.Move(sourceDirName, targetDirName);
                    // The move counts only if the target directory can be seen afterwards;
                    // otherwise the loop tries again.
                    moveSucceeded = Directory.Exists(targetDirName);
                }
                catch (IOException)
                {
                    // Only IOException is retried. Any other exception ends the move at once.
                    if (retryCounter < MaxRetryAttempts)
                    {
                        // Sleep a few miliseconds and let UNC based disks catch up with themselves.
                        Thread.Sleep(DelayInMs);
                    }
                    else
                    {
                        // The last attempt's exception propagates with its original stack trace.
                        throw;
                    }
                }
            }
        }
    
        /// <summary>
        /// On Windows, gives a path of 248 characters or more the "\\?\" prefix, so that file
        /// functions accept it beyond MAX_PATH; other paths, and paths on other systems, stay as they are.
        /// </summary>
        public static string RewriteForLongPathSupport(this string path)
        {
            const string LongPathPrefix = @"\\?\";
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar != '\\' || path.Length < 248 || path.StartsWith(LongPathPrefix, StringComparison.Ordinal))
            {
                return path;
            }

            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(@"\\", StringComparison.Ordinal)
                ? LongPathPrefix + @"UNC\" + fullPath.Substring(2)
                : LongPathPrefix + fullPath;
        }
    }
}
