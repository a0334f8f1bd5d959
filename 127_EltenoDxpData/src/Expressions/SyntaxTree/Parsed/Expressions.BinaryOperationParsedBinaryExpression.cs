/*
 * Represents a parsed binary operation as an immutable tree node holding an operator symbol and
 * two operand nodes, and prints it back as expression text. A static precedence and associativity
 * table, keyed by symbol without regard to case, decides which operands need parentheses when
 * printed. Equality and hashing are structural: the symbol is compared ordinally and both operands
 * are compared recursively, while alias and layout are not compared. The node's height is one more
 * than the taller operand, so the tree's depth is known without walking it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, DoNotUseOutsideAssembly, NotPersisted]
	internal sealed class ParsedBinaryOperator : ParsedSelectItem
	{
		private readonly string operatorSymbol;
		private readonly ParsedSelectItem leftHandSide;
		private readonly ParsedSelectItem rightHandSide;

		/// <summary>
		/// The height passed to the base is one more than the taller operand; for example, two leaf
		/// operands of height 1 give a height of 2. An empty or null symbol and null operands are
		/// rejected.
		/// </summary>
		public ParsedBinaryOperator(string operatorSymbol, ParsedSelectItem leftHandSide, ParsedSelectItem rightHandSide, ParsedAlias alias = null, ASTLayoutInformation astLayout = null)
			: base(alias, astLayout, 1 + Math.Max(leftHandSide.Height, rightHandSide.Height))
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("operatorSymbol", operatorSymbol);
			Robustness.ValidateArgumentNotNull("leftHandSide", leftHandSide);
			Robustness.ValidateArgumentNotNull("rightHandSide", rightHandSide);
			this.operatorSymbol = operatorSymbol;
			this.leftHandSide = leftHandSide;
			this.rightHandSide = rightHandSide;
		}

		public string OperatorSymbol
		{
			get { return operatorSymbol; }
		}

		public ParsedSelectItem LeftHandSide
		{
			get { return leftHandSide; }
		}

		public ParsedSelectItem RightHandSide
		{
			get { return rightHandSide; }
		}

		/// <summary>
		/// Only equality of Precedence is compared when printing, so the relative order of the
		/// numbers is not used here.
		/// </summary>
		private struct PrecAssoc
		{
			public readonly int Precedence;
			public readonly bool LeftAssociative;
			public readonly bool RightAssociative;
			public PrecAssoc(int prec, bool l, bool r)
			{
				Precedence = prec;
				LeftAssociative = l;
				RightAssociative = r;
			}
		}

		// list is quite small so who cares
		static readonly Dictionary<string, PrecAssoc> prec = InitializePrecAssocDictionary();

		/// <summary>
		/// A symbol missing from the table reports false for both associativity flags, so any
		/// binary operand of such an operator is always printed in parentheses.
		/// </summary>
		public bool IsLeftAssociative
		{
			get
			{
				PrecAssoc p;
				return prec.TryGetValue(OperatorSymbol, out p) && p.LeftAssociative;
			}
		}
		public bool IsRightAssociative
		{
			get
			{
				PrecAssoc p;
				return prec.TryGetValue(OperatorSymbol, out p) && p.RightAssociative;
			}
		}

		public override bool Composite
		{
			get
			{
				return true;
			}
		}

		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// The symbol comparison here is ordinal and so case-sensitive, even though the table
		/// lookup ignores case; a node that differs only in alias or layout still compares equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			ParsedBinaryOperator pbo = obj as ParsedBinaryOperator;
			if (pbo == null)
				return false;

			return pbo.operatorSymbol.EqualsOrdinal(operatorSymbol) && pbo.leftHandSide.Equals(leftHandSide) && pbo.rightHandSide.Equals(rightHandSide);
		}

		/// <summary>
		/// Combines exactly the three parts that Equals compares, so equal nodes give equal hashes;
		/// unchecked arithmetic lets the multiplications wrap instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			return
				((unchecked(23 * 37) + operatorSymbol.GetHashCodeOrdinal()) * 37 +
				leftHandSide.GetHashCode()) * 37 +
				rightHandSide.GetHashCode();
		}

		//// ParsedSqlAst implementation ////
		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// For example, (a - b) - c prints as "a - b - c", because "-" is left associative and the
		/// left child has the same precedence. Printing a - (b - c) gives "a - (b - c)", because
		/// "-" is not right associative.
		/// </summary>
		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			bool lp = UseParentheses(leftHandSide, IsLeftAssociative);
			if (lp)
				resultStringBuilder.Append('(');
			leftHandSide.PrettyPrint(context, resultStringBuilder);
			if (lp)
				resultStringBuilder.Append(')');

			// Either the layout's line breaks or a single space goes before the operator, and one
			// space always follows it.
			if (!AddLineBreaks(context, resultStringBuilder))
				resultStringBuilder.Append(' ');

			resultStringBuilder.Append(operatorSymbol);
			resultStringBuilder.Append(' ');

			bool rp = UseParentheses(rightHandSide, IsRightAssociative);
			if (rp)
				resultStringBuilder.Append('(');
			rightHandSide.PrettyPrint(context, resultStringBuilder);
			if (rp)
				resultStringBuilder.Append(')');
		}

		//// Helper methods ////

		private static Dictionary<string, PrecAssoc> InitializePrecAssocDictionary()
		{
			// The comparer ignores case, so "AND" and "Or" find the same entries as "and" and
			// "or".
			return new Dictionary<string, PrecAssoc>(StringComparer.OrdinalIgnoreCase)
			{
				{ "^"      , new PrecAssoc(0, false, true) },

				{ "*"      , new PrecAssoc(1, true, false) },
				{ "/"      , new PrecAssoc(1, true, false) },
				{ "%"      , new PrecAssoc(1, true, false) },

				{ "+"      , new PrecAssoc(2, true, false) },
				{ "-"      , new PrecAssoc(2, true, false) },

				{ "&"      , new PrecAssoc(4, false, true) },
				{ "and"    , new PrecAssoc(5, false, true) },
				{ "or"     , new PrecAssoc(6, false, true) },
			};
		}

		/// <summary>
		/// Returns false when either symbol is missing from the table, so unknown operators never
		/// share a precedence.
		/// </summary>
		private static bool SameOperatorPrecedence(string op1, string op2)
		{
			PrecAssoc prec1, prec2;
			return prec.TryGetValue(op1, out prec1) &&
				prec.TryGetValue(op2, out prec2) &&
				prec1.Precedence == prec2.Precedence;
		}

		/// <summary>
		/// Leaves are never wrapped, and composite children that are not binary operators always
		/// are. A binary child is left bare only when this side is associative and both precedences
		/// are equal. For example, with a parent "+" and a left child "*", the precedences 2 and 1
		/// differ, so the output is "(a * b) + c".
		/// </summary>
		private bool UseParentheses(ParsedSelectItem child, bool associativity)
		{
			if (!child.Composite)
				return false;

			ParsedBinaryOperator bo = child as ParsedBinaryOperator;
			if (bo == null)
				return true;
			if (!associativity)
				return true;

			// Now both parent and child are composite and binary
			return !SameOperatorPrecedence(OperatorSymbol, bo.OperatorSymbol);
		}
	}
}
