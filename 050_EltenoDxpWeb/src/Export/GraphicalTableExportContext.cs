/*
 * Export context for graphical tables. It fixes unfolding to columns first, then rows, and shows
 * all axis selectors when the row axis selector is on, otherwise none.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Overrides symmetric unfolding for rows and columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GraphicalTableExportContext : TabularExportContext<GraphicalTable>
	{
		public GraphicalTableExportContext(GraphicalTable visualization) : base(visualization)
		{
		}


		protected override UnfoldSettings UnfoldSettings
		{
			// A new instance is built on each read, with the other four arguments null.
			get { return new UnfoldSettings(OrderOfRowsAndColumns.ColumnsFirstThenRows, null, null, null, null); }
		}


		protected override AxisSelectorsVisible? ShowAxisSelectors
		{
			get { return Model.ShowRowAxisSelector ? AxisSelectorsVisible.All : AxisSelectorsVisible.None; }
		}
	}
}
