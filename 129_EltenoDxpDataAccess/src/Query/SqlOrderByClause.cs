/*
 * Holds the sort specifications of an ORDER BY clause in a read-only copy of the caller's list and
 * rejects a null list. Comparison orders by node type, number of specifications, then each
 * specification in order, so list order matters.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a ORDER BY clause, in a SELECT statement.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlOrderByClause : SqlTreeNode
	{
		internal SqlOrderByClause(IList<SqlOrderBySpecification> orderedColumns)
		{
			Robustness.ValidateArgumentNotNull("orderedColumns", orderedColumns);

			OrderedColumns = new List<SqlOrderBySpecification>(orderedColumns).AsReadOnly();
		}

		/// <summary>
		/// The ordered columns.
		/// </summary>
		public IList<SqlOrderBySpecification> OrderedColumns { get; }

		/// <inheritdoc/>
		protected override void AcceptCore(SqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <inheritdoc/>
		protected override int StructuralCompareToCore(SqlTreeNode right)
		{
			var res = LexicalCompareTypeWith(right);
			if (res != 0)
			{
				return res;
			}

			return StructuralCompareToImpl((SqlOrderByClause)right);
		}

		private int StructuralCompareToImpl(SqlOrderByClause right)
		{
			// Sorting on (x asc) against (x asc, y desc) gives -1 from the count alone. With equal
			// counts both lists are walked in step and the first nonzero specification comparison
			// is returned.
			var res = OrderedColumns.Count - right.OrderedColumns.Count;
			if (res != 0)
			{
				return res;
			}

			var thisIter = OrderedColumns.GetEnumerator();
			var rightIter = right.OrderedColumns.GetEnumerator();

			while (thisIter.MoveNext())
			{
				rightIter.MoveNext();

				res = thisIter.Current.StructuralCompareTo(rightIter.Current);
				if (res != 0)
				{
					return res;
				}
			}

			return 0;
		}
	}
}
