/*
 * Represents one time hierarchy level of a date/time column as a selectable item. Its expression
 * bins that column categorically at that single level only. Two items are equal only when the
 * column name, the table name and the level all match, so one column at different levels gives
 * distinct items.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
	internal class TimeHierarchyDataViewItem : DataTableItem
	{
		private readonly IDataColumn column;

		private readonly QualifiedName qualifiedName;

		private readonly TimeHierarchyLevel level;

		public IDataColumn Column => column;

		public TimeHierarchyLevel Level => level;

		public TimeHierarchyDataViewItem(IDataTable dataTable, IDataColumn column, TimeHierarchyLevel level)
			: base(dataTable, PlotExpressionParsed.BinByDateTimeCategorical(ColumnExpressionParsed.Column(new QualifiedName(column.Properties.Name, dataTable.Name)), TimeHierarchyLevelsExpression.Create(new TimeHierarchyLevel[1] { level }), 0, false, false, 0, null))
		{
			this.column = column;
			qualifiedName = new QualifiedName(column.Properties.Name, dataTable.Name);
			this.level = level;
		}

		public override bool Equals(object obj)
		{
			if (obj is TimeHierarchyDataViewItem timeHierarchyDataViewItem && timeHierarchyDataViewItem.qualifiedName.Equals(qualifiedName))
			{
				return timeHierarchyDataViewItem.level.Equals(level);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Combines the hashes in the same way Equals compares them. For example, a name hash
			// of 10 and a level hash of 2 give (851 + 10) * 37 + 2 = 31859.
			return (851 + ((object)qualifiedName).GetHashCode()) * 37 + level.GetHashCode();
		}
	}
}
