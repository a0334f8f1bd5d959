/*
 * A named aggregation call node of the query tree that stores a function name and its argument
 * list. It dispatches to the visitor's AggregationFunctionCall overload and orders itself against
 * other nodes by node type first, then by name, then by arguments.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the AggregationFunctionCall in the grammar.
	/// </summary>
	internal class AggregationFunctionCall : Expression
	{
		#region [ Constructors ]

		public AggregationFunctionCall(string name, IList<Expression> parameters)
		{
			this.Name = name;
			// A null argument list becomes an empty one, so later comparisons always have a list
			// to walk.
			this.Parameters = parameters ?? new List<Expression>();
		}

		#endregion

		#region [ Methods ]

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
		                                                 "CA1062:ValidateArgumentsOfPublicMethods",
		                                                 MessageId = "0",
		                                                 Justification="visitor is validated in the caller")]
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
			return StructuralCompareTo((AggregationFunctionCall)right);
		}

		private int StructuralCompareTo(AggregationFunctionCall right)
		{
			// Ordinal order decides first: "Avg" sorts before "Sum" because 'A' precedes 'S', and
			// the argument lists are then never compared.
			int nameComparison = string.CompareOrdinal(this.Name, right.Name);
			if (nameComparison == 0)
			{
				return MdxCommons.StructuralCompareTo(this.Parameters, right.Parameters);
			}
			return nameComparison;
		}

		#endregion

		#region [ Properties ]

		public string Name { get; private set; }

		public IList<Expression> Parameters { get; private set; }

		#endregion
	}
}
