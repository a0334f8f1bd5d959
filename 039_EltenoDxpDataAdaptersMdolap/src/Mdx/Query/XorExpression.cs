namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Represents an instance of a 'X XOR Y' literal, e.g. '([Age] &gt; 35) XOR ([Chocolat] &lt; 56)'
	/// </summary>
	/// <seealso cref="BinaryExpression" />
	internal class XorExpression : BinaryExpression
	{
		public const string Operator = "XOR";

		/// <summary>
		/// Initializes a new instance of the <see cref="XorExpression"/> class.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		public XorExpression(Expression left, Expression right) : base(left, Operator, right)
		{
		}

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			var node = LexicalCompareTypeWith(right);
			if (node != 0) { return node; }

			return StructuralCompareTo((XorExpression)right);
		}

		/// <summary>
		/// Operands are compared by position, so X XOR Y and Y XOR X are different trees even
		/// though they mean the same.
		/// </summary>
		private int StructuralCompareTo(XorExpression right) { return StructuralCompareSubExpressions(right); }
	}
}
