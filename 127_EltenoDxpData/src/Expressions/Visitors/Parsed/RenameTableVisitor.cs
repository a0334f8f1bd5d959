using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// Renames table references. Both in sources, targets and columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RenameTableVisitor : ParsedCreator
	{
		public RenameTableVisitor(string oldTableName, string newTableName) : this(new Dictionary<string, string>()) {
			// The field initializer runs first, but the chained constructor then assigns the
			// dictionary passed in, and that dictionary is the one this entry goes into.
			this.oldToNewName.Add(oldTableName, newTableName);
		}

		// Mapping is case sensitive, because of need to rebuild view expressions when renaming a table.
		private readonly Dictionary<string, string> oldToNewName = new Dictionary<string, string>();

		private RenameTableVisitor(Dictionary<string, string> oldToNewName) {
			// The dictionary is shared by reference with all child creators.
			this.oldToNewName = oldToNewName;
		}

		/// <summary>
		/// Gets a new ParsedCreator.
		/// </summary>
		/// <returns></returns>
		public override ParsedCreator GetNewCreator() {
			return new RenameTableVisitor(this.oldToNewName);
		}

		/// <summary>
		/// Replaces the parsed column object.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedColumnObject old) {
			// Unqualified columns are never renamed, even when they implicitly belong to the old
			// table.
			if (!old.QualifiedColumnName.HasTableName) {
				return old;
			}

			string newName;
			if (!this.oldToNewName.TryGetValue(old.QualifiedColumnName.TableName, out newName)) {
				return old;
			}

			// The column name is kept, and only the table part changes.
			return old.Rename(new QualifiedName(old.QualifiedColumnName.Name, newName));
		}

		/// <summary>
		/// Replaces the view object.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedViewObject old) {
			string newName;
			// Case-sensitive lookup of the view's main table name.
			if (!this.oldToNewName.TryGetValue(old.MainTableName, out newName)) {
				return old;
			}
			return new ParsedViewObject(newName, old.Alias);
		}
	}
}
