using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// Renames a axis/hierarchy object according to mapping.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RenameHierarchyVisitor : ParsedCreator
	{
		/// <summary>
		/// The lookup uses only the hierarchy name without its table, so the same name on any table
		/// is renamed.
		/// </summary>
		private readonly Dictionary<string, string> oldToNewName;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameHierarchyVisitor"/> class.
		/// </summary>
		/// <param name="hierarchyName">The name of the old hierarchy object.</param>
		/// <param name="newHierarchyName">The new name of the hierarchy object.</param>
		public RenameHierarchyVisitor(string hierarchyName, string newHierarchyName) {
			this.oldToNewName = new Dictionary<string, string>();
			// Uses default ordinal, case-sensitive string comparison.
			this.oldToNewName.Add(hierarchyName, newHierarchyName);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameHierarchyVisitor"/> class.
		/// </summary>
		/// <param name="oldToNewName">The old to new name mapping.</param>
		public RenameHierarchyVisitor(Dictionary<string, string> oldToNewName) {
			// The dictionary passed in is kept by reference and shared with every child creator,
			// so changing it later affects all of them.
			this.oldToNewName = oldToNewName;
		}

		/// <summary>
		/// Gets a new ParsedCreator.
		/// </summary>
		/// <returns></returns>
		public override ParsedCreator GetNewCreator() {
			return new RenameHierarchyVisitor(this.oldToNewName);
		}

		/// <summary>
		/// Replaces the old item, if needed.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedHierarchyObject old) {
			string hierarchyName;
			if (!this.oldToNewName.TryGetValue(old.Name.Name, out hierarchyName)) {
				return old;
			}
			// The table part is kept, and only the name is replaced.
			return new ParsedHierarchyObject(old.Namespace, new QualifiedName(hierarchyName, old.Name.TableName), old.Alias, old.LayoutInformation);
		}
	}
}
