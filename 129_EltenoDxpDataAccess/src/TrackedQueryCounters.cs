/*
 * Holds a snapshot of four query counters: currently executing, currently long-running,
 * long-running and failed. Each value is set only in the constructor, because the setters are
 * private and nothing else assigns them.
 */
namespace Elteno.Dxp.Data.Access
{
	internal sealed class TrackedQueryCounters
	{
		internal TrackedQueryCounters(long currentlyExecutingQueriesCount, long currentlyLongRunningQueriesCount, long longRunningQueriesCount, long failedQueriesCount)
		{
			CurrentlyExecutingQueriesCount = currentlyExecutingQueriesCount;
			CurrentlyLongRunningQueriesCount = currentlyLongRunningQueriesCount;
			LongRunningQueriesCount = longRunningQueriesCount;
			FailedQueriesCount = failedQueriesCount;
		}

		internal long CurrentlyExecutingQueriesCount
		{
			get;
			private set;
		}

		internal long CurrentlyLongRunningQueriesCount
		{
			get;
			private set;
		}

		internal long LongRunningQueriesCount
		{
			get;
			private set;
		}

		internal long FailedQueriesCount
		{
			get;
			private set;
		}
	}
}
