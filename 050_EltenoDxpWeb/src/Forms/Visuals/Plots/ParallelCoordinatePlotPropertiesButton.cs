/*
 * Builds the properties panel for a parallel coordinate plot. The outer button control creates a
 * nested VisualProperties object. That object adds axis trays for line-by and color, label
 * settings, formatting and a column selection view. Label settings travel both ways under the same
 * string keys: CreateSettingsCore writes the current values into the JSON bundle, and
 * ApplyActionCore parses incoming callbacks back onto the plot.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal sealed class ParallelCoordinatePlotPropertiesButton : VisualPropertiesWebControl<ParallelCoordinatePlot>
	{
		public ParallelCoordinatePlotPropertiesButton(ParallelCoordinatePlot parallelCoordinatePlot, Guid plotWebViewId)
			: base(parallelCoordinatePlot, plotWebViewId)
		{
		}

		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			return new ParallelCoordinatePlotProperties(Content);
		}

		private sealed class ParallelCoordinatePlotProperties : VisualProperties<ParallelCoordinatePlot>
		{
			/// <summary>
			/// Created in the constructor but only added as a child in AttachChildren;
			/// CreateSettingsCore also reads its view's settings, so it must exist before settings
			/// are built.
			/// </summary>
			private readonly SelectColumnsWebViewControl webView;

			public ParallelCoordinatePlotProperties(ParallelCoordinatePlot parallelCoordinatePlot) : base(parallelCoordinatePlot)
			{
				AddAdditionalControl("LineByAxis", new AxisTrayWebViewControl(parallelCoordinatePlot.LineByAxis));
				AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(parallelCoordinatePlot.ColorAxis));
				// A change to any of these four label properties, or to the right scale's
				// formatting, makes HandleUpdates run.
				var labelTrigger = Trigger.CreatePropertyTrigger(Content, new PropertyName[]
				{
					ParallelCoordinatePlot.PropertyNames.ShowLineLabels,
					ParallelCoordinatePlot.PropertyNames.ShowMarkerLabels,
					ParallelCoordinatePlot.PropertyNames.LabelVisibility,
					ParallelCoordinatePlot.PropertyNames.MaxNumberOfLabels
				});

				AddEventHandler(HandleUpdates, labelTrigger, Content.RightScale.Formatting.CreateFormattingTrigger());

				AddFormattingSettings("Formatting", parallelCoordinatePlot);

				webView = new SelectColumnsWebViewControl(Content);
			}

			/// <summary>
			/// Turns off multiple color scales in the base properties for this plot.
			/// </summary>
			protected override bool EnableMultipleColorScales => false;

			internal override void AttachChildren()
			{
				base.AttachChildren();
				AddControl(webView);
			}

			/// <summary>
			/// Each known identifier returns true even when its argument fails to parse, so a
			/// malformed value counts as handled and leaves the plot unchanged; unknown identifiers
			/// go to the base class.
			/// </summary>
			protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
			{
				if (string.Equals("LabelVisibility", callbackIdentifier, StringComparison.Ordinal))
				{
					// Enum.TryParse is case-sensitive by default and expects the enum names that
					// CreateSettingsCore sends through ToString.
					if (Enum.TryParse(arguments, out LabelVisibility labelVisibility))
					{
						Content.LabelVisibility = labelVisibility;
					}

					return true;
				}
				else if (string.Equals("ShowLineLabels", callbackIdentifier, StringComparison.Ordinal))
				{
					if (bool.TryParse(arguments, out bool showLineLabels))
					{
						Content.ShowLineLabels = showLineLabels;
					}

					return true;
				}
				else if (string.Equals("ShowMarkerLabels", callbackIdentifier, StringComparison.Ordinal))
				{
					if (bool.TryParse(arguments, out bool showMarkerLabels))
					{
						Content.ShowMarkerLabels = showMarkerLabels;
					}

					return true;
				}
				else if (string.Equals("MaxNumberOfLabels", callbackIdentifier, StringComparison.Ordinal))

				{
					// int.TryParse uses the current culture, and no range is checked here; any
					// parsed integer, zero or negative included, is stored.
					if (int.TryParse(arguments, out int labelMaxValue))
					{
						Content.MaxNumberOfLabels = labelMaxValue;
					}

					return true;
				}
				return base.ApplyActionCore(callbackIdentifier, arguments);
			}

			protected override void CreateSettingsCore(JsonBundle bundle)
			{
				// Enums are sent as their names so ApplyActionCore can parse them back; each key
				// here matches the callback identifier that changes the same property.
				bundle["LabelVisibility"] = Content.LabelVisibility.ToString();
				bundle["ShowLineLabels"] = Content.ShowLineLabels;
				bundle["ShowMarkerLabels"] = Content.ShowMarkerLabels;
				bundle["MaxNumberOfLabels"] = Content.MaxNumberOfLabels;
				// The column selection settings are nested under their own key and have no
				// matching callback in ApplyActionCore.
				bundle["selectColumnsSettings"] = webView.View.CreateSettings();
			}
		}
	}
}
