/*
 * Keeps a runtime property's computed value for a span of generations, with most bookkeeping done
 * by its multiplexor (Mux). The span runs from FirstGenerationWithoutSynchronization to
 * LastGenerationWithoutSynchronization, and an upper bound of int.MaxValue means the value is
 * still valid in live. Declarers register through the multiplexor and get an unfold closure back
 * when the value is a document node. Closing a span tears down triggers, notifies non-persisted
 * properties in the old subtree, invalidates the multiplexor and passes the value to the snapshot
 * document manager. Rollback restoration gathers and inserts triggers under the instance lock but
 * unfolds and tears them down outside it.
 */
using System;
using System.Threading;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	internal abstract class RuntimePropertyValue<T> : IRuntimePropertyValue, IDocumentNodeOwner
	{
		public abstract RuntimePropertyMultiplexor<T> Mux { get; }

		/// <summary>
		/// Set once by the constructor from its computedInGeneration argument and never changed
		/// afterwards.
		/// </summary>
		public int ComputedInGeneration
		{
			get { return computedInGeneration; }
		}

		public abstract int FirstGenerationOfParentHole { get; }

		public abstract IRuntimePropertyValueState<T> CloseValiditySpanDueToDetachOrUserModificationInLive(InvalidationLevel invalidationLevel, ref int validIgnoringStreamingCount);

		public bool TryGetFirstGenerationOfNestedValiditySpanHole(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out int holeFirstGeneration)
		{
			return Mux.TryGetFirstGenerationOfNestedValiditySpanHole(threadSafeTransientTransactionContext, out holeFirstGeneration);
		}

		/// <summary>
		/// Returns null when the multiplexor gives no unfold entry or the current value is not an
		/// IDocumentNode. Otherwise the caller gets a closure that still has to be run to unfold
		/// the declarer.
		/// </summary>
		public UnfoldClosure<T, IThreadSafeInvalidationTarget> AddDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			var unfoldEntry = Mux.AddInvalidationDeclarerWithoutUnfolding(threadSafeInvalidationTarget, declarer);
			// Unfold operation only applies to children (IDocumentNode).

			if (unfoldEntry != null && RawGetValue() is IDocumentNode)
			{
				return new UnfoldClosure<T, IThreadSafeInvalidationTarget>(unfoldEntry, RawGetValue(), declarer, threadSafeInvalidationTarget, this);
			}

			return null;
		}

		public abstract IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming();

		protected RuntimePropertyValue(int computedInGeneration)
		{
			this.computedInGeneration = computedInGeneration;
		}

		protected RuntimePropertyValue(int computedInGeneration, SharedComponentFactory sharedComponentFactory)
		{
			this.computedInGeneration = computedInGeneration;
		}

		/// <summary>
		/// Returns whether the state actually closed its span. shallRaiseEvents stays false unless
		/// it did, and then takes the result of InvalidateMultiplexor.
		/// </summary>
		public static bool CloseValiditySpanDueToModificationInLive(IRuntimePropertyValueState<T> runtimePropertyValue, InvalidationLevel invalidationLevel, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, int currentGeneration, bool isStreaming, out bool shallRaiseEvents, out bool invalidatedIfStreamingIsIgnored)
		{
			shallRaiseEvents = false;
			runtimePropertyValue.CloseValiditySpanDueToModificationInLive(invalidationLevel, runtimePropertyMultiplexor, currentGeneration, isStreaming, out var triggersToTearDown, out var nodePreparedForDisposeOfOldValue, out var validIgnoringStreamingCount, out var performedOperation, out invalidatedIfStreamingIsIgnored);
			if (performedOperation)
			{
				// Trigger dependencies are removed only after the state has closed its span, using
				// the set the state handed back.
				triggersToTearDown?.TearDown((Trigger trigger, IThreadSafeInvalidationTarget target) => trigger.RemoveRuntimePropertyValueDependencies(target));

				nodePreparedForDisposeOfOldValue?.ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.OnAncestorDetachedOrInvalidated(isStreaming));
				shallRaiseEvents = runtimePropertyValue.Mux.InvalidateMultiplexor();

				// The snapshot owns the old value up to the generation before this one. For
				// example, a close in generation 10 hands it over with 9 as its last generation.
				SessionOverrides.CurrentOverrides.CommandHistory.SnapshotDocumentManager.AssignOwner(runtimePropertyValue.RuntimePropertyValue, validIgnoringStreamingCount, currentGeneration - 1);
			}

			return performedOperation;
		}

		internal abstract bool HasValueThatIsValidInLive { get; }

		internal abstract bool AddDeclarerIfValidInLive(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, out UnfoldClosure<T, IThreadSafeInvalidationTarget> unfoldClosure);
		internal abstract bool RemoveDeclarerIfValidInLive(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, out Trigger trigger);

		internal abstract bool InsertTriggerIfValidInLive(UnfoldEntry unfoldEntry, Trigger trigger);

		internal abstract ComputedValue<T> WaitForComputation(int currentThreadGeneration);

		internal abstract T RawGetValue();

		protected abstract ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory);

		protected abstract ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory);

		protected abstract void RemoveAndDispose();

		#region IRuntimePropertyValue

		public abstract bool TryGetValue(out T value);

		public abstract int LastGenerationWithoutSynchronization { get; }
		public abstract int FirstGenerationWithoutSynchronization { get; }

		public abstract int FirstGenerationIgnoringStreaming { get; }

		public abstract bool IsLastGenerationLimitedByStreaming { get; }

		public abstract bool HasValue { get; }

		CommandHistory IDocumentNodeOwner.GetCommandHistory()
		{
			return SessionOverrides.CurrentOverrides.CommandHistory;
		}

		/// <summary>
		/// A node owned by this value reports the first generation of the value's validity span.
		/// </summary>
		int IDocumentNodeOwner.Generation => FirstGenerationWithoutSynchronization;

		private INode Owner
		{
			get
			{
				// The owner exists only while the thread's transaction generation lies inside the
				// validity span. With a span of 5..int.MaxValue, generation 3 yields null and
				// generation 7 yields the multiplexor's owner node.
				var transactionGeneration = ThreadTransactionInfo.MisleadingCurrentGeneration;

				if (FirstGenerationWithoutSynchronization > transactionGeneration || transactionGeneration > LastGenerationWithoutSynchronization)
				{
					return null;
				}
				return Mux.OwnerMux.GetNode();
			}
		}

		IDocumentNodeOwner IDocumentNodeOwner.Owner => Owner;

		/// <summary>
		/// Forwards to the owner node and returns null when the current generation has no owner.
		/// </summary>
		public object GetService(Type serviceType)
		{
			IDocumentNodeOwner docNode = Owner;
			if (docNode != null)
			{
				return docNode.GetService(serviceType);
			}
			return null;
		}

		public void Dispose()
		{
			RemoveAndDispose();
		}

		/// <summary>
		/// int.MaxValue as the last generation marks a span that has not been closed yet.
		/// </summary>
		public bool IsValidInLive => LastGenerationWithoutSynchronization == int.MaxValue;

		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			return ToSharedCore(sharedComponentFactory);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return FromSharedCore(sharedComponentFactory);
		}

		/// <summary>
		/// Intentionally does nothing here.
		/// </summary>
		void ISharedComponent.RemoveSessionOverrides()
		{
		}

		#endregion

		/// <summary>
		/// Re-applies declarers after a transient transaction rollback, but only when the value
		/// exists and is still valid in live.
		/// </summary>
		public void RestoreUnfoldedDeclarersAtTransientTransactionRollback(RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor)
		{
			DeclarersToUnfold<IThreadSafeInvalidationTarget, T> declarersToUnfold;
			T value;
			TriggersToInsert<IThreadSafeInvalidationTarget> triggersToInsert;
			TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown;

			var lockTaken = false;
			try
			{
				Monitor.Enter(this, ref lockTaken);

				// A missing value or a closed span means there is nothing to restore.
				if (!TryGetValue(out value) || LastGenerationWithoutSynchronization != int.MaxValue)
				{
					return;
				}

				declarersToUnfold = runtimePropertyMultiplexor.GetDeclarersToUnfold();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this);
				}
			}

			if (declarersToUnfold == null)
			{
				return;
			}

			// Unfolding runs without holding the lock, using the value read while it was held.
			triggersToInsert = declarersToUnfold.Unfold((tr, target) => tr.AddRuntimePropertyValueDependencies(target), value);

			lockTaken = false;
			try
			{
				Monitor.Enter(this, ref lockTaken);

				// Insertion goes back under the lock and returns the triggers that are not needed,
				// which are torn down once the lock is released.
				triggersToTearDown = triggersToInsert.Insert();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this);
				}
			}

			triggersToTearDown?.TearDown((trigger, target) => trigger.RemoveRuntimePropertyValueDependencies(target));
		}

		private readonly int computedInGeneration;
	}
}
