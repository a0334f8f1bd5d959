/*
 * Keeps a frozen property node's value and trigger manager as master-document data shared by all
 * sessions, while each session's reads and writes go through SessionOverrides.CurrentOverrides,
 * keyed by this instance. The constructor copies the value from the previous frozen state and gets
 * the trigger manager from the shared component factory, which hands it back through a callback.
 * The Value and MutablePropertyTriggerManager getters return the current session's override when
 * there is one and otherwise the master field. Their setters only ever write overrides.
 * RemoveSessionOverrides clears what the current session added, so the next read falls back to the
 * master data.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;



namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedFrozenUndoablePropertyNodeState<T> : SharedFrozenUndoableNodeState, IUndoablePropertyNodeState<T>
	{
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        private readonly T value;



        public SharedFrozenUndoablePropertyNodeState(FrozenUndoablePropertyNodeState<T> previousState, SharedComponentFactory sharedComponentFactory) : base(previousState)
        {
            value = previousState.Value;

			// The factory supplies the trigger manager through a callback instead of a return
			// value, so the field holds whatever the callback last assigned; inside the lambda,
			// `value` is the parameter, not the field.
			sharedComponentFactory.Get(previousState.MutablePropertyTriggerManager, value => mutablePropertyTriggerManager = value);
        }



        /// <summary>
        /// Ignores session overrides and always returns the value captured at construction.
        /// </summary>
        public T MasterDocumentValue
        {
            get { return value; }
        }



		public MutablePropertyTriggerManager<T> MasterDocumentMutablePropertyTriggerManager
		{
			get { return mutablePropertyTriggerManager; }
		}



		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
            get
            {
                MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;

                if (SessionOverrides.CurrentOverrides.TryGetTriggerManager(this, out mutablePropertyTriggerManager))
                {
                    return mutablePropertyTriggerManager;
                }
                return this.mutablePropertyTriggerManager;
            }
			set
			{
                SessionOverrides.CurrentOverrides.SetTriggerManager(this, value);
			}
		}



		public T Value
		{
            get
            {
                T value;

                if (SessionOverrides.CurrentOverrides.TryGetValue(this, out value))
                {
                    return value;
                }
                return this.value;
            }
			set
			{
                // The shared field is never changed here; the new value is visible only in the
                // current session, through its overrides.
                SessionOverrides.CurrentOverrides.SetValue(this, value);
			}
		}



        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoablePropertyNodeState<T>(Owner, this);
        }



        public override NodeState CreateFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new FrozenUndoablePropertyNodeState<T>(this, sharedComponentFactory);
		}



		public override void RemoveSessionOverrides()
		{
			base.RemoveSessionOverrides();
			SessionOverrides.CurrentOverrides.RemoveValue(this);
			// With no shared trigger manager, any manager in use lives as a per-session override
			// and that entry is dropped; otherwise the shared manager is asked to clear its own
			// session data.
			if (this.mutablePropertyTriggerManager == null)
			{
				SessionOverrides.CurrentOverrides.RemoveTriggerManager(this);
			}
			else
			{
				((ISharedComponent)this.mutablePropertyTriggerManager).RemoveSessionOverrides();
			}
		}



        public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
        {
            return GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
        }
	}
}
