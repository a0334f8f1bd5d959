using System;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Overrides the following part of a shared runtime property value:
	/// <list type="bullet">
	///     <item><description>Write-once invalidation information: invalidation state and last generation invalidated</description></item>
	///     <item><description>The most recent generation effecting the runtime property value</description></item>
	/// </list>
	/// The generation of the runtime property value when it is created is stored on it and shared by all sessions.
	/// The invalidation state, i.e. whether the value has been invalidated or not, can be transitioned
	/// only once. The only unknown is the last generation in which the value is valid. The value goes from valid to invalid when a
	/// transaction is committed. The stream status might impact whether the value is invalidated or not.
	/// </summary>
	/// <remarks>
	/// <para>
	/// In the overrides for the write-once values lastGeneration,
	/// isLastGenerationLimitedByStreaming and runtimePropertyValueInvalidationState, the value is only changed once and the
	/// lock is still held. Therefore we know that if the value is un-initialized, the invalidation state will be written once.
	/// </para>
	/// <para>
	/// When inserting an invalidation declarer where the runtime property value is used, the invalidation status is
	/// checked first. If the value is invalid according to the invalidation status, the call to declare the invalidation
	/// failed and is retried on the new runtime property value. If the value is still valid according to the invalidation
	/// status, the lock in the shared runtime property value can be released and the invalidation declarer inserted into the
	/// invalidation state of the runtime property value or any of its newer variants; if a thread later closes a validity span
	/// in the shared runtime property value, it will use a copy of the invalidation state as the list of injected invalidation declarers.
	/// </para>
	/// <para>
	/// The state checks (the InvalidationState.IsValid checks) do not have to be locked, since they check the invalidation
	/// states of the runtime property value in all sessions, which are write once.
	/// </para>
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal class RuntimePropertyValueOverride
	{
		/// <summary>
		/// This is the generation in which the current value is last valid, int.MaxValue if the value is still valid in live.
		/// </summary>
		private int lastGeneration;

		/// <summary>
		/// Is true if the the last transaction is a streaming transaction
		/// and therefore the value might be valid after the last transaction is committed.
		/// Only valid if lastGeneration is not int.MaxValue.
		/// </summary>
		private bool isLastGenerationLimitedByStreaming;

		/// <summary>
		/// This is the most recent generation when this runtime property value was affected by a user action,
		/// i.e. through the API or through a command. The generations are only from transactions that have not been discarded.
		/// </summary>
		private int mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue;

		/// <summary>
		/// This keeps track of how to execute the delayed invalidation which can happen for invalidation conditions detected after the generation in the runtime property value.
		/// </summary>
		private RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState;

		/// <summary>
		/// Creates a new RuntimePropertyValueOverride. Expects the runtime property value to be valid in the future, since it has just been created.
		/// </summary>
		public RuntimePropertyValueOverride()
		{
			// The runtime property value is valid, but until a future closure of a validity span is determined we assume the value is valid forever
			lastGeneration = int.MaxValue;
			// A new value is never limited by streaming; this flag only means something once
			// lastGeneration drops below int.MaxValue.
			isLastGenerationLimitedByStreaming = false;
			runtimePropertyValueInvalidationState = RuntimePropertyValueInvalidationState.None;
			// Zero means no user generation is known yet, so the check mostRecent <=
			// lastGeneration starts out true and the value counts as valid when streaming is
			// ignored.
			mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = 0;
		}

		/// <summary>
		/// This is the generation in which the current value is last valid, int.MaxValue if the value is still valid in live.
		/// This property can only be used without synchronization if:
		/// <para>a) A lock has already been acquired (indirectly) for this RuntimePropertyValueOverride. A lock for the invalidation state is easily obtained through a call to AddDeclarerIfValidInLive.</para>
		/// <para>b) the current generation is greater than the most recent wallclock time detected invalidation of the snapshot</para>
		/// </summary>
		/// <value>Generation in which the runtime property value was last valid.</value>
		public int LastGenerationWithoutSynchronization
		{
			// Read without a lock; a caller that needs a consistent pair with the other fields
			// must hold this object's lock or rely on the write-once rule.
			get { return lastGeneration; }
		}

		/// <summary>
		/// Gets a value indicating whether the last generation in which the runtime property value is valid is limited by streaming.
		/// <para>
		/// True means that if live updates to data run and no other transactions are committed, the value becomes valid again;
		/// false means that if live updates to data run, no other transactions are committed and the
		/// snapshot is checked at post-commit-time, the value will be invalid.
		/// </para>
		/// </summary>
		/// <value>The value indicating whether the last generation in which the runtime property value is valid is limited by streaming.</value>
		public bool IsLastGenerationLimitedByStreaming
		{
			get { return isLastGenerationLimitedByStreaming; }
		}

		/// <summary>
		/// This is the most recent generation when this runtime property value was affected by a user action,
		/// i.e. through the API or through a command. The generations are only from transactions that have
		/// not been discarded and are affected by the isStreamingTransaction flag. This property can only be used without
		/// synchronization if:
		/// <para>a) A lock has already been acquired (indirectly) for this RuntimePropertyValueOverride. A lock for the invalidation state is easily obtained through a call to AddDeclarerIfValidInLive.</para>
		/// <para>b) the current generation is greater than the most recent wallclock time detected invalidation of the snapshot</para>
		/// </summary>
		/// <value>The most recent generation.</value>
		public int MostRecentGenerationAffectedByUserKnownToRuntimePropertyValue
		{
			get { return mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue; }
		}

		/// <summary>
		/// Closes the validity span of a runtime property value due to a relevant detach in live or a user modification in live.
		/// In the first case, invalidation level is NotValidInLive and in the second case it can be any level.
		/// The invalidation state of the runtime property value is all write-once, which is the only reason this method does
		/// not need to be executed under a lock. Furthermore, the must happen after all components with references into the
		/// attached subtree have been invalidated.
		/// </summary>
		/// <typeparam name="T">Type of the runtime property value</typeparam>
		/// <param name="runtimePropertyValue">The runtime property value to close the validity span of.</param>
		/// <param name="invalidationLevel">The level of invalidation to invalidate the runtime property value to.</param>
		/// <param name="validIgnoringStreamingCount">Count of valid subtree roots in runtime property value.</param>
		/// <returns>
		/// A (newer) RuntimePropertyValueState, which the caller can assume is not overridden.
		/// </returns>
		/// <remarks>Can be called in a separate session and not on the main thread.</remarks>
		public IRuntimePropertyValueState<T> CloseValiditySpanDueToDetachOrUserModificationInLive<T>(SharedRuntimePropertyValue<T> runtimePropertyValue,
			InvalidationLevel invalidationLevel, ref int validIgnoringStreamingCount)
		{
			// The invalidation state is passed by ref so the array helper can write the one-time
			// transition straight into this override's field.
			return RuntimePropertyValueArray.CloseRuntimePropertyValueValiditySpanDueToDetachOrUserModificationInLive(
				new SharedRuntimePropertyValueState<T>(this, runtimePropertyValue), invalidationLevel, ref validIgnoringStreamingCount, ref runtimePropertyValueInvalidationState);
		}

		/// <summary>
		/// Adds an invalidation declarer if the value is still valid in live. This is done only if all write-once invalidation
		/// fields are valid, in which case the method returns true; otherwise it returns false to indicate that the invalidation
		/// state is invalid and a caller must update its knowledge of the most recent generation for the runtime property and
		/// retry.
		/// </summary>
		/// <typeparam name="T">The type of the runtime property.</typeparam>
		/// <param name="threadSafeInvalidationTarget">he invalidation target to insert an invalidation declarer for.</param>
		/// <param name="declarer">The invalidation declarer to be inserted.</param>
		/// <returns></returns>
		public bool AddDeclarerIfValidInLive<T>(IThreadSafeInvalidationTarget threadSafeInvalidationTarget,
			ReferenceTriggerDeclarer<T> declarer, out UnfoldClosure<T, IThreadSafeInvalidationTarget> unfoldClosure, RuntimePropertyValue<T> runtimePropertyValue)
		{
			// This lock is the one that orders declarer insertion against
			// CloseValiditySpanDueToModificationInLive, which writes lastGeneration under the same
			// lock.
			lock (this)
			{
				// We got the lock, all other state (in RuntimePropertyValueOverride) is read-only now

				// Don't insert the declarer if the object is invalid
				if (lastGeneration == int.MaxValue)
				{
					// Do not use any lock in the invalidation state, since it is guaranteed to be valid as long as the lastGeneration
					// variable is int.MaxValue.
					unfoldClosure = runtimePropertyValue.AddDeclarer(threadSafeInvalidationTarget, declarer);
					// True tells the caller the declarer is now attached to a value still valid in
					// live, so no retry is needed.
					return true;
				}

				// A null closure with false tells the caller the value was already closed and it
				// must retry on a newer value.
				unfoldClosure = null;
				return false;
			}
		}

		/// <summary>
		/// Removes an invalidation declarer if the value is still valid in live.
		/// </summary>
		/// <typeparam name="T">The type of the runtime property.</typeparam>
		/// <param name="threadSafeInvalidationTarget">he invalidation target to remove an invalidation declarer for.</param>
		/// <param name="declarer">The invalidation declarer to be removed.</param>
		/// <returns></returns>
		public bool RemoveDeclarerIfValidInLive<T>(IThreadSafeInvalidationTarget threadSafeInvalidationTarget,
			ReferenceTriggerDeclarer<T> declarer, out Trigger trigger, RuntimePropertyValue<T> runtimePropertyValue)
		{
			// Takes the same lock as the add and close paths, so removal cannot interleave with
			// the value being closed.
			lock (this)
			{
				// Don't remove the declarer if the object is invalid
				if (lastGeneration == int.MaxValue)
				{
					// This call will not change the runtime propery value, unless the last invalidation declaring target was removed. We are under lock and we have checked above that we are not already invalid.
					trigger = runtimePropertyValue.Mux.RemoveInvalidationDeclarerWithoutFolding(threadSafeInvalidationTarget, declarer);
					return true;
				}

				// False means the value was already closed and the declarer is left alone.
				trigger = null;
				return false;
			}
		}

		/// <summary>
		/// Closes the validity span of a runtime property value due to a write in live or streaming.
		/// In the first case, invalidation level is NotValidInLive and in the second case it can be InvalidIfStreamingToBeChecked or ValidIfStreamingToBeChecked.
		/// The invalidation state of the runtime property value is all write-once, which is the only reason this method does
		/// not need to be executed under a lock. Furthermore, this must happen after all components with references into the
		/// attached subtree have been invalidated.
		/// </summary>
		/// <typeparam name="T">Type of the runtime property value</typeparam>
		/// <param name="invalidationLevel">The level of invalidation to invalidate the runtime property value to.</param>
		/// <param name="value">The current value of the runtime property being written.</param>
		/// <param name="runtimePropertyMultiplexor">The mux containing the runtime property value.</param>
		/// <param name="currentGeneration">Generation to close the validity span at.</param>
		/// <param name="isStreaming">Whether the transaction is streaming.</param>
		/// <param name="triggersToTearDown">The triggers to tear down. Null if no triggers need to be torn down.</param>
		/// <param name="runtimeAttachedSubTree">The runtime attached subtree to have child invalidated. Null if the subtree should be left unprocessed.</param>
		/// <param name="invalidated">Whether the runtime property value was invalidated.</param>
		/// <param name="invalidatedIfStreamingIsIgnored">Whether the runtime property value was invalidated had the streaming code not been called.</param>
		public void CloseValiditySpanDueToModificationInLive<T>(InvalidationLevel invalidationLevel, T value,
			RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor,
			int currentGeneration, bool isStreaming,
			out TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown,
			out IDocumentNode runtimeAttachedSubTree,
			out bool invalidated, out bool invalidatedIfStreamingIsIgnored)
		{
			// The outputs are set before the lock so every return path leaves them assigned; they
			// stay null unless this call does the invalidation.
			triggersToTearDown = null;
			runtimeAttachedSubTree = null;

			lock (this)
			{
				// The write-once data writes do not need to be under lock, since we already have the lock

				bool initialIsStreamingValidityState = lastGeneration == int.MaxValue;
				// Example: with lastGeneration at int.MaxValue and mostRecent 5, this is true;
				// after closing at generation 8, lastGeneration is 7 and a mostRecent of 8 makes
				// it false.
				bool initialIsStreamingValidityStateIgnoringStreaming = mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue <= lastGeneration;

				// Only set the members in the invalidation state if the value is actually invalidated
				if (invalidationLevel == InvalidationLevel.NotValidInLive)
				{
					// Only change these values if the value is valid
					if (initialIsStreamingValidityState)
					{
						// The span ends one before the committing generation. For example, a
						// commit in generation 10 leaves the value valid up to generation 9.
						lastGeneration = currentGeneration - 1;
						// Written only together with lastGeneration, so both fields change once
						// and as a pair.
						isLastGenerationLimitedByStreaming = isStreaming;
					}
				}

				// If the transaction is not streaming, we always overwrite this last generation ignoring streaming
				if (!isStreaming)
				{
					// Streaming transactions never move this field, which keeps the "ignoring
					// streaming" view blind to live data updates.
					mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = currentGeneration;
				}

				bool isStreamingValidityState = lastGeneration == int.MaxValue;
				bool isStreamingValidityStateLastGenerationIgnoringStreaming = mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue <= lastGeneration;

				// We know that we only transition once, i.e. from valid to invalid, and we know that the transition
				// has now occurred if the initial state was valid and the current state is invalid
				invalidated = initialIsStreamingValidityState && !isStreamingValidityState;
				// This can become true on a later call than the one that set invalidated, when a
				// non-streaming write arrives after a streaming close.
				invalidatedIfStreamingIsIgnored = initialIsStreamingValidityStateIgnoringStreaming && !isStreamingValidityStateLastGenerationIgnoringStreaming;

				if (invalidated)
				{
					// Only a value that is a document node owns an attached subtree, so only then
					// are the triggers collected for tear-down.
					runtimeAttachedSubTree = value as IDocumentNode;
					if (runtimeAttachedSubTree != null)
					{
						// The triggers are fetched and cleared under the lock, so no declarer can
						// add triggers in between for a value that is already invalid.
						triggersToTearDown = runtimePropertyMultiplexor.FetchAndClearTriggers();
					}
				}
			}
		}

		/// <summary>
		/// Inserts a trigger in the given unfold entry only if both the unfold entry and the runtime property value is valid in live. This method
		/// is the invalidation target counter-part of RuntimePropertyValueOverride.AddDeclarerIfValidInLive, which makes sure that
		/// the runtime property value is no longer valid when the last invalidation target has been removed.
		/// </summary>
		/// <param name="unfoldEntry">Unfold entry to insert trigger for.</param>
		/// <param name="trigger">The trigger to be inserted.</param>
		/// <returns></returns>
		public bool InsertTriggerIfValidInLive(UnfoldEntry unfoldEntry, Trigger trigger)
		{
			// Same lock as AddDeclarerIfValidInLive, so a trigger is never set on a value that
			// closes while it is being set.
			lock (this)
			{
				// Don't insert the trigger if the object is invalid
				if (lastGeneration == int.MaxValue)
				{
					// Insert/overwrite the trigger and make sure we unfold relative to the latest trigger
					if (!unfoldEntry.SetTrigger(trigger))
					{
						// Can never happen, since the runtime property value is not invalidated. This is just a sanity check
						throw new InvalidOperationException("Attempt to set trigger failed.");
					}

					return true;
				}

				// False means the value is already invalid and the trigger was not set.
				return false;
			}
		}

		/// <summary>
		/// Handles the situation where the runtime property value was premiered by streaming,
		/// triggers that the value should be invalidated if it is premiered by user actions, but not if it is premiered by streaming.
		/// </summary>
		/// <returns>Identifies what has actually been invalidated in the shared runtime property value.</returns>
		public IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming<T>(SharedRuntimePropertyValue<T> runtimePropertyValue)
		{
			// Delegates to the array helper, passing the write-once state by ref so any transition
			// is written into this override.
			return RuntimePropertyValueArray.OnInvalidationTriggerFiredByStreaming<T>(new SharedRuntimePropertyValueState<T>(this, runtimePropertyValue), ref runtimePropertyValueInvalidationState);
		}

		/// <summary>
		/// Removes a runtime property value from a mux.
		/// </summary>
		/// <param name="runtimePropertyValue">Runtime property value to remove.</param>
		/// <param name="mux">Mux from which to remove the runtime property value.</param>
		public void RemoveRuntimePropertyValueFromMux<T>(SharedRuntimePropertyValue<T> runtimePropertyValue, SharedRuntimePropertyMultiplexor<T> mux)
		{
			// The mux receives the invalidation state by ref so that the removal can update this
			// override's state.
			mux.Remove(runtimePropertyValue, ref runtimePropertyValueInvalidationState);
		}
	}
}
