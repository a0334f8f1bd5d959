/*
 * Exposes a box plot's 95 percent confidence interval switch as one configurable property. Get
 * copies the flag from a model snapshot into settings. Set writes the flag back to the node. The
 * change trigger watches only that property, so the panel is told to refresh when it changes. Two
 * resource strings, the card header and the configuration tab name, let search find this property.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Configuration.ConfidenceInterval;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfidenceInterval
{
    internal sealed class ConfidenceIntervalConfiguration : ConfigurableProperty<BoxPlot, ConfidenceIntervalSettings>
    {
        private ConfidenceIntervalConfiguration(BoxPlot boxPlot) : base(boxPlot)
        {
        }

        public static ConfidenceIntervalConfiguration Create(BoxPlot boxPlot) => new ConfidenceIntervalConfiguration(boxPlot);

        public override PropertyInvariantName InvariantName => PropertyInvariantName.ConfidenceInterval;

        public override ConfidenceIntervalSettings Get(BoxPlot modelSnapshot) => new ConfidenceIntervalSettings(modelSnapshot.Show95PercentConfidenceInterval);

        public override Trigger GetOnChangeTrigger() => Trigger.CreatePropertyTrigger(Node, BoxPlot.PropertyNames.Show95PercentConfidenceInterval);

        public override IEnumerable<string> GetSearchStrings(BoxPlot modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_ConfidenceInterval_Card_Header;
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
        }

        /// <summary>
        /// Returns the incoming settings unchanged, paired with false.
        /// </summary>
        public override (ConfidenceIntervalSettings, bool) Set(ConfidenceIntervalSettings settings)
        {
            // A settings object whose IsEnabled is null leaves the node's flag as it was, so the
            // caller can omit the value without turning the interval off.
            if (settings.IsEnabled.HasValue)
            {
                Node.Show95PercentConfidenceInterval = settings.IsEnabled.Value;
            }

            return (settings, false);
        }
    }
}
