using System;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Used internally only.
	/// <para>Creates a relay for runtime property invalidation of target property to events.</para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EventRelay : INotPersistedProperty, IDocumentNodeChild, ISharedComponent, IThreadSafeInvalidationTarget {

		/// <summary>
		/// The owner passed when calling a dependency declarer.
		/// </summary>
		private readonly DocumentNode owner;

		/// <summary>
		/// The dependency declarer used when initializing trigger logic.
		/// </summary>
		private readonly StatelessDependencyDeclarer dependencyDeclarer;

		/// <summary>
		/// Trigger that will receive invalidation events, and in its turn relay these events to events. 
		/// </summary>
		private Trigger trigger;

		/// <summary>
		/// The name of the property that events are relayed for.
		/// </summary>
		private readonly PropertyName propertyName;


		/// <summary>
		/// Constructs an instance.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal EventRelay(DocumentNode owner, PropertyName propertyName, StatelessDependencyDeclarer dependencyDeclarer) {
			this.propertyName = propertyName;
			this.owner = owner;
			this.dependencyDeclarer = dependencyDeclarer;
			// No trigger exists until the relay is activated.
			this.trigger = null;
		}

		/// <summary>
		/// Constructs an instance from an existing one.
		/// </summary>
		/// <param name="eventRelay">
		///		Instance to base this instance on.
		///	</param>
		/// <param name="sharedComponentFactory">
		///		The shared component factory to use for the new instance.
		/// </param>
		protected EventRelay(EventRelay eventRelay, SharedComponentFactory sharedComponentFactory) {
			owner = eventRelay.owner;
			dependencyDeclarer = eventRelay.dependencyDeclarer;
			// This reads the trigger field, not the Trigger property, so a session override held
			// by a shared source is not carried over. The factory supplies this instance's trigger
			// through the callback.
			sharedComponentFactory.Get(eventRelay.trigger, delegate(Trigger shared) { this.trigger = shared; });
			this.propertyName = eventRelay.propertyName;
		}

		/// <summary>
		///  Constructs an instance from an existing shared <see cref="SharedEventRelay"/>.
		/// </summary>
		/// <param name="sharedEventRelay">
		///		Instance to base this instance on.
		///	</param>
		/// <param name="sharedComponentFactory">
		///		The shared component factory to use for the new instance.
		/// </param>
		public EventRelay(SharedEventRelay sharedEventRelay, SharedComponentFactory sharedComponentFactory) : this(((EventRelay) sharedEventRelay), sharedComponentFactory) {
		}

		/// <summary>
		/// Both activation paths build and register a fresh trigger; firstGeneration is not used.
		/// </summary>
		void INotPersistedProperty.Activate(int firstGeneration) {
			SetUpTriggers();
		}

		void INotPersistedProperty.ActivateForConfigureForRuntimeAttach() {
			SetUpTriggers();
		}

		void INotPersistedProperty.ReleaseValueManager() {
		}

		/// <summary>
		/// Both detach paths unregister and clear the trigger; isStreaming is not used.
		/// </summary>
		void INotPersistedProperty.OnAncestorDetachedOrInvalidated(bool isStreaming) {
			TearDownTriggers();
		}

		void INotPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach() {
			TearDownTriggers();
		}

		private void SetUpTriggers() {
			// The trigger is stored before registering so that TearDownTriggers later removes the
			// dependency from the same trigger. In SharedEventRelay the store goes into the
			// current session's overrides.
			this.Trigger = this.dependencyDeclarer.Invoke(this.owner);
			this.Trigger.AddRuntimePropertyValueDependencies(this);
		}

		private void TearDownTriggers() {
			// Requires an earlier SetUpTriggers; with no trigger stored, this call throws
			// NullReferenceException.
			this.Trigger.RemoveRuntimePropertyValueDependencies(this);
			this.Trigger = null;
		}

		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory) {
			return new SharedEventRelay(this, sharedComponentFactory);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory) {
			return FromSharedCore(sharedComponentFactory);
		}

		/// <summary>
		/// Called by the framework from <see cref="ISharedComponent.FromShared"/>.
		/// <para>The default implementation throws an <see cref="InvalidOperationException"/>.</para>
		/// </summary>
		protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			// Only SharedEventRelay overrides this, so unsharing a plain EventRelay always throws.
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", this.GetType());
		}

		void ISharedComponent.RemoveSessionOverrides() {
			// Drops only this session's trigger; the trigger in the base field is kept.
			SessionOverrides.CurrentOverrides.RemoveValueThreadSafe(this);
		}

		PropertyName INotPersistedProperty.PropertyName => propertyName;

		/// <summary>
		/// Gets or sets the trigger used for dependency registration.
		/// </summary>
		protected virtual Trigger Trigger {
			get { return this.trigger; }
			set { this.trigger = value; }
		}

		void IThreadSafeInvalidationTarget.OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, Commands.ChangedProperty changedProperty) {
			// View-level changes are rejected here, so the view key passed on below is always null
			// and only document-level properties are relayed.
			if (changedProperty.DocumentViewKey != null) throw new InvalidOperationException("An event relay was triggered through trigger on a view property");
			owner.EnqueueEventForNotPersistedProperty(this.propertyName, changedProperty.DocumentViewKey, changedProperty.Trace);
			owner.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor.FireRuntimePropertyValueInvalidationTriggers(this.propertyName, changedProperty.DocumentViewKey, invalidationLevel, invalidationReason, false, changedProperty.Trace);
		}

	}

	/// <summary>
	/// Used internally only. This type is shared and thus does not have any thread-safe members. 
	/// <para>Creates a relay for runtime property invalidation of target property to events.</para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedEventRelay : EventRelay {
		/// <summary>
		/// Constructs an instance from an existing one.
		/// </summary>
		/// <param name="eventRelay">
		///		Instance to base this instance on.
		///	</param>
		/// <param name="sharedComponentFactory">
		///		The shared component factory to use for the new instance.
		/// </param>
		public SharedEventRelay(EventRelay eventRelay, SharedComponentFactory sharedComponentFactory) : base(eventRelay, sharedComponentFactory) { }

		/// <summary>
		/// Overrides the <see cref="EventRelay.Trigger"/> property with shared logic for supporting session overrides.
		/// </summary>
		protected override Trigger Trigger {
			get {
				Trigger result;
				// A trigger set in the current session wins. Otherwise the trigger taken over when
				// this shared instance was built is used.
				if (SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out result)) return result;
				return base.Trigger;
			}
			set {
				// The base field is never written, so the trigger copied at construction stays
				// untouched and each session keeps its own.
				SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, value);
			}
		}

		/// <summary>
		/// Unshares an already shared instance. 
		/// <para>Returns a new unshared <see cref="EventRelay"/> based on this instance.</para>
		/// <para>Of practical consequences the returned <c>ISharedComponent</c> is used in an unshared scenario, such as for an unshared snapshot.</para>
		/// </summary>
		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			// The new relay takes over the base trigger field, not the current session's override.
			return new EventRelay(this, sharedComponentFactory);
		}

	}
}
