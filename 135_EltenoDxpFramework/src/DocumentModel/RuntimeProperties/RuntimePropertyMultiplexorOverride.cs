using System.Collections.Generic;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {
    /// <summary>
    /// Class used by <see cref="SharedRuntimePropertyMultiplexor{T}"/> when the shared runtime property value is overridden in a local <see cref="TransientTransaction"/>.
    /// </summary>
    /// <typeparam name="T">The type of the runtime property value.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class RuntimePropertyMultiplexorOverride<T> : IRuntimePropertyMultiplexorOverride, IRuntimePropertyMultiplexorLockObject<T>, IRuntimePropertyValueOwner<T> {

        /// <summary>
        /// The overridden values.
        /// </summary>
        private RuntimePropertyValue<T>[] runtimePropertyValues;

        /// <summary>
        /// The trigger for the overridden values, if any.
        /// </summary>
        private Trigger trigger;

        /// <summary>
        /// The document view id for the trigger, if any.
        /// </summary>
        private int documentViewId;

        /// <summary>
        /// The count of how many values in the array that are valid ignoring streaming.
        /// </summary>
        private int validIgnoringStreamingCount;

        /// <summary>
        /// Flag used to shortcut computing valid ignoring streaming after migration.
        /// </summary>
        private bool computedValuesValidIgnoringStreamingNoLongerInMux;

        /// <summary>
        /// True while the trigger is being set up.
        /// </summary>
        private bool triggerIsBeingSetUp;

        /// <summary>
        /// The most recent generation affected by user.
        /// </summary>
        private int mostRecentGenerationAffectedByUser;

        /// <summary>
        /// The most recent invalidation generation.
        /// </summary>
        private int mostRecentInvalidationGeneration;

        /// <summary>
        /// The last generation for which the override is valid.
        /// </summary>
        private int lastGeneration;

        /// <summary>
        /// The most recent hole for the open transient transaction, if any.
        /// </summary>
        private RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction;

        /// <summary>
        /// The owning runtime property multiplexor.
        /// </summary>
        private readonly SharedRuntimePropertyMultiplexor<T> runtimePropertyMultiplexor;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimePropertyMultiplexorOverride{T}"/> class.
        /// </summary>
        /// <param name="runtimePropertyMultiplexor">The owning runtime property multiplexor.</param>
        /// <param name="runtimePropertyValues">The overridden values.</param>
        /// <param name="validIgnoringStreamingCount">The count of values valid ignoring streaming.</param>
        /// <param name="trigger">The trigger for the overridden values, if any.</param>
        public RuntimePropertyMultiplexorOverride(SharedRuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, RuntimePropertyValue<T>[] runtimePropertyValues, int validIgnoringStreamingCount, Trigger trigger) {
            // The override keeps a reference to the owning mux for its whole life; every
            // delegating call below passes this mux on.
            this.runtimePropertyMultiplexor = runtimePropertyMultiplexor;
            this.runtimePropertyValues = runtimePropertyValues;
            // int.MaxValue marks the override as open-ended, so it stays valid for every later
            // generation until an invalidation closes its span.
            lastGeneration = int.MaxValue;
            this.validIgnoringStreamingCount = validIgnoringStreamingCount;
            // Starts false so that the first count of values valid ignoring streaming is taken
            // from validIgnoringStreamingCount and not short-cut.
            computedValuesValidIgnoringStreamingNoLongerInMux = false;
            // Zero means no user modification has been recorded yet.
            mostRecentGenerationAffectedByUser = 0;
            this.trigger = trigger;
            // No trigger set-up is in flight at construction, even when a trigger is passed in.
            triggerIsBeingSetUp = false;
            // Zero stands for no document view recorded for the trigger yet.
            documentViewId = 0;
        }

        /// <summary>
        /// Gets the <see cref="RuntimePropertyTransientTransactionHole{T}"/> that first generation of the runtime property value. All values valid later generations should not be part of the hole.
        /// </summary>
        public int FirstGenerationOfParentHole {
            get {
                // The override itself has no parent hole, so it reports -1. That is below any
                // hole's first generation, which is set by the hole's constructor or by Extend.
                return -1;
            }
        }

        #region IRuntimePropertyMultiplexorOverride

        /// <summary>
        /// Gets the lock object.
        /// </summary>
        public IRuntimePropertyMultiplexorLockObject<T> LockObject
        {
            get
            {
                // The override is its own lock object. The lock(this) blocks below and the holes
                // that hold this lock object share one monitor, so a hole's fields are changed
                // under the same lock as the override's.
                return this;
            }
        }

        /// <summary>
        /// Gets the <see cref="RuntimePropertyMultiplexor{T}"/>.
        /// </summary>
        public RuntimePropertyMultiplexor<T> RuntimePropertyMultiplexor
        {
            get
            {
                return runtimePropertyMultiplexor;
            }
        }

        /// <summary>
        /// Gets the <see cref="RuntimePropertyMultiplexor{T}"/>.
        /// </summary>
        public RuntimePropertyMultiplexor<T> Mux
        {
            get
            {
                return runtimePropertyMultiplexor;
            }
        }

        /// <summary>
        /// Gets the <see cref="ThreadSafeTransientTransactionContext"/> for the transient transaction where the overridden value is seen.
        /// </summary>
        public ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
        {
            get
            {
                // The override is not bound to any transient transaction, so it has no context.
                // Callers must treat null as the shared, non-transactional case.
                return null;
            }
        }

        /// <summary>
        /// Gets the most recent generation affected by user without locking.
        /// </summary>
        public int MostRecentGenerationAffectedByUserWithoutSynchronization
        {
            get
            {
                // This read takes no lock, so it may return a value another thread is still
                // changing. Use it only where a stale generation is acceptable.
                return mostRecentGenerationAffectedByUser;
            }
        }

        /// <summary>
        /// Callback triggered when the validity state of a value in a hole has changed locally in this thread.
        /// </summary>
        /// <param name="runtimePropertyTransientTransactionHole">The hole for which the validity state has changed.</param>
        /// <param name="lastGenerationForRuntimePropertyValue">The last generation for the runtime property value.</param>
        /// <param name="isValidInLiveIgnoringStreaming">True if the value is valid in the live snapshot.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state for the runtime property value.</param>
        public void OnRuntimePropertyValueInvalidationStateChangedForValueInHole(RuntimePropertyTransientTransactionHole<T> runtimePropertyTransientTransactionHole, int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) {
            // Double dispatch: the hole updates its own counts, but it needs the override's hole
            // pointer, trigger and document view id by ref, because these fields live on the
            // override and are shared by all its holes.
            runtimePropertyTransientTransactionHole.OnRuntimePropertyValueInvalidationStateChanged(this, lastGenerationForRuntimePropertyValue, isValidInLiveIgnoringStreaming, ref runtimePropertyValueInvalidationState, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, runtimePropertyMultiplexor);
        }

        #endregion
        #region IRuntimePropertyMultiplexorLockObject

        /// <summary>
        /// Remove the value from hole due to exception in value factory.
        /// </summary>
        /// <param name="runtimePropertyTransientTransactionHole">The <see cref="RuntimePropertyTransientTransactionHole{T}"/>, may not be null.</param>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to remove, may not be null.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to remove.</param>
        public void RemoveValueFromHoleDueToException(
            RuntimePropertyTransientTransactionHole<T> runtimePropertyTransientTransactionHole,
            RuntimePropertyValue<T> runtimePropertyValue,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            // The hole's fields are passed together with the override's hole pointer, trigger and
            // view id, so that removing the last value can also detach the hole from the override.
            runtimePropertyTransientTransactionHole.RemoveDueToException(runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, runtimePropertyMultiplexor);
        }

        /// <summary>
        /// Migrate from a transient transaction hole to the shared state.
        /// </summary>
        /// <param name="limitationSource">The limitation source.</param>
        /// <param name="readPropertyThreadSafeTransientTransactionContext">The context for the transient transaction where the value to migrate is seen.</param>
        /// <param name="firstGenerationOfReadProperty">The first generation where the value is valid.</param>
        /// <param name="lastGenerationOfReadProperty">The last generation where the value is valid.</param>
        /// <param name="holeRuntimePropertyValues">The array of runtime property values in the hole.</param>
        /// <param name="holeValidIgnoringStreamingCount">The count for how many runtime property values in the hole that is valid ignoring streaming.</param>
        /// <param name="holeComputedValuesValidIgnoringStreamingNoLongerInMux">Flag used to shortcut computing valid ignoring streaming after migration.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to migrate.</param>
        /// <param name="source">The <see cref="RuntimePropertyTransientTransactionHole{T}"/> to migrate from, may be null.</param>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to migrate, may not be null</param>
        /// <param name="waitingThreadsThatIsNoLongerInValiditySpan">Threads waiting for runtime property value that shall signal.</param>
        /// <returns>The new hole.</returns>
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
            out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan) {

            // The hole's own array, count and flag are passed by ref, so the shared Migrate helper
            // rewrites the hole's state instead of the override's. The caller receives a new hole,
            // which may differ from source.
            return TransientTransactionRuntimePropertyValueArray.Migrate<T>(
                this,
                runtimePropertyMultiplexor,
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

        /// <summary>
        /// Migrate from a transient transaction hole to the shared state.
        /// </summary>
        /// <param name="limitationSource">The limitation source.</param>
        /// <param name="readPropertyThreadSafeTransientTransactionContext">The context for the transient transaction where the value to migrate is seen.</param>
        /// <param name="firstGenerationOfReadProperty">The first generation where the value is valid.</param>
        /// <param name="lastGenerationOfReadProperty">The last generation where the value is valid.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to migrate.</param>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to migrate, may not be null</param>
        /// <param name="waitingThreadsThatIsNoLongerInValiditySpan">Threads waiting for runtime property value that shall signal.</param>
        /// <returns>The new hole.</returns>
        public RuntimePropertyTransientTransactionHole<T> Migrate(
            ILimitationSource limitationSource,
            ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext,
            int firstGenerationOfReadProperty,
            int lastGenerationOfReadProperty,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState,
            NonSharedRuntimePropertyValue<T> runtimePropertyValue,
            out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan) {

            // This is the same helper as MigrateFromHole, but it uses the override's own array and
            // counters and passes a null source, because the value does not come from a hole.
            return TransientTransactionRuntimePropertyValueArray.Migrate<T>(
                this,
                runtimePropertyMultiplexor,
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

        /// <summary>
        /// Try to insert the trigger in the transient transaction hole.
        /// </summary>
        /// <param name="triggerThatHasBeenSetUp">The <see cref="Trigger"/> that has been set up, may not be null.</param>
        /// <returns>True if the set up trigger should be kept.</returns>
        public bool TryInsertTrigger(Trigger triggerThatHasBeenSetUp) {

            // triggerIsBeingSetUp is passed by ref so the helper can clear it once the trigger is
            // kept or refused. Without this, later lookups would keep treating set-up as pending.
            return TransientTransactionRuntimePropertyValueArray.TryInsertTrigger<T>(this, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref triggerIsBeingSetUp, triggerThatHasBeenSetUp);
        }

        /// <summary>
        /// Callback when set up of trigger failed for some reason.
        /// </summary>
        public void OnSetupTriggerFailed() {
            // Only the set-up flag is reset. The trigger field is left as it was, so a failed
            // set-up can be tried again.
            TransientTransactionRuntimePropertyValueArray.OnSetupTriggerFailed<T>(this, ref triggerIsBeingSetUp);
        }

        #endregion

        #region Override value or value factory

        /// <summary>
        /// Lookup or insert runtime property value.
        /// </summary>
        /// <param name="currentThreadGeneration">The current generation for the thread executing the lookup (in case it is a <see cref="TransientTransaction"/>).</param>
        /// <param name="ownerNode">The <see cref="DocumentNode"/> owning the runtime property value. Is used to find out in which tree the node belongs in multi tree case. May not be null.</param>
        /// <param name="dependencyDeclarer">The <see cref="StatelessDependencyDeclarer"/> that shall be informed in case there already is a <see cref="RuntimePropertyValue{T}"/>.</param>
        /// <param name="firstGeneration">The first generation for which the latest attaching shall occur, if value is inserted.</param>
        /// <param name="firstGenerationIgnoringStreaming">The first generation for which the last computed valid ignoring streaming shall occur, if value is inserted.</param>
        /// <param name="useDocumentViewFromTriggerSetup">If true, document view from trigger setup shall be used for setting value.</param>
        /// <param name="documentViewFromTriggerSetup">The document view to use when setting a value.</param>
        /// <param name="foundRuntimePropertyValue">The found <see cref="RuntimePropertyValue{T}"/>, null if not found. If returned non-null, the calling code should <see cref="RuntimePropertyValue{T}.TrySetValueIfNotSet(bool, bool, T)"/> to try to set some value.</param>
        /// <param name="insertedRuntimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> inserted by this call.</param>
        /// <param name="insertedRuntimePropertyValueValidity">The <see cref="RuntimePropertyValueValidity"/> for value inserted, only valid if insertedRuntimePropertyValue is non-null.</param>
        public void LookupOrInsertRuntimePropertyValue(int currentThreadGeneration, DocumentNode ownerNode, StatelessDependencyDeclarer dependencyDeclarer, int firstGeneration, int firstGenerationIgnoringStreaming, out bool useDocumentViewFromTriggerSetup, out DocumentView documentViewFromTriggerSetup, out RuntimePropertyValue<T> foundRuntimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity) {

            // Every mutable field is passed by ref, so the helper can insert a value, open a hole
            // or start a trigger set-up as one step under the helper's locking.
            TransientTransactionRuntimePropertyValueArray.LookupOrInsertRuntimePropertyValue<T>(this, ref runtimePropertyValues, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref triggerIsBeingSetUp, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, ref lastGeneration, ref mostRecentGenerationAffectedByUser, ref mostRecentInvalidationGeneration, currentThreadGeneration, ownerNode, dependencyDeclarer, firstGeneration, firstGenerationIgnoringStreaming, out useDocumentViewFromTriggerSetup, out documentViewFromTriggerSetup, out foundRuntimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
        }

        #endregion

        #region Tt Hole

        /// <summary>
        /// Create or extend existing hole for value computed in provided context.
        /// </summary>
        /// <param name="firstGen">First gen for which the hole shall be valid.</param>
        /// <param name="context">The <see cref="ThreadSafeTransientTransactionContext"/> for which the hole shall be generated.</param>
        /// <param name="holeFirstGen">The first generation of the hole.</param>
        /// <returns>True if a new transient transaction hole shall be created.</returns>
        public bool CreateOrExtendHoleForComputingValue(int firstGen, ThreadSafeTransientTransactionContext context, out int holeFirstGen) {

            // The hole pointer, trigger and view id are passed by ref because opening a new hole
            // replaces mostRecentHoleForOpenTransientTransaction on the override.
            return TransientTransactionRuntimePropertyValueArray.CreateOrExtendHoleForComputingValue<T>(this, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, runtimePropertyMultiplexor, firstGen, context, out holeFirstGen);
        }

        #endregion

        #region Invalidation

        /// <summary>
        /// Trigger on detach or user modification in Live.
        /// </summary>
        /// <param name="invalidationLevel">The <see cref="InvalidationLevel"/>.</param>
        /// <param name="changedProperty">The <see cref="ChangedProperty"/> that, when touched, should be marked as changed.</param>
        /// <param name="currentGeneration">The current generation with which the value must be marked as invalidated.</param>
        /// <param name="isStreaming">True if it is the streaming snapshot that is affected.</param>
        /// <param name="runtimePropertyMultiplexor">The owning runtime property multiplexor.</param>
        /// <param name="invalidated">True if trigger invalidated.</param>
        /// <param name="invalidatedIfStreamingIsIgnored">True if streaming was ignored and it caused the value to be invalidated.</param>
        /// <param name="shallRaiseEvents">True if event shall be raised for the invalidation.</param>
        /// <returns>The <see cref="IRuntimePropertyValueState{T}"/> for the value after the change.</returns>
        public IRuntimePropertyValueState<T>[] CloseValiditySpanDueToDetachOrUserModificationInLive(InvalidationLevel invalidationLevel, ChangedProperty changedProperty, int currentGeneration, bool isStreaming, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, out bool invalidated, out bool invalidatedIfStreamingIsIgnored, out bool shallRaiseEvents) {

            // The mux parameter is forwarded instead of the field. lastGeneration is passed by ref
            // so that invalidation can end the override's open-ended span.
            return TransientTransactionRuntimePropertyValueArray.CloseValiditySpanDueToDetachOrUserModificationInLive(invalidationLevel, changedProperty, currentGeneration, isStreaming, this, runtimePropertyMultiplexor, ref lastGeneration, ref runtimePropertyValues, ref mostRecentGenerationAffectedByUser, ref mostRecentInvalidationGeneration, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, out invalidated, out invalidatedIfStreamingIsIgnored, out shallRaiseEvents);
        }

        /// <summary>
        /// Close tt mux. Can only be called when closing the transient transaction.
        /// </summary>
        /// <param name="ttMux">The transient transaction mux to close.</param>
        /// <param name="currentGeneration">The current generation.</param>
        public void CloseRuntimePropertyTransientTransactionHole(RuntimePropertyTransientTransactionHole<T> ttMux, int currentGeneration) {

            // Closing a hole may clear mostRecentHoleForOpenTransientTransaction and change the
            // trigger, so both are passed by ref.
            TransientTransactionRuntimePropertyValueArray.CloseRuntimePropertyTransientTransactionHole<T>(this, runtimePropertyMultiplexor, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, ttMux, currentGeneration);
        }

        #endregion

        #region Rollback

        /// <summary>
        /// Restore triggers for runtime property values used during a transient transaction. Specifically, this removes trigger entries on (promoted) holes that has the destination node as owner and is materialized from the context provided.
        /// This method will also invalidate all values computed in transient transactions materialized from the provided context.
        /// This method is called when a transient transaction is rolled back and may perform complex bookkeeping.
        /// </summary>
        /// <param name="threadSafeTransientTransactionContext">The context that is being rolled back.</param>
        public void RestoreTriggersAtTransientTransactionRollback(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext) {

            // runtimePropertyValues and triggerIsBeingSetUp are passed by ref because rollback can
            // drop values computed in the rolled-back context and cancel a pending trigger set-up.
            TransientTransactionRuntimePropertyValueArray.RestoreTriggersAtTransientTransactionRollback<T>(
                this,
                runtimePropertyMultiplexor,
                ref validIgnoringStreamingCount,
                ref computedValuesValidIgnoringStreamingNoLongerInMux,
                ref mostRecentHoleForOpenTransientTransaction,
                ref trigger,
                ref documentViewId,
                ref triggerIsBeingSetUp,
                ref runtimePropertyValues,
                threadSafeTransientTransactionContext);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Callback triggered when the validity state has changed locally in this thread.
        /// </summary>
        /// <param name="lastGenerationForRuntimePropertyValue">The last generation for the runtime property value.</param>
        /// <param name="isValidInLiveIgnoringStreaming">True if the value is valid in the live snapshot.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state for the runtime property value.</param>
        public void OnRuntimePropertyValueInvalidationStateChanged(int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) {


            // The hole argument is null because the changed value belongs to the override's own
            // array and not to a hole.
            TransientTransactionRuntimePropertyValueArray.OnRuntimePropertyValueInvalidationStateChanged<T>(
                this,
                runtimePropertyMultiplexor,
                ref validIgnoringStreamingCount,
                ref computedValuesValidIgnoringStreamingNoLongerInMux,
                ref mostRecentGenerationAffectedByUser,
                ref mostRecentHoleForOpenTransientTransaction,
                null,
                ref trigger,
                ref documentViewId,
                lastGenerationForRuntimePropertyValue,
                isValidInLiveIgnoringStreaming,
                ref runtimePropertyValueInvalidationState);
        }

        /// <summary>
        /// Lookup runtime property value.
        /// </summary>
        /// <param name="currentThreadGeneration">The current generation for the thread executing the lookup (in case it is a <see cref="TransientTransaction"/>).</param>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> lookup up. (If found)</param>
        /// <returns>True if found.</returns>
        public bool LookupRuntimePropertyValue(int currentThreadGeneration, out RuntimePropertyValue<T> runtimePropertyValue) {

            // The lock keeps runtimePropertyValues from being replaced by another thread during
            // the search. Other methods swap the array by ref.
            lock(this) {
                return RuntimePropertyValueArray.LookupRuntimePropertyValue<T>(runtimePropertyValues, currentThreadGeneration, out runtimePropertyValue);
            }
        }

        /// <summary>
        /// Try to attempt to get the last value in the hole.
        /// </summary>
        /// <param name="runtimePropertyValue">The <see cref="IRuntimePropertyValue"/> for the last value in the hole.</param>
        /// <returns>True if a value was retrieved.</returns>
        public bool TryGetLast(out IRuntimePropertyValue runtimePropertyValue) {

            // The same lock as the lookup is held, so the last element is read from a consistent
            // array.
            lock(this) {
                return RuntimePropertyValueArray.TryGetLast(runtimePropertyValues, out runtimePropertyValue);
            }
        }

        /// <summary>
        /// Remove value in the hole. Attention! This method may not be used to remove values due to exceptions, since it will not remove the transient transaction hole.
        /// </summary>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to remove, may not be null.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to remove.</param>
        public void Remove(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) {

            // Only the override's array and counts change. The hole pointer and trigger are left
            // untouched, so this must not be used for exception cleanup.
            TransientTransactionRuntimePropertyValueArray.Remove(this, ref runtimePropertyValues, runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux);
        }

        /// <summary>
        /// Remove a value due to an exception. This will work even if there are no values left in the hole.
        /// </summary>
        /// <remarks>This method will not support the case where we are migrating a value into the live state and the exception is thrown by the runtime property value factory because we lack access to the migrated value.
        /// This case is then instead handled by a separate delegate call.</remarks>
        /// <param name="runtimePropertyValue">The <see cref="RuntimePropertyValue{T}"/> to remove, may not be null.</param>
        /// <param name="runtimePropertyValueInvalidationState">The invalidation state of the value to remove.</param>
        public void RemoveDueToException(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) {
            // Unlike Remove, this also passes the hole pointer and trigger, so cleanup can still
            // happen when the array becomes empty. The null hole means the value is the override's
            // own.
            TransientTransactionRuntimePropertyValueArray.RemoveDueToException(this, runtimePropertyMultiplexor, ref runtimePropertyValues, runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction, null, ref trigger, ref documentViewId);
        }

        /// <summary>
        /// Returns flag telling if array is empty.
        /// </summary>
        /// <returns>True if array is empty.</returns>
        public bool IsEmpty() {
            lock(this) {
                // The lock is held because the array reference can be swapped to or from an empty
                // array by concurrent removal or migration.
                return RuntimePropertyValueArray.IsEmpty(runtimePropertyValues);
            }
        }

        /// <summary>
        /// Gets value valid for latest live snapshot.
        /// </summary>
        /// <returns>The runtime property value for the latest live snapshot.</returns>
        public T GetLiveValue() {

            // The hole pointer is passed because the live value may have to come from the open
            // transaction's hole instead of the override's array.
            return TransientTransactionRuntimePropertyValueArray.GetLiveValue(this, runtimePropertyMultiplexor, ref mostRecentHoleForOpenTransientTransaction, ref runtimePropertyValues);
        }

        /// <summary>
        /// Add invalidation declarer.
        /// </summary>
        /// <param name="threadSafeInvalidationTarget">The <see cref="IThreadSafeInvalidationTarget"/> to add.</param>
        /// <param name="declarer">The <see cref="ReferenceTriggerDeclarer{T}"/> to add.</param>
        /// <param name="runtimePropertyMultiplexor">The parent mux, used for checking if we have been demuxed.</param>
        /// <returns>Unfolded closure, to be used for calling Declare() and Free() outside of lock.</returns>
        public UnfoldClosure<T, IThreadSafeInvalidationTarget> AddInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor) {
            // The declarer is registered under the lock. The returned closure lets Declare and
            // Free run after the lock is released, so callbacks never run under the mux lock.
            return TransientTransactionRuntimePropertyValueArray.AddInvalidationDeclarer(this, runtimePropertyMultiplexor, ref mostRecentHoleForOpenTransientTransaction, ref runtimePropertyValues, threadSafeInvalidationTarget, declarer);
        }

        /// <summary>
        /// Remove invalidation declarer.
        /// </summary>
        /// <param name="threadSafeInvalidationTarget">The <see cref="IThreadSafeInvalidationTarget"/> to remove.</param>
        /// <param name="declarer">The <see cref="ReferenceTriggerDeclarer{T}"/> to remove.</param>
        /// <param name="runtimePropertyMultiplexor">The parent mux, used for checking if we have been demuxed.</param>
        /// <returns>Possible trigger to set to null.</returns>
        public Trigger RemoveInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor) {
            // The returned trigger, if any, is for the caller to clear. The trigger field itself
            // is not passed here.
            return TransientTransactionRuntimePropertyValueArray.RemoveInvalidationDeclarer(this, runtimePropertyMultiplexor, ref mostRecentHoleForOpenTransientTransaction, ref runtimePropertyValues, threadSafeInvalidationTarget, declarer);
        }

        /// <summary>
        /// Set up trigger locked for streaming to ensure that it is working for all streaming snapshots.
        /// </summary>
        /// <param name="currentGeneration">The current generation for the thread executing the method call.</param>
        /// <returns>The <see cref="IRuntimePropertyValueState{T}"/> for the value after the change.</returns>
        public IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming(int currentGeneration) {
            // The array is passed by value, so this path can read values but cannot replace the
            // array. Only the invalidation generation is written back.
            return TransientTransactionRuntimePropertyValueArray.OnInvalidationTriggerFiredByStreaming<T>(this, ref mostRecentInvalidationGeneration, this.runtimePropertyValues, currentGeneration);
        }

        #endregion
    }
}
