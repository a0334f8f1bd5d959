using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors {

	/// <summary>
	/// Collects column names used in the predicate.
	/// </summary>
	[DataAccessApi]
	public sealed class CollectColumnNamesVisitor : SqlQueryWalker {
		/// <summary>
		/// A sorted set removes duplicate names and returns them in order.
		/// </summary>
		private readonly SortedSet<string> columnNames = new SortedSet<string>();

		private CollectColumnNamesVisitor() {
		}

		/// <summary>
		/// Collects used column names from the given node.
		/// </summary>
		/// <param name="node">The node.</param>
		public static SortedSet<string> Collect<T>(T node) where T : SqlTreeNode {
			// A fresh instance per call keeps collected names from leaking between calls.
			var collectVisitor = new CollectColumnNamesVisitor();
			node.Accept(collectVisitor);
			return collectVisitor.columnNames;
		}

		public override void Visit(SqlColumnName columnName) {
			columnNames.Add(columnName.ColumnName);
		}
	}
}
