using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A base class for undoable nodes.
	/// </summary>
	[NotPersisted]
	[EltenoInternal]
	[Serializable]
	public abstract class UndoableNode : UndoableNodeBase, IUndoableNode, IValiditySpanRestoreTarget
	{
		/// <summary>
		/// Gets the property state of this node.
		/// </summary>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal abstract object GetPropertyStateCore();

		/// <summary>
		/// Sets the property state of this node.
		/// </summary>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal abstract void SetPropertyStateCore(object state);

		#region IValiditySpanRestoreTarget implementation

		/// <summary>
		/// Puts back a span that was queued through AddValiditySpanToRestore while this node was
		/// being detached.
		/// </summary>
		void IValiditySpanRestoreTarget.RestoreValiditySpan(ValiditySpan validitySpan)
		{
			NodeInternals.NodeState.RestoreValiditySpan(validitySpan);
		}

		#endregion

		#region IUndoableNode implementation

		/// <summary>
		/// For internal use only. Use <see cref="UndoableNodeInternals"/> instead.
		/// Direct use of this property is not allowed.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IUndoableNode UndoableNodeInternals { get { return this; } }

		void IUndoableNode.AttachItemToUndoableNode(object item)
		{
			AttachItemToUndoableNode(item);
		}

		void IUndoableNode.DetachItemFromUndoableNode(object item)
		{
			DetachItemFromUndoableNode(item);
		}

		void IUndoableNode.AddUndoableNodeAsOwnerToItem(object item)
		{
			AddUndoableNodeAsOwnerToItem(item);
		}

		void IUndoableNode.RemoveUndoableNodeAsOwnerToItem(object item)
		{
			RemoveUndoableNodeAsOwnerToItem(item);
		}

		#endregion

		private void AttachItemToUndoableNode(object item)
		{
			// Items that are not document nodes, null included, are skipped without error. The
			// same holds for the other three item methods below.
			IDocumentNode documentNode = item as IDocumentNode;
			if (documentNode != null)
			{
				documentNode.AttachToUndoableNode(this);
			}
		}

		private void DetachItemFromUndoableNode(object item)
		{
			IDocumentNode documentNode = item as IDocumentNode;
			if (documentNode != null)
			{
                documentNode.DetachFromUndoableNode(this);
			}
		}

		private void AddUndoableNodeAsOwnerToItem(object item)
		{
			IDocumentNode documentNode = item as IDocumentNode;
			if (documentNode != null)
			{
				documentNode.AddOwner(this);
			}
		}

		private void RemoveUndoableNodeAsOwnerToItem(object item)
		{
			IDocumentNode documentNode = item as IDocumentNode;
			if (documentNode != null)
			{
                documentNode.RemoveOwner(this);
			}
		}

		/// <summary>
		/// Views do not matter for an undoable node, so the flag comes straight from the node
		/// state.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override bool GetChangedCore(bool allViews)
		{
			// Ignore allViews
			return NodeInternals.NodeState.Changed;
		}

		[DoNotUseOutsideAssembly]
		internal override void ClearChangedFlagCore()
		{
			NodeInternals.NodeState.Changed = false;
		}

		internal sealed override object GetPropertyStateCore(bool allViews)
		{
			// we ignore allViews for an undoable node since we are not view-specfic.
			return GetPropertyStateCore();
		}
		
		internal sealed override void SetPropertyStateCore(object state, bool allViews)
		{
			// we ignore allViews for an undoable node since we are not view-specfic.
			SetPropertyStateCore(state);
		}

		[DoNotUseOutsideAssembly]
        internal UndoableNode(PropertyName propertyName)
			: base(propertyName)
		{
		}

		/// <summary>
		/// Creates node states when the nodes go in and out of the document.
		/// </summary>
		/// <param name="internalNodeState"></param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal override NodeState CreateNodeState(InternalNodeState internalNodeState)
		{
			// Only New and Detached are handled. Any other state throws InvalidOperationException
			// naming that state.
			switch (internalNodeState)
			{
				case InternalNodeState.New:
					return new NewUndoableNodeState();
				case InternalNodeState.Detached:
					return new DetachedUndoableNodeState(null);
				default:
					throw new InvalidOperationException("Attempt to create node state for an undoable node for internal node state '{0}'".FormatInvariant(internalNodeState));
			}
		}

		/// <summary>
		/// Creates node state for snapshot nodes.
		/// </summary>
		/// <param name="generation"></param>
		/// <param name="childCount"></param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount)
		{
			// childCount is not used, because the undoable snapshot state records only the
			// generation.
			return new SnapshotUndoableNodeState(generation);
		}

		void IUndoableNode.CreateValiditySpan()
		{
			// Replaces any existing span with a fresh one for attach. This assumes the node
			// currently holds an attached undoable state.
			NodeInternals.NodeState.AsAttachedUndoableNodeState.ValiditySpan = ValiditySpan.CreateForAttach();
		}

		void IUndoableNode.LimitGenerationUsedByRuntimeProperty()
		{
			LimitGenerationUsedByRuntimeProperty();
		}

        private void LimitGenerationUsedByRuntimeProperty()
        {
            NodeInternals.NodeState.LimitGenerationUsedByRuntimeProperty();
        }
  
		/// <summary>
		/// Called when a runtime accessible property has changed. A new validity span is created
		/// and all existing snapshots are dropped. The new validity span starts at the last transaction
		/// on document level or the last command in a macro. The current command will not be part of the new validity span.
		/// </summary>
		[DoNotUseOutsideAssembly]
		void IUndoableNode.CloseCurrentValiditySpanAndDropSnapshots()
		{
			CloseCurrentValiditySpanAndDropSnapshots();
		}

		private void CloseCurrentValiditySpanAndDropSnapshots()
		{
            // Only attached or shared nodes hold a span to close. Nodes that are still being
            // configured or are queued return without change, and any other state fails fast.
            switch (InternalNodeState)
            {
                case InternalNodeState.Configuring:
                case InternalNodeState.EnqueuedToBeAttached:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    // A node that is not attached to an undoable node should never close a validity span in a snapshot.
                    return;
                case InternalNodeState.Attached:
                case InternalNodeState.Shared:
			        ValiditySpan validitySpan = NodeInternals.NodeState.ValiditySpan;
			        // The current span is read first because CloseAndCreateValiditySpan needs it
			        // to produce the successor. Snapshots are dropped once the new span is in
			        // place. The node is then flagged changed, so GetChangedCore reports it until
			        // ClearChangedFlagCore runs.
			        NodeInternals.NodeState.ValiditySpan = ValiditySpan.CloseAndCreateValiditySpan(this, validitySpan);
			        NodeInternals.DropSnapshots();
                    NodeInternals.NodeState.Changed = true;
                    return;
                default:
                    throw FailEarlyHelper.InvalidStateError("close current validity span and drop snapshots", this);
            }
		}

		#region Serialization

		/// <summary>
		/// Secondary constructor. For use in serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected UndoableNode(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize <see cref="Node"/>.
		/// </summary>
		/// <param name="info"><see cref="SerializationInfo"/> to populate with data. </param>
		/// <param name="context"><see cref="StreamingContext"/> that indicates the destination for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the Persistence context is refused; other contexts serialize through the base.
			// When the node has an owner, the owner's class name is added to the message so the
			// type that serialized it can be found.
			if (context.State == StreamingContextStates.Persistence)
			{
				string name = "";
				if (NodeInternals.Owner != null)
				{
					name = " Class '" + NodeInternals.Owner.GetType().FullName + "' implements serialization incorrectly.";
				}
				throw new SerializationException(Localization.Format("Attempting to serialize a Mutable node for Persistence. {0} ", name));
			}
			base.GetObjectData (info, context);
		}

		#endregion

		#region Ownership management
		/// <summary>
		/// Runs depth first. Every child subtree is detached before this node reads its own
		/// validity span and replaces its own state.
		/// </summary>
		internal override void MarkSubtreeIncludingFrozenNodesAsDetachedCore()
		{
			// mark all the children recursively. Even if they don't have Parent perspective. This is because
			// they get their state swapped by this node further down.
			ForEachChild(delegate(Node node)
			{
				node.MarkSubtreeIncludingFrozenNodesAsDetachedCore();
			}, true);

			NodeState nodeState = NodeInternals.NodeState;
			if (nodeState is AttachedNodeState || nodeState is SharedNodeState)
			{
                // Only close the validity span if command transient transaction is present, if not then this is probably an UnloadDocument 
                // request or similar and we don't want to drop snapshots yet.
                TransientTransactionContext ttc = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
                if (ttc != null)
                {
                    // boolean to remember if validity started before current macro or command, in which case it will be
                    // restored when a transaction starts. Changes to two parents might have been done that would end up
                    // in two separate validity spans that needs to be joined.
                    ValiditySpan validitySpan = NodeInternals.NodeState.ValiditySpan;
                    // Only a span that began at a shallower transient transaction nesting than the
                    // current level is queued, with this node as the restore target. A span opened
                    // at or inside the current level is not restored.
                    if (validitySpan.TransientTransactionNesting < ttc.NestingLevel)
                    {
                        // Add the validity actual times to be restored at transient transaction commit
                        ttc.AddValiditySpanToRestore(this, validitySpan);
                    }
                }
			}

			// Must run after the span is read above, because the detached state replaces the state
			// that holds it. Without a transient transaction the span is not queued and is left
			// behind with the old state.
			NodeInternals.NodeState = NodeInternals.NodeState.CreateDetachedNodeState();
		}
		#endregion
	}
}
