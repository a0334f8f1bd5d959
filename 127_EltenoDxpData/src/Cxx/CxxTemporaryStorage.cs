/*
 * Builds short-lived native columns from managed values and tracks their tables so that Dispose
 * removes them from the session. CreateColumn builds a one-column table for each call.
 * CreateColumns builds two such columns, copies them into one new shared table, and drops the two
 * original tables, so the returned pair lives side by side in the shared table.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Cxx {
	internal class CxxTemporaryStorage : IDisposable {
		private readonly CxxSession session;
		private readonly HashSet<CxxTableId> tempTables = new HashSet<CxxTableId>();
		private readonly GlobalMethodRegistry globalMethodRegistry;

		public CxxTemporaryStorage(CxxSession session, GlobalMethodRegistry globalMethodRegistry) {
			this.session = session;
			this.globalMethodRegistry = globalMethodRegistry;
		}

		public CxxSession Session => this.session;

		public Pair<CxxDataColumn, CxxDataColumn> CreateColumns<T>(
			IEnumerable<DataValue<T>> xValues, ColumnOrigin xOrigin,
			IEnumerable<DataValue<T>> yValues, ColumnOrigin yOrigin) {
			CxxDataColumn xCol = CreateColumn(xValues, xOrigin);
			CxxDataColumn yCol = CreateColumn(yValues, yOrigin);

			CxxTableId cxxTableId;
			using (CxxTableBuilder builder = new CxxTableBuilder(this.session)) {
				cxxTableId = builder.BuildTable();
			}

			// The shared table is tracked before the copies are made, so Dispose still removes it
			// if a later step throws.
			tempTables.Add(cxxTableId);

			var cxxColumnManager = session.ColumnManager;
			CxxColumnId xColId = cxxColumnManager.AddColumnCopy(cxxTableId, xCol.Id);
			CxxColumnId yColId = cxxColumnManager.AddColumnCopy(cxxTableId, yCol.Id);

			Pair<CxxDataColumn, CxxDataColumn> result = new Pair<CxxDataColumn, CxxDataColumn>(
				CxxDataColumn.Create(this.session, this.globalMethodRegistry, xCol.Properties, xColId, cxxTableId, xCol.Properties.Name, xCol.ColumnOrigin),
				CxxDataColumn.Create(this.session, this.globalMethodRegistry, yCol.Properties, yColId, cxxTableId, yCol.Properties.Name, yCol.ColumnOrigin));
			
			// The original single-column tables are removed from tracking and from the session,
			// because their data now lives in the copies.
			tempTables.Remove(xCol.TableId);
			cxxColumnManager.Tables.Remove(xCol.TableId);
			tempTables.Remove(yCol.TableId);
			cxxColumnManager.Tables.Remove(yCol.TableId);

			return result;
		}

		public CxxDataColumn CreateColumn<T>(IEnumerable<DataValue<T>> values, ColumnOrigin valuesOrigin) {
			using (DisposableCollection disposables = new DisposableCollection()) {
				ColumnBuilder<T> builder = new ColumnBuilder<T>(this.session, globalMethodRegistry,
				                                                DataPropertyRegistry.GetDefaultColumnProperties(),
				                                                valuesOrigin, disposables);
				foreach (DataValue<T> value in values) {
					// A value without a valid value becomes a null entry, so the column keeps one
					// row per input item.
					if (value.HasValidValue) {
						builder.AddItem(value.ValidValue);
					} else {
						builder.AddNullValue();
					}
				}
				CxxDataColumn result = builder.Build();
				// Only the built column's table is tracked; the disposables collection is cleared
				// when the using block ends.
				tempTables.Add(result.TableId);
				return result;
			}
		}

		public void Dispose() {
			CxxColumnManager cxxColumnManager = new CxxColumnManager(this.session);
			foreach (CxxTableId tempTable in tempTables) {
				cxxColumnManager.Tables.Remove(tempTable);
			}

			tempTables.Clear();
		}
	}
}
