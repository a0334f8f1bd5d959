using System;
using System.Text;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// A parsed node representing a search comparison operator.
	/// </summary>
	[NotPersisted]
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedSearchComparisonOperator : ParsedSelectItem
	{
		private readonly string op;
		private readonly ParsedSelectItem first;
		private readonly ParsedSelectItem second;

		/// <summary>
		/// Creates an instance of ParsedSearchComparisonOperator.
		/// </summary>
		/// <param name="op">The operator.</param>
		/// <param name="first">The first parameter.</param>
		/// <param name="second">The second parameter.</param>
		/// <param name="alias">The alias node for this node, or null if the node has no alias.</param>
		/// <param name="layout">The Selection Items' layout</param>
		public ParsedSearchComparisonOperator(string op, ParsedSelectItem first, ParsedSelectItem second, ParsedAlias alias = null, ASTLayoutInformation layout = null)
			: base(alias, layout, 1 + Math.Max(first.Height, second.Height))
		{
			// The operator text is stored and printed verbatim, so an empty string would leave the
			// two operands glued together.
			Robustness.ValidateArgumentNotNullOrEmptyString("op", op);
			Robustness.ValidateArgumentNotNull("first", first);
			Robustness.ValidateArgumentNotNull("second", second);

			this.op = op;
			this.first = first;
			this.second = second;
		}

		/// <summary>
		/// Gets the comparison operator.
		/// </summary>
		public string Operator
		{
			get { return op; }
		}

		/// <summary>
		/// Gets the first expression.
		/// </summary>
		public ParsedSelectItem First
		{
			get { return first; }
		}

		/// <summary>
		/// Gets the second expression.
		/// </summary>
		public ParsedSelectItem Second
		{
			get { return second; }
		}

		/// <inheritdoc />
		public override bool Composite
		{
			get { return true; }
		}

		/// <inheritdoc />
		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var psco = obj as ParsedSearchComparisonOperator;
			if (psco == null)
				return false;

			// The operator is compared ordinally, so "<>" and "!=" make different nodes even if
			// they mean the same. Alias and layout take no part in equality.
			return psco.op.EqualsOrdinal(op) && psco.first.Equals(first) && psco.second.Equals(second);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// This must mix the same three fields that Equals compares, in the same order, so
			// equal nodes always hash alike.
			return ((23 * 37 + op.GetHashCodeOrdinal()) * 37 + first.GetHashCode()) * 37 + second.GetHashCode();
		}

		/// <inheritdoc />
		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// A composite operand is wrapped in parentheses so the printed text parses back to the
			// same grouping; a leaf is printed bare.
			if (first.Composite)
				resultStringBuilder.Append('(');
			First.PrettyPrint(context, resultStringBuilder);
			if (first.Composite)
				resultStringBuilder.Append(')');
			// Any line breaks recorded before the operator are restored here, so the original
			// layout survives a round trip.
			AddLineBreaks(context, resultStringBuilder);
			resultStringBuilder.Append(Operator);
			if (second.Composite)
				resultStringBuilder.Append('(');
			Second.PrettyPrint(context, resultStringBuilder);
			if (second.Composite)
				resultStringBuilder.Append(')');
		}

		/// <inheritdoc />
		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc />
		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
