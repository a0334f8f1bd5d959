/*
 * Frozen state for undoable nodes: it reports UndoableNode as its type and creates the undoable
 * kinds of detached and shared frozen state. It can be built from an owner or from a shared
 * undoable state.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;

	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class FrozenUndoableNodeState : FrozenNodeState
	{
		public FrozenUndoableNodeState(IDocumentNodeOwner owner)
			: base(owner)
		{
		}

		public FrozenUndoableNodeState(SharedFrozenUndoableNodeState sharedFrozenUndoableNodeState)
			: base(sharedFrozenUndoableNodeState)
		{
		}

		public override Type NodeType
		{
			get { return typeof(UndoableNode); }
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableNodeState(this.Owner);
		}

		public override NodeState CreateSharedFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedFrozenUndoableNodeState(this);
		}

		/// <summary>
		/// The empty override makes this call do nothing for frozen undoable nodes.
		/// </summary>
		public override void LimitGenerationUsedByRuntimeProperty() { }
	}
}
