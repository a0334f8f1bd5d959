/*
 * Rewrites a parsed tree so that column-names and subset markers become ordinary column references
 * on the given table, named __UnpivotId__ and __Subset__, keeping each marker's alias and layout.
 */
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class UnpivotMarkerReplacer : ParsedCreator
	{
		readonly string tableName;

		public UnpivotMarkerReplacer(string tableName)
		{
			this.tableName = tableName;
		}

		/// <summary>
		/// Copies the table name into the new creator, so every creator produced here qualifies
		/// markers against the same table.
		/// </summary>
		public override ParsedCreator GetNewCreator()
		{
			return new UnpivotMarkerReplacer(this.tableName);
		}

		protected override ParsedSqlAst Replace(ParsedColumnNames old)
		{
			return new ParsedColumnObject(new QualifiedName("__UnpivotId__", this.tableName), old.Alias, old.LayoutInformation, null, null);
		}

		protected override ParsedSqlAst Replace(ParsedSubsets old)
		{
			return new ParsedColumnObject(new QualifiedName("__Subset__", this.tableName), old.Alias, old.LayoutInformation, null, null);
		}
	}
}
