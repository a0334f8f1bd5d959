/*
 * Exposes a KPI visualization's time axis as a configurable property. Get reads the X-axis
 * expression and ShowXLabelInTile into TimeAxisSettings, and Set writes them back. Set never asks
 * for a refresh.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    internal class TimeAxisConfiguration : ConfigurableProperty<KpiVisualization, TimeAxisSettings>
    {
        public TimeAxisConfiguration(KpiVisualization kpiVisualization) : base(kpiVisualization) { }
        public override PropertyInvariantName InvariantName => PropertyInvariantName.TimeAxis;

        public override TimeAxisSettings Get(KpiVisualization kpiVisualization)
        {
            return new TimeAxisSettings(
                kpiVisualization.XAxis.Expression,
                kpiVisualization.ShowXLabelInTile);
        }

        public override (TimeAxisSettings, bool) Set(TimeAxisSettings settings)
        {
            //Ignore if invalid
            if (settings.Expression != null && settings.Expression.IsCategorical())
            {
                // Only a non-null categorical expression is assigned; other expressions leave the
                // axis unchanged without reporting an error.
                Node.XAxis.Expression = settings.Expression;
            }

            // A null ShowTimeLabel leaves the tile label setting as it is.
            if (settings.ShowTimeLabel.HasValue)
            {
                Node.ShowXLabelInTile = settings.ShowTimeLabel.Value;
            }
            return (settings, false);
        }

        public override Dictionary<AxisTrayKey, Axis> GetAxes()
        {
            // The time axis is shown as the single axis under the CardHeader tray key.
            return new Dictionary<AxisTrayKey, Axis> { { AxisTrayKey.CardHeader, Node.XAxis } };
        }

        public override Trigger GetOnChangeTrigger()
        {
            // Only a change to ShowXLabelInTile fires this trigger.
            return Trigger.CreatePropertyTrigger(Node, KpiVisualization.PropertyNames.ShowXLabelInTile);
        }

        public override IEnumerable<string> GetSearchStrings(KpiVisualization modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
            yield return Resources.VisualizationPropertiesPanel_Time_Axis_Header;
            yield return Resources.VisualizationPropertiesPanel_Time_Axis_Search_Terms;
            yield return Resources.VisualizationPropertiesPanel_Time_Axis_Show_Time_Label;
            yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
            // The current expression text is also searchable, alongside the fixed resource
            // strings.
            yield return modelSnapshot.XAxis.Expression;
        }
    }
}
