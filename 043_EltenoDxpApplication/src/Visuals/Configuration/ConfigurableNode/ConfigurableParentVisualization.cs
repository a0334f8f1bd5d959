/*
 * Variant of ConfigurableVisualization whose metadata is marked as a parent node. It offers no
 * configurable properties of its own. Context menu items, add menu items and triggers are the same
 * as in the base.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableParentVisualization<TVisualization> : ConfigurableVisualization<TVisualization>
        where TVisualization : Visualization
    {
        public ConfigurableParentVisualization(TVisualization visualization) : base(visualization)
        {
        }

        public override ConfigurableNodeMetadata Metadata =>
            new ConfigurableNodeMetadata(Visualization.DocumentNodeId, Visualization.Title,
                ((ITitledItem)Visualization.IVisual).TitleExpression, IconIdentifier, isParent: true);

        /// <summary>
        /// An empty sequence, overriding the base, which would list the visualization's properties.
        /// </summary>
        public override IEnumerable<(IConfigurableProperty, bool)> GetConfigurableProperties()
        {
            yield break;
        }
    }
}
