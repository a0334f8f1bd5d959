/*
 * Gives each instance per-session trigger collections: when the base holds no collection of a
 * kind, one is looked up in SessionOverrides.CurrentOverrides by this instance, or else created
 * empty and stored there. The Has properties report either source, so once a getter has created an
 * empty collection they return true under the same current overrides.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.State;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Thread-isolated SharedEventTriggers.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedEventTriggers : EventTriggers {

		public SharedEventTriggers(EventTriggers eventTriggers, SharedComponentFactory sharedComponentFactory)
			: base(eventTriggers, sharedComponentFactory) {
		}

		internal override Triggers<ExternalEventHandlerConnection> ExternalEventTriggers {
			get {
				if (base.HasExternalEventTriggers)
					return base.ExternalEventTriggers;

				Triggers<ExternalEventHandlerConnection> triggers;
				if (SessionOverrides.CurrentOverrides.TryGetExternalEventTriggers(this, out triggers))
					return triggers;

				// Storing the new collection before returning it makes later reads under the same
				// overrides get this same instance rather than a fresh one.
				triggers = new Triggers<ExternalEventHandlerConnection>();
				SessionOverrides.CurrentOverrides.SetExternalEventTriggers(this, triggers);

				return triggers;
			}
		}

		internal override Triggers<InternalEventHandlerConnection> InternalEventTriggers {
			get {
				if (base.HasInternalEventTriggers)
					return base.InternalEventTriggers;

				Triggers<InternalEventHandlerConnection> triggers;
				if (SessionOverrides.CurrentOverrides.TryGetInternalEventTriggers(this, out triggers))
					return triggers;

				triggers = new Triggers<InternalEventHandlerConnection>();
				SessionOverrides.CurrentOverrides.SetInternalEventTriggers(this, triggers);

				return triggers;
			}
		}

		protected override bool HasExternalEventTriggers {
			get {
				if (base.HasExternalEventTriggers)
					return true;

				Triggers<ExternalEventHandlerConnection> triggers;
				// A stored null entry counts as absent.
				return SessionOverrides.CurrentOverrides.TryGetExternalEventTriggers(this, out triggers) && triggers != null;
			}
		}

		protected override bool HasInternalEventTriggers {
			get {
				if (base.HasInternalEventTriggers)
					return true;

				Triggers<InternalEventHandlerConnection> triggers;
				// Same rule as the external check: the base first, then a non-null override entry.
				return SessionOverrides.CurrentOverrides.TryGetInternalEventTriggers(this, out triggers) && triggers != null;
			}
		}

		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			return new EventTriggers(this, sharedComponentFactory);
		}
	}
}
