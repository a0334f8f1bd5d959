using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Per-view-independent undoable property state held in a snapshot; the value is copied from
	/// the shared state when a session builds its own copy.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SnapshotUndoablePropertyNodeState<T> : SnapshotUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		public SnapshotUndoablePropertyNodeState(int generation)
			: base(generation)
		{
		}

		public SnapshotUndoablePropertyNodeState(SharedSnapshotUndoablePropertyNodeState<T> sharedSnapshotUndoablePropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(sharedSnapshotUndoablePropertyNodeState, sharedComponentFactory)
		{
			value = sharedSnapshotUndoablePropertyNodeState.Value;
		}

		public T Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedSnapshotUndoablePropertyNodeState<T>(this, sharedComponentFactory);
		}

		private T value;
	}
}
