/*
 * Shared form of a runtime-attached undoable property node. It holds a value, a mutable property
 * trigger manager and a keyed-collection listener. Disposal yields a
 * DisposedUndoablePropertyNodeState, and CreateRuntimeAttachedNodeState converts it back to the
 * runtime-attached form.
 */
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// The constructor copies the value and the trigger manager from the source state, as the
	/// cross-reference variant does; the listener starts at default. Setters write straight to
	/// shared fields with no per-session override.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedRuntimeAttachedUndoablePropertyNodeState<T> : SharedRuntimeAttachedUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		/// <summary>
		/// Only written through the write-only KeyedCollectionListener property and only read by
		/// GetKeyedCollectionListener.
		/// </summary>
		private IKeyedCollectionEntry<T> keyedCollectionListener;
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;



		public SharedRuntimeAttachedUndoablePropertyNodeState(RuntimeAttachedUndoablePropertyNodeState<T> runtimeAttachedUndoablePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(runtimeAttachedUndoablePropertyNodeState, sharedComponentFactory)
		{
			// The trigger manager arrives through the factory callback.
			sharedComponentFactory.Get(runtimeAttachedUndoablePropertyNodeState.MutablePropertyTriggerManager, value => mutablePropertyTriggerManager = value);
			this.value = runtimeAttachedUndoablePropertyNodeState.Value;
		}



		public IKeyedCollectionEntry<T> KeyedCollectionListener
		{
			set { keyedCollectionListener = value; }
		}


		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
            get { return mutablePropertyTriggerManager; }
            // Replacing the manager here affects every session, since the field is not
            // session-specific.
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



		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			// The argument is ignored; the result is null until KeyedCollectionListener has been
			// set.
			return keyedCollectionListener;
		}
	}
}
