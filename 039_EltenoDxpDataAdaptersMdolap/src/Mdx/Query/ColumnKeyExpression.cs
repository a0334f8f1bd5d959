using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the ColumnKeyExpression in the grammar.
	/// </summary>
	internal class ColumnKeyExpression : ColumnFunction
	{
		#region [ Constructors ]

		public ColumnKeyExpression(DxpColumnIdentifier columnReference)
			: base(columnReference)
		{
		}

		#endregion

		#region [ Methods ]

		/// <summary>
		/// Accepts the query visitor on the tree.
		/// </summary>
		/// <param name="visitor">The query visitor to accept.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage
			("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			 MessageId = "0", Justification = "see above")]
		protected override void AcceptCore(QueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			int lexicalResult = this.LexicalCompareTypeWith(right);
			if (lexicalResult != 0)
			{
				return lexicalResult;
			}

			return StructuralCompareTo((ColumnKeyExpression)right);
		}

		private int StructuralCompareTo(ColumnKeyExpression right)
		{
			// The cast routes to the base StructuralCompareTo, so set-definition ranking applies.
			return ((AbstractSyntaxTreeNode)this.ColumnReference).StructuralCompareTo(right.ColumnReference);
		}

		#endregion
	}
}
