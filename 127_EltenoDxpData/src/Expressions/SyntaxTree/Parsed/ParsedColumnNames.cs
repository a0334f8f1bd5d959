/*
 * Represents a leaf select item that stands for the default axis names. It always prints the same
 * escaped identifier, whatever its layout holds, and it is never treated as composite, so
 * operators print it without parentheses.
 */
using System;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, DoNotUseOutsideAssembly, NotPersisted]
	internal sealed class ParsedColumnNames : ParsedSelectItem
	{
		public ParsedColumnNames(ParsedAlias alias, ASTLayoutInformation layout)
			: base(alias, layout, 1)
		{
		}

		public override bool Composite
		{
			get
			{
				return false;
			}
		}

		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// The layout text is not used; the fixed identifier "Axis.Default.Names" is escaped
			// and written as is.
			resultStringBuilder.Append(ExpressionUtilities.EscapeIdentifier("Axis.Default.Names"));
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
}
