/*
 * Exposes a table plot's row height as RowHeightSettings with the range 1 to 100, and watches it
 * through the RowHeight name declared on TablePlotBase.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.RowHeight
{
	internal class RowHeightConfiguration : ConfigurableProperty<TablePlot, RowHeightSettings>
	{
		public RowHeightConfiguration(TablePlot visualization)
			: base(visualization)
		{ }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.RowHeight;

		/// <summary>
		/// Reads the snapshot that is passed in, not Node.
		/// </summary>
		public override RowHeightSettings Get(TablePlot visualizationSnapshot)
			=> new RowHeightSettings(1, 100, visualizationSnapshot.RowHeight);

		public override IEnumerable<string> GetSearchStrings(TablePlot modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Row_Height_Help_Header;
			yield return Properties.Resources.VisualizationPropertiesPanel_Row_Height_Label;
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
		}

		public override (RowHeightSettings, bool) Set(RowHeightSettings settings)
		{
			if (settings.Height.HasValue)
				Node.RowHeight = settings.Height.Value.Clamp(1, 100);

			return (settings, false);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node,
				TablePlotBase.PropertyNames.RowHeight);
	}
}
