/*
 * Keeps the relay's Trigger in SessionOverrides.CurrentOverrides keyed by this instance; the
 * setter writes only there, and the base Trigger is read only when no override exists.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.State;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Thread-isolated ViewEventRelay.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedViewEventRelay : ViewEventRelay {

		public SharedViewEventRelay(ViewEventRelay eventRelay, SharedComponentFactory sharedComponentFactory)
			: base(eventRelay, sharedComponentFactory) {
		}

		protected override Trigger Trigger {
			get {
				Trigger trigger;
				if (SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out trigger))
					return trigger;
				return base.Trigger;
			}
			set {
				SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, value);
			}
		}

		/// <summary>
		/// The copy is a plain ViewEventRelay, without this class's override-store lookup.
		/// </summary>
		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			return new ViewEventRelay(this, sharedComponentFactory);
		}
	}
}
