/*
 * Represents a virtual column as a selectable item that has no data table. Its expression is a
 * continuous column reference qualified by the Id of the producer that owns the column.
 */
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
	[DoNotUseOutsideAssembly]
	internal class VirtualColumnDataTableItem : DataTableItem
	{
		private readonly VirtualColumn column;

		public VirtualColumn Column => column;

		public VirtualColumnDataTableItem(VirtualColumn column)
			: base(null, PlotExpressionParsed.ColumnContinuous(new QualifiedName(column.Name, ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)column).Context.GetAncestor<VirtualColumnProducer>().Id.ToString())))
		{
			this.column = column;
		}

		public override bool Equals(object obj)
		{
			if (obj is VirtualColumnDataTableItem virtualColumnDataTableItem)
			{
				// Only the name is compared, by ordinal comparison, so virtual columns with the
				// same name from different producers count as equal.
				return virtualColumnDataTableItem.column.Name.EqualsOrdinal(column.Name);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return column.Name.GetHashCodeOrdinal();
		}

		protected override string ToStringUnadorned()
		{
			return column.Name;
		}
	}
}
