using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// A shared runtime property multiplexor, i.e. one that is used by all document sessions and where invalidation can be closed multiple times,
	/// only the first closure takes effect.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedRuntimePropertyMultiplexor<T> : RuntimePropertyMultiplexor<T>
	{
		/// <summary>
		/// Whether the value has been read in live for documents using the main thread.
		/// </summary>
		private readonly bool hasValueBeenReadInLive;

		/// <summary>
		/// The shared runtime property value.
		/// </summary>
		private RuntimePropertyValue<T> runtimePropertyValue;

		/// <summary>
		/// The shared unfold manager for containing the shared invalidation declarers re-evaluated in external sessions.
		/// </summary>
		private UnfoldManager<ExternalEventHandlerConnection, T> externalUnfoldManager;

		/// <summary>
		/// The shared unfold manager for containing the shared invalidation declarers re-evaluated on the main thread in internal threads.
		/// </summary>
		private UnfoldManager<InternalEventHandlerConnection, T> internalUnfoldManager;

		/// <summary>
		/// The shared unfold manager for containing the shared invalidation declarers re-evaluated in live or late bind for threads using the main session.
		/// </summary>
		private UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager;

		/// <summary>
		/// The shared trigger for invalidating the shared invalidation declarers.
		/// </summary>
		private Trigger trigger;

		/// <summary>
		/// Creates a new SharedRuntimePropertyMultiplexor.
		/// </summary>
		/// <param name="ownerMux">Owner mux for the multiplexor.</param>
		/// <param name="propertyName">Name of the runtime property.</param>
		/// <param name="liveDependencyDeclarer">Live dependency declarer that invalidates the multiplexor that has this declarer as invalidation target.</param>
		/// <param name="firstGeneration">First generation when this runtime property is valid.</param>
		/// <param name="firstGenerationIgnoringStreaming">First generation ignoring streaming when this runtime property is valid.</param>
		/// <param name="otherRuntimePropertyValues">Other runtime property values containing state which should not need to be discarded.</param>
		/// <param name="trigger">The trigger invalidating the unfolded invalidation declarers.</param>
		/// <param name="hasValueBeenReadInLive">Whether the value has been read in live for documents using the main thread.</param>
		/// <param name="unfoldManager">Unfold manager to use in the multiplexor.</param>
		/// <param name="internalUnfoldManager">Internal unfold manager to use in the multiplexor.</param>
		/// <param name="externalUnfoldManager">External unfold manager to use in the multiplexor.</param>
		/// <param name="sharedComponentFactory">The cache of shared components.</param>
		public SharedRuntimePropertyMultiplexor(DocumentNodeSnapshotMultiplexor ownerMux, PropertyName propertyName, StatelessDependencyDeclarer liveDependencyDeclarer, int firstGeneration, int firstGenerationIgnoringStreaming, RuntimePropertyValue<T>[] otherRuntimePropertyValues, Trigger trigger, bool hasValueBeenReadInLive, UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager, UnfoldManager<InternalEventHandlerConnection, T> internalUnfoldManager, UnfoldManager<ExternalEventHandlerConnection, T> externalUnfoldManager, SharedComponentFactory sharedComponentFactory)
            : base(ownerMux, propertyName, liveDependencyDeclarer, firstGeneration, firstGenerationIgnoringStreaming)
		{
			// A shared mux keeps at most one value; an empty set leaves the field null and lookups
			// report no value.
			if (!RuntimePropertyValueArray.IsEmpty(otherRuntimePropertyValues))
			{
				if (otherRuntimePropertyValues.Length != 1)
				{
					throw new InvalidOperationException("There are multiple runtime property values in a runtime property multiplexor.");
				}

				// The factory may set the field later through the callback, so the field can still
				// be null right after the constructor.
				sharedComponentFactory.Get(otherRuntimePropertyValues[0], sharedRuntimePropertyValue => runtimePropertyValue = sharedRuntimePropertyValue);
			}
			else
			{
				runtimePropertyValue = null;
			}

			this.hasValueBeenReadInLive = hasValueBeenReadInLive;

			sharedComponentFactory.Get(unfoldManager, value => this.unfoldManager = value);
			sharedComponentFactory.Get(internalUnfoldManager, value => this.internalUnfoldManager = value);
			sharedComponentFactory.Get(externalUnfoldManager, value => this.externalUnfoldManager = value);

			// The trigger is also resolved through the factory callback, so it may be set later
			// like the unfold managers.
			sharedComponentFactory.Get(trigger, tr => this.trigger = tr);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value has been read in live for documents using the main thread.
		/// </summary>
		protected override bool HasValueBeenReadInLive
		{
			get
			{
				bool hasValueBeenReadInLive;
				// A session override set through the setter wins over the shared flag, so one
				// session's reads never show in another.
				if (SessionOverrides.CurrentOverrides.TryGetHasValueBeenReadInLive(this, out hasValueBeenReadInLive))
				{
					// We already have an override, use it
					return hasValueBeenReadInLive;
				}

				// This falls back to the value captured at sharing time, which no session can
				// change.
				return this.hasValueBeenReadInLive;
			}
			set
			{
				SessionOverrides.CurrentOverrides.SetHasValueBeenReadInLive(this, value);
			}
		}

		/// <summary>
		/// Handles dependencies based on unfolds which allow a dependent runtime property value to evaluate the relation against its own generation.
		/// </summary>
		protected override UnfoldManager<IThreadSafeInvalidationTarget, T> UnfoldManager
		{
			get
			{
				UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager;
				// The setter writes only to the current session's overrides, so the shared manager
				// stays as it was.
				if (SessionOverrides.CurrentOverrides.TryGetUnfoldManagerThreadSafe(this, out unfoldManager))
				{
					// We already have an override, use it
					return unfoldManager;
				}

				return this.unfoldManager;
			}
			set
			{
				SessionOverrides.CurrentOverrides.SetUnfoldManagerThreadSafe(this, value);
			}
		}

		/// <summary>
		/// Handles real dependencies on the main thread.
		/// </summary>
		protected override UnfoldManager<InternalEventHandlerConnection, T> InternalUnfoldManager
		{
			get
			{
				UnfoldManager<InternalEventHandlerConnection, T> internalUnfoldManager;
				if (SessionOverrides.CurrentOverrides.TryGetInternalUnfoldManagerThreadSafe(this, out internalUnfoldManager))
				{
					// We already have an override, use it
					return internalUnfoldManager;
				}

				return this.internalUnfoldManager;
			}
			set
			{
				SessionOverrides.CurrentOverrides.SetInternalUnfoldManagerThreadSafe(this, value);
			}
		}

		/// <summary>
		/// Handles real dependencies for sessions that do not have the main thread.
		/// </summary>
		protected override UnfoldManager<ExternalEventHandlerConnection, T> ExternalUnfoldManager
		{
			get
			{
				UnfoldManager<ExternalEventHandlerConnection, T> externalUnfoldManager;
				if (SessionOverrides.CurrentOverrides.TryGetExternalUnfoldManager(this, out externalUnfoldManager))
				{
					// We already have an override, use it
					return externalUnfoldManager;
				}

				return this.externalUnfoldManager;
			}
			set
			{
				SessionOverrides.CurrentOverrides.SetExternalUnfoldManager(this, value);
			}
		}

		/// <summary>
		/// Propagates the last generation in which the value of the multiplexor is valid to the runtime property value that may currently be published.
		/// </summary>
		/// <param name="lastGeneration">The last generation to propagate.</param>
		public override void PropagateDeterminedLastGenerationInSubTreeToBePublished(int lastGeneration)
		{
			// Shared values close their spans only through the override path, so this propagation
			// is rejected.
			throw new InvalidOperationException("Tried propagate the last generation in a shared runtime property value");
		}

		/// <summary>
		/// Removes a runtime property value from the multiplexor.
		/// </summary>
		/// <param name="runtimePropertyValue">Runtime property value to remove.</param>
		public void Remove(RuntimePropertyValue<T> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState)
		{
			// Removal goes through a session override, which is created if needed, so the shared
			// field is never changed.
			GetOrAddOverride().Remove(runtimePropertyValue, ref runtimePropertyValueInvalidationState);
		}

		/// <summary>
		/// Removes all previously set session overrides for this instance.
		/// </summary>
		public override void RemoveSessionOverrides()
		{
			// All four per-session settings are removed together; the multiplexor override mapping
			// is not touched here.
			SessionOverrides.CurrentOverrides.RemoveHasValueBeenReadInLive(this);
			SessionOverrides.CurrentOverrides.RemoveUnfoldManagerThreadSafe(this);
			SessionOverrides.CurrentOverrides.RemoveInternalUnfoldManagerThreadSafe(this);
			SessionOverrides.CurrentOverrides.RemoveExternalUnfoldManager(this);
		}

		/// <summary>
		/// Handles the situation where the runtime property value was premiered by streaming,
		/// triggers that the value should be invalidated if it is premiered by user actions, but not if it is premiered by streaming.
		/// </summary>
		/// <param name="currentGeneration">The current generation.</param>
		/// <returns>Identifies what has actually been invalidated in the multiplexor.</returns>
		protected override IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming(int currentGeneration)
		{
			return GetOrAddOverride().OnInvalidationTriggerFiredByStreaming(currentGeneration);
		}

		/// <summary>
		/// Adds a runtime property value invalidation declarer.
		/// </summary>
		/// <param name="threadSafeInvalidationTarget">The invalidation target to add for.</param>
		/// <param name="declarer">The invalidation declarer to add.</param>
		/// <returns>The unfold closure of the added invalidation declarer.</returns>
		protected override UnfoldClosure<T, IThreadSafeInvalidationTarget> AddInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			return GetOrAddOverride().AddInvalidationDeclarer(threadSafeInvalidationTarget, declarer, this);
		}

		/// <summary>
		/// Closes the validity span in a runtime property value multiplexor due to a relevant detach in live or a user modification in live.
		/// In the first case, invalidation level is NotValidInLive and in the second case it can be any level.
		/// </summary>
		/// <param name="invalidationLevel">The level of invalidation to invalidate the runtime property value to.</param>
		/// <param name="changedProperty">The changed property, which contains the new value.</param>
		/// <param name="currentGeneration">The current generation.</param>
		/// <param name="isStreaming">Whether the transaction is a streaming transaction.</param>
		/// <param name="invalidated">Identifies whether the snapshot containing the runtime property value was invalidated.</param>
		/// <param name="invalidatedIfStreamingIsIgnored">Identifies whether the snapshot containing the runtime property value was invalidated if streaming had not been checked.</param>
		/// <param name="shallRaiseEvents">Identifies whether the event raiser should raise events from the unfolded source code locations.</param>
		/// <returns>
		/// The states of the runtime property values in the multiplexor, not including possible thread specific
		/// specific overrides.
		/// </returns>
		protected override IRuntimePropertyValueState<T>[] CloseValiditySpanDueToDetachOrUserModificationInLiveCore(InvalidationLevel invalidationLevel, ChangedProperty changedProperty, int currentGeneration, bool isStreaming, out bool invalidated, out bool invalidatedIfStreamingIsIgnored, out bool shallRaiseEvents)
		{
			// The close is applied to this session's override, so other sessions still see the
			// shared value until they make their own override.
			return GetOrAddOverride().CloseValiditySpanDueToDetachOrUserModificationInLive(invalidationLevel, changedProperty, currentGeneration, isStreaming, this, out invalidated, out invalidatedIfStreamingIsIgnored, out shallRaiseEvents);
		}

		/// <summary>
		/// Creates a non-shared version of the multiplexor with the same state as the shared multiplexor.
		/// </summary>
		/// <param name="sharedComponentFactory">The factory that provides shared components.</param>
		/// <returns>The non-shared affiliated document node property multiplexor.</returns>
		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
            // Passes the captured shared fields directly, not the session-overridden properties.
            return new NonSharedRuntimePropertyMultiplexor<T>(OwnerMux, this.PropertyName, LiveDependencyDeclarer, FirstGeneration, FirstGenerationIgnoringStreaming, runtimePropertyValue, hasValueBeenReadInLive, trigger, unfoldManager,  internalUnfoldManager, externalUnfoldManager, sharedComponentFactory);
        }

		/// <summary>
		/// Gets the live value of the multiplexor.
		/// </summary>
		/// <returns>The live value of the multiplexor.</returns>
		protected override T GetLiveValue()
		{
			RuntimePropertyMultiplexorOverride<T> multiplexorOverride;
			// Once a session has an override it owns the live value for that session.
			if (TryGetRuntimePropertyMultiplexorOverride(out multiplexorOverride))
			{
				return multiplexorOverride.GetLiveValue();
			}

			// Without an override the shared value is read directly; this expects
			// runtimePropertyValue to be set.
			return runtimePropertyValue.RawGetValue();
		}

		/// <summary>
		/// Looks up or inserts a runtime property value.
		/// </summary>
		/// <param name="currentThreadGeneration">The first generation where the value is determined invalid.</param>
		/// <param name="ownerNode">The owner node of the multiplexor.</param>
		/// <param name="dependencyDeclarer">The declarer to track the usages of the value.</param>
		/// <param name="useDocumentViewFromTriggerSetup">Whether a specific document view should be used; false if the thread safe transient transaction context should be used.</param>
		/// <param name="documentViewFromTriggerSetup">The document view to use.</param>
		/// <param name="runtimePropertyValue">The runtime property value, may be null if useDocumentView is true.</param>
		/// <param name="insertedRuntimePropertyValue">If a non-thread safe value was inserted, here is it.</param>
		/// <param name="insertedRuntimePropertyValueValidity">If a non-thread safe value was inserted, here is its validity.</param>
		protected override void LookupOrInsertRuntimePropertyValue(int currentThreadGeneration, DocumentNode ownerNode, StatelessDependencyDeclarer dependencyDeclarer, out bool useDocumentViewFromTriggerSetup, out DocumentView documentViewFromTriggerSetup, out RuntimePropertyValue<T> runtimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
		{
			RuntimePropertyMultiplexorOverride<T> multiplexorOverride;
			// An existing session override always wins, so once it is made this session never goes
			// back to the shared value.
			if (TryGetRuntimePropertyMultiplexorOverride(out multiplexorOverride))
			{
				multiplexorOverride.LookupOrInsertRuntimePropertyValue(currentThreadGeneration, ownerNode, dependencyDeclarer, FirstGeneration, FirstGenerationIgnoringStreaming, out useDocumentViewFromTriggerSetup, out documentViewFromTriggerSetup, out runtimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
				return;
			}

			runtimePropertyValue = this.runtimePropertyValue;
			// The shared value covers the request only while the thread generation is within its
			// span. For example, if the span ends at 9, generation 10 falls through.
			if (runtimePropertyValue != null && currentThreadGeneration <= this.runtimePropertyValue.LastGenerationWithoutSynchronization)
			{
				useDocumentViewFromTriggerSetup = false;
				documentViewFromTriggerSetup = null;

				insertedRuntimePropertyValue = null;
				insertedRuntimePropertyValueValidity = null;
				return;
			}

			// An override is made only when the shared value is missing or stale, so a new value
			// is inserted per session and not shared.
			multiplexorOverride = GetOrAddOverride();

			multiplexorOverride.LookupOrInsertRuntimePropertyValue(currentThreadGeneration, ownerNode, dependencyDeclarer, FirstGeneration, FirstGenerationIgnoringStreaming, out useDocumentViewFromTriggerSetup, out documentViewFromTriggerSetup, out runtimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);
		}

		/// <summary>
		/// Looks up a runtime property value in the multiplexor. This method will never insert any runtime property value.
		/// </summary>
		/// <param name="currentThreadGeneration">The first generation where the value is determined invalid.</param>
		/// <param name="runtimePropertyValue">The runtime property value, can be null.</param>
		/// <returns>True if a runtime property value was found; otherwise false.</returns>
		protected override bool LookupRuntimePropertyValue(int currentThreadGeneration, out RuntimePropertyValue<T> runtimePropertyValue)
		{
			RuntimePropertyMultiplexorOverride<T> multiplexorOverride;
			if (TryGetRuntimePropertyMultiplexorOverride(out multiplexorOverride))
			{
				return multiplexorOverride.LookupRuntimePropertyValue(currentThreadGeneration, out runtimePropertyValue);
			}

			if (this.runtimePropertyValue == null)
			{
				runtimePropertyValue = null;
				return false;
			}

			// Unlike the insert path, this never creates an override, so a failed lookup changes
			// no session state.
			if (currentThreadGeneration <= this.runtimePropertyValue.LastGenerationWithoutSynchronization)
			{
				runtimePropertyValue = this.runtimePropertyValue;
				return true;
			}

			runtimePropertyValue = null;
			return false;
		}

		/// <summary>
		/// Removes a runtime property value invalidation declarer from the multiplexor.
		/// </summary>
		/// <param name="threadSafeInvalidationTarget">The invalidation target to remove for.</param>
		/// <param name="declarer">The invalidation declarer to remove.</param>
		/// <returns></returns>
		protected override Trigger RemoveInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			return GetOrAddOverride().RemoveInvalidationDeclarer(threadSafeInvalidationTarget, declarer, this);
		}

		private static RuntimePropertyMultiplexorOverride<T> CreateOverride(IRuntimePropertyMultiplexor multiplexor)
		{
			// Static form used as the GetOrAdd factory; the argument is always this multiplexor.
			return ((SharedRuntimePropertyMultiplexor<T>) multiplexor).CreateOverride();
		}

		private RuntimePropertyMultiplexorOverride<T> CreateOverride()
		{
			if (runtimePropertyValue == null)
			{
				// With no shared value the override starts empty: a null array and a count of
				// zero.
				return new RuntimePropertyMultiplexorOverride<T>(this, null, 0, trigger);
			}

			return new RuntimePropertyMultiplexorOverride<T>(this, new[] { runtimePropertyValue }, 1, trigger);
		}

		private RuntimePropertyMultiplexorOverride<T> GetOrAddOverride()
		{
			// GetOrAdd keeps one override per multiplexor in each session's mapping, even when two
			// threads race.
			return SessionOverrides.CurrentOverrides.RuntimePropertyMultiplexorOverrideMapping.GetOrAdd(this, CreateOverride) as RuntimePropertyMultiplexorOverride<T>;
		}

		private bool TryGetRuntimePropertyMultiplexorOverride(out RuntimePropertyMultiplexorOverride<T> runtimePropertyMultiplexorOverride)
		{
			IRuntimePropertyMultiplexorOverride runtimePropertyMultiplexorOverrideAsInterface;
			bool result = SessionOverrides.CurrentOverrides.RuntimePropertyMultiplexorOverrideMapping.TryGetValue(this, out runtimePropertyMultiplexorOverrideAsInterface);

			// The result reflects whether a mapping exists, so it can be true while the cast
			// leaves the output null.
			runtimePropertyMultiplexorOverride = runtimePropertyMultiplexorOverrideAsInterface as RuntimePropertyMultiplexorOverride<T>;
			return result;
		}

		private RuntimePropertyMultiplexorOverride<T> GetRuntimePropertyMultiplexorOverride()
		{
			IRuntimePropertyMultiplexorOverride runtimePropertyMultiplexorOverrideAsInterface;
			SessionOverrides.CurrentOverrides.RuntimePropertyMultiplexorOverrideMapping.TryGetValue(this, out runtimePropertyMultiplexorOverrideAsInterface);
			var runtimePropertyMultiplexorOverride = runtimePropertyMultiplexorOverrideAsInterface as RuntimePropertyMultiplexorOverride<T>;

			if (runtimePropertyMultiplexorOverride == null)
			{
				throw new InvalidOperationException("Attempt to get a runtime property multiplexor override which does not exist.");
			}

			return runtimePropertyMultiplexorOverride;
		}

		public override ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
		{
			// A shared multiplexor is bound to no transient transaction context.
			get { return null; }
		}
	}
}
