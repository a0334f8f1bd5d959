/*
 * Receiver of validity-span limits. An evaluation can narrow its generations, invalidation can
 * pass from an evaluating runtime property to a waiting thread, and a modification in live can
 * close the span at the current generation. INonSharedRuntimePropertyValue declares the first two
 * with the same parameters.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.ThreadContext
{
	[DoNotUseOutsideAssembly]
	interface ILimitationTarget
	{
		void LimitValiditySpanDueToEvaluation(
			ILimitationSource limitationSource,
			ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext,
			int firstGeneration,
			int lastGeneration,
			int firstGenerationIgnoringStreaming,
			bool isLastGenerationLimitedByStreaming,
			bool isValidInLiveIgnoringStreaming,
			bool isOwningThread);

		void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(
			int firstGeneration,
			int lastGeneration,
			int firstGenerationIgnoringStreaming,
			bool isLastGenerationLimitedByStreaming,
			bool isValidInLiveIgnoringStreaming,
			bool isOwningThread);

		void PropagateValiditySpanClosedDueToModificationInLive(int currentGeneration, bool isStreaming);
	}
}
