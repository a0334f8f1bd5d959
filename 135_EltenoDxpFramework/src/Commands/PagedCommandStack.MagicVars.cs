/*
 * Keeps an undo/redo stack whose entries are serialized into a temporary file, either on the
 * caller's thread or by one background worker that drains an in-memory queue. Push adds new
 * entries at the front of memoryStack. The worker takes the oldest entry from the back and writes
 * it with PushToFile, so the file only ever holds entries older than any still in memory. Pop
 * returns the newest entry in memory, or else waits for the worker and reads the top entry back
 * with PopFromFile. Nodes that an entry does not own are written as ids into associationTable, so
 * entries must come back in the reverse of push order. lock(this) guards the shared worker state,
 * and Monitor.PulseAll wakes callers that are waiting for the worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Keeps undoRedoEntries that can be (de)serialized in a file or in memory to save memory.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class PagedCommandStack : IDisposable, IServiceProvider
    {
        /// <summary>
        /// Chosen per instance; the SerializeUsingWorkerThread property also becomes true whenever
        /// UseFileForStack is off.
        /// </summary>
        private readonly bool serializeUsingWorkerThread;

        /// <summary>
        /// Maps ids to nodes that serialized entries refer to but do not own. ClearFile replaces it
        /// with a fresh table, and GetService hands it out so ReferencedNode can resolve ids on
        /// read.
        /// </summary>
        private AssociationTable associationTable;
        private readonly FileStack fileStack;
        /// <summary>
        /// Holds per-entry objects that are kept out of the file. The outer key is fileStack.Count
        /// when the entry's first blob is pushed, and the inner key is the command's index in the
        /// transaction.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, object>> nonSerializedStack;
        /// <summary>
        /// Counts whole entries in the file, not blobs; each entry takes several FileStack pushes.
        /// </summary>
        private int fileCount;
        private readonly string stackFilePath;
        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Entries not yet written to the file, with the newest at First and the oldest at Last;
        /// only touched under lock(this).
        /// </summary>
        private LinkedList<UndoRedoEntry> memoryStack;
        private bool disposed;
        /// <summary>
        /// True while the worker writes an entry it has already taken out of memoryStack; Pop and
        /// Clear wait on it so that entry is not missed.
        /// </summary>
        private bool workerThreadBusy;
        /// <summary>
        /// Whoever starts a worker sets it under the lock, and the worker clears it when it exits,
        /// so one WorkerLoop runs at a time per instance.
        /// </summary>
        private bool hasWorker;
        private readonly ApplicationThread applicationThread;
        /// <summary>
        /// Set when PushToFile fails on the worker; in worker mode, later Push, Pop, Clear and
        /// ForceToFile calls rethrow it wrapped.
        /// </summary>
        private Exception workerThreadException;

        /// <summary>
        /// Shared by all instances; each instance creates its own stack file inside it.
        /// </summary>
        private static readonly string TempDirectory = InternalIOUtilities.InitSubTempDirectoryWithCleanup(TempFolderTypes.DocumentModel.ToString(), null);
        /// <summary>
        /// Static switch shared by every instance; when it is false, Push and OnLazyUndoableForced
        /// start no worker and entries stay in memoryStack.
        /// </summary>
        private static bool useFileForStack = true;

        /// <summary>
        /// While an entry is being serialized, every Node outside the entry's own subtrees is
        /// written as a ReferencedNode holding its associationTable id instead of the node itself.
        /// </summary>
        private sealed class StackEntryPruner : PrunerBase
        {
            private readonly AssociationTable associationTable;
            private readonly Set<Node> ownedNodes;

            public StackEntryPruner(AssociationTable associationTable, Set<Node> ownedNodes)
            {
                this.associationTable = associationTable;
                this.ownedNodes = ownedNodes;
            }

            public override ISerializable Prune(object obj, SerializationContext context)
            {
                Node node = (Node)obj;
                // IdempotentAdd returns the existing id or allocates a new one. New allocations
                // advance NextId, and PushToFile measures that to know how many ids PopFromFile
                // must release.
                return new ReferencedNode(associationTable.IdempotentAdd(node));
            }

            public override bool ShallPrune(object obj)
            {
                Node node = obj as Node;
                return node != null && !ownedNodes.Contains(node);
            }
        }

        /// <summary>
        /// Written in place of a pruned node; through IObjectReference, deserialization swaps it
        /// for the node found under nodeId.
        /// </summary>
        [Serializable]
        private sealed class ReferencedNode: System.Runtime.Serialization.IObjectReference, System.Runtime.Serialization.ISerializable
        {
            private readonly long nodeId;

            public ReferencedNode(long nodeId) { this.nodeId = nodeId; }

            public object GetRealObject(StreamingContext context)
            {
                // Requires the context to be a DeserializationContext that offers
                // AssociationTable; PopFromFile supplies this stack as that provider.
                return (context.Context as DeserializationContext).GetService<AssociationTable>().GetNode(nodeId);
            }

            private ReferencedNode(SerializationInfo info, StreamingContext context)
            {
                nodeId = info.GetInt64("NodeId");
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("NodeId", nodeId);
            }
        }

        /// <summary>
        /// First blob of each stored entry: the entry itself plus the id/node pairs its owned nodes
        /// held in associationTable, so PopFromFile can put them back.
        /// </summary>
        [Serializable]
        private class DisconnectedUndoRedoEntry
        {
            [DoNotUseOutsideAssembly]
            internal readonly UndoRedoEntry undoRedoEntry;
            [DoNotUseOutsideAssembly]
            internal readonly List<KeyValuePair<long, Node>> associationTableSlice;

            public DisconnectedUndoRedoEntry(UndoRedoEntry undoRedoEntry, List<KeyValuePair<long, Node>> associationTableSlice)
            {
                this.undoRedoEntry = undoRedoEntry;
                this.associationTableSlice = associationTableSlice;
            }
        }

        /// <summary>
        /// Last blob pushed for an entry, so it is the first one popped. It tells PopFromFile how
        /// many embedded resource blobs lie beneath it and how many association ids the write
        /// allocated.
        /// </summary>
        [Serializable]
        private class UndoRedoEntryLayout
        {
            [DoNotUseOutsideAssembly]
            internal readonly long associationTableAllocationCount;
            [DoNotUseOutsideAssembly]
            internal readonly Stack<long> embeddedResourceIds = new Stack<long>();

            public UndoRedoEntryLayout(long associationTableAllocationCount)
            {
                this.associationTableAllocationCount = associationTableAllocationCount;
            }
        }

        /// <summary>
        /// Starts with an empty association table and a new temporary stack file.
        /// </summary>
        public PagedCommandStack(bool serializeUsingWorkerThread, IServiceProvider serviceProvider)
        {
            this.serializeUsingWorkerThread = serializeUsingWorkerThread;
            this.serviceProvider = serviceProvider;
            this.associationTable = new AssociationTable();
            this.memoryStack = new LinkedList<UndoRedoEntry>();
            this.stackFilePath = ProductConstants.GetTempFileName(TempDirectory, "tc1");
            this.fileCount = 0;
            this.fileStack = new FileStack(File.Open(stackFilePath, FileMode.Open));
            this.nonSerializedStack = new Dictionary<int, Dictionary<int, object>>();
            this.disposed = false;
            this.workerThreadBusy = false;
            this.hasWorker = false;
            this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
            this.workerThreadException = null;
        }

        /// <summary>
        /// Rebuilds a stack saved through PersistedPagedCommnandStack by copying the raw bytes into
        /// a new temporary file and giving FileStack the saved count and positions.
        /// nonSerializedStack starts empty, so objects that were kept outside the file are not
        /// restored.
        /// </summary>
        public PagedCommandStack(bool serializeUsingWorkerThread, PersistedPagedCommnandStack persistedPagedCommnandStack, Stream sourceStream, IServiceProvider serviceProvider)
        {
            this.serializeUsingWorkerThread = serializeUsingWorkerThread;
            this.serviceProvider = serviceProvider;
            this.associationTable = persistedPagedCommnandStack.AssociationTable;
            this.memoryStack = new LinkedList<UndoRedoEntry>();
            this.stackFilePath = ProductConstants.GetTempFileName(TempDirectory, "tc2");
            this.fileCount = persistedPagedCommnandStack.FileCount;
            var fileStream = File.Open(stackFilePath, FileMode.Open);
            // CopyTo starts at the source stream's current position, so the caller must place it
            // at the start of the stack bytes.
            sourceStream.CopyTo(fileStream);
            this.fileStack = new FileStack(fileStream, persistedPagedCommnandStack.FileStack);
            this.nonSerializedStack = new Dictionary<int, Dictionary<int, object>>();
            this.disposed = false;
            this.workerThreadBusy = false;
            this.hasWorker = false;
            this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
            this.workerThreadException = null;
        }

        public static bool UseFileForStack
        {
            get { return useFileForStack; }
            set { useFileForStack = value; }
        }

        /// <summary>
        /// True when configured, or when UseFileForStack is off; in the latter case
        /// CreateWorkerIfNeeded starts no worker and entries remain queued in memory.
        /// </summary>
        private bool SerializeUsingWorkerThread
        {
            get { return serializeUsingWorkerThread || !UseFileForStack; }
        }

        #region Push/Pop/Clear

        [DoNotUseOutsideAssembly]
        internal void Push(UndoRedoEntry undoRedoEntry)
        {
            // Synchronous mode: the entry is serialized and its transaction disposed before Push
            // returns.
            if (!SerializeUsingWorkerThread)
            {
                PushToFile(undoRedoEntry);
                return;
            }

            lock (this)
            {
                if (this.workerThreadException != null)
                {
                    throw ExceptionHelper.TargetInvocation("The paged command stack serializer thread has thrown an exception", workerThreadException);
                }
                // New entries go to the front, so Pop takes from the front while the worker takes
                // from the back.
                memoryStack.AddFirst(undoRedoEntry);
            }
            CreateWorkerIfNeeded();
        }

        /// <summary>
        /// Copy the content of the cmd stack to the crashdump
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void CreateZipEntrysInCrashDump(ZipWriter zWriter, String entryName)
        {
            // Only entries already in the file are copied; entries still in memoryStack are left
            // out.
            using (Stream stream = zWriter.Stream4Entry(entryName))
            {
                FileStack.CopyContent(stream);
            }
        }

        private void CreateWorkerIfNeeded()
        {
            bool createWorker;
            lock (this)
            {
                // Only one worker runs at a time; hasWorker is set only when a worker is started,
                // and is cleared by that worker.
                createWorker = useFileForStack && !hasWorker;
                // Marks the worker as started inside the lock, so two concurrent callers cannot
                // both start one.
                hasWorker |= createWorker;
            }
            if (createWorker)
            {
                CreateWorker();
            }
        }

        private void CreateWorker()
        {
            applicationThread.ExecuteOnWorkerThread("Paged command stack serializer", WorkerLoop);
        }

        private void WorkerLoop()
        {
            while (true)
            {
                UndoRedoEntry undoRedoEntry;
                bool disposeFile;

                lock (this)
                {
                    // The worker exits when the queue is empty or the stack is disposed. In the
                    // disposed case it disposes the file itself, because Dispose skipped that
                    // while hasWorker was set.
                    if (disposed || memoryStack.Count == 0)
                    {
                        disposeFile = disposed;
                        this.hasWorker = false;
                        undoRedoEntry = null;
                        Monitor.PulseAll(this);
                    }
                    else
                    {
                        disposeFile = false;
                        // Takes the oldest queued entry, so the file receives entries in push
                        // order.
                        undoRedoEntry = memoryStack.Last.Value;
                        memoryStack.RemoveLast();
                        // Set before the lock is released, so a Pop that finds memoryStack empty
                        // waits for this entry to reach the file rather than reading an older one.
                        workerThreadBusy = true;
                    }
                }
                if (undoRedoEntry == null)
                {
                    if (disposeFile)
                    {
                        DisposeFile();
                    }
                    return;
                }
                
                // If the entry has non-computed lazyUndoables then try again later
                bool waitForLazyUndoables = false;
                // Looks through every node in the owned subtrees for a LazyUndoableValueBase whose
                // value is not yet computed.
                undoRedoEntry.Transaction.ForEachOwnedNode(subTreeRoot =>
                                                         subTreeRoot.ForEachNodeInSubTree(
                                                             node =>
                                                             {
                                                                 LazyUndoableValueBase lazyUndoableValue = node as LazyUndoableValueBase;
                                                                 if (lazyUndoableValue != null)
                                                                     waitForLazyUndoables |= !lazyUndoableValue.ValueContainer.IsComputed();
                                                             } ));
                // Puts the entry back at the oldest end and stops the worker, so newer entries
                // wait behind it and file order holds; OnLazyUndoableForced starts a new worker
                // later.
                if (waitForLazyUndoables)
                {
                    lock (this)
                    {
                        memoryStack.AddLast(undoRedoEntry);
                        workerThreadBusy = false;
                        hasWorker = false;
                        Monitor.PulseAll(this);
                    }
                    return;
                }
                
                try
                {
                    PushToFile(undoRedoEntry);
                }
                catch (Exception e)
                {
                    // Records the failure and stops. The entry has already left memoryStack and is
                    // not retried.
                    lock (this)
                    {
                        this.workerThreadException = e;
                        workerThreadBusy = false;
                        hasWorker = false;
                        Monitor.PulseAll(this);
                    }
                    return;
                }

                // Loops back for the next entry; PulseAll wakes a Pop, Clear or ForceToFile that
                // is waiting.
                lock (this)
                {
                    workerThreadBusy = false;
                    Monitor.PulseAll(this);
                }
            }
        }

        /// <summary>
        /// Writes one entry as a group of FileStack blobs: the disconnected entry, one blob per
        /// scheduled embedded resource, then the layout. PopFromFile reads them back in reverse
        /// order. This method also detaches owned nodes from associationTable and disposes the
        /// transaction. It takes no lock and runs either on the caller in synchronous mode or on
        /// the single worker.
        /// </summary>
        private void PushToFile(UndoRedoEntry urEntry)
        {
            using (Timing.BeginBlock("PagedCommandStack.PushToFile"))
            {
                fileCount++;
                long beginPosition = fileStack.FreePosition;

                int idx = 0;
                Dictionary<int, object> nonSerializedObjects = new Dictionary<int, object>();
                // Non-serialized objects stay in memory keyed by command index, so Commands must
                // have the same count and order after deserialization for PopFromFile to restore
                // them.
                foreach (UndoableCommandBase cmd in urEntry.Transaction.Commands)
                {
                    object nonSerializedObject = cmd.NonSerializedObject;
                    if (nonSerializedObject != null)
                    {
                        nonSerializedObjects.Add(idx, nonSerializedObject);
                    }
                    idx++;
                }
                if (nonSerializedObjects.Count != 0)
                {
                    // The key is the blob count before this entry's first push; PopFromFile looks
                    // it up after the entry's last pop, when the count should be back at that
                    // value.
                    this.nonSerializedStack.Add(fileStack.Count, nonSerializedObjects);
                }

                Set<Node> ownedNodes = new Set<Node>(ReferenceEqualityComparer<Node>.Default);
                List<KeyValuePair<long, Node>> associationTableSlice = new List<KeyValuePair<long, Node>>();
                // Each owned node is removed from associationTable and its id/node pair is kept in
                // the slice; the set also tells the pruner which nodes to write in full.
                urEntry.Transaction.ForEachOwnedNode(subTreeRoot =>
                                                         subTreeRoot.ForEachNodeInSubTree(
                                                             node =>
                                                                 {
                                                                     ownedNodes.Add(node);
                                                                     associationTable.Remove(node, associationTableSlice);
                                                                 } ));

                var disconnectedUREntry = new DisconnectedUndoRedoEntry(urEntry, associationTableSlice);

                // Records NextId before serialization, so the difference afterwards counts the ids
                // the pruner allocated. For example, 40 before and 43 after stores 3, and
                // PopFromFile then releases three ids.
                long assocTableBeginId = associationTable.NextId;
                StackEntryPruner pruner = new StackEntryPruner(this.associationTable, ownedNodes);
                SerializationContext context;
                using (Stream stream = fileStack.Push())
                {
                    // The returned context lists the embedded resources scheduled during
                    // serialization; each one's bytes are then copied into a blob of its own.
                    context = PersistenceManager.SerializeForUndoRedo(stream, disconnectedUREntry, pruner);
                }
                UndoRedoEntryLayout undoRedoEntriesLayout = new UndoRedoEntryLayout(associationTable.NextId - assocTableBeginId);
                foreach (var kvp in context.GetScheduledEmbeddedResources())
                {
                    undoRedoEntriesLayout.embeddedResourceIds.Push(kvp.Key);
                    using (Stream resourceStackStream = fileStack.Push())
                    using (Stream resourceFileStream = kvp.Value.OpenRead())
                    {
                        resourceFileStream.CopyTo(resourceStackStream);
                    }
                }
                // The layout goes last so that PopFromFile finds it on top.
                using (Stream stream = fileStack.Push())
                {
                    PersistenceManager.SerializeForUndoRedo(stream, undoRedoEntriesLayout, null);
                }

                // Disposed only after every blob is written; Pop later returns the deserialized
                // copy.
                urEntry.Transaction.Dispose();

                foreach (Node node in ownedNodes)
                {
                    MemoryLeakWatchdog.Add(node);
                }

                // Growth of the file in bytes; PopFromFile reports the negative change.
                long diffSize = fileStack.FreePosition - beginPosition;
                CorePerformanceCounters.DocumentModelFramework.UndoRedoStackSizeChanged(diffSize);
            }
        }

        /// <summary>
        /// Blocks until memoryStack is empty and no worker is running, and starts a worker itself
        /// while entries remain. Monitor.Wait releases the lock while the worker drains the queue,
        /// and the worker's PulseAll wakes this loop.
        /// </summary>
        internal void ForceToFile()
        {
            if (!serializeUsingWorkerThread)
            {
                return;
            }

            lock (this)
            {
                if (this.workerThreadException != null)
                {
                    throw ExceptionHelper.TargetInvocation(this.workerThreadException);
                }

                while (true)
                {
                    if (hasWorker)
                    {
                        Monitor.Wait(this);
                        continue;
                    }
                    if (memoryStack.Count == 0)
                    {
                        return;
                    }
                    hasWorker = true;
                    CreateWorker();
                }
            }
        }

        /// <summary>
        /// Returns the newest entry: from memoryStack if it has any, otherwise from the file.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal UndoRedoEntry Pop()
        {
            if (!SerializeUsingWorkerThread)
            {
                return PopFromFile();
            }

            lock (this)
            {
                if (this.workerThreadException != null)
                {
                    throw ExceptionHelper.TargetInvocation(this.workerThreadException);
                }

                if (memoryStack.Count > 0)
                {
                    UndoRedoEntry undoRedoEntry = memoryStack.First.Value;
                    memoryStack.RemoveFirst();
                    return undoRedoEntry;
                }

                // memoryStack is empty, but an entry the worker is writing is newer than the
                // file's top; waiting lets it reach the file first.
                while (workerThreadBusy)
                {
                    Monitor.Wait(this);
                }
            }
            return PopFromFile();
        }

        /// <summary>
        /// Reverses PushToFile for the top entry. It reads the layout, restores each embedded
        /// resource into a new EmbeddedResource bound to its id, and then deserializes the entry.
        /// Throws InvalidOperationException when the file holds no entry.
        /// </summary>
        private UndoRedoEntry PopFromFile()
        {
            if (fileCount <= 0)
            {
                throw new InvalidOperationException("Popping from an empty file stack.");
            }
            long beginPosition = fileStack.FreePosition;
            UndoRedoEntryLayout undoRedoEntryLayout;
            using (Stream stream = fileStack.Pop())
            {
                undoRedoEntryLayout = (UndoRedoEntryLayout)PersistenceManager.DeserializeUndoRedoGraph(stream, null);
            }

            // Passing this stack as the service provider lets ReferencedNode.GetRealObject reach
            // associationTable through GetService.
            DeserializationContext c = new DeserializationContext(null, this) { State = PersistenceContextState.UndoRedo};
            while (undoRedoEntryLayout.embeddedResourceIds.Count != 0)
            {
                long id = undoRedoEntryLayout.embeddedResourceIds.Pop();
                EmbeddedResource resource = new EmbeddedResource();
                c.BindObject(id, resource);
                using (Stream resourceStackStream = fileStack.Pop())
                using (Stream resourceFileStream = resource.OpenWrite())
                {
                    resourceStackStream.CopyTo(resourceFileStream);
                }
            }
            DisconnectedUndoRedoEntry disconnectedUREntry;
            using (Stream stream = fileStack.Pop())
            {
                disconnectedUREntry = (DisconnectedUndoRedoEntry)PersistenceManager.DeserializeUndoRedoGraph(stream, c);
            }

            // Releases the ids the pruner allocated when this entry was written; this matches only
            // because entries come off in the reverse of push order.
            for (int i = 0; i < undoRedoEntryLayout.associationTableAllocationCount; i++)
            {
                this.associationTable.ReleaseLastId();
            }
            // Puts the owned nodes back under the ids they had before the entry was written.
            foreach (KeyValuePair<long, Node> node in disconnectedUREntry.associationTableSlice)
            {
                this.associationTable.Add(node);
            }

            // After all of the entry's blobs are popped, fileStack.Count should equal the key used
            // in PushToFile.
            if (nonSerializedStack.ContainsKey(fileStack.Count))
            {
                Dictionary<int, object> nonSerializedObjects = nonSerializedStack[fileStack.Count];
                nonSerializedStack.Remove(fileStack.Count);
                int idx = 0;
                foreach (UndoableCommandBase cmd in disconnectedUREntry.undoRedoEntry.Transaction.Commands)
                {
                    if (nonSerializedObjects.ContainsKey(idx))
                    {
                        cmd.NonSerializedObject = nonSerializedObjects[idx];
                    }
                    idx++;
                }
            }

            fileCount--;

            long diffSize = fileStack.FreePosition - beginPosition;
            CorePerformanceCounters.DocumentModelFramework.UndoRedoStackSizeChanged(diffSize);
            return disconnectedUREntry.undoRedoEntry;
        }

        /// <summary>
        /// Drops every entry. It waits for the worker's current write, swaps in an empty
        /// memoryStack, disposes the queued transactions outside the lock, and then empties the
        /// file.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void Clear()
        {
            if (!SerializeUsingWorkerThread)
            {
                ClearFile();
                return;
            }

            LinkedList<UndoRedoEntry> stack;
            lock (this)
            {
                if (this.workerThreadException != null)
                {
                    throw ExceptionHelper.TargetInvocation(this.workerThreadException);
                }
                while (workerThreadBusy)
                {
                    Monitor.Wait(this);
                }
                stack = memoryStack;
                memoryStack = new LinkedList<UndoRedoEntry>();
            }

            foreach (UndoRedoEntry undoRedoEntry in stack)
            {
                undoRedoEntry.Transaction.Dispose();
            }
            ClearFile();
        }

        /// <summary>
        /// Resets everything to empty: a new association table, a cleared file stack, and the whole
        /// file size reported as freed. Stored non-serialized objects that implement IDisposable
        /// are disposed, since no entry will pop them.
        /// </summary>
        private void ClearFile()
        {
            long diffSize = -fileStack.FreePosition;
            this.associationTable = new AssociationTable();
            this.fileStack.Clear();
            this.fileCount = 0;

            CorePerformanceCounters.DocumentModelFramework.UndoRedoStackSizeChanged(diffSize);

            foreach (Dictionary<int, object> nonSerializedObjects in nonSerializedStack.Values)
            {
                foreach (object disposable in nonSerializedObjects.Values)
                {
                    var disp = disposable as IDisposable;
                    if (disp != null)
                    {
                        disp.Dispose();
                    }
                }
            }
            nonSerializedStack.Clear();
        }
        #endregion

        /// <summary>
        /// Answers AssociationTable requests with the current table and forwards every other type
        /// to the provider given at construction.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(AssociationTable))
            {
                return associationTable;
            }
            return serviceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Lets a worker that stopped on an uncomputed lazy value be restarted.
        /// </summary>
        public void OnLazyUndoableForced()
        {
            if (!SerializeUsingWorkerThread)
            {
                return;
            }
            CreateWorkerIfNeeded();
        }

        /// <summary>
        /// Closes the file stack, deletes the temporary file, and reports its full size as
        /// released.
        /// </summary>
        private void DisposeFile()
        {
            long diffSize = -fileStack.FreePosition;
            this.fileStack.Dispose();
            InternalIOUtilities.TryDeleteFile(stackFilePath);

            CorePerformanceCounters.DocumentModelFramework.UndoRedoStackSizeChanged(diffSize);
        }

        #region Properties
        public AssociationTable AssociationTable
        {
            get { return associationTable; }
        }

        /// <summary>
        /// Number of entries in the file; PersistedPagedCommnandStack saves it for the restoring
        /// constructor.
        /// </summary>
        public int FileCount
        {
            get { return fileCount; }
        }

        public FileStack FileStack
        {
            get { return fileStack; }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// In worker mode, this only sets disposed while a worker runs, and that worker disposes
        /// the file at its next check. Entries still queued in memoryStack are then not written.
        /// Otherwise the file is disposed at once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!SerializeUsingWorkerThread)
                {
                    DisposeFile();
                    return;
                }

                bool dispose;
                lock (this)
                {
                    this.disposed = true;
                    dispose = !hasWorker;
                }
                if (dispose)
                {
                    DisposeFile();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
