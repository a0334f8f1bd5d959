using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// A computed value shared between sessions. The value itself is immutable; per-session
	/// validity lives in an override held by SessionOverrides.CurrentOverrides, so each session
	/// sees its own last generation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedRuntimePropertyValue<T> : RuntimePropertyValue<T>
	{
		private readonly int firstGeneration;
		private readonly T value;
		private SharedRuntimePropertyMultiplexor<T> runtimePropertyMultiplexor;

		public SharedRuntimePropertyValue(int computedInGeneration, RuntimePropertyMultiplexor<T> mux, int firstGeneration, T value, SharedComponentFactory sharedComponentFactory)
			: base(computedInGeneration, sharedComponentFactory)
		{
			// The callback may run again later if the factory swaps the mux, so the field is
			// written from the callback rather than from the argument.
			sharedComponentFactory.Get(mux, m =>
																{
																	// It's critical that we take the Get<>() approach and let the componentFactory reassign the reference here rather
																	// than rely on the componentFactory to hold a reference that is kept up-to-date.
																	// The reason is that the mux may get replaced after we assigned it during construction, in which case calling WaitForComputation
																	// on this object would first replace the guid with a new guid and then return null (because the multiplexor has changed instance).
																	SharedRuntimePropertyMultiplexor<T> sharedRuntimePropertyMultiplexor = (SharedRuntimePropertyMultiplexor<T>)m;
																	this.runtimePropertyMultiplexor = sharedRuntimePropertyMultiplexor;
																});

			var node = value as IDocumentNode;
			// A document node value has its runtime-attached subtree shared with the same factory
			// before it is stored.
			if (node != null)
				node.ShareRuntimeAttachedSubTree(sharedComponentFactory);
			this.value = value;

			this.firstGeneration = firstGeneration;
		}

		/// <summary>
		/// Always -1 for a shared value.
		/// </summary>
		public override int FirstGenerationOfParentHole
		{
			get { return -1; }
		}

		public override RuntimePropertyMultiplexor<T> Mux
		{
			get { return runtimePropertyMultiplexor; }
		}

		/// <summary>
		/// Read from the current session's override; int.MaxValue when this session has no override
		/// yet.
		/// </summary>
		public override int LastGenerationWithoutSynchronization
		{
			get { return GetLastGenerationWithoutSynchronization(); }
		}

		public override int FirstGenerationWithoutSynchronization
		{
			get { return firstGeneration; }
		}

		public override int FirstGenerationIgnoringStreaming
		{
			get { return firstGeneration; }
		}

		public override bool IsLastGenerationLimitedByStreaming
		{
			get
			{
				RuntimePropertyValueOverride runtimePropertyValueOverride;
				return SessionOverrides.CurrentOverrides.RuntimePropertyValueOverrideMapping.TryGetValue(this, out runtimePropertyValueOverride)
					&& runtimePropertyValueOverride.IsLastGenerationLimitedByStreaming;
			}
		}

		public override bool HasValue
		{
			get { return true; }
		}

		internal override bool HasValueThatIsValidInLive
		{
			// True only while no override in this session has closed the span, since an open span
			// reads as int.MaxValue.
			get { return GetLastGenerationWithoutSynchronization() == int.MaxValue; }
		}

		public override IRuntimePropertyValueState<T> CloseValiditySpanDueToDetachOrUserModificationInLive(InvalidationLevel invalidationLevel, ref int validIgnoringStreamingCount)
		{
			// These calls create this session's override on first use, so validity changes stay
			// local to the session.
			return GetOrAddOverride().CloseValiditySpanDueToDetachOrUserModificationInLive(this, invalidationLevel, ref validIgnoringStreamingCount);
		}

		public override IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming()
		{
			return GetOrAddOverride().OnInvalidationTriggerFiredByStreaming(this);
		}

		/// <param name="threadSafeInvalidationTarget">The target to add.</param>
		/// <param name="declarer">The declarer of the trigger.</param>
		/// <param name="unfoldClosure">The operation to be performed upon unfolding with the result being sent to <paramref name="threadSafeInvalidationTarget"/>.
		/// If null, then the identity operation will be performed.</param>
		internal override bool AddDeclarerIfValidInLive(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, out UnfoldClosure<T, IThreadSafeInvalidationTarget> unfoldClosure)
		{
			return GetOrAddOverride().AddDeclarerIfValidInLive(threadSafeInvalidationTarget, declarer, out unfoldClosure, this); 
		}

		internal override bool InsertTriggerIfValidInLive(UnfoldEntry unfoldEntry, Trigger trigger)
		{
			return GetOrAddOverride().InsertTriggerIfValidInLive(unfoldEntry, trigger);
		}

		/// <summary>
		/// The return value is for the threadsafe use case where the return <paramref name="trigger"/> has to be torn down to avoid loss of triggers
		/// if the invalidation target is invalidated, but not removed yet when the method is called.
		/// </summary>
		/// <returns>True if a declarer was removed successfully and false if the value is not valid in live.</returns>
		internal override bool RemoveDeclarerIfValidInLive(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, out Trigger trigger)
		{
			return GetOrAddOverride().RemoveDeclarerIfValidInLive(threadSafeInvalidationTarget, declarer, out trigger, this);
		}

		internal override T RawGetValue()
		{
			return value;
		}

		/// <summary>
		/// Returns null when the calling thread's generation lies outside this session's span. For
		/// example, with first generation 3 and last 7, generation 8 gets null.
		/// </summary>
		internal override ComputedValue<T> WaitForComputation(int currentThreadGeneration)
		{
			// The race that is caused by the value being non-valid when we get here is already handled for value setters
			// and skip slots in the mux code. 

			int lastGeneration;
			bool isLastGenerationLimitedByStreaming;
			int mostRecentGenerationAffectedByUser;
			GetLastGenerationWithoutSynchronization(out lastGeneration, out isLastGenerationLimitedByStreaming,
												out mostRecentGenerationAffectedByUser);

			if (firstGeneration > currentThreadGeneration || currentThreadGeneration > lastGeneration)
				return null;

			// Still valid in live if the span reaches the newest user modification known to the
			// override; with no override this compares int.MaxValue against 0 and is true.
			bool isValidInLiveIgnoringStreaming = lastGeneration >= mostRecentGenerationAffectedByUser;

			// The validity calculated here is only used to propagate validity to the calling thread's limitation target.
			// It is correct under the assumptions that the caller will have waited for computation
			// and the downstream of the limitation target has not been changed by the calls above.
			// The validity (as given by this particular constructor overload) should reflect the entire validity of this value.
			var validity = new RuntimePropertyValueValidity(this, null, firstGeneration, lastGeneration, this.firstGeneration, isLastGenerationLimitedByStreaming,
															isValidInLiveIgnoringStreaming);

			return new ComputedValue<T>(value, validity);
		}

		/// <summary>
		/// Throws if this session has no override, so the caller must have created one through
		/// GetOrAddOverride. The value is taken out of the mux before the mapping entry is removed.
		/// </summary>
		protected override void RemoveAndDispose()
		{
			RuntimePropertyValueOverride runtimePropertyValueOverride;
			if (!SessionOverrides.CurrentOverrides.RuntimePropertyValueOverrideMapping.TryGetValue(this, out runtimePropertyValueOverride))
				throw new InvalidOperationException("Runtime property value override not found.");

			runtimePropertyValueOverride.RemoveRuntimePropertyValueFromMux(this, runtimePropertyMultiplexor);
			if (!SessionOverrides.CurrentOverrides.RuntimePropertyValueOverrideMapping.TryRemove(this, out runtimePropertyValueOverride))
				throw new InvalidOperationException("Failed to remove override from disposed rutime property values");
		}

		private RuntimePropertyValueOverride GetOrAddOverride()
		{
			return SessionOverrides.CurrentOverrides.RuntimePropertyValueOverrideMapping.GetOrAdd(this, CreateOverride);
		}

		/// <summary>
		/// Unsharing yields a non-shared value that starts at firstGeneration for both its first
		/// generation and its streaming-ignored first generation.
		/// </summary>
		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			return new NonSharedRuntimePropertyValue<T>(ComputedInGeneration, runtimePropertyMultiplexor, firstGeneration,
														firstGeneration, value, sharedComponentFactory);
		}

		protected override ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// Sharing is one-way: an already shared value cannot be shared again.
			throw ExceptionHelper.InvalidOperation("Attempt to share a shared {0}", GetType());
		}

		/// <summary>
		/// The argument is unused; the delegate shape is fixed by GetOrAdd.
		/// </summary>
		private static RuntimePropertyValueOverride CreateOverride(IRuntimePropertyValue runtimePropertyValue)
		{
			return new RuntimePropertyValueOverride();
		}

		/// <summary>
		/// Tries to find the most recent override for the runtime property value and get the last generation in its visibility span.
		/// </summary>
		/// <returns>
		/// The last generation that live queries performed by the current thread can access values from.
		/// If the value can be accessed in future generations, <see cref="int.MaxValue"/> is returned.
		/// </returns>
		/// <remarks>
		/// Live queries performed by the current thread are the queries that thread has performed so far in its current generation.
		/// </remarks>
		private int GetLastGenerationWithoutSynchronization()
		{
			RuntimePropertyValueOverride value;
			if (SessionOverrides.CurrentOverrides.RuntimePropertyValueOverrideMapping.TryGetValue(this, out value))
			{
				return value.LastGenerationWithoutSynchronization;
			}
			return int.MaxValue;
		}

		private void GetLastGenerationWithoutSynchronization(out int lastGeneration, out bool isLastGenerationLimitedByStreaming, 
															out int mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue)
		{
			RuntimePropertyValueOverride value;
			if (SessionOverrides.CurrentOverrides.RuntimePropertyValueOverrideMapping.TryGetValue(this, out value))
			{
				lastGeneration = value.LastGenerationWithoutSynchronization;
				isLastGenerationLimitedByStreaming = value.IsLastGenerationLimitedByStreaming;
				mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = value.MostRecentGenerationAffectedByUserKnownToRuntimePropertyValue;
				return;
			}

			// Defaults used when no override exists: open-ended span, no streaming limit, no user
			// modification.
			lastGeneration = int.MaxValue;
			isLastGenerationLimitedByStreaming = false;
			mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = 0;
		}

		public override bool TryGetValue(out T value)
		{
			value = this.value;
			return true;
		}

		public void CloseValiditySpanDueToModificationInLive(InvalidationLevel invalidationLevel, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor,
															int currentGeneration, bool isStreaming,
															RuntimePropertyValueOverride runtimePropertyValueOverride,
															[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", 
																Justification="This method receives out parameters from the method it calls.")]
															out TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown,
															out IDocumentNode runtimeAttachedSubTree, out int firstValidGeneration,
															out bool invalidated, out bool invalidatedIfStreamingIsIgnored)
		{
			// The first valid generation comes from this value, not from the override; only the
			// closing of the span is delegated.
			firstValidGeneration = this.firstGeneration;
			runtimePropertyValueOverride.CloseValiditySpanDueToModificationInLive(invalidationLevel, value, runtimePropertyMultiplexor,
																			currentGeneration, isStreaming, out triggersToTearDown, out runtimeAttachedSubTree,
																			out invalidated, out invalidatedIfStreamingIsIgnored);
		}
	}
}
