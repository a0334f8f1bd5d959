/*
 * Exposes a KPI chart's preferred tile width as a numeric setting bounded by 10 and 9999. Get
 * reads PreferredIntTileWidth, and Set clamps any value before writing it.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.TileWidth
{
	internal class TileWidthConfiguration : ConfigurableProperty<KpiChart, TileWidthSettings>
	{
		public TileWidthConfiguration(KpiChart visualization)
			: base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.TileWidth;

		public override TileWidthSettings Get(KpiChart visualizationSnapshot)
		{
			// Passes the bounds 10 and 9999 along with the current width so the editor knows its
			// range.
			return new TileWidthSettings(10, 9999, visualizationSnapshot.PreferredIntTileWidth);
		}

		public override IEnumerable<string> GetSearchStrings(KpiChart modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tile_Width_Header;
			yield return Resources.VisualizationPropertiesPanel_Tile_Width_Label;
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
		}

		public override (TileWidthSettings, bool) Set(TileWidthSettings settings)
		{
			if (settings.Width.HasValue)
			{
				// Clamping keeps out-of-range input usable: 5 becomes 10, 12000 becomes 9999, and
				// 300 stays 300. A null width leaves the stored value alone.
				base.Node.PreferredIntTileWidth = settings.Width.Value.Clamp(10, 9999);
			}
			return (setting: settings, overwrite: false);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(base.Node, KpiChart.PropertyNames.PreferredTileWidth);
		}
	}
}
