/*
 * Bar width property for a WaterfallChart, reading and writing the chart's own BarWidth.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarWidth
{
	internal class WaterfallChartBarWidthConfiguration : BarWidthConfiguration<WaterfallChart>
	{
		private WaterfallChartBarWidthConfiguration(WaterfallChart visualization) : base(visualization) { }

		public static WaterfallChartBarWidthConfiguration Create(WaterfallChart waterfallChartVisualization)
		{
			return new WaterfallChartBarWidthConfiguration(waterfallChartVisualization);
		}

		public override BarWidthSettings Get(WaterfallChart visualizationSnapshot)
		{
			var barWidth = visualizationSnapshot.BarWidth;
			return new BarWidthSettings(visualizationSnapshot.TypeId.Name, barWidth);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node, WaterfallChart.PropertyNames.BarWidth);
		}

		/// <summary>
		/// Writes under the same rule as the other bar width properties: no value means no change,
		/// and a value is narrowed to float. The second element of the result is true here, unlike
		/// in the bar chart and combination chart versions.
		/// </summary>
		public override (BarWidthSettings, bool) Set(BarWidthSettings settings)
		{
			if (settings.Value.HasValue)
			{
				Node.BarWidth = (float)settings.Value.Value;
			}
			return (settings, true);
		}
	}
}
