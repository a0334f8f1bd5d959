/*
 * Lets a line chart's line width be read and changed as LineWidthSettings carrying the range 1 to
 * 10, and watches that width for changes.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.LineWidth
{
	internal class LineWidthConfiguration : ConfigurableProperty<LineChart, LineWidthSettings>
	{
		public LineWidthConfiguration(LineChart visualization)
			: base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.LineWidth;

		public override LineWidthSettings Get(LineChart visualizationSnapshot)
			=> new LineWidthSettings(1, 10, visualizationSnapshot.LineWidth);

		public override IEnumerable<string> GetSearchStrings(LineChart modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Properties.Resources.VisualizationPropertiesPanel_Line_Width_Label;
		}

		public override (LineWidthSettings, bool) Set(LineWidthSettings settings)
		{
			if (settings.Width.HasValue)
				Node.LineWidth = settings.Width.Value.Clamp(1, 10);

			return (settings, false);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(Node, LineChart.PropertyNames.LineWidth);
	}
}
