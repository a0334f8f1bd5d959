using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Represents a snapshot of a document (document sub-tree).
    /// </summary>
    /// <remarks>
    /// A snapshot represents all the information in a document (or a node and its sub-tree) at a certain moment in time.
    /// A snapshot makes it possible to lock up and read a document while evaluating the read block. It is the preferred way to asynchronously access all the contents in a document. 
    /// Note that you must not modify any properties of a node when its document is being read (that is, inside an action delegate passed to <see cref="Snapshot{T}.Read(Action{T})"/>.
    /// </remarks>
    /// <typeparam name="T">The type of document node that the snapshot is made of.</typeparam>
    /// <seealso cref="DocumentNode.CreateSnapshot()"/>
    /// <seealso cref="Document.CreateSnapshot()"/>
    internal class Snapshot<T> : IDisposable where T : DocumentNode
    {
        /// <summary>
        /// Counts reads in progress; Dispose refuses to run while it is nonzero. Guarded by
        /// lock(this).
        /// </summary>
        private int openReadTransactionCount;
        private T snapshotNode;
        /// <summary>
        /// Set to null on Dispose; every entry point treats null as disposed.
        /// </summary>
        private SnapshotDocument snapshotDocument;
        private readonly SnapshotDocumentViewManager snapshotDocumentViewManager;
        private readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;
        private readonly DocumentView documentView;
        private DisposeTracker disposeTracker;
        private readonly SessionOverrides sessionOverrides;

        /// <summary>
        /// Creates a snapshot of the given document node by extracting a root snapshot from the document.
        /// </summary>
        /// <param name="node">The node to create a snapshot of.</param>
        /// <exception cref="ArgumentNullException">Thrown if the node is null.</exception>
        /// <exception cref="DetachedSnapshotsOperationInvalidException">Thrown when attempting to create a snapshot of a node that is detached from the node tree.</exception>
        /// <exception cref="InvalidReadTransactionException">Thrown when attempting to create a snapshot during a write thread transaction.</exception>
        public static Snapshot<T> Create(T node)
        {
            // With a null callback the snapshot is created without an executor notification.
            return Create(node, null);
        }

        /// <summary>
        /// Creates a transaction snapshot of the given document node by extracting a root snapshot from the document.
        /// This method requires that there are session overrides made on the current thread.
        /// </summary>
        /// <param name="node">The node to create a snapshot of.</param>
        /// <exception cref="ArgumentNullException">Thrown if the node is null.</exception>
        /// <exception cref="DetachedSnapshotsOperationInvalidException">Thrown when attempting to create a snapshot of a node that is detached from the node tree.</exception>
        /// <exception cref="InvalidReadTransactionException">Thrown when attempting to create a snapshot during a write thread transaction.</exception>
        public static Snapshot<T> CreateTransactionSnapshot(T node)
        {
            // Unlike Create, a missing command history is an error here rather than a null result.
            var commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
            if (commandHistory == null)
            {
                throw new InvalidOperationException(
                    "Attempt to create a transaction snapshot when no session overrides are set");    
            }
            return commandHistory.CreateTransactionSnapshot(node);
        }

        /// <summary>
        /// Creates a snapshot using the given executor, without blocking the calling thread.
        /// </summary>
        /// <param name="node">The document node to create a snapshot from.</param>
        /// <param name="snapshotSuccededCallback">The executor will be evaluated when the snapshot is created. </param>
        /// <exception cref="ArgumentNullException">Thrown if the node is null.</exception>
        /// <exception cref="DetachedSnapshotsOperationInvalidException">Thrown when attempting to create a snapshot of a node that is detached from the node tree.</exception>
        /// <exception cref="InvalidReadTransactionException">Thrown when attempting to create a snapshot during a write thread transaction.</exception>
        /// <exception cref="InvalidSynchronizationContextException">Thrown when attempting to create a snapshot from the analysis thread with a new snapshot being read.</exception>
        /// <returns></returns>
        public static Snapshot<T> Create(T node, Executor snapshotSuccededCallback)
        {
            var commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
            // Callers of Create must handle a null return when no command history is set.
            if (commandHistory == null)
            {
                // This can happen if we are created inside AnalysisServices.Instance.OnApplicationStartTask.
                // Behold! We silently ignore this case and return null. This is a deep hack but we are getting
                // a bit further with supporting Application Controlled Startup. 
                return null;
            }
            return commandHistory.CreateSnapshot(node, snapshotSuccededCallback);
        }

        /// <summary>
        /// Creates a new snapshot with the same structure as this one.
        /// </summary>
        /// <param name="snapshotNode">A node belonging to the current thread journal snapshot on which to base the new snapshot.</param>
        /// <exception cref="InvalidOperationException">Thrown if current document snapshot and the snapshot node differ or if the current thread journal does not contain a snapshot.</exception>
        public static Snapshot<T> CreateFromSnapshotNode(T snapshotNode)
        {
            // Only snapshot nodes are accepted; a live node falls through to the exception at the
            // end.
            if (snapshotNode.NodeInternals.NodeState.IsSnapshot)
            {
                // The current snapshot must be at least as new as the node's generation; an older
                // current snapshot cannot contain it.
                Robustness.Validate(SnapshotDocument.Current != null && !(SnapshotDocument.Current.Generation < snapshotNode.NodeInternals.Generation),
                    "Current snapshot and input node differ.");
                var snapshotInfo = ThreadTransactionInfo.CurrentInfo as SnapshotReadThreadTransactionInfo;

                if (snapshotInfo == null)
                {
                    throw new InvalidOperationException("Attempt to create a snapshot from a snapshot node when there is no threadTransactionInfo.");
                }

                var documentView = DocumentView.UnsafeCurrent;
                var transientTransactionContext = snapshotInfo.ThreadSafeTransientTransactionContext;

                // Each snapshot sharing a transient context takes one reference, released once in
                // Dispose.
                if (transientTransactionContext != null)
                {
                    transientTransactionContext.IncreaseSnapshotRefCount();
                }

                return new Snapshot<T>(snapshotNode,
                    SnapshotDocument.Current,
                    snapshotInfo.SnapshotDocumentViewManager,
                    documentView,
                    transientTransactionContext,
                    SessionOverrides.CurrentOverrides);
            }

            throw ExceptionHelper.InvalidOperation("Attempt to create a snapshot from a snapshot node incorrectly.");
        }

        [DoNotUseOutsideAssembly]
        internal Snapshot(T nodeSnapshot,
            SnapshotDocument snapshotDocument,
            SnapshotDocumentViewManager snapshotDocumentViewManager,
            DocumentView documentView,
            ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext,
            SessionOverrides sessionOverrides)
        {
            this.openReadTransactionCount = 0;
            this.snapshotNode = nodeSnapshot;
            this.snapshotDocument = snapshotDocument;
            this.snapshotDocumentViewManager = snapshotDocumentViewManager;
            this.documentView = documentView;
            this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
            this.sessionOverrides = sessionOverrides;
            this.disposeTracker = DisposeTrackerLog<Snapshot<T>>.CreateDisposeTracker();
            // Each instance holds one reference on the snapshot document, released in Dispose, so
            // clones keep the document alive independently.
            snapshotDocument.IncreaseReferenceCount();
            CorePerformanceCounters.DocumentModelFramework.SnapshotCreated();
        }

        /// <summary>
        /// Enters a transaction during which the <c>action</c> delegate will be passed the document node associated with this snapshot.
        /// All properties of any nodes in the document will have their values as of when the snapshot was 
        /// created.  
        /// </summary>
        /// <seealso cref="Read(Action{T},Action{Boolean})"/>
        /// <returns>True if the snapshot did not have any invalid property reads while reading.</returns>
        /// <param name="action">The action to invoke. The node being passed will be <c>DocumentNode</c> if this is a document snapshot, and <c>Node</c> otherwise.</param>
        /// <exception cref="ArgumentNullException">Thrown if the action is null.</exception>
        /// <exception cref="InvalidReadTransactionException">Thrown if this snapshot has been disposed, or is called from the analysis thread.</exception>
        /// <exception cref="InvalidSynchronizationContextException">Thrown when calling this method from the UI thread.</exception>
        public bool Read([InstantHandle]Action<T> action)
        {
            ApplicationThreadSettings.ValidateAreAppliedToCurrentThread();
            // A span ending at Int32.MaxValue means no read was limited, so true is returned only
            // for a fully valid read.
            return ReadWithGenerationSpan(action, null).LastGeneration == Int32.MaxValue;
        }

        /// <summary>A version of <see cref="Read(Action{T})"/> with a specified callback that is invoked if there were any invalid reads.</summary>
        /// <exception cref="ArgumentNullException">Thrown if the action is null.</exception>
        /// <exception cref="InvalidReadTransactionException">Thrown if this snapshot has been disposed, or is called from the analysis thread.</exception>
        /// <exception cref="InvalidSynchronizationContextException">Thrown when calling this method from the UI thread.</exception>
        public void Read([InstantHandle]Action<T> action, [InstantHandle]Action<bool> invalidPropertyReadCallback)
        {
            ReadWithSpan(action, invalidPropertyReadCallback);
        }

        /// <summary>
        /// A version of <see cref="Read(Action{T})"/> that registers any invalid property reads, returning the set of generations where no invalid reads were done.
        /// </summary>
        /// <returns>The generation span in which the snapshot was valid</returns>
        /// <param name="action">The action to invoke. The node being passed will be <c>DocumentNode</c> if this is a document snapshot, and <c>Node</c> otherwise.</param>
        /// <exception cref="ArgumentNullException">Thrown if the action is null.</exception>
        /// <exception cref="InvalidReadTransactionException">Thrown if this snapshot has been disposed, or is called from the analysis thread.</exception>
        /// <exception cref="InvalidSynchronizationContextException">Thrown when calling this method from the UI thread.</exception>
        public SnapshotReadValiditySpan ReadWithSpan ([InstantHandle]Action<T> action, [InstantHandle]Action<bool> invalidPropertyReadCallback = null)
        {
            ApplicationThreadSettings.ValidateAreAppliedToCurrentThread();
            return ReadWithGenerationSpan(action, invalidPropertyReadCallback);
        }

        /// <summary>
        /// Creates a clone of this snapshot with the same content.
        /// </summary>
        public Snapshot<T> Clone()
        {
            // The clone takes its own context reference because its Dispose releases one.
            if (threadSafeTransientTransactionContext != null) threadSafeTransientTransactionContext.IncreaseSnapshotRefCount();
            return new Snapshot<T>(snapshotNode,
                snapshotDocument,
                snapshotDocumentViewManager,
                documentView,
                threadSafeTransientTransactionContext,
                sessionOverrides);
        }

        /// <summary>
        /// Asks each provider in order, skipping null entries, and returns the first non-null
        /// service, or null if none has it.
        /// </summary>
        private class RelayServiceProvider : IServiceProvider
        {
            private IList<IServiceProvider> providers;
            public RelayServiceProvider(params IServiceProvider[] providers)
            {
                this.providers = providers;
            }

            #region IServiceProvider Members

            object IServiceProvider.GetService(Type serviceType)
            {
                object service = null;
                foreach (IServiceProvider provider in providers)
                {
                    if (provider == null)
                    {
                        continue;
                    }
                    service = provider.GetService(serviceType);
                    if (service != null)
                    {
                        break;
                    }
                }
                return service;
            }

            #endregion
        }

        public SnapshotReadValiditySpan ReadWithGenerationSpan(Action<T> action,Action<bool> invalidPropertyReadCallback)
        {
            SnapshotReadValiditySpan snapshotReadValiditySpan;
            // The span starts at the snapshot's generation and narrows as invalid reads are
            // reported.
            var limitationTarget = new GenerationSpan(invalidPropertyReadCallback, threadSafeTransientTransactionContext,snapshotDocument.Generation);
            // Require try-finally around ReadWithValidityContext to allow a callback in actions that are instant handles
            try 
            {
                ReadWithLimitationTarget(limitationTarget, action);
            }
            finally
            {
                // Completed in finally so the span is closed and the callback runs even if the
                // action throws.
                snapshotReadValiditySpan = limitationTarget.OnSnapshotReadCompleted();
            }
            return snapshotReadValiditySpan;
        }

        private void ValidateSessionOverrides()
        {
            // Reference equality: the snapshot may only be used under the same overrides instance
            // it was created with.
            if (!ReferenceEquals(sessionOverrides, SessionOverrides.CurrentOverrides))
            {
                throw new InvalidOperationException("Attempt to access a snapshot with incorrect session overrides");
            }
        }

        /// <summary>
        /// A more advanced version of <see cref="Read(Action{T})"/> that is useful in libraires only.
        /// </summary>
        /// <param name="limitationTarget">A <see cref="ILimitationTarget"/> that will be informed of where reads
        ///  have been limited because of inconsistencies.
        /// </param>
        /// <param name="action">The action to invoke. The node being passed will be <c>DocumentNode</c> if this is a document snapshot, and <c>Node</c> otherwise.</param>
        public void ReadWithLimitationTarget(ILimitationTarget limitationTarget, Action<T> action)
        {
            ValidateSessionOverrides();

            SnapshotDocument snapshotDoc;
            T snapshotNode;

            // Use the lock to make sure that the snapshot has not been disposed before we've taken
            // the snapshotDocument lock, and to make sure that no reads are done while disposing. 
            lock (this)
            {
                if (snapshotDocument == null) throw new InvalidOperationException("Attempt to read a disposed snapshot.");
                // Fields are copied to locals so the read continues with them even though Dispose
                // nulls the fields afterwards.
                snapshotNode = this.snapshotNode;
                snapshotDoc = snapshotDocument;
                this.openReadTransactionCount++;
            }

            try
            {
                // The transaction opens at the snapshot's generation so multiplexors resolve nodes
                // of that generation.
                var info = ThreadTransactionInfo.OpenSnapshot(snapshotDoc.Generation, threadSafeTransientTransactionContext, snapshotDocumentViewManager);
                try
                {
                    ThreadTransactionInfo.CurrentInfo.EvaluateWithLimitationTarget(limitationTarget, new Executor(delegate
                    {
                        IServiceProvider servicesBackup = AnalysisServices.CurrentServiceProvider;
                        // The snapshot root is asked for services first, falling back to the
                        // previous provider.
                        AnalysisServices.CurrentServiceProvider = new RelayServiceProvider(snapshotDoc.RootSnapshotNode, servicesBackup);
                        SnapshotDocument docBackup = SnapshotDocument.Current;
                        SnapshotDocument.Current = snapshotDoc;

                        try
                        {
                            using (DocumentView.BeginUse(documentView))
                            {
                                action(snapshotNode);
                            }
                        }
                        finally
                        {
                            // Both thread-wide values are restored in reverse of setup even when
                            // the action throws.
                            AnalysisServices.CurrentServiceProvider = servicesBackup;
                            SnapshotDocument.Current = docBackup;
                        }
                    }));
                }
                finally
                {
                    // Closes the nested transaction opened above, before the read count is
                    // released.
                    ThreadTransactionInfo.CloseNested(info);
                }
            }
            finally
            {
                lock (this)
                {
                    // Decremented in finally so a failing read does not block Dispose forever.
                    this.openReadTransactionCount--;
                }
            }

        }

        /// <summary>
        /// Releases the snapshot so that other resources can take it into use.
        /// </summary>
        public void Dispose()
        {
            ValidateSessionOverrides();
            SnapshotDocument disposedSnapshotDocument;
            lock(this)
            {
                // Disposing during a read would release the document under the reader, so it
                // throws instead.
                if (openReadTransactionCount != 0)
                {
                    throw new InvalidOperationException("Attempt to Dispose a snapshot that is being read.");
                }
                // A second Dispose throws rather than releasing the references twice.
                if (snapshotDocument == null) throw new InvalidOperationException("Attempt to Dispose a disposed snapshot.");
                disposedSnapshotDocument = snapshotDocument;
                snapshotDocument = null;
                snapshotNode = null;
            }

            if (threadSafeTransientTransactionContext != null)
            {
                threadSafeTransientTransactionContext.DecreaseSnapshotRefCount();
            }

            DisposeTracker.DisposeAndClear(ref disposeTracker);

            CorePerformanceCounters.DocumentModelFramework.SnapshotDisposed();
            // The document reference is released last, after the instance state is cleared.
            disposedSnapshotDocument.DecreaseReferenceCount();
        }

        /// <summary>
        /// Gets the document generation that this snapshot was created from.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if this snapshot has been disposed.</exception>
        /// <exception cref="InvalidSynchronizationContextException">Thrown when accessing this property from the UI thread.</exception>
        internal int Generation
        {
            get
            {
                ValidateSessionOverrides();
                // Locked so the disposed check and the generation read see the same state as
                // Dispose.
                lock (this)
                {
                    if (snapshotDocument == null) throw new InvalidOperationException("Attempt to read a disposed snapshot.");
                    return snapshotDocument.Generation;
                }
            }
        }
    }
}
