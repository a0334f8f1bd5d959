/*
 * Evaluates a parsed column expression over a sequence of doubles and hands back the results block
 * by block. The constructor writes the input into a temporary one-column table and builds a query
 * that selects the expression's numeric value next to the input column. It then starts an executor
 * over that query. MoveNext pulls each available block from the executor's reader into the x
 * (input) and y (result) arrays. Dispose removes the temporary table and disposes the executor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;

namespace Elteno.Dxp.Data.Cxx {
	
	internal class CxxEvaluator : IEnumerator<Pair<double[], double[]>> {

		private readonly CxxSession session;
		private readonly CxxTableId tableId;
		private readonly CxxQueryExecutor executor;
		private readonly CxxReader reader;
		/// <summary>
		/// These buffers are reused across MoveNext calls while the block size stays the same, so
		/// the pair returned by Current is overwritten by the next MoveNext and must be copied if
		/// it is to be kept.
		/// </summary>
		private double[] xValues = Array.Empty<double>();
		private double[] yValues = Array.Empty<double>();
		private bool[] xValidValues = Array.Empty<bool>();
		private bool[] yValidValues = Array.Empty<bool>();
		private bool disposed;

		public CxxEvaluator(IServiceProvider serviceProvider,
			IEnumerable<double> input, ColumnExpressionParsed parsedExpression,
			ColumnOrigin inputOrigin) {

			session = serviceProvider.GetService<CxxSession>();
			var dataManager = serviceProvider.GetService<DataManager>();
			var globalRegistry = serviceProvider.GetService<GlobalMethodRegistry>();

			// The temporary table holds a single input column, so an expression may reference at
			// most one column.
			if (parsedExpression.ColumnNamesQualified.Count > 1) {
				throw ExceptionHelper.InvalidOperation("The evaluation cannot currently reference multiple columns.");
			}

			var disposeTable = false;
			try {
				// disposeTable is true from table creation until the executor exists, so an
				// exception anywhere in between makes the finally block remove the temporary
				// table.
				tableId = GenerateTempTable(input);
				disposeTable = true;
				var tableInfo = session.ColumnManager.Tables.GetFirstColumnId(tableId);
				var context = new CxxQueryExecutionContext(session);
				CxxSelectStatement statement;
				try {
					ParsedSelectItem syntaxTree;
					var originalTableId = tableId;
					var temporaryTableReference = originalTableId.LowLevelRepresentation;
					// Default name for the input column, built from the table's first column id;
					// it is replaced below when the expression names its one column.
					var tempColumnName = new QualifiedName(tableInfo.LowLevelRepresentation, originalTableId.LowLevelRepresentation);
					var context2 = new QualifiedTypeCheckContext(globalRegistry, dataManager.Properties, session);

					// Table properties mapped to data tables are not supported here.
					if (parsedExpression.GetDataTablePropertyToTablesMapping(dataManager.Tables.DefaultTableReference, globalRegistry).Count
						> parsedExpression.UsedPreprocessorVariables.TableProperties.Count) {
						// The select item becomes a null value in place of the expression, so the
						// query still runs and returns the input column.
						syntaxTree = ParsedSelectItem.Null;
					} else {
						// Qualifying against the temporary table reference makes the expression's
						// column reference resolve to the wrapped input column.
						parsedExpression = parsedExpression.QualifyNames(temporaryTableReference);
						if (parsedExpression.ColumnNamesQualified.Count == 1) {
							tempColumnName = new List<QualifiedName>(parsedExpression.ColumnNamesQualified)[0];
						}
						syntaxTree = parsedExpression.SyntaxTree;
					}
					var wrapper = CxxDataColumn.Create(session, globalRegistry, DataType.Real.DefaultProperties, tableInfo, tableId, tempColumnName.Name, inputOrigin);
					context2.AddColumnAsTable(temporaryTableReference, wrapper);

					// Select item 0 is the expression's numeric value and item 1 is the raw input;
					// MoveNext reads them back into y and x respectively.
					var queryExpression = new QueryExpressionParsed(
						ParsedSelectStatement.Select(
							ParsedSelectItem.NumericValue(syntaxTree, false),
							ParsedSelectItem.Column(tempColumnName))
						.From(temporaryTableReference), parsedExpression.UsedPreprocessorVariables);
					var typedExpression = queryExpression.CreateTypecheckedExpression(context2, temporaryTableReference);

					var metadataBuilder = new MetadataBuilder(dataManager.Properties);
					metadataBuilder.Add(temporaryTableReference, new[] { wrapper });
					statement = typedExpression.CreateLowLevelQuery(session, metadataBuilder.Build(), false, context);
				} catch {
					// The executor has not yet received the context, so on failure it must be
					// disposed here.
					context.Dispose();
					throw;
				}
				executor = new CxxQueryExecutor(session, statement, context, true);
				reader = executor.Reader;
				// From here on the executor and the temporary table belong to this instance and
				// are released in Dispose.
				disposeTable = false;
			} finally {
				if (disposeTable) {
					if (tableId != null) {
						var columnManager = new CxxColumnManager(session);
						columnManager.Tables.Remove(tableId);
						tableId = null;
					}
					if (executor != null) {
						executor.Dispose();
						executor = null;
					}
				}
			}
		}

		object IEnumerator.Current => Current;

		public Pair<double[], double[]> Current => new Pair<double[], double[]>(xValues, yValues);

		/// <summary>
		/// The disposed flag makes repeated calls harmless; the table is removed and the executor
		/// disposed only once.
		/// </summary>
		public void Dispose() {
			if (!disposed) {
				if (tableId != null) {
					var columnManager = new CxxColumnManager(session);
					columnManager.Tables.Remove(tableId);
				}
				executor?.Dispose();
				disposed = true;
			}
		}

		public void Reset() {
			throw ExceptionHelper.NotSupported("This enumerator is not resettable.");
		}

		public bool MoveNext() {
			// Each call runs the executor until it can report a status; one DataAvailable status
			// yields exactly one block.
			var status = executor.Execute();
			switch (status) {
				case CxxQueryExecutionStatus.DataAvailable:
					var available = reader.Available;
					if (xValues.Length != (long)available) {
						xValues = new double[available];
						yValues = new double[available];
						xValidValues = new bool[available];
						yValidValues = new bool[available];
					}
					reader.ReadDouble(0, yValues, yValidValues, available);
					reader.ReadDouble(1, xValues, xValidValues, available);
					reader.Advance(available);
					return true;
				// An exhausted time quota ends the enumeration quietly, the same as Finished,
				// without raising an error.
				case CxxQueryExecutionStatus.ExecutionTimeQuotaExceeded:
					return false;
				case CxxQueryExecutionStatus.Failure:
					throw new QueryExecutionException("Failed to execute query: " + executor.ErrorCodes);
				case CxxQueryExecutionStatus.Finished:
					return false;
				default:
					throw ExceptionHelper.InvalidOperation("Invalid status code.");
			}
		}

		/// <summary>
		/// Copies the input into a new table in chunks sized by writer.Available; for example, with
		/// a capacity of 1024 and 2500 values it writes 1024, 1024 and then 452 before marking end
		/// of stream. Empty input writes nothing but still builds a table.
		/// </summary>
		private CxxTableId GenerateTempTable(IEnumerable<double> input) {
			using (var tableBuilder = new CxxTableBuilder(this.session)) {
				var writer = tableBuilder.GetRowValuesWriter(CxxDataType.SingleReal);

				using (var e = input.GetEnumerator()) {
					ulong count = 0;
					ulong available = 0;
					var data = Array.Empty<double>();

					var initialize = new Executor(() => {
						ulong newAvailable = writer.Available;
						if (available < newAvailable) {
							// The buffer is reallocated only when the writer's capacity grows, so
							// a smaller capacity reuses the larger array.
							data = new double[newAvailable];
						}
						available = newAvailable;
						// A zero-sized block could hold no values, so the loop below would fail on
						// its first write.
						if (available == 0) {
							throw ExceptionHelper.InvalidOperation("No data available to write.");
						}
						available = writer.Available;
						count = 0;
					});

					var flush = new Executor(() => {
						writer.WriteDouble(0, data, count);
						writer.Advance(count);
						initialize();
					});

					initialize();

					while (e.MoveNext()) {
						data[count++] = e.Current;
						if (count == available) {
							flush();
						}
					}

					// Writes the final partial chunk; an exact multiple of the capacity was
					// already flushed inside the loop.
					if (count > 0) {
						flush();
					}
					writer.SetEndOfStream();
					return tableBuilder.BuildTable();
				}
			}
		}
	}
}
