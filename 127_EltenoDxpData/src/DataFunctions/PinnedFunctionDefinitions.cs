/*
 * Keeps an in-memory map of pinned data function definitions keyed by library id, built from the
 * preference's entries and resolved against the library when online or against
 * FunctionDefinitionsCache when offline. Every map access locks the dictionary, which also serves
 * as the monitor: Pin, Unpin, approval changes and Dispose pulse it, and waiting code sleeps on
 * it. For the analytics client, a background thread first loads local .pfd files into the cache
 * and then clears waitForDiskSynchronization, and UpdateFromPreference blocks until that happens.
 * Once UpdateFromPreference sets initializedFromPreference, the thread mirrors the pinned set to
 * disk after each pulse. Pin and unpin calls that save the preference must run on the application
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Handles synchronization of pinned function definitions between server, user preferences and local disk.
    /// Thread safe.
    /// </summary>
    internal sealed class PinnedFunctionDefinitions : IDisposableService, IDataFunctionsFinder
    {
        /// <summary>
        /// Raised after Pin or Unpin change the map, outside the lock, on whichever thread made the
        /// change.
        /// </summary>
        public event Action Changed;

        private static readonly ILog Log = LogManager.GetLogger(typeof(PinnedFunctionDefinitions));

        /// <summary>
        /// Keyed by LibraryIdentifier. It is also the lock and monitor object for the flags below,
        /// so readers, UpdateFromPreference and the disk thread all coordinate through it.
        /// </summary>
        private readonly Dictionary<Guid, PinnedFunctionDefinition> pinnedFunctions = new Dictionary<Guid, PinnedFunctionDefinition>();
        private readonly FunctionDefinitionsCache cache;
        private readonly IPinnedFunctionDefinitionsPreference preference;
        private readonly ClientType clientType;
        /// <summary>
        /// Set by Dispose, and checked by both the wait loop in UpdateFromPreference and the disk
        /// thread loop so that each of them stops.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Set once UpdateFromPreference has applied the preference. Until then the disk thread
        /// neither deletes nor writes files, so local files are not removed just because the map is
        /// still empty.
        /// </summary>
        private bool initializedFromPreference;
        /// <summary>
        /// True only for the analytics client, until the disk thread has loaded local files into
        /// the cache or failed to. UpdateFromPreference waits while it is true, so offline cache
        /// lookups can find definitions read from disk.
        /// </summary>
        private bool waitForDiskSynchronization;

        public PinnedFunctionDefinitions(ClientType clientType, FunctionDefinitionsCache cache, IPinnedFunctionDefinitionsPreference preference)
        {
            this.clientType = clientType;
            this.preference = preference;
            this.cache = cache;

            // Only the analytics client mirrors pinned definitions to a local folder, so other
            // client types never wait for disk.
            if (clientType == ClientType.AnalyticsClient)
            {
                this.waitForDiskSynchronization = true;
                this.StartDiskSynchronization();
            }
        }

        public IEnumerable<PinnedFunctionDefinition> GetPinnedFunctions()
        {
            // Copies the values into an array sorted by display name inside the lock, so callers
            // can enumerate the result without holding it.
            lock (this.pinnedFunctions)
            {
                return this.pinnedFunctions.Values.OrderBy(dfd => dfd.DisplayName).ToArray();
            }
        }

        public bool IsPinned(Guid libraryId)
        {
            PinnedFunctionDefinition _;
            return this.TryGet(libraryId, out _);
        }

        public bool TryGet(Guid libraryId, out PinnedFunctionDefinition functionDefinition)
        {
            lock (this.pinnedFunctions)
            {
                return this.pinnedFunctions.TryGetValue(libraryId, out functionDefinition);
            }
        }

        /// <summary>
        /// Pin replaces any entry with the same library id. SavePreference then goes through
        /// preference.Save, which also requires the application thread.
        /// </summary>
        public void PinAndSavePreference(DataFunctionDefinition functionDefinition, string libraryPath, DateTime modifiedDate)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            this.Pin(PinnedFunctionDefinition.Create(functionDefinition, libraryPath, modifiedDate));
            this.SavePreference();
        }

        public string GetPreferenceJson()
        {
            return PinnedFunctionDefinitionsPreference.GetPreferenceJson(this.GetPinnedFunctions());
        }

        public bool UnpinAndSavePreference(Guid libraryId, out PinnedFunctionDefinition unPinnedFunctionDefinition)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            // When the id was not pinned, nothing is saved and the out value is null.
            if (this.Unpin(libraryId, out unPinnedFunctionDefinition))
            {
                this.SavePreference();
                return true;
            }

            return false;
        }

        public void ResetPreference(ILibraryFunctionDefinitions libraryFunctionDefinitions, ScriptTrustService scriptTrustService, ApplicationThread applicationThread)
        {
            // Reset runs on the calling application thread. The reload is moved to a pool task
            // because UpdateFromPreference can block waiting for disk and can load definitions
            // from the library.
            this.preference.Reset();

            Task.Factory.StartNew(() => this.UpdateFromPreference(libraryFunctionDefinitions, scriptTrustService, applicationThread));
        }

        public void SynchronizeUsingPreferences(ILibraryFunctionDefinitions libraryFunctionDefinitions, ScriptTrustService scriptTrustService, ApplicationThread applicationThread)
        {
            // Refreshes the preference snapshot that GetEntries reads, then reloads from it in the
            // background, as ResetPreference does.
            this.preference.Synchronize();

            Task.Factory.StartNew(() => this.UpdateFromPreference(libraryFunctionDefinitions, scriptTrustService, applicationThread));
        }

        /// <summary>
        /// Rebuilds the pinned set from the preference entries. When online, it takes the latest
        /// library version, reusing the cached copy if the modified date matches. When offline, it
        /// looks in the cache by id and then by path. Entries that cannot be resolved become
        /// placeholders. Everything is then pinned in one batch, pinned ids absent from the
        /// collected set are unpinned, and the initialized flag is raised.
        /// </summary>
        public void UpdateFromPreference(ILibraryFunctionDefinitions libraryFunctionDefinitions, ScriptTrustService scriptTrustService, ApplicationThread applicationThread)
        {
            lock (this.pinnedFunctions)
            {
                // The loop re-checks the condition because pulses from Pin, Unpin and other
                // callers also wake this wait.
                while (!this.disposed && this.waitForDiskSynchronization)
                {
                    Monitor.Wait(this.pinnedFunctions);
                }
            }

            // Once disposed, the method returns without touching the map or the cache.
            if (this.disposed)
            {
                return;
            }

            var pinnedFunctions = new List<PinnedFunctionDefinition>();
            // Collects the ids that must remain pinned after this pass; any map key not in it is
            // unpinned below.
            var libraryIds = new HashSet<Guid>();
            foreach (var entry in this.preference.GetEntries())
            {
                libraryIds.Add(entry.LibraryId);

                if (libraryFunctionDefinitions.IsOnline)
                {
                    // When online, a failed download falls straight through to a placeholder; the
                    // cache is not consulted.
                    if (this.TryDownloadLatestDataFunctionDefinition(libraryFunctionDefinitions, entry, out var pinnedFunction))
                    {
                        pinnedFunctions.Add(pinnedFunction);

                        // The library may resolve the entry by path to a different item. For
                        // example, if preference id A resolves to item B, then B is kept and A is
                        // dropped from the set, so a previously pinned A gets unpinned.
                        if (entry.LibraryId != pinnedFunction.LibraryIdentifier)
                        {
                            libraryIds.Remove(entry.LibraryId);
                            libraryIds.Add(pinnedFunction.LibraryIdentifier);
                        }

                        continue; // loaded from server
                    }
                }
                else
                {
                    if (this.cache.TryGet(entry.LibraryId, out var pinnedFunction))
                    {
                        pinnedFunctions.Add(pinnedFunction);
                        continue; // loaded from cache
                    }

                    // Path fallback for when the id is not cached, for example when a library item
                    // at the same path was recreated with a new id.
                    if (this.cache.TryGetFromPath(entry.LibraryPath, out pinnedFunction))
                    {
                        pinnedFunctions.Add(pinnedFunction);

                        libraryIds.Remove(entry.LibraryId);
                        libraryIds.Add(pinnedFunction.LibraryIdentifier);

                        continue; // loaded from cache, based on library path
                    }
                }

                // Load failed, insert a place holder using the id from the preference (or the path)
                pinnedFunctions.Add(PinnedFunctionDefinition.CreateStandIn(entry.LibraryId, entry.LibraryPath, entry.DisplayName, entry.ModifiedDate));
            }

            // A single Pin call updates the map and raises Changed once for the whole batch.
            // Placeholders are pinned but not added to the cache.
            this.Pin(pinnedFunctions.ToArray());

            // Enumerates a snapshot, so Unpin can modify the dictionary during the loop; each
            // Unpin raises Changed.
            foreach (var libraryId in this.GetPinnedFunctions().Select(dfd => dfd.LibraryIdentifier).Where(id => !libraryIds.Contains(id)))
            {
                this.Unpin(libraryId, out _);
            }

            // Pulsing wakes a thread waiting on the monitor, such as the disk thread, so it can
            // start its first sync pass.
            lock (this.pinnedFunctions)
            {
                this.initializedFromPreference = true;
                Monitor.Pulse(this.pinnedFunctions);
            }
        }

        /// <summary>
        /// Definitions processed before a Guid.Empty id stay pinned when the exception is thrown,
        /// and Changed is not raised. Definitions that are not placeholders are also stored in the
        /// cache, so later offline loads can find them.
        /// </summary>
        private void Pin(params PinnedFunctionDefinition[] functionDefinitions)
        {
            lock (this.pinnedFunctions)
            {
                foreach (var functionDefinition in functionDefinitions)
                {
                    if (functionDefinition.LibraryIdentifier == Guid.Empty)
                    {
                        throw ExceptionHelper.InvalidOperation("Tried to add a function definition without library id");
                    }

                    if (!functionDefinition.IsStandIn)
                    {
                        this.cache.Add(functionDefinition);
                    }

                    this.pinnedFunctions[functionDefinition.LibraryIdentifier] = functionDefinition;
                }
                // Wakes a waiting thread, such as the disk thread, so new or replaced definitions
                // get written to disk.
                Monitor.Pulse(this.pinnedFunctions);
            }

            // Raised after the lock is released, so handlers running on other threads and taking
            // the same lock do not wait on this one.
            this.OnChanged();
        }

        private bool Unpin(Guid libraryId, out PinnedFunctionDefinition pinnedFunctionDefinition)
        {
            lock (this.pinnedFunctions)
            {
                // Leaves the out value null when the id is absent. In that case the method returns
                // false without pulsing or raising Changed.
                if (!this.pinnedFunctions.TryGetValue(libraryId, out pinnedFunctionDefinition))
                {
                    pinnedFunctionDefinition = null;
                }

                if (!this.pinnedFunctions.Remove(libraryId))
                {
                    return false;
                }

                Monitor.Pulse(this.pinnedFunctions);
            }

            this.OnChanged();
            return true;
        }

        private void OnChanged()
        {
            this.Changed?.Invoke();
        }

        private bool TryDownloadLatestDataFunctionDefinition(ILibraryFunctionDefinitions libraryFunctionDefinitions, PinnedFunctionDefinitionsPreference.Entry entry, out PinnedFunctionDefinition pinnedFunction)
        {
            // Resolves the library entry by id and path. If the cache already holds that id with
            // the same modified date, the cached copy is reused and the full definition is not
            // loaded. A failure to load the definition is logged; a failure to find the entry is
            // not logged.
            if (libraryFunctionDefinitions.TryLoadEntry(entry.LibraryId, entry.LibraryPath, out var libraryEntry, out _))
            {
                if (this.cache.TryGet(libraryEntry.Id, out pinnedFunction) && pinnedFunction.ModifiedDate == libraryEntry.ModifiedDate)
                {
                    return true;
                }

                if (libraryFunctionDefinitions.TryLoadFunctionDefinition(libraryEntry, out var functionDefinition, out var exception))
                {
                    pinnedFunction = PinnedFunctionDefinition.Create(functionDefinition, libraryEntry.Path, libraryEntry.ModifiedDate);
                    return true;
                }

                Log.Warn($"Failed to download data function definition with id '{libraryEntry.Id}'", exception);
            }

            pinnedFunction = null;
            return false;
        }

        private void SavePreference()
        {
            // Saves the sorted snapshot; preference.Save throws unless it is called on the
            // application thread.
            this.preference.Save(this.GetPinnedFunctions());
        }

        private static string GetLocalFunctionDefinitionsFolderPath()
        {
            // A "FunctionDefinitions" subfolder of the local application base directory.
            return Path.Combine(ProductConstants.GetLocalApplicationBaseDirectory(), "FunctionDefinitions");
        }

        private void StartDiskSynchronization()
        {
            var localPath = GetLocalFunctionDefinitionsFolderPath();

            new Thread(() =>
            {
                // If the folder cannot be created or listed, the thread clears
                // waitForDiskSynchronization and ends, so UpdateFromPreference does not block.
                if (!InitializeLocalFunctionDefinitions(out var localFunctionDefinitions))
                {
                    Log.Warn("Terminating function definitions thread. Failed to initialize directory.");
                    lock (this.pinnedFunctions)
                    {
                        this.waitForDiskSynchronization = false;
                        Monitor.Pulse(this.pinnedFunctions);
                    }
                    return;
                }

                // Lets an offline UpdateFromPreference resolve definitions that were previously
                // written to disk.
                this.cache.Add(localFunctionDefinitions.Values);

                lock (this.pinnedFunctions)
                {
                    this.waitForDiskSynchronization = false;
                    Monitor.Pulse(this.pinnedFunctions);
                }

                // Each iteration runs one sync pass, once initialized, and then sleeps until the
                // next pulse.
                while (!this.disposed)
                {
                    lock (this.pinnedFunctions)
                    {
                        if (this.initializedFromPreference)
                        {
                            // delete local function definitions not pinned anymore
                            var removedFunctionFiles = localFunctionDefinitions
                                .Where(kvp => !this.pinnedFunctions.ContainsKey(kvp.Value.LibraryIdentifier))
                                .Select(kvp => kvp.Key)
                                .ToArray();

                            // Deletes are queued as tasks, but the local map drops each entry at
                            // once, so the next pass does not delete the same file again.
                            foreach (var filePath in removedFunctionFiles)
                            {
                                PerformDiskOperationAsync(() => File.Delete(filePath));
                                localFunctionDefinitions.Remove(filePath);
                            }

                            // add new function definitions and update updated local function definitions
                            foreach (var pinnedFunction in this.pinnedFunctions.Values)
                            {
                                // Placeholders carry no definition to write.
                                if (pinnedFunction.IsStandIn)
                                {
                                    continue;
                                }

                                // The local map is keyed by file path, so finding a pinned id
                                // needs a linear search.
                                var onDisk = localFunctionDefinitions.Values.FirstOrDefault(fd => fd.LibraryIdentifier.Equals(pinnedFunction.LibraryIdentifier));
                                if (onDisk != null)
                                {
                                    var hasSameModifiedDate = onDisk.ModifiedDate.Equals(pinnedFunction.ModifiedDate);
                                    // A file is rewritten only when its modified date differs or
                                    // its approval stamps changed. An approval change is one
                                    // example: it replaces the map entry with a copy whose stamps
                                    // differ from the file's.
                                    if (hasSameModifiedDate && !HasChangedApprovals(onDisk))
                                    {
                                        continue;
                                    }
                                }

                                // The file name is "<library id>.pfd", sanitized, so writing the
                                // same id again overwrites the same file.
                                var pfdFilePath = Path.Combine(localPath,
                                    InternalIOUtilities.SanitizeFileName(string.Format("{0}.pfd", pinnedFunction.LibraryIdentifier), 0));
                                // The write runs on a task outside the lock; the lambda captures
                                // this iteration's definition and path.
                                PerformDiskOperationAsync(() =>
                                {
                                    using (var writer = new ZipWriter(pfdFilePath))
                                    {
                                        pinnedFunction.Write(writer);
                                    }
                                });
                                // Records the queued write right away, so the next pass compares
                                // against what was queued rather than what is confirmed on disk.
                                localFunctionDefinitions[pfdFilePath] = pinnedFunction;

                                // Compares the joined approval stamp strings of the on-disk and
                                // pinned definitions.
                                bool HasChangedApprovals(PinnedFunctionDefinition onDisk)
                                {
                                    var a = onDisk.FunctionDefinition.TrustApproval.AdditionalApprovalStampsJoined;
                                    var b = pinnedFunction.FunctionDefinition.TrustApproval.AdditionalApprovalStampsJoined;
                                    return a != b;
                                }
                            }
                        }

                        // Wait releases the lock until the next pulse from Pin, Unpin,
                        // UpdateFromPreference, an approval change or Dispose.
                        Monitor.Wait(this.pinnedFunctions);
                    }
                }
            })
            { Name = "Function Definitions Installer Background Thread", IsBackground = true }.Start();

            // Creates the folder if it is missing and reads each top-level .pfd file into a map
            // keyed by file path. Files that TryRead rejects are skipped silently, and an
            // IOException on one file is logged before moving on. Any other exception aborts the
            // scan and returns false.
            bool InitializeLocalFunctionDefinitions(out Dictionary<string, PinnedFunctionDefinition> localFunctionDefinitions)
            {
                const string pfdExtension = "*.pfd";

                localFunctionDefinitions = new Dictionary<string, PinnedFunctionDefinition>();
                try
                {
                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }

                    var filePaths = Directory.GetFiles(localPath, pfdExtension, SearchOption.TopDirectoryOnly);
                    foreach (var filePath in filePaths)
                    {
                        try
                        {
                            using (var reader = new ZipReader(filePath))
                            {
                                if (PinnedFunctionDefinition.TryRead(reader, out var pinnedFunction))
                                {
                                    localFunctionDefinitions.Add(filePath, pinnedFunction);
                                }
                            }
                        }
                        catch (IOException e)
                        {
                            Log.Warn("Failed to read function definition", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Failed to initialize function definitions directory", e);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Fire-and-forget: each action runs as its own pool task with no ordering between them,
        /// and exceptions are logged rather than rethrown, so disk failures never reach the caller.
        /// </summary>
        internal static void PerformDiskOperationAsync(Action action)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Warn("PerformDiskOperationAsync failed", e);
                }
            });
        }

        void IDisposable.Dispose()
        {
            // Pulses so that a waiting thread wakes, sees the flag and exits.
            lock (this.pinnedFunctions)
            {
                this.disposed = true;
                Monitor.Pulse(this.pinnedFunctions);
            }
        }

        /// <summary>
        /// Yields pinned definitions whose trust hash equals dfd's, skipping placeholders that have
        /// no FunctionDefinition. It iterates a snapshot, so the lock is not held between lazy
        /// yields.
        /// </summary>
        IEnumerable<IApprovedScriptTrustIdentity> IDataFunctionsFinder.GetDefinitionsWithSameHash(DataFunctionDefinition dfd)
        {
            foreach (var fd in this.GetPinnedFunctions())
            {
                if (fd.FunctionDefinition != null &&
                    fd.FunctionDefinition.TrustApproval.Hash == dfd.TrustApproval.Hash)
                {
                    yield return fd.FunctionDefinition;
                }
            }
        }

        internal void OnFunctionDefinitionApprovalChangedForCurrentUser(IApprovedScriptTrustIdentity changed, bool approved)
        {
            // Wraps a single identity in a list for the batch overload.
            OnFunctionDefinitionApprovalChangedForCurrentUser(new List<IApprovedScriptTrustIdentity>() { changed }, approved);
        }

        /// <summary>
        /// Only the analytics client tracks approvals here. Matching pinned definitions whose
        /// approval state differs from the requested one are replaced with an updated copy and
        /// re-added to the cache. For example, when approved is true and the definition is already
        /// approved, it is left unchanged.
        /// </summary>
        internal void OnFunctionDefinitionApprovalChangedForCurrentUser(List<IApprovedScriptTrustIdentity> changed, bool approved)
        {
            if (this.clientType != ClientType.AnalyticsClient)
            {
                return;
            }

            lock (this.pinnedFunctions)
            {
                // Matches are collected first because the dictionary cannot be modified while it
                // is being enumerated.
                var updatedFunctions = new List<KeyValuePair<Guid, PinnedFunctionDefinition>>();
                foreach (var kvp in this.pinnedFunctions)
                {
                    var dataFunctionDefinition = kvp.Value.FunctionDefinition;
                    if (dataFunctionDefinition != null && changed.Any(c => c.Hash == dataFunctionDefinition.TrustApproval.Hash))
                    {
                        updatedFunctions.Add(kvp);
                    }
                }

                foreach (var kvp in updatedFunctions)
                {
                    var isApprovedBeforeChange = kvp.Value.FunctionDefinition.IsApprovedByCurrentUser(ClientType.AnalyticsClient);
                    // The same as approved != isApprovedBeforeChange: only a real change of state
                    // produces a new copy.
                    if ((approved && !isApprovedBeforeChange) || (!approved && isApprovedBeforeChange))
                    {
                        var updated = approved ?
                            kvp.Value.WithAdditionalApprovalForCurrentUser() :
                            kvp.Value.WithRevokedApprovalForCurrentUser();

                        this.pinnedFunctions[kvp.Key] = updated;
                        this.cache.Add(updated);
                    }
                }

                // Wakes the disk thread, which rewrites files whose approval stamps now differ.
                Monitor.Pulse(this.pinnedFunctions);
            }
        }
    }
}
