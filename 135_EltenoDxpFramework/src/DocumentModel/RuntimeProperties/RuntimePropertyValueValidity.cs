using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Represents the validity of a runtime property value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RuntimePropertyValueValidity
	{
		/// <summary>
		/// The first generation where the runtime property value is valid.
		/// </summary>
		private readonly int firstGeneration;

		/// <summary>
		/// The last generation where the runtime property value is valid.
		/// </summary>
		private readonly int lastGeneration;

		/// <summary>
		/// The first generation where the runtime property value is valid ignoring streaming.
		/// </summary>
		private readonly int firstGenerationIgnoringStreaming;

		/// <summary>
		/// Whether the last generation is limited by streaming.
		/// </summary>
		private readonly bool isLastGenerationLimitedByStreaming;

		/// <summary>
		/// Whether the runtime property value is valid now, ignoring streaming or not.
		/// </summary>
		private readonly bool isValidInLiveIgnoringStreaming;

		/// <summary>
		/// The transient transaction context in which the run time property value was computed.
		/// </summary>
		private readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;

		/// <summary>
		/// The runtime property value that validity this instance represent.
		/// </summary>
		private readonly IRuntimePropertyValue runtimePropertyValue;

		/// <summary>
		/// Creates a new validity state.
		/// </summary>
		/// <param name="runtimePropertyValue">The runtime property value having these validity states.</param>
		/// <param name="threadSafeTransientTransactionContext">The thread safe transient transaction context in which the validity was checked, null if done within a document view.</param>
		/// <param name="firstGeneration">First generation of validity.</param>
		/// <param name="lastGeneration">Last generation of validity.</param>
		/// <param name="firstGenerationIgnoringStreaming">First generation ignoring streaming.</param>
		/// <param name="isLastGenerationLimitedByStreaming">Whether the validity span is limited by streaming.</param>
		/// <param name="isValidInLiveIgnoringStreaming">Whether the validity state holds in live ignoring streaming.</param>
		public RuntimePropertyValueValidity(IRuntimePropertyValue runtimePropertyValue, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming)
		{
			// The fields are readonly, so this is a snapshot of validity that later closures do
			// not change.
			this.runtimePropertyValue = runtimePropertyValue;
			this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
			this.firstGeneration = firstGeneration;
			this.lastGeneration = lastGeneration;
			this.firstGenerationIgnoringStreaming = firstGenerationIgnoringStreaming;
			this.isLastGenerationLimitedByStreaming = isLastGenerationLimitedByStreaming;
			this.isValidInLiveIgnoringStreaming = isValidInLiveIgnoringStreaming;
		}

		/// <summary>
		/// Gets whether the snapshot is valid in live if the validity is determined by user actions.
		/// </summary>
		/// <value>Whether the runtime property value is valid in live when streaming is ignored.</value>
		public bool IsValidInLiveIgnoringStreaming
		{
			get { return isValidInLiveIgnoringStreaming; }
		}

		/// <summary>
		/// Gets the last generation in which the runtime property value was valid.
		/// </summary>
		/// <value>Last generation in which the runtime property value was valid.</value>
		public int LastGeneration
		{
			get { return lastGeneration; }
		}

		/// <summary>
		/// Gets the first generation in which the runtime property value was valid.
		/// </summary>
		/// <value>First generation in which the runtime property value was valid.</value>
		public int FirstGeneration
		{
			get { return firstGeneration; }
		}

		/// <summary>
		/// Limit the generations used by a runtime property value that is being evaluated from a forward looking dependency.
		/// </summary>
		public void LimitGenerationsUsedByRuntimeProperty()
		{
			// Forwards the whole snapshot to the current thread's transaction info so the running
			// evaluation narrows its generation range to this value's span.
			ThreadTransactionInfo.CurrentInfo.LimitGenerationsUsedByRuntimeProperty(runtimePropertyValue, threadSafeTransientTransactionContext, firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming);
		}

		/// <summary>
		/// Propagate invalidation from a runtime property value that is being evaluated from a forward looking dependency.
		/// </summary>
		public void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread()
		{
			// Propagation happens only when validity was checked within a document view, shown by
			// a null transient context.
			if (threadSafeTransientTransactionContext == null)
			{
				ThreadTransactionInfo.CurrentInfo.PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming);
			}
		}
	}
}
