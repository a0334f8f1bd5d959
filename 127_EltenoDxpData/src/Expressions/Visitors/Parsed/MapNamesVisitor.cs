/*
 * Rewrites a parsed expression so column and hierarchy references use the names a NameMapper
 * resolves, and table qualifiers on columns use the name of the table the mapper finds.
 * ParsedCreator walks the tree and calls the Replace overloads. GetNewCreator hands out a fresh
 * visitor that shares the same mapper. Any part of a name the mapper cannot resolve is kept as it
 * was.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class MapNamesVisitor : ParsedCreator
	{
		private readonly NameMapper mapper;

		public MapNamesVisitor(NameMapper mapper)
		{
			this.mapper = mapper;
		}

		public override ParsedCreator GetNewCreator()
		{
			return new MapNamesVisitor(this.mapper);
		}

		/// <summary>
		/// The column part is looked up by its unqualified name and the table part on its own, and
		/// each falls back separately: "T.A" with A mapped to "B" but T unknown becomes "T.B".
		/// </summary>
		protected override ParsedSqlAst Replace(ParsedColumnObject old)
		{
			string newColumnName = null;
			string newTableName = null;

			if (this.mapper.Contains(TypeCheckCategory.Column, old.QualifiedColumnName.Name))
			{
				IDataColumn column = this.mapper.GetColumn(TypeCheckCategory.Column, old.QualifiedColumnName.Name);
				if (column != null)
				{
					newColumnName = column.Properties.Name;
				}
			}

			if (old.QualifiedColumnName.HasTableName)
			{
				DataTable dataTable;
				if (this.mapper.TryGetTableReference(old.QualifiedColumnName.TableName, out dataTable))
				{
					newTableName = dataTable.Name;
				}
			}

			QualifiedName newName = new QualifiedName(newColumnName ?? old.QualifiedColumnName.Name, newTableName ?? old.QualifiedColumnName.TableName);
			return old.Rename(newName);
		}

		/// <summary>
		/// Only the hierarchy's own name is mapped; its table name is always carried over
		/// unchanged, and a new node is built rather than renamed.
		/// </summary>
		protected override ParsedSqlAst Replace(ParsedHierarchyObject old)
		{
			string newHierarchyName = null;

			if (this.mapper.Contains(TypeCheckCategory.Hierarchy, old.Name.Name))
			{
				IDataColumn hierarchy = this.mapper.GetColumn(TypeCheckCategory.Hierarchy, old.Name.Name);
				if (hierarchy != null)
				{
					newHierarchyName = hierarchy.Properties.Name;
				}
			}

			QualifiedName newName = new QualifiedName(newHierarchyName ?? old.Name.Name, old.Name.TableName);
			return new ParsedHierarchyObject(old.Namespace, newName, old.Alias, old.LayoutInformation);
		}
	}
}
