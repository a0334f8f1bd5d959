using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Encapsulated implementation for an <see cref="RuntimeAttachedUndoableNode"/> that can be rolled back.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RuntimeAttachedUndoableNodeState : RuntimeAttachedNodeState
	{
		/// <inheritdoc/>
		public RuntimeAttachedUndoableNodeState(IDocumentNodeOwner owner) : base(owner)
		{
		}

		/// <inheritdoc/>
		public RuntimeAttachedUndoableNodeState(SharedRuntimeAttachedUndoableNodeState sharedRuntimeAttachedUndoableNodeState, SharedComponentFactory sharedComponentFactory) : base(sharedRuntimeAttachedUndoableNodeState, sharedComponentFactory)
		{
		}

		/// <summary>
		/// Gets the public type of the encapsulated node.
		/// </summary>
		public override Type NodeType
		{
			// Reports the public UndoableNode type, not this runtime-attached class.
			get { return typeof(UndoableNode); }
		}

		/// <summary>
		/// Returns a new <see cref="DisposedUndoableNodeState"/> instance.
		/// </summary>
		public override NodeState CreateDisposedNodeState()
		{
			// The disposed state is the undoable kind, matching the type reported above.
			return DisposedUndoableNodeState.Create();
		}

		/// <inheritdoc/>
		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// The shared copy is built from this state and the same factory. The second
			// constructor takes such a shared state back, so a node state can be turned into its
			// shared form and back.
			return new SharedRuntimeAttachedUndoableNodeState(this, sharedComponentFactory);
		}

		/// <summary>
		/// Does nothing, that method is for the <see cref="RuntimeAttachedRemovableNodeState"/>.
		/// </summary>
		public override void LimitGenerationUsedByRuntimeProperty()
		{
		}
	}
}
