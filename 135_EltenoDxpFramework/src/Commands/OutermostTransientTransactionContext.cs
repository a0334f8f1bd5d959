/*
 * The first level of a transient transaction. When created, it captures the current snapshot of
 * every non-frozen node under the document root, along with which document nodes are new and which
 * undoable nodes are changed, so that later lookups and RestoreDocumentState can refer back to
 * that starting state. Create is the entry point; it obtains a snapshot document and takes a
 * reference on it, which Release gives back. Streaming property callbacks from this level and from
 * nested levels are collected here and run once when the transaction completes.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Node = Elteno.Dxp.Framework.DocumentModel.Node;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class OutermostTransientTransactionContext : TransientTransactionContext
    {
        private readonly Node rootNode;
        /// <summary>
        /// Maps each node found at construction to its snapshot at that moment; nodes that were
        /// frozen then, or were added later, have no entry.
        /// </summary>
        private readonly Dictionary<Node, Node> transientSnapshotDictionary;

        /// <summary>
        /// Starting values of the Changed and New flags, stored as set membership so that
        /// RestoreDocumentState can reset them.
        /// </summary>
        private readonly HashSet<IUndoableNode> documentStateChangedNodes = new HashSet<IUndoableNode>();
        private readonly HashSet<DocumentNode> documentStateNewNodes = new HashSet<DocumentNode>();
        private readonly SnapshotDocument transientSnapshotDocument;
        /// <summary>
        /// Set to null once the callbacks have run, so callbacks must be added before completion.
        /// </summary>
        private List<Action> streamingPropertyCallbacks;

        /// <summary>
        /// Builds the thread-safe companion with no outer context and nesting level 1, matching the
        /// level passed to the base constructor.
        /// </summary>
        public static OutermostTransientTransactionContext Create(CommandHistory commandHistory, DocumentNode node,
                                                                  AggregatedTransactionHandleImpl associatedTransactionHandle)
        {
            int currentGenerationNumber = commandHistory.CurrentGenerationNumber;
            ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext = new ThreadSafeTransientTransactionContext(
                commandHistory.TransientTransactionContextManager, currentGenerationNumber, null, 1);

            Node rootNode = node.GetRoot();
            SnapshotDocument transientSnapshotDocument = commandHistory.SnapshotDocumentManager.CreateSnapshotDocument(rootNode, commandHistory);
            // Balanced by the decrease in Release.
            transientSnapshotDocument.IncreaseReferenceCount();

            return new OutermostTransientTransactionContext(currentGenerationNumber, rootNode, associatedTransactionHandle, transientSnapshotDocument, threadSafeTransientTransactionContext);
        }

        private OutermostTransientTransactionContext(int currentGenerationNumber, Node rootNode, AggregatedTransactionHandleImpl associatedTransactionHandle, SnapshotDocument transientSnapshotDocument, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
            : base(currentGenerationNumber, associatedTransactionHandle, 1, threadSafeTransientTransactionContext)
        {
            this.rootNode = rootNode;

            this.transientSnapshotDictionary = new Dictionary<Node, Node>();

            this.transientSnapshotDocument = transientSnapshotDocument;

            this.streamingPropertyCallbacks = new List<Action>();

            rootNode.ForEachNonFrozenNodeInSubTree(
                node =>
                    {
                        // Dictionary.Add throws if the traversal yields the same node twice.
                        this.transientSnapshotDictionary.Add(node, node.NodeInternals.CurrentSnapshot);
                        DocumentNode documentNode = node as DocumentNode;
                        if (documentNode != null)
                        {
                            if (documentNode.New)
                            {
                                this.documentStateNewNodes.Add(documentNode);
                            }
                        }

                        IUndoableNode undoableNode = node as IUndoableNode;
                        if (undoableNode != null)
                        {
                            if (undoableNode.GetChanged(false))
                            {
                                this.documentStateChangedNodes.Add(undoableNode);
                            }
                        }
                    });
        }

        public override SnapshotDocument TransientSnapshotDocument
        {
            get
            {
                return this.transientSnapshotDocument;
            }
        }

        /// <summary>
        /// Runs the callbacks in the order they were added; a second call would fail because the
        /// list is null by then.
        /// </summary>
        public override void OnTransientTransactionCompleted()
        {
            foreach (Action callback in this.streamingPropertyCallbacks)
            {
                callback();
            }
            this.streamingPropertyCallbacks = null;
        }

        public override void AddStreamingPropertyCallback(Action callback)
        {
            this.streamingPropertyCallbacks.Add(callback);
        }

        /// <summary>
        /// Returns null because there is no outer context to fall back to.
        /// </summary>
        public override TransientTransactionContext Release()
        {
            this.transientSnapshotDocument.DecreaseReferenceCount();
            return null;
        }

        /// <summary>
        /// Sets each attached node's New and Changed flags back to whether it was in the recorded
        /// sets. For example, a node that was new at the start but whose flag was cleared during
        /// the transaction becomes new again, and an attached node missing from the set gets false.
        /// Nodes that are not attached are skipped.
        /// </summary>
        public override void RestoreDocumentState()
        {
            this.rootNode.ForEachNonFrozenNodeInSubTree(
                node =>
                {
                    DocumentNode documentNode = node as DocumentNode;
                    if (documentNode != null)
                    {
                        if (documentNode.InternalNodeState == InternalNodeState.Attached)
                        {
                            documentNode.NodeInternals.NodeState.AsAttachedDocumentNodeState.New = this.documentStateNewNodes.Contains(documentNode);
                        }
                    }

                    IUndoableNode undoableNode = node as IUndoableNode;
                    if (undoableNode != null)
                    {
                        if (undoableNode.InternalNodeState == InternalNodeState.Attached)
                        {
                            undoableNode.NodeState.AsAttachedUndoableNodeState.Changed = this.documentStateChangedNodes.Contains(undoableNode);
                        }
                    }
                });
        }

        /// <summary>
        /// Returns false for any node not captured at construction.
        /// </summary>
        public override bool TryGetTransientSnapshot(Node node, out Node snapshotNode)
        {
            return this.transientSnapshotDictionary.TryGetValue(node, out snapshotNode);
        }
    }
}
