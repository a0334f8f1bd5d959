using antlr.collections;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Builder for ParsedSearchedCase instances.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedSearchedCaseBuilder : ParsedSelectItemBuilder
	{
		private readonly ImmutableList<ParsedWhenClause> whenClauses;
		private readonly bool isIf;
		private readonly ParsedSelectItem elseClause;
		private readonly ASTLayoutInformation elseLayout;
		private readonly ASTLayoutInformation endLayout;

		/// <summary>
		/// Creates an instance of ParsedSearchedCaseBuilder.
		/// </summary>
		/// <param name="whenClauses">The when clauses to use.</param>
		/// <param name="elseClause">The else clause to use, or null if there shouldn't be any else clause.</param>
		/// <param name="ast">The ASTLayout info for the If</param>
		/// <param name="endLayout">The layout of the enc</param>
		public ParsedSearchedCaseBuilder(ImmutableList<ParsedWhenClause> whenClauses, ParsedSelectItem elseClause, AST elseLayout, AST endLayout, AST ast)
			: this(whenClauses, elseClause, false, elseLayout, endLayout, ast)
		{
		}

		public ParsedSearchedCaseBuilder(ImmutableList<ParsedWhenClause> whenClauses, ParsedSelectItem elseClause, bool isIf, AST elseLayout, AST endLayout, AST ast) 
			: base(ast)
		{
			this.whenClauses = whenClauses;
			this.elseClause = elseClause;
			this.isIf = isIf;
			// Both layouts are captured from the AST nodes here, when the builder is created, not
			// at Build time.
			this.elseLayout = ASTLayoutInformation.Create(elseLayout);
			this.endLayout = ASTLayoutInformation.Create(endLayout);
		}

		/// <inheritdoc />
		public override ParsedSelectItem Build()
		{
			// Null when clauses are rejected only by the node constructor at this point.
			return new ParsedSearchedCase(whenClauses, elseClause, isIf, Alias, Layout, elseLayout, endLayout);
		}
	}
}
