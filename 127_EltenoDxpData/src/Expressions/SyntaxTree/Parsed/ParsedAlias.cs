/*
 * Represents the "as name" alias that can follow a select item, and keeps the layout of the "as"
 * keyword and of the name token for printing. Printing reproduces line breaks recorded in those
 * layouts and makes sure whitespace separates the alias from the text before it. The node is a
 * leaf.
 */
using System;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using antlr.collections;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	internal sealed class ParsedAlias : ParsedSqlAst
	{
		private readonly string alias;
		private readonly ASTLayoutInformation asLayout;
		private readonly ASTLayoutInformation aliasLayout;

		/// <summary>
		/// Converts both parser tokens into layout information so that printing can restore their
		/// positions.
		/// </summary>
		public ParsedAlias(string alias, AST asToken, AST aliasToken)
			: this(alias, ASTLayoutInformation.Create(asToken), ASTLayoutInformation.Create(aliasToken))
		{
		}

		/// <summary>
		/// Creates an alias with no layout, for use when the expression is not backed by source
		/// text.
		/// </summary>
		public ParsedAlias(string alias)
			: this(alias, (ASTLayoutInformation)null, null)
		{
		}

		public ParsedAlias(string alias, ASTLayoutInformation asLayoutInformation, ASTLayoutInformation aliasLayoutInformation)
		{
			Robustness.ValidateArgumentNotNull("alias", alias);
			this.alias = alias;
			this.asLayout = asLayoutInformation;
			this.aliasLayout = aliasLayoutInformation;
		}

		/// <inheritdoc />
		public override int Height
		{
			// A fixed height of 1, because an alias has no child nodes.
			get { return 1; }
		}

		public ASTLayoutInformation AsLayout
		{
			get { return asLayout; }
		}

		public ASTLayoutInformation AliasLayout
		{
			get { return aliasLayout; }
		}

		public string Name
		{
			get { return alias; }
		}

		/// <summary>
		/// EnsureWhitespace runs before both the keyword and the name, so the alias never joins the
		/// preceding text or the keyword.
		/// </summary>
		public override void PrettyPrint(PrettyPrintContext context, StringBuilder sb)
		{
			context.AddNewLines(asLayout, sb);
			PrettyPrintContext.EnsureWhitespace(sb);
			sb.Append(GetKeyword(AsLayout, "as"));
			context.AddNewLines(aliasLayout, sb);
			PrettyPrintContext.EnsureWhitespace(sb);
			context.AppendIdentifier(sb, alias, aliasLayout);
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
