/*
 * Exposes a bar chart's StackMode as a BarLayoutSettings property. Get turns the snapshot's stack
 * mode into a Layout, Set writes a chosen Layout back onto the node, and the change trigger
 * watches StackMode. SideBySide, Stacked and StackedBars100Percent map one-to-one onto None, Stack
 * and Stack100Percent.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarLayout
{
	/// <summary>
	/// Property model for bar chart bar layouts. 
	/// </summary>
	internal class BarChartLayoutConfiguration : ConfigurableProperty<BarChart, BarLayoutSettings>
	{
        public BarChartLayoutConfiguration(BarChart barChart) : base(barChart) { }

		public static BarChartLayoutConfiguration Create(BarChart barChartVisualization)
		{
			return new BarChartLayoutConfiguration(barChartVisualization);
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.BarLayout;

		/// <summary>
		/// StackMode is the only value Get reads, so watching it covers every change that alters
		/// the result.
		/// </summary>
		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node, BarChart.PropertyNames.StackMode);
		}

		/// <summary>
		/// Search terms for the property: the tab, the label, and the name of each layout option.
		/// </summary>
		public override IEnumerable<string> GetSearchStrings(BarChart modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Resources.VisualizationPropertiesPanel_Bar_Layout_Label;
			yield return Resources.VisualizationPropertiesPanel_Bar_Layout_Orientation_100_Stacked;
			yield return Resources.VisualizationPropertiesPanel_Bar_Layout_Orientation_SideBySide;
			yield return Resources.VisualizationPropertiesPanel_Bar_Layout_Orientation_Stacked;
		}

		/// <summary>
		/// A Layout outside the three handled cases leaves StackMode as it was. The incoming
		/// settings are returned paired with false.
		/// </summary>
		public override (BarLayoutSettings, bool) Set(BarLayoutSettings setting)
		{
			switch (setting.Layout)
			{
				case Layout.SideBySide:
					Node.StackMode = StackMode.None;
					break;
				case Layout.Stacked:
					Node.StackMode = StackMode.Stack;
					break;
				case Layout.StackedBars100Percent:
					Node.StackMode = StackMode.Stack100Percent;
					break;
			}
			return (setting, false);
		}

		public override BarLayoutSettings Get(BarChart visualizationSnapshot)
		{
			Layout layout;
			switch (visualizationSnapshot.StackMode)
			{
				case StackMode.None:
					layout = Layout.SideBySide;
					break;
				case StackMode.Stack:
					layout = Layout.Stacked;
					break;
				case StackMode.Stack100Percent:
					layout = Layout.StackedBars100Percent;
					break;
				// Any unlisted stack mode reads as SideBySide, so Get always yields one of the
				// three layouts.
				default:
					layout = Layout.SideBySide;
					break;
			}
			return new BarLayoutSettings(layout);
		}
	}
}
