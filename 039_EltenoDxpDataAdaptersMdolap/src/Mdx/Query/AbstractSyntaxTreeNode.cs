using System;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Abstract base class for nodes in the abstract syntax tree of a query.
	/// </summary>
	[SuppressMessage("Gendarme.Rules.Naming", "UseCorrectSuffixRule",
		Justification = "The class was generated from a grammar")]
	internal abstract class AbstractSyntaxTreeNode
	{
		#region [ Constructors ]

		protected AbstractSyntaxTreeNode()
		{
		}

		#endregion

		/// <summary>
		/// Accepts a visitor and call the relevant visitor method.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(QueryVisitor visitor)
		{
			AcceptCore(visitor);
		}

		/// <summary>
		/// Accepts a visitor and call the relevant visitor method.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		protected abstract void AcceptCore(QueryVisitor visitor);

		/// <summary>
		/// Compares two expressions by type and then by value.
		/// </summary>
		/// <param name="right"> The right. </param>
		/// <returns>
		/// -1 if the left AbstractSyntaxTreeNode is less than the right expression,
		/// 1 if the left AbstractSyntaxTreeNode is greater than the right expression and
		/// 0 if the the Expressions are the same.
		/// </returns>
		public int CompareTo(AbstractSyntaxTreeNode right)
		{
			// Plain ordering with no special rank for set definitions.
			return StructuralCompareToCore(right);
		}

		/// <summary>
		/// Compares an expression with another.
		/// A SetDefinitionExpression is ordered before all other expressions.
		/// </summary>
		/// <param name="right"> The right. </param>
		/// <returns>
		/// -1 if the left AbstractSyntaxTreeNode is less than the right expression,
		/// 1 if the left AbstractSyntaxTreeNode is greater than the right expression and
		/// 0 if the the Expressions are the same.
		/// </returns>
		public int StructuralCompareTo(AbstractSyntaxTreeNode right)
		{
			// Set definitions sort before every other node; two set definitions fall through to
			// the structural compare.
			Type setDefinitionType = typeof(SetDefinitionExpression);
			if (this.GetType() == setDefinitionType)
			{
				if (right.GetType() != setDefinitionType)
				{
					return -1;
				}
			}
			else if (right.GetType() == setDefinitionType)
			{
				return 1;
			}
			return StructuralCompareToCore(right);
		}

		/// <summary>
		/// Compares the Implementations of right- and left expression.
		/// Orders on Implementation type if the types differ and if the type is the same the structural compare is used.
		/// </summary>
		/// <param name="right">The right.</param>
		/// <returns>
		/// -1 if the left AbstractSyntaxTreeNode is less than the right expression,
		/// 1 if the left AbstractSyntaxTreeNode is greater than the right expression and
		/// 0 if the the Expressions are the same.
		/// </returns>
		protected abstract int StructuralCompareToCore(AbstractSyntaxTreeNode right);

		/// <summary>
		/// Compares the types of left side and right side expression alphabetically.
		/// </summary>
		/// <param name="right">The right expression that should be compared to</param>
		/// <returns>
		/// -1 if the left AbstractSyntaxTreeNode is less than the right expression,
		/// 1 if the left AbstractSyntaxTreeNode is greater than the right expression and
		/// 0 if the the Expressions are of the same type
		/// </returns>
		protected int LexicalCompareTypeWith(AbstractSyntaxTreeNode right)
		{
			// Ordinal comparison keeps the order stable across cultures.
			return string.CompareOrdinal(this.GetType().FullName, right.GetType().FullName);
		}
	}
}
