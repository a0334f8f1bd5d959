using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using System;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Holds the current value of one assignable runtime property and records each assignment as a
    /// new generation with triggers fired.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class AssignableRuntimePropertyValueManager<T> : IAssignableRuntimePropertyValueManager<T>
    {
        private DocumentNode owner;
        private PropertyName propertyName;
        private AssignableRuntimePropertyValue<T> runtimePropertyValue;

        /// <summary>
        /// We cannot guarantee that this instance manager is in a mutable. You have to check that IsMutable first.
        /// (In theory we could check if this is owned by another pieces of mutable data to make it mutable.)
        /// </summary>
        protected abstract AssignableRuntimePropertyUserModificationManager GetOrCreateAssignableRuntimePropertyUserModificationManager();

        protected AssignableRuntimePropertyValueManager(PropertyName propertyName, DocumentNode owner, NonSharedAssignableRuntimePropertyValue<T> runtimePropertyValue)
        {
            this.propertyName = propertyName;
            this.owner = owner;
            this.runtimePropertyValue = runtimePropertyValue;
        }

        /// <summary>
        /// Copy constructor, for use when turning a non-shared manager into a shared one.
        /// </summary>
        protected AssignableRuntimePropertyValueManager(AssignableRuntimePropertyValueManager<T> other, SharedComponentFactory sharedComponentFactory)
        {
            propertyName = other.propertyName;
            owner = other.owner;
            // The value is obtained through the factory so that managers shared from the same
            // source also share one value object.
            sharedComponentFactory.Get(other.runtimePropertyValue, (rtpV) => runtimePropertyValue = rtpV);
        }

        #region IAssignableRuntimePropertyValueManager

        public T GetStreamingPropertyValue(T initialValue)
        {
            return RuntimePropertyValue.GetStreamingPropertyValue(initialValue);
        }

        public void FireInvalidationTriggersForStreamingPropertyDuringTransientTransaction()
        {
            CommandHistory commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
            // An empty trace is passed because this path records no trigger trace.
            StreamingTriggerTrace streamingTriggerTrace = new StreamingTriggerTraceEmpty();
            commandHistory.FireInvalidationTriggersForAssignableRuntimeProperty(owner, propertyName, streamingTriggerTrace);
        }

        public T Value
        {
            get
            {
                return RuntimePropertyValue.Value;
            }
            set
            {
                // The old value is captured before the transaction so its validity span can be
                // closed after it is replaced.
                AssignableRuntimePropertyValue<T> runtimeValue = RuntimePropertyValue;
                AssignableRuntimePropertyUserModificationManager arpUmManager = GetOrCreateAssignableRuntimePropertyUserModificationManager();
                // I could use a command and hence only acquire the write lock once, but that would
                // mean the open/close of validity spans + calling to SetHeadAndAssignOwner being treated 
                // as three different mutations with different generation numbers.
                // We don't want that since it would a bit confusing.
                owner.NodeInternals.InternalTransaction(() =>
                {
                    CommandHistory ch = SessionOverrides.CurrentOverrides.CommandHistory;
                    int generationNumber = ch.CurrentGenerationNumber;
                    bool isStreaming = ch.IsStreamingTransaction;
                    int firstGeneration = generationNumber;
                    // A streaming write keeps the older non-streaming start generation, so the
                    // value still counts as unchanged by the user since then.
                    int firstGenerationIgnoringStreaming = (isStreaming) ? runtimeValue.FirstGenerationIgnoringStreaming : generationNumber;
                    // Streaming writes must not count as user modifications.
                    if(isStreaming == false)
                    {
                        arpUmManager.MostRecentGenerationAffectedByUser = generationNumber;
                    }
                    // Example: assigning at generation 12 in a non-streaming transaction gives a
                    // value valid from 12 with both first generations 12.
                    NonSharedAssignableRuntimePropertyValue<T> newValue = new NonSharedAssignableRuntimePropertyValue<T>(value, firstGeneration, firstGenerationIgnoringStreaming);

                    // Update the value
                    RuntimePropertyValue = newValue;

                    // Fire triggers
                    runtimeValue.CloseValiditySpanAndAssignOwner(generationNumber - 1, isStreaming, arpUmManager);
                    // Snapshots hold the old value, so they are dropped before triggers let
                    // readers see the new one.
                    owner.NodeInternals.DropSnapshots();
                    StreamingTriggerTrace streamingTriggerTrace = new StreamingTriggerTraceEmpty();
                    // Triggers fire inside the same transaction so the new value and its
                    // invalidations share one generation number.
                    ch.FireInvalidationTriggersForAssignableRuntimeProperty(owner, propertyName, streamingTriggerTrace);
                    owner.EnqueueEventForNotPersistedProperty(propertyName, null, streamingTriggerTrace);
                },
                false,
                true);
            }
        }
        /// <summary>
        /// Virtual so derived managers can redirect where the current value is read and stored.
        /// </summary>
        protected virtual AssignableRuntimePropertyValue<T> RuntimePropertyValue { get => runtimePropertyValue; set => runtimePropertyValue = value; }
        
        #endregion
      
        #region IShared

        public virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Only a shared manager can be unshared; this base form always throws.
            throw new InvalidOperationException("Attempt to unshare a value manager that is not shared.");
        }

        public virtual ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedAssignableRuntimePropertyValueManager<T>(this, sharedComponentFactory);
        }

        #endregion

        #region IAssignableRuntimePropertyValueManager - called on DocumentNodeInfo itself

        public SnapshotAssignableRuntimePropertyValueManager<T> GetSnapshotValueManager()
        {
            // The snapshot manager keeps the value current at this moment, so later assignments do
            // not change it.
            return new SnapshotAssignableRuntimePropertyValueManager<T>(RuntimePropertyValue);
        }

        public void OnAncestorDetachedOrInvalidated()
        {
            // Close validity span
            CommandHistory ch = SessionOverrides.CurrentOverrides.CommandHistory;
            int generationNumber = ch.CurrentGenerationNumber;
            AssignableRuntimePropertyUserModificationManager arpUmManager = GetOrCreateAssignableRuntimePropertyUserModificationManager();
            // (If this property is streaming, it is not enough to just use the streaming manager to update the generation, since some other 
            // thread other than the streaming thread could have also set the generation to a higher value (that is the same value as this
            // detachment in our case.))
            arpUmManager.MostRecentGenerationAffectedByUser = generationNumber;
            // The span ends one generation before detachment; example: detaching at generation 20
            // closes it at 19.
            RuntimePropertyValue.CloseValiditySpanAndAssignOwner(generationNumber - 1, false, arpUmManager);
        }

        #endregion

        #region ISharedComponent

        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return FromSharedCore(sharedComponentFactory);
        }

        public void RemoveSessionOverrides()
        {
        }

        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return ToSharedCore(sharedComponentFactory);
        }

        #endregion

        public void CreateTransientTransactionOverride(TransientTransactionContext transientTransactionContext, T initialValue)
        {
            AssignableRuntimePropertyValue<T> valueForThisContext = RuntimePropertyValue;

            ThreadSafeTransientTransactionContext transientTransactionContextForWorker = transientTransactionContext.ThreadSafeTransientTransactionContext;
            ThreadSafeTransientTransactionContext currentContext = transientTransactionContextForWorker;
            // Walks from the innermost transient context out to the outermost, stopping when the
            // outer context is null.
            do
            {
                // A value already mapped in any enclosing context is left untouched so only the
                // first override takes effect.
                if (currentContext.StreamingPropertyTransientTransactionHoleMapping.ContainsKey(valueForThisContext))
                {
                    // This context will be detached. Any transient transaction didn't start to have an influence on the value of a streaming property.
                    // If we did set some value to a streaming property before the first one was detached, we would not be able to know the right
                    // query state snapshot to base the query cache on.
                    return;
                }
                currentContext = currentContext.OuterThreadSafeTransientTransactionContext;
            }
            while (!(currentContext is null));
            // Reference equality: an equal but distinct object still counts as a change and fires
            // triggers.
            if (ReferenceEquals(Value, initialValue))
            {
                return;
            }

            SnapshotDocumentManager sdm = SessionOverrides.CurrentOverrides.CommandHistory.SnapshotDocumentManager;
            int currentGenerationNumber = sdm.CurrentGenerationNumber;

            // Records the generation at which this transient context began influencing the value.
            transientTransactionContextForWorker.StreamingPropertyTransientTransactionHoleMapping[valueForThisContext] = currentGenerationNumber;

            FireInvalidationTriggersForStreamingPropertyDuringTransientTransaction();
        }
    }
}
