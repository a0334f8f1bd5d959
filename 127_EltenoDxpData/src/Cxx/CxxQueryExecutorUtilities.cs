/*
 * Builds executors for compiled queries on a Cxx session and runs select statements, turning the
 * reader's column blocks into .NET values. The Create overloads collect metadata from a data
 * manager or a data view, then turn the type-checked expression into a low-level query bound to
 * the session. The row-reading Calculate methods open an executor and call Execute in a loop. They
 * throw on failure or cancellation, read whatever rows the reader holds, advance past them, and
 * stop at a Finished status with no rows left. Typed reads fill a value array and a matching
 * validity array, where an invalid slot becomes null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Cxx
{
	internal static class CxxQueryExecutorUtilities
	{
		static readonly ILog Logger = LogManager.GetLogger(typeof(CxxQueryExecutorUtilities));

		/// <summary>
		/// Builds metadata for everything the data manager holds, then passes the data manager to
		/// the general overload where a service provider is expected.
		/// </summary>
		public static CxxQueryExecutor Create(QueryExpressionTypeChecked expression, DataManager dataManager)
		{
			var metadataBuilder = MetadataBuilder.Create(dataManager);

			var metadata = metadataBuilder.Build();

			return Create(expression, dataManager, metadata);
		}

		/// <summary>
		/// Metadata here covers only this view, its root table (added with the flag set to true)
		/// and that table's group. The property registry comes from the view's context services.
		/// </summary>
		public static CxxQueryExecutor Create(QueryExpressionTypeChecked expression, DataView2 dataView)
		{
			var metadataBuilder = new MetadataBuilder(dataView.Context.GetService<IDataPropertyRegistry>());
			metadataBuilder.Add(dataView);
			metadataBuilder.Add(dataView.GetRootTable(), true);
			metadataBuilder.Add(dataView.GetRootTable().TableGroup);

			var metadata = metadataBuilder.Build();

			return Create(expression, dataView, metadata);
		}

		/// <summary>
		/// The session is taken from the service provider. One execution context is created here
		/// and shared by the lowered query and the returned executor, so both use the same state.
		/// </summary>
		public static CxxQueryExecutor Create(QueryExpressionTypeChecked expression, IServiceProvider serviceProvider, Metadata metadata)
		{
			var session = serviceProvider.GetService<CxxSession>();

			var queryContext = new CxxQueryExecutionContext(session);

			var lowLevelQuery = expression.CreateLowLevelQuery(session, metadata, queryContext);

			return new CxxQueryExecutor(session, lowLevelQuery, queryContext, true);
		}

		/// <summary>
		/// Any row count other than exactly one throws inside CalculateSingleRowMultipleColumns, so
		/// only the first column of a single row is returned.
		/// </summary>
		public static object CalculateSingleRowOneColumn(CxxSession session, CxxSelectStatement query, CxxQueryExecutionContext context)
		{
			return CalculateSingleRowMultipleColumns(session, query, context)[0];
		}

		/// <summary>
		/// Evaluates a Cast of a constant by building a SELECT over a one-row inline table,
		/// type-checking it against the dummy table name and executing it for its single value.
		/// </summary>
		public static object CastConstant(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, object valueToCast, DataType toDataType)
		{
			// This registers a one-row integer constant table in the session. Only its id is kept,
			// so the finally block removes that table whether the query succeeds or throws.
			var tableId = ColumnFactory.CreateConstantColumn(session, globalMethodRegistry, DataType.Integer, 1, 1).TableId;

			try
			{
				// FormatObjectValue turns the value into expression text, and the target type is
				// written by its Name into the AS clause.
				var parsedExpression = QueryExpressionParsed.Create("SELECT Cast(" + ExpressionUtilities.FormatObjectValue(valueToCast) + " AS " + toDataType.Name + ")  FROM INLINETABLE({1} as [__DummyColumn__]) as [__DummyTable__]");
				var typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
				var typeCheckedExpression = parsedExpression.CreateTypecheckedExpression(typeCheckContext, "__DummyTable__");


				using (var context = new CxxQueryExecutionContext(session))
				{
					// The builder gets no property registry, which gives empty metadata; the query
					// refers only to the inline table.
					var metadata = new MetadataBuilder(null).Build();

					var query = typeCheckedExpression.CreateLowLevelQuery(session, metadata, context);

					return CalculateSingleRowOneColumn(session, query, context);
				}
			}
			finally
			{
				session.ColumnManager.Tables.Remove(tableId);
			}
		}

		/// <summary>
		/// Rows are produced lazily as the caller enumerates. Within one batch the same array is
		/// overwritten for every row, so a caller that keeps a row must copy it before moving on.
		/// </summary>
		public static IEnumerable<DataValue[]> CalculateMultipleRowsMultipleColumns(CxxSession session, CxxSelectStatement query, CxxQueryExecutionContext context)
		{
			DataValue[] rowResult;

			using (var exec = new CxxQueryExecutor(session, query, context, true))
			{
				var reader = exec.Reader;

				while (true)
				{
					CxxQueryExecutionStatus executionStatus;

					executionStatus = exec.Execute();

					if (executionStatus == CxxQueryExecutionStatus.Failure)
					{
						Logger.ErrorFormat("Failed to execute query: {0}", query);
						throw new QueryExecutionException("Failed to execute query: " + exec.ErrorCodes);
					}
					if (executionStatus == CxxQueryExecutionStatus.Cancelled)
					{
						throw new ProgressCanceledException();
					}
					ulong available = reader.Available;
					if (available > 0)
					{
						// One enumerator is opened per column (cursor) over this batch's rows. The
						// collection disposes them together when the batch is done.
						ulong blockCount = reader.CursorCount;
						List<IEnumerator<DataValue>> columns = new List<IEnumerator<DataValue>>((int)blockCount);

						using (var disposableCollection = new DisposableCollection())
						{
							for (ulong cursor = 0; cursor < blockCount; cursor++)
							{
								// The typed read in the enumerator runs on its first MoveNext,
								// which happens below, before reader.Advance discards the batch.
								var enumerator = CxxReaderUtilities.EnumerateBlock(reader, cursor, available).GetEnumerator();
								columns.Add(enumerator);
								disposableCollection.Add(enumerator);
							}

							rowResult = new DataValue[blockCount];
							for (ulong rowIndex = 0; rowIndex < available; rowIndex++)
							{
								int i = 0;
								// All columns are advanced by one row first, then their current
								// values are copied in column order. With 3 columns, row k becomes
								// [col0[k], col1[k], col2[k]].
								columns.ForEach(new Action<IEnumerator<DataValue>>((column) => column.MoveNext()));
								columns.ForEach(column => rowResult[i++] = column.Current);
								yield return rowResult;
							}

							rowResult = null;
						}

						// The batch is fully consumed only after every row has been yielded;
						// advancing releases it so the next Execute can deliver more.
						reader.Advance(available);
					}
					else if (executionStatus == CxxQueryExecutionStatus.Finished)
					{
						// The loop ends only when the status is Finished and no rows are
						// available. A Finished call that still delivered rows is read first, and
						// Execute is called again.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Executes once and requires exactly one available row, read across all columns.
		/// </summary>
		public static object[] CalculateSingleRowMultipleColumns(CxxSession session, CxxSelectStatement query, CxxQueryExecutionContext context)
		{
			using (var exec = new CxxQueryExecutor(session, query, context, true))
			{
				var reader = exec.Reader;

				CxxQueryExecutionStatus executionStatus;

				executionStatus = exec.Execute();

				if (executionStatus == CxxQueryExecutionStatus.Failure)
				{
					Logger.ErrorFormat("Failed to execute query: {0}", query);
					throw new QueryExecutionException("Failed to execute query: " + exec.ErrorCodes);
				}
				if (executionStatus == CxxQueryExecutionStatus.Cancelled)
				{
					throw new ProgressCanceledException();
				}
				// A Finished status with zero rows throws the first message. Any other count but
				// one throws the second, for example two rows, or zero rows while the status is
				// not Finished.
				if (executionStatus == CxxQueryExecutionStatus.Finished && reader.Available == 0)
				{
					throw new InvalidOperationException("Should return exactly one value");
				}

				if (reader.Available != 1)
				{
					throw new InvalidOperationException("Should only return one value!");
				}

				object[] rowResult = new object[reader.CursorCount];
				for (ulong cursor = 0; cursor < reader.CursorCount; cursor++)
				{
					// Each column is read through a one-row typed read, so the entry is a boxed
					// value or null.
					rowResult[cursor] = GetValue(reader, cursor);
				}
				reader.Advance(1);

				return rowResult;
			}
		}

		/// <summary>
		/// Only column 0 is read. Each value is yielded boxed, or as null where the validity flag
		/// is false.
		/// </summary>
		public static IEnumerable<object> CalculateSingleColumnValues(CxxSession session, CxxSelectStatement query, CxxQueryExecutionContext context)
		{
			using (var exec = new CxxQueryExecutor(session, query, context, true))
			{
				var reader = exec.Reader;

				while (true)
				{
					CxxQueryExecutionStatus executionStatus;

					executionStatus = exec.Execute();

					if (executionStatus == CxxQueryExecutionStatus.Failure)
					{
						Logger.ErrorFormat("Failed to execute query: {0}", query);
						throw new QueryExecutionException("Failed to execute query: " + exec.ErrorCodes);
					}
					if (executionStatus == CxxQueryExecutionStatus.Cancelled)
					{
						throw new ProgressCanceledException();
					}
					var available = reader.Available;
					if (available > 0)
					{
						using (var en = EnumerateBlock(reader, 0).GetEnumerator())
						{
							while (en.MoveNext())
							{
								yield return en.Current;
							}
						}

						reader.Advance(available);
					}
					else if (executionStatus == CxxQueryExecutionStatus.Finished)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// A single DataValue&lt;T&gt; instance is reused and changed for every element yielded, so
		/// consumers must read or copy it before advancing.
		/// </summary>
		public static IEnumerable<DataValue<T>> CalculateSingleColumnValues<T>(CxxSession session, CxxSelectStatement query, CxxQueryExecutionContext context, ReaderMethodGetter<T> readerMethodGetter)
		{
			using (var exec = new CxxQueryExecutor(session, query, context, true))
			{
				// The data type is derived from T through FromImportType, and the result is cast
				// through object to the typed DataValue.
				var value = (DataValue<T>)(object)DataValue.Create(DataType.FromImportType(typeof(T)));
				var reader = exec.Reader;
				var method = readerMethodGetter(reader);
				// The buffers start at 100 slots and are replaced by larger ones only when a batch
				// exceeds their length; they never shrink.
				var values = new T[100];
				var valid = new bool[100];
				while (true)
				{
					CxxQueryExecutionStatus executionStatus;

					executionStatus = exec.Execute();

					if (executionStatus == CxxQueryExecutionStatus.Failure)
					{
						Logger.ErrorFormat("Failed to execute query: {0}", query);
						throw new QueryExecutionException("Failed to execute query: " + exec.ErrorCodes);
					}
					if (executionStatus == CxxQueryExecutionStatus.Cancelled)
					{
						throw new ProgressCanceledException();
					}
					var available = reader.Available;
					if (available > 0)
					{
						if ((UInt64)values.LongLength < available)
						{
							values = new T[available];
							valid = new bool[available];
						}

						// Fills column 0 for the available rows. Slots past available may hold
						// values from an earlier, larger batch but are not read.
						method(0, values, valid, available);

						for (ulong i = 0; i < available; i++)
						{
							if (valid[i])
							{
								value.ValidValue = values[i];
							}
							else
							{
								value.SetNullValue();
							}
							yield return value;
						}
						reader.Advance(available);
					}
					else if (executionStatus == CxxQueryExecutionStatus.Finished)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Reads integer column 0 as row indexes and collects them in an IndexSetBuilder created
		/// with rowCount.
		/// </summary>
		public static IndexSet CalculateIndexSet(CxxSession session, CxxSelectStatement query, int rowCount, CxxQueryExecutionContext context)
		{
			var indexSetBuilder = new IndexSetBuilder(rowCount);
			using (var exec = new CxxQueryExecutor(session, query, context, true))
			{
				var reader = exec.Reader;

				// The column type is checked before the first Execute; a column of any type but
				// Integer throws.
				var typ = reader.GetDataType(0);
				if (typ != CxxDataType.Integer)
				{
					throw new InvalidOperationException();
				}

				// The buffers are first sized to whatever the reader reports before execution.
				// They are reallocated whenever a batch's row count differs, because ReadInt fills
				// them and AddIndexes takes the whole array.
				var readIntestsSpace = new Int32[reader.Available];
				var nulls = new Boolean[reader.Available];

				while (true)
				{
					var executionStatus = exec.Execute();

					if (executionStatus == CxxQueryExecutionStatus.Failure)
					{
						Logger.ErrorFormat("Failed to execute query: {0}", query);
						throw new QueryExecutionException("Failed to execute query: " + exec.ErrorCodes);
					}
					if (executionStatus == CxxQueryExecutionStatus.Cancelled)
					{
						throw new ProgressCanceledException();
					}

					if (reader.Available > 0)
					{
						if (readIntestsSpace.Length != (long)reader.Available)
						{
							readIntestsSpace = new int[reader.Available];
							nulls = new bool[reader.Available];
						}
						reader.ReadInt(0, readIntestsSpace, nulls, reader.Available);

						indexSetBuilder.AddIndexes(readIntestsSpace);

						reader.Advance(reader.Available);
					}
					else if (executionStatus == CxxQueryExecutionStatus.Finished)
					{
						break;
					}
				}

				return indexSetBuilder.Build();
			}
		}

		/// <summary>
		/// Reads the given column for one row at the reader's current position and returns it
		/// boxed, or null.
		/// </summary>
		private static object GetValue(CxxReader reader, ulong index)
		{
			return EnumerateBlock(reader, index, 1UL).First();
		}

		/// <summary>
		/// Dispatches on the column's Cxx data type to the matching typed read. An available count
		/// of 0 means all rows the reader currently holds, and a type not listed throws.
		/// </summary>
		private static IEnumerable<object> EnumerateBlock(CxxReader reader, ulong index, ulong available = 0UL)
		{
			if (available == 0)
			{
				available = reader.Available;
			}

			switch (reader.GetDataType(index))
			{
				case CxxDataType.Integer:
					return EnumerateBlock<int>(available, index, reader.ReadInt);
				case CxxDataType.Real:
					return EnumerateBlock<double>(available, index, reader.ReadDouble);
				case CxxDataType.String:
					return EnumerateBlock<string>(available, index, reader.ReadString);
				case CxxDataType.Boolean:
					return EnumerateBlock<bool>(available, index, reader.ReadBool);
				case CxxDataType.LongInteger:
					return EnumerateBlock<long>(available, index, reader.ReadLong);
				case CxxDataType.SingleReal:
					return EnumerateBlock<float>(available, index, reader.ReadFloat);
				case CxxDataType.Binary:
					// Binary values are built from a stream by BinaryLargeObject.Create.
					return EnumerateBlock<BinaryLargeObject>(available, index, (ix, data, valid, count) => reader.ReadBinary<BinaryLargeObject>(ix, data, valid, count, (Func<Stream, BinaryLargeObject>)BinaryLargeObject.Create));
				case CxxDataType.Currency:
					return EnumerateBlock<decimal>(available, index, reader.ReadDecimal);
				case CxxDataType.Time:
					return EnumerateBlock<DateTime>(available, index, reader.ReadTime);
				case CxxDataType.DateTime:
					return EnumerateBlock<DateTime>(available, index, reader.ReadDateTime);
				case CxxDataType.Date:
					return EnumerateBlock<DateTime>(available, index, reader.ReadDate);
				case CxxDataType.TimeSpan:
					return EnumerateBlock<TimeSpan>(available, index, reader.ReadTimeSpan);
				default:
					throw ExceptionHelper.InvalidOperation("Unexpected data type.");
			}
		}

		/// <summary>
		/// As an iterator, this allocates and fills its arrays only on the first MoveNext. It then
		/// yields each value boxed, or null where the validity flag is false.
		/// </summary>
		private static IEnumerable<object> EnumerateBlock<T>(ulong available, ulong index, ReaderMethod<T> method)
		{
			var valid = new bool[available];
			var values = new T[available];
			method(index, values, valid, available);

			for (ulong i = 0; i < available; i++)
			{
				if (valid[i])
				{
					yield return values[i];
				}
				else
				{
					yield return null;
				}
			}
		}
	}
}
