/*
 * Translates between a waterfall chart's WaterfallOver flags and a single mode choice. Get maps
 * the exact flag value to a WaterfallModeType, or to null for any other value, and pairs it with
 * whether the color axis is categorical. Set applies the reverse mapping to Node, except that a
 * color axis that is not categorical forces both flags whatever mode was requested. The change
 * trigger watches both inputs Get reads, so a change to the flags or to the color axis mode
 * refreshes the setting.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.WaterfallMode
{
    internal class WaterfallModeConfiguration : ConfigurableProperty<WaterfallChart, WaterfallModeSettings>
    {
        public WaterfallModeConfiguration(WaterfallChart visualization) : base(visualization)
        {
        }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.WaterfallMode;

        public static WaterfallModeConfiguration Create(WaterfallChart visualization)
        {
            return new WaterfallModeConfiguration(visualization);
        }

        public override WaterfallModeSettings Get(WaterfallChart visualizationSnapshot)
        {
            // Computed once and carried into every result, the null-mode one included.
            var isColorAxisCategorical = visualizationSnapshot.ColorAxis.AxisMode == AxisMode.Categorical;
            switch (visualizationSnapshot.WaterfallOver)
            {
                // The switch compares the whole flags value, so this case matches only when X and
                // Color are both set and no other bit is.
                case WaterfallOver.X | WaterfallOver.Color:
                    return new WaterfallModeSettings(WaterfallModeType.OverAllCategoryAndColorAxisValues, isColorAxisCategorical);

                // X alone maps to PerCategoricalColor and Color alone to PerValueOnCategoryAxis;
                // Set uses the same pairing in reverse, so the two switches must change together.
                case WaterfallOver.X:
                    return new WaterfallModeSettings(WaterfallModeType.PerCategoricalColor, isColorAxisCategorical);

                case WaterfallOver.Color:
                    return new WaterfallModeSettings(WaterfallModeType.PerValueOnCategoryAxis, isColorAxisCategorical);

                // Any other value, such as no flags set, yields a null Mode, which Set treats as
                // nothing to write.
                default:
                    return new WaterfallModeSettings(null, isColorAxisCategorical);
            }
        }

        public override IEnumerable<string> GetSearchStrings(WaterfallChart modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_Waterfall_Mode_Label;
            yield return Resources.VisualizationPropertiesPanel_Waterfall_Mode_Help_Header;
            yield return Resources.VisualizationPropertiesPanel_Waterfall_Mode_Color;
            yield return Resources.VisualizationPropertiesPanel_Waterfall_Mode_Color_And_X;
            yield return Resources.VisualizationPropertiesPanel_Waterfall_Mode_X;
        }

        public override (WaterfallModeSettings, bool) Set(WaterfallModeSettings settings)
        {
            // A null Mode leaves the chart untouched and hands the settings back as received.
            if (settings.Mode == null)
            {
                return (settings, false);
            }

            // When color axis is continuous, then we have to set WaterfallOver to both values.
            if (Node.ColorAxis.AxisMode != AxisMode.Categorical)
            {
                Node.WaterfallOver = WaterfallOver.Color | WaterfallOver.X;
                // The requested Mode is not consulted on this path, so afterwards Get reports
                // OverAllCategoryAndColorAxisValues whatever was asked for.
                return (settings, false);
            }

            switch (settings.Mode)
            {
                case WaterfallModeType.OverAllCategoryAndColorAxisValues:
                    Node.WaterfallOver = WaterfallOver.Color | WaterfallOver.X;
                    break;

                case WaterfallModeType.PerCategoricalColor:
                    Node.WaterfallOver = WaterfallOver.X;
                    break;

                case WaterfallModeType.PerValueOnCategoryAxis:
                    Node.WaterfallOver = WaterfallOver.Color;
                    break;

                default:
                    // Reached only for a Mode value outside the three named members, for example
                    // an integer cast to the enum.
                    throw new ArgumentException($"Unsupported value for {nameof(settings)}.{nameof(settings.Mode)}, must be member of enum {nameof(WaterfallModeType)}.");
            }
            return (settings, false);
        }

        public override Trigger GetOnChangeTrigger()
        {
            // Both triggers are needed because Get depends on WaterfallOver and also on the color
            // axis's AxisMode.
            var waterfallChartTrigger = Trigger.CreatePropertyTrigger(Node, WaterfallChart.PropertyNames.WaterfallOver);
            var colorAxisTrigger = Trigger.CreatePropertyTrigger(Node.ColorAxis, Axis.PropertyNames.AxisMode);
            return Trigger.CreateCompositeTrigger(waterfallChartTrigger, colorAxisTrigger);
        }
    }
}
