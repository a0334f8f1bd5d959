using System.Collections.Generic;

using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
	/// <summary>
	/// A syntax tree visitor that finds selection objects.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SelectionFinder : ParsedSqlAstVisitor {
		/// <summary>
		/// Points at either the inside or the outside set, depending on whether a where clause is
		/// being visited.
		/// </summary>
		HashSet<string> currentSet;
		HashSet<TableSelection> currentTableSelectionsSet;

		HashSet<string> selectionsOutsideWhereClauses = new HashSet<string>();
		HashSet<string> selectionsInsideWhereClauses = new HashSet<string>();

		HashSet<TableSelection> tableInsideSelections = new HashSet<TableSelection>();
		HashSet<TableSelection> tableOutsideSelections = new HashSet<TableSelection>();

		/// <summary>
		/// Creates a new instance of this visitor.
		/// </summary>
		public SelectionFinder() {
			currentSet = selectionsOutsideWhereClauses;
			currentTableSelectionsSet = tableOutsideSelections;
		}

		/// <summary>
		/// Gets the selection objects found in the visit that are outside where clauses.
		/// </summary>
		public HashSet<TableSelection> TableSelectionsOutsideWhereClauses {
			get {
				return tableOutsideSelections;
			}
		}

		/// <summary>
		/// Gets the selection objects found in the visit that are inside where clauses.
		/// </summary>
		public HashSet<TableSelection> TableSelectionsInsideWhereClauses {
			get {
				return tableInsideSelections;
			}
		}

		/// <summary>
		/// Returns a new set on each call, so changes to it do not affect the finder.
		/// </summary>
		public HashSet<TableSelection> TableSelections {
			get {
				HashSet<TableSelection> set = new HashSet<TableSelection>(tableInsideSelections);
				set.AddRange(tableOutsideSelections);
				return set;
			}
		}

		/// <summary>
		/// Override of the method that visits/handles selection objects.
		/// </summary>
		/// <param name="selectionObject">The selection object to Visit</param>
		public override void Visit(ParsedSelectionObject selectionObject) {
			currentSet.Add(selectionObject.Name);
			currentTableSelectionsSet.Add(new TableSelection(selectionObject.Name, selectionObject.TableName));
		}
		/// <summary>
		/// Override of the method that visits/handles where clauses.
		/// </summary>
		/// <param name="whereClause">The where clause to Visit</param>
		public override void Visit(ParsedWhereClause whereClause) {
			// Selections below this point are counted as inside a where clause; the outside sets
			// are restored afterwards.
			currentSet = selectionsInsideWhereClauses;
			currentTableSelectionsSet = tableInsideSelections;
			base.Visit(whereClause);
			currentSet = selectionsOutsideWhereClauses;
			currentTableSelectionsSet = tableOutsideSelections;
		}
	}
}
