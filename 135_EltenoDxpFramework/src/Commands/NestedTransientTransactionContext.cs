/*
 * A transient transaction context for an inner nesting level that owns no snapshot state of its
 * own. The snapshot document, snapshot lookups and streaming property callbacks all go to the
 * outer context it wraps, which may itself be nested, so each request ends up at the outermost
 * context.
 */
using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Node = Elteno.Dxp.Framework.DocumentModel.Node;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class NestedTransientTransactionContext : TransientTransactionContext
    {
        /// <summary>
        /// Required and checked for null in the constructor, because every forwarding member below
        /// depends on it.
        /// </summary>
        private readonly TransientTransactionContext outerTransientTransactionContext;

        public NestedTransientTransactionContext(int currentGenerationNumber, TransientTransactionContext outerTransientTransactionContext, AggregatedTransactionHandleImpl associatedTransactionHandle, int nestingLevel, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
            : base(currentGenerationNumber, associatedTransactionHandle, nestingLevel, threadSafeTransientTransactionContext)
        {
            Robustness.ValidateArgumentNotNull("outerTransientTransactionContext", outerTransientTransactionContext);
            this.outerTransientTransactionContext = outerTransientTransactionContext;
        }

        public override Elteno.Dxp.Framework.DocumentModel.Snapshots.SnapshotDocument TransientSnapshotDocument
        {
            get
            {
                return this.outerTransientTransactionContext.TransientSnapshotDocument;
            }
        }

        /// <summary>
        /// Does nothing because callbacks added at this level were queued on the outer context and
        /// run when that context completes.
        /// </summary>
        public override void OnTransientTransactionCompleted()
        {
        }

        public override void AddStreamingPropertyCallback(Action callback)
        {
            this.outerTransientTransactionContext.AddStreamingPropertyCallback(callback);
        }

        /// <summary>
        /// Returns the outer context, which unwinds one nesting level; the outermost context
        /// returns null instead.
        /// </summary>
        public override TransientTransactionContext Release()
        {
            return this.outerTransientTransactionContext;
        }

        /// <summary>
        /// Nodes are looked up in the outer context's capture, so an inner level sees the same
        /// starting snapshots.
        /// </summary>
        public override bool TryGetTransientSnapshot(Node node, out Node snapshotNode)
        {
            return this.outerTransientTransactionContext.TryGetTransientSnapshot(node, out snapshotNode);
        }
    }
}
