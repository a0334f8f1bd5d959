using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// Given a list of already collected data columns, this class matches all
	/// analytic issue contexts and identifies the data table contexts that can be matched to
	/// the collected columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AllDataColumnContextsFinder : AnalyticItemVisitor {
		/// <summary>
		/// Compares all analytic issue contexts with the given column
		/// signatures. It iterates over all data table contexts and matches the sets of
		/// signatures.
		/// </summary>
		/// <param name="dataManager"></param>
		public void MatchCollected(DataManager dataManager) {
			// Only tables collected by Visit and still resolvable through the data manager are
			// matched; a table whose context cannot be resolved gets no entries, so the TryGet
			// methods return false for it.
			foreach (DataTableContextItem dataTableContext in dataTableContexts.Values) {
				DataTable dataTable;
				if (dataTableContext.TryGet(dataManager, out dataTable)) {
					List<DataColumnSignature> columns = GetDataColumnSignatures(dataTable);
					Set<DataColumnSignature> dataColumnContexts;
					if (dataTableColumnContextSignatures.TryGetValue(dataTableContext.Id, out dataColumnContexts)) {
						// The first pass matches the whole set of recorded signatures against the
						// loaded table's columns at once.
						DataColumnSignature.Match(dataColumnContexts, columns, DataColumnSignature.MatchBehavior.Default, out var matches,
							out var nonMatchingLeftColumns, out var nonMatchingRightColumns);

						// try to match the remaining of the context columns ignoring their data table's
						// signature this can help in finding matches for columns with unique datatables
						foreach (DataColumnSignature nonMatchingColumn in nonMatchingLeftColumns) {
							// Each leftover recorded column is retried on its own against all
							// loaded columns, and any pairs found are added to the first pass's
							// result.
							DataColumnSignature.Match(new[] { nonMatchingColumn }, columns, DataColumnSignature.MatchBehavior.Default, out var matches2,
								out var nonMatchingLeftColumns2, out var nonMatchingRightColumns2);
							foreach (var pair in matches2) {
								// Dictionary.Add throws if a key is already present, so this
								// relies on a leftover column never having been matched in the
								// first pass.
								matches.Add(pair.Key, pair.Value);
							}
						}

						// recompute the non-matching columns after the match
						nonMatchingRightColumns = new HashSet<DataColumnSignature>(columns);
						foreach (var pair in matches) {
							nonMatchingLeftColumns.Remove(pair.Key);
							nonMatchingRightColumns.Remove(pair.Value);
						}

						// These Add calls throw if the same table id is stored twice, so
						// MatchCollected is meant to run once per finder instance.
						matchingColumns.Add(dataTableContext.Id, matches);
						this.nonMatchingLeftColumns.Add(dataTableContext.Id, nonMatchingLeftColumns);
						this.nonMatchingRightColumns.Add(dataTableContext.Id, nonMatchingRightColumns);
					}
				}
			}
		}
		/// <summary>
		/// Get column signatures matched to a given signature.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="signature"></param>
		/// <param name="matchingColumn"></param>
		/// <returns></returns>
		public bool TryGetMatching(DataTableContextItem dataTable, DataColumnSignature signature, out DataColumnSignature matchingColumn) {
			Dictionary<DataColumnSignature, DataColumnSignature> matched;
			// A table that was never matched yields false and a null column rather than an
			// exception.
			if (!matchingColumns.TryGetValue(dataTable.Id, out matched)) {
				matchingColumn = null;
				return false;
			}
			return matched.TryGetValue(signature, out matchingColumn);
		}
		/// <summary>
		/// Get non matched column signatures for the left match side.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="nonMatchingLeftColumn"></param>
		/// <returns></returns>
		public bool TryGetNonMatchingLeftColumns(DataTableContextItem dataTable, out HashSet<DataColumnSignature> nonMatchingLeftColumn) {
			return nonMatchingLeftColumns.TryGetValue(dataTable.Id, out nonMatchingLeftColumn);
		}
		/// <summary>
		/// Get non matched column signatures for right match side.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="nonMatchingRightColumn"></param>
		/// <returns></returns>
		public bool TryGetNonMatchingRightColumns(DataTableContextItem dataTable, out HashSet<DataColumnSignature> nonMatchingRightColumn) {
			return nonMatchingRightColumns.TryGetValue(dataTable.Id, out nonMatchingRightColumn);
		}
		/// <summary>
		/// Non matched column names for the right match side .
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="nonMatchingRightColumn"></param>
		/// <returns></returns>
		public bool TryGetNonMatchingRightColumns(DataTable dataTable, out HashSet<DataColumnSignature> nonMatchingRightColumn) {
			// This overload looks up by the loaded table's id, so it finds results only when that
			// id equals the id of the recorded table context.
			return nonMatchingRightColumns.TryGetValue(dataTable.Id, out nonMatchingRightColumn);
		}
		/// <summary>
		/// Implementaion of AnalyticItemVisitor.
		/// </summary>
		/// <param name="dataColumn"></param>
		internal override void Visit(DataColumnContextItem dataColumn) {
			DataTableContextItem table = dataColumn.DataTable;
			if (table == null)
				return;
			// Later columns of the same table overwrite the entry with their own table context;
			// the last one visited wins.
			dataTableContexts[table.Id] = table;
			Set<DataColumnSignature> signatures;
			if (!dataTableColumnContextSignatures.TryGetValue(table.Id, out signatures)) {
				signatures = new Set<DataColumnSignature>();
				dataTableColumnContextSignatures.Add(table.Id, signatures);
			}
			// Signatures are gathered per table into a set, so repeated visits of an equal column
			// are stored once.
			signatures.Add(dataColumn.GetSignature());
		}
		private List<DataColumnSignature> GetDataColumnSignatures(DataTable table) {
			List<DataColumnSignature> signatures;
			// Signatures of a loaded table's columns are built once per table id and reused on
			// later calls.
			if (!dataTableColumnSignatures.TryGetValue(table.Id, out signatures)) {
				signatures = new List<DataColumnSignature>();
				foreach (DataColumn dataColumn in table.Columns) {
					signatures.Add(new DataColumnSignature(dataColumn));
				}
				dataTableColumnSignatures.Add(table.Id, signatures);
			}
			return signatures;
		}
		private readonly Dictionary<System.Guid, List<DataColumnSignature>> dataTableColumnSignatures = new Dictionary<System.Guid, List<DataColumnSignature>>();
		private readonly Dictionary<System.Guid, Set<DataColumnSignature>> dataTableColumnContextSignatures = new Dictionary<System.Guid, Set<DataColumnSignature>>();

		private readonly Dictionary<System.Guid, DataTableContextItem> dataTableContexts = new Dictionary<System.Guid, DataTableContextItem>();
		private readonly Dictionary<System.Guid, Dictionary<DataColumnSignature, DataColumnSignature>> matchingColumns = new Dictionary<System.Guid, Dictionary<DataColumnSignature, DataColumnSignature>>();
		private readonly Dictionary<System.Guid, HashSet<DataColumnSignature>> nonMatchingLeftColumns = new Dictionary<System.Guid, HashSet<DataColumnSignature>>();
		private readonly Dictionary<System.Guid, HashSet<DataColumnSignature>> nonMatchingRightColumns = new Dictionary<System.Guid, HashSet<DataColumnSignature>>();
	}

}
