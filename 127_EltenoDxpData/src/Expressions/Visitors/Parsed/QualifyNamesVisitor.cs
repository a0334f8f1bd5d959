using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// Replaces all names that are not fully qualified, with fully qualified names.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class QualifyNamesVisitor : ParsedCreator
	{
		private readonly string mainTableName;

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifyNamesVisitor"/> class.
		/// </summary>
		/// <param name="mainTableName"></param>
		public QualifyNamesVisitor(string mainTableName) {
			this.mainTableName = mainTableName;
		}

		/// <summary>
		/// Gets a new ParsedCreator.
		/// </summary>
		/// <returns></returns>
		public override ParsedCreator GetNewCreator() {
			return new QualifyNamesVisitor(this.mainTableName);
		}

		/// <summary>
		/// Replaces the old item, if needed.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedColumnObject old) {
			// Names that already carry a table are left alone, even if that table is not
			// mainTableName.
			if (old.QualifiedColumnName.HasTableName) {
				return old;
			}
			return old.Rename(new QualifiedName(old.QualifiedColumnName.Name, this.mainTableName));
		}

		/// <summary>
		/// Replaces the old item, if needed.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedHierarchyObject old) {
			// Axis hierarchies are never qualified with a table.
			if (old.Name.HasTableName || old.IsAxisHierarchy) {
				return old;
			}
			// Namespace, alias and layout are carried over, and only the table part is added.
			return new ParsedHierarchyObject(old.Namespace, new QualifiedName(old.Name.Name, this.mainTableName), old.Alias, old.LayoutInformation);
		}

		// Selection has no possibility of fully qualified names
	}
}
