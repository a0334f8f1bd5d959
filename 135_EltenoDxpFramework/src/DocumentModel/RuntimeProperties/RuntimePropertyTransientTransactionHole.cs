using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {

    /// <summary>
    /// Class used by <see cref="SharedRuntimePropertyMultiplexor{T}"/> when the runtime property value for a local transient transaction generation does not come from the overridden value or the first seen live value.
    /// </summary>
    /// <typeparam name="T">The type of the runtime property value.</typeparam>
    internal class RuntimePropertyTransientTransactionHole<T> : IRuntimePropertyValueOwner<T>, IRuntimePropertyTransientTransactionHole {

        private int firstGeneration;
        private int lastGeneration;

        /// <summary>
        /// The values in the hole.
        /// </summary>
        private RuntimePropertyValue<T>[] runtimePropertyValues;

        /// <summary>
        /// The count of how many values in the array that are valid ignoring streaming.
        /// </summary>
        private int validIgnoringStreamingCount;

        /// <summary>
        /// Flag used to shortcut computing valid ignoring streaming after migration.
        /// </summary>
        private bool computedValuesValidIgnoringStreamingNoLongerInMux;

        /// <summary>
        /// If Live generation, the most recent per document view.
        /// </summary>
        private int mostRecentGenerationAffectedByUser;

        /// <summary>
        /// The most recent invalidation generation.
        /// </summary>
        private int mostRecentInvalidationGeneration;

        private readonly IRuntimePropertyMultiplexorLockObject<T> lockObject;

        private readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;

        /// <summary>
        /// Gets the first generation this hole has influence over.
        /// </summary>
        public int FirstGeneration
        {
            get
            {
                return this.firstGeneration;
            }
        }

        /// <summary>
        /// Gets the <see cref="RuntimePropertyTransientTransactionHole{T}"/> that first generation of the runtime property value. All values valid later generations should not be part of the hole.
        /// </summary>
        public int FirstGenerationOfParentHole {
            get {
                return this.firstGeneration;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimePropertyTransientTransactionHole{T}"/> class.
        /// </summary>
        /// <param name="threadSafeTransientTransactionContext">The context for the transient transaction for which the hole is valid, may not be null.</param>
        /// <param name="lockObject">The lock object used by <paramref name="threadSafeTransientTransactionContext"/>, may not be null.</param>
        /// <param name="firstGeneration">The first generation for which this hole is valid.</param>
        /// <param name="lastGeneration">The last generation for which this hole is valid.</param>
        public RuntimePropertyTransientTransactionHole(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, IRuntimePropertyMultiplexorLockObject<T> lockObject, int firstGeneration, int lastGeneration) {

            this.lockObject = lockObject;
            this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;

            this.firstGeneration = firstGeneration;
            this.lastGeneration = lastGeneration;
            runtimePropertyValues = null;

            validIgnoringStreamingCount = 0;
            // An open-ended hole (int.MaxValue) has seen no user change yet. Adding 1 to
            // int.MaxValue would also overflow to int.MinValue.
            if (lastGeneration == int.MaxValue) {
                mostRecentGenerationAffectedByUser = 0;
            } else {
                // A closed hole counts the generation just after its last one as affected by the
                // user. For example, lastGeneration 41 gives 42.
                mostRecentGenerationAffectedByUser = lastGeneration + 1;
            }
            // Zero means the hole has not been invalidated yet.
            mostRecentInvalidationGeneration = 0;

            computedValuesValidIgnoringStreamingNoLongerInMux = false;
        }

        /// <summary>
        /// Migrate from a transient transaction hole to the shared state.
        /// </summary>
        /// <param name="limitationSource">The limitation source responsible for the call to migrate.</param>
        /// <param name="readPropertyThreadSafeTransientTransactionContext">The context for the transient transaction where the value to migrate is seen.</param>
        /// <param name="firstGenerationOfReadProperty">The first generation where the value is valid.</param>
        /// <param name="lastGenerationOfReadProperty">The last generation where the value is valid.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to migrate.</param>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to be migrated.</param>
        /// <param name="waitingThreadsThatIsNoLongerInValiditySpan">Threads waiting for runtime property value that shall signal.</param>
        /// <returns>The new value for mostRecentTransientTransactionHole</returns>
        public RuntimePropertyTransientTransactionHole<T> Migrate(
            ILimitationSource limitationSource,
            ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext,
            int firstGenerationOfReadProperty,
            int lastGenerationOfReadProperty,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState,
            NonSharedRuntimePropertyValue<T> runtimePropertyValue,
            out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan) {

            // The hole passes its own fields by ref to the lock object, so migration updates the
            // hole under the owner's lock. The returned hole becomes the new most recent hole.
            return lockObject.MigrateFromHole(
                limitationSource,
                readPropertyThreadSafeTransientTransactionContext,
                firstGenerationOfReadProperty,
                lastGenerationOfReadProperty,
                ref runtimePropertyValues,
                ref validIgnoringStreamingCount,
                ref this.computedValuesValidIgnoringStreamingNoLongerInMux,
                ref runtimePropertyValueInvalidationState,
                this,
                runtimePropertyValue,
                out waitingThreadsThatIsNoLongerInValiditySpan);
        }

        /// <summary>
        /// Get the nesting level for the provided transient transaction hole.
        /// </summary>
        /// <param name="runtimePropertyTransientTransactionHole">The <see cref="RuntimePropertyTransientTransactionHole{T}"/> to get nesting level for, may be null.</param>
        /// <returns>The nesting level for the provided transient transaction hole or 0 for non-existent transient transaction holes.</returns>
        public static int GetNestingLevel(RuntimePropertyTransientTransactionHole<T> runtimePropertyTransientTransactionHole) {
            // A null hole means no transient transaction is involved and counts as nesting level
            // 0.
            if (runtimePropertyTransientTransactionHole == null) {
                return 0;
            } else {
                return runtimePropertyTransientTransactionHole.ThreadSafeTransientTransactionContext.NestingLevel;
            }
        }

        /// <summary>
        /// Function used when restoring triggers for value valid in live after rollback.
        /// </summary>
        public void RestoreTriggersAtTransientTransactionRollback() {
            // Rollback works on the owning override's state for this hole's context, not only on
            // this hole.
            lockObject.RestoreTriggersAtTransientTransactionRollback(threadSafeTransientTransactionContext);
        }

        /// <summary>
        /// Close the transient transaction hole for the transient transaction specified.
        /// </summary>
        /// <param name="currentGeneration">The current generation.</param>
        public void Close(int currentGeneration) {
            // Closing goes through the lock object, so the owner's hole pointer and trigger are
            // updated together with the hole.
            lockObject.CloseRuntimePropertyTransientTransactionHole(this, currentGeneration);
        }

        /// <summary>
        /// Gets the thread safe transient transaction context of this hole.
        /// </summary>
        public ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
        {
            get
            {
                return this.threadSafeTransientTransactionContext;
            }
        }

        /// <summary>
        /// Gets the lock object.
        /// </summary>
        public IRuntimePropertyMultiplexorLockObject<T> LockObject
        {
            get
            {
                return lockObject;
            }
        }

        /// <summary>
        /// Gets the mux containing this hole.
        /// </summary>
        public RuntimePropertyMultiplexor<T> Mux {
            get {
                return lockObject.RuntimePropertyMultiplexor;
            }
        }

        /// <summary>
        /// Gets the last generation this hole has influence over.
        /// </summary>
        public int LastGeneration {
            get {
                return lastGeneration;
            }
        }

        /// <summary>
        /// Extend the hole to start at a new generation.
        /// </summary>
        /// <param name="newFirstGen">The first generation for which the hole shall be aware.</param>
        /// <param name="holeFirstGen">The first generation of the hole.</param>
        /// <returns>True if change occurred to first gen.</returns>
        public bool Extend(int newFirstGen, out int holeFirstGen) {

            // A hole may never start before its transaction's first generation. For example, if
            // the transaction starts at 10, Extend(8) throws.
            if (threadSafeTransientTransactionContext.FirstGeneration > newFirstGen) {
                throw new InvalidOperationException("Attempt to extend a runtime property transient transaction hole beyond the first generation of the transient transaction.");
            }

            // Extend only moves the start earlier. A later or equal newFirstGen leaves the hole
            // unchanged and reports the current start.
            if (newFirstGen < firstGeneration) {
                firstGeneration = newFirstGen;
                holeFirstGen = newFirstGen;
                return true;
            } else {
                holeFirstGen = firstGeneration;
                return false;
            }
        }

        /// <summary>
        /// Extend the hole to start at a new generation when migrating a value from hole to live state.
        /// </summary>
        /// <param name="newFirstGen">The first generation for which the hole shall be aware.</param>
        /// <returns>The first generation before extending the hole.</returns>
        public int ExtendDueToMigration(int newFirstGen) {

            if (threadSafeTransientTransactionContext.FirstGeneration > newFirstGen) {
                throw new InvalidOperationException("Attempt to extend a runtime property transient transaction hole during migration beyond the first generation of the transient transaction.");
            }

            // The start is saved before it is changed, so the caller receives the pre-extension
            // first generation.
            int threadSafeTransientTransactionFirstGeneration = firstGeneration;

            // Migration must strictly extend the hole. An equal or later start throws, because
            // that means the hole has already been extended.
            if (newFirstGen < firstGeneration) {
                firstGeneration = newFirstGen;
                return threadSafeTransientTransactionFirstGeneration;

            } else {
                throw new InvalidOperationException("Attempt to extend a runtime property transient transaction hole which has already been extended.");
            }
        }

        /// <summary>
        /// Migrate the generation with property value provided.
        /// </summary>
        /// <param name="runtimePropertyValue">The runtime property value, may not be null.</param>
        public void MigrateTo(NonSharedRuntimePropertyValue<T> runtimePropertyValue) {

            if (this.runtimePropertyValues == null) {
                // The first migrated value creates a one-element array instead of resizing a null
                // array.
                this.runtimePropertyValues = new RuntimePropertyValue<T>[] { runtimePropertyValue };
            } else {
                // The migrated value is put at index 0 and the existing values move up one place.
                // For example, [b, c] becomes [a, b, c].
                RuntimePropertyValue<T>[] newRuntimePropertyValues = new RuntimePropertyValue<T>[this.runtimePropertyValues.Length + 1];

                newRuntimePropertyValues[0] = runtimePropertyValue;
                for (int i = 0; i < this.runtimePropertyValues.Length; i++) {
                    newRuntimePropertyValues[i + 1] = this.runtimePropertyValues[i];
                }

                this.runtimePropertyValues = newRuntimePropertyValues;
            }

            // The count goes up only when the value carries no InvalidDueToUserOrDetached flag.
            // This keeps validIgnoringStreamingCount in step with the array.
            if ((runtimePropertyValue.RuntimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached) == 0) {
                validIgnoringStreamingCount++;
            }
        }

        #region Set/Override value or value factory

        /// <summary>
        /// Lookup or insert runtime property value.
        /// </summary>
        /// <param name="currentThreadGeneration">The current generation for the thread executing the lookup (in case it is a <see cref="TransientTransaction"/>).</param>
        /// <param name="ownerNode">The <see cref="DocumentNode"/> owning the runtime property value.</param>
        /// <param name="runtimePropertyMultiplexor">The runtime property multiplexor containing the hole.</param>
        /// <param name="needsTrigger">Return value; if <code>true</code> the caller needs to set up the returned <paramref name="runtimePropertyValue"/> or the returned <paramref name="insertedRuntimePropertyValue"/> in case it did not extend an existing object.</param>
        /// <param name="runtimePropertyValue">If the function returns <code>true</code>, then this is an out-parameter that contains the runtime property value extending the list in the hole.</param>
        /// <param name="insertedRuntimePropertyValue">If a new runtime property value was inserted, this is its value. Otherwise <code>null</code>.</param>
        /// <param name="insertedRuntimePropertyValueValidity">The <see cref="RuntimePropertyValueValidity"/> if <paramref name="insertedRuntimePropertyValue"/> is non-null.</param>
        public void LookupOrInsertRuntimePropertyValue(int currentThreadGeneration, DocumentNode ownerNode, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, out bool needsTrigger, out RuntimePropertyValue<T> runtimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity) {

            // firstGeneration is passed for both the attach generation and the ignoring-streaming
            // generation, so an inserted value always starts at the hole's start.
            RuntimePropertyValueArray.LookupOrInsertRuntimePropertyValue(
                ref runtimePropertyValues,
                ref validIgnoringStreamingCount,
                ref computedValuesValidIgnoringStreamingNoLongerInMux,
                ref lastGeneration,
                ref mostRecentGenerationAffectedByUser,
                ref mostRecentInvalidationGeneration,
                currentThreadGeneration,
                ownerNode,
                firstGeneration,
                firstGeneration,
                this,
                out needsTrigger,
                out runtimePropertyValue,
                out insertedRuntimePropertyValue,
                out insertedRuntimePropertyValueValidity);
        }

        #endregion

        #region Invalidation

        /// <summary>
        /// Trigger on detach or user modification in Live.
        /// </summary>
        /// <param name="invalidationLevel">The <see cref="InvalidationLevel"/>.</param>
        /// <param name="changedProperty">The <see cref="ChangedProperty"/> that, when touched, should be marked as changed.</param>
        /// <param name="runtimePropertyMultiplexor">The runtime property multiplexor containing this hole.</param>
        /// <param name="mostRecentHoleForOpenTransientTransaction">The most recent hole for the open transient transaction, if any.</param>
        /// <param name="trigger">The trigger for the hole, if any.</param>
        /// <param name="documentViewId">The document view id for the trigger, if any.</param>
        /// <param name="currentGeneration">The current generation with which the value must be marked as invalidated.</param>
        /// <param name="isStreaming">True if it is the streaming snapshot that is affected.</param>
        /// <param name="invalidatedIgnoringStreaming">True if we invalidated ignoring streaming.</param>
        /// <param name="triggerToTearDown">The trigger to tear down if any.</param>
        /// <param name="documentViewForTriggerTearDown">The document view specific to the trigger to tear down.</param>
        /// <returns>The <see cref="IRuntimePropertyValueState{T}"/> for the value after the change.</returns>
        public IRuntimePropertyValueState<T>[] CloseValiditySpanDueToDetachOrUserModificationInLive(InvalidationLevel invalidationLevel, ChangedProperty changedProperty, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, int currentGeneration, bool isStreaming, out bool invalidatedIgnoringStreaming, out Trigger triggerToTearDown, out int documentViewForTriggerTearDown) {

            // The owner's hole pointer, trigger and view id pass through unchanged from the
            // caller. The trigger to tear down is returned to the caller, not torn down here.
            return RuntimePropertyValueArray.CloseValiditySpanDueToDetachOrUserModificationInLive(
                invalidationLevel,
                changedProperty,
                runtimePropertyMultiplexor,
                ref lastGeneration,
                ref runtimePropertyValues,
                ref mostRecentGenerationAffectedByUser,
                ref mostRecentInvalidationGeneration,
                ref validIgnoringStreamingCount,
                ref computedValuesValidIgnoringStreamingNoLongerInMux,
                ref mostRecentHoleForOpenTransientTransaction,
                this,
                ref trigger,
                ref documentViewId,
                currentGeneration,
                isStreaming,
                out invalidatedIgnoringStreaming,
                out triggerToTearDown,
                out documentViewForTriggerTearDown);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Remove value in the hole. Attention! This method may not be used to remove values due to exceptions, since it will not remove the transient transaction hole.
        /// </summary>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to remove, may not be null.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to remove.</param>
        public void Remove(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) {

            // The lock object is passed in place of this, so the removal runs under the owning
            // override's lock.
            TransientTransactionRuntimePropertyValueArray.Remove(lockObject, ref runtimePropertyValues, runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux);
        }

        /// <summary>
        /// Remove a value due to an exception. This will work even if there are no values left in the hole.
        /// </summary>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to remove, may not be null.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to remove.</param>
        public void RemoveDueToException(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) {

            // This overload goes through the lock object, which calls back the overload below with
            // the owner's hole pointer, trigger and view id.
            lockObject.RemoveValueFromHoleDueToException(this, runtimePropertyValue, ref runtimePropertyValueInvalidationState);
        }

        /// <summary>
        /// Remove a value due to an exception. This will work even if there are no values left in the hole.
        /// </summary>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to remove, may not be null.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to remove.</param>
        /// <param name="mostRecentHoleForOpenTransientTransaction">The most recent transient transaction hole for the transient transaction.</param>
        /// <param name="trigger">Trigger for the runtime property value.</param>
        /// <param name="documentViewId">The document view id for the trigger setup.</param>
        /// <param name="runtimePropertyMultiplexor">The runtime property multiplexor.</param>
        public void RemoveDueToException(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor) {
            // The hole passes itself as the hole argument, so that when it is emptied the owner
            // can drop it as the most recent hole.
            TransientTransactionRuntimePropertyValueArray.RemoveDueToException(lockObject, runtimePropertyMultiplexor, ref runtimePropertyValues, runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction, this, ref trigger, ref documentViewId);
        }

        /// <summary>
        /// Callback triggered when the validity state of a value in the hole has changed locally in this thread.
        /// </summary>
        /// <param name="lastGenerationForRuntimePropertyValue">The last generation for the runtime property value.</param>
        /// <param name="isValidInLiveIgnoringStreaming">True if the value is valid in the live snapshot.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state for the runtime property value.</param>
        public void OnRuntimePropertyValueInvalidationStateChanged(int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) {

            // The call is routed through the lock object because the owner holds the trigger and
            // hole pointer that the change may update.
            lockObject.OnRuntimePropertyValueInvalidationStateChangedForValueInHole(this, lastGenerationForRuntimePropertyValue, isValidInLiveIgnoringStreaming, ref runtimePropertyValueInvalidationState);
        }

        /// <summary>
        /// Signals if trigger is needed. One case is when the hole does not contain any value valid for the complementary space in live ignoring streaming.
        /// </summary>
        /// <returns>True if trigger is needed.</returns>
        public bool NeedsTriggers() {

            // Both values are passed by ref, so the check may update the count or the shortcut
            // flag as a side effect.
            return RuntimePropertyValueArray.NeedsTrigger(ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux);
        }

        /// <summary>
        /// Get last <see cref="RuntimePropertyValue{T}"/> in the hole, that is first <see cref="RuntimePropertyValue{T}"/> valid first before the hole.
        /// </summary>
        /// <returns>The <see cref="RuntimePropertyValue{T}"/> valid first before the hole.</returns>
        public RuntimePropertyValue<T> GetLast() {

            // No lock is taken here. The caller must already hold the lock object's lock, because
            // the array can be swapped concurrently.
            return RuntimePropertyValueArray.GetLast(runtimePropertyValues);
        }

        /// <summary>
        /// Add invalidation declarer.
        /// </summary>
        /// <param name="threadSafeInvalidationTarget">The <see cref="IThreadSafeInvalidationTarget"/> to add.</param>
        /// <param name="declarer">The <see cref="ReferenceTriggerDeclarer{T}"/> to add.</param>
        /// <param name="runtimePropertyMultiplexor">The parent mux, used for checking if we have been demuxed.</param>
        /// <returns>Unfolded closure, to be used for calling Declare() and Free() outside of lock.</returns>
        public UnfoldClosure<T, IThreadSafeInvalidationTarget> AddInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor) {

            // No lock is taken here. The caller holds the owner's lock and calls Declare and Free
            // through the returned closure after releasing it.
            return RuntimePropertyValueArray.AddInvalidationDeclarer(runtimePropertyValues, threadSafeInvalidationTarget, declarer, runtimePropertyMultiplexor);
        }

        /// <summary>
        /// Remove invalidation declarer.
        /// </summary>
        /// <param name="threadSafeInvalidationTarget">The <see cref="IThreadSafeInvalidationTarget"/> to remove.</param>
        /// <param name="declarer">The <see cref="ReferenceTriggerDeclarer{T}"/> to remove.</param>
        /// <param name="runtimePropertyMultiplexor">The parent mux, used for checking if we have been demuxed.</param>
        /// <returns>Possible trigger to set to null.</returns>
        public Trigger RemoveInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor) {

            return RuntimePropertyValueArray.RemoveInvalidationDeclarer(runtimePropertyValues, threadSafeInvalidationTarget, declarer, runtimePropertyMultiplexor);
        }

        /// <summary>
        /// Try to insert the trigger in the transient transaction hole.
        /// </summary>
        /// <param name="trigger">The <see cref="Trigger"/> of the runtime property multiplexor.</param>
        /// <param name="triggerThatHasBeenSetUp">The <see cref="Trigger"/> that has been set up, may not be null.</param>
        /// <returns>True if the set up trigger should be kept.</returns>
        public bool TryInsertTrigger(ref Trigger trigger, Trigger triggerThatHasBeenSetUp) {

            // The trigger is owned by the caller and passed by ref. This hole only supplies its
            // validity counts for the keep-or-drop decision.
            return RuntimePropertyValueArray.TryInsertTrigger(ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref trigger, triggerThatHasBeenSetUp);
        }

        /// <summary>
        /// Callback for when the validity state of a value in the hole has changed locally in this thread.
        /// </summary>
        /// <param name="lockObject">The lock object for the runtime property multiplexor containing this hole.</param>
        /// <param name="lastGenerationForRuntimePropertyValue">The last generation for which the runtime property value is valid.</param>
        /// <param name="isValidInLiveIgnoringStreaming">True if value became valid in the live snapshot.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state for the value.</param>
        /// <param name="runtimePropertyMultiplexor">The runtime property multiplexor containing this hole.</param>
        /// <param name="mostRecentHoleForOpenTransientTransaction">Most recent hole for the transient transaction, if any.</param>
        /// <param name="trigger">The trigger for the hole, if any.</param>
        /// <param name="documentViewId">The document view id for the trigger, if any.</param>
        public void OnRuntimePropertyValueInvalidationStateChanged(IRuntimePropertyMultiplexorLockObject<T> lockObject, int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor) {

            // this is passed as the hole, so the shared helper updates the hole's counts and the
            // owner's trigger state together.
            TransientTransactionRuntimePropertyValueArray.OnRuntimePropertyValueInvalidationStateChanged(lockObject, runtimePropertyMultiplexor, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentGenerationAffectedByUser, ref mostRecentHoleForOpenTransientTransaction, this, ref trigger, ref documentViewId, lastGenerationForRuntimePropertyValue, isValidInLiveIgnoringStreaming, ref runtimePropertyValueInvalidationState);
        }

        #endregion
    }
}
