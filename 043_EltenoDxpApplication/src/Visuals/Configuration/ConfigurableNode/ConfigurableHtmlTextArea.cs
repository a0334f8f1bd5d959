/*
 * Exposes a visual content node, such as a text area, as a configurable node that stands alone
 * rather than nesting under a parent. It offers renaming and a single property that controls
 * whether the content is included in bookmarks. It has no add menu.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Configuration.IncludeConfigurationInBookmark;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using ResX = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal sealed class ConfigurableHtmlTextArea : IConfigurableNode
    {
        private readonly VisualContent node;

        public ConfigurableHtmlTextArea(VisualContent node)
        {
            this.node = node;
        }

        /// <summary>
        /// Metadata is rebuilt on every read and is not marked as nested.
        /// </summary>
        public ConfigurableNodeMetadata Metadata => new ConfigurableNodeMetadata(node.DocumentNodeId, node.Title, node.IVisual.TitleExpression, new IconIdentifier(node.TypeId.Name));

        public Trigger GetMetadataTrigger()
        {
            // Returns null when the node has no IVisual ancestor.
            return node.GetAncestorInterface<IVisual>()?.GetTitleTrigger();
        }

        public Trigger GetPropertiesTrigger()
        {
            // The property list never changes, so this trigger never fires.
            return Trigger.NeverTrigger;
        }

        public IEnumerable<ConfigurableNodeAction> GetContextMenuItems()
        {
            yield return ConfigurableNodeAction.Rename(newName => node.Title = newName, ResX.ConfigurableHtmlTextArea_GetContextMenuItems___Rename_text_area);
        }

        /// <summary>
        /// Null rather than an empty sequence.
        /// </summary>
        public IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems() => null;

        public IEnumerable<(IConfigurableProperty, bool)> GetConfigurableProperties()
        {
            yield return (IncludeInBookmarkConfiguration.Create(node), false);
        }
    }
}
