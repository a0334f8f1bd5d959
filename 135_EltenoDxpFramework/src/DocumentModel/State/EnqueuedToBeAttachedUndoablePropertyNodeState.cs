/*
 * Queued state of an undoable property that copies the value and trigger manager from the previous
 * state. When it becomes attached or detached it passes itself on as the previous state, so both
 * values carry through the transition.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeAttachedUndoablePropertyNodeState<T> : EnqueuedToBeAttachedUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;

		/// <summary>
		/// previousState must not be null, since both members are read from it immediately.
		/// </summary>
		public EnqueuedToBeAttachedUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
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

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoablePropertyNodeState<T>(Owner, this);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoablePropertyNodeState<T>(Owner, this);
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			// Uses the same helper as the detached property state to build the listener.
			return this.GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
		}
	}
}
