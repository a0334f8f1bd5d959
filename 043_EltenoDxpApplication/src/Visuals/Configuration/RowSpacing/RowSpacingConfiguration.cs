/*
 * Presents a graphical table's AdditionalValueRowHeight as row spacing between 0 and 200. Get, the
 * trigger and Set all target that single property, with the trigger and Set reaching it through
 * the GraphicalTable alias for Node.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.RowSpacing
{
	internal class RowSpacingConfiguration : ConfigurableProperty<GraphicalTable, RowSpacingSettings>
	{
		public RowSpacingConfiguration(GraphicalTable visualization)
			: base(visualization)
		{ }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.RowSpacing;

		private GraphicalTable GraphicalTable
			=> Node;

		public static RowSpacingConfiguration Create(GraphicalTable visualization)
			=> new RowSpacingConfiguration(visualization);

		public override RowSpacingSettings Get(GraphicalTable visualizationSnapshot)
			=> new RowSpacingSettings(0, 200, visualizationSnapshot.AdditionalValueRowHeight);

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				GraphicalTable,
				GraphicalTable.PropertyNames.AdditionalValueRowHeight);

		public override IEnumerable<string> GetSearchStrings(GraphicalTable modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Properties.Resources.VisualizationPropertiesPanel_Graphical_Table_Row_Spacing_Label;
		}

		public override (RowSpacingSettings, bool) Set(RowSpacingSettings settings)
		{
			if (settings.Spacing.HasValue)
				GraphicalTable.AdditionalValueRowHeight = settings.Spacing.Value.Clamp(0, 200);

			return (settings, false);
		}
	}
}
