/*
 * Wraps one typed, non-persisted value on a document node and passes every read and write to a
 * swappable value manager. The manager starts empty. Activate fills it with a non-shared manager
 * seeded from the initial value, or TransferStateToSnapshot fills it by borrowing a snapshot
 * manager from another property of the same type. The shared-component methods keep this object
 * and only replace its manager.
 */
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal sealed class AssignableRuntimeProperty<T> : IAssignableRuntimeProperty
    {
        private readonly DocumentNode owner;
        private readonly PropertyName propertyName;
        private readonly T initialValue;
        /// <summary>
        /// Stays null until Activate or TransferStateToSnapshot runs, so Value and
        /// OnAncestorDetachedOrInvalidated depend on one of those having been called first.
        /// </summary>
        private IAssignableRuntimePropertyValueManager<T> valueManager;
        
        public AssignableRuntimeProperty(DocumentNode owner, PropertyName propertyName, T initialValue)
        {
            this.owner = owner;
            this.propertyName = propertyName;
            this.initialValue = initialValue;
            valueManager = null;
        }

        public T Value { get => valueManager.Value; set => valueManager.Value = value;}

        PropertyName INotPersistedProperty.PropertyName => propertyName;
        
        void IAssignableRuntimeProperty.TransferStateToSnapshot(IAssignableRuntimeProperty assignableRuntimeProperty)
        {
            // The cast throws if the other property has a different T, and the snapshot manager is
            // taken from the other property, not from this one.
            AssignableRuntimeProperty<T> prop = (AssignableRuntimeProperty<T>)assignableRuntimeProperty;
            valueManager = prop.valueManager.GetSnapshotValueManager();
        }

        void INotPersistedProperty.Activate(int firstGeneration)
        {
            // Both generation fields start at firstGeneration. An activation at generation 5
            // therefore records the initial value as valid from generation 5.
            valueManager = new NonSharedAssignableRuntimePropertyValueManager<T>(propertyName, owner, new NonSharedAssignableRuntimePropertyValue<T>(initialValue, firstGeneration, firstGeneration));
        }

        void INotPersistedProperty.ActivateForConfigureForRuntimeAttach()
        {
            // Do nothing
        }

        void INotPersistedProperty.OnAncestorDetachedOrInvalidated(bool isStreaming)
        {
            valueManager.OnAncestorDetachedOrInvalidated();
        }

        void INotPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach()
        {
            // Do nothing
        }

        void INotPersistedProperty.ReleaseValueManager()
        {
            // 'valueManager' is null in sessions (only exist session overrides), so this doesn't have to check for that.
        }

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            // Returns this same object, and whatever manager the factory supplies reaches the
            // field through the callback.
            sharedComponentFactory.Get(valueManager, (manager) => valueManager = manager);
            return this;
        }

        void ISharedComponent.RemoveSessionOverrides()
        {
        }

        ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
        {
            sharedComponentFactory.Get(valueManager, (manager) => valueManager = manager);
            return this;
        }
    }
}
