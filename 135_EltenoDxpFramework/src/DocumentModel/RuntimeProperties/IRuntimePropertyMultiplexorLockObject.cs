/*
 * Lock object of a runtime property multiplexor, which adds transient transaction hole handling to
 * the value-owner contract it extends. Through it a hole is closed at a generation, created or
 * extended for a value being computed, and migrated from during a read. Values inside a hole
 * report changes to their invalidation state and removal after an exception. It also takes trigger
 * insertion, a notice that trigger setup failed, and restoration of triggers on transient
 * transaction rollback.
 */
using Elteno.Dxp.Framework.Commands;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	interface IRuntimePropertyMultiplexorLockObject<T> : IRuntimePropertyValueOwner<T>
	{
		void CloseRuntimePropertyTransientTransactionHole(RuntimePropertyTransientTransactionHole<T> ttMux, int currentGeneration);

		RuntimePropertyMultiplexor<T> RuntimePropertyMultiplexor { get; }

		/// <summary>
		/// Hole counterpart of OnRuntimePropertyValueInvalidationStateChanged, adding the hole that
		/// holds the value.
		/// </summary>
		void OnRuntimePropertyValueInvalidationStateChangedForValueInHole(
			RuntimePropertyTransientTransactionHole<T> runtimePropertyTransientTransactionHole,
			int lastGenerationForRuntimePropertyValue,
			bool isValidInLiveIgnoringStreaming,
			ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState);

		void RemoveValueFromHoleDueToException(
			RuntimePropertyTransientTransactionHole<T> runtimePropertyTransientTransactionHole,
			RuntimePropertyValue<T> runtimePropertyValue,
			ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState);

		bool TryInsertTrigger(Trigger trigger);

		void OnSetupTriggerFailed();

		void RestoreTriggersAtTransientTransactionRollback(
			ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext);

		bool CreateOrExtendHoleForComputingValue(
			int firstGen, ThreadSafeTransientTransactionContext context, out int holeFirstGen);

		/// <summary>
		/// Hole counterpart of Migrate: the hole's value array, count and flag are passed by ref so
		/// the call can change them in place.
		/// </summary>
		RuntimePropertyTransientTransactionHole<T> MigrateFromHole(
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
			out System.Collections.Generic.List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan);
	}
}
