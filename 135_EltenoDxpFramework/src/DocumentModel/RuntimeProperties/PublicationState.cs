using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Holds the validity of a published runtime property value together with the threads waiting for it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PublicationState
	{
		private readonly RuntimePropertyValueValidity validity;
		private readonly List<ThreadWaitingForRuntimeProperty> threadsWaitingForEvaluation;

		public PublicationState(RuntimePropertyValueValidity validity, List<ThreadWaitingForRuntimeProperty> threadsWaitingForEvaluation)
		{
			this.validity = validity;
			this.threadsWaitingForEvaluation = threadsWaitingForEvaluation;
		}

		public RuntimePropertyValueValidity Validity
		{
			get { return this.validity; }
		}

		// Threads in this list are waiting for this publication state so they can proceed
		public void NotifyWaitingThreads()
		{
			// Every waiting thread is told, in list order, that the value is published. An empty
			// list does nothing. A null list would throw here, so callers pass a list even when no
			// thread waits.
			foreach (ThreadWaitingForRuntimeProperty thread in threadsWaitingForEvaluation)
				thread.OnValuePublished();
		}
	}
}
