/*
 * Holds a property value inside a read-only snapshot node. The value is read and assigned as a
 * plain field, and any request for mutable property triggers or keyed collection listeners throws
 * with the node's state in the message. The state can also be turned into its shared snapshot form
 * and rebuilt from it.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SnapshotUndoablePropertyNodeState<T> : SnapshotUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		public SnapshotUndoablePropertyNodeState(int generation)
			: base(generation)
		{
		}

		/// <summary>
		/// Rebuilds a per-session state from the shared form by taking over the shared state's
		/// value; the base constructor gets the same factory for the rest of the node state.
		/// </summary>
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

		/// <summary>
		/// A snapshot is read only, so it holds no mutable property triggers.
		/// </summary>
		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			get { throw ExceptionHelper.InvalidOperation("Attempt to get MutablePropertyTriggerManager from node in state {0}.", InternalNodeState); }
			set { throw ExceptionHelper.InvalidOperation("Attempt to set MutablePropertyTriggerManager from node in state {0}.", InternalNodeState); }
		}

		/// <summary>
		/// A snapshot is read only, so no keyed collection listens to its value.
		/// </summary>
		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to get keyed collection listener from node in state {0}.", InternalNodeState);
		}

		/// <summary>
		/// Produces the shared form that the second constructor accepts, so a value can pass from
		/// this state to a shared one and back.
		/// </summary>
		public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedSnapshotUndoablePropertyNodeState<T>(this, sharedComponentFactory);
		}

		private T value;
	}
}
