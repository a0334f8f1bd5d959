/*
 * A non-shared runtime property multiplexor that also carries the thread-safe transient
 * transaction context it was built with and hands it out through an overridden property. Apart
 * from that context it relies on the base class for its behaviour. Its two constructors match two
 * base overloads: one takes only a first generation, the other adds a first generation ignoring
 * streaming and an unfold manager.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;


namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	internal class TransientTransactionNonSharedRuntimePropertyMultiplexor<T> : NonSharedRuntimePropertyMultiplexor<T>
	{
		private readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;

		internal TransientTransactionNonSharedRuntimePropertyMultiplexor(DocumentNodeSnapshotMultiplexor ownerMux, PropertyName propertyName,
																StatelessDependencyDeclarer liveDependencyDeclarer, int firstGeneration,
																ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
			: base(ownerMux, propertyName, liveDependencyDeclarer, firstGeneration)
		{
			this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
		}

		internal TransientTransactionNonSharedRuntimePropertyMultiplexor(DocumentNodeSnapshotMultiplexor ownerMux, PropertyName propertyName,
																StatelessDependencyDeclarer liveDependencyDeclarer, int firstGeneration, int firstGenerationIgnoringStreaming,
																UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
			: base(ownerMux, propertyName, liveDependencyDeclarer, firstGeneration, firstGenerationIgnoringStreaming, unfoldManager)
		{
			this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;

		}

		/// <summary>
		/// Overrides the base property to return the context given at construction; it never
		/// changes after that.
		/// </summary>
		public override ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
		{
			get { return threadSafeTransientTransactionContext; }
		}
	}
}
