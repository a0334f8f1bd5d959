using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Represents a simple case expression.
	/// </summary>
	internal class SimpleCaseExpression : Expression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleCaseExpression"/> class.
		/// </summary>
		/// <param name="condition">The condition.</param>
		/// <param name="whenClauses">The when clauses.</param>
		/// <param name="elseClause">The else clause.</param>
		public SimpleCaseExpression(Expression condition, IList<WhenClause> whenClauses, Expression elseClause)
		{
			// Condition, when clauses and else clause are stored as given; only ElseClause is
			// treated as optional when comparing.
			Condition = condition;
			WhenClauses = whenClauses;
			ElseClause = elseClause;
		}

		/// <summary>
		/// Gets the condition.
		/// </summary>
		public Expression Condition { get; private set; }

		/// <summary>
		/// Gets the when clauses.
		/// </summary>
		public IList<WhenClause> WhenClauses { get; private set; }

		/// <summary>
		/// Gets the else clause.
		/// </summary>
		public Expression ElseClause { get; private set; }

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			var node = LexicalCompareTypeWith(right);
			if (node != 0) { return node; }

			return StructuralCompareTo((SimpleCaseExpression)right);
		}

		private int StructuralCompareTo(SimpleCaseExpression right)
		{
			// Compares in a fixed order: condition, then when clauses, then else clause; the first
			// difference decides.
			var node = Condition.StructuralCompareTo(right.Condition);
			if (node != 0) { return node; }

			node = MdxCommons.StructuralCompareTo(WhenClauses, right.WhenClauses);
			if (node != 0) { return node; }

			// A missing else clause sorts before a present one, and two missing else clauses are
			// equal.
			if (ReferenceEquals(ElseClause, null))
			{
				return ReferenceEquals(right.ElseClause, null) ? 0 : -1;
			}
			return ReferenceEquals(right.ElseClause, null) ? 1 : ElseClause.StructuralCompareTo(right.ElseClause);
		}
	}
}
