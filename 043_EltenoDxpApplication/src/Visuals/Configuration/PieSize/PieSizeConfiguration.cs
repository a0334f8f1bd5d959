/*
 * Maps a pie chart's size onto PieSizeSettings, storing it in the chart's MarkerSize property and
 * watching that same property for changes.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.PieSize
{
	internal class PieSizeConfiguration : ConfigurableProperty<PieChart, PieSizeSettings>
	{
		public PieSizeConfiguration(PieChart pieChart)
			: base(pieChart)
		{
		}

		public static PieSizeConfiguration Create(PieChart pieChart)
			=> new PieSizeConfiguration(pieChart);

		public override PropertyInvariantName InvariantName => PropertyInvariantName.PieSize;

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node,
				PieChart.PropertyNames.MarkerSize);

		public override IEnumerable<string> GetSearchStrings(PieChart modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Properties.Resources.VisualizationPropertiesPanel_Pie_Size_Label;
		}

		public override (PieSizeSettings, bool) Set(PieSizeSettings setting)
		{
			// Only a present value is written, narrowed to float by the cast; a null value keeps
			// the current size.
			if (setting.Value.HasValue)
				Node.MarkerSize = (float)setting.Value.Value;

			return (setting, false);
		}

		public override PieSizeSettings Get(PieChart visualizationSnapshot)
			=> new PieSizeSettings(visualizationSnapshot.MarkerSize);
	}
}
