/*
 * Holds one sort key for a query, made of an alias and a direction, and turns it into an ORDER BY
 * fragment.
 */
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data.Visuals {
	internal class OrderBySpecification {
		private readonly SortOrder sortOrder;
		private readonly string alias;

		public OrderBySpecification(SortOrder sortOrder, string alias) {
			this.sortOrder = sortOrder;
			this.alias = alias;
		}

		/// <summary>
		/// Escapes the alias, then adds "ASC" for Ascending. Any other SortOrder gives "DESC".
		/// </summary>
		public string GetQueryString() {
			var escapedAlias = ExpressionUtilities.EscapeIdentifier(alias);
			var sortDirection = sortOrder == SortOrder.Ascending ? "ASC" : "DESC";
			return $"{escapedAlias} {sortDirection}";
		}
	}
}
