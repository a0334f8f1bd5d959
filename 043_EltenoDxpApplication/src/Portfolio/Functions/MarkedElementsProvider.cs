/*
 * Yields one portfolio element per identifier value in the rows a marking selects. For in-memory
 * tables it reads the identifier column through a row cursor, and for external tables it sends a
 * query to the data source. Elements is an iterator, so nothing is read until it is enumerated,
 * and the disposables built for the filter live until enumeration ends or the enumerator is
 * disposed.
 */
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Portfolio.Functions {
	[DoNotUseOutsideAssembly]
	internal class MarkedElementsProvider : IPortfolioElementProvider {
		private readonly DataColumn idColumn;
		private readonly DataMarkingSelection marking;

		public MarkedElementsProvider(DataColumn idColumn, DataMarkingSelection marking) {
			this.idColumn = idColumn;
			this.marking = marking;
		}

		public IEnumerable<PortfolioElement> Elements {
			get {
				DataTable table = idColumn.Context.GetAncestor<DataTable>();
				// In-memory path: the cursor gives the formatted identifier text of every marked
				// row, so a name shared by several rows is yielded once per row;
				// CreateListFromMarked drops such repeats.
				if (!table.IsExternal) {
					using (DisposableCollection toDispose = new DisposableCollection()) {
						DataRowCursorBuilder builder = new DataRowCursorBuilder(table);
						ExpressionCursor<string> cursor = builder.CreateFormatted(idColumn);
						builder.Where(marking, table, toDispose);
						using (DataRowCursor2 rowCursor = builder.Build()) {
							// The formatted-value cursor follows the built row cursor, so its
							// CurrentValue is read only after each successful MoveNext.
							while (rowCursor.MoveNext()) {
								PortfolioElement element = new PortfolioElement(cursor.CurrentValue);
								yield return element;
							}
						}
					}
				} else {
					Selection sel = marking.GetSelection2(table);
					// An invalid selection yields nothing, and a selection based on row indexes
					// also yields nothing on this path.
					if (sel.IsValid) {
						if (sel.IsRowIndexBased()) {
							yield break;
						}
						using (DisposableCollection toDispose = new DisposableCollection()) {
							string whereClause = sel.GetWhereQuery(table, toDispose);

							StringBuilder queryBuilder = new StringBuilder();

							queryBuilder.Append("SELECT ");

							// Values are made unique by the source, with DISTINCT when the backend
							// supports it and otherwise a GROUP BY on the same column. For a
							// column Id on table T the text reads SELECT DISTINCT <escaped Id> AS
							// <escaped Id> FROM T WHERE <marking condition>.
							bool backendSupportsDistinct = table.Capabilites.SupportsSelectDistinct;
							if (backendSupportsDistinct) {
								queryBuilder.Append("DISTINCT ");
							}

							string riColEscaped = ExpressionUtilities.EscapeQualifiedName(idColumn.QualifiedName);
							queryBuilder.Append(riColEscaped);
							queryBuilder.AppendFormat(" AS {0} FROM {1} ", ExpressionUtilities.EscapeIdentifier(idColumn.Name), table.NameEscapedForExpression);
							queryBuilder.Append("WHERE ");
							queryBuilder.Append(whereClause);
							if (!backendSupportsDistinct) {
								// Do a "group by" instead of distinct
								queryBuilder.Append(" GROUP BY ");
								queryBuilder.Append(riColEscaped);
							}

							var queryResult = ExternalQueryExecutionUtilities.CalculateSingleColumnValues(queryBuilder.ToString(), table, "Calculating elements in marking for Lists");

							foreach (DataValue dataValue in queryResult) {
								// Raw values go through the column's formatter so the names are
								// text, like the formatted values of the in-memory path.
								string stringValue = idColumn.Properties.Formatter.Format(dataValue.ValidValue);
								PortfolioElement element = new PortfolioElement(stringValue);
								yield return element;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Answers from the marking alone, without the row scan or query that Elements runs.
		/// </summary>
		public bool MayHaveElements {
			get {
				DataTable table = idColumn.Context.GetAncestor<DataTable>();
				return marking.MayHaveValidSelection(table);
			}
		}
	}
}
