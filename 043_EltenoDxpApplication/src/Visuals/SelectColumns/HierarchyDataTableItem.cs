/*
 * Represents one hierarchy column in the dialog. Its expression is a pruned hierarchy-level
 * categorical expression for one level. The item starts at level 0, and changing Level rebuilds
 * the expression. Equality and hashing use only the hierarchy name qualified by its table name, so
 * items for the same hierarchy at different levels compare equal.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
	/// <summary>
	/// A DataTableItem that knows to which hierarchy in what level it belongs to.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HierarchyDataTableItem : DataTableItem
	{
		private readonly IDataColumn hierarchy;
		private readonly QualifiedName qualifiedHierarchyName;

		private int level;

		public HierarchyDataTableItem(IDataTable dataTable, IDataColumn hierarchy)
			: base(dataTable, PlotExpressionParsed.PrunedHierarchyLevelCategorical(hierarchy.Properties.Name, 0, null))
		{
			this.hierarchy = hierarchy;
			// Combines the column name with the table name, so same-named hierarchies in different
			// tables stay distinct.
			qualifiedHierarchyName = new QualifiedName(hierarchy.Properties.Name, dataTable.Name);
			level = 0;
		}

		public int Level
		{
			get { return level; }
			set
			{
				level = value;
				// The expression is built from the unqualified name, the same name the constructor
				// used.
				Expression = PlotExpressionParsed.PrunedHierarchyLevelCategorical(qualifiedHierarchyName.Name, value, null);
			}
		}

		public IDataColumn Hierarchy
		{
			get { return hierarchy; }
		}

		public override bool Equals(object obj)
		{
			var item = obj as HierarchyDataTableItem;
			// Level is not compared, so collections that depend on equality treat every level of a
			// hierarchy as one entry.
			return item != null && item.qualifiedHierarchyName.Equals(qualifiedHierarchyName);
		}

		public override int GetHashCode()
		{
			return qualifiedHierarchyName.GetHashCode();
		}

		protected override string ToStringUnadorned()
		{
			return qualifiedHierarchyName.Name;
		}
	}
}
