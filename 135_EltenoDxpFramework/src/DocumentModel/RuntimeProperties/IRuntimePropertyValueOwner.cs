/*
 * Owner of runtime property values, exposing their multiplexor, lock object, transient transaction
 * context and the parent hole's first generation. It is notified when a value's invalidation state
 * changes, removes values normally or after an exception, and migrates a value into a hole when a
 * property is read. The invalidation flags are passed by ref, so the owner and its caller update
 * the same RuntimePropertyValueInvalidationState.
 */
using Elteno.Dxp.Framework.Commands;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	interface IRuntimePropertyValueOwner<T>
	{
		RuntimePropertyMultiplexor<T> Mux { get; }

		IRuntimePropertyMultiplexorLockObject<T> LockObject { get; }

		void OnRuntimePropertyValueInvalidationStateChanged(
			int lastGenerationForRuntimePropertyValue,
			bool isValidInLiveIgnoringStreaming,
			ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState);

		void Remove(
			RuntimePropertyValue<T> runtimePropertyValue,
			ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState);

		void RemoveDueToException(
			RuntimePropertyValue<T> runtimePropertyValue,
			ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState);

		ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext { get; }

		int FirstGenerationOfParentHole { get; }

		RuntimePropertyTransientTransactionHole<T> Migrate(
			ILimitationSource limitationSource,
			ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext,
			int firstGenerationOfReadProperty,
			int lastGenerationOfReadProperty,
			ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState,
			NonSharedRuntimePropertyValue<T> runtimePropertyValue,
			out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan);
	}
}
