/*
 * Keeps the per-generation values of one runtime property of a single document node, along with
 * the trigger, open-hole and streaming bookkeeping around them, without sharing any of it. Nearly
 * every operation is forwarded to static helpers on TransientTransactionRuntimePropertyValueArray.
 * These helpers receive this instance's fields by ref and update them in place, so the fields act
 * as the helper's state stored here. The instance is passed both as the multiplexor and as its own
 * lock object and value owner, because it implements those interfaces itself. CreateShared hands
 * the same state to a SharedRuntimePropertyMultiplexor.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
    /// <summary>
    /// A NonSharedRuntimePropertyMultiplexor represents several NonShared
    /// RuntimePropertyValues of a runtime property in different spans of generations.
    /// </summary>

    [DoNotUseOutsideAssembly]
    internal class NonSharedRuntimePropertyMultiplexor<T> : RuntimePropertyMultiplexor<T>, IRuntimePropertyMultiplexorLockObject<T>, IRuntimePropertyValueOwner<T>
    {
        /// <summary>
        /// Stays null until a value is inserted. LookupRuntimePropertyValue searches it by
        /// generation, and PropagateDeterminedLastGenerationInSubTreeToBePublished succeeds only
        /// while it is still null.
        /// </summary>
        private RuntimePropertyValue<T>[] runtimePropertyValues;
        /// <summary>
        /// Passed by ref to most helpers, which may replace it. CreateShared copies it into the
        /// shared multiplexor.
        /// </summary>
        private Trigger trigger;
        /// <summary>
        /// Always travels by ref together with trigger. Every constructor that assigns it starts it
        /// at 0.
        /// </summary>
        private int documentViewId;
        /// <summary>
        /// Starts at 1 when the third constructor seeds one value and at 0 otherwise. Remove,
        /// Migrate, TryInsertTrigger and the invalidation helpers adjust it through their ref
        /// parameters.
        /// </summary>
        private int validIgnoringStreamingCount;
        /// <summary>
        /// Null while no transient-transaction hole is open. Helpers that open, close or restore
        /// holes update it by ref.
        /// </summary>
        private RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction;
        /// <summary>
        /// False after construction. Changed only inside the helpers that receive it by ref,
        /// alongside validIgnoringStreamingCount.
        /// </summary>
        private bool computedValuesValidIgnoringStreamingNoLongerInMux;
        /// <summary>
        /// The same flag goes by ref to LookupOrInsertRuntimePropertyValue, TryInsertTrigger,
        /// OnSetupTriggerFailed and the rollback path, so all of them see one shared value. The
        /// first constructor leaves it at the default false.
        /// </summary>
        private bool triggerIsBeingSetUp;

        ////////////////// state in case the owner node has been placed in a transient transaction for streaming

        private int mostRecentGenerationAffectedByUser;
        /// <summary>
        /// Zero at construction. Updated by the streaming trigger helper, the validity-span closing
        /// helper and lookup/insert.
        /// </summary>
        private int mostRecentInvalidationGeneration;

        // Is this property affected in this trigger? In other words, is the
        // property read in the live query or did the most recent invalidation
        // in the live query run regard this property.
        private bool hasValueBeenReadInLive;

        /// <summary>
        /// Int32.MaxValue means no last generation has been fixed yet. It is lowered by
        /// PropagateDeterminedLastGenerationInSubTreeToBePublished and may be changed by the
        /// validity-span closing helper, which takes it by ref.
        /// </summary>
        private int lastGeneration;

        // If downstream props have I/A dependencies returned from this UPFold method,
        // then we can know that downstream props will be invalidated as well when this property is invalidated.
        // If this method is defined, then the invalidation behaviour when a trigger is invalidated does not need
        // to call back to the owner node and downstream nodes, as they will be invalidated anyway when the trigger causes
        // this property to invalidate.
        private UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager = null;

        // If downstream props have I/A dependencies returned from any of these Unfold methods,
        // then we can know that downstream props will be invalidated as well as if the value of this property is accessed.
        private UnfoldManager<InternalEventHandlerConnection, T> internalUnfoldManager;
        /// <summary>
        /// The first two constructors leave internalUnfoldManager and externalUnfoldManager null.
        /// Only the third constructor and the overriding property setters assign them.
        /// </summary>
        private UnfoldManager<ExternalEventHandlerConnection, T> externalUnfoldManager;

        /// <summary>
        /// Builds an empty multiplexor whose first generation and first generation ignoring
        /// streaming are both firstGeneration, with no unfold managers.
        /// </summary>
        internal NonSharedRuntimePropertyMultiplexor(DocumentNodeSnapshotMultiplexor ownerMux, PropertyName propertyName, StatelessDependencyDeclarer liveDependencyDeclarer, int firstGeneration)
            : base(ownerMux, propertyName, liveDependencyDeclarer, firstGeneration, firstGeneration)
        {
            // This check runs only after the base constructor has already received ownerMux. A
            // null owner therefore reaches the base first and is rejected here afterwards.
            if (ownerMux == null)
                throw new InvalidOperationException("Attempt to create a RuntimePropertyMultiplexor without owner multiplexor.");

            runtimePropertyValues = null;
            // No values yet, so no last generation is known and nothing has been read in live.
            lastGeneration = Int32.MaxValue;
            hasValueBeenReadInLive = false;
            unfoldManager = null;

            mostRecentGenerationAffectedByUser = 0;
            mostRecentInvalidationGeneration = 0;

            validIgnoringStreamingCount = 0;
            computedValuesValidIgnoringStreamingNoLongerInMux = false;
            mostRecentHoleForOpenTransientTransaction = null;
        }

#pragma warning disable 0618
        /// <summary>
        /// Like the first constructor, but the two first generations may differ. The unfold manager
        /// is stored directly instead of going through a factory.
        /// </summary>
        internal NonSharedRuntimePropertyMultiplexor(DocumentNodeSnapshotMultiplexor ownerMux, PropertyName propertyName, StatelessDependencyDeclarer liveDependencyDeclarer, int firstGeneration, int firstGenerationIgnoringStreaming, UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager)
            : base(ownerMux, propertyName, liveDependencyDeclarer, firstGeneration, firstGenerationIgnoringStreaming)
        {
            if (ownerMux == null)
                throw new InvalidOperationException("Attempt to create a RuntimePropertyMultiplexor without owner multiplexor.");

            // The trigger is explicitly cleared here, and documentViewId is reset to 0.
            runtimePropertyValues = null;
            lastGeneration = Int32.MaxValue;
            hasValueBeenReadInLive = false;
            this.unfoldManager = unfoldManager;
            validIgnoringStreamingCount = 0;
            mostRecentHoleForOpenTransientTransaction = null;
            computedValuesValidIgnoringStreamingNoLongerInMux = false;
            trigger = null;
            documentViewId = 0;
        }

#pragma warning restore 0618

        /// <summary>
        /// Builds a multiplexor seeded with at most one existing value. The unfold managers and the
        /// trigger are all obtained through sharedComponentFactory.
        /// </summary>
        internal NonSharedRuntimePropertyMultiplexor(
            DocumentNodeSnapshotMultiplexor ownerMux,
            PropertyName propertyName,
            StatelessDependencyDeclarer liveDependencyDeclarer,
            int firstGeneration,
            int firstGenerationIgnoringStreaming,
            RuntimePropertyValue<T> otherRuntimePropertyValue,
            bool hasValueBeenReadInLive,
            Trigger trigger,
            UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager,
            UnfoldManager<InternalEventHandlerConnection, T> internalUnfoldManager,
            UnfoldManager<ExternalEventHandlerConnection, T> externalUnfoldManager,
            SharedComponentFactory sharedComponentFactory)
            : base(ownerMux, propertyName, liveDependencyDeclarer, firstGeneration, firstGenerationIgnoringStreaming)
        {
            // With a value, the array has exactly one slot and that value counts as valid ignoring
            // streaming, so the count is 1. Without one, the array stays null and the count is 0.
            if (otherRuntimePropertyValue != null)
            {
                runtimePropertyValues = new RuntimePropertyValue<T>[1];
                // The slot is filled by the callback handed to sharedComponentFactory.Get, not by
                // assigning otherRuntimePropertyValue here.
                sharedComponentFactory.Get(otherRuntimePropertyValue,
                    sharedRuntimePropertyValue => runtimePropertyValues[0] = sharedRuntimePropertyValue);
                validIgnoringStreamingCount = 1;
            }
            else
            {
                runtimePropertyValues = null;
                validIgnoringStreamingCount = 0;
            }
            mostRecentHoleForOpenTransientTransaction = null;
            lastGeneration = Int32.MaxValue;
            this.hasValueBeenReadInLive = hasValueBeenReadInLive;

            // Each field is assigned inside a callback, so it holds whatever the factory passes
            // back for the given component, not the argument itself.
            sharedComponentFactory.Get(unfoldManager, value => this.unfoldManager = value);
            sharedComponentFactory.Get(internalUnfoldManager, value => this.internalUnfoldManager = value);
            sharedComponentFactory.Get(externalUnfoldManager, value => this.externalUnfoldManager = value);
            sharedComponentFactory.Get(externalUnfoldManager, value => this.externalUnfoldManager = value);
            sharedComponentFactory.Get(trigger, tr => this.trigger = tr);

            // Hole, user-modification and invalidation tracking start fresh even when a value was
            // carried over.
            computedValuesValidIgnoringStreamingNoLongerInMux = false;
            triggerIsBeingSetUp = false;
            mostRecentGenerationAffectedByUser = 0;
            mostRecentInvalidationGeneration = 0;
            documentViewId = 0;
        }

        /// <summary>
        /// Returns the instance itself. This is the same object LookupRuntimePropertyValue locks
        /// on.
        /// </summary>
        public IRuntimePropertyMultiplexorLockObject<T> LockObject
        {
            get { return this; }
        }

        /// <summary>
        /// Returns the instance itself, so callers that hold the lock object or value owner can get
        /// back to the multiplexor.
        /// </summary>
        public RuntimePropertyMultiplexor<T> RuntimePropertyMultiplexor
        {
            get { return this; }
        }

        #region RuntimePropertyMultiplexorBase<T> Members

        /// <summary>
        /// Backs the base class's read-in-live flag with the field, which the third constructor may
        /// preset.
        /// </summary>
        protected override bool HasValueBeenReadInLive
        {
            get { return hasValueBeenReadInLive; }
            set { hasValueBeenReadInLive = value; }
        }

        /// <summary>
        /// A NonShared property has no corresponding holes.
        /// </summary>
        public int FirstGenerationOfParentHole { get { return -1; } }

        /// <summary>
        /// The setter lets the base class replace the unfold manager after construction. It then
        /// differs from what the constructor stored.
        /// </summary>
        protected override UnfoldManager<IThreadSafeInvalidationTarget, T> UnfoldManager
        {
            get
            {
                return unfoldManager;
            }
            set
            {
                unfoldManager = value;
            }
        }
        protected override UnfoldManager<InternalEventHandlerConnection, T> InternalUnfoldManager
        {
            get
            {
                return internalUnfoldManager;
            }
            set
            {
                internalUnfoldManager = value;
            }
        }

        protected override UnfoldManager<ExternalEventHandlerConnection, T> ExternalUnfoldManager
        {
            get
            {
                return externalUnfoldManager;
            }
            set
            {
                externalUnfoldManager = value;
            }
        }

        #endregion

        /// <summary>
        /// Fixes the last generation, and is allowed only while no values exist. For example,
        /// calling it with 42 on an empty multiplexor lowers lastGeneration from Int32.MaxValue to
        /// 42. If any value is present, it throws and lastGeneration is left unchanged.
        /// </summary>
        public override void PropagateDeterminedLastGenerationInSubTreeToBePublished(int lastGeneration)
        {
            // The subtree of the node owning this property must be composed of only empty nodes.
            if (runtimePropertyValues != null)
                throw new InvalidOperationException("Attempt to limit the last generation of a runtime property multiplexor which must be empty but is not.");

            this.lastGeneration = lastGeneration;
        }

        /// <summary>
        /// The helper may shrink or null the array and adjust the valid count and flag, which is
        /// why all three go by ref.
        /// </summary>
        public void Remove(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            TransientTransactionRuntimePropertyValueArray.Remove(this, ref runtimePropertyValues, runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux);
        }

        /// <summary>
        /// Unlike Remove, the helper also gets the open hole, trigger and documentViewId by ref. It
        /// can therefore reset those when a value is dropped because its computation failed.
        /// </summary>
        public void RemoveDueToException(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            TransientTransactionRuntimePropertyValueArray.RemoveDueToException<T>(this, this, ref runtimePropertyValues, runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction,  null, ref trigger, ref documentViewId);
        }

        /// <summary>
        /// For a value held inside a hole, the hole handles the change itself. It receives this
        /// multiplexor's open-hole field, trigger and documentViewId by ref, plus the instance as
        /// lock object.
        /// </summary>
        public void OnRuntimePropertyValueInvalidationStateChangedForValueInHole(RuntimePropertyTransientTransactionHole<T> runtimePropertyTransientTransactionHole, int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            runtimePropertyTransientTransactionHole.OnRuntimePropertyValueInvalidationStateChanged(this, lastGenerationForRuntimePropertyValue, isValidInLiveIgnoringStreaming, ref runtimePropertyValueInvalidationState, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, this);
        }

        /// <summary>
        /// Same delegation to the hole as the method above, for a value removed after a failed
        /// computation.
        /// </summary>
        public void RemoveValueFromHoleDueToException(RuntimePropertyTransientTransactionHole<T> runtimePropertyTransientTransactionHole, RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            runtimePropertyTransientTransactionHole.RemoveDueToException(runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, this);
        }

        /// <summary>
        /// For values held in this multiplexor's own array. The helper may update the valid count,
        /// the flag, the most recent user-affected generation, the open hole and the trigger.
        /// </summary>
        public void OnRuntimePropertyValueInvalidationStateChanged(int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            TransientTransactionRuntimePropertyValueArray.OnRuntimePropertyValueInvalidationStateChanged<T>(this, this, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentGenerationAffectedByUser, ref mostRecentHoleForOpenTransientTransaction, null, ref trigger, ref documentViewId, lastGenerationForRuntimePropertyValue, isValidInLiveIgnoringStreaming, ref runtimePropertyValueInvalidationState);
        }

        /// <summary>
        /// The array is passed by value, so this helper cannot replace it. Only
        /// mostRecentInvalidationGeneration can be changed through the ref.
        /// </summary>
        protected override IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming(int currentGeneration)
        {
            return TransientTransactionRuntimePropertyValueArray.OnInvalidationTriggerFiredByStreaming<T>(this, ref mostRecentInvalidationGeneration, runtimePropertyValues, currentGeneration);
        }


        /// <summary>
        /// Closing a hole can clear or replace the open-hole field, trigger and documentViewId,
        /// which all go by ref.
        /// </summary>
        public void CloseRuntimePropertyTransientTransactionHole(RuntimePropertyTransientTransactionHole<T> ttMux, int currentGeneration)
        {
            TransientTransactionRuntimePropertyValueArray.CloseRuntimePropertyTransientTransactionHole(this, this, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, ttMux, currentGeneration);
        }


        /// <summary>
        /// Hands almost all of the multiplexor's state to the helper by ref, including
        /// lastGeneration and the array. The out flags report whether the value was invalidated in
        /// live, whether it would be with streaming ignored, and whether events should be raised.
        /// </summary>
        protected override IRuntimePropertyValueState<T>[] CloseValiditySpanDueToDetachOrUserModificationInLiveCore(InvalidationLevel invalidationLevel, Framework.Commands.ChangedProperty changedProperty, int currentGeneration, bool isStreaming, out bool invalidated, out bool invalidatedIfStreamingIsIgnored, out bool shallRaiseEvents)
        {
            return TransientTransactionRuntimePropertyValueArray.CloseValiditySpanDueToDetachOrUserModificationInLive(invalidationLevel, changedProperty, currentGeneration, isStreaming, this, this, ref lastGeneration, ref runtimePropertyValues, ref mostRecentGenerationAffectedByUser, ref mostRecentInvalidationGeneration, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, out invalidated, out invalidatedIfStreamingIsIgnored, out shallRaiseEvents);
        }

        #region RuntimePropertyMultiplexorBase<T> Members

        /// <summary>
        /// Always null: this multiplexor has no transient-transaction context of its own.
        /// </summary>
        public override ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
        {
            get { return null; }
        }

        /// <summary>
        /// Lookup for or insert a NonSharedRuntimePropertyValue for the current generation.
        /// </summary>
        /// <param name="currentThreadGeneration">The current generation used by thread.</param>
        /// <param name="useDocumentViewFromTriggerSetup">An out variable that specifies whether the return value documentViewFromTriggerSetup should be used.</param>
        /// <param name="documentViewFromTriggerSetup">The out documentView created by trigger setup. Valid if useDocumentViewFromTriggerSetup == true.</param>
        /// <param name="runtimePropertyValue">The looked up or inserted runtime property value.</param>
        /// <param name="insertedRuntimePropertyValue">The RuntimePropertyValue that was inserted in a hole or the trigger.</param>
        /// <param name="insertedRuntimePropertyValueValidity">The validaty of the inserted runtime property value.</param>
        protected override void LookupOrInsertRuntimePropertyValue(int currentThreadGeneration, DocumentNode ownerNode, StatelessDependencyDeclarer dependencyDeclarer, out bool useDocumentViewFromTriggerSetup, out DocumentView documentViewFromTriggerSetup, out RuntimePropertyValue<T> runtimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
        {
            // The first generations come from the base class, and all mutable state goes by ref. A
            // lookup that begins trigger setup can report the document view created for it through
            // the two outs.
            TransientTransactionRuntimePropertyValueArray.LookupOrInsertRuntimePropertyValue<T>(this, ref runtimePropertyValues, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref triggerIsBeingSetUp, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, ref lastGeneration, ref mostRecentGenerationAffectedByUser, ref mostRecentInvalidationGeneration, currentThreadGeneration, ownerNode, dependencyDeclarer, FirstGeneration, FirstGenerationIgnoringStreaming, out useDocumentViewFromTriggerSetup, out documentViewFromTriggerSetup, out runtimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
        }

        /// <summary>
        /// Works on the open hole and the value array, so a declarer can be added either to a hole
        /// or to this multiplexor's own values.
        /// </summary>
        protected override UnfoldClosure<T, IThreadSafeInvalidationTarget> AddInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
        {
            return TransientTransactionRuntimePropertyValueArray.AddInvalidationDeclarer<T>(this, this, ref mostRecentHoleForOpenTransientTransaction, ref runtimePropertyValues, threadSafeInvalidationTarget, declarer);
        }

        /// <summary>
        /// Counterpart of AddInvalidationDeclarer over the same state. It returns a Trigger from
        /// the helper.
        /// </summary>
        protected override Trigger RemoveInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
        {
            return TransientTransactionRuntimePropertyValueArray.RemoveInvalidationDeclarer(this, this, ref mostRecentHoleForOpenTransientTransaction, ref runtimePropertyValues, threadSafeInvalidationTarget, declarer);
        }

        /// <summary>
        /// Reads the live value from the open hole or the array, both passed by ref.
        /// </summary>
        protected override T GetLiveValue()
        {
            return TransientTransactionRuntimePropertyValueArray.GetLiveValue(this, this, ref mostRecentHoleForOpenTransientTransaction, ref runtimePropertyValues);
        }

        protected override bool LookupRuntimePropertyValue(int currentThreadGeneration, out RuntimePropertyValue<T> runtimePropertyValue)
        {
            // Locks on the instance, the same object LockObject exposes. The array is only read
            // here, passed by value to the plain RuntimePropertyValueArray lookup.
            lock (this)
            {
                return RuntimePropertyValueArray.LookupRuntimePropertyValue(runtimePropertyValues, currentThreadGeneration, out runtimePropertyValue);
            }
        }

        #endregion

        /// <summary>
        /// Restore triggers in this runtime property multiplexor and subsequent
        /// associated structures after a trant trans.
        ///
        /// If there are runtime property values (beyond the base value) given for
        /// the trant trans, they are removed.
        /// </summary>
        public void RestoreTriggersAtTransientTransactionRollback(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
        {
            // Rollback can reset the whole set of trigger, hole and count state, so every related
            // field goes by ref together with the array.
            TransientTransactionRuntimePropertyValueArray.RestoreTriggersAtTransientTransactionRollback(
                this,
                this,
                ref validIgnoringStreamingCount,
                ref computedValuesValidIgnoringStreamingNoLongerInMux,
                ref mostRecentHoleForOpenTransientTransaction,
                ref trigger,
                ref documentViewId,
                ref triggerIsBeingSetUp,
                ref runtimePropertyValues,
                threadSafeTransientTransactionContext);
        }

        protected override ValueManager<T> CreateShared(SharedComponentFactory sharedComponentFactory)
        {
            // Passes the current array, trigger, read-in-live flag and all three unfold managers
            // to the shared multiplexor. This instance's fields are left as they are.
            return new SharedRuntimePropertyMultiplexor<T>(OwnerMux, PropertyName, LiveDependencyDeclarer, FirstGeneration, FirstGenerationIgnoringStreaming, runtimePropertyValues, trigger, hasValueBeenReadInLive, unfoldManager, internalUnfoldManager, externalUnfoldManager, sharedComponentFactory);
        }

        /// <summary>
        /// Migrate the two each other having ranges of generation. See
        /// TransientTransactionRuntimePropertyValueArray.Migrate
        /// </summary>
        public RuntimePropertyTransientTransactionHole<T> Migrate(
            ILimitationSource limitationSource,
            ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext,
            int firstGenerationOfReadProperty,
            int lastGenerationOfReadProperty,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState,
            NonSharedRuntimePropertyValue<T> runtimePropertyValue,
            out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan)
        {
            // Migrates this multiplexor's own array and counters. It passes null where
            // MigrateFromHole passes its source hole.
            return TransientTransactionRuntimePropertyValueArray.Migrate<T>(
                this,
                this,
                limitationSource,
                readPropertyThreadSafeTransientTransactionContext,
                ref runtimePropertyValues,
                ref validIgnoringStreamingCount,
                ref computedValuesValidIgnoringStreamingNoLongerInMux,
                ref runtimePropertyValueInvalidationState,
                ref mostRecentHoleForOpenTransientTransaction,
                ref trigger,
                ref documentViewId,
                null,
                runtimePropertyValue,
                firstGenerationOfReadProperty,
                lastGenerationOfReadProperty,
                out waitingThreadsThatIsNoLongerInValiditySpan);
        }

        public RuntimePropertyTransientTransactionHole<T> MigrateFromHole(
            ILimitationSource limitationSource,
            ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext,
            int firstGenerationOfReadProperty,
            int lastGenerationOfReadProperty,
            ref RuntimePropertyValue<T>[] holeRuntimePropertyValues,
            ref int holeValidIgnoringStreamingCount,
            ref bool holeComputedValuesValidIgnoringStreamingNoLongerInMux,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState,
            RuntimePropertyTransientTransactionHole<T> source,
            NonSharedRuntimePropertyValue<T> runtimePropertyValue,
            out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan)
        {
            // Same helper as Migrate, but it operates on the caller's hole array and counters by
            // ref instead of this multiplexor's, and names the hole as source. The open-hole
            // field, trigger and documentViewId are still this multiplexor's.
            return TransientTransactionRuntimePropertyValueArray.Migrate<T>(
                this,
                this,
                limitationSource,
                readPropertyThreadSafeTransientTransactionContext,
                ref holeRuntimePropertyValues,
                ref holeValidIgnoringStreamingCount,
                ref holeComputedValuesValidIgnoringStreamingNoLongerInMux,
                ref runtimePropertyValueInvalidationState,
                ref mostRecentHoleForOpenTransientTransaction,
                ref trigger,
                ref documentViewId,
                source,
                runtimePropertyValue,
                firstGenerationOfReadProperty,
                lastGenerationOfReadProperty,
                out waitingThreadsThatIsNoLongerInValiditySpan);
        }

        public bool CreateOrExtendHoleForComputingValue(int firstGen, ThreadSafeTransientTransactionContext context, out int holeFirstGen)
        {
            // Either opens a hole starting at firstGen or extends the open one. The helper reports
            // the hole's first generation through holeFirstGen and may update the open-hole field,
            // trigger and documentViewId.
            return TransientTransactionRuntimePropertyValueArray.CreateOrExtendHoleForComputingValue(this, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, this, firstGen, context, out holeFirstGen);
        }

        public bool TryInsertTrigger(Trigger triggerThatHasBeenSetUp)
        {
            // Gets the shared triggerIsBeingSetUp flag by ref, along with the trigger, hole and
            // valid-count state that inserting a trigger can change.
            return TransientTransactionRuntimePropertyValueArray.TryInsertTrigger(this, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref triggerIsBeingSetUp, triggerThatHasBeenSetUp);
        }

        public void OnSetupTriggerFailed()
        {
            // Receives only the triggerIsBeingSetUp flag by ref. No values, hole or trigger are
            // passed.
            TransientTransactionRuntimePropertyValueArray.OnSetupTriggerFailed(this, ref triggerIsBeingSetUp);
        }
    }
}
