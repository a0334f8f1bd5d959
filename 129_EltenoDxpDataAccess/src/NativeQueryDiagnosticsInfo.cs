/*
 * Fixed snapshot of one native query run's diagnostics. Successful reports no error set, and
 * IsRunning reports an execution time of zero or less. AsMutable gives an editable copy with the
 * same identity, which can be turned into a new snapshot.
 */
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Diagnostics information about the execution of a native query.
	/// </summary>
	internal sealed class NativeQueryDiagnosticsInfo
	{
		internal NativeQueryDiagnosticsInfo(Guid uniqueIdentification, QueryExecutionInfo queryExecutionInfo, DateTime startTime, long executionTimeInMs, long? recordsReturned, long? numberOfColumns, Adapters.DataAdapterMethodError error)
		{
			Robustness.ValidateArgumentNotNull("queryExecutionInfo", queryExecutionInfo);
			UniqueIdentification = uniqueIdentification;
			QueryExecutionInfo = queryExecutionInfo;
			StartTime = startTime;
			ExecutionTimeInMilliSeconds = executionTimeInMs;
			RecordsReturned = recordsReturned;
			NumberOfColumns = numberOfColumns;
			Error = error;
		}

		internal NativeQueryDiagnosticsInfo(NativeQueryDiagnosticsInfo source)
		{
			UniqueIdentification = source.UniqueIdentification;
			QueryExecutionInfo = source.QueryExecutionInfo;
			StartTime = source.StartTime;
			ExecutionTimeInMilliSeconds = source.ExecutionTimeInMilliSeconds;
			RecordsReturned = source.RecordsReturned;
			NumberOfColumns = source.NumberOfColumns;
			Error = source.Error;
		}

		internal Guid UniqueIdentification
		{
			get;
			private set;
		}

		internal QueryExecutionInfo QueryExecutionInfo
		{
			get;
			private set;
		}

		internal DateTime StartTime
		{
			get;
			private set;
		}

		internal long ExecutionTimeInMilliSeconds
		{
			get;
			private set;
		}

		internal long? RecordsReturned
		{
			get;
			private set;
		}

		internal long? NumberOfColumns
		{
			get;
			private set;
		}

		internal Adapters.DataAdapterMethodError Error
		{
			get;
			private set;
		}

		internal bool Successful
		{
			get
			{
				// A run still in progress has no error either, so this is true before the query
				// ends. Check IsRunning to tell the two apart.
				return Error == null;
			}
		}

		internal bool IsRunning
		{
			get
			{
				// The mutable form starts at 0, so an early snapshot reads as running. For
				// example, 0 gives true and 15 gives false.
				return ExecutionTimeInMilliSeconds <= 0;
			}
		}

		internal MutableNativeQueryDiagnosticsInfo AsMutable()
		{
			// Passing the existing Guid, instead of using the shorter constructor, keeps
			// UniqueIdentification rather than creating a new one.
			return new
				MutableNativeQueryDiagnosticsInfo(UniqueIdentification, QueryExecutionInfo, StartTime)
			{
				ExecutionTimeInMilliSeconds = ExecutionTimeInMilliSeconds,
				RecordsReturned = RecordsReturned,
				NumberOfColumns = NumberOfColumns,
				Error = this.Error
			};
		}
	}
}
