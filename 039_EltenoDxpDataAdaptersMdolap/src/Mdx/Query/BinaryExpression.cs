namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the BinaryExpression in the grammar.
	/// </summary>
	internal abstract class BinaryExpression : Expression
	{
		#region [ Constructors ]

		protected BinaryExpression(Expression left, string operatorImage, Expression right)
		{
			this.Left = left;
			this.OperatorImage = operatorImage;
			this.Right = right;
		}

		#endregion

		#region [ Properties ]

		/// <summary>
		/// Gets the operator image.
		/// </summary>
		public string OperatorImage
		{
			get;
			private set;
		}

		public Expression Left
		{
			get;
			private set;
		}

		public Expression Right
		{
			get;
			private set;
		}

		#endregion

		#region [ Methods ]

		/// <summary>
		/// Compares the sub expressions (left,right).
		/// </summary>
		/// <param name="right">The right.</param>
		/// <returns>
		/// -1 if the left Expressions is less than the right expression,
		/// 1 if the left Expressions is greater than the right expression and
		/// 0 if the the Expressions are the same.
		/// </returns>
		protected int StructuralCompareSubExpressions(BinaryExpression right)
		{
			int leftResult = Left.StructuralCompareTo(right.Left);
			// Left operand decides; Right is compared only on a tie.
			return leftResult == 0 ? Right.StructuralCompareTo(right.Right) : leftResult;
		}

		#endregion
	}
}
