/*
 * Extends the public query tracker with internal readouts: an instance value, performance
 * counters, the queries now running and those already executed.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access {
	internal interface IQueryTrackerService : INativeQueryTrackerService {
		long InstanceOverviewInfo { get; }
		TrackedQueryCounters PerformanceCounterValues { get; }
		IReadOnlyCollection<NativeQueryDiagnosticsInfo> CurrentQueries { get; }
		TrackedExecutedQueries ExecutedQueries { get; }
	}
}
