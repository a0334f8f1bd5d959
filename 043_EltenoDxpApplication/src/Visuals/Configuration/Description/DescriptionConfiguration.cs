/*
 * Exposes a visualization's description text and its show flag to the properties panel as one
 * settings object. Get reads both values into DescriptionSettings, and Set writes back only the
 * parts that are non-null. The change trigger fires when either model property changes. Search
 * strings let the panel match this card by its header, by the tab name or by the current text.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.Description {
    internal class DescriptionConfiguration : ConfigurableProperty<Visualization, DescriptionSettings> {
        private DescriptionConfiguration(Visualization visualization) : base(visualization) { }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.Description;

        public static DescriptionConfiguration Create(Visualization visualization) => 
            new DescriptionConfiguration(visualization);

        public override DescriptionSettings Get(Visualization visualizationSnapshot) => new DescriptionSettings {
            Value = visualizationSnapshot.DescriptionExpression,
            Visible = visualizationSnapshot.ShowDescription
        };

        public override Trigger GetOnChangeTrigger() => Trigger.CreateCompositeTrigger(
            Trigger.CreatePropertyTrigger(Node, Visualization.PropertyNames.Description),
            Trigger.CreatePropertyTrigger(Node, Visualization.PropertyNames.ShowDescription));

        public override IEnumerable<string> GetSearchStrings(Visualization modelSnapshot) {
            yield return Resources.VisualizationPropertiesPanel_Description_Card_Header;
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
            // The current description text is itself searchable, so typing part of it finds this
            // card.
            yield return modelSnapshot.DescriptionExpression;
        }

        /// <summary>
        /// A null field means "leave unchanged", so DescriptionSettings(visible: true) changes only
        /// the show flag. The input is returned as is, paired with false.
        /// </summary>
        public override (DescriptionSettings, bool) Set(DescriptionSettings descriptionSettings) {
            if (descriptionSettings.Value != null) {
                Node.DescriptionExpression = descriptionSettings.Value;
            }

            if (descriptionSettings.Visible != null) {
                Node.ShowDescription = (bool)descriptionSettings.Visible;
            }

            return (descriptionSettings, false);
        }
    }
}
