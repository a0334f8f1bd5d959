/*
 * Binds the bar orientation property to a BarChart by translating between BarChartOrientation and
 * the shared Orientation enum. In both directions only Horizontal maps to Horizontal and every
 * other value maps to Vertical. Changes are observed through the chart's Orientation property.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarOrientation
{
	internal class BarChartOrientationConfiguration : BarOrientationConfiguration<BarChart>
	{
		/// <summary>
		/// The constructor is private, so instances come only from Create.
		/// </summary>
		private BarChartOrientationConfiguration(BarChart visualization) : base(visualization) {}

		private BarChart BarChart => Node;

		public static BarChartOrientationConfiguration Create(BarChart visualization)
		{
			return new BarChartOrientationConfiguration(visualization);
		}

		public override BarOrientationSettings Get(BarChart visualizationSnapshot)
		{
			return new BarOrientationSettings(null)
			{
				Orientation = visualizationSnapshot.Orientation == BarChartOrientation.Horizontal ? Orientation.Horizontal : Orientation.Vertical
			};
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(BarChart, BarChart.PropertyNames.Orientation);
		}

		public override void SetOrientation(BarOrientationSettings setting)
		{
			BarChart.Orientation = setting.Orientation == Orientation.Horizontal ? BarChartOrientation.Horizontal : BarChartOrientation.Vertical;
		}
	}
}
