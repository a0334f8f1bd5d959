/*
 * Represents the null literal as a leaf node of height one that reports itself constant. Every
 * instance equals every other and they all share one hash code, whatever their alias or layout.
 * Printing emits the null keyword through GetKeyword with the node's layout, and the builder only
 * forwards the syntax node and the alias.
 */
using System;
using System.Text;
using antlr.collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	internal sealed class ParsedNullConstant : ParsedSelectItem
	{
		public ParsedNullConstant(ParsedAlias alias = null, ASTLayoutInformation astLayout = null)
			: base(alias, astLayout, 1)
		{ }


		public override Boolean IsConstant
		{
			get { return true; }
		}

		public override Boolean Composite
		{
			get { return false; }
		}



		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		public override Boolean Equals(Object obj)
		{
			return obj is ParsedNullConstant;
		}


		/// <summary>
		/// Fixed so that it agrees with Equals, which treats any two null constants as equal.
		/// </summary>
		public override Int32 GetHashCode()
		{
			return 23;
		}


		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}


		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			AddLineBreaks(context, resultStringBuilder);
			resultStringBuilder.Append(GetKeyword(LayoutInformation, "null"));
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class ParsedNullConstantBuilder : ParsedSelectItemBuilder
	{
		public ParsedNullConstantBuilder(AST ast)
			: base(ast)
		{ }


		public override ParsedSelectItem Build()
		{
			return new ParsedNullConstant(Alias, Layout);
		}
	}
}
