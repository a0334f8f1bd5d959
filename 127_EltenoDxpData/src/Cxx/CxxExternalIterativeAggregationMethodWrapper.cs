/*
 * Runs an external iterative aggregation over a temporary table and writes one result per group.
 * All columns of the table except the last are wrapped as value columns. Rows are iterated through
 * a cursor that skips any row where a value column is invalid. For each remaining row the
 * accumulator receives the int from the last column. After Terminate, the results are written to
 * the writer in chunks that fit its capacity.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Cxx {
	[DoNotUseOutsideAssembly]
	internal class CxxExternalIterativeAggregationMethodWrapper : CxxExternalAggregationWrapperBase {
		private static readonly ILog log = LogManager.GetLogger(typeof (CxxQueryExecutor));
		private readonly GlobalMethodRegistry globalMethodRegistry;

		public CxxExternalIterativeAggregationMethodWrapper(IAggregationMethod method, IList<int> dependenciesPerArgument, GlobalMethodRegistry globalMethodRegistry) : base(method, dependenciesPerArgument) {
			this.globalMethodRegistry = globalMethodRegistry;
		}

		internal CxxQueryOperatorStatus Worker(CxxSession session, ulong groupCount, CxxTable tempTable, CxxReader[] dependencies, CxxWriter writer, IList<PropertiesWorker> propertyGetters) {
			try {
				// With zero groups nothing is accumulated, but the output stream is still ended
				// below.
				if (groupCount > 0) {
					var properties = CxxSessionUtilities.Convert(propertyGetters);
					// The last column is the one passed to Accumulate; for example, a table with
					// three columns gives value columns 0 and 1 and uses column 2 for Accumulate.
					var valueCount = tempTable.Count - 1;
					var valueColumns = new List<CxxDataColumn>((int)valueCount);
					var resultColumn = CreateColumnWrapper(session, globalMethodRegistry, tempTable[valueCount], tempTable.Id, properties[valueCount]);

					for (var i = 0ul; i < valueCount; i++) {
						var columnWrapper = CreateColumnWrapper(session, globalMethodRegistry, tempTable[i], tempTable.Id, properties[i]);
						valueColumns.Add(columnWrapper);
					}

					var accumulator = CreateAccumulator(valueColumns);

					accumulator.Initialize((int)groupCount);
					// Dependencies are advanced by their bound accumulators here, since this
					// Worker does not advance them itself.
					HandleDependencies(accumulator as IDependentGroupAccumulator, dependencies, groupCount, true);

					// Every column, including the last, must be registered with the cursor builder
					// so that cursors can be created for it.
					var valuesArray = new CxxDataColumn[valueColumns.Count + 1];
					for (var i = 0; i < valueColumns.Count; i++) {
						valuesArray[i] = valueColumns[i];
					}
					valuesArray[valuesArray.Length - 1] = resultColumn;

					var rowCursorBuilder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(EmptyDataPropertyRegistry.Instance, globalMethodRegistry, valuesArray));
					var accCursors = new List<IDataRowCompatibleCursor>(valueColumns.Count);
					valueColumns.ForEach(column => {
						accCursors.Add(rowCursorBuilder.Create(column));
						// Each value column adds a validity filter, so a row is visited only if
						// every value column is valid in it.
						rowCursorBuilder.WhereValid(column);
					});

					accumulator.SetCursor(accCursors);
					var resultCursor = rowCursorBuilder.Create<int>(resultColumn);
					using (var iterator = rowCursorBuilder.Build()) {
						while (iterator.MoveNext()) {
							accumulator.Accumulate(resultCursor.CurrentValue);
						}
					}

					// All rows must be accumulated before Terminate; results are read only
					// afterwards.
					accumulator.Terminate();

					using (var enumerator = accumulator.GetResults().GetEnumerator()) {
						var remainingGroups = groupCount;
						while (remainingGroups > 0) {
							// groupCount may exceed the writer's capacity, so results are written
							// in chunks of at most writer.Available.
							var group = Math.Min(remainingGroups, writer.Available);
							CxxWriterUtilities.WriteBlock(writer, 0, group, enumerator);
							writer.Advance(group);
							remainingGroups -= group;
						}
					}
				}
				writer.SetEndOfStream();
				return CxxQueryOperatorStatus.Ok;
			} catch (CanceledException) {
				return CxxQueryOperatorStatus.Cancelled;
			} catch (Exception error) {
				log.Error(Localization.FormatInvariant("Exception during call to external aggregation {0}", Method.Name), error);
				return CxxQueryOperatorStatus.Failure;
			}
		}

		private static CxxDataColumn CreateColumnWrapper(CxxSession session, GlobalMethodRegistry globalMethodRegistry, CxxColumnId columnId, CxxTableId tableId, IDataPropertyContainer properties) {
			return CxxDataColumn.Create(session, globalMethodRegistry, properties, columnId, tableId, columnId.LowLevelRepresentation, ColumnOrigin.Temporary);
		}
		
		private IIterativeGroupAccumulator CreateAccumulator(List<CxxDataColumn> valueColumns) {
			var properties = new List<DataColumnProperties>(valueColumns.Count);
			valueColumns.ForEach(column => properties.Add(new DataColumnProperties(new DataProperties.WrappedPropertyContainer(column.Properties))));
			return (IIterativeGroupAccumulator)Method.CreateGroupAccumulator(properties);
		}
	}
}
