/*
 * Provides the line chart's properties panel: the button builds a fresh LineChartProperties object
 * whenever properties are initialized. That object registers triggers on chart properties, axis
 * subtrees and axis formatting so that HandleUpdates runs when any of them change. It also adds a
 * tray control per axis and, once services exist, error-bar and formatting settings. Settings
 * travel both ways under shared string keys: CreateSettingsCore writes the chart's current values
 * into a JSON bundle, and ApplyActionCore parses callbacks with those keys back onto the chart.
 */
using System.Globalization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// web forms properties button for <see cref="LineChart"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LineChartPropertiesButton : VisualPropertiesWebControl<LineChart>
	{
		public LineChartPropertiesButton(LineChart lineChart, Guid plotWebViewId)
			: base(lineChart, plotWebViewId, false)
		{
		}

        protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			// A new properties object per call; neither flag affects what is built here.
			return new LineChartProperties(Content);
		}

		private sealed class LineChartProperties : VisualProperties<LineChart>
		{
			public LineChartProperties(LineChart lineChart)
				: base(lineChart)
			{
				// The triggers only describe which changes matter; nothing reacts until they are
				// passed to AddEventHandler at the end of the constructor.
				var markerTrigger = Trigger.CreatePropertyTrigger(Content, LineChart.PropertyNames.ShowMarkers, LineChart.PropertyNames.MarkerSize);
				var zoomTrigger = Trigger.CreateSubTreeTrigger(Content, typeof(ScaleAxisBase), ScaleAxisBase.PropertyNames.ManualZoom);
				var nodeHandler1 = Trigger.CreatePropertyTrigger(Content, LineChart.PropertyNames.SteppedLines);
				var labelsTrigger = Trigger.CreatePropertyTrigger(Content, LineChart.PropertyNames.ShowLineLabels, LineChart.PropertyNames.ShowMarkerLabels, LineChart.PropertyNames.LabelVisibility, LineChart.PropertyNames.MaxNumberOfLabels);
				// Combines the formatting triggers of both axis scales, so a formatting change on
				// either axis counts as one update source.
				var formatTrigger = Trigger.CreateCompositeTrigger(Content.YAxis.Scale.Formatting.CreateFormattingTrigger(), Content.XAxis.Scale.Formatting.CreateFormattingTrigger());
				var individualScalingTrigger = Trigger.CreateSubTreeTrigger(lineChart, typeof(ScaleAxisBase), ScaleAxisBase.PropertyNames.IndividualScaling, ScaleAxisBase.PropertyNames.IndividualScalingMode);
				var nodeHandler2 = Trigger.CreatePropertyTrigger(lineChart, LineChart.PropertyNames.ShowIndividualScaling);

				// Each axis tray is registered under its own key string.
				AddAdditionalControl("XAxis", new AxisTrayWebViewControl(lineChart.XAxis));
				AddAdditionalControl("YAxis", new AxisTrayWebViewControl(lineChart.YAxis));
				AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(lineChart.ColorAxis));
				AddAdditionalControl("LineByAxis", new AxisTrayWebViewControl(lineChart.LineByAxis));
				// All seven triggers share the single HandleUpdates handler.
				AddEventHandler(HandleUpdates, nodeHandler1, markerTrigger, zoomTrigger, labelsTrigger, formatTrigger, individualScalingTrigger, nodeHandler2);
			}

			protected override void ServicesAvailable()
			{
				base.ServicesAvailable();
				// The Y axis gets error bars and multiple-scale formatting, while the X axis gets
				// single formatting settings under its key.
				ErrorBars(null, Content.YAxis);
				AddFormattingSettings("XAxisFormatting", Content.XAxis);
				AddMultipleScalesFormattingSettings(Content.YAxis);
			}

            /// <summary>
            /// Every recognized identifier returns true even if its argument fails to parse, so
            /// malformed values are dropped silently instead of reaching the base class; only
            /// unknown identifiers fall through.
            /// </summary>
            protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
			{
				if ("ShowMarkers".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool value;
					if (bool.TryParse(arguments, out value))
					{
						Content.ShowMarkers = value;
					}

					return true;
				}
				if ("SteppedLines".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool value;
					if (bool.TryParse(arguments, out value))
					{
						Content.SteppedLines = value;
					}

					return true;
				}
				if ("MarkerSize".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					float value;
					// Parsed with the invariant culture so "2.5" reads the same on any server;
					// values outside 1 to 100, e.g. "150", leave MarkerSize unchanged yet still
					// return true.
					if (float.TryParse(arguments, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 1.0 && value <= 100.0)
					{
						Content.MarkerSize = value;
					}

					return true;
				}
				if ("XManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool value;
					if (bool.TryParse(arguments, out value))
					{
						Content.XAxis.ManualZoom = value;
					}

					return true;
				}
				if ("YManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool value;
					if (bool.TryParse(arguments, out value))
					{
						Content.YAxis.ManualZoom = value;
					}

					return true;
				}
				if ("IndividualScaling".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool value;
					if (bool.TryParse(arguments, out value))
					{
						// Turning scaling off also clears ShowIndividualScaling first; turning it
						// on leaves ShowIndividualScaling as it was.
						if (!value)
						{
							Content.ShowIndividualScaling = false;
						}
						Content.YAxis.IndividualScaling = value;
					}

					return true;
				}
				if ("ScaleMode".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					ScaleMode value;
					// Enum.TryParse here is case-sensitive and also accepts numeric strings.
					if (Enum.TryParse(arguments, out value))
					{
						ScaleModeHelper.UpdateScaleMode(Content, value);
					}
					return true;
				}
				if("LabelVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					Dxp.Application.Visuals.LabelVisibility value;
					if (Enum.TryParse(arguments, out value))
					{
						Content.LabelVisibility = value;
					}
					return true;
				}
				if ("ShowLineLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool value;
					if (bool.TryParse(arguments, out value))
					{
						Content.ShowLineLabels = value;
					}
					return true;
				}
				if ("ShowMarkerLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool value;
					if (bool.TryParse(arguments, out value))
					{
						Content.ShowMarkerLabels = value;
					}
					return true;
				}
				if ("MaxNumberOfLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					int value;
					// No range check and current-culture parsing, unlike MarkerSize.
					if (int.TryParse(arguments, out value))
					{
						Content.MaxNumberOfLabels = value;
					}
					return true;
				}

				return base.ApplyActionCore(callbackIdentifier, arguments);
			}

            protected override void CreateSettingsCore(JsonBundle bundle)
			{
				// Keys match the callback identifiers, and enum values are sent as names that
				// Enum.TryParse in ApplyActionCore reads back.
				bundle["ShowMarkers"] = Content.ShowMarkers;
				bundle["SteppedLines"] = Content.SteppedLines;
				bundle["XManualZoom"] = Content.XAxis.ManualZoom;
				bundle["YManualZoom"] = Content.YAxis.ManualZoom;
				bundle["ScaleMode"] = ScaleModeHelper.GetScaleMode(Content).ToString();
				bundle["MarkerSize"] = Content.MarkerSize;
				bundle["LabelVisibility"] = Content.LabelVisibility.ToString();
				bundle["ShowLineLabels"] = Content.ShowLineLabels;
				bundle["ShowMarkerLabels"] = Content.ShowMarkerLabels;
				bundle["MaxNumberOfLabels"] = Content.MaxNumberOfLabels;
			}
		}
	}
}
