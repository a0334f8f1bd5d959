/*
 * Stores an offline cache in one file on disk and guards access with a named mutex. A relative
 * file name is resolved against the local application settings directory, and a rooted path is
 * used as given. Writes create any missing directory and replace the whole file. Reads open the
 * file as-is, so callers check FileExists first.
 */
using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Implements a storage for mods trust offline cache info using a file.
    /// The storage mechanism is used by classes working with mods trust offline.
    /// </summary>
    internal sealed class OfflineCacheFile : OfflineCacheFileBase
    {
        public OfflineCacheFile(string fileName, string mutexName)
        {
            // The path is resolved once at construction, so later changes to the settings
            // directory do not move an existing instance's file.
            this.filePath = GetFilePath(fileName);
            this.mutexName = mutexName;
        }

        public override void WriteState<T>(T state, Action<T, Stream> write)
        {
            string? directory = Path.GetDirectoryName(this.filePath);
            // A path with no directory part gives null or empty here, and then no directory is
            // created.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // FileMode.Create truncates an existing file, so each write fully replaces the
            // previous state.
            using (Stream stream = new FileStream(this.filePath, FileMode.Create))
            {
                write(state, stream);
            }
        }

        public override T ReadState<T>(Func<Stream, T> read)
        {
            // File.OpenRead throws when the file is missing; OfflineCache avoids this by calling
            // FileExists first.
            using (Stream stream = File.OpenRead(this.filePath))
            {
                return read(stream);
            }
        }

        public override void DoMutexOperation(InternalIOUtilities.MutexOperationExecuter executor)
        {
            // Processes and instances that use the same mutex name are serialized against each
            // other, whatever file path they use.
            InternalIOUtilities.DoMutexOperation(this.mutexName, executor);
        }

        public override bool FileExists()
        {
            return File.Exists(this.filePath);
        }

        public override string FilePath
        {
            get
            {
                return filePath;
            }
        }

        /// <summary>
        /// A rooted name such as a full drive path is returned unchanged; a relative name such as
        /// "trust.xml" is combined with the local application settings directory.
        /// </summary>
        internal static string GetFilePath(string fileName)
        {
            if (Path.IsPathRooted(fileName))
            {
                return fileName;
            }
            else
            {
                return Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), fileName);
            }
        }

        readonly string filePath;
        readonly string mutexName;
    }
}
