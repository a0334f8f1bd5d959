/*
 * Serves a searchable, paged list of one data table's columns and tracks which column is selected.
 * Listed columns must be visible and pass an optional caller predicate; a map from column Id to
 * position in that filtered list is built in the constructor and rebuilt on each model update, so
 * each column sent to the client carries its index. The client searches to learn the match count,
 * then fetches slices of matches; selecting a column by name updates the selection and calls the
 * owner's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.Typed;

namespace Elteno.Dxp.Web.Data {

	internal sealed class ColumnSelectorWebView : TypedWebView<DataTable, ColumnSelectorInitArgs> {
		private readonly Action onChanged;

		private readonly Func<DataColumn, bool> inclusionPredicate;

		private DocumentNodeHandle<DataColumn> selectedColumnHandle;
		private IReadOnlyDictionary<Guid,int> columnIndexMap;

		public ColumnSelectorWebView(
			DataTable model,
			DataColumn selectedColumn,
			Action onChanged = null,
			Func<DataColumn, bool> inclusionPredicate = null ) : base(model, false) {

			this.onChanged = onChanged;
			// Visibility is always required; the caller's predicate can only narrow the list
			// further.
			this.inclusionPredicate = dataColumn => dataColumn.Visible && (inclusionPredicate == null || inclusionPredicate(dataColumn));
			selectedColumnHandle = new DocumentNodeHandle<DataColumn>(selectedColumn);

			var identifierMappings = new Dictionary<Guid,int>();
			var matchingColumns = model.Columns.Where(this.inclusionPredicate).ToArray();
			// The index is the position among all listed columns, not among search results.
			// Example: listed columns X, Y, Z map to 0, 1, 2, and a search matching only Z still
			// reports 2.
			for ( int index = 0; index < matchingColumns.Length; index++ ) {
				identifierMappings.Add(matchingColumns[index].Id, index);
			}
			this.columnIndexMap = identifierMappings;
		}

		public override string InitializationFunction => null;

		// A table without a listed column leaves no selection; the client then gets a null
		// selectedColumn.
		public override ColumnSelectorInitArgs InitializationArg =>
			new ColumnSelectorInitArgs(base.Id, SelectedColumn == null ? null : ToColumnSpecification(SelectedColumn));

		public DataColumn SelectedColumn => selectedColumnHandle.Node;

		[Read, Synchronized]
		public Slice GetSlice(RemoteSearchHandle searchHandle, int startIndex, int count) {
			// Skip and Take page through the search matches; a startIndex past the end yields an
			// empty slice.
			var items = GetMatchingColumns(searchHandle.SearchPattern)
				.Skip(startIndex)
				.Take(count)
				.Select(ToColumnSpecification)
				.ToArray();
			return new Slice() {Items = items};
		}

		[Read, Synchronized]
		public RemoteSearchHandle Search(string searchPattern) {
			return new RemoteSearchHandle {
				SearchPattern = searchPattern,
				Count = GetMatchingColumns(searchPattern).Count(),
			};
		}

		[Modify]
		public void SelectColumn(string columnName) {
			// An unknown name keeps the previous selection, but onChanged still fires.
			if (Model.Columns.Contains(columnName)) {
				selectedColumnHandle = new DocumentNodeHandle<DataColumn>(Model.Columns[columnName]);
			}
			onChanged?.Invoke();
		}

		/// <summary>
		/// Called when the model is changed.
		/// </summary>
		/// <param name="isStreaming"></param>
		protected override void OnUpdateRequired(bool isStreaming) {
			// Rebuilt so indexes follow columns being added, removed or hidden.
			var identifierMappings = new Dictionary<Guid,int>();
			var matchingColumns = Model.Columns.Where(inclusionPredicate).ToArray();
			for ( int index = 0; index < matchingColumns.Length; index++ ) {
				identifierMappings.Add(matchingColumns[index].Id, index);
			}
			columnIndexMap = identifierMappings;
		}

		private ColumnSpecification ToColumnSpecification(DataColumn dataColumn) {
			// A column missing from the map, such as a hidden selected column, gets index 0
			// because TryGetValue leaves the default.
			columnIndexMap.TryGetValue(dataColumn.Id, out int index);
			return new ColumnSpecification(
				dataColumn.Name,
				index);
		}

		private IEnumerable<DataColumn> GetMatchingColumns(string searchPattern) {
			return Model.Columns.FindAll(searchPattern).Where(inclusionPredicate);
		}

		public sealed class Slice {
			public ColumnSpecification[] Items { get; set; }
		}
	}
}
