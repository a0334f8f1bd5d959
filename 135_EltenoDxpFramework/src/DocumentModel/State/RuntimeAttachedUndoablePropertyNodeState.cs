/*
 * Keeps the value and trigger manager of a typed undoable property while its node is attached at
 * runtime, and turns it into a shared or disposed state on request. One constructor copies both
 * from any previous property state; the other copies the value from a shared state and asks the
 * SharedComponentFactory to resolve the trigger manager.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssembly]
    internal class RuntimeAttachedUndoablePropertyNodeState<T> : RuntimeAttachedUndoableNodeState, IUndoablePropertyNodeState<T>
    {
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        private T value;

        public RuntimeAttachedUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
            : base(owner)
        {
            // Both are taken from the previous state as they stand; the manager is assigned
            // directly, with no factory conversion.
            Value = previousState.Value;
            this.MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
        }

        /// <summary>
        /// Copies the shared state's value; the trigger manager is resolved through the factory
        /// callback and stays null until then.
        /// </summary>
        public RuntimeAttachedUndoablePropertyNodeState(SharedRuntimeAttachedUndoablePropertyNodeState<T> sharedRuntimeAttachedUndoablePropertyNodeState, SharedComponentFactory sharedComponentFactory)
            : base(sharedRuntimeAttachedUndoablePropertyNodeState, sharedComponentFactory)
        {
            sharedComponentFactory.Get(sharedRuntimeAttachedUndoablePropertyNodeState.MutablePropertyTriggerManager, delegate(MutablePropertyTriggerManager<T> value) { this.mutablePropertyTriggerManager = value; });
            this.value = sharedRuntimeAttachedUndoablePropertyNodeState.Value;
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { return this.mutablePropertyTriggerManager; }
            set { this.mutablePropertyTriggerManager = value; }
        }

        public T Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override NodeState CreateDisposedNodeState()
        {
            // The disposed state comes from a parameterless Create, so it carries neither the
            // value nor the manager.
            return DisposedUndoablePropertyNodeState<T>.Create();
        }

        public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            // The factory passed here handles the conversion of this state's components into
            // shared form.
            return new SharedRuntimeAttachedUndoablePropertyNodeState<T>(this, sharedComponentFactory);
        }

        public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
        {
            return GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
        }
    }
}
