/*
 * Serves reads of an assignable runtime property on a snapshot node and refuses every write. Value
 * and streaming-value reads are delegated to the wrapped AssignableRuntimePropertyValue. Setting
 * Value, asking for a snapshot manager, detach notifications and unsharing all throw
 * InvalidOperationException. Sharing goes through ToShared, which wraps this instance in
 * SharedSnapshotAssignableRuntimePropertyValueManager, and the copy constructor gets its wrapped
 * value from a SharedComponentFactory.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal class SnapshotAssignableRuntimePropertyValueManager<T> 
        : IAssignableRuntimePropertyValueManager<T>, ISharedComponent
    {
        private AssignableRuntimePropertyValue<T> runtimePropertyValue;

        public SnapshotAssignableRuntimePropertyValueManager(AssignableRuntimePropertyValue<T> runtimePropertyValue)
        {
            this.runtimePropertyValue = runtimePropertyValue;
        }

        /// <summary>
        /// The field is assigned only inside the factory's callback for other's value, so it stays
        /// null until that callback runs.
        /// </summary>
        public SnapshotAssignableRuntimePropertyValueManager(SnapshotAssignableRuntimePropertyValueManager<T> other, SharedComponentFactory sharedComponentFactory)
        {
            sharedComponentFactory.Get<AssignableRuntimePropertyValue<T>>(other.runtimePropertyValue,
                rtpV=>{ runtimePropertyValue = rtpV;});
        }

        #region IRuntimePropertyValueManager<T> Members

        public T GetStreamingPropertyValue(T initialValue)
        {
            return runtimePropertyValue.GetStreamingPropertyValue(initialValue);
        }

        #endregion

        #region IValueManager<T> Members

        /// <summary>
        /// Gets or sets the property'd value.
        /// </summary>
        public T Value
        {
            get
            {
                return runtimePropertyValue.Value;
            }
            set
            {
                // Snapshot nodes are read-only, so any assignment throws whatever the value.
                throw new InvalidOperationException("Attempt to assign to a property on a snapshot node.");
            }
        }

        #endregion

        #region ISharedComponent Members

        /// <summary>
        /// This type is the unshared form, so unsharing is refused; derived classes may override
        /// it.
        /// </summary>
        public virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            throw new InvalidOperationException("Attempt to unshare a value manager that is not shared.");
        }

        public virtual ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Sharing creates a new wrapper around this instance and does not change this one.
            return new SharedSnapshotAssignableRuntimePropertyValueManager<T>(this, sharedComponentFactory);
        }

        #endregion


        public SnapshotAssignableRuntimePropertyValueManager<T> GetSnapshotValueManager()
        {
            // A snapshot manager has no further snapshot form, so the request throws.
            throw new InvalidOperationException("Attempt to get a snapshot value manager from a snapshot value manager.");
        }

        public void OnAncestorDetachedOrInvalidated()
        {
            throw new InvalidOperationException("Attempt to notify a SnapshotAssignableRuntimePropertyValueManager that the ancestor has been detached.");
        }

        #region ISharedComponent Members


        /// <summary>
        /// FromShared and ToShared only forward to the virtual Core methods, so derived classes
        /// change sharing behavior by overriding those.
        /// </summary>
        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return FromSharedCore(sharedComponentFactory);
        }

        /// <summary>
        /// Left empty because this class keeps no per-session overrides to clear.
        /// </summary>
        public void RemoveSessionOverrides()
        {
        }

        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return ToSharedCore(sharedComponentFactory);
        }

        #endregion
    }
}
