using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Embedded resources are used to connect to one or more resources identified by a name.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    [ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.None, "Serialization/deserialization not applicable in scripts.")]
    public sealed class EmbeddedResource : ISerializable
    {
        private static readonly bool FinalizerLoggingEnabled = Elteno.Dxp.Internal.Properties.Settings.Default.FinalizerLoggingEnabled;
        private readonly string name;
        private string tempFileName;
        private string uniqueIdentifier;
        private Action<Stream> writeContentsDelegate;
        private Stream zipArchiveStream;
        private long zipEntrySize;
        private static readonly ILog Log = LogManager.GetLogger(typeof(EmbeddedResource));
        /// <summary>
        /// ReleaseTempFileLocks is passed as the cleanup action for this directory.
        /// </summary>
        private static readonly string TempDirectory = InternalIOUtilities.InitSubTempDirectoryWithCleanup(TempFolderTypes.EmbeddedResources.ToString(), ReleaseTempFileLocks);
        /// <summary>
        /// Keyed by temp file path; each value is the open stream holding that file's lock.
        /// </summary>
        private static readonly ConcurrentDictionary<string, FileStream> tempLockFileStreams = new ConcurrentDictionary<string, FileStream>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedResource"/> class.
        /// </summary>
        [ApiVersion("2.0")]
        public EmbeddedResource()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedResource"/> class.
        /// </summary>
        /// <param name="name">The name of the embedded resource.</param>
        [ApiVersion("2.0")]
        public EmbeddedResource(string name)
            : this(name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedResource"/> class.
        /// </summary>
        /// <param name="name">The name of the embedded resource.</param>
        /// <param name="uniqueIdentifier">A unique identifier that can be used to find out if resources with the same name should be considered equal or not</param>
        [ApiVersion("7.5.0")]
        public EmbeddedResource(string name, string uniqueIdentifier)
        {
            this.name = name;
            this.uniqueIdentifier = uniqueIdentifier;

            // The finalizer stays suppressed until a temp file exists; OpenWriteTempFile
            // re-registers it. Instances that never hold a temp file are not finalized.
            GC.SuppressFinalize(this);
        }

        internal EmbeddedResource(string name, Action<Stream> writeContentsDelegate, string uniqueIdentifier = null)
            : this(name, uniqueIdentifier)
        {
            this.writeContentsDelegate = writeContentsDelegate;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Code follows Microsoft guidelines.")]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "To follow Microsoft guidelines for serializable classes.")]
        private EmbeddedResource(SerializationInfo info, StreamingContext context)
        {
            // Suppressed before throwing, because an instance whose constructor throws is still
            // finalized.
            GC.SuppressFinalize(this);

            // Deserialization must go through the proxy set up by the serialization context, so
            // this constructor always throws.
            throw new InvalidOperationException("The deserialization context has not been correctly setup.");
        }

        /// <summary>
        /// Gets the name of the embedded resource.
        /// </summary>
        public string Name
        {
            [ApiVersion("2.0")]
            get { return this.name; }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Without an identifier, equality is by reference. With one, the name is ignored and
            // only an ordinal identifier match counts.
            if (String.IsNullOrEmpty(uniqueIdentifier))
            {
                return this == obj;
            }

            EmbeddedResource embeddedResource = obj as EmbeddedResource;

            return embeddedResource != null && String.Equals(uniqueIdentifier, embeddedResource.uniqueIdentifier, StringComparison.Ordinal);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Must mirror Equals: reference hash without an identifier, identifier hash with one.
            if (String.IsNullOrEmpty(uniqueIdentifier))
            {
                return base.GetHashCode();
            }

            return uniqueIdentifier.GetHashCode();
        }

        /// <summary>
        /// Populates the given <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The source (see <see cref="StreamingContext"/>) for this serialization.</param>
        [ApiVersion("2.0")]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // context.Context must be a SerializationContext; any other context makes the cast
            // throw. The content goes out through the scheduled proxy.
            SerializationContext serializationContext = (SerializationContext) context.Context;

            ObjectReference<EmbeddedResource> proxy = serializationContext.Schedule(this);
            proxy.GetObjectData(info, context);
        }

        /// <summary>
        /// In scripts and client code that runs on the library thread, call this method whenever you want to read
        /// the content of an embedded resource. Do not call this method inside this class, which may result in a deadlock.
        /// <para>
        /// In most cases, wrap the invocation in a using statement to ensure proper Stream disposal:</para>
        /// <para>
        /// <code>using (Stream s = item.OpenRead())</code>
        /// </para>
        /// <para>In scripts it is sufficient to call this method safely since the content of an embedded resource cannot be changed by user actions. In other circumstances, this may result in a deadlock situation.</para>
        /// </summary>
        /// <returns>A read-only stream holding the embedded content.</returns>
        [ApiVersion("2.0")]
        public Stream OpenRead()
        {
            if (tempFileName != null)
            {
                return OpenRead(tempFileName);
            }
            else
            {
                EnsureContentsAreInTempFile();

                // With neither a writer nor an archive stream, the content is empty.
                return tempFileName != null ? OpenRead(tempFileName) : new MemoryStream();
            }
        }

        /// <summary>
        /// Opens a read/write stream on the embedded content.
        /// </summary>
        /// <returns>A read/write stream holding the embedded content.</returns>
        [ApiVersion("2.0")]
        public Stream OpenWrite()
        {
            // The new write replaces the content. Pending sources are
            // dropped so they cannot overwrite it later.
            if (tempFileName != null || writeContentsDelegate != null || zipArchiveStream != null)
            {
                writeContentsDelegate = null;

                if (zipArchiveStream != null)
                {
                    zipArchiveStream.Close();
                    zipArchiveStream = null;
                }
            }

            return OpenWriteTempFile();
        }

        /// <summary>
        /// Sets a unique identifier that can be used to find out if resources with the same name should be considered equal or not.
        /// </summary>
        /// <param name="identifier">A unique identifier that can be used to find out if resources with the same name should be considered equal or not</param>
        [ApiVersion("7.5.0")]
        public void SetUniqueIdentifier(string identifier)
        {
            // Null or empty is rejected, since an empty identifier would fall back to reference
            // equality.
            Robustness.ValidateArgumentNotNullOrEmptyString("identifier", identifier);

            this.uniqueIdentifier = identifier;
        }

        [DoNotUseOutsideAssembly]
        internal void MoveZipEntryToTempFileIfUnread()
        {
            if (tempFileName == null && zipArchiveStream != null)
            {
                WriteZipStreamToTempFile();
            }
        }

        [SuppressMessage("Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Code synchronized from IR")]
        internal Stream OpenAndClear()
        {
            if (tempFileName != null)
            {
                return OpenRead(tempFileName);
            }
            else
            {
                Stream stream = zipArchiveStream;

                if (stream != null)
                {
                    // Ownership of the archive stream passes to the caller, who must dispose it.
                    // The field is cleared so it is handed out only once.
                    zipArchiveStream = null;

                    return stream;
                }
                else
                {
                    if (writeContentsDelegate != null)
                    {
                        WriteContentToTempFile();
                        return OpenRead(tempFileName);
                    }

                    // Unlike OpenRead, which returns an empty stream, a resource with no source at
                    // all is an error here.
                    throw ExceptionHelper.InvalidOperation("Attempt to get the content stream from an inconsistent embedded resource.");
                }
            }
        }

        internal void SetZipStream(Stream zipArchiveStream, long zipEntrySize)
        {
            // An archive stream replaces any pending writer delegate.
            writeContentsDelegate = null;
            this.zipArchiveStream = zipArchiveStream;
            this.zipEntrySize = zipEntrySize;
        }

        internal void WriteToStream(Stream stream)
        {
            using (Stream tempStream = this.OpenRead())
            {
                tempStream.CopyTo(stream);
            }
        }

        /// <summary>
        /// The writer delegate takes precedence over the archive stream.
        /// </summary>
        private void EnsureContentsAreInTempFile()
        {
            if (tempFileName == null)
            {
                if (writeContentsDelegate != null)
                {
                    WriteContentToTempFile();
                }
                else if (zipArchiveStream != null)
                {
                    WriteZipStreamToTempFile();
                }
            }
        }

        private static Stream OpenRead(string tempFileName)
        {
            // File.OpenRead shares only Read, which would conflict with the lock handle that holds
            // write access. So locked mode has to share ReadWrite.
            if (FeatureToggles.LockEmbeddedResourceTempFiles)
            {
                return File.Open(tempFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }

            return File.OpenRead(tempFileName);
        }

        private Stream OpenWriteTempFile()
        {
            bool locked = FeatureToggles.LockEmbeddedResourceTempFiles;

            if (this.tempFileName == null)
            {
                // A name is created only on the first write; later writes truncate the same file.
                tempFileName = ProductConstants.GetTempFileName(TempDirectory, "ter");

                // Re-register for finalize since ClearTempFile calls GC.SuppressFinalize.
                GC.ReRegisterForFinalize(this);

                // Lock file until shutdown or garbage collected
                if (locked)
                {
                    // The lock handle stays open until ClearTempFile or ReleaseTempFileLocks,
                    // keeping the file from being removed while in use.
                    FileStream lockFileStream = File.Open(tempFileName, FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    tempLockFileStreams.AddOrUpdate(tempFileName, lockFileStream, (s, stream) => lockFileStream);
                }
            }

            // In locked mode the write handle must share ReadWrite to coexist with the lock handle
            // already open on the same path. Otherwise FileShare.None keeps readers out while
            // writing.
            return locked
                ? File.Open(tempFileName, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite)
                : File.Open(tempFileName, FileMode.Truncate, FileAccess.Write, FileShare.None);
        }

        private void WriteContentToTempFile()
        {
            Action<Stream> streamWriterMethod = writeContentsDelegate;

            if (streamWriterMethod == null)
            {
                return;
            }

            Stream stream = OpenWriteTempFile();
            streamWriterMethod(stream);

            // Cleared only after the writer returns, so the delegate runs at most once per
            // successful write.
            writeContentsDelegate = null;

            stream.Close();
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Copied from Internal Utilities")]
        private void WriteZipStreamToTempFile()
        {
            Action<Stream> streamReaderMethod = delegate(Stream stream)
            {
                Stream outputStream = OpenWriteTempFile();
                stream.CopyTo(outputStream);
                outputStream.Close();
            };

            if (zipArchiveStream != null)
            {
                // Progress is measured against zipEntrySize in bytes. A size of zero gives a task
                // with no measurable length.
                ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_UnzippingEmbeddedResource, zipEntrySize, new BytesPercentageProgressFormatter(Resources.Progress_UnzippingEmbeddedResource), delegate
                {
                    using (Stream stream = new ProgressIncrementStream(zipArchiveStream))
                    {
                        // The field is cleared before the copy starts, so the archive stream is
                        // consumed at most once even if the copy fails.
                        zipArchiveStream = null;
                        streamReaderMethod(stream);
                    }
                });
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("Attempt to get the content stream from an inconsistent embedded resource.");
            }
        }

        ~EmbeddedResource()
        {
            // Timing is measured only when debug logging is on.
            Stopwatch s = Log.IsDebugEnabled ? new Stopwatch() : null;
            s?.Start();

            if (FinalizerLoggingEnabled)
            {
                string temp = string.IsNullOrEmpty(tempFileName) ? "no temp file name" : Localization.FormatInvariant("temp file name={0}", tempFileName);
                string res = string.IsNullOrEmpty(name) ? "no resource name" : Localization.FormatInvariant("resource name={0}", name);
                Log.DebugFormat(CultureInfo.InvariantCulture, "Finalize {0}, {1}, {2}.", GetType().Name, res, temp);
            }

            ClearTempFile();

            if (s != null)
            {
                s.Stop();
                long time = s.ElapsedMilliseconds;
                // Only finalizers taking 10 ms or more are logged.
                if (time >= 10)
                {
                    Log.DebugFormat("Finalizing {0} took {1} ms.", GetType().Name, time);
                }
            }
        }

        private static void ReleaseTempFile(FileStream fileStream)
        {
            try
            {
                fileStream.Dispose();
            }
            catch (Exception) // Disregard exceptions, since this is a temp file.
            {
            }
        }

        private static void ReleaseTempFileLocks()
        {
            // ConcurrentDictionary.Values is a snapshot, so the map can be cleared before the
            // snapshotted streams are disposed.
            ICollection<FileStream> locks = tempLockFileStreams.Values;

            // Allow the same path to be reused
            tempLockFileStreams.Clear();

            foreach (FileStream fileStream in locks)
            {
                ReleaseTempFile(fileStream);
            }
        }

        internal void ClearTempFile()
        {
            if (tempFileName == null)
            {
                return;
            }

            // Release lock
            FileStream lockFileStream;

            // The lock handle must be closed before deleting, because it was opened without
            // FileShare.Delete and would make the delete fail.
            if (tempLockFileStreams.TryRemove(tempFileName, out lockFileStream))
            {
                ReleaseTempFile(lockFileStream);
            }

            // No temp file remains after this, so finalization is no longer needed.
            GC.SuppressFinalize(this);

            InternalIOUtilities.TryDeleteFile(tempFileName);

            // Cleared so a later write creates and registers a fresh temp file.
            tempFileName = null;
        }
    }
}
