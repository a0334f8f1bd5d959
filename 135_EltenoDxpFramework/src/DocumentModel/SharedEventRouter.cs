/*
 * Stores the router's Trigger in SessionOverrides.CurrentOverrides keyed by this instance, so
 * writes never reach the base value, which serves only as the read fallback.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.State;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Thread-isolated EventRouter.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedEventRouter : EventRouter {

		public SharedEventRouter(EventRouter other, SharedComponentFactory sharedComponentFactory)
			: base(other, sharedComponentFactory) {
		}

		protected override Trigger Trigger {
			get {
				Trigger trigger;
				// With no entry for this router in the current overrides, the base Trigger is
				// returned.
				if (SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out trigger))
					return trigger;
				return base.Trigger;
			}
			set {
				SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, value);
			}
		}

		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			return new EventRouter(this, sharedComponentFactory);
		}
	}
}
