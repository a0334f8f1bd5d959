/*
 * Shared base for map layer panels: it rebuilds settings when a layer's title or transparency
 * changes and writes both into the bundle. It applies the Title and Transparency callbacks and
 * passes other identifiers on to VisualProperties. ImageLayerProperties calls both base methods
 * after handling its own keys.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
	[DoNotUseOutsideAssembly]
	internal abstract class LayerPropertiesBase<T> : VisualProperties<T> where T : MapChartLayer
	{
		/// <summary>
		/// The layer is cast with as, so a layer that is not a T reaches the base as null.
		/// </summary>
		protected LayerPropertiesBase(MapChartLayer layer) : base(layer as T)
		{
			var titleTrigger = Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Title);
			var transparencyTrigger = Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Transparency);

			AddEventHandler(HandleUpdates, titleTrigger, transparencyTrigger);
		}

		/// <inheritdoc/>
		internal override VisualContent VisualContent => (Content as MapChartDataLayer)?.Visualization;

		/// <summary>
		/// Virtual; the default reads and writes the layer's own Transparency. Both settings and
		/// the Transparency callback go through it.
		/// </summary>
		protected virtual double Transparency
		{
			get { return Content.Transparency; }
			set { Content.Transparency = value; }
		}

		/// <inheritdoc/>
		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			MapChartLayer layer = Content;
			bundle["Title"] = layer.Title;
			bundle["Transparency"] = Transparency;
		}

		/// <inheritdoc/>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			MapChartLayer layer = Content;

			if ("Title".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				layer.Title = Convert.ToString(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			if ("Transparency".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// Parsed with the invariant culture, so "0.5" reads as one half regardless of
				// server locale.
				Transparency = Convert.ToDouble(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}
	}
}
