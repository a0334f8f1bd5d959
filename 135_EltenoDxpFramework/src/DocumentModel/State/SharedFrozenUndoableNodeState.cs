/*
 * Shared frozen state for undoable nodes. Its detached state takes the current owner, which may be
 * a session override. CreateFrozenNodeState passes this state itself, so the frozen state takes
 * the master document owner instead; the factory argument is not used.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class SharedFrozenUndoableNodeState : SharedFrozenNodeState
	{
		public SharedFrozenUndoableNodeState(FrozenUndoableNodeState frozenUndoableNodeState)
			: base(frozenUndoableNodeState)
		{
		}

		public override Type NodeType
		{
			get { return typeof(Elteno.Dxp.Framework.DocumentModel.UndoableNode); }
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableNodeState(this.Owner);
		}

		public override NodeState CreateFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new FrozenUndoableNodeState(this);
		}

		/// <summary>
		/// The empty override makes this call do nothing for shared frozen undoable nodes.
		/// </summary>
		public override void LimitGenerationUsedByRuntimeProperty() { }
	}
}
