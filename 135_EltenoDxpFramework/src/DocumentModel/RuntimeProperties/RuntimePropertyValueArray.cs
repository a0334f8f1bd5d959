using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
    /// <summary>
    /// Helpers over the per-multiplexor array of cached runtime property values. A null array is
    /// the only representation of "empty"; a non-null array always has at least one element,
    /// because Remove turns a one-element array back into null. Entries are kept in ascending
    /// ComputedInGeneration order. Changes never edit an array in place: they build a new array and
    /// write it back through the ref parameter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    static class RuntimePropertyValueArray
    {
        #region Static methods

        /// <summary>
        /// Called by the runtime property multiplexor when a declarer is added to a property that does
        /// not yet have an associated trigger. If necessary the method lazily creates the multiplexor trigger and
        /// sets up the internal data structures to reflect that a trigger exists.
        /// </summary>
        /// <remarks>
        /// Many multiplexors never have declarers added to them and because such multiplexors never need to compute
        /// we can save memory by not allocating the multiplexor's trigger.
        /// </remarks>
        public static UnfoldClosure<T, IThreadSafeInvalidationTarget> AddInvalidationDeclarer<T>(RuntimePropertyValue<T>[] runtimePropertyValues, IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, RuntimePropertyMultiplexor<T> runtimePropertMultiplexor)
        {
            // With no cached values there is no trigger to attach to, so the declarer is stored
            // folded on the multiplexor and unfolded later.
            if (IsEmpty(runtimePropertyValues))
            {
                runtimePropertMultiplexor.AddInvalidationDeclarerWithoutUnfolding(threadSafeInvalidationTarget, declarer);
                return null;
            }
            UnfoldClosure<T, IThreadSafeInvalidationTarget> retVal;
            // Only the most recently computed value can still be valid in live, so only the last
            // entry is offered the declarer.
            if (!GetLast(runtimePropertyValues).AddDeclarerIfValidInLive(threadSafeInvalidationTarget, declarer, out retVal))
            {
                // the last runtime property value has been closed. That doesn't mean that other cached runtime property values aren't still valid
                // (consider the case where an add column happens and then a new user action is created which adds a filter before the next computation
                // has taken place. In that case we have one valid trigger cannot simply be created and hooked up to all cached property values because
                // some may need to be computed again later on in time when the filter is no longer present.

                // Since we cannot hook up the trigger now and worry about everything at declaration time we have to make the "declarer part" of the
                // trigger "lazy". Put another way we cannot tell what declarer should be used to create the trigger that is being associated with the most
                // recently computed cached values because the values that are a part of the trigger may expand over time as they become revalidated
                // by another user action.
                runtimePropertMultiplexor.AddInvalidationDeclarerWithoutUnfolding(threadSafeInvalidationTarget, declarer);
                return null;
            }
            else
            {
                return retVal;
            }
        }

        /// <summary>
        /// Returns null for an empty (null) array. A non-null array is never zero-length, so the
        /// index never goes out of range.
        /// </summary>
        public static RuntimePropertyValue<T> GetLast<T>(RuntimePropertyValue<T>[] runtimePropertyValues)
        {
            if (runtimePropertyValues == null)
            {
                return null;
            }
            return runtimePropertyValues[runtimePropertyValues.Length - 1];
        }

        public static bool IsEmpty<T>(RuntimePropertyValue<T>[] runtimePropertyValues)
        {
            return runtimePropertyValues == null;
        }

        /// <summary>
        /// Hands back the trigger to tear down and clears the caller's field. The caller does the
        /// teardown itself, so the trigger can be disposed outside whatever lock the caller holds.
        /// </summary>
        public static Trigger CheckIfTriggerShouldBeTornDown(ref Trigger trigger, ref Int32 validIgnoringStreamingCount, ref Boolean computedValuesValidIgnoringStreamingNoLongerInMux,
            Boolean ownsTrigger)
        {
            // validIgnoringStreamingCount (including validity spans limited by streaming)
            // hitting zero when the associated transient transaction has been
            // rolled back is not an "event". See GlobalCommandHistory.RollbackLiveTransientTransaction for details.

            if (!ownsTrigger)
            {
                // A hole that is not the most recent hole for the open transient transaction does
                // not own the trigger, so it must never release it.
                return null;
            }
            Trigger retVal = null;
            // Teardown happens only when no value stays valid ignoring streaming and no computed
            // value is still waiting to re-enter the multiplexor.
            if ((validIgnoringStreamingCount < 1) && (!computedValuesValidIgnoringStreamingNoLongerInMux))
            {
                // trigger needs to be torn down. However the trigger may *not* be torn down by the code that calls this method.
                // therefore - set things to been torn down, but tear down the trigger.
                if (validIgnoringStreamingCount != 0)
                {
                    // The count may only fall to zero. A negative value means some decrement
                    // happened twice.
                    throw new InvalidOperationException("Unexpected negative counter");
                }

                retVal = trigger;
                trigger = null;
            }
            return retVal;
        }

        /// <summary>
        /// Adds the flags in newInvalidationState to the stored state. The counter drops once, and
        /// only when InvalidDueToUserOrDetached is newly set. For example, a state that already has
        /// Invalid and then receives Invalid|InvalidDueToUserOrDetached drops the counter by 1.
        /// Receiving the same flags again drops it by 0.
        /// </summary>
        public static void UpdateInvalidationState(ref Int32 validIgnoringStreamingCount, RuntimePropertyValueInvalidationState newInvalidationState,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            // Keeps only the flags not already set, so repeated invalidations are idempotent.
            RuntimePropertyValueInvalidationState newFlags = (~runtimePropertyValueInvalidationState) & newInvalidationState;
            if (((UInt32)newFlags) == 0)
            {
                // nothing that we don't already know about. Return early
                return;
            }
            if ((newFlags & RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached) != 0)
            {
                // and "event" - we need to decrement the appropriate counter (see GlobalCommandHistory.RollbackLiveTransientTransaction for details).
                validIgnoringStreamingCount -= 1;
            }
            runtimePropertyValueInvalidationState = runtimePropertyValueInvalidationState | newFlags;
        }

        /// <summary>
        /// Marks the property value as invalid when its invalidation trigger is fired by streaming.
        /// Returns null if the property value was already invalid.
        /// </summary>
        public static IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming<T>(IRuntimePropertyValueState<T> runtimePropertyValueState,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            // Streaming sets only Invalid, never InvalidDueToUserOrDetached, so the
            // valid-ignoring-streaming counter is left untouched.
            RuntimePropertyValueInvalidationState newInvalidationState = runtimePropertyValueInvalidationState | RuntimePropertyValueInvalidationState.Invalid;
            if (runtimePropertyValueInvalidationState == newInvalidationState)
            {
                return null;
            }
            else
            {
                runtimePropertyValueInvalidationState = newInvalidationState;
                return runtimePropertyValueState;
            }
        }

        /// <summary>
        /// Closes the validity span of a single runtime property value.
        /// </summary>
        /// <param name="invalidationLevel"></param>
        /// <returns>
        /// Returns the property value state, or null if the property value was already totally invalidated before the call.
        /// </returns>
        public static IRuntimePropertyValueState<T> CloseRuntimePropertyValueValiditySpanDueToDetachOrUserModificationInLive<T>(IRuntimePropertyValueState<T> runtimePropertyValueState,
            InvalidationLevel invalidationLevel,
            ref Int32 validIgnoringStreamingCount, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
        {
            if ((runtimePropertyValueInvalidationState & (RuntimePropertyValueInvalidationState.Invalid | RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached))
                == ((RuntimePropertyValueInvalidationState.Invalid | RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached)))
            {
                // a total invalidation has already happened and no need to continue
                return null;
            }
            // A live user change or detach invalidates the value outright, with both flags set.
            // Any other level comes from a switch of the streaming value set.
            if (invalidationLevel == InvalidationLevel.NotValidInLive)
            {
                RuntimePropertyValueInvalidationState declaredSomethingIsInvalidInLiveState = runtimePropertyValueInvalidationState | RuntimePropertyValueInvalidationState.Invalid |
                    RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached;

                UpdateInvalidationState(ref validIgnoringStreamingCount, declaredSomethingIsInvalidInLiveState, ref runtimePropertyValueInvalidationState);
                return runtimePropertyValueState;
            }
            else
            {
                // We are closing the validity span because we are switching to a new streaming value set.
                // Figure out whether the property was valid when read by thread computing values.
                if ((runtimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.Invalid) != 0)
                {
                    RuntimePropertyValueInvalidationState invalidIgnoringStreamingState = runtimePropertyValueInvalidationState | RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached;
                    UpdateInvalidationState(ref validIgnoringStreamingCount, invalidIgnoringStreamingState, ref runtimePropertyValueInvalidationState);
                }
                return runtimePropertyValueState;
            }
        }

        /// <summary>
        /// Intended to be invoked when the streaming values for the document changes.
        /// This is one of the most complicated operations in all of the Framework and it's important
        /// to be very "careful" or bugs may arise.
        /// </summary>
        public static IRuntimePropertyValueState<T>[] CloseValiditySpanDueToDetachOrUserModificationInLive<T>(InvalidationLevel invalidationLevel,
            ChangedProperty changedProperty, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor,
            ref Int32 lastGeneration, ref RuntimePropertyValue<T>[] runtimePropertyValues, ref Int32 mostRecentGenerationAffectedByUser,
            ref Int32 mostRecentInvalidationGeneration, ref Int32 validIgnoringStreamingCount,
            ref Boolean computedValuesValidIgnoringStreamingNoLongerInMux,
            ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction,
            RuntimePropertyTransientTransactionHole<T> ownerHole, ref Trigger trigger, ref Int32 documentViewId,
            Int32 currentGeneration, Boolean isStreaming, out Boolean invalidatedIgnoringStreaming, out Trigger triggerToTearDown, out Int32 documentViewForTriggerTearDown)
        {
            IRuntimePropertyValueState<T>[] retVal = null;

            // A null changedProperty means the owning item was removed, which is treated as a
            // detach.
            if (changedProperty != null)
            {
                if (documentViewId != -1)
                {
                    DocumentView documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewFromAllOrUnattached(documentViewId);
                    DocumentViewKey documentViewKey = changedProperty.DocumentViewKey;
                    // A change scoped to a view key outside this property's view does not touch
                    // its dependencies, so nothing is invalidated.
                    if (documentViewKey != null && !documentView.IsDescendantOf(documentViewKey))
                    {
                        // Don't close the validity span because the cached dependencies of the property are unrelated to the changed document view key.
                        invalidatedIgnoringStreaming = false;
                        triggerToTearDown = null;
                        documentViewForTriggerTearDown = -1;
                        return null;
                    }
                }
            }
            else
            {
                // When document view items that can have runtime properties are removed it will always be detached
                // Previously the this change would close the validity of the slot similar to the statement
                // "Document view is now detached"
                lastGeneration = currentGeneration - 1;
            }

            // Reports whether computed values were pending re-entry to the mux, then clears that
            // flag because this close consumes it.
            invalidatedIgnoringStreaming = computedValuesValidIgnoringStreamingNoLongerInMux;
            computedValuesValidIgnoringStreamingNoLongerInMux = false;

            // Streaming changes move only the invalidation generation. The user-affected
            // generation advances only for non-streaming changes.
            if (!isStreaming)
            {
                mostRecentGenerationAffectedByUser = currentGeneration;
            }
            mostRecentInvalidationGeneration = currentGeneration;

            if (validIgnoringStreamingCount > 0)
            {
                if (runtimePropertyValues == null)
                {
                    throw new InvalidOperationException("Attempt to close the validity span on an empty collection of runtime property values ");
                }
                // The array is sized to the number of values still valid ignoring streaming. It is
                // filled from the end, newest first, so the result stays in ascending order.
                retVal = new IRuntimePropertyValueState<T>[validIgnoringStreamingCount];
                int index = runtimePropertyValues.Length;
                int numberOfRuntimePropertyValuesLeft = validIgnoringStreamingCount;
                // Walks backwards and stops once every counted valid value has been found. Older
                // entries before that point are already invalid.
                while (index > 0)
                {
                    if (index == 0)
                    {
                        throw new InvalidOperationException("Attempt to close the validity span on a collection that has too few valid runtime property values");
                    }
                    index -= 1;
                    // The call on each value may decrement validIgnoringStreamingCount through the
                    // ref parameter. The loop therefore tracks its own copy of the count in
                    // numberOfRuntimePropertyValuesLeft.
                    IRuntimePropertyValueState<T> propertyValueState = runtimePropertyValues[index].CloseValiditySpanDueToDetachOrUserModificationInLive(invalidationLevel, ref validIgnoringStreamingCount);
                    if (propertyValueState != null)
                    {
                        numberOfRuntimePropertyValuesLeft -= 1;
                        retVal[numberOfRuntimePropertyValuesLeft] = propertyValueState;
                        if (numberOfRuntimePropertyValuesLeft == 0)
                        {
                            break;
                        }
                    }
                }
            }


            // Ownership is by reference identity: only the owning hole may release the trigger.
            Boolean ownsTrigger = object.ReferenceEquals(mostRecentHoleForOpenTransientTransaction, ownerHole);

            triggerToTearDown = CheckIfTriggerShouldBeTornDown(ref trigger, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux,
                ownsTrigger);

            // The view id is returned even when there is no trigger to tear down. Callers should
            // check triggerToTearDown first.
            documentViewForTriggerTearDown = documentViewId;

            return retVal;
        }

        /// <summary>
        /// int.MaxValue as lastGeneration means no idle run, so the value counts as valid. A value
        /// computed before the latest user change, or read while something was invalid ignoring
        /// streaming, is also marked InvalidDueToUserOrDetached.
        /// </summary>
        public static RuntimePropertyValueInvalidationState ComputeInvalidationState(Int32 lastGeneration, Boolean allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread, Int32 mostRecentGenerationAffectedByUser)
        {
            RuntimePropertyValueInvalidationState retVal = RuntimePropertyValueInvalidationState.None;
            // "lastGeneration == int.MaxValue" implies that there is no idle run at the moment.
            // There may or may not be idle values on the object - but there are certainly none that needs to be matched against the multiplexor values.
            if (lastGeneration != int.MaxValue)
            {
                retVal |= RuntimePropertyValueInvalidationState.Invalid;
            }
            if (!allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread
                || (lastGeneration < mostRecentGenerationAffectedByUser))
            {
                retVal |= RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached;
            }
            return retVal;
        }

        /// <summary>
        /// This method updates the reference count to reflect that a runtime property value has been added
        /// and returns whether a trigger is needed
        /// </summary>
        /// <param name="insertedRuntimePropertyValue"></param>
        static Boolean UpdateTriggerReferenceCounts<T>(ref Int32 validIgnoringStreamingCount, NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue)
        {
            if ((insertedRuntimePropertyValue.RuntimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached) != 0)
            {
                // already marked as invalid. return early
                return false;
            }

            validIgnoringStreamingCount += 1; // increment count for valid values
            return true;
        }

        /// <summary>
        /// Method is always safe to invoke regardless whether this is the trigger generation thread or not.
        /// </summary>
        public static Boolean NeedsTrigger(ref Int32 validIgnoringStreamingCount, ref Boolean computedValuesValidIgnoringStreamingNoLongerInMux)
        {
            // "validIgnoringStreamingCount" will include all generations computed in the future as well so we know that if there are no
            // future generations which are valid ignoring streaming then there are two possibilities:
            // (1) no trigger exists because no latest values are valid ignoring streaming
            // (2) there exists a trigger which has been invalidated but not tear down. Start computing a trigger now so that this won't happen
            if (validIgnoringStreamingCount == 0)
            {
                return computedValuesValidIgnoringStreamingNoLongerInMux;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This method is called under the DxC read lock
        /// </summary>
        public static void LookupOrInsertRuntimePropertyValue<T>(ref RuntimePropertyValue<T>[] runtimePropertyValues,
            ref Int32 validIgnoringStreamingCount,
            ref Boolean computedValuesValidIgnoringStreamingNoLongerInMux,
            ref Int32 multiplexorLastGeneration, ref Int32 mostRecentGenerationAffectedByUser, ref Int32 mostRecentInvalidationGeneration,
            Int32 currentThreadGeneration, DocumentNode ownerNode, Int32 multiplexorFirstGeneration, Int32 multiplexorFirstGenerationIgnoringStreaming,
            IRuntimePropertyValueOwner<T> runtimePropertyValueOwner,
            out Boolean needsTrigger,
            out RuntimePropertyValue<T> foundRuntimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue,
            out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
        {
            // Only a newly inserted value changes the reference count. A value that was found was
            // already counted.
            LookupOrInsertRuntimePropertyValue(ref runtimePropertyValues, currentThreadGeneration, multiplexorFirstGeneration,
                multiplexorFirstGenerationIgnoringStreaming, multiplexorLastGeneration, mostRecentGenerationAffectedByUser, mostRecentInvalidationGeneration, runtimePropertyValueOwner,
                out foundRuntimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
            if (insertedRuntimePropertyValue == null)
            {
                needsTrigger = false;
            }
            else
            {
                needsTrigger = UpdateTriggerReferenceCounts(ref validIgnoringStreamingCount, insertedRuntimePropertyValue);
            }
        }

        /// <summary>
        /// Builds a value that fills the gap between the previous entry and the next entry. The gap
        /// starts just after the previous entry's last generation and ends just before the next
        /// entry's first generation. For example, a previous last of 3 and a next first of 7 give
        /// the span 4..6.
        /// </summary>
        private static void CreateRuntimePropertyValueBetweenOtherValues<T>(
            Int32 currentThreadGeneration, IRuntimePropertyValueOwner<T> runtimePropertyValueOwner,
            Int32 previousFirstGenerationIgnoringStreaming, Int32 previousLastGeneration, Boolean previousIsLastGenerationLimitedByStreaming,
            Int32 currentFirstGeneration, Int32 currentFirstGenerationIgnoringStreaming, Int32 mostRecentGenerationAffectedByUser, Int32 multiplexorLastGeneration,
            out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
        {
            // Consider the case that the property value exists but is invalid for whatever reason. If this is the case then the
            // "current thread" may be executing within the same generation as the invalidation but not in the "mux". If that's the case
            // then - in the the old system, the code that constructed the PropertyValue (which after that became a RuntimePropertyValue) would
            // decrement the total number of allocated valid property values by one.

            // This is no longer required. Lets instead look at the bigger picture. What do we know? We know that it was at some point valid.
            // If the other generation is limited by streaming for example in the previous live values than we want to preserve the result
            // because preserving it will avoid work during streaming. Similarly the "multiplexor last generation" may not be limited
            // by streaming and should be preserved in that case.

            // This is the one of the most complicated pieces of logic in all of Elteno. What we want to check is whether the invalidation happened in the
            // same generation as we're performing a lookup for thread computing the generation. Streaming is hard because it creates a generation that
            // doesn't receive external notifications because we may be able to reuse values in the past generations. This is what this code attempts
            // to achieve.
            Boolean allPropertyValuesAreValid = currentFirstGenerationIgnoringStreaming <= currentThreadGeneration;
            Boolean isLimitedByStreaming = ! (currentFirstGeneration == currentFirstGenerationIgnoringStreaming);
            Int32 lastGenerationWithoutSynchronization = previousLastGeneration + 1;
            Int32 firstGenerationWithoutSynchronization = currentFirstGeneration - 1;
            // If the previous entry's end was limited only by streaming, validity ignoring
            // streaming reaches back to that entry's start. Otherwise it starts right after that
            // entry's end.
            Int32 firstGenerationIgnoringStreaming = previousIsLastGenerationLimitedByStreaming ? previousFirstGenerationIgnoringStreaming
                : previousLastGeneration + 1;

            NonSharedRuntimePropertyValue<T>.Create(currentThreadGeneration, runtimePropertyValueOwner, lastGenerationWithoutSynchronization,
                firstGenerationWithoutSynchronization, firstGenerationIgnoringStreaming, isLimitedByStreaming, mostRecentGenerationAffectedByUser, allPropertyValuesAreValid, multiplexorLastGeneration,
                out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
        }

        private static void CreateRuntimePropertyAtBeginningOfMultiplexor<T>(
            Int32 currentThreadGeneration, IRuntimePropertyValueOwner<T> runtimePropertyValueOwner, Int32 multiplexorFirstGeneration, Int32 multiplexorFirstGenerationIgnoringStreaming,
            Int32 currentFirstGeneration, Int32 currentFirstGenerationIgnoringStreaming, Int32 mostRecentGenerationAffectedByUser, Int32 multiplexorLastGeneration,
            out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
        {
            Boolean allPropertyValuesAreValid = currentFirstGenerationIgnoringStreaming <= currentThreadGeneration;
            Boolean isLimitedByStreaming = ! (currentFirstGeneration == currentFirstGenerationIgnoringStreaming);

            Int32 firstGenerationWithoutSynchronization = currentFirstGeneration - 1;

            NonSharedRuntimePropertyValue<T>.Create(currentThreadGeneration, runtimePropertyValueOwner, multiplexorFirstGeneration,
                firstGenerationWithoutSynchronization, multiplexorFirstGenerationIgnoringStreaming, isLimitedByStreaming, mostRecentGenerationAffectedByUser, allPropertyValuesAreValid, multiplexorLastGeneration,
                out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
        }

        /// <summary>
        /// The span runs from just after the previous entry's last generation. If an invalidation
        /// is newer than this thread's generation, the span closes one generation before it. For
        /// example, an invalidation at 9 gives a last generation of 8.
        /// </summary>
        private static void CreateRuntimePropertyValueAtEndOfMultiplexor<T>(
            Int32 currentThreadGeneration, IRuntimePropertyValueOwner<T> runtimePropertyValueOwner,
            Int32 previousFirstGenerationIgnoringStreaming, Int32 previousLastGeneration, Boolean previousIsLastGenerationLimitedByStreaming,
            Int32 multiplexorLastGeneration, Int32 mostRecentGenerationAffectedByUser, Int32 mostRecentInvalidationGeneration,
            out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
        {
            Int32 lastGenerationWithoutSynchronization = previousLastGeneration + 1;
            Int32 firstGenerationIgnoringStreaming = previousIsLastGenerationLimitedByStreaming ? previousFirstGenerationIgnoringStreaming
                : previousLastGeneration + 1;
            Int32 insertedRuntimePropertyValueNewLast;
            Boolean insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming;
            Boolean insertedRuntimePropertyValueIsValid;
            if (currentThreadGeneration < mostRecentInvalidationGeneration)
            {
                insertedRuntimePropertyValueNewLast = mostRecentInvalidationGeneration - 1;
                // When the newest invalidation is not a user change, it came from streaming. The
                // value then remains valid ignoring streaming.
                insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming = mostRecentInvalidationGeneration != mostRecentGenerationAffectedByUser;
                insertedRuntimePropertyValueIsValid = multiplexorLastGeneration >= mostRecentGenerationAffectedByUser;
            }
            else
            {
                insertedRuntimePropertyValueNewLast = multiplexorLastGeneration;
                insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming = false;
                insertedRuntimePropertyValueIsValid = multiplexorLastGeneration >= mostRecentGenerationAffectedByUser;
            }
            NonSharedRuntimePropertyValue<T>.Create(currentThreadGeneration, runtimePropertyValueOwner, lastGenerationWithoutSynchronization,
                insertedRuntimePropertyValueNewLast, firstGenerationIgnoringStreaming, insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming, mostRecentGenerationAffectedByUser,
                insertedRuntimePropertyValueIsValid, multiplexorLastGeneration, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
        }

        /// <summary>
        /// Same end rule as appending at the end, but the span starts at the multiplexor's first
        /// generation because there is no earlier entry.
        /// </summary>
        private static void CreateRuntimePropertyValueInEmptyMultiplexor<T>(
            Int32 currentThreadGeneration, IRuntimePropertyValueOwner<T> runtimePropertyValueOwner,
            Int32 multiplexorFirstGeneration, Int32 multiplexorLastGeneration, Int32 multiplexorFirstGenerationIgnoringStreaming,
            Int32 mostRecentGenerationAffectedByUser, Int32 mostRecentInvalidationGeneration,
            out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
        {
            Int32 insertedRuntimePropertyValueNewLast;
            Boolean insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming;
            Boolean insertedRuntimePropertyValueIsValid;
            if (currentThreadGeneration < mostRecentInvalidationGeneration)
            {
                insertedRuntimePropertyValueNewLast = mostRecentInvalidationGeneration - 1;
                insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming = mostRecentInvalidationGeneration != mostRecentGenerationAffectedByUser;
                insertedRuntimePropertyValueIsValid = multiplexorLastGeneration >= mostRecentGenerationAffectedByUser;
            }
            else
            {
                insertedRuntimePropertyValueNewLast = multiplexorLastGeneration;
                insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming = false;
                insertedRuntimePropertyValueIsValid = multiplexorLastGeneration >= mostRecentGenerationAffectedByUser;
            }
            NonSharedRuntimePropertyValue<T>.Create(currentThreadGeneration, runtimePropertyValueOwner, multiplexorFirstGeneration,
                insertedRuntimePropertyValueNewLast,
                multiplexorFirstGenerationIgnoringStreaming, insertedRuntimePropertyValueWasCreatedEarlierIgnoringStreaming, mostRecentGenerationAffectedByUser,
                insertedRuntimePropertyValueIsValid, multiplexorLastGeneration, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
        }

        /// <summary>
        /// Finds the cached value whose span covers currentThreadGeneration, or inserts one and
        /// replaces the array with a new copy. Exactly one of foundRuntimePropertyValue and
        /// insertedRuntimePropertyValue is non-null on return.
        /// </summary>
        public static void LookupOrInsertRuntimePropertyValue<T>(ref RuntimePropertyValue<T>[] runtimePropertyValues,
            Int32 currentThreadGeneration,
            Int32 multiplexorFirstGeneration, Int32 multiplexorFirstGenerationIgnoringStreaming, Int32 multiplexorLastGeneration,
            Int32 mostRecentGenerationAffectedByUser, Int32 mostRecentInvalidationGeneration,
            IRuntimePropertyValueOwner<T> runtimePropertyValueOwner,
            out RuntimePropertyValue<T> foundRuntimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue,
            out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
        {
            if (runtimePropertyValues == null)
            {
                // We have no values beyond the multiplexor value (or else the multiplexor value would not be observable for the current thread)
                CreateRuntimePropertyValueInEmptyMultiplexor(currentThreadGeneration, runtimePropertyValueOwner, multiplexorFirstGeneration,
                    multiplexorLastGeneration, multiplexorFirstGenerationIgnoringStreaming, mostRecentGenerationAffectedByUser, mostRecentInvalidationGeneration,
                    out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
                runtimePropertyValues = new RuntimePropertyValue<T>[1];
                runtimePropertyValues[0] = insertedRuntimePropertyValue;
                foundRuntimePropertyValue = null;
                return;
            }
            Int32 index = 0;
            // Finds the first entry computed after this thread's generation. Entries before it are
            // the candidates that could cover this generation.
            while (index < runtimePropertyValues.Length)
            {
                if (runtimePropertyValues[index].ComputedInGeneration > currentThreadGeneration)
                {
                    break;
                }
                index += 1;
            }
            if (index == runtimePropertyValues.Length)
            {
                // There is no seen value where the last computed generation is greater than the current thread generation. There are therefore two possibilities:
                // (1) The sequence cannot be empty because we know that we have a multiplexorLastGeneration as first value (which has a last generation greater than the current thread)
                // (2) There exists one value whose lastGeneration is less than or equal with the current thread generation and where there are no further values
                // (again, because we know that we have a multiplexor value that has the last generation greater than the current thread generation)
                // Therefore we have two alternative paths: either return the sought after value or append a value and return that.
                if (index == 0)
                {
                    throw new InvalidOperationException("Unexpected representation of an empty list of runtime property values.");
                }
                RuntimePropertyValue<T> propertyValueWhoseLastGenerationIsNotGreaterThanTheProvidedOne = runtimePropertyValues[index -1];
                Int32 oldLastGeneration = propertyValueWhoseLastGenerationIsNotGreaterThanTheProvidedOne.LastGenerationWithoutSynchronization;
                // The last entry already covers this generation, so it is reused rather than
                // duplicated.
                if (currentThreadGeneration <= oldLastGeneration)
                {
                    // we found the value just before the insertion point and the last generation of that value is greater than the current thread generation
                    insertedRuntimePropertyValue = null;
                    insertedRuntimePropertyValueValidity = null;
                    foundRuntimePropertyValue = propertyValueWhoseLastGenerationIsNotGreaterThanTheProvidedOne;
                }
                else
                {
                    Boolean isLastIgnoringStreaming = propertyValueWhoseLastGenerationIsNotGreaterThanTheProvidedOne.IsLastGenerationLimitedByStreaming;
                    Int32 currentFirstGenerationWithoutStreaming2 = propertyValueWhoseLastGenerationIsNotGreaterThanTheProvidedOne.FirstGenerationIgnoringStreaming;
                    CreateRuntimePropertyValueAtEndOfMultiplexor<T>(currentThreadGeneration, runtimePropertyValueOwner, currentFirstGenerationWithoutStreaming2,
                        oldLastGeneration, isLastIgnoringStreaming,
                        multiplexorLastGeneration, mostRecentGenerationAffectedByUser, mostRecentInvalidationGeneration,
                        out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
                    RuntimePropertyValue<T>[] copy2 = new RuntimePropertyValue<T>[index + 1];
                    for (int i = 0; i < index; i++)
                    {
                        copy2[i] = runtimePropertyValues[i];
                    }
                    copy2[index] = insertedRuntimePropertyValue;
                    runtimePropertyValues = copy2;
                    foundRuntimePropertyValue = null;
                }
                return;
            }
            else
            {
                if (index > 0)
                {
                    RuntimePropertyValue<T> previousPropertyValue = runtimePropertyValues[index - 1];
                    Int32 previousLastGenerationWithoutSynchronization = previousPropertyValue.LastGenerationWithoutSynchronization;
                    // The entry just before the insertion point covers this generation, so it is
                    // reused.
                    if (currentThreadGeneration <= previousLastGenerationWithoutSynchronization)
                    {
                        insertedRuntimePropertyValue = null;
                        insertedRuntimePropertyValueValidity = null;
                        foundRuntimePropertyValue = previousPropertyValue;
                        return;
                    }
                    // It is not enough that we have found the value that follows the insert point.
                    // What we know is that there exists *one* value which has the property in question valid and that there are no "already"
                    // existing values that are - create inspected against currentThreadGeneration.
                    // However there may nevertheless be a value where the first generation is less than or equal to currentThreadGeneration.
                    // In that case we want to pick that value.
                    // We may for example have the values described in the following timeline:
                    // genration 1 - false
                    // generation 2 - true (we are looking at this generation and this value does not exist)
                    // generation 3 - false
                    // generation 4 - true
                    // generation 5 - false
                    // What we know at this time is that generation 4 is true and that generation 2 contains no value.
                    // However - we do not know that the value at the lower index does not include a lower generation that includes generation 2
                    // Example: The user may have inspected a document directly after file open - run three reader plugins and it's entirely possible that *from the
                    // thread that's computing values the values are created in the order 3-3, 1-1, 4+, 2-2 and 5+.
                    RuntimePropertyValue<T> viableCandidateWhichHasFirstGenerationNotGreaterThanCurrentlyThreadGeneration = runtimePropertyValues[index];
                    Int32 viableCandidateWhichHasFirstGenerationNotGreaterThanCurrentlyThreadGenerationFirstGenerationWithoutSync = viableCandidateWhichHasFirstGenerationNotGreaterThanCurrentlyThreadGeneration.FirstGenerationWithoutSynchronization;
                    // A later-computed entry whose span starts at or before this generation also
                    // covers it. Reusing it keeps spans from overlapping.
                    if (viableCandidateWhichHasFirstGenerationNotGreaterThanCurrentlyThreadGenerationFirstGenerationWithoutSync <= currentThreadGeneration)
                    {
                        insertedRuntimePropertyValue = null;
                        insertedRuntimePropertyValueValidity = null;
                        foundRuntimePropertyValue = viableCandidateWhichHasFirstGenerationNotGreaterThanCurrentlyThreadGeneration;
                        return;
                    }
                    
                    Int32 previousFirstGenerationIgnoringStreaming = previousPropertyValue.FirstGenerationIgnoringStreaming;
                    Boolean previousIsLastGenerationLimitedByStreaming = previousPropertyValue.IsLastGenerationLimitedByStreaming;

                    Int32 currentFirstGeneration = viableCandidateWhichHasFirstGenerationNotGreaterThanCurrentlyThreadGenerationFirstGenerationWithoutSync;
                    Int32 currentFirstGenerationIgnoringStreaming = viableCandidateWhichHasFirstGenerationNotGreaterThanCurrentlyThreadGeneration.FirstGenerationIgnoringStreaming;

                    CreateRuntimePropertyValueBetweenOtherValues(
                        currentThreadGeneration, runtimePropertyValueOwner,
                        previousFirstGenerationIgnoringStreaming, previousLastGenerationWithoutSynchronization, previousIsLastGenerationLimitedByStreaming,
                        currentFirstGeneration, currentFirstGenerationIgnoringStreaming, mostRecentGenerationAffectedByUser, multiplexorLastGeneration,
                        out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);

                    RuntimePropertyValue<T>[] copy = new RuntimePropertyValue<T>[runtimePropertyValues.Length + 1];

                    int newIndex = 0;
                    for (; newIndex < index; newIndex++)
                    {
                        copy[newIndex] = runtimePropertyValues[newIndex];
                    }
                    copy[index] = insertedRuntimePropertyValue;
                    for (; newIndex < runtimePropertyValues.Length; newIndex++)
                    {
                        copy[newIndex + 1] = runtimePropertyValues[newIndex];
                    }

                    runtimePropertyValues = copy;
                    foundRuntimePropertyValue = null;
                    return;
                }
                else
                {
                    // must use RuntimePropertyValaue because there may be the property value that has the current thread as last generationWithoutSyncp
                    // and the dummy node representing the multiplexor value. (two property values exist in that case)
                    RuntimePropertyValue<T> valueExistsButItIsNotVisibleInTheMultiplexor = runtimePropertyValues[index];
                    Int32 firstGenerationWithoutSync = valueExistsButItIsNotVisibleInTheMultiplexor.FirstGenerationWithoutSynchronization;
                    // The first entry was computed later but its span reaches back to this
                    // generation, so it is reused.
                    if (firstGenerationWithoutSync <= currentThreadGeneration)
                    {
                        insertedRuntimePropertyValue = null;
                        insertedRuntimePropertyValueValidity = null;
                        foundRuntimePropertyValue = valueExistsButItIsNotVisibleInTheMultiplexor;
                    }
                    else
                    {
                        Int32 firstGenerationIgnoringStreaming = valueExistsButItIsNotVisibleInTheMultiplexor.FirstGenerationIgnoringStreaming;
                        CreateRuntimePropertyAtBeginningOfMultiplexor<T>(currentThreadGeneration, runtimePropertyValueOwner, multiplexorFirstGeneration,
                            multiplexorFirstGenerationIgnoringStreaming, firstGenerationWithoutSync, firstGenerationIgnoringStreaming, mostRecentGenerationAffectedByUser,
                            multiplexorLastGeneration,
                            out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);

                        RuntimePropertyValue<T>[] copy = new RuntimePropertyValue<T>[runtimePropertyValues.Length + 1];
                        copy[0] = insertedRuntimePropertyValue;
                        for (int i = 0; i < runtimePropertyValues.Length; i++)
                        {
                            copy[i + 1] = runtimePropertyValues[i];
                        }
                        runtimePropertyValues = copy;
                        foundRuntimePropertyValue = null;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the value and undoes its contribution to the counter. A value that is Invalid
        /// only because of streaming still counts, because only InvalidDueToUserOrDetached had
        /// already decremented it.
        /// </summary>
        public static void MigrateFrom<T>(ref RuntimePropertyValue<T>[] runtimePropertyValues, RuntimePropertyValue<T> runtimePropertyValue,
            ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState, ref Int32 validIgnoringStreamingCount, ref Boolean computedValuesValidIgnoringStreamingNoLongerInMux)
        {
            Remove(ref runtimePropertyValues, runtimePropertyValue);
            if ((runtimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.Invalid) == 0)
            {
                // include this in the count of matched multiplexor values
                validIgnoringStreamingCount -= 1;
                computedValuesValidIgnoringStreamingNoLongerInMux = true;
            }
            else
            {
                if ((runtimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached) == 0)
                {
                    // not ignored due to streaming (and indicates that this property value is included in the match count)
                    validIgnoringStreamingCount -= 1;
                    computedValuesValidIgnoringStreamingNoLongerInMux = true;
                    if (validIgnoringStreamingCount < 0)
                    {
                        throw new InvalidOperationException("Unexpected negative reference count");
                    }
                }
            }
        }

        /// <summary>
        /// Removes this runtime property value from this multiplexor.
        /// </summary>
        public static void Remove<T>(ref RuntimePropertyValue<T>[] runtimePropertyValues, RuntimePropertyValue<T> runtimePropertyValue)
        {
            if (runtimePropertyValues == null)
            {
                throw new InvalidOperationException("attempt to remove a runtime property value from an empty collection");
            }
            int i = 0;
            while (i < runtimePropertyValues.Length)
            {
                if (object.ReferenceEquals(runtimePropertyValues[i], runtimePropertyValue))
                {
                    break;
                }
                i += 1;
            }
            if (i == runtimePropertyValues.Length)
            {
                throw new InvalidOperationException("attempt to remove a runtime property value that does not exist");
            }
            // Removing the last element goes back to null, preserving the rule that an array is
            // never zero-length.
            if (runtimePropertyValues.Length == 1)
            {
                runtimePropertyValues = null;
                return;
            }
            RuntimePropertyValue<T>[] copy = new RuntimePropertyValue<T>[runtimePropertyValues.Length - 1];
            // copy first part
            int j = 0;
            for (; j < i; j++)
            {
                copy[j] = runtimePropertyValues[j];
            }

            // copy second part
            for (; j < runtimePropertyValues.Length - 1; j++)
            {
                copy[j] = runtimePropertyValues[j + 1];
            }

            runtimePropertyValues = copy;
        }

        /// <summary>
        /// Called by the runtime property multiplexor when a declarer is removed
        /// </summary>
        public static Trigger RemoveInvalidationDeclarer<T>(RuntimePropertyValue<T>[] runtimePropertyValues, IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor)
        {
            if (IsEmpty(runtimePropertyValues))
            {
                runtimePropertyMultiplexor.RemoveFoldedInvalidationDeclarer(threadSafeInvalidationTarget, declarer);
                return null;
            }
            Trigger triggerToDispose;
            // Only the last entry can hold a live trigger. If it no longer does, the declarer is
            // removed from the folded set on the multiplexor instead.
            if (!GetLast(runtimePropertyValues).RemoveDeclarerIfValidInLive(threadSafeInvalidationTarget, declarer, out triggerToDispose))
            {
                runtimePropertyMultiplexor.RemoveFoldedInvalidationDeclarer(threadSafeInvalidationTarget, declarer);
                return null;
            }
            else
            {
                return triggerToDispose;
            }
        }

        public static Boolean TryGetLast<T>(RuntimePropertyValue<T>[] runtimePropertyValues, out IRuntimePropertyValue runtimePropertyValue)
        {
            if (runtimePropertyValues == null)
            {
                runtimePropertyValue = null;
                return false;
            }
            runtimePropertyValue = runtimePropertyValues[runtimePropertyValues.Length - 1];
            return true;
        }

        /// <summary>
        /// This method checks whether there exists any runtime property values that are valid *ignoring streaming*. If there are not then we know that this
        /// trigger will certainly never be triggered again (for reasons described in GlobalCommandHistory.RollbackLiveTransientTransaction). This means it's pointless
        /// for the caller to track dependencies for this property since the property will thus not even ever be computed.
        /// </summary>
        public static Boolean TryInsertTrigger(ref Int32 validIgnoringStreamingCount, ref Boolean computedValuesValidIgnoringStreamingNoLongerInMux, ref Trigger trigger,
            Trigger triggerThatHasBeenSetUp)
        {
            // The trigger is stored only while some value could still fire it. Otherwise the
            // caller's newly set-up trigger is not kept.
            if (validIgnoringStreamingCount > 0 | computedValuesValidIgnoringStreamingNoLongerInMux)
            {
                trigger = triggerThatHasBeenSetUp;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Read-only version of LookupOrInsertRuntimePropertyValue. It returns false where that
        /// method would insert, and it never changes the array.
        /// </summary>
        internal static Boolean LookupRuntimePropertyValue<T>(RuntimePropertyValue<T>[] runtimePropertyValues, Int32 currentThreadGeneration, out RuntimePropertyValue<T> runtimePropertyValue)
        {
            // The algorithm below is very similar to LookupOrInsertRuntimePropertyValue except that we do not need to handle the
            // insertion case.
            if (IsEmpty(runtimePropertyValues))
            {
                runtimePropertyValue = null;
                return false;
            }
            Int32 index = 0;
            while (index < runtimePropertyValues.Length)
            {
                // Since we are doing a lookup we have to ignore the validity span of all generations that are created after
                // the current thread's generation
                if (runtimePropertyValues[index].ComputedInGeneration > currentThreadGeneration)
                {
                    break;
                }
                index += 1;
            }
            if (index == runtimePropertyValues.Length)
            {
                // There is no preexisting seen value where the last computed generation is greater than the current thread generation.
                if (index > 0)
                {
                    RuntimePropertyValue<T> previousPropertyValue = runtimePropertyValues[index - 1];
                    Int32 previousLastGenerationWithoutSynchronization = previousPropertyValue.LastGenerationWithoutSynchronization;
                    if (currentThreadGeneration <= previousLastGenerationWithoutSynchronization)
                    {
                        runtimePropertyValue = previousPropertyValue;
                        return true;
                    }
                    else
                    {
                        runtimePropertyValue = null;
                        return false;
                    }
                }
                else
                {
                    runtimePropertyValue = null;
                    return false;
                }
                 
            }
            else
            {
                if (index > 0)
                {
                    RuntimePropertyValue<T> previousPropertyValue = runtimePropertyValues[index -1];
                    // this mux is to be inserted somewhere in the middle. fetch previous property value
                    Int32 previousLastGenerationWithoutSynchronization = previousPropertyValue.LastGenerationWithoutSynchronization;
                    if (currentThreadGeneration <= previousLastGenerationWithoutSynchronization)
                    {
                        runtimePropertyValue = previousPropertyValue;
                        return true;
                    }

                    RuntimePropertyValue<T> insertContandiate = runtimePropertyValues[index];

                    // It is not enough that we have found the value that follows the insert point.
                    // What we know is that there exists *one* value which has the property in question valid and that there are no "already"
                    // existing values that are - create inspected against currentThreadGeneration.
                    // However there may nevertheless be a value where the first generation is less than or equal to currentThreadGeneration.
                    // In that case we want to pick that value.
                    // We may for example have the values described in the following timeline:
                    // genration 1 - false
                    // generation 2 - true (we are looking at this generation and this value does not exist)
                    // generation 3 - false
                    // generation 4 - true
                    // generation 5 - false
                    // What we know at this time is that generation 4 is true and that generation 2 contains no value.
                    // However - we do not know that the value at the lower index does not include a lower generation that includes generation 2
                    // Example: The user may have inspected a document directly after file open - run three reader plugins and it's entirely possible that *from the
                    // thread that's computing values that will be displayed to the user* the values are created in the order 3-3, 1-1, 4+, 2-2 and 5+.

                    if (insertContandiate.FirstGenerationWithoutSynchronization <= currentThreadGeneration)
                    {
                        // we found a value where first generation is not greater than the current thread generation.
                        runtimePropertyValue = insertContandiate;
                        return true;
                    }
                    else
                    {
                        runtimePropertyValue = null;
                        return false;
                    }
                }
                else
                {
                    // insert the mux property value in the beginning of this multiplexor
                    // this means that there may or may not already be one runtime property value computed for the current generation
                    // therefore - we have to match the value of the current property entry regardless (to avoid multiple property values
                    // hitting the case where first generation matches.
                    RuntimePropertyValue<T> firstPropertyValue = runtimePropertyValues[index];
                    Int32 firstGenerationWithoutSync = firstPropertyValue.FirstGenerationWithoutSynchronization;
                    if (firstGenerationWithoutSync <= currentThreadGeneration)
                    {
                        runtimePropertyValue = firstPropertyValue;
                        return true;
                    }
                    else
                    {
                        runtimePropertyValue = null;
                        return false;
                    }
                }
            }
        }
    }
}
