/*
 * Renames column references in a parsed expression tree. The constructors fill one map from old to
 * new qualified names, and Replace looks each column's full qualified name up in that map. On a
 * hit it returns a renamed copy of the column; otherwise it returns the column unchanged.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	internal sealed class RenameColumnVisitor : ParsedCreator
	{
		private readonly Dictionary<QualifiedName, QualifiedName> oldToNewName = new Dictionary<QualifiedName, QualifiedName>();

		public RenameColumnVisitor(string columnName, string newColumnName) {
			// Both names get a null table part, so this key matches only a column name whose table
			// part compares equal under QualifiedName's equality.
			this.oldToNewName.Add(new QualifiedName(columnName, null), new QualifiedName(newColumnName, null));
		}

		public RenameColumnVisitor(QualifiedName columnName, QualifiedName newColumnName) {
			this.oldToNewName.Add(columnName, newColumnName);
		}

		public RenameColumnVisitor(IEnumerable<KeyValuePair<string, string>> oldToNewName) {
			foreach (KeyValuePair<string, string> kvp in oldToNewName) {
				// A repeated old name makes Dictionary.Add throw an ArgumentException.
				this.oldToNewName.Add(new QualifiedName(kvp.Key, null), new QualifiedName(kvp.Value, null));
			}
		}

		public RenameColumnVisitor(IEnumerable<KeyValuePair<QualifiedName, QualifiedName>> oldToNewName) {
			foreach (KeyValuePair<QualifiedName, QualifiedName> kvp in oldToNewName) {
				this.oldToNewName.Add(kvp.Key, kvp.Value);
			}
		}

		/// <summary>
		/// Gets a new ParsedCreator.
		/// </summary>
		/// <returns></returns>
		public override ParsedCreator GetNewCreator() {
			// This goes through the enumerable constructor, which copies every entry into the new
			// instance's own dictionary.
			return new RenameColumnVisitor(this.oldToNewName);
		}

		/// <summary>
		/// Replaces the old item, if needed.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedColumnObject old) {
			QualifiedName newName;
			if (!this.oldToNewName.TryGetValue(old.QualifiedColumnName, out newName)) {
				return old;
			}
			return old.Rename(newName);
		}
	}
}
