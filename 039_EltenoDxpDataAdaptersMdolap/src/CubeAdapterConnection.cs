/*
 * Runs SQL queries against an OLAP cube by rewriting them, translating them to MDX and turning the
 * flat result into an SBDF table. A query passes through Transform, then the subclass's MDX
 * translator, then PopulateResults. PopulateResults either builds an empty or one-row constant
 * table locally or calls the subclass's ReadFlatData. ExecuteQueryCore runs that step inside the
 * native query tracker and calls CreateSbdf only afterwards, while ExecuteCountQuery follows the
 * same path but reduces the first result row to its largest value. Cancellation surfaces as
 * OperationCanceledException, and other failures become logged DataAdapterMethodError values.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	using System;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Threading;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Access.Query.Visitors;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Data.Formats.Sbdf;
	using Elteno.Dxp.Data.Formats.Stdf;
	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using Elteno.Dxp.Xml;
	using System.Linq;
	using System.Security.Principal;
	using Data.Adapters.Mdolap.Mdx;
	using log4net;
	using Data.Adapters.Internals.Debugging;
	using Elteno.Dxp.Data.Adapters.Mdolap.Properties;

	internal abstract class CubeAdapterConnection : DataAdapterConnection
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(CubeAdapterConnection));

		protected static readonly LogHelper QueryLogHelper = new LogHelper("Elteno.Dxp.Data.Queries.Cube");

		protected CubeAdapterConnection(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) : base(executionContext)
		{
			this.Credentials = credentials;
		}

		protected abstract DataAdapterTypeIdentifier TypeIdentifier { get; }

		protected AdapterCredentialsValue Credentials { get; }

		/// <summary>
		/// Lets a subclass add to or change the execution info before ExecuteQueryCore freezes it
		/// with AsImmutable.
		/// </summary>
		protected abstract MutableQueryExecutionInfo Update(MutableQueryExecutionInfo mutableQueryExecutionInfo);

		protected abstract MdxTranslator CreateMdxTranslator(AdapterDataSchema schema);

		/// <summary>
		/// A null table tells PopulateResults to return the error set here; a non-null table makes
		/// it ignore that error.
		/// </summary>
		protected abstract DataTable ReadFlatData(string mdxQuery, MdxTranslationResult translationResult, IDictionary<string, string> logContext, CancellationToken cancellationToken,
			out DataAdapterMethodError error);

		public virtual DataAdapterMethodError ExecuteCountQuery(
			SqlQuery query,
			AdapterDataSchema schema,
			IDictionary<string, string> logContext,
			CancellationToken cancellationToken,
			out long count)
		{
			// Starts at -1, so a result with no columns, such as the zero-column table made for an
			// empty translation, reports -1 rather than 0.
			count = -1;
			SqlQuery transformedQuery = Transform(query);
			MdxTranslationResult translationResult;
			DataAdapterMethodError error = CreateMdxTranslator(schema).TranslateToCountMdx(transformedQuery, out translationResult);

			if (error != null)
			{
				return error;
			}

			string mdxQuery = translationResult.MdxQuery;

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug(string.Format(CultureInfo.InvariantCulture, "ADOMD: Generated MDX count query: {0}", mdxQuery));
			}

			DataTable resultTable;
			error = PopulateResults(logContext, translationResult, mdxQuery, cancellationToken, out resultTable);

			if (error == null)
			{
				// Only the first row is read. Each column holds a count, DBNull counts as 0 and
				// the largest value wins, so cells 12, DBNull and 40 give 40.
				for (int i = 0; i < resultTable.Columns.Count; i++)
				{
					long cellValue = resultTable.Rows[0][i] is DBNull ? 0 : Convert.ToInt64(resultTable.Rows[0][i], CultureInfo.InvariantCulture);
					count = Math.Max(count, cellValue);
				}
			}

			return error;
		}

		protected static SqlQuery Transform(SqlQuery query)
		{
			// Each rewrite feeds the next, so the order is fixed: distinct handling, then
			// MDX-specific rewrites, then constant folding, then boolean conversion.
			SqlQuery transQuery = new SelectDistinctTransformation().Transform(query);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Transform (ADOMD); after distinct transform: {0}", transQuery);
			}

			transQuery = MdxSqlQueryTransformation.Transform(transQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Transform (ADOMD); after MDX specific transform: {0}", transQuery);
			}

			transQuery = ConstantFoldingAndPropagation.Execute(transQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Transform (ADOMD); after constant folding transform: {0}", transQuery);
			}

			transQuery = BooleanExpressionConversions.Transform(transQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Transform (ADOMD); after bool transform: {0}", transQuery);
			}

			return transQuery;
		}

		protected static void LogExceptionOrCancelQuery(Exception exception, string mdxQuery, CancellationToken cancellationToken)
		{
			// If the thread was aborted the exception is for sure thrown by the mdx statement execution (e.g. by
			// the MultiSelectCommand/IsSelectedInSet functions).
			if (cancellationToken.IsCancellationRequested)
			{
				// We need to throw an OperationCanceledException here to differentiate an error because of a
				// cancellation (not a bug).
				throw new OperationCanceledException("Operation was canceled", exception);
			}

			// When no cancellation was requested, the exception is only logged together with the
			// query text, and the caller decides what to return.
			Logger.Error("The following MDX statement could not be processed correctly: " + Environment.NewLine + mdxQuery, exception);
		}

		protected static void CreateSbdf(MdxTranslationResult translationResult, DataTable resultData, QueryResultWriter resultWriter)
		{
			StdfTableMetadata sbdfMetadata = null;
			SbdfTableWriter tableWriter = null;
			try
			{
				// For zero rows the writer is still acquired, so an empty table with typed columns
				// is written. No row is passed, so column types come only from declared data types
				// or default to String.
				if (resultData == null || resultData.Rows.Count == 0)
				{
					// We need to create the metadata from the types of the columns when there is 0 rows. Then we create a writer that writes 0 rows to the result
					// table. Otherwise the Infoview export won't work.
					CreateSbdfMetadata(translationResult.SelectedColumns, resultData, null, out sbdfMetadata);
					tableWriter = resultWriter.AcquireSbdfTableWriter(sbdfMetadata);
				}
				else
				{
					var debugger = Logger.IsTraceEnabled() ? new DebugFormatter() : null;
					for (int i = 0; i < resultData.Rows.Count; i++)
					{
						DataRow dataRow = resultData.Rows[i];
						// Metadata is built from the first row only, so every later row is
						// converted to the types implied by that row's values.
						if (tableWriter == null)
						{
							CreateSbdfMetadata(translationResult.SelectedColumns, resultData, dataRow, out sbdfMetadata);
							tableWriter = resultWriter.AcquireSbdfTableWriter(sbdfMetadata);
						}

						int colIndex = 0; // The index of the column in the sbdfMetadata. Equals the column index in the SelectedColumns.
						foreach (SelectedColumn selectedColumn in translationResult.SelectedColumns)
						{
							object value;
							StdfValueType columnType = sbdfMetadata.Columns[colIndex].DataType;
							// With the toggle on, a column that carries a constant value from
							// translation takes it directly and skips reading the row. Without a
							// constant, both branches behave the same.
							if (Settings.Default.MoreResponsiveDataVizFeatureToggle)
							{
								// If we can get the expected value from translation result add it with custom conversion. (CPU Optimization)
								if (selectedColumn.ConstantValue != null)
								{
									if (!TryCustomConversion(columnType, selectedColumn.ConstantValue, out value))
									{
										value = columnType.ConvertValue(selectedColumn.ConstantValue);
									}
									debugger?.AppendCellToRow(i, colIndex, value == columnType.InvalidValue ? "(invalid value)" : value.ToString());
								}
								else
								{
									// A column index of -1 means the MDX result has no column for
									// this selection, so the type's invalid value is written
									// instead.
									if (selectedColumn.MdxResultsColumnFormat.ColumnIndex == -1)
									{
										value = columnType.InvalidValue;
										debugger?.AppendCellToRow(i, colIndex, "(not supplied)");
									}
									else
									{
										object dataValue = selectedColumn.MdxResultsColumnFormat.GetValue(dataRow);
										if (!TryCustomConversion(columnType, dataValue, out value))
										{
											value = columnType.ConvertValue(dataValue);
										}
										debugger?.AppendCellToRow(i, colIndex, value == columnType.InvalidValue ? "(invalid value)" : value.ToString());
									}
								}
							}
							else
							{
								if (selectedColumn.MdxResultsColumnFormat.ColumnIndex == -1)
								{
									value = columnType.InvalidValue;
									debugger?.AppendCellToRow(i, colIndex, "(not supplied)");
								}
								else
								{
									object dataValue = selectedColumn.MdxResultsColumnFormat.GetValue(dataRow);
									if (!TryCustomConversion(columnType, dataValue, out value))
									{
										value = columnType.ConvertValue(dataValue);
									}
									debugger?.AppendCellToRow(i, colIndex, value == columnType.InvalidValue ? "(invalid value)" : value.ToString());
								}
							}

							// Values are added column by column in SelectedColumns order, which
							// matches the column order in the metadata, so the writer fills one
							// row per outer iteration.
							tableWriter.AddValue(value);
							colIndex++;
						}
					}

					if (debugger != null && sbdfMetadata != null)
					{
						var columnData = sbdfMetadata.Columns
							.Select(c => string.Format(CultureInfo.InvariantCulture, "{0} ({1})", c.Name, c.DataType))
							.ToList();
						Logger.Trace(debugger.FormatResults("Values added to SBDF table writer:", columnData));
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including one from the writer, is logged and rethrown as
				// InvalidOperationException, and the finally block still disposes the writer.
				Logger.Error("Error creating SBDF", ex);
				throw new InvalidOperationException("Error creating SBDF", ex);
			}
			finally
			{
				tableWriter?.Dispose();
			}
		}

		protected override DataAdapterMethodError ExecuteQueryCore(
			SqlQuery query,
			AdapterDataSchema schema,
			QueryResultWriter resultWriter,
			CancellationToken cancellationToken,
			IDictionary<string, string> logContext)
		{
			MdxTranslationResult translationResult;
			SqlQuery transformedQuery = Transform(query);
			DataAdapterMethodError error = CreateMdxTranslator(schema).TranslateToMdx(transformedQuery, out translationResult);

			if (error != null)
			{
				return error;
			}

			string mdxQuery = translationResult.MdxQuery;

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug(string.Format(CultureInfo.InvariantCulture, "ADOMD: Generated MDX query: {0}", mdxQuery));
			}

			// The user reported to the tracker is the credential's user name when credentials
			// exist. Otherwise it is the current Windows identity, or an empty string on other
			// platforms.
			var userName = DotNetRuntime.IsWindows ? WindowsIdentity.GetCurrent().Name : string.Empty;

			var readOnlyAttributes = new ReadOnlyAttributes(new Dictionary<string, string>
			{
				{ "DatabaseUser", this.Credentials != null ? this.Credentials.Username : userName }
			});

			var mutableQueryExecutionInfo = new MutableQueryExecutionInfo
			{
				QueryString = mdxQuery,
				DataSourceType = TypeIdentifier,
				DataSourceInfo = readOnlyAttributes,
				LogContext = new ReadOnlyAttributes(logContext)
			};

			QueryExecutionInfo queryExecutionInfo = Update(mutableQueryExecutionInfo).AsImmutable();

			DataTable resultTable = null;
			// The tracker runs PopulateResults through this delegate, which assigns resultTable by
			// capture. CreateSbdf reads that table only when the tracker returns no error.
			error = base.ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(
				queryExecutionInfo,
				executionInfo => PopulateResults(logContext, translationResult, mdxQuery, cancellationToken, out resultTable),
				cancellationToken);

			if (error == null)
			{
				CreateSbdf(translationResult, resultTable, resultWriter);
			}

			return error;
		}

		protected virtual DataAdapterMethodError PopulateResults(IDictionary<string, string> logContext, MdxTranslationResult translationResult, string mdxQuery, CancellationToken cancellationToken, out DataTable resultTable)
		{
			resultTable = null;

			try
			{
				// A locally built result avoids a server round trip, and null means the query must
				// really be executed.
				resultTable = TryEmptyOrConstantResult(translationResult, mdxQuery, cancellationToken);
				if (resultTable != null)
				{
					return null;
				}

				DataAdapterMethodError error;
				resultTable = ReadFlatData(mdxQuery, translationResult, logContext, cancellationToken, out error);
				return resultTable == null ? error : null;
			}
			catch (Exception ex)
			{
				// Throws OperationCanceledException when cancellation was requested, so only
				// failures without cancellation reach the error return below.
				LogExceptionOrCancelQuery(ex, mdxQuery, cancellationToken);
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, mdxQuery);
			}
		}

		protected virtual DataTable TryEmptyOrConstantResult(MdxTranslationResult translationResult, string mdxQuery, CancellationToken cancellationToken)
		{
			if (translationResult.EmptyResult)
			{
				// Return an empty dataset here.
				// This can happen if we only use columns from the Measure dimension, because then we need not issue a query.
				return new DataTable { Locale = CultureInfo.InvariantCulture };
			}

			// The result is neither empty nor constant, so null tells PopulateResults to call
			// ReadFlatData.
			if (!translationResult.ConstantResult)
			{
				return null;
			}

			// A constant result becomes a single row. Its columns are named by SqlQueryAlias,
			// typed from each column's declared data type and filled with its ConstantValue.
			DataTable resultTable = new DataTable { Locale = CultureInfo.InvariantCulture };
			foreach (SelectedColumn column in translationResult.SelectedColumns)
			{
				resultTable.Columns.Add(column.SqlQueryAlias, DataValueTypeConverter.ToRuntimeType(column.DataType));
			}

			DataRow newRow = resultTable.NewRow();
			foreach (SelectedColumn column in translationResult.SelectedColumns)
			{
				newRow[column.SqlQueryAlias] = column.ConstantValue;
			}

			resultTable.Rows.Add(newRow);

			// Cancellation is checked once, after the table is built, and throws directly rather
			// than returning an error.
			cancellationToken.ThrowIfCancellationRequested();
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("A constant result is returned for the MDX query " + mdxQuery);
			}

			return resultTable;
		}

		private static void CreateSbdfMetadata(ICollection<SelectedColumn> selectedColumns, DataTable resultTable, DataRow dataRow, out StdfTableMetadata sbdfMetadata)
		{
			var metadataBuilder = new StdfTableMetadataBuilder();
			foreach (SelectedColumn selectedColumn in selectedColumns)
			{
				// ColumnIndex is read only after PrepareMetadata has been given the result table.
				selectedColumn.MdxResultsColumnFormat.PrepareMetadata(resultTable);
				int columnIndex = selectedColumn.MdxResultsColumnFormat.ColumnIndex;

				// If column not supplied, nothing stops us from completing the SELECT command as long as an actual type is specified.
				StdfValueType columnValueType = StdfValueType.String;

				// The type is chosen in order: first the declared data type, then the runtime type
				// of the value in the given row. String is used when neither applies, which
				// includes a missing column, a null row, a null value and DBNull.
				if (selectedColumn.DataType != null)
				{
					columnValueType = DataValueTypeConverter.ToSbdfValueType(selectedColumn.DataType);
				}
				else if (columnIndex != -1)
				{
					object value = dataRow?.ItemArray[columnIndex];
					if (value != null && !(value is DBNull))
					{
						columnValueType = FromRuntimeType(value.GetType());
					}
				}

				metadataBuilder.AddColumn(new StdfColumnMetadata(selectedColumn.SqlQueryAlias, columnValueType));
			}

			sbdfMetadata = metadataBuilder.Build();
		}

		private static StdfValueType FromRuntimeType(Type type)
		{
			// Short values map to Int, and every other runtime type uses the standard mapping.
			return type == typeof(short) ? StdfValueType.Int : StdfValueType.FromRuntimeType(type);
		}

		// This Method is done mainly for the performance benefits, expected type already should be known so just skipping the overhead.
		private static bool TryCustomConversion(StdfValueType expectedType, object dataValue, out object value)
		{
			// DBNull is converted here only for String columns, where it becomes an empty string.
			// For any other type it falls through and returns false.
			if (dataValue is DBNull)
			{
				if (expectedType.Equals(StdfValueType.String))
				{
					value = string.Empty;
					return true;
				}
			}
			else if (expectedType.Equals(StdfValueType.Bool))
			{
				// The strings "0" and "1" map directly to false and true. Any other value is
				// parsed as a number, so "0.5" becomes true, and "0.0000000001" becomes false
				// because its magnitude is not above 1e-9.
				switch (dataValue.ToString())
				{
					case "0":
						value = false;
						return true;
					case "1":
						value = true;
						return true;
					default:
						try
						{
							double dvalue = Convert.ToDouble(dataValue, CultureInfo.InvariantCulture);
							value = Math.Abs(dvalue) > 0.000000001;
							return true;
						}
						catch (InvalidCastException) { }
						catch (OverflowException) { }
						catch (FormatException) { }
						// Values that cannot be parsed as numbers leave the switch and return
						// false, so the caller falls back to ConvertValue.
						break;
				}
			}

			value = null;
			return false;
		}
	}
}
