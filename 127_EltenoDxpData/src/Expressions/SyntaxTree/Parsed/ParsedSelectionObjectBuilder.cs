/*
 * Keeps a selection name and an optional table name until Build wraps them, with the base
 * builder's Alias and Layout, into a ParsedSelectionObject.
 */
using antlr.collections;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Builder for ParsedSelectionObject instances.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedSelectionObjectBuilder : ParsedSelectItemBuilder
	{
		private readonly string name;
		private readonly string tableName;

		/// <summary>
		/// Creates an instance of ParsedSelectionObjectBuilder.
		/// </summary>
		public ParsedSelectionObjectBuilder(string name, string tableName, AST ast)
			: base(ast)
		{
			this.name = name;
			this.tableName = tableName;
		}

		/// <inheritdoc />
		public override ParsedSelectItem Build()
		{
			// The node constructor rejects a null or empty name; a null or empty tableName is
			// accepted and left out when printed.
			return new ParsedSelectionObject(name, tableName, Alias, Layout);
		}
	}
}
