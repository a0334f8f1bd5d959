/*
 * Waterfall chart version of the orientation property, mapping WaterfallChartOrientation to and
 * from Orientation. Only Horizontal maps to Horizontal and everything else maps to Vertical. The
 * chart's Orientation property is watched for changes.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarOrientation
{
	internal class WaterfallChartOrientationConfiguration : BarOrientationConfiguration<WaterfallChart>
	{
		private WaterfallChartOrientationConfiguration(WaterfallChart visualization) : base(visualization) { }

		private WaterfallChart WaterfallChart => Node;
		
		public static WaterfallChartOrientationConfiguration Create(WaterfallChart visualization)
		{
			return new WaterfallChartOrientationConfiguration(visualization);
		}

		public override BarOrientationSettings Get(WaterfallChart visualizationSnapshot)
		{
			return new BarOrientationSettings(null)
			{
				Orientation = visualizationSnapshot.Orientation == WaterfallChartOrientation.Horizontal ? Orientation.Horizontal : Orientation.Vertical
			};
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(WaterfallChart, WaterfallChart.PropertyNames.Orientation);
		}

		/// <summary>
		/// Any setting other than Horizontal, including an unrecognised value, stores Vertical.
		/// </summary>
		public override void SetOrientation(BarOrientationSettings setting)
		{
			WaterfallChart.Orientation = setting.Orientation == Orientation.Horizontal ? WaterfallChartOrientation.Horizontal : WaterfallChartOrientation.Vertical;
		}
	}
}
