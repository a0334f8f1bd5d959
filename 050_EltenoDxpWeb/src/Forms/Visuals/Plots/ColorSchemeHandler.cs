/*
 * Builds the JSON menu of preset color schemes for a visualization and applies a chosen preset
 * back to it. GetColorSchemesBundle groups the web-available presets by the Coloring they belong
 * to, draws a small PNG preview for each preset type, and caches it. SetColorScheme takes the
 * preset type and coloring id that such a menu item carries, finds the matching Coloring by
 * visualization kind, and sets the scheme inside one transaction.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal static class ColorSchemeHandler
	{
		/// <summary>
		/// Preview size in pixels, used both to draw the icon and to tell the client its size.
		/// </summary>
		private const int ImageWidth = 220;
		private const int ImageHeight = 8;

		internal static JsonBundle GetColorSchemesBundle(Visualization visualization)
		{
			var bundle = new JsonBundle();
			var coloringSchemes = new Dictionary<Coloring, List<JsonBundle>>();

			foreach (var cs in ColoringAdapter.GetWebAvailablePresetColorSchemes(visualization))
			{
				List<JsonBundle> schemes;

				// Presets arrive as coloring/scheme pairs; this groups them into one list per
				// Coloring while keeping their order.
				if (coloringSchemes.ContainsKey(cs.Key))
					schemes = coloringSchemes[cs.Key];
				else
				{
					schemes = [];
					coloringSchemes.Add(cs.Key, schemes);
				}

				var scheme = cs.Value;

				var schemeBundle = new JsonBundle
				{
					["text"] = GetLocalizedString("ColorScheme" + scheme.SchemePresetType.ToString() + "ForWeb") ?? scheme.DisplayName,
					["enabled"] = true,
					["checked"] = false,
					["schemeid"] = scheme.SchemePresetType,
					["coloringid"] = cs.Key.DocumentNodeId,
					["itemImageWidth"] = ImageWidth,
					["itemImageHeight"] = ImageHeight,
					["itemImage"] = ColorSchemeIcons.GetOrAdd(scheme.SchemePresetType, schemeType =>
					{
						using (var bitmap = new SfBitmap(ImageWidth, ImageHeight, SfPixelFormat.Format32bppArgb))
						using (var stream = new MemoryStream())
						using (var sfGraphics = SfGraphics.FromImage(bitmap))
						{
							scheme.Draw(sfGraphics, new RectangleF(0, 0, ImageWidth, ImageHeight));
							bitmap.Save(stream, SfImageFormat.Png);
							// Returns the PNG bytes as a base64 data URI that the client can use
							// directly as an image source.
							return "data:image/png;base64, " + Convert.ToBase64String(stream.ToArray());
						}
					})

				};
				schemes.Add(schemeBundle);
			}

			// Output shape depends on the number of colorings: none gives null for a
			// CombinationChart and an empty string otherwise, one gives a flat list of schemes,
			// and two or more give one parent entry per coloring with its schemes under
			// "children".
			if (coloringSchemes.Count == 0)
			{
				bundle["colorschemes"] = visualization is CombinationChart ? null : string.Empty;
			}
			else if (coloringSchemes.Count == 1)
			{
				bundle["colorschemes"] = coloringSchemes.Values.First();
			}
			else
			{
				bundle["colorschemes"] = coloringSchemes.Keys.Select(coloringkey => new JsonBundle { { "text", coloringkey.DisplayName }, { "enabled", true }, { "children", coloringSchemes[coloringkey] } }).ToList();
			}
			return bundle;
		}

		internal static void SetColorScheme(Visualization visualization, ColorSchemeDefinition.PresetType presetType, string argColoringid = null)
		{
			if (visualization == null)
				return;
			var coloringGuid = Guid.Empty;
			// A missing or empty id leaves coloringGuid as Guid.Empty; an id that is present but
			// not a Guid stops the call with no change.
			if (!string.IsNullOrEmpty(argColoringid))
			{
				if (!Guid.TryParse(argColoringid, out coloringGuid))
					return;
			}
			var presetscheme = ColorSchemeDefinition.CreatePresetColorSchemeDefinition(presetType);
			if (presetscheme == null)
				return;

			Coloring currentColoring = null;
			ColoringCollection coloringCollection = null;
			// The order of the checks matters: a visualization that implements
			// IConditionalColorAxis is handled only by the first branch, and gets no coloring when
			// it has no color axis.
			if (visualization is IConditionalColorAxis condColorAxisVisualization)
			{
				if (condColorAxisVisualization.HasColorAxis)
					currentColoring = condColorAxisVisualization.ColorAxis.Coloring;
			}
			else if (visualization is IColorAxis colorAxisVisualization)
				currentColoring = colorAxisVisualization.ColorAxis.Coloring;
			else if (visualization is HeatMap heatMap)
			{
				// Only heat maps and cross tables set coloringCollection, so only these two have
				// extra color rules removed below.
				coloringCollection = heatMap.Colorings;
				currentColoring = coloringCollection.FirstOrDefault(coloring => coloring.DocumentNodeId.Equals(coloringGuid));
			}
			else if (visualization is CrossTablePlot crossTablePlot)
			{
				coloringCollection = crossTablePlot.Colorings;
				currentColoring = coloringCollection.FirstOrDefault(coloring => coloring.DocumentNodeId.Equals(coloringGuid));
			}
			else if (visualization is IColorRuleVisualization colorRuleVisualization)
			{
				currentColoring = colorRuleVisualization.GetColoring().FirstOrDefault(coloring => coloring.DocumentNodeId.Equals(coloringGuid));
			}

			// The preset is applied only when the coloring supports the preset's rule mode;
			// otherwise the call does nothing.
			if (currentColoring != null && new ColoringAdapter(currentColoring).SupportedColorModes.Contains(presetscheme.RuleMode))
			{
				visualization.Transactions.ExecuteTransaction(() =>
				{
					currentColoring.SetColoring(presetscheme.ColorScheme, true);
					//Remove any color rules setup 
					coloringCollection?.Where(c => !c.IsDefaultScheme).ToList().ForEach(c => coloringCollection.Remove(c));
				});
			}
		}

		/// <summary>
		/// Reads a non-public static property of WebControlResources by name through reflection;
		/// returns null when no property has that name.
		/// </summary>
		private static object GetLocalizedString(string propName)
		{
			var localizedProperty = typeof(WebControlResources).GetProperty(propName, BindingFlags.NonPublic | BindingFlags.Static);
			return localizedProperty?.GetGetMethod(nonPublic: true).Invoke(null, BindingFlags.GetProperty, null, null, System.Globalization.CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Shared by every caller for the life of the process; ConcurrentDictionary lets concurrent
		/// requests fill it.
		/// </summary>
		private static readonly ConcurrentDictionary<ColorSchemeDefinition.PresetType, string> ColorSchemeIcons = new ConcurrentDictionary<ColorSchemeDefinition.PresetType, string>();
	}
}
