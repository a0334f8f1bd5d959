using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Receives limits on a value's validity span, given as inclusive first and last generations,
	/// from evaluation, waiting threads or live modification.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface INonSharedRuntimePropertyValue
	{
		/// <summary>
		/// Narrows the validity span to what the evaluated source allows. The "IgnoringStreaming"
		/// arguments track a second, wider span in which streaming updates are not counted as
		/// changes.
		/// </summary>
		void LimitValiditySpanDueToEvaluation(
			ILimitationSource limitationSource,
			ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext,
			int firstGeneration,
			int lastGeneration,
			int firstGenerationIgnoringStreaming,
			bool isLastGenerationLimitedByStreaming,
			bool isValidInLiveIgnoringStreaming,
			bool isOwningThread);

		/// <summary>
		/// Can be called if the value from a previous generation from own most recent mux is read even during evaluation.
		/// </summary>
		void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(
			int firstGeneration,
			int lastGeneration,
			int firstGenerationIgnoringStreaming,
			bool isLastGenerationLimitedByStreaming,
			bool isValidInLiveIgnoringStreaming,
			bool isOwningThread);

		/// <summary>
		/// Ends validity at currentGeneration because of a change in live. isStreaming tells
		/// whether the change came from streaming.
		/// </summary>
		void PropagateValiditySpanDueToModificationInLive(int currentGeneration, bool isStreaming);
	}
}
