/*
 * Holds one condition and result pair, as used in the when clauses of a simple case expression,
 * and orders it against other nodes first by node type, then by condition, then by result.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	internal class WhenClause : Expression
	{
		public WhenClause(Expression condition, Expression result)
		{
			Condition = condition;
			Result = result;
		}

		public Expression Condition { get; private set; }
		public Expression Result { get; private set; }

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			var node = LexicalCompareTypeWith(right);
			if (node != 0) { return node; }

			return StructuralCompareTo((WhenClause)right);
		}

		private int StructuralCompareTo(WhenClause right)
		{
			var node = Condition.StructuralCompareTo(right.Condition);
			// The results are compared only when the conditions tie, so a differing condition
			// decides the order even if the results match.
			return node != 0 ? node : Result.StructuralCompareTo(right.Result);
		}
	}
}
