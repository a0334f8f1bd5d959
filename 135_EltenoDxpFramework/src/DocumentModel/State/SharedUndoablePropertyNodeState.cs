/*
 * Extends the shared undoable node state with a property value and a mutable trigger manager, and
 * reads both the same way: a session override from SessionOverrides.CurrentOverrides wins,
 * otherwise the master-document copy is returned. Setters write only the session overrides.
 * RemoveSessionOverrides clears this session's entries, so later reads fall back to the master
 * copies.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;

    [DoNotUseOutsideAssembly]
    internal class SharedUndoablePropertyNodeState<T> : SharedUndoableNodeState, IUndoablePropertyNodeState<T>
    {
        private readonly T value;
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;

        public SharedUndoablePropertyNodeState(AttachedUndoablePropertyNodeState<T> attachedUndoablePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(attachedUndoablePropertyNodeState, sharedComponentFactory)
        {
            // The value is copied straight from the attached state, whereas the trigger manager
            // goes through the factory callback to obtain its shared counterpart.
            value = attachedUndoablePropertyNodeState.Value;
            sharedComponentFactory.Get(attachedUndoablePropertyNodeState.MutablePropertyTriggerManager, delegate(MutablePropertyTriggerManager<T> value)
            {
                mutablePropertyTriggerManager = value;
            });
        }

        public MutablePropertyTriggerManager<T> MasterDocumentMutablePropertyTriggerManager
        {
            get { return mutablePropertyTriggerManager; }
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get
            {
                if (SessionOverrides.CurrentOverrides.TryGetTriggerManager<MutablePropertyTriggerManager<T>>(this, out var overriddenManager))
                {
                    return overriddenManager;
                }
                return mutablePropertyTriggerManager;
            }

            set => SessionOverrides.CurrentOverrides.SetTriggerManager(this, value);
        }

        public T MasterDocumentValue
        {
            get { return value; }
        }

        public T Value
        {
            get
            {
                if (SessionOverrides.CurrentOverrides.TryGetValue<T>(this, out var overriddenValue))
                {
                    return overriddenValue;
                }

                return value;
            }

            set => SessionOverrides.CurrentOverrides.SetValue(this, value);
        }
        
        public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
            return new AttachedUndoablePropertyNodeState<T>(this, sharedComponentFactory);
        }

        public override NodeState CreateDetachedNodeState()
        {
            // Unlike the base class, the detached state receives this instance as well as the
            // owner.
            return new DetachedUndoablePropertyNodeState<T>(Owner, this);
        }

        public override void RemoveSessionOverrides()
        {
            // Base entries are cleared first, then this node's value override.
            base.RemoveSessionOverrides();

            SessionOverrides.CurrentOverrides.RemoveValue(this);

            // With a master trigger manager present, clearing is delegated to it as a shared
            // component; only when it is null is the trigger manager entry keyed by this node
            // removed here.
            if (mutablePropertyTriggerManager != null)
            {
                ((ISharedComponent)mutablePropertyTriggerManager).RemoveSessionOverrides();
            }
            else
            {
                SessionOverrides.CurrentOverrides.RemoveTriggerManager(this);
            }
        }

        public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
        {
            return this.GetKeyedCollectionListenerForUndobaleProperty<T>(undoableProperty);
        }
    }
}
