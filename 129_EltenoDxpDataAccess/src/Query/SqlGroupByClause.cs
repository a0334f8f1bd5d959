/*
 * Holds the column references of a GROUP BY clause in a read-only copy of the caller's list, so
 * later changes to that list do not reach the node. Comparison orders by node type, then column
 * count, then column by column.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a GROUP BY clause, in a SELECT statement.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlGroupByClause : SqlTreeNode
	{
		internal SqlGroupByClause(IList<SqlColumnReference> columns)
		{
			Robustness.ValidateArgumentNotNull("columns", columns);

			Columns = new List<SqlColumnReference>(columns).AsReadOnly();
		}

		/// <summary>
		/// The referenced columns.
		/// </summary>
		public IList<SqlColumnReference> Columns { get; }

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

			return StructuralCompareToImpl((SqlGroupByClause)right);
		}

		private int StructuralCompareToImpl(SqlGroupByClause right)
		{
			// A shorter list sorts first, so 2 columns against 3 gives -1 before any column is
			// looked at. With equal counts the first differing column decides, and equal lists
			// give 0.
			var res = Columns.Count - right.Columns.Count;
			if (res != 0)
			{
				return res;
			}

			var thisIter = Columns.GetEnumerator();
			var rightIter = right.Columns.GetEnumerator();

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
