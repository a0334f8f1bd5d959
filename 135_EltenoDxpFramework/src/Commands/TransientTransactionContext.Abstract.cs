using System;
using System.Collections.Generic;

using log4net;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Represents the context for a single transient transaction in a worker thread.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class TransientTransactionContext {
        /// <summary>
        /// Identifies the aggregated transaction this context belongs to; it is compared by
        /// reference in IsAssociatedWith and is never null after construction.
        /// </summary>
        readonly AggregatedTransactionHandleImpl associatedTransactionHandle;
        readonly int startedInGeneration;
        readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;
        /// <summary>
        /// Kept in insertion order, so RestoreValiditySpans applies spans in the order they were
        /// added, and the same target may appear more than once.
        /// </summary>
        readonly List<KeyValuePair<IValiditySpanRestoreTarget, ValiditySpan>> validitySpansToRestore;
        /// <summary>
        /// Maps each multiplexor to the first read-in-live state recorded for it; later records for
        /// the same multiplexor are ignored.
        /// </summary>
        readonly Dictionary<IRuntimePropertyMultiplexor, bool> runtimePropertyMultiplexorStateDictionary;
        readonly int nestingLevel;

        /// <summary>
        /// Gets the document, passed to the transient transaction processing if any, otherwise an empty document snapshot.
        /// </summary>
        public abstract SnapshotDocument TransientSnapshotDocument { get; }

        /// <summary>
        /// Restores the context to the closest lower level context and deconstructs the current context.
        /// </summary>
        /// <remarks>
        /// Deconstruction will be made on the worker thread executor. Thus, the document will not be modified.
        /// </remarks>
        public abstract TransientTransactionContext Release();

        /// <summary>
        /// Called when the transient transaction completes.
        /// </summary>
        public abstract void OnTransientTransactionCompleted();

        /// <summary>
        /// Adds scheduled callback that waits to do something until back in live mode.
        /// </summary>
        /// <param name="callback">The callback method.</param>
        public abstract void AddStreamingPropertyCallback(Action callback);

        /// <summary>
        /// Gets the snapshot node for the specified node, if a snapshot is connected to the 
        /// specified node.
        /// </summary>
        public abstract bool TryGetTransientSnapshot(Node node, out Node snapshotNode);

        /// <summary>
        /// The generation number is captured once at construction; nested contexts are created one
        /// nesting level deeper than their parent.
        /// </summary>
        protected TransientTransactionContext(int currentGenerationNumber,
            AggregatedTransactionHandleImpl associatedTransactionHandle, int nestingLevel,
            ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext) {
            // A null handle throws here, so every context is tied to exactly one aggregated
            // transaction.
            Robustness.ValidateArgumentNotNull("associatedTransactionHandle", associatedTransactionHandle);
            this.associatedTransactionHandle = associatedTransactionHandle;
            startedInGeneration = currentGenerationNumber;
            this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
            validitySpansToRestore =
                new List<KeyValuePair<IValiditySpanRestoreTarget, ValiditySpan>>();
            this.nestingLevel = nestingLevel;
            runtimePropertyMultiplexorStateDictionary = new Dictionary<IRuntimePropertyMultiplexor, bool>();
        }

        public int NestingLevel {
            get { return nestingLevel; }
        }

        public ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext {
            get { return threadSafeTransientTransactionContext; }
        }

        /// <summary>
        /// Hands every recorded span back to its target in insertion order. Nothing is removed, so
        /// calling this twice restores twice.
        /// </summary>
        public void RestoreValiditySpans() {
            foreach (var pair in validitySpansToRestore) {
                IValiditySpanRestoreTarget target = pair.Key;
                ValiditySpan validitySpan = pair.Value;
                target.RestoreValiditySpan(validitySpan);
            }
        }

        /// <summary>
        /// Hands each multiplexor back the state recorded first for it. Dictionary enumeration
        /// order is not defined, so targets must not depend on restore order.
        /// </summary>
        public void RestoreMultiplexorState() {
            foreach (var pair in runtimePropertyMultiplexorStateDictionary) {
                IRuntimePropertyMultiplexor target = pair.Key;
                bool readInLive = pair.Value;
                target.RestoreState(readInLive);
            }
        }

        /// <summary>
        /// Besides recording the span, maps it to the history generation current at this moment in
        /// the shared thread-safe context. A span added twice keeps the later generation.
        /// </summary>
        public void AddValiditySpanToRestore(IValiditySpanRestoreTarget restoreTarget, ValiditySpan validitySpan) {
            validitySpansToRestore.Add(new KeyValuePair<IValiditySpanRestoreTarget, ValiditySpan>(restoreTarget, validitySpan));
            // Requires that session overrides supply a command history on the calling thread.
            CommandHistory commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
            ThreadSafeTransientTransactionContext.
                UndoablePropertyTransientTransactionHoleMapping[validitySpan] =
                commandHistory.CurrentGenerationNumber;
        }

        /// <summary>
        /// Throws only when the handle is the one this context was started for; committing any
        /// other transaction passes.
        /// </summary>
        public void ValidateNotCommittingAssociatedTransaction(AggregatedTransactionHandleImpl handle) {
            if (!IsAssociatedWith(handle)) {
                return;
            }
            throw ExceptionHelper.InvalidOperation("Attempt to commit a transient transaction.");
        }

        internal void AddRuntimePropertyMultiplexorState(IRuntimePropertyMultiplexor runtimePropertyMultiplexor,
                                                         bool readInLive) {
            // The first recorded state wins, so restoring puts back the state from before the
            // first change rather than an intermediate one.
            if (!runtimePropertyMultiplexorStateDictionary.ContainsKey(runtimePropertyMultiplexor)) {
                runtimePropertyMultiplexorStateDictionary.Add(runtimePropertyMultiplexor, readInLive);
            }
        }

        internal bool IsAssociatedWith(AggregatedTransactionHandleImpl handle) {
            return associatedTransactionHandle == handle;
        }

        public virtual void RestoreDocumentState() {
        }

        /// <summary>
        /// Both the nested context and its thread-safe counterpart are stamped with the same
        /// current generation number, so their generations stay in step.
        /// </summary>
        public TransientTransactionContext CreateNested(CommandHistory commandHistory,
            AggregatedTransactionHandleImpl aggregatedTransactionHandle) {
            int currentGenerationNumber = commandHistory.CurrentGenerationNumber;
            ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext =
                this.threadSafeTransientTransactionContext.CreateNested(currentGenerationNumber);
            return new NestedTransientTransactionContext(currentGenerationNumber, this, aggregatedTransactionHandle,
                nestingLevel + 1, threadSafeTransientTransactionContext);
        }
    }
}
