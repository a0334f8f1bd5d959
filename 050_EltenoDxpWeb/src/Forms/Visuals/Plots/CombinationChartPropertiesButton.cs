/*
 * Supplies the combination chart's properties panel: it builds the settings JSON the client shows
 * and applies the client's callbacks back to the chart. The panel listens to label, axis-zoom,
 * axis-scaling, axis-formatting and bar property changes so it refreshes when the chart changes.
 * Each callback identifier matches a key written by CreateSettingsCore, and identifiers it does
 * not know go to the base class. The SortBy setting lists "None" plus the color-axis leaf
 * categories, so the client can pick which series to sort by.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal sealed class CombinationChartPropertiesButton : VisualPropertiesWebControl<CombinationChart>
	{
		public CombinationChartPropertiesButton(CombinationChart combinationChart, Guid plotWebViewId)
			: base(combinationChart, plotWebViewId, false)
		{
		}

		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			// A new properties object is created on each call and wraps the chart held in Content.
			return new CombinationChartProperties(Content);
		}

		private sealed class CombinationChartProperties : VisualProperties<CombinationChart>
		{
			public CombinationChartProperties(CombinationChart combinationChart)
				: base(combinationChart)
			{
				// Any change to label visibility, label limit, sort key, axis zoom or scaling,
				// axis formatting, or bar stack mode and width runs HandleUpdates.
				var labelVisibilityTrigger = Trigger.CreatePropertyTrigger(combinationChart, CombinationChart.PropertyNames.LabelVisibility,
					CombinationChart.PropertyNames.MaxNumberOfLabels, CombinationChart.PropertyNames.SortBy);
				var axisTrigger = Trigger.CreateSubTreeTrigger(combinationChart, typeof(ScaleAxisBase),
					ScaleAxisBase.PropertyNames.ManualZoom, ScaleAxisBase.PropertyNames.IndividualScaling,
					ScaleAxisBase.PropertyNames.IndividualScalingMode);
				var visibilityAndAxisTrigger = Trigger.CreateCompositeTrigger(labelVisibilityTrigger, axisTrigger);
				var barPropertiesTrigger = Trigger.CreatePropertyTrigger(combinationChart.Bars, CombinationChartBarProperties.PropertyNames.StackMode,
					CombinationChartBarProperties.PropertyNames.Width);
				AddEventHandler(HandleUpdates, visibilityAndAxisTrigger,
					combinationChart.YAxis.Scale.Formatting.CreateFormattingTrigger(),
					combinationChart.XAxis.Scale.Formatting.CreateFormattingTrigger(),
					barPropertiesTrigger);
				// Axis tray controls are registered under fixed names for the X, Y and color axes.
				AddAdditionalControl("XAxis", new AxisTrayWebViewControl(combinationChart.XAxis));
				AddAdditionalControl("YAxis", new AxisTrayWebViewControl(combinationChart.YAxis));
				AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(combinationChart.ColorAxis));
				AddFormattingSettings("XAxisFormatting", Content.XAxis);
				AddMultipleScalesFormattingSettings(Content.YAxis);
			}

			protected override bool ShowAddColorRules { get { return false; } }

			protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
			{
				// Each branch returns true even when parsing fails, so an unreadable argument is
				// dropped without a change and is not handed on to the base class.
				if ("StackMode".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					StackMode stackMode;
					// Enum.TryParse accepts the enum's member names, which CreateSettingsCore
					// sends, and also plain numeric strings.
					if (Enum.TryParse(arguments, out stackMode))
						Content.Bars.StackMode = stackMode;
					return true;
				}
				if ("ReverseSegmentOrder".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool reverseSegmentOrder;
					if (Boolean.TryParse(arguments, out reverseSegmentOrder))
						Content.Bars.ReverseSegmentOrder = reverseSegmentOrder;
					return true;
				}
				if ("BarWidth".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					float width;
					// Parsed with the invariant culture, so "0.8" is read as 0.8 whatever the
					// server's culture.
					if (float.TryParse(arguments, NumberStyles.Any, CultureInfo.InvariantCulture, out width))
						Content.Bars.Width = width;
					return true;
				}
				if ("XManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool manualZoom;
					if (bool.TryParse(arguments, out manualZoom))
						Content.XAxis.ManualZoom = manualZoom;
					return true;
				}
				if ("YManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool manualZoom;
					if (bool.TryParse(arguments, out manualZoom))
						Content.YAxis.ManualZoom = manualZoom;
					return true;
				}
				if ("ScaleMode".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					ScaleMode mode;
					// The Y axis scale mode goes through ScaleModeHelper, which CreateSettingsCore
					// also uses to read it back.
					if (Enum.TryParse(arguments, out mode))
						ScaleModeHelper.UpdateScaleMode(Content.YAxis, mode);
					return true;
				}
				if ("LabelVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					LabelVisibility mode;
					if (Enum.TryParse(arguments, out mode))
						Content.LabelVisibility = mode;
					return true;
				}
				if ("MaxNumberOfLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					// Unlike the other branches, int.Parse throws on text that is not an integer
					// rather than ignoring it.
					Content.MaxNumberOfLabels = int.Parse(arguments, CultureInfo.InvariantCulture);
					return true;
				}
				if ("SortBy".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					// The argument is the base64 key that GetSeriesListItems put in each item's
					// "value"; a null result leaves SortBy unchanged.
					var categoryKey = CategoryKey.FromBase64String(arguments);
					if (categoryKey != null)
						Content.SortBy = categoryKey;
					return true;
				}

				return base.ApplyActionCore(callbackIdentifier, arguments);
			}

			protected override void CreateSettingsCore(JsonBundle bundle)
			{
				bundle["StackMode"] = Content.Bars.StackMode.ToString();
				bundle["ReverseSegmentOrder"] = Content.Bars.ReverseSegmentOrder;
				bundle["BarWidth"] = Content.Bars.Width;
				bundle["XManualZoom"] = Content.XAxis.ManualZoom;
				bundle["YManualZoom"] = Content.YAxis.ManualZoom;
				bundle["ScaleMode"] = ScaleModeHelper.GetScaleMode(Content.YAxis).ToString();
				bundle["LabelVisibility"] = Content.LabelVisibility.ToString();
				bundle["MaxNumberOfLabels"] = Content.MaxNumberOfLabels;
				// SortBy is written as an object with its selectable items and the selected item's
				// text, not as a plain value.
				bundle["SortBy"] = GetSeriesListItems();
			}

			private static JsonBundle CreateSeriesItemBundle(CategoryKey key, string text, bool selected)
			{
				return new JsonBundle
				{
					["value"] = key != null ? key.ToBase64String() : string.Empty,
					["text"] = text,
					["checked"] = selected,
					["enabled"] = true
				};
			}

			private JsonBundle GetSeriesListItems()
			{
				var bundle = new JsonBundle();
				var seriesItems = new List<JsonBundle>();

				var key = this.Content.SortBy;
				var undefinedItemSelected = false;

				// The "None" choice always comes first and is checked when the sort key is
				// CategoryKey.Empty.
				seriesItems.Add(CreateSeriesItemBundle(CategoryKey.Empty, WebControlResources.CombinationChart_SortBy_None, key.Equals(CategoryKey.Empty)));
				if (key.Equals(CategoryKey.Empty))
				{
					bundle["text"] = WebControlResources.CombinationChart_SortBy_None;
					undefinedItemSelected = true;
				}

				// Series choices come from the color axis hierarchy; when the color axis has no
				// CategoryMapper, only "None" and the current key can be listed.
				var categoryMapper = Content.ColorAxis.RowMapper as CategoryMapper;
				var hierarchy = categoryMapper?.Hierarchy;
				if (hierarchy != null)
				{
					var completeIndexSet = hierarchy.Leaves;
					// Leaves are listed only when there are at most 250; with 300 leaves the menu
					// shows just "None" and, through the step below, the current key.
					if (completeIndexSet.Count <= 250)
					{
						foreach (var keyValue in hierarchy.GetNodePathKeysFormatted(completeIndexSet))
						{
							var seriesChoiceKey = CategoryKey.Create(keyValue.Key);
							var label = keyValue.Value;
							var selected = key.Equals(seriesChoiceKey);
							seriesItems.Add(CreateSeriesItemBundle(seriesChoiceKey, label, selected));

							if (selected)
							{
								bundle["text"] = label;
								undefinedItemSelected = true;
							}
						}
					}
				}
				// When no listed item matched the sort key, it is appended as a checked item
				// formatted by SafeFormat, so the current choice is still shown; in that case
				// "text" is left unset.
				if (!undefinedItemSelected)
					seriesItems.Add(CreateSeriesItemBundle(key, CategoryKey.SafeFormat(key, hierarchy), true));

				bundle["items"] = seriesItems;
				return bundle;
			}
		}
	}
}
