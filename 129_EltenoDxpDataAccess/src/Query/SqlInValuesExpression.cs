/*
 * Models a [NOT] IN test against an explicit value list, where a null list becomes an empty array;
 * the left operand and NOT flag come from the SqlInOperator base. Nodes compare by type, base
 * expression fields, left operand, NOT flag, list length and then each value in order.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents the left IN (right) operation, where the right operand is an explicit list of values.
	/// </summary>
	[DataAccessApi]
	public class SqlInValuesExpression : SqlInOperator
	{
		internal SqlInValuesExpression(SqlExpression left, IList<SqlExpression> right, bool negated, DataValueType expectedType)
			: base(left, negated, expectedType)
		{
			Right = right ?? new SqlExpression[0];
		}

		/// <summary>
		/// The right hand side operands.
		/// </summary>
		public IList<SqlExpression> Right { get; }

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

			return StructuralCompareToImpl((SqlInValuesExpression)right);
		}

		private int StructuralCompareToImpl(SqlInValuesExpression right)
		{
			var res = BaseStructuralCompareExpressions(right);
			if (res != 0)
			{
				return res;
			}

			res = Left.StructuralCompareTo(right.Left);
			if (res != 0)
			{
				return res;
			}

			res = Negated.CompareTo(right.Negated);
			if (res != 0)
			{
				return res;
			}

			// For IN (1, 2) against IN (1, 2, 3) the length difference of -1 decides. With equal
			// lengths the enumerators run in step and the first unequal value decides.
			res = Right.Count - right.Right.Count;
			if (res != 0)
			{
				return res;
			}

			var thisIter = Right.GetEnumerator();
			var rightIter = right.Right.GetEnumerator();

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
