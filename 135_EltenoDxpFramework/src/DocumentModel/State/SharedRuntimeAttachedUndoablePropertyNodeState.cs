using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Unlike the cross-reference variant, the constructor copies nothing from the source state.
	/// Value, trigger manager and listener start at default, and setters write straight to shared
	/// fields with no per-session override.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedRuntimeAttachedUndoablePropertyNodeState<T> : SharedRuntimeAttachedUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		private IKeyedCollectionEntry<T> keyedCollectionListener;
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;



		public SharedRuntimeAttachedUndoablePropertyNodeState(RuntimeAttachedUndoablePropertyNodeState<T> runtimeAttachedUndoablePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(runtimeAttachedUndoablePropertyNodeState, sharedComponentFactory)
		{
		}



		public IKeyedCollectionEntry<T> KeyedCollectionListener
		{
			set { keyedCollectionListener = value; }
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



		public override NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new RuntimeAttachedUndoablePropertyNodeState<T>(this, sharedComponentFactory);
		}



		/// <summary>
		/// The argument is ignored. Only the listener set through KeyedCollectionListener is
		/// returned, which is null until it is set.
		/// </summary>
		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			return keyedCollectionListener;
		}
	}
}
