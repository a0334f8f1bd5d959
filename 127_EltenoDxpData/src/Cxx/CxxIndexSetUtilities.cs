/*
 * Expresses an index set as a boolean query condition for use inside a larger query. A full set
 * becomes "True" and an empty set "False" with no side effects. Any other set is transferred into
 * a temporary column on the given table, and the condition is that column's escaped qualified
 * name. Dispose removes that column, so an instance must stay alive until every query using
 * HighLevelQuery has run. UseQueryForIndexSet is a separate cost check on whether a set is cheaper
 * to express as a query.
 */
using System;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx {
	internal class CxxIndexSetUtilities : IDisposable {
		private readonly CxxSession session;
		private readonly CxxColumnId columnId;
		private readonly string query;

		public CxxIndexSetUtilities(CxxSession session, IndexSet indexSet, CxxTableId tableId, string tableName) {
			Robustness.ValidateArgumentNotNull("session", session);
			this.session = session;
			if (indexSet.IsFull) {
				query = "True";
				return;
			}

			if (indexSet.IsEmpty) {
				query = "False";
				return;
			}

			// The column is created in the session here, so from this point the instance owns it
			// until Dispose.
			columnId = CxxDataTransfer.TransferIndexSet(tableId, indexSet, session);
			ColumnName = new QualifiedName(ColumnId.LowLevelRepresentation, tableName);
			query = ExpressionUtilities.EscapeQualifiedName(ColumnName);
		}

		public QualifiedName ColumnName { get; private set; }
		/// <summary>
		/// False for full and empty sets, because those paths return before ColumnName is set.
		/// </summary>
		public bool ColumnCreated { get { return ColumnName != null; } }

		public string HighLevelQuery {
			get { return query; }
		}

		public CxxColumnId ColumnId {
			get { return columnId; }
		}

		public static bool UseQueryForIndexSet(IndexSet indexSet) {
			if (indexSet.IsEmpty || indexSet.IsFull) {
				return true;
			}

			// Whether the indexset describes a continus range or not is something we can detect directly.
			if ((indexSet.First + indexSet.Count - 1) == indexSet.Last) {
				return true;
			}

			// Estimates compare a per-index cost with a per-capacity cost: 1000 indexes in a
			// capacity of 10,000,000 give 32.5 against 11.4, so with more than 100 indexes the
			// result is false; sets of at most 100 indexes always give true.
			var sizeInFileAsQueryMb = indexSet.Count * 0.0325;

			var sizeInFileAsBitsetMb = indexSet.Capacity * 1.14e-06;
			return indexSet.Count <= 100 || sizeInFileAsQueryMb < sizeInFileAsBitsetMb;
		}

		public void Dispose() {
			// Only sets that were neither full nor empty created a column, so only those have one
			// to remove.
			if (columnId != null) {
				new CxxColumnManager(session).RemoveColumn(ColumnId);
			}
		}


		public override string ToString() {
			return HighLevelQuery;
		}
	}
}
