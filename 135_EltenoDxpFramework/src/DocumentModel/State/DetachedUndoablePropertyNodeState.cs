/*
 * Detached state of an undoable property, holding its value and trigger manager between
 * transitions. The constructor that takes a previous state copies both from it. Each factory here
 * passes this object as the previous state, so value and manager travel from state to state.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DetachedUndoablePropertyNodeState<T> : DetachedUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;

		/// <summary>
		/// Leaves the value at default(T) and the trigger manager null, for use when no earlier
		/// state exists.
		/// </summary>
		public DetachedUndoablePropertyNodeState()
			: base(null)
		{
		}

		public DetachedUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
			: base(owner)
		{
			Value = previousState.Value;
			MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
		}

		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			get { return mutablePropertyTriggerManager; }
			set { mutablePropertyTriggerManager = value; }
		}

		public T Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public override NodeState CreateDisposedNodeState()
		{
			return DisposedUndoablePropertyNodeState<T>.Create();
		}

		public override NodeState CreateEnqueuedToBeAttachedNodeState()
		{
			return new EnqueuedToBeAttachedUndoablePropertyNodeState<T>(Owner, this);
		}

		public override NodeState CreateEnqueuedToBeFrozenNodeState()
		{
			return new EnqueuedToBeFrozenUndoablePropertyNodeState<T>(Owner, this);
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoablePropertyNodeState<T>(Owner, this);
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			// Uses the same helper as the enqueued property state, so both build the listener the
			// same way.
			return this.GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
		}
	}
}
