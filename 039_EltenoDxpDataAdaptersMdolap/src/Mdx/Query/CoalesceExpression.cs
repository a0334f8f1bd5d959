/*
 * A COALESCE node holding a list of value expressions. It dispatches to the visitor's Coalesce
 * overload and orders itself against other nodes by node type first and then by its value list.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the CoalesceExpression in the grammar.
	/// </summary>
	internal class CoalesceExpression : Expression
	{
		#region [ Constructors ]

		/// <summary>
		/// Creates a new CoalesceExpression instance.
		/// </summary>
		/// <param name="valueExpressions">The value expressions.</param>
		public CoalesceExpression(IList<Expression> valueExpressions)
		{
			// The list is stored as passed; unlike AggregationFunctionCall, a null list is not
			// replaced by an empty one.
			this.Parameters = valueExpressions;
		}

		#endregion

		#region [ Methods ]

		[System.Diagnostics.CodeAnalysis.SuppressMessage
			("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			 MessageId = "0", Justification = "Validated in the calling methods")]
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

			// Only reached when both full type names are equal, so the cast targets a
			// CoalesceExpression.
			return StructuralCompareTo((CoalesceExpression)right);
		}

		private int StructuralCompareTo(CoalesceExpression right)
		{
			// Two coalesce nodes of equal type are ordered solely by their value lists, through
			// MdxCommons.
			return MdxCommons.StructuralCompareTo(Parameters, right.Parameters);
		}

		#endregion

		#region [ Properties ]

		/// <summary>
		/// Gets the parameters.
		/// </summary>
		/// <value>The parameters.</value>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.Smells",
		                                                 "AvoidLackOfCohesionOfMethodsRule",
		                                                 Justification="Validated Because the class implements something determined by an external specification.")]
		public IList<Expression> Parameters
		{
			get;
			private set;
		}

		#endregion
	}
}
