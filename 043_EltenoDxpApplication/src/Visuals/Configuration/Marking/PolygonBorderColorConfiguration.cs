/*
 * Exposes a map feature layer's polygon border color as an HTML color string. Get converts the
 * System.Drawing color with ColorTranslator.ToHtml, and Set parses the string back with FromHtml.
 * Both work on the layer's PolygonFeatureVisualAttributes object, which is also the object the
 * trigger watches.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Marking
{
	internal class PolygonBorderColorConfiguration : ConfigurableProperty<FeatureLayerVisualization, PolygonBorderColorSettings>
	{
		/// <summary>
		/// The constructor is protected, so outside of subclasses, instances come from Create.
		/// </summary>
		protected PolygonBorderColorConfiguration(FeatureLayerVisualization node)
			: base(node)
		{ }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.PolygonBorderColor;

		public static PolygonBorderColorConfiguration Create(FeatureLayerVisualization visualization)
			=> new PolygonBorderColorConfiguration(visualization);

		public override PolygonBorderColorSettings Get(FeatureLayerVisualization visualizationSnapshot)
		{
			var color = ColorTranslator.ToHtml(visualizationSnapshot.PolygonFeatureVisualAttributes.BorderColor);
			return new PolygonBorderColorSettings(color);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node.PolygonFeatureVisualAttributes,
				PolygonFeatureVisualAttributes.PropertyNames.BorderColor);

		public override IEnumerable<string> GetSearchStrings(FeatureLayerVisualization modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Polygon_Border_Color_Label;
			yield return Properties.Resources.VisualizationPropertiesPanel_Polygon_Border_Color_Tooltip_Header;
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
		}

		public override (PolygonBorderColorSettings, bool) Set(PolygonBorderColorSettings settings)
		{
			// A null color leaves the border unchanged. Any other string goes to FromHtml, so it
			// must be in a form that method accepts, such as #FF0000 or a color name.
			if (settings.Color != null)
			{
				Node.PolygonFeatureVisualAttributes.BorderColor = ColorTranslator.FromHtml(settings.Color);
			}
			return (settings, false);
		}
	}
}
