/*
 * Detached state for undoable nodes: it keeps the base owner handling, reports UndoableNode as its
 * node type and moves only to the undoable versions of the next states.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DetachedUndoableNodeState : DetachedNodeState
	{
		public DetachedUndoableNodeState(IDocumentNodeOwner owner)
			: base(owner)
		{
		}

		public override Type NodeType => typeof(UndoableNode);

		public override NodeState CreateEnqueuedToBeAttachedNodeState()
		{
			return new EnqueuedToBeAttachedUndoableNodeState(Owner);
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableNodeState(Owner);
		}

		public override NodeState CreateEnqueuedToBeFrozenNodeState()
		{
			return new EnqueuedToBeFrozenUndoableNodeState(Owner);
		}

		public override NodeState CreateDisposedNodeState()
		{
			return DisposedUndoableNodeState.Create();
		}

		/// <summary>
		/// Left empty so the call succeeds while detached; the disposed undoable state throws here
		/// instead.
		/// </summary>
		public override void LimitGenerationUsedByRuntimeProperty()
		{
		}
	}
}
