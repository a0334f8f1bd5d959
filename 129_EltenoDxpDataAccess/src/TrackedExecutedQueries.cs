/*
 * Groups three collections of native query diagnostics: latest, failed and slow. The collections
 * are set only in the constructor and are kept as the references that were passed in, not copied.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access
{
	internal sealed class TrackedExecutedQueries
	{
		internal TrackedExecutedQueries(
			IReadOnlyCollection<NativeQueryDiagnosticsInfo> latestQueries, 
			IReadOnlyCollection<NativeQueryDiagnosticsInfo> failedQueries,
			IReadOnlyCollection<NativeQueryDiagnosticsInfo> slowQueries)
		{
			LatestQueries = latestQueries;
			FailedQueries = failedQueries;
			SlowQueries = slowQueries;
		}

		internal IReadOnlyCollection<NativeQueryDiagnosticsInfo> LatestQueries
		{
			get;
			private set;
		}

		internal IReadOnlyCollection<NativeQueryDiagnosticsInfo> FailedQueries
		{
			get;
			private set;
		}

		internal IReadOnlyCollection<NativeQueryDiagnosticsInfo> SlowQueries
		{
			get;
			private set;
		}
	}
}
