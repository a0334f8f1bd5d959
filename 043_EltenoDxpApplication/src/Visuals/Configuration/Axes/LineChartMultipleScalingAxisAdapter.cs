/*
 * Adapts a scale axis that sits inside a line chart, so that "scale by line" reads and writes the
 * chart's ShowIndividualScaling flag, and a change to that flag is reported through a property
 * trigger on the chart.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	internal class LineChartMultipleScalingAxisAdapter : MultipleScalingAxisAdapter
	{
		private LineChart lineChart;

		public LineChartMultipleScalingAxisAdapter(ScaleAxis axis) : base(axis)
		{
			// Every member below dereferences lineChart, so the ancestor lookup is checked here at
			// construction.
			this.lineChart = axis.Context.GetAncestor<LineChart>();
			Robustness.ValidateArgumentNotNull(nameof(lineChart), this.lineChart);
		}

		public override bool HasScaleByLine => true;

		public override bool ScaleByLine 
		{ 
			get => lineChart.ShowIndividualScaling; 
			set => lineChart.ShowIndividualScaling = value; 
		}

		public override string ScaleByLineTitle => Resources.LineChartIndividualScaleByLine;

		protected override Trigger ScaleByLineTrigger => 
			Trigger.CreatePropertyTrigger(this.lineChart, LineChart.PropertyNames.ShowIndividualScaling);
	}
}
