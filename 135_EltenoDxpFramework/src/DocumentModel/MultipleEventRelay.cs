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
	internal class MultipleEventRelay : INotPersistedProperty, IDocumentNodeChild, ISharedComponent, IThreadSafeInvalidationTarget {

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
		/// The names of the properties that events are relayed for.
		/// </summary>
		private readonly PropertyName[] propertyNames;


		/// <summary>
		/// Constructs an instance.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal MultipleEventRelay(DocumentNode owner, PropertyName[] propertyNames, StatelessDependencyDeclarer dependencyDeclarer) {
			// The array is stored without copying; the caller keeps a reference to the same array.
			this.propertyNames = propertyNames;
			this.owner = owner;
			this.dependencyDeclarer = dependencyDeclarer;
			trigger = null;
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
		protected MultipleEventRelay(MultipleEventRelay eventRelay, SharedComponentFactory sharedComponentFactory) {
			owner = eventRelay.owner;
			dependencyDeclarer = eventRelay.dependencyDeclarer;
			// This reads the trigger field, not the Trigger property, so a session override held
			// by a shared source is not carried over. The factory supplies this instance's trigger
			// through the callback.
			sharedComponentFactory.Get(eventRelay.trigger, delegate(Trigger value) { this.trigger = value; });
			// The array is shared by reference with the source, so changing an entry affects both
			// instances.
			propertyNames = eventRelay.propertyNames;
		}

		/// <summary>
		///  Constructs an instance from an existing shared <see cref="SharedMultipleEventRelay"/>.
		/// </summary>
		/// <param name="sharedEventRelay">
		///		Instance to base this instance on.
		///	</param>
		/// <param name="sharedComponentFactory">
		///		The shared component factory to use for the new instance.
		/// </param>
		public MultipleEventRelay(SharedMultipleEventRelay sharedEventRelay, SharedComponentFactory sharedComponentFactory) : this(((MultipleEventRelay) sharedEventRelay), sharedComponentFactory) {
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
			// The trigger is stored before registering so that TearDownTriggers removes the
			// dependency from the same trigger. In SharedMultipleEventRelay the store goes into
			// the current session's overrides.
			this.Trigger = this.dependencyDeclarer.Invoke(this.owner);
			this.Trigger.AddRuntimePropertyValueDependencies(this);
		}

		private void TearDownTriggers() {
			// Requires an earlier SetUpTriggers; otherwise the stored trigger is null and this
			// throws NullReferenceException.
			this.Trigger.RemoveRuntimePropertyValueDependencies(this);
			this.Trigger = null;
		}

		/// <summary>
		/// Only the first name is reported, so propertyNames must hold at least one entry or this
		/// throws IndexOutOfRangeException.
		/// </summary>
		PropertyName INotPersistedProperty.PropertyName => this.propertyNames[0];

		/// <summary>
		/// Gets or sets the trigger used for dependency registration.
		/// </summary>
		protected virtual Trigger Trigger {
			get { return this.trigger; }
			set { this.trigger = value; }
		}


		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory) {
			return new SharedMultipleEventRelay(this, sharedComponentFactory);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory) {
			return FromSharedCore(sharedComponentFactory);
		}

		/// <summary>
		/// Called by the framework from <see cref="ISharedComponent.FromShared"/>.
		/// <para>The default implementation throws an <see cref="InvalidOperationException"/>.</para>
		/// </summary>
		protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			// Only SharedMultipleEventRelay overrides this, so unsharing a plain
			// MultipleEventRelay always throws.
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", this.GetType());
		}

		void ISharedComponent.RemoveSessionOverrides() {
			SessionOverrides.CurrentOverrides.RemoveValueThreadSafe(this);
		}

		void IThreadSafeInvalidationTarget.OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, Commands.ChangedProperty changedProperty) {
			// Each name is queued and then fired, in array order; with an empty array nothing is
			// relayed. Unlike EventRelay, a non-null view key is not rejected but passed through.
			foreach (PropertyName name in this.propertyNames) {
				owner.EnqueueEventForNotPersistedProperty(name, changedProperty.DocumentViewKey, changedProperty.Trace);
				owner.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor.FireRuntimePropertyValueInvalidationTriggers(name, changedProperty.DocumentViewKey, invalidationLevel, invalidationReason, false, changedProperty.Trace);
			}			
		}

	}

	/// <summary>
	/// Used internally only. This type is shared and thus does not have any thread-safe members. 
	/// <para>Creates a relay for runtime property invalidation of target property to events.</para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SharedMultipleEventRelay : MultipleEventRelay {
		/// <summary>
		/// Constructs an instance from an existing one.
		/// </summary>
		/// <param name="eventRelay">
		///		Instance to base this instance on.
		///	</param>
		/// <param name="sharedComponentFactory">
		///		The shared component factory to use for the new instance.
		/// </param>
		public SharedMultipleEventRelay(MultipleEventRelay eventRelay, SharedComponentFactory sharedComponentFactory) : base(eventRelay, sharedComponentFactory) { }

		/// <summary>
		/// Overrides the <see cref="MultipleEventRelay.Trigger"/> property with shared logic for supporting session overrides.
		/// </summary>
		protected override Trigger Trigger {
			get {
				Trigger result;
				// A trigger set in the current session wins. Otherwise the trigger copied when
				// this shared instance was built is used.
				if (SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out result)) return result;
				return base.Trigger;
			}
			set {
				// The base field is never written, so every session keeps its own trigger.
				SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, value);
			}
		}

		/// <summary>
		/// Unshares an already shared instance. 
		/// <para>Returns a new unshared <see cref="MultipleEventRelay"/> based on this instance.</para>
		/// <para>Of practical consequences the returned <c>ISharedComponent</c> is used in an unshared scenario, such as for an unshared snapshot.</para>
		/// </summary>
		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			// The new relay takes over the base trigger field, not the current session's override.
			return new MultipleEventRelay(this, sharedComponentFactory);
		}

	}
}
