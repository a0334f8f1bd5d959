/*
 * Holds the diagnostics of one native query run while it is in progress, and AsImmutable turns
 * them into a NativeQueryDiagnosticsInfo. Identity, query and start time are fixed when it is
 * built. Execution time, record and column counts and the error are set as the run goes on.
 */
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Data.Access
{
	internal sealed class MutableNativeQueryDiagnosticsInfo
	{
		/// <summary>
		/// Gives each new run a fresh Guid. The other constructor keeps an existing identity.
		/// </summary>
		internal MutableNativeQueryDiagnosticsInfo(QueryExecutionInfo queryExecutionInfo, DateTime startTime)
			:this(Guid.NewGuid(), queryExecutionInfo, startTime)
		{ 
		}

		internal MutableNativeQueryDiagnosticsInfo(Guid uniqueIdentification, QueryExecutionInfo queryExecutionInfo, DateTime startTime)
		{
			Robustness.ValidateArgumentNotNull("queryExecutionInfo", queryExecutionInfo);	
			UniqueIdentification = uniqueIdentification;
			QueryExecutionInfo = queryExecutionInfo;
			StartTime = startTime;
			// Zero execution time is what the immutable form reads as still running. Null counts
			// and a null error mean nothing is known yet.
			ExecutionTimeInMilliSeconds = 0;
			RecordsReturned = null;
			NumberOfColumns = null;
			Error = null;
		}

		internal MutableNativeQueryDiagnosticsInfo(MutableNativeQueryDiagnosticsInfo source)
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
			set;
		}

		internal long? RecordsReturned
		{
			get;
			set;
		}

		internal long? NumberOfColumns
		{
			get;
			set;
		}

		internal Adapters.DataAdapterMethodError Error
		{
			get;
			set;
		}

		internal NativeQueryDiagnosticsInfo AsImmutable()
		{
			return new NativeQueryDiagnosticsInfo(UniqueIdentification, QueryExecutionInfo, StartTime, ExecutionTimeInMilliSeconds, RecordsReturned, NumberOfColumns, Error);
		}
	}
}
