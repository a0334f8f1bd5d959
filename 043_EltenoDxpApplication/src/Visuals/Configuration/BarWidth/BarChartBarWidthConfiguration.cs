/*
 * Bar width property for a BarChart. Get reports the chart's BarWidth together with the
 * visualization type name, and Set writes a new width only when one is supplied.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarWidth
{
	internal class BarChartBarWidthConfiguration : BarWidthConfiguration<BarChart>
	{
		private BarChartBarWidthConfiguration(BarChart visualization) : base(visualization) { }

		public static BarChartBarWidthConfiguration Create(BarChart barChartVisualization)
		{
			return new BarChartBarWidthConfiguration(barChartVisualization);
		}

		public override BarWidthSettings Get(BarChart visualizationSnapshot)
		{
			double? barWidth = visualizationSnapshot.BarWidth;
			return new BarWidthSettings(visualizationSnapshot.TypeId.Name, barWidth);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node, BarChart.PropertyNames.BarWidth);
		}

		/// <summary>
		/// Settings with no value leave BarWidth untouched. A supplied double is narrowed to float
		/// before it is stored, so precision beyond float range is dropped. The second element of
		/// the result is false.
		/// </summary>
		public override (BarWidthSettings, bool) Set(BarWidthSettings settings)
		{
			if (settings.Value.HasValue)
			{
				Node.BarWidth = (float)settings.Value.Value;
			}
			return (settings, false);
		}
	}
}
