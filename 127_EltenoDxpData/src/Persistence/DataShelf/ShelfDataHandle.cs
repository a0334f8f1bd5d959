/*
 * Caches the linked data of a library document in a local shelf directory and reloads it on later
 * opens. The constructor checks the settings and the document, waits for a per-document lock file,
 * and validates a JSON metadata entry before restoring a zipped XML data container into the
 * DataPool. FoundCachedData reports whether that restore finished. The lock file also marks
 * whether the cache should be written: the paths that decide to load from source return while
 * still holding it, and a successful load or a user mismatch releases it. Dispose, called after
 * the data load, writes a new data file and metadata entry only while the lock is still held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;


namespace Elteno.Dxp.Data.Persistence.DataShelf
{
    /// <summary>
    /// Contains functionality related to checking if we can read/write from a cache, holds the lock file and if we found cached data
    /// </summary>
    internal class ShelfDataHandle : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShelfDataHandle));

        /// <summary>
        /// File names are the document id plus one of these extensions, all in the shelf directory.
        /// </summary>
        private const string LockFileExtension = ".lck";
        private const string EntryFileExtension = ".ssmd";
        private const string DataFileExtension = ".data";
        /// <summary>
        /// Name of the single zip entry that holds the serialized container; the reader and the
        /// writer must agree on it.
        /// </summary>
        private const string DataContainerEntry = "DataContainer";
        private const string InitialLoadException = "InitialLoadException";

        private readonly DataManager dataManager;
        private readonly DocumentLocation documentLocation;
        private readonly DateTime startTimestamp;
        private readonly string directory;
        /// <summary>
        /// Set true only after RestoreData returns without an exception.
        /// </summary>
        private readonly bool foundCachedData;

        /// <summary>
        /// Non-null means this handle holds the document's lock; Dispose uses this to decide
        /// whether to write the cache.
        /// </summary>
        private FileStream lockFile = null;
        private DisposeTracker disposeTracker;

        public ShelfDataHandle(
            DataManager dataManager,
            DocumentLocation documentLocation,
            DateTime? startTimestamp,
            DataLoadSettings loadSettings)
        {
            this.disposeTracker = DisposeTrackerLog<ShelfDataHandle>.CreateDisposeTracker();
            this.dataManager = dataManager;

            // A missing settings service counts the same as a disabled shelf.
            var settings = this.dataManager.Context.GetService<ShelfSettingsService>();
            if (settings == null || !settings.IsEnabled)
            {
                TraceLogger.Trace(Logger, $"The shelf is disabled.");
                return;
            }

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                TraceLogger.Trace(Logger, $"Shelf is disabled (currently only supported on Windows).");
                return;
            }

            var path = settings.ShelfPath;
            if (string.IsNullOrEmpty(settings.ShelfPath))
            {
                TraceLogger.Trace(Logger, $"Not using shelf since no directory is defined.");
                return;
            }

            var library = documentLocation.LibraryEntry;
            if (library == null)
            {
                TraceLogger.Trace(Logger, $"Not using shelf since file is not located in the library.");
                return;
            }

            if (!startTimestamp.HasValue)
            {
                TraceLogger.Trace(Logger, $"Not using shelf since no start time received.");
                return;
            }

            // These fields are set only once every precondition above has passed; an earlier
            // return leaves them null and lockFile null, so Dispose writes nothing.
            this.documentLocation = documentLocation;
            this.startTimestamp = startTimestamp.Value;
            this.directory = path;

            try
            {
                if (TraceLogger.IsTraceEnabled(Logger))
                {
                    TraceLogger.TraceFormat(Logger, "Ensuring directory '{0}' exists.", this.directory);
                }

                System.IO.Directory.CreateDirectory(this.directory);
            }
            catch (IOException xIO)
            {
                Logger.Error(Localization.FormatInvariant("Failed to create shelf directory '{0}'.", this.directory), xIO);
                return;
            }
            catch (UnauthorizedAccessException xAccess)
            {
                Logger.Error(Localization.FormatInvariant("Failed to create shelf directory '{0}'.", this.directory), xAccess);
                return;
            }

            // One lock per document id, so concurrent opens of the same analysis run one at a time
            // while other documents are not blocked.
            var lockName = this.documentLocation.Id + LockFileExtension;

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Waiting for lock file '{0}'.", lockName);
            }

            try
            {
                // While waiting, the callback checks the current progress for cancellation.
                // Anything it throws leaves the constructor, because only IO and access errors are
                // caught here.
                this.lockFile = InternalIOUtilities.WaitForLock_WINDOWS_ONLY(
                    this.directory,
                    lockName,
                    () => { ProgressService.CurrentProgress.CheckCancel(); });
            }
            catch (IOException xIO)
            {
                Logger.Error(Localization.FormatInvariant("Failed to lock '{0}'.", lockName), xIO);
                return;
            }
            catch (UnauthorizedAccessException xAccess)
            {
                Logger.Error(Localization.FormatInvariant("Failed to lock file '{0}'.", lockName), xAccess);
                return;
            }

            // Every return inside this block keeps the lock held, except the user-mismatch path,
            // so Dispose later rewrites the cache. Only the normal fall-through and the rethrow
            // release the lock.
            try
            {
                Logger.DebugFormat("Lock file '{0}' acquired.", lockName);

                var metadataPath = Path.Combine(this.directory, this.documentLocation.Id + EntryFileExtension);
                if (!File.Exists(metadataPath))
                {
                    Logger.DebugFormat("No '{0}' metadata file found, loading linked data from source.", metadataPath);
                    return;
                }

                ShelfEntryMetadata metadata;

                try
                {
                    Logger.DebugFormat("Trying to deserialize metadata file '{0}'.", metadataPath);
                    // Deserialize returns null rather than throwing for some malformed JSON, which
                    // is handled below.
                    metadata = ShelfEntryMetadata.Deserialize(File.ReadAllText(metadataPath));
                }
                catch (IOException xIO)
                {
                    Logger.Error(Localization.FormatInvariant("Failed to deserialize metadata file '{0}'.", metadataPath), xIO);
                    return;
                }
                catch (UnauthorizedAccessException xAccess)
                {
                    Logger.Error(Localization.FormatInvariant("Failed to deserialize metadata file '{0}'.", metadataPath), xAccess);
                    return;
                }

                if (metadata == null)
                {
                    Logger.Error(Localization.FormatInvariant("Entry metadata from '{0}' failed to deserialize, loading linked data from source.", metadataPath));
                    return;
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(
                        Localization.InvariantCulture,
                        "Entry metadata : AnalysisIdentifier={0}, AnalysisLastModified={1}, DataSize={2}, UserName={3}, ValidityStart={4}. StartTimestamp={5}", 
                        metadata.AnalysisIdentifier,
                        GetTicksAsReadableString(metadata.AnalysisLastModified),
                        metadata.DataSize,
                        metadata.UserName,
                        GetTicksAsReadableString(metadata.ValidityStart),
                        GetTicksAsReadableString(startTimestamp.Value.Ticks));
                }

                // Guards against a metadata file whose content belongs to a different analysis
                // than its file name says.
                if (metadata.AnalysisIdentifier != documentLocation.Id)
                {
                    Logger.ErrorFormat("Entry metadata contained id '{0}' but expected '{1}'.", metadata.AnalysisIdentifier, documentLocation.Id);
                    return;
                }

                // Compares raw ticks, so any change to the library entry's modified date, even a
                // sub-second one, rejects the cache.
                if (metadata.AnalysisLastModified != library.ModifiedDate.Ticks)
                {
                    Logger.InfoFormat(
                        "Analysis with id '{2}' has been modifed, reloading linked data from source. Previous modified '{0}', current '{1}'.",
                        GetTicksAsReadableString(metadata.AnalysisLastModified),
                        GetTicksAsReadableString(library.ModifiedDate.Ticks),
                        documentLocation.Id);
                    return;
                }

                // The cache is used only when the current start is not later than the stored one.
                // For example, a stored 1000 and a current 1000 pass, while a current 1001
                // reloads.
                if (startTimestamp.Value.Ticks > metadata.ValidityStart)
                {
                    Logger.InfoFormat(
                        "The cached data for '{2} 'is too old, reloading linked data from source. Previous validity start {0}, current start '{1}'",
                        GetTicksAsReadableString(metadata.ValidityStart),
                        GetTicksAsReadableString(startTimestamp.Value.Ticks),
                        documentLocation.Id);
                    return;
                }

                if (settings.MaxAgeMinutes > 0)
                {
                    // One minute is 600,000,000 ticks. For example, MaxAgeMinutes 30 adds
                    // 18,000,000,000 ticks to ValidityStart. A value of zero or less skips this
                    // check.
                    var maxAge = new TimeSpan(0, settings.MaxAgeMinutes, 0).Ticks;
                    var validityEnd = metadata.ValidityStart + maxAge;
                    if (startTimestamp.Value.Ticks >= validityEnd)
                    {
                        Logger.InfoFormat(
                            "The cached data for '{2}' is too old, reloading linked data from source. Previous validity end '{0}', current start '{1}'",
                            GetTicksAsReadableString(validityEnd),
                            GetTicksAsReadableString(startTimestamp.Value.Ticks),
                            documentLocation.Id);
                        return;
                    }
                }

                // An empty or whitespace stored user name skips the check. Otherwise the trimmed
                // name must equal the current principal name exactly.
                if (!String.IsNullOrWhiteSpace(metadata.UserName) && metadata.UserName.Trim() != EltenoPrincipal.CurrentEltenoPrincipalName)
                {
                    Logger.InfoFormat(
                        "Incorrect user for cached data and '{2}', reloading linked data from source. Current '{0}', stored '{1}'.",
                        EltenoPrincipal.CurrentEltenoPrincipalName,
                        metadata.UserName,
                        documentLocation.Id);

                    // Releasing the lock here means Dispose will not write a cache entry for this
                    // user, so the stored entry stays as it is.
                    this.RemoveLockFile();
                    return;
                }

                var dataLocation = metadata.DataLocation;

                Logger.InfoFormat(
                    "Loading cached linked data from '{0}' (Previous validity start '{1}', current start '{2}')",
                    dataLocation,
                    GetTicksAsReadableString(metadata.ValidityStart),
                    GetTicksAsReadableString(startTimestamp.Value.Ticks));

                try
                {
                    // The reader is placed in the deserialization context so the container's
                    // deserialization has access to the same zip.
                    using (var zipReader = new ZipReader(dataLocation))
                    {
                        using (var stream = zipReader.Stream4Entry(DataContainerEntry))
                        {
                            var deserializationContext =
                                new DeserializationContext
                                {
                                    ZipReader = zipReader
                                };

                            var streamingContext =
                                new StreamingContext(StreamingContextStates.Persistence, deserializationContext);

                            var container = (PersistentDataContainer)XmlFormatter.Deserialize(stream, streamingContext);

                            var dataPool = this.dataManager.Context.GetService<DataPool>();
                            // Restores into the first readable data section. If there is none,
                            // First throws InvalidOperationException, which reaches the outer
                            // catch, releases the lock and is rethrown.
                            container.RestoreData(
                                dataPool,
                                this.dataManager.ReadableDataSectionKeys.First(),
                                null,
                                this.dataManager,
                                new HashSet<string>(),
                                null);

                            this.foundCachedData = true;
                        }
                    }
                }
                catch (SerializationException xSerialization)
                {
                    // On these failures the lock stays held, so after loading from source, Dispose
                    // overwrites the unreadable entry.
                    Logger.Error(Localization.FormatInvariant("Failed to load data from shelf for '{0}', reloading linked data from source.", documentLocation.Id), xSerialization);
                    return;
                }
                catch (IOException xIO)
                {
                    Logger.Error(Localization.FormatInvariant("Failed to load data from shelf for '{0}', reloading linked data from source.", documentLocation.Id), xIO);
                    return;
                }
                catch (UnauthorizedAccessException xAccess)
                {
                    Logger.Error(Localization.FormatInvariant("Failed to load data from shelf for '{0}', reloading linked data from source.", documentLocation.Id), xAccess);
                    return;
                }

                // Reached only after a successful restore. It hands the stored producer keys to
                // the load settings so the restored data can be matched to its producers.
                if (metadata.ProducerDocumentNodeIdToProducerKey != null)
                {
                    loadSettings.ProducerDocumentNodeIdToProducerKeyOverride.AddRange(metadata.ProducerDocumentNodeIdToProducerKey);
                }
            }
            catch (Exception)
            {
                this.RemoveLockFile();
                throw;
            }

            // Reached only when cached data was restored. Releasing the lock here tells Dispose
            // not to rewrite data it just read.
            this.RemoveLockFile();
        }

        public bool FoundCachedData => this.foundCachedData;

        public void Dispose()
        {
            // The dispose tracker is cleared first, whatever happens with caching below.
            DisposeTracker.DisposeAndClear(ref this.disposeTracker);

            if (this.lockFile != null)
            {
                SerializationContext serializationContext = null;

                try
                {
                    // A load that did not complete, or that recorded an initial load exception in
                    // the transaction, is not cached. The finally still releases the lock.
                    if (!this.dataManager.LoadTransactionCompleted || TransactionContext.TryGetInfo(this.dataManager, InitialLoadException, out Exception _))
                    {
                        Logger.Info("Error while loading data, no data will be cached.");
                        return;
                    }

                    var directory = this.directory;
                    var location = this.documentLocation;
                    // Holding the lock implies the constructor passed all its checks and set these
                    // fields.
                    if (directory == null || location == null)
                    {
                        throw new InvalidOperationException("If we have a lock file we should also have a base directory and location.");
                    }

                    var identifier = location.Id;
                    var metadataPath = Path.Combine(directory, identifier + EntryFileExtension);
                    var dataPath = Path.Combine(directory, identifier + DataFileExtension);

                    // Created outside the try body's inner scope so the finally can dispose it
                    // even when building or writing fails.
                    serializationContext = new SerializationContext(this.dataManager, null);

                    var builder = new PersistentDataContainerBuilder(this.dataManager, serializationContext);

                    var containsNonEmbeddedData = false;
                    var producerDocumentNodeIdToProducerKey = new Dictionary<string, string>();
                    // Only tables that neither embed all source data nor are external contribute,
                    // and only their producers with SavePersistentData set.
                    foreach (DataTable table in this.dataManager.Tables)
                    {
                        if (!table.EmbedAllSourceData() && !table.IsExternal)
                        {
                            foreach (var p in table.AllProducersExcludingFrozenChildren.Where(p => p.SavePersistentData))
                            {
                                // Only producers without embedded data add source data to the
                                // container, but every qualifying producer is recorded in the key
                                // map below.
                                if (!p.HasEmbeddedData)
                                {
                                    containsNonEmbeddedData = true;
                                    builder.AddEmbeddedSourceData(p);
                                }

                                // Dictionary.Add throws ArgumentException if two producers give
                                // the same node id string. That exception leaves Dispose after the
                                // finally releases the lock.
                                producerDocumentNodeIdToProducerKey.Add(p.DocumentNodeId.ToString(), p.ProducerKey);
                            }
                        }
                    }

                    // When there is nothing to write, no data file is created and any existing
                    // entry is left in place.
                    if (!containsNonEmbeddedData)
                    {
                        Logger.InfoFormat("Analysis with id '{0}' contains no linked data, no data will be cached.", identifier);
                        return;
                    }

                    var customContainer = builder.Build();

                    Logger.InfoFormat("Caching linked data to '{0}'", dataPath);

                    try
                    {
                        using (var zipWriter = new ZipWriter(dataPath))
                        {
                            using (var stream = zipWriter.Stream4Entry(DataContainerEntry))
                            {
                                // The writer is attached to the context before serializing so the
                                // serialization has access to the open zip.
                                serializationContext.ZipWriter = zipWriter;
                                var streamingContext =
                                    new StreamingContext(StreamingContextStates.Persistence, serializationContext);

                                XmlFormatter.Serialize(stream, customContainer, streamingContext);
                            }
                        }

                        // The size is read only after the zip writer is disposed, so DataSize
                        // reflects the finished file.
                        var fileInfo = new FileInfo(dataPath);
                        var size = fileInfo.Length;

                        // ValidityStart is this load's start timestamp, which a later open
                        // compares against its own start. The modified date comes from the same
                        // library entry the constructor checked as non-null.
                        var metadata =
                            new ShelfEntryMetadata(
                                identifier,
                                location.LibraryEntry.ModifiedDate,
                                this.startTimestamp,
                                dataPath,
                                size,
                                EltenoPrincipal.CurrentEltenoPrincipalName,
                                producerDocumentNodeIdToProducerKey);

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(
                                Localization.InvariantCulture,
                                "Writing entry metadata : AnalysisIdentifier={0}, AnalysisLastModified={1}, DataSize={2}, UserName={3}, ValidityStart={4} to '{5}'", 
                                metadata.AnalysisIdentifier,
                                GetTicksAsReadableString(metadata.AnalysisLastModified),
                                metadata.DataSize,
                                metadata.UserName,
                                GetTicksAsReadableString(metadata.ValidityStart),
                                metadataPath);
                        }

                        // The metadata is written last, after the data file is complete.
                        File.WriteAllText(metadataPath, metadata.Serialize());
                    }
                    catch (SerializationException xSerialization)
                    {
                        Logger.Error(Localization.FormatInvariant("Failed to cache data on shelf for '{0}'.", identifier), xSerialization);

                        // Both files are deleted so that no metadata entry is left pointing at a
                        // partial or missing data file.
                        InternalIOUtilities.TryDeleteFile(dataPath);
                        InternalIOUtilities.TryDeleteFile(metadataPath);
                    }
                    catch (IOException xIO)
                    {
                        Logger.Error(Localization.FormatInvariant("Failed to cache data on shelf for '{0}'.", identifier), xIO);

                        InternalIOUtilities.TryDeleteFile(dataPath);
                        InternalIOUtilities.TryDeleteFile(metadataPath);
                    }
                    catch (UnauthorizedAccessException xAccess)
                    {
                        Logger.Error(Localization.FormatInvariant("Failed to cache data on shelf for '{0}'.", identifier), xAccess);

                        InternalIOUtilities.TryDeleteFile(dataPath);
                        InternalIOUtilities.TryDeleteFile(metadataPath);
                    }
                }
                finally
                {
                    // Runs on every path out of the caching block, including the early returns.
                    this.RemoveLockFile();
                    serializationContext?.Dispose();
                }
            }
        }

        /// <summary>
        /// Disposing the stream releases the lock for waiting loads. Setting the field to null
        /// makes repeated calls harmless and stops Dispose from caching.
        /// </summary>
        private void RemoveLockFile()
        {
            if (this.lockFile != null)
            {
                Logger.DebugFormat("Removing lock file '{0}'.", this.lockFile.Name);
                this.lockFile.Dispose();
                this.lockFile = null;
            }
        }

        private static string GetTicksAsReadableString(long ticks)
        {
            // DateTime built from raw ticks has an unspecified kind, so the ISO text does not
            // convert between time zones.
            var iso = WebLogger.FormatTimeIso8601Tz(new DateTime(ticks));
            // For example, it produces text of the form 'Ticks: <ticks> = <ISO time>', wrapped in
            // single quotes, for log messages.
            return Localization.FormatInvariant("'Ticks: {0} = {1}'", ticks, iso);
        }
    }
}
