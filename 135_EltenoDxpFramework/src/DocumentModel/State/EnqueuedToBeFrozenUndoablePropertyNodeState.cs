/*
 * Queued-to-freeze state for an undoable property. It copies the value and the trigger manager
 * from the previous state when built, then passes itself as the source to the frozen or detached
 * property state it creates.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeFrozenUndoablePropertyNodeState<T> : EnqueuedToBeFrozenUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		public EnqueuedToBeFrozenUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
			: base(owner)
		{
			// previousState must not be null, since both fields are read from it.
			this.Value = previousState.Value;
			this.MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
		}

		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			get { return mutablePropertyTriggerManager; }
			set { mutablePropertyTriggerManager = value; }
		}

		public T Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public override NodeState CreateDetachedNodeState()
		{
			// Passing this works because this type implements IUndoablePropertyNodeState<T>, so
			// the new state reads Value and MutablePropertyTriggerManager from it.
			return new DetachedUndoablePropertyNodeState<T>(this.Owner, this);
		}

		public override NodeState CreateFrozenNodeState()
		{
			return new FrozenUndoablePropertyNodeState<T>(this.Owner, this);
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			return this.GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
		}

		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;
	}
}
