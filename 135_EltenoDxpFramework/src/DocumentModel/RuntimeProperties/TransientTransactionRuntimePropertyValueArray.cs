/*
 * Static helpers that a runtime property multiplexor calls to read and change its own state, which
 * it passes in by reference. The state is the value array, the counter of values valid when
 * streaming is ignored, the "no longer in mux" flag, the current trigger with its document view
 * id, the trigger-setup flag and the most recent hole of an open transient transaction. Every
 * method takes the lock on lockObject and, when the most recent hole is set, works on that hole;
 * otherwise it works on the value array. Triggers are detached under the lock but torn down or set
 * up only after it is released. Setting up a trigger starts in WaitForPendingTriggerSetup and must
 * end in TryInsertTrigger or OnSetupTriggerFailed, which wake the threads that are waiting.
 */
namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.DocumentModel.Triggers;
	using Elteno.Dxp.Internal;
	using System;
	using System.Collections.Generic;
	using System.Threading;

	/// <summary>
	/// Holds no state of its own: each call receives the owning multiplexor's fields by reference,
	/// so changes made here land directly in that multiplexor.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class TransientTransactionRuntimePropertyValueArray
	{
		/// <summary>
		/// Reads from the most recent open hole first, so a thread inside a transient transaction
		/// sees its own newest value rather than the last value in the array.
		/// </summary>
		public static T GetLiveValue<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref RuntimePropertyValue<T>[] runtimePropertyValues)
		{
			lock (lockObject)
			{
				if (mostRecentHoleForOpenTransientTransaction != null)
				{
					return mostRecentHoleForOpenTransientTransaction.GetLast().RawGetValue();
				}
				else
				{
					return RuntimePropertyValueArray.GetLast(runtimePropertyValues).RawGetValue();
				}
			}
		}

		/// <summary>
		/// Uses the current document view if there is one; only on an application thread does it
		/// fall back to the session's raw default view, and it may still return null.
		/// </summary>
		private static DocumentView GetDocumentView()
		{
			DocumentView documentView = DocumentView.UnsafeCurrent;
			if (documentView == null && ApplicationThread.ApplicationThreadOfCurrentThread != null)
			{
				documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetRawDefaultDocumentView();
			}
			return documentView;
		}

		/// <summary>
		/// Must be called with the lock held, since Monitor.Wait releases and retakes it. It
		/// returns true only when the caller has just claimed the duty of setting up a trigger;
		/// that caller must later call TryInsertTrigger or OnSetupTriggerFailed, or waiting threads
		/// stay blocked.
		/// </summary>
		private static bool WaitForPendingTriggerSetup<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, ref Trigger trigger, ref int documentViewId, ref bool triggerIsBeingSetUp, out bool useDocumentViewFromTriggerSetup, out DocumentView documentViewFromTriggerSetup)
		{
			// The loop is needed because PulseAll wakes every waiter, and another thread may claim
			// the next setup before this one runs again.
			while (triggerIsBeingSetUp)
			{
				Monitor.Wait(lockObject);
			}

			// No trigger exists yet, so this thread claims the setup and records which document
			// view it belongs to.
			if (trigger == null)
			{
				triggerIsBeingSetUp = true;

				DocumentView documentView = GetDocumentView();
				// -1 stands for "no document view" and is checked on that basis when an existing
				// trigger is reused.
				documentViewId = (documentView == null) ? -1 : documentView.Id;

				useDocumentViewFromTriggerSetup = false;
				documentViewFromTriggerSetup = null;
			}
			else
			{
				// A trigger already exists; the caller is handed the document view that trigger
				// was set up for, looked up again by id among all views, including unattached
				// ones.
				useDocumentViewFromTriggerSetup = true;

				if (documentViewId != -1)
				{
					CommandHistory commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
					documentViewFromTriggerSetup = commandHistory.LiveDocumentViewManager.GetDocumentViewFromAllOrUnattached(documentViewId);
				}
				else
				{
					documentViewFromTriggerSetup = null;
				}
			}

			return triggerIsBeingSetUp;
		}

		/// <summary>
		/// The array entry is removed before the state checks run. The counter is decremented only
		/// for values whose state lacks the InvalidDueToUserOrDetached bit, because only those
		/// values were counted as valid when streaming is ignored.
		/// </summary>
		public static void Remove<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, ref RuntimePropertyValue<T>[] runtimePropertyValues, RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux)
		{
			lock (lockObject)
			{
				RuntimePropertyValueArray.Remove(ref runtimePropertyValues, runtimePropertyValue);

				if ((runtimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.Invalid) == 0)
				{
					throw new InvalidOperationException("Attempt to remove a valid value from the multiplexor.");
				}

				if ((runtimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached) == 0)
				{
					--validIgnoringStreamingCount;
					// Records that a counted value left the array; CheckIfTriggerShouldBeTornDown
					// receives this flag elsewhere when it decides whether the trigger is still
					// needed.
					computedValuesValidIgnoringStreamingNoLongerInMux = true;

					// A counter that goes negative means the counted values and the counter no
					// longer match, so this throws instead of continuing.
					if (validIgnoringStreamingCount < 0)
					{
						throw new InvalidOperationException("Unexpected negative reference count");
					}
				}
			}
		}

		/// <summary>
		/// Unlike Remove, it accepts a value in any invalidation state. After the counter is
		/// updated, it asks whether the trigger is still needed and tears it down outside the lock.
		/// </summary>
		public static void RemoveDueToException<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref RuntimePropertyValue<T>[] runtimePropertyValues, RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, RuntimePropertyTransientTransactionHole<T> ownerHole, ref Trigger trigger, ref int documentViewId)
		{
			Trigger triggerToTearDown;
			int documentViewIdOfTriggerToTearDown;
			lock (lockObject)
			{
				RuntimePropertyValueArray.Remove(ref runtimePropertyValues, runtimePropertyValue);

				if ((runtimePropertyValueInvalidationState & RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached) == 0)
				{
					--validIgnoringStreamingCount;
					if (validIgnoringStreamingCount < 0)
					{
						throw new InvalidOperationException("Unexpected negative reference count");
					}
				}

				// ownerIsClosest is true when the value's owning hole is the one whose trigger the
				// multiplexor currently keeps; both may also be null, which means the plain array.
				bool ownerIsClosest = (mostRecentHoleForOpenTransientTransaction == ownerHole);
				triggerToTearDown = RuntimePropertyValueArray.CheckIfTriggerShouldBeTornDown(ref trigger, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ownerIsClosest);
				documentViewIdOfTriggerToTearDown = documentViewId;
			}

			// Called even when no trigger was chosen; the teardown call receives a null trigger in
			// that case.
			runtimePropertyMultiplexor.TearDownTriggers(triggerToTearDown, documentViewIdOfTriggerToTearDown);
		}

		/// <summary>
		/// Recomputes the value's state from its last generation, its live validity and the latest
		/// user-affected generation. UpdateInvalidationState then keeps the counter in step with
		/// the change before the trigger decision is made.
		/// </summary>
		public static void OnRuntimePropertyValueInvalidationStateChanged<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux, ref int mostRecentGenerationAffectedByUser, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, RuntimePropertyTransientTransactionHole<T> ownerHole, ref Trigger trigger, ref int documentViewId, int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
		{
			Trigger triggerToTearDown;
			int documentViewIdOfTriggerToTearDown;
			lock (lockObject)
			{
				RuntimePropertyValueInvalidationState newInvalidationState = RuntimePropertyValueArray.ComputeInvalidationState(lastGenerationForRuntimePropertyValue, isValidInLiveIgnoringStreaming, mostRecentGenerationAffectedByUser);
				RuntimePropertyValueArray.UpdateInvalidationState(ref validIgnoringStreamingCount, newInvalidationState, ref runtimePropertyValueInvalidationState);

				bool ownerIsClosest = (mostRecentHoleForOpenTransientTransaction == ownerHole);
				triggerToTearDown = RuntimePropertyValueArray.CheckIfTriggerShouldBeTornDown(ref trigger, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ownerIsClosest);
				documentViewIdOfTriggerToTearDown = documentViewId;
			}

			runtimePropertyMultiplexor.TearDownTriggers(triggerToTearDown, documentViewIdOfTriggerToTearDown);
		}

		/// <summary>
		/// Adds the declarer to the most recent open hole if there is one, otherwise to the array,
		/// so the dependency follows the value that GetLiveValue would return.
		/// </summary>
		public static UnfoldClosure<T, IThreadSafeInvalidationTarget> AddInvalidationDeclarer<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref RuntimePropertyValue<T>[] runtimePropertyValues, IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			lock (lockObject)
			{
				if (mostRecentHoleForOpenTransientTransaction != null)
				{
					return mostRecentHoleForOpenTransientTransaction.AddInvalidationDeclarer(threadSafeInvalidationTarget, declarer, runtimePropertyMultiplexor);
				}
				else
				{
					return RuntimePropertyValueArray.AddInvalidationDeclarer(runtimePropertyValues, threadSafeInvalidationTarget, declarer, runtimePropertyMultiplexor);
				}
			}
		}

		/// <summary>
		/// Mirrors AddInvalidationDeclarer with the same hole-or-array choice; the returned trigger
		/// comes from whichever of the two handled the call.
		/// </summary>
		public static Trigger RemoveInvalidationDeclarer<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref RuntimePropertyValue<T>[] runtimePropertyValues, IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			lock (lockObject)
			{
				if (mostRecentHoleForOpenTransientTransaction != null)
				{
					return mostRecentHoleForOpenTransientTransaction.RemoveInvalidationDeclarer(threadSafeInvalidationTarget, declarer, runtimePropertyMultiplexor);
				}
				else
				{
					return RuntimePropertyValueArray.RemoveInvalidationDeclarer(runtimePropertyValues, threadSafeInvalidationTarget, declarer, runtimePropertyMultiplexor);
				}
			}
		}

		/// <summary>
		/// The generation is recorded even when there are no values. With an array, only its last
		/// entry is told about the streaming invalidation, and its state is returned; with no
		/// array, null is returned.
		/// </summary>
		public static IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, ref int mostRecentInvalidationGeneration, RuntimePropertyValue<T>[] runtimePropertyValues, int currentGeneration)
		{
			lock (lockObject)
			{
				mostRecentInvalidationGeneration = currentGeneration;

				if (runtimePropertyValues == null)
				{
					return null;
				}
				else
				{
					return runtimePropertyValues[runtimePropertyValues.Length - 1].OnInvalidationTriggerFiredByStreaming();
				}
			}
		}

		/// <summary>
		/// Completes a setup claimed through WaitForPendingTriggerSetup. The hole or the array
		/// decides whether the new trigger is kept, and the result reports that decision.
		/// </summary>
		public static bool TryInsertTrigger<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref bool triggerIsBeingSetUp, Trigger triggerThatHasBeenSetUp)
		{
			bool result;
			lock (lockObject)
			{
				if (mostRecentHoleForOpenTransientTransaction != null)
				{
					result = mostRecentHoleForOpenTransientTransaction.TryInsertTrigger(ref trigger, triggerThatHasBeenSetUp);
				}
				else
				{
					result = RuntimePropertyValueArray.TryInsertTrigger(ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref trigger, triggerThatHasBeenSetUp);
				}

				// The flag is cleared and waiters are woken whatever the result, so threads
				// blocked in WaitForPendingTriggerSetup look at the trigger field again.
				triggerIsBeingSetUp = false;
				Monitor.PulseAll(lockObject);
			}

			return result;
		}

		/// <summary>
		/// The failure path of a claimed setup: it releases the claim and wakes waiters so that one
		/// of them can try again, since it will find the trigger still null.
		/// </summary>
		public static void OnSetupTriggerFailed<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, ref bool triggerIsBeingSetUp)
		{
			lock (lockObject)
			{
				triggerIsBeingSetUp = false;
				Monitor.PulseAll(lockObject);
			}
		}

		/// <summary>
		/// Moves a value out of the array into the hole that the reading transaction owns for this
		/// multiplexor, creating or extending that hole. The value's validity span is cut to fit
		/// the new hole. Threads waiting on generations outside the cut span are returned to the
		/// caller.
		/// </summary>
		public static RuntimePropertyTransientTransactionHole<T> Migrate<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ILimitationSource limitationSource, ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext, ref RuntimePropertyValue<T>[] runtimePropertyValues, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, RuntimePropertyTransientTransactionHole<T> source, NonSharedRuntimePropertyValue<T> runtimePropertyValue, int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan)
		{
			// We can't call the limitationSource from inside the lock because that would take two multiplexor locks simultaneously.
			// Instead we assume that we don't modify a multiplexor immediately before the migration is resolved.
			// If the limitation span is miscalculated, a runtime property value may be recalculated.
			int migrationLimit = limitationSource.FirstGenerationOfParentHole;

			// The defaults mean no teardown, which is why the teardown below is guarded by a null
			// check.
			Trigger triggerToTearDown = null;
			int documentViewIdOfTriggerToTearDown = -1;

			RuntimePropertyTransientTransactionHole<T> dest;
			lock (lockObject)
			{
				IRuntimePropertyTransientTransactionHole destAsInterface;
				int lastGenerationMinusOneOfNewHole;
				if (readPropertyThreadSafeTransientTransactionContext.RuntimePropertyTransientTransactionHoleMapping.TryGetValue(runtimePropertyMultiplexor, out destAsInterface))
				{
					dest = (RuntimePropertyTransientTransactionHole<T>)destAsInterface;
					// An existing hole is extended to the migration limit. The value must end
					// before the hole's previous start, hence the minus one. Example:
					// lastGenerationOfReadProperty 10 and previous last generation 8 give min(10,
					// 7) = 7.
					int previousLastGeneration = dest.ExtendDueToMigration(migrationLimit);
					lastGenerationMinusOneOfNewHole = Math.Min(lastGenerationOfReadProperty, previousLastGeneration - 1);
				}
				else
				{
					bool isApplicationThread;
					dest = readPropertyThreadSafeTransientTransactionContext.CreateRuntimePropertyTransientTransactionHole<T>(lockObject, migrationLimit, out isApplicationThread);

					readPropertyThreadSafeTransientTransactionContext.RuntimePropertyTransientTransactionHoleMapping[runtimePropertyMultiplexor] = dest;
					// A new hole becomes the most recent only on an application thread and only
					// when its transaction is nested deeper than the current most recent hole;
					// otherwise the multiplexor keeps following the older hole.
					if (isApplicationThread && readPropertyThreadSafeTransientTransactionContext.NestingLevel > RuntimePropertyTransientTransactionHole<T>.GetNestingLevel(mostRecentHoleForOpenTransientTransaction))
					{
						mostRecentHoleForOpenTransientTransaction = dest;
					}
					lastGenerationMinusOneOfNewHole = Math.Min(lastGenerationOfReadProperty, dest.LastGeneration);
				}

				// Takes the value out of the array and adjusts the counter and the flag for it
				// before the value is handed to the destination hole.
				RuntimePropertyValueArray.MigrateFrom(ref runtimePropertyValues, runtimePropertyValue, ref runtimePropertyValueInvalidationState, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux);

				if (!runtimePropertyValue.LimitValiditySpanDueToMigration(firstGenerationOfReadProperty, lastGenerationMinusOneOfNewHole, out waitingThreadsThatIsNoLongerInValiditySpan))
				{
					// When the span cannot be cut to fit, the value is marked invalid due to user
					// or detach, so it is no longer counted as valid.
					runtimePropertyValueInvalidationState |= RuntimePropertyValueInvalidationState.Invalid | RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached;
				}

				dest.MigrateTo(runtimePropertyValue);

				// When the source hole was the one in charge of the trigger, the trigger is
				// dropped only when no counted values remain and no counted value has left the
				// multiplexor.
				if (source == mostRecentHoleForOpenTransientTransaction)
				{
					if (validIgnoringStreamingCount <= 0 && !computedValuesValidIgnoringStreamingNoLongerInMux && trigger != null)
					{
						triggerToTearDown = trigger;
						trigger = null;
						documentViewIdOfTriggerToTearDown = documentViewId;
					}
				}
				else if (dest == mostRecentHoleForOpenTransientTransaction && !dest.NeedsTriggers())
				{
					triggerToTearDown = trigger;
					trigger = null;
					documentViewIdOfTriggerToTearDown = documentViewId;
				}
			}

			if (triggerToTearDown != null)
			{
				runtimePropertyMultiplexor.TearDownTriggers(triggerToTearDown, documentViewIdOfTriggerToTearDown);
			}

			return dest;
		}

		/// <summary>
		/// Makes sure the given transaction context has a hole for this multiplexor that covers
		/// firstGen. An existing hole reports through Extend whether it could be extended and where
		/// it starts; a new hole starts exactly at firstGen and always succeeds.
		/// </summary>
		public static bool CreateOrExtendHoleForComputingValue<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, int firstGen, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out int holeFirstGen)
		{
			Trigger triggerToTearDown;
			int documentViewIdOfTriggerToTearDown;

			bool result;
			lock (lockObject)
			{
				IRuntimePropertyTransientTransactionHole holeAsInterface;
				if (threadSafeTransientTransactionContext.RuntimePropertyTransientTransactionHoleMapping.TryGetValue(runtimePropertyMultiplexor, out holeAsInterface))
				{
					result = holeAsInterface.Extend(firstGen, out holeFirstGen);
					triggerToTearDown = null;
					documentViewIdOfTriggerToTearDown = -1;
				}
				else
				{
					bool isApplicationThread;
					RuntimePropertyTransientTransactionHole<T> hole = threadSafeTransientTransactionContext.CreateRuntimePropertyTransientTransactionHole<T>(lockObject, firstGen, out isApplicationThread);
					
					// A new, deeper hole on an application thread takes over from the
					// multiplexor's current trigger, which is detached here and torn down after
					// the lock is released.
					if (isApplicationThread && threadSafeTransientTransactionContext.NestingLevel > RuntimePropertyTransientTransactionHole<T>.GetNestingLevel(mostRecentHoleForOpenTransientTransaction))
					{
						mostRecentHoleForOpenTransientTransaction = hole;
						triggerToTearDown = trigger;
						trigger = null;
						documentViewIdOfTriggerToTearDown = documentViewId;
					}
					else
					{
						triggerToTearDown = null;
						documentViewIdOfTriggerToTearDown = -1;
					}

					// The hole is registered whether or not it became the most recent, so later
					// lookups in this context find and extend it instead of creating a second one.
					threadSafeTransientTransactionContext.RuntimePropertyTransientTransactionHoleMapping[runtimePropertyMultiplexor] = hole;

					holeFirstGen = firstGen;
					result = true;
				}
			}

			runtimePropertyMultiplexor.TearDownTriggers(triggerToTearDown, documentViewIdOfTriggerToTearDown);
			return result;
		}

		/// <summary>
		/// Closes the validity spans held by ttMux at the NotValidInLive level. The trigger is torn
		/// down first and the returned values are closed next, both outside the lock.
		/// </summary>
		public static void CloseRuntimePropertyTransientTransactionHole<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, RuntimePropertyTransientTransactionHole<T> ttMux, int currentGeneration)
		{
			bool invalidated;
			InvalidationLevel newInvalidationLevel = InvalidationLevel.NotValidInLive;
			bool closeDueToChangedProperties = false;
			Trigger triggerToTearDown;
			int documentViewIdOfTriggerToTearDown;
			
			IRuntimePropertyValueState<T>[] runtimePropertyValuesToClose;
			lock (lockObject)
			{
				runtimePropertyValuesToClose = ttMux.CloseValiditySpanDueToDetachOrUserModificationInLive(newInvalidationLevel, null, runtimePropertyMultiplexor, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, currentGeneration, false, out invalidated, out triggerToTearDown, out documentViewIdOfTriggerToTearDown);
			}

			runtimePropertyMultiplexor.TearDownTriggers(triggerToTearDown, documentViewIdOfTriggerToTearDown);

			// These flags start false and are passed by reference only so the close call can set
			// them; their results are not used afterwards.
			bool hasInMemoryChanges = false;
			bool hasInMemoryChangesIgnoringStreaming = false;
			runtimePropertyMultiplexor.CloseRuntimePropertyValuesDueToModificationInLive(runtimePropertyValuesToClose, newInvalidationLevel, currentGeneration, closeDueToChangedProperties, ref hasInMemoryChanges, ref invalidated, ref hasInMemoryChangesIgnoringStreaming);
		}

		/// <summary>
		/// The search starts one level out from the given context, so that context's own hole is
		/// skipped. It stops before the multiplexor's own context and returns null when no hole is
		/// found in between.
		/// </summary>
		private static RuntimePropertyTransientTransactionHole<T> GetClosestRuntimePropertyTransientTransactionHole<T>(RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
		{
			var multiplexorThreadSafeTransientTransactionContext = runtimePropertyMultiplexor.ThreadSafeTransientTransactionContext;
			for (var ctx = threadSafeTransientTransactionContext.OuterThreadSafeTransientTransactionContext; ctx != multiplexorThreadSafeTransientTransactionContext; ctx = ctx.OuterThreadSafeTransientTransactionContext)
			{
				IRuntimePropertyTransientTransactionHole holeAsInterface;
				if (ctx.RuntimePropertyTransientTransactionHoleMapping.TryGetValue(runtimePropertyMultiplexor, out holeAsInterface))
				{
					return (RuntimePropertyTransientTransactionHole<T>)holeAsInterface;
				}
			}

			return null;
		}

		/// <summary>
		/// After a rollback, the trigger duty passes back to the closest enclosing hole, or to the
		/// array when there is none. A trigger is set up again only if that target still needs one,
		/// and its last value gets its unfolded declarers back.
		/// </summary>
		public static void RestoreTriggersAtTransientTransactionRollback<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, ref bool triggerIsBeingSetUp, ref RuntimePropertyValue<T>[] runtimePropertyValues, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
		{
			// Read before the lock is taken, so it is at hand for the setup that runs after the
			// lock is released.
			DocumentNode liveDocumentNode = runtimePropertyMultiplexor.OwnerMux.LiveDocumentNode;
			bool shallSetUpTrigger;
			RuntimePropertyValue<T> dependencyHolder;
			lock (lockObject)
			{
				RuntimePropertyTransientTransactionHole<T> ancestorHole = GetClosestRuntimePropertyTransientTransactionHole(runtimePropertyMultiplexor, threadSafeTransientTransactionContext);
                // Set even when it is null, since a null here means the array is in charge again.
                mostRecentHoleForOpenTransientTransaction = ancestorHole;

				bool needsTriggers;
				if (ancestorHole != null)
				{
					needsTriggers = ancestorHole.NeedsTriggers();
					dependencyHolder = ancestorHole.GetLast();
				}
				else
				{
					needsTriggers = RuntimePropertyValueArray.NeedsTrigger(ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux);
					dependencyHolder = RuntimePropertyValueArray.GetLast(runtimePropertyValues);
				}

				if (!needsTriggers)
				{
					// Returning from inside the lock releases it; in this case neither the trigger
					// nor the declarers are restored.
					return;
				}

				bool useDocumentViewFromTriggerSetup;
				DocumentView documentViewFromTriggerSetup;
				shallSetUpTrigger = WaitForPendingTriggerSetup(lockObject, ref trigger, ref documentViewId, ref triggerIsBeingSetUp, out useDocumentViewFromTriggerSetup, out documentViewFromTriggerSetup);
			}

			// If another thread had already installed a trigger, no new trigger is set up, but the
			// declarers below are still restored.
			if (shallSetUpTrigger)
			{
				runtimePropertyMultiplexor.SetUpTrigger(lockObject, liveDocumentNode, null, runtimePropertyMultiplexor.LiveDependencyDeclarer);
			}

			if (dependencyHolder != null)
			{
				dependencyHolder.RestoreUnfoldedDeclarersAtTransientTransactionRollback(runtimePropertyMultiplexor);
			}
		}

		/// <summary>
		/// Walks outward from the current thread's context to the multiplexor's own context, which
		/// is excluded. It skips holes that start after the thread's generation. Example: a hole
		/// with FirstGeneration 12 is passed over for generation 10, and the search goes on
		/// outward.
		/// </summary>
		private static RuntimePropertyTransientTransactionHole<T> GetRuntimePropertyTransientTransactionHole<T>(int currentThreadGeneration, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ThreadSafeTransientTransactionContext multiplexorThreadSafeTransientTransactionContext)
		{
			for (var ctx = ThreadTransactionInfo.CurrentInfo.ThreadSafeTransientTransactionContext; ctx != multiplexorThreadSafeTransientTransactionContext; ctx = ctx.OuterThreadSafeTransientTransactionContext)
			{
				IRuntimePropertyTransientTransactionHole holeAsInterface;
				if (ctx.RuntimePropertyTransientTransactionHoleMapping.TryGetValue(runtimePropertyMultiplexor, out holeAsInterface))
				{
					RuntimePropertyTransientTransactionHole<T> hole = (RuntimePropertyTransientTransactionHole<T>)holeAsInterface;
					if (hole.FirstGeneration <= currentThreadGeneration)
					{
						return hole;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Finds or inserts the value that the current thread's generation sees, in a hole or in
		/// the array. A trigger is set up outside the lock only when something was inserted or
		/// updated where the trigger lives.
		/// </summary>
		public static void LookupOrInsertRuntimePropertyValue<T>(IRuntimePropertyMultiplexorLockObject<T> lockObject, ref RuntimePropertyValue<T>[] runtimePropertyValues, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux, ref bool triggerIsBeingSetUp, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, ref int multiplexorLastGeneration, ref int mostRecentGenerationAffectedByUser, ref int mostRecentInvalidationGeneration, int currentThreadGeneration, DocumentNode ownerNode, StatelessDependencyDeclarer dependencyDeclarer, int multiplexorFirstGeneration, int multiplexorFirstGenerationIgnoringStreaming, out bool useDocumentViewFromTriggerSetup, out DocumentView documentViewFromTriggerSetup, out RuntimePropertyValue<T> runtimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
		{
			var threadSafeTransientTransactionContext = lockObject.ThreadSafeTransientTransactionContext;
			var runtimePropertyMultiplexor = lockObject.RuntimePropertyMultiplexor;

			bool triggerSetupPending;
			lock (lockObject)
			{
				bool insertedOrUpdated;
				RuntimePropertyTransientTransactionHole<T> hole = GetRuntimePropertyTransientTransactionHole<T>(currentThreadGeneration, runtimePropertyMultiplexor, threadSafeTransientTransactionContext);
				if (hole != null)
				{
					hole.LookupOrInsertRuntimePropertyValue(currentThreadGeneration, ownerNode, runtimePropertyMultiplexor, out insertedOrUpdated, out runtimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
				}
				else
				{
					RuntimePropertyValueArray.LookupOrInsertRuntimePropertyValue(ref runtimePropertyValues, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref multiplexorLastGeneration, ref mostRecentGenerationAffectedByUser, ref mostRecentInvalidationGeneration, currentThreadGeneration, ownerNode, multiplexorFirstGeneration, multiplexorFirstGenerationIgnoringStreaming, lockObject, out insertedOrUpdated, out runtimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
				}

				// When hole and most recent hole are both null, the array is in charge, so the
				// code goes on to claim a trigger setup.
				if (!insertedOrUpdated || mostRecentHoleForOpenTransientTransaction != hole)
				{
					useDocumentViewFromTriggerSetup = false;
					documentViewFromTriggerSetup = null;
					return;
				}

				triggerSetupPending = WaitForPendingTriggerSetup(lockObject, ref trigger, ref documentViewId, ref triggerIsBeingSetUp, out useDocumentViewFromTriggerSetup, out documentViewFromTriggerSetup);
			}

			if (triggerSetupPending)
			{
				// insertedRuntimePropertyValue is passed along so the new trigger can be tied to
				// the value that caused it.
				lockObject.Mux.SetUpTrigger(lockObject, ownerNode, insertedRuntimePropertyValue, dependencyDeclarer);
			}
		}

		/// <summary>
		/// Chooses one of three paths. If the current transaction is the multiplexor's own context,
		/// the array closes its spans. If the current transaction already has a hole, that hole
		/// closes its spans. Otherwise a new, empty hole is created, the trigger and recorded
		/// triggers are removed, and the multiplexor is invalidated.
		/// </summary>
		public static IRuntimePropertyValueState<T>[] CloseValiditySpanDueToDetachOrUserModificationInLive<T>(InvalidationLevel invalidationLevel, ChangedProperty changedProperty, int currentGeneration, bool isStreaming, IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, ref int lastGeneration, ref RuntimePropertyValue<T>[] runtimePropertyValues, ref int mostRecentGenerationAffectedByUser, ref int mostRecentInvalidationGeneration, ref int validIgnoringStreamingCount, ref bool computedValuesValidIgnoringStreamingNoLongerInMux, ref RuntimePropertyTransientTransactionHole<T> mostRecentHoleForOpenTransientTransaction, ref Trigger trigger, ref int documentViewId, out bool invalidated, out bool invalidatedIfStreamingIsIgnored, out bool shallRaiseEvents)
		{
			IRuntimePropertyValueState<T>[] runtimePropertyValuesToClose;
			Trigger triggerToTearDown;
			int documentViewIdOfTriggerToTearDown;

			lock (lockObject)
			{
				var threadSafeTransientTransactionContext = runtimePropertyMultiplexor.ThreadSafeTransientTransactionContext;

				var currentTransaction = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext?.ThreadSafeTransientTransactionContext;

				// This equality also holds when both contexts are null, for example when no
				// transient transaction is open and the multiplexor has no context.
				if (currentTransaction == threadSafeTransientTransactionContext)
				{
					// On this path invalidated and shallRaiseEvents are always false; only the
					// ignoring-streaming flag comes from the array.
					invalidated = false;
					shallRaiseEvents = false;
					runtimePropertyValuesToClose = RuntimePropertyValueArray.CloseValiditySpanDueToDetachOrUserModificationInLive(invalidationLevel, changedProperty, runtimePropertyMultiplexor, ref lastGeneration, ref runtimePropertyValues, ref mostRecentGenerationAffectedByUser, ref mostRecentInvalidationGeneration, ref validIgnoringStreamingCount, ref computedValuesValidIgnoringStreamingNoLongerInMux, ref mostRecentHoleForOpenTransientTransaction, null, ref trigger, ref documentViewId, currentGeneration, isStreaming, out invalidatedIfStreamingIsIgnored, out triggerToTearDown, out documentViewIdOfTriggerToTearDown);
				}
				else
				{
					IRuntimePropertyTransientTransactionHole holeAsInterface;
					if (currentTransaction.RuntimePropertyTransientTransactionHoleMapping.TryGetValue(runtimePropertyMultiplexor, out holeAsInterface))
					{
						invalidated = false;
						shallRaiseEvents = false;
						RuntimePropertyTransientTransactionHole<T> hole = (RuntimePropertyTransientTransactionHole<T>)holeAsInterface;
						runtimePropertyValuesToClose = hole.CloseValiditySpanDueToDetachOrUserModificationInLive(invalidationLevel, changedProperty, runtimePropertyMultiplexor, ref mostRecentHoleForOpenTransientTransaction, ref trigger, ref documentViewId, currentGeneration, isStreaming, out invalidatedIfStreamingIsIgnored, out triggerToTearDown, out documentViewIdOfTriggerToTearDown);

					}
					else
					{
						// changedProperty is null for attaches and document updates which are part of uwps
						bool closeDueToChangedProperties = changedProperty == null;
						// Created on the application thread with currentGeneration as its start,
						// and registered so that later changes in this transaction take the
						// existing-hole path.
						RuntimePropertyTransientTransactionHole<T> hole = currentTransaction.CreateRuntimePropertyTransientTransactionHoleOnApplicationThread<T>(currentGeneration, closeDueToChangedProperties, lockObject);
						currentTransaction.RuntimePropertyTransientTransactionHoleMapping[runtimePropertyMultiplexor] = hole;

						mostRecentHoleForOpenTransientTransaction = hole;

						// This hole is empty (meaning that runtimePropertyValues is null). Thus we don't close any values. We need to tear down the trigger (if it exist) for public state.
						// Publicly the hole is synchronized on the application thread.
						triggerToTearDown = trigger;
						trigger = null;
						documentViewIdOfTriggerToTearDown = documentViewId;

						// Triggers recorded for the last state are fetched and cleared together,
						// and each one drops its value dependency on its target.
						TriggersToTearDown<IThreadSafeInvalidationTarget> withLastState = runtimePropertyMultiplexor.FetchAndClearTriggers();
						if (withLastState != null)
						{
							withLastState.TearDown(delegate(Trigger trigger2, IThreadSafeInvalidationTarget target) { trigger2.RemoveRuntimePropertyValueDependencies(target); });
						}

						invalidated = true;
						// Only this path reports events, and whether to raise them is decided by
						// InvalidateMultiplexor.
						shallRaiseEvents = runtimePropertyMultiplexor.InvalidateMultiplexor();
						invalidatedIfStreamingIsIgnored = true;
						runtimePropertyValuesToClose = null;
					}
				}
			}

			// Runs after the lock is released on all three paths; the trigger may be null when
			// nothing was detached.
			runtimePropertyMultiplexor.TearDownTriggers(triggerToTearDown, documentViewIdOfTriggerToTearDown);
			return runtimePropertyValuesToClose;
		}
	}
}
