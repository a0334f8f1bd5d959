/*
 * Models a [NOT] LIKE test made of a match expression, a pattern and an optional escape
 * expression, none of which is checked on construction. Structural comparison orders by node type,
 * base expression fields, match expression, NOT flag, pattern and finally escape expression.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a [NOT] LIKE operator.
	/// </summary>
	[DataAccessApi]
	public class SqlLikeExpression : SqlExpression
	{
		internal SqlLikeExpression(SqlExpression expression, SqlExpression pattern, SqlExpression escapeCharacter, bool negated, DataValueType expectedType)
			: base(expectedType)
		{
			MatchExpression = expression;
			Pattern = pattern;
			EscapeCharacter = escapeCharacter;
			Negated = negated;
		}

		/// <summary>
		/// The match expression.
		/// </summary>
		public SqlExpression MatchExpression { get; }

		/// <summary>
		/// The pattern.
		/// </summary>
		public SqlExpression Pattern { get; }

		/// <summary>
		/// The escape character. Can be null.
		/// </summary>
		public SqlExpression EscapeCharacter { get; }

		/// <summary>
		/// A value indicating whether NOT would be emitted before LIKE.
		/// </summary>
		public bool Negated { get; }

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

			return StructuralCompareToImpl((SqlLikeExpression)right);
		}

		private int StructuralCompareToImpl(SqlLikeExpression right)
		{
			var res = BaseStructuralCompareExpressions(right);
			if (res != 0)
			{
				return res;
			}

			res = MatchExpression.StructuralCompareTo(right.MatchExpression);
			if (res != 0)
			{
				return res;
			}

			// The NOT flag is compared before the pattern, so LIKE sorts before NOT LIKE whatever
			// their patterns are.
			res = Negated.CompareTo(right.Negated);
			if (res != 0)
			{
				return res;
			}

			res = Pattern.StructuralCompareTo(right.Pattern);
			if (res != 0)
			{
				return res;
			}

			// A missing escape sorts before a present one: for two otherwise equal nodes, only the
			// left lacking an escape gives -1, only the right lacking it gives 1, and both lacking
			// it gives 0.
			if (EscapeCharacter == null)
			{
				return right.EscapeCharacter == null ? 0 : -1;
			}
			else if (right.EscapeCharacter == null)
			{
				return 1;
			}
			else
			{
				return EscapeCharacter.StructuralCompareTo(right.EscapeCharacter);
			}
		}
	}
}
