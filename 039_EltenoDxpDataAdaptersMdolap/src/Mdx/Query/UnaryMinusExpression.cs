namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Inverts negative to positive, and vise versa
	/// </summary>
	/// <seealso cref="UnaryExpression" />
	internal class UnaryMinusExpression : UnaryExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnaryMinusExpression"/> class.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public UnaryMinusExpression(Expression expression)
			: base("-", expression)
		{}

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			var node = LexicalCompareTypeWith(right);
			if (node != 0) { return node; }

			return StructuralCompareTo((UnaryMinusExpression)right);
		}

		/// <summary>
		/// Only the operand is compared; the type check above has already matched the operator.
		/// </summary>
		private int StructuralCompareTo(UnaryMinusExpression right) { return Expression.StructuralCompareTo(right.Expression); }
	}
}
