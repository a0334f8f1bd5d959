/*
 * Runs an external column method on a whole temporary table and streams its result column to the
 * writer. Each table column is wrapped with a fresh unique name and its matching properties. The
 * method receives the wrappers and a context carrying the row count. The finally block removes the
 * table that holds the method's result, whether writing succeeded or not.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Cxx {
	[DoNotUseOutsideAssembly]
	internal class CxxExternalNcfeMethodWrapper {
		private static readonly ILog log = LogManager.GetLogger(typeof(CxxQueryExecutor));
		private readonly INcfeMethod method;
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly RegisteredDataPropertyRegister registeredDataPropertyRegister;

		public CxxExternalNcfeMethodWrapper(INcfeMethod method, GlobalMethodRegistry globalMethodRegistry, RegisteredDataPropertyRegister registeredDataPropertyRegister) {
			this.method = method;
			this.globalMethodRegistry = globalMethodRegistry;
			this.registeredDataPropertyRegister = registeredDataPropertyRegister;
		}

		internal CxxQueryOperatorStatus Worker(CxxSession session, CxxTable tempTable, CxxWriter writer, PropertiesWorker[] propertiesWorkers) {
			CxxDataColumn methodResult = null;
			try {
				var properties = CxxSessionUtilities.Convert(propertiesWorkers);
				var wrappers = new List<CxxDataColumn>();
				// index pairs each column with the properties entry at the same position.
				var index = 0;
				var rowCount = 0;
				foreach (var columnId in tempTable) {
					var wrapper = CxxDataColumn.Create(session, globalMethodRegistry, properties[index], columnId, tempTable.Id, System.Guid.NewGuid().ToString(), ColumnOrigin.Temporary);
					// Every wrapper overwrites rowCount, so the context receives the row count of
					// the last column; an empty table gives zero.
					rowCount = wrapper.RowValues.Count;
					wrappers.Add(wrapper);
					index++;
				}
                var callContext = new CalculationContext(session, globalMethodRegistry, registeredDataPropertyRegister, rowCount);
				methodResult = method.CalculateColumn(callContext, wrappers.ToArray());
				var remainingRows = (ulong) methodResult.RowValues.Count;
				if (remainingRows > 0) {
					using (var enumerator = methodResult.RowValues.GetEnumerator()) {
						while (remainingRows > 0) {
							// The result is written in chunks limited by the writer's capacity
							// until every row has been written.
							var toWrite = Math.Min(remainingRows, writer.Available);
							CxxWriterUtilities.WriteBlock(writer, 0, toWrite, enumerator);
							writer.Advance(toWrite);
							remainingRows -= toWrite;
						}
					}
				}
				writer.SetEndOfStream();
			} catch (CanceledException) {
				return CxxQueryOperatorStatus.Cancelled;
			} catch (Exception error) {
				log.Error(Localization.FormatInvariant("Exception during call to external ncfe method {0}", method.Name), error);
				return CxxQueryOperatorStatus.Failure;
			} finally {
				// methodResult is non-null only if CalculateColumn returned, so the result's table
				// is removed after a successful call even if a later step fails or is cancelled.
				if (methodResult != null) {
					//We don't need this column anymore, so remove its table.
					var columnManager = new CxxColumnManager(session);
					columnManager.Tables.Remove(methodResult.TableId);
				}
			}
			return CxxQueryOperatorStatus.Ok;
		}
	}
}
