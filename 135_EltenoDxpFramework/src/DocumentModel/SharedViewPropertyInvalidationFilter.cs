/*
 * Tracks the filter's occurrence count per session: values live in the
 * TriggerFilterOccurenceCountMapping of SessionOverrides.CurrentOverrides keyed by this instance,
 * with the base count as the read fallback.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.State;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Thread-isolated ViewPropertyInvalidationFilter.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedViewPropertyInvalidationFilter : ViewPropertyInvalidationFilter {

		public SharedViewPropertyInvalidationFilter(ViewPropertyInvalidationFilter triggerFilter, SharedComponentFactory sharedComponentFactory)
			: base(triggerFilter, sharedComponentFactory) {
		}

		protected override int OccurenceCount {
			get {
				int occurenceCount;
				if (SessionOverrides.CurrentOverrides.TriggerFilterOccurenceCountMapping.TryGetValue(this, out occurenceCount))
					return occurenceCount;
				return base.OccurenceCount;
			}
			set {
				// The indexer adds or replaces the entry, so with a base count of 3, setting 4
				// makes reads return 4 while the base stays 3.
				SessionOverrides.CurrentOverrides.TriggerFilterOccurenceCountMapping[this] = value;
			}
		}

		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			return new ViewPropertyInvalidationFilter(this, sharedComponentFactory);
		}
	}
}
