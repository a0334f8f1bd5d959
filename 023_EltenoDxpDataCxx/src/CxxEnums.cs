using System;
using System.Linq;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Indicates the intent to use a specific table.
	/// </summary>
	internal enum CxxAggregationMode : uint
	{
		/// <summary>
		/// The table is being written in aggregated form.
		/// </summary>
		Aggregated = 0,

		/// <summary>
		/// The table is being written in non aggregated form.
		/// </summary>
		NotAggregated = 1,

		/// <summary>
		/// The table was not created with the intent to aggregate or not.
		/// </summary>
		NotSet = 2
	}

	/// <summary>
	/// Describes the table type in the underlying session.
	/// </summary>
	internal enum CxxDataTableType
	{
		/// <summary>
		/// The numbers must match the native table type values; do not renumber them.
		/// </summary>
		Regular = 0,

		Temporary = 1,

		DataView = 2,

		/// <summary>
		/// Cache tables are left out of the normal table count in DataEnginePerformance.
		/// </summary>
		Cached = 3
	};

	/// <summary>
	/// Describes the type of data that a column contains.
	/// </summary>
	internal enum CxxDataType : uint
	{
		/// <summary>
		/// Contents is System.Int32 compatible.
		/// </summary>
		Integer = 0,

		/// <summary>
		/// Contents is System.Double compatible.
		/// </summary>
		Real = 1,

		/// <summary>
		/// Contents is System.String compatible.
		/// </summary>
		String = 2,

		/// <summary>
		/// Contents is System.Boolean compatible.
		/// </summary>
		Boolean = 3,

		/// <summary>
		/// Contents is System.Int64 compatible.
		/// </summary>
		LongInteger = 4,

		/// <summary>
		/// Contents is System.Single compatible.
		/// </summary>
		SingleReal = 5,

		/// <summary>
		/// Contents is System.Byte generic typed array compatible.
		/// </summary>
		Binary = 6,

		/// <summary>
		/// Contents is Double compatible.
		/// </summary>
		Currency = 7,

		/// <summary>
		/// Contents is System.TimeSpan compatible.
		/// </summary>
		Time = 8,

		/// <summary>
		/// Contents is System.DateTime compatible representing instants in time.
		/// </summary>
		DateTime = 9,

		/// <summary>
		/// Contents is System.DateTime compatible representing calendar dates.
		/// </summary>
		Date = 10,

		/// <summary>
		/// Contents is System.TimeSpan compatible.
		/// </summary>
		TimeSpan = 11
	};

	/// <summary>
	/// The SQL join types.
	/// </summary>
	internal enum CxxJoinType : uint
	{
		/// <summary>
		/// An inner join, i.e. return the cross-product of the input tables filtered by a predicate.
		/// </summary>
		InnerJoin = 0,

		/// <summary>
		/// A left outer join, i.e. returns rows from the left input table padded with missing values to
		/// account for empty matched on the right.
		/// </summary>
		LeftOuterJoin = 1,

		/// <summary>
		/// A right outer join, i.e. returns rows from the right input table padded with missing values to
		/// account for empty matches on the left.
		/// </summary>
		RightOuterJoin = 2,

		/// <summary>
		/// A cross join, i.e. computes the cross-product of the input tables.
		/// </summary>
		CrossJoin = 4,

		/// <summary>
		/// A full outer join, i.e. returns rows from left and right input table padded with missing values
		/// to account for empty matches on the right and left, respectively.
		/// </summary>
		FullOuterJoin = LeftOuterJoin | RightOuterJoin,

		/// <summary>
		/// A kind of join where rows of the left column are only allowed to match a single row on the right
		/// side.
		/// </summary>
		LeftSingleMatchJoin = (1 << 3),

		/// <summary>
		/// A kind of join where rows of the right column are only allowed to match a single row on the left
		/// side.
		/// </summary>
		RightSingleMatchJoin = (1 << 4)
	};

	#region Logger objects
	/// <summary>
	/// The log level to use when managed code is logging something in the native logger.
	/// </summary>
	internal enum CxxLogLevel : uint
	{
		/// <summary>
		/// Tracing is head-to-foot logging of what is going on. It will be a fire hose.
		/// </summary>
		Trace = 0,

		/// <summary>
		/// Debug is diagnostic logging of things that can only be diagnosed by observing a process as it is running.
		/// </summary>
		Debug = 1,

		/// <summary>
		/// Info is mission-critical, core operational logging of important things that are likely to be performance-related.
		/// </summary>
		Info = 2,

		/// <summary>
		/// Warning messages indicate something unforeseen happened, but which we believe the software can recover from.
		/// </summary>
		Warning = 3,

		/// <summary>
		/// Error messages mean something happened that prevented a piece of functionality from working, but the rest of the software can keep running.
		/// </summary>
		Error = 4,

		/// <summary>
		/// Fatal messages indicate a show-stopper problem that will definitely cause the software to exit immediately.
		/// </summary>
		Fatal = 5,

		/// <summary>
		/// Off is the level where we never log anything (should be the fastest log setting).
		/// </summary>
		Off = 6
	};

	/// <summary>
	/// Managed log method for logging things in native code.
	/// </summary>
	/// <param name="key">NUL-terminated UTF-8 string with log key.</param>
	/// <param name="logLevel">Log verbosity level.</param>
	/// <param name="value">NUL-terminated UTF-8 string with log content.</param>
	internal delegate void CxxLogMethod(string key, CxxLogLevel logLevel, string value);
	#endregion

	/// <summary>
	/// When using CxxQueryExecutor's methods to execute queries, they may fail and then this dictionary
	/// will be populated with at least one of these flags.
	/// </summary>
	[Flags]
	internal enum CxxQueryExecutionErrorCodes : ulong
	{
		/// <summary>
		/// Nothing really happened.
		/// Error condition: HasError returns 0.
		/// </summary>
		None = 0,

		/// <summary>
		/// Couldn't parse the query. This shouldn't happen unless there is a bug in our client somehow.
		/// </summary>
		ParseError = (1 << 0),

		/// <summary>
		/// Some bad memory allocation happened. This could be std::bad_alloc typically.
		/// </summary>
		BadAlloc = (1 << 1),

		/// <summary>
		/// Column name resolution failure: the column was not found.
		/// </summary>
		CouldNotFindColumn = (1 << 2),

		/// <summary>
		/// Column name resolution failure: the table was not found.
		/// </summary>
		CouldNotFindTable = (1 << 3),

		/// <summary>
		/// Function name resolution failure: the function was not found or the number or type of
		/// the arguments didn't match anything available.
		/// </summary>
		CouldNotFindMethod = (1 << 4),

		/// <summary>
		/// There was an exception in the CLR managed code.
		/// </summary>
		ClrException = (1 << 5),

		/// <summary>
		/// The readers being used in a parallel operation lost sync with each other by getting different size
		/// chunks.
		/// </summary>
		ReadersNotInSync = (1 << 6),
	}

	/// <summary>
	/// There are some queries that may succeed but which will have interesting
	/// information accessible about what happened while they were executing
	/// and that is accessed from the ExtractFlags dictionary to the Execute()
	/// methods.
	/// </summary>
	[Flags]
	internal enum CxxQueryExecutionInfoCodes : ulong
	{
		/// <summary>
		/// The query ended successfully.
		/// Value read from resultFlags is 0.
		/// </summary>
		None = 0,

		/// <summary>
		/// The query ended, but the top limit was exceeded and that means it didn't finish all the possible
		/// results.
		/// </summary>
		TopLimitExceeded = (1 << 0),

		/// <summary>
		/// The query gave more crossed hierarchy nodes than the engine allows.
		/// </summary>
		TooManyCrossNodes = (1 << 1),
	}

	/// <summary>
	/// The status values that can be translated result from calling ExecuteSync() on the query executor
	/// object.
	/// </summary>
	internal enum CxxQueryExecutionStatus : uint
	{
		/// <summary>
		/// The query was just processed and produced some data by running each operation on this
		/// executor.
		/// </summary>
		DataAvailable = 1,

		/// <summary>
		/// The query exhausted all available input and should no longer be executed via ExecuteSync, this
		/// implies the underlying temporary table in the real sense, i.e. don't work on the executor and
		/// its associated session.
		/// </summary>
		Finished = 2,

		/// <summary>
		/// There was some kind of failure while running the query.
		/// </summary>
		Failure = 3,

		/// <summary>
		/// The query was cancelled.
		/// </summary>
		Cancelled = 4,

		/// <summary>
		/// The query was expected to finish and return data, but the quota (roughly, time) was exceeded.
		/// </summary>
		ExecutionTimeQuotaExceeded = 5,

		/// <summary>
		/// The query cannot give what was asked of it, such as a single value from a query giving
		/// more than one.
		/// </summary>
		NotSupported = 6
	}

	/// <summary>
	/// Used internally by the native code. Flags to take on specific behavior.
	/// </summary>
	[Flags]
	internal enum CxxQueryExecutorFlags
	{
		/// <summary>
		/// Do not use any flags.
		/// </summary>
		None = 0,

		/// <summary>
		/// Output as a dot graph.
		/// </summary>
		CreateDotGraph = 1,

		/// <summary>
		/// Importing a table from the date engine.
		/// </summary>
		ImportMode = 2,

		/// <summary>
		/// Don't try to optimize away constants in operators, preserve as-is.
		/// </summary>
		DisableConstantPropagation = 4,
	}

	/// <summary>
	/// Indicates the result of a callback to .NET code from the native part.
	/// </summary>
	internal enum CxxQueryOperatorStatus : uint
	{
		/// <summary>
		/// No errors.
		/// </summary>
		Ok = 0,

		/// <summary>
		/// General error.
		/// </summary>
		Failure = 3,

		/// <summary>
		/// The callback was cancelled.
		/// </summary>
		Cancelled = 4,
	}

	/// <summary>
	/// Modifies how a native table is read.
	/// </summary>
	[Flags]
	internal enum CxxReadTableSettings : uint
	{
		/// <summary>
		/// No specialized behavior.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Ignore RLE compression information.
		/// </summary>
		IgnoreMetadataForRleBlocks = 1,

		/// <summary>
		/// Verify the uniqueness of values in a dictionary block. If the uniqueness is not verified, the
		/// block will be dropped and not available after reading.
		/// </summary>
		ValidateUniqueRepresentation = 2,

		/// <summary>
		/// The relation indicators stored with the table are replaced when it is read.
		/// </summary>
		OverwriteRelationIndicators = 4,

		/// <summary>
		/// The metadata of each column is checked when the table is read.
		/// </summary>
		ValidateColumnMetadata = 8,
	}
}
