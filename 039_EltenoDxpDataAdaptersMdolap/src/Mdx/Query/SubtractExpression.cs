namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Represents an instance of a subtract expression literal, e.g. '[Age] - 25'
	/// </summary>
	/// <seealso cref="BinaryExpression" />
	internal class SubtractExpression : BinaryExpression
	{
		/// <summary>
		/// Passed to the base class as the operator image.
		/// </summary>
		public const string Operator = "-";

		/// <summary>
		/// Initializes a new instance of the <see cref="SubtractExpression"/> class.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		public SubtractExpression(Expression left, Expression right)
			: base(left, Operator, right)
		{}

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			var node = LexicalCompareTypeWith(right);
			if (node != 0) { return node; }

			return StructuralCompareTo((SubtractExpression)right);
		}

		/// <summary>
		/// Both operands are compared in order; a - b and b - a are different trees.
		/// </summary>
		private int StructuralCompareTo(SubtractExpression right) { return StructuralCompareSubExpressions(right); }
	}
}
