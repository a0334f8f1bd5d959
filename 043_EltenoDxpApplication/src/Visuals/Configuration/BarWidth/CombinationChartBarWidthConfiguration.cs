/*
 * Bar width property for a CombinationChart, whose width lives on its Bars sub-object rather than
 * on the chart node.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarWidth
{
	internal class CombinationChartBarWidthConfiguration : BarWidthConfiguration<CombinationChart>
	{
		private CombinationChartBarWidthConfiguration(CombinationChart visualization) : base(visualization) { }

		public static CombinationChartBarWidthConfiguration Create(CombinationChart combinationChartVisualization)
		{
			return new CombinationChartBarWidthConfiguration(combinationChartVisualization);
		}

		public override BarWidthSettings Get(CombinationChart visualizationSnapshot)
		{
			var barWidth = visualizationSnapshot.Bars.Width;
			return new BarWidthSettings(visualizationSnapshot.TypeId.Name, barWidth);
		}

		/// <summary>
		/// The trigger targets Node.Bars, because that object owns the Width property being edited.
		/// </summary>
		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node.Bars, CombinationChartBarProperties.PropertyNames.Width);
		}

		/// <summary>
		/// An empty value skips the write; any other value is narrowed to float and stored on Bars.
		/// </summary>
		public override (BarWidthSettings, bool) Set(BarWidthSettings settings)
		{
			if (settings.Value.HasValue)
			{
				Node.Bars.Width = (float)settings.Value.Value;
			}
			return (settings, false);
		}
	}
}
