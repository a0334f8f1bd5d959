/*
 * Placeholder node for visual content that has no configurable visualization. It reports metadata
 * with a question mark icon, offers no properties, menu items or add items, and its triggers never
 * fire.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class EmptyConfigurableNode : IConfigurableNode
    {
        private readonly VisualContent visualContent;

        public EmptyConfigurableNode(VisualContent visualContent)
        {
            this.visualContent = visualContent;
        }

        /// <summary>
        /// The content title is passed as both the title and the title expression.
        /// </summary>
        public ConfigurableNodeMetadata Metadata => new ConfigurableNodeMetadata(visualContent.DocumentNodeId, visualContent.Title, visualContent.Title, new IconIdentifier("?"));

        /// <summary>
        /// Null, as in the other nodes, rather than an empty sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems() => null;

        public System.Collections.Generic.IEnumerable<(IConfigurableProperty, bool)> GetConfigurableProperties()
        {
            yield break;
        }

        public System.Collections.Generic.IEnumerable<ConfigurableNodeAction> GetContextMenuItems()
        {
            yield break;
        }

        public Trigger GetMetadataTrigger() => Trigger.NeverTrigger;

        public Trigger GetPropertiesTrigger() => Trigger.NeverTrigger;
    }
}
