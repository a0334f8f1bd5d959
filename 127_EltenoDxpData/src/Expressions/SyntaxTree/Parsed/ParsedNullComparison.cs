/*
 * Represents an IS NULL or IS NOT NULL test on a parsed select item. The builder receives the
 * operand and the syntax nodes for the is, not and null keywords. It derives the negation from
 * whether a not node was given, turns the keyword nodes into layout information and passes
 * everything to the node. The node keeps the layouts so that printing can produce the keywords
 * through GetKeyword, while equality looks only at the operand and the negation flag.
 */
using System;
using System.Text;
using antlr.collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedNullComparison : ParsedSelectItem
	{
		private readonly Boolean checkForNotNull;
		private readonly ASTLayoutInformation notLayout;
		private readonly ASTLayoutInformation nullLayout;
		private readonly ParsedSelectItem expression;


		/// <summary>
		/// Height is one more than the operand's height.
		/// </summary>
		public ParsedNullComparison(ParsedSelectItem expression, Boolean checkForNotNull, ParsedAlias alias = null, ASTLayoutInformation layout = null, ASTLayoutInformation notLayout = null, ASTLayoutInformation nullLayout = null)
			: base(alias, layout, 1 + expression.Height)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);
			this.checkForNotNull = checkForNotNull;
			this.notLayout = notLayout;
			this.nullLayout = nullLayout;
			this.expression = expression;
		}


		public Boolean CheckForNotNull
		{
			get { return checkForNotNull; }
		}


		public ParsedSelectItem Expression
		{
			get { return expression; }
		}


		public ASTLayoutInformation NotLayout
		{
			get { return notLayout; }
		}


		public ASTLayoutInformation NullLayout
		{
			get { return nullLayout; }
		}


		public override Boolean Composite
		{
			get { return true; }
		}



		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		/// <summary>
		/// The alias and all three keyword layouts are ignored, so the same test written with
		/// different spacing or a different alias compares equal.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			var other = obj as ParsedNullComparison;
			if (other == null)
				return false;
			if (!other.checkForNotNull.Equals(checkForNotNull))
				return false;
			if (!other.expression.Equals(expression))
				return false;
			return true;
		}


		public override Int32 GetHashCode()
		{
			int hash = 23;
			hash = hash*37 + checkForNotNull.GetHashCode();
			hash = hash*37 + expression.GetHashCode();
			return hash;
		}


		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// A composite operand is wrapped in parentheses so that the trailing test applies to
			// all of it; another null comparison, which is itself composite, prints as (x is null)
			// is not null.
			if (Expression.Composite)
			{
				resultStringBuilder.Append('(');
				Expression.PrettyPrint(context, resultStringBuilder);
				resultStringBuilder.Append(')');
			}
			else
				Expression.PrettyPrint(context, resultStringBuilder);
			AddLineBreaks(context, resultStringBuilder);
			resultStringBuilder.Append(' ');
			// The is keyword uses the node's own layout, which the builder took from the is node,
			// while not and null use their separate layouts.
			resultStringBuilder.Append(GetKeyword(LayoutInformation, "is"));
			resultStringBuilder.Append(' ');
			if (CheckForNotNull)
			{
				resultStringBuilder.Append(GetKeyword(NotLayout, "not"));
				resultStringBuilder.Append(' ');
			}
			resultStringBuilder.Append(GetKeyword(NullLayout, "null"));
		}


		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}


		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class ParsedNullComparisonBuilder : ParsedSelectItemBuilder
	{
		private readonly Boolean checkForNotNull;
		private readonly ParsedSelectItem expression;
		private readonly ASTLayoutInformation notAst;
		private readonly ASTLayoutInformation nullAst;


		public ParsedNullComparisonBuilder(ParsedSelectItem expression, AST isAst, AST notAst, AST nullAst)
			: base(isAst)
		{
			this.expression = expression;
			// Only the presence of a not node decides the negation; layout information is created
			// from the not node whether or not it is null.
			this.checkForNotNull = notAst != null;
			this.notAst = ASTLayoutInformation.Create(notAst);
			this.nullAst = ASTLayoutInformation.Create(nullAst);
		}


		public override ParsedSelectItem Build()
		{
			return new ParsedNullComparison(expression, checkForNotNull, Alias, Layout, notAst, nullAst);
		}
	}
}
