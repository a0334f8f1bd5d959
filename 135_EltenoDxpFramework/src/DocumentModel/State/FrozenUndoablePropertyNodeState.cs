namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class FrozenUndoablePropertyNodeState<T> : FrozenUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="owner">The document node owner</param>
		/// <param name="previousState">The state to clone</param>
		public FrozenUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
			: base(owner)
		{
			this.Value = previousState.Value;
			// The trigger manager is shared by reference with the previous state, not cloned.
			this.MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
		}

		/// <summary>
		/// Uses the master document value rather than a session value. The trigger manager is set
		/// through the factory callback, so it may stay null until the factory invokes it.
		/// </summary>
		public FrozenUndoablePropertyNodeState(SharedFrozenUndoablePropertyNodeState<T> previousState, SharedComponentFactory sharedComponentFactory)
			: base(previousState)
		{
			this.value = previousState.MasterDocumentValue;
			sharedComponentFactory.Get(previousState.MasterDocumentMutablePropertyTriggerManager, value => this.mutablePropertyTriggerManager = value);
		}

		/// <summary>
		/// Gets or sets the value of the mutable property trigger manager.
		/// </summary>
		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			get { return mutablePropertyTriggerManager; }
			set { mutablePropertyTriggerManager = value; }
		}

		/// <summary>
		/// Gets or sets the value of the property that is represented by this state instance.
		/// </summary>
		public T Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoablePropertyNodeState<T>(this.Owner, this);
		}

		public override NodeState CreateSharedFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// The factory lets the shared state use the shared copy of the trigger manager.
			return new SharedFrozenUndoablePropertyNodeState<T>(this, sharedComponentFactory);
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			return this.GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
		}

		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;
	}
}
