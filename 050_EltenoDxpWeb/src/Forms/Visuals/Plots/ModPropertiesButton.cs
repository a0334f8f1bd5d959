/*
 * Builds the properties panel for a mod visualization. ModProperties registers an axis tray
 * control for the color axis, when there is one, and for each visible mod axis. CreateSettingsCore
 * sends the client whether a mod is referenced, plus an id and display name for each visible mod
 * axis. Both sides get the id from CreateIdentifier, so the client can pair each listed axis with
 * its registered control.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Internal class (sealed) to indicate that this class should not be subclassed or used outside of Elteno Assembly.
	/// </summary>

	[DoNotUseOutsideAssembly]
	internal sealed class ModPropertiesButton : VisualPropertiesWebControl<ModVisualization>
	{
		public ModPropertiesButton(ModVisualization modVisualization, Guid plotWebViewId) : base(modVisualization, plotWebViewId, false)
		{
		}

		/// <summary>
		/// The popout and context-sensitive flags are ignored, and each call builds a new
		/// ModProperties over the same content.
		/// </summary>
		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			return new ModProperties(Content);
		}

		private sealed class ModProperties : VisualProperties<ModVisualization>
		{
			public ModProperties(ModVisualization modVisualization) : base(modVisualization)
			{
				if (modVisualization.HasColorAxis)
				{
					// The color axis uses the fixed key "ColorAxis", while mod axes use ids from
					// CreateIdentifier.
					AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(modVisualization.ColorAxis));
				}
				foreach (Pair<ModAxis, ExecutableModDefinition.AxisDefinition> pair in modVisualization.EnumerateVisibleModAxesPropertyControls())
				{
					AddAdditionalControl(CreateIdentifier(pair.Second), new AxisTrayWebViewControl(pair.First));
				}
			}

			protected override void CreateSettingsCore(JsonBundle bundle)
			{
				bundle.Add("HasMod", Content.ModReference != null);
				List<JsonBundle> list = new List<JsonBundle>();
				foreach (Pair<ModAxis, ExecutableModDefinition.AxisDefinition> pair in Content.EnumerateVisibleModAxesPropertyControls())
				{
					// This id must match the key used when the control was registered in the
					// constructor, which holds because both come from CreateIdentifier.
					JsonBundle jsonBundle = new JsonBundle().Add("id", CreateIdentifier(pair.Second)).Add("displayName", pair.Second.PropertyControl.Title);
					list.Add(jsonBundle);
				}
				bundle.Add("ModAxes", list);
			}

			private static string CreateIdentifier(ExecutableModDefinition.AxisDefinition axis)
			{
				// The id is "ModAxis" followed by the definition's hash code, so both the
				// registration and the settings list get the same string for the same definition
				// object.
				return "ModAxis" + axis.GetHashCode();
			}
		}
	}
}
