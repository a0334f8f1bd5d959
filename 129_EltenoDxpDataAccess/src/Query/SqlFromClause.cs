/*
 * Wraps the single table reference of a FROM clause and refuses a SELECT table reference, which
 * the constructor's message limits to subqueries. Comparison orders by node type, then delegates
 * to the table reference.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a FROM clause, in a SELECT statement.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlFromClause : SqlTreeNode
	{
		internal SqlFromClause(SqlTableReference tableReference)
		{
			// Throws ArgumentException only for a SqlSelectTableReference; any other reference,
			// including null, is stored without a check.
			if (tableReference is SqlSelectTableReference)
			{
				throw new ArgumentException("SELECT ... FROM ... is only allowed as a subquery");
			}

			TableReference = tableReference;
		}

		/// <summary>
		/// The table reference.
		/// </summary>
		public SqlTableReference TableReference { get; }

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

			return StructuralCompareToImpl((SqlFromClause)right);
		}

		private int StructuralCompareToImpl(SqlFromClause right)
		{
			return TableReference.StructuralCompareTo(right.TableReference);
		}
	}
}
