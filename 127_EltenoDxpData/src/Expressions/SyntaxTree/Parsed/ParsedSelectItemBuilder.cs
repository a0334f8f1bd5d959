/*
 * Keeps the alias and source layout for a subclass that builds a parsed select item; layout is set
 * at construction from a parser node or ready layout information, and SetLayout can replace it
 * later.
 */
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// This class is used to build parsed select items.
	/// </summary>
	[DoNotUseOutsideAssembly]
	abstract class ParsedSelectItemBuilder
	{
		#region Constructors and members

		public abstract ParsedSelectItem Build();

		protected ParsedSelectItemBuilder(antlr.collections.AST ast)
		{
			SetLayout(ast);
		}

		protected ParsedSelectItemBuilder(ASTLayoutInformation layout)
		{
			SetLayout(layout);
		}

		/// <summary>
		/// Null until a caller assigns Alias, because neither constructor sets it.
		/// </summary>
		private ParsedAlias parsedAlias;
		private ASTLayoutInformation layout;

		public ParsedAlias Alias
		{
			get { return parsedAlias; }
			set
			{
				parsedAlias = value;
			}
		}

		public ASTLayoutInformation Layout
		{
			get { return layout; }
		}

		public void SetLayout(antlr.collections.AST ast)
		{
			// Converts the parser node into layout information, replacing any earlier layout
			// rather than merging with it.
			layout = ASTLayoutInformation.Create(ast);
		}

		public void SetLayout(ASTLayoutInformation layoutInformation)
		{
			layout = layoutInformation;
		}

		#endregion
	}
}
