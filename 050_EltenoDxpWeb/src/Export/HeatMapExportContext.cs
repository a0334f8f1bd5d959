using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Overrides the ShowsAxisSelectors property.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HeatMapExportContext : TrellisVisualizationExportContext<HeatMap>
	{
		public HeatMapExportContext(HeatMap visualization) : base(visualization)
		{
		}


		protected override AxisSelectorsVisible? ShowAxisSelectors
		{
			get
			{
				// All is shown only when all three axes show selectors. Any single one yields
				// Some, and none yields None.
				if (Model.XAxis.ShowAxisSelector && Model.YAxis.ShowAxisSelector && Model.MeasureAxis.ShowAxisSelector)
				{
					return AxisSelectorsVisible.All;
				}

				return (Model.XAxis.ShowAxisSelector || Model.YAxis.ShowAxisSelector || Model.MeasureAxis.ShowAxisSelector)
					? AxisSelectorsVisible.Some
					: AxisSelectorsVisible.None;
			}
		}
	}
}
