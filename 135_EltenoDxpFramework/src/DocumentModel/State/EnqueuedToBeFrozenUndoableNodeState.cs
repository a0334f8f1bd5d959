/*
 * Queued-to-freeze state for undoable nodes: it reports UndoableNode as its node type and makes
 * the undoable kinds of frozen and detached state, each given the current owner.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeFrozenUndoableNodeState : EnqueuedToBeFrozenNodeState
	{
		public EnqueuedToBeFrozenUndoableNodeState(IDocumentNodeOwner owner)
			: base(owner)
		{
		}

		public override Type NodeType
		{
			get { return typeof(Elteno.Dxp.Framework.DocumentModel.UndoableNode); }
		}

		public override NodeState CreateFrozenNodeState()
		{
			return new FrozenUndoableNodeState(this.Owner);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableNodeState(this.Owner);
		}
	}
}
