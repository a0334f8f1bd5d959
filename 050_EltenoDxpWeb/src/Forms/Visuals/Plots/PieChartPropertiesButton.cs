/*
 * Builds the properties panel for a pie chart. The outer button creates a nested VisualProperties
 * object wired to the chart's visual attributes, its marker size and its size, sector size and
 * color axis trays. Settings flow both ways under shared string keys: CreateSettingsCore writes
 * the current values into the JSON bundle, and ApplyActionCore parses callbacks back onto the
 * chart. A key added on one side therefore needs its counterpart on the other.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal sealed class PieChartPropertiesButton : VisualPropertiesWebControl<PieChart>
	{
		public PieChartPropertiesButton(PieChart visual, Guid plotWebViewId)
			: base(visual, plotWebViewId)
		{
		}

		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			return new PieChartProperties(Content);
		}

		private sealed class PieChartProperties : VisualProperties<PieChart>
		{
			public PieChartProperties(PieChart pieChart) : base(pieChart)
			{
				// A change to any of these visual attribute properties, or to the chart's
				// MarkerSize, runs HandleUpdates.
				Trigger visualAttributeTrigger = Trigger.CreatePropertyTrigger(Content.VisualAttributes, new PropertyName[]
				{
					PieChartVisualAttributes.PropertyNames.SortSectorsBySize,
					PieChartVisualAttributes.PropertyNames.LabelCategory,
					PieChartVisualAttributes.PropertyNames.LabelPercentage,
					PieChartVisualAttributes.PropertyNames.LabelPercentageDecimalDigits,
					PieChartVisualAttributes.PropertyNames.LabelPercentageLimit,
					PieChartVisualAttributes.PropertyNames.LabelPosition,
					PieChartVisualAttributes.PropertyNames.LabelValue,
					PieChartVisualAttributes.PropertyNames.LabelVisibility,
					PieChartVisualAttributes.PropertyNames.MaxNumberOfLabels
				});

				Trigger sizeTrigger = Trigger.CreatePropertyTrigger(Content, PieChart.PropertyNames.MarkerSize);
				AddEventHandler(HandleUpdates, visualAttributeTrigger, sizeTrigger);
				AddAdditionalControl("SizeByExpression", new AxisTrayWebViewControl(pieChart.SizeAxis));
				AddAdditionalControl("SectorSizeByExpression", new AxisTrayWebViewControl(pieChart.SectorSizeAxis));
				AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(pieChart.ColorAxis));
			}

			protected override void CreateSettingsCore(JsonBundle bundle)
			{
				bundle["SortSectorsBySize"] = Content.VisualAttributes.SortSectorsBySize;
				// The key PieSizeValue carries MarkerSize, which lives on the chart rather than on
				// its visual attributes; ApplyActionCore writes it back under the same key.
				bundle["PieSizeValue"] = Content.MarkerSize;
				bundle["LabelPercentage"] = Content.VisualAttributes.LabelPercentage;
				bundle["LabelValue"] = Content.VisualAttributes.LabelValue;
				bundle["LabelCategory"] = Content.VisualAttributes.LabelCategory;
				// LabelVisibility and LabelPosition go out as enum names, which Enum.TryParse in
				// ApplyActionCore turns back into values.
				bundle["LabelVisibility"] = Content.VisualAttributes.LabelVisibility.ToString();
				bundle["LabelPosition"] = Content.VisualAttributes.LabelPosition.ToString();
				bundle["MaxNumberOfLabels"] = Content.VisualAttributes.MaxNumberOfLabels;
				bundle["LabelPercentageLimit"] = Content.VisualAttributes.LabelPercentageLimit;
				bundle["LabelPercentageDecimalDigits"] = Content.VisualAttributes.LabelPercentageDecimalDigits;
			}

			/// <summary>
			/// Every recognized identifier returns true whether or not its argument parses; a value
			/// that fails to parse leaves the property as it was. Unrecognized identifiers fall
			/// through to the base class.
			/// </summary>
			protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
			{
				if (string.Equals("SortSectorsBySize", callbackIdentifier, StringComparison.Ordinal))
				{
					// bool.TryParse ignores case, so "true" and "True" both work, while "1" is
					// rejected.
					if (bool.TryParse(arguments, out bool result))
					{
						Content.VisualAttributes.SortSectorsBySize = result;
					}

					return true;
				}
				else if (string.Equals("PieSizeValue", callbackIdentifier, StringComparison.Ordinal))
				{
					// Only the pie size is parsed with the invariant culture and NumberStyles.Any,
					// so a dot is the decimal separator whatever the server culture, e.g. "0.5"
					// yields 0.5. The integer cases below use the default overload and the current
					// culture.
					if (float.TryParse(arguments, NumberStyles.Any, CultureInfo.InvariantCulture, out float result))
					{
						Content.MarkerSize = result;
					}

					return true;
				}
				else if (string.Equals("LabelPercentage", callbackIdentifier, StringComparison.Ordinal))
				{
					if (bool.TryParse(arguments, out bool result))
					{
						Content.VisualAttributes.LabelPercentage = result;
					}

					return true;
				}
				else if (string.Equals("LabelValue", callbackIdentifier, StringComparison.Ordinal))
				{
					if (bool.TryParse(arguments, out bool result))
					{
						Content.VisualAttributes.LabelValue = result;
					}

					return true;
				}
				else if (string.Equals("LabelCategory", callbackIdentifier, StringComparison.Ordinal))
				{
					if (bool.TryParse(arguments, out bool result))
					{
						Content.VisualAttributes.LabelCategory = result;
					}

					return true;
				}
				else if (string.Equals("LabelVisibility", callbackIdentifier, StringComparison.Ordinal))
				{
					if (Enum.TryParse(arguments, out LabelVisibility result))
					{
						Content.VisualAttributes.LabelVisibility = result;
					}

					return true;
				}
				else if (string.Equals("LabelPosition", callbackIdentifier, StringComparison.Ordinal))
				{
					if (Enum.TryParse(arguments, out LabelPosition result))
					{
						Content.VisualAttributes.LabelPosition = result;
					}

					return true;
				}
				else if (string.Equals("MaxNumberOfLabels", callbackIdentifier, StringComparison.Ordinal))
				{
					// No bounds are applied to the three integer settings here; whatever
					// int.TryParse yields, zero and negatives included, is assigned to the visual
					// attributes.
					if (int.TryParse(arguments, out int result))
					{
						Content.VisualAttributes.MaxNumberOfLabels = result;
					}

					return true;
				}
				else if (string.Equals("LabelPercentageLimit", callbackIdentifier, StringComparison.Ordinal))
				{
					if (int.TryParse(arguments, out int result))
					{
						Content.VisualAttributes.LabelPercentageLimit = result;
					}

					return true;
				}
				else if (string.Equals("LabelPercentageDecimalDigits", callbackIdentifier, StringComparison.Ordinal))

				{
					if (int.TryParse(arguments, out int result))
					{
						Content.VisualAttributes.LabelPercentageDecimalDigits = result;
					}

					return true;
				}
				return base.ApplyActionCore(callbackIdentifier, arguments);
			}
		}
	}
}
