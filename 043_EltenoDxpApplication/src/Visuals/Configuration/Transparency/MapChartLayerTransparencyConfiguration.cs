/*
 * Binds the shared transparency setting to a map chart layer. The base class builds the settings,
 * while this subclass reads and writes the layer's Transparency property and watches it for
 * changes. Instances come only from Create, since the constructor is private.
 */
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Transparency
{
	using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
	internal class MapChartLayerTransparencyConfiguration : TransparencyConfiguration<MapChartLayer>
	{
		private MapChartLayerTransparencyConfiguration(MapChartLayer tileLayer)
			: base(tileLayer)
		{
		}

		public static MapChartLayerTransparencyConfiguration Create(MapChartLayer tileLayer)
		{
			return new MapChartLayerTransparencyConfiguration(tileLayer);
		}

		public override Trigger GetOnChangeTrigger()
		{
			// Refreshes the setting when the layer's Transparency property changes.
			return Trigger.CreatePropertyTrigger(base.Node, MapChartLayer.PropertyNames.Transparency);
		}

		protected override double GetTransparency(MapChartLayer node)
		{
			return node.Transparency;
		}

		protected override void SetTransparency(double transparency)
		{
			base.Node.Transparency = transparency;
		}
	}
}
