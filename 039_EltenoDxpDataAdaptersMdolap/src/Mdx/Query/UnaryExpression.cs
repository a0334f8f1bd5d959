namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Describes an expression with one child
	/// </summary>
	/// <seealso cref="Expression" />
	internal abstract class UnaryExpression : Expression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnaryExpression"/> class.
		/// </summary>
		/// <param name="operatorImage">The operator image.</param>
		/// <param name="expression">The expression.</param>
		protected UnaryExpression(string operatorImage, Expression expression)
		{
			OperatorImage = operatorImage;
			Expression = expression;
		}

		/// <summary>
		/// The operator text that goes before the operand, for example "-" for unary minus.
		/// </summary>
		public string OperatorImage { get; private set; }
		public Expression Expression { get; private set; }
	}
}
