/*
 * Queued state for undoable nodes that reports UndoableNode as its node type, moves to the
 * undoable attached or detached states and accepts LimitGenerationUsedByRuntimeProperty as a
 * no-op.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeAttachedUndoableNodeState : EnqueuedToBeAttachedNodeState
	{
		public EnqueuedToBeAttachedUndoableNodeState(IDocumentNodeOwner owner)
			: base(owner)
		{
		}

		public override Type NodeType => typeof(UndoableNode);

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableNodeState(Owner);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableNodeState(Owner);
		}

		public override void LimitGenerationUsedByRuntimeProperty()
		{
		}
	}
}
