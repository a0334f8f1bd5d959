/*
 * Adapts a document visualization into a configurable node. The metadata combines the node id,
 * title, title expression and an icon built from the type name. Context menu commands maximize,
 * rename, delete and duplicate the visualization through its page ancestor. Properties come from
 * the visualization itself, each paired with false. A properties trigger can be supplied by the
 * caller, and a metadata trigger watches the title and, for mod visualizations, the mod
 * definition.
 */
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableVisualization<TVisualization> : IConfigurableVisualization, IConfigurableNode
        where TVisualization : Visualization
    {
        private readonly Func<Trigger> propertiesTrigger;
        private readonly TVisualization visualization;

        /// <summary>
        /// When no trigger factory is passed, a factory that returns NeverTrigger is stored, so
        /// GetPropertiesTrigger never has to check for null.
        /// </summary>
        public ConfigurableVisualization(TVisualization visualization, Func<Trigger> propertiesTrigger = null)
        {
            this.visualization = visualization;
            this.propertiesTrigger = propertiesTrigger ?? (() => Trigger.NeverTrigger);
        }

        /// <summary>
        /// Casts IVisual to ITitledItem to read the title expression; the cast throws if IVisual
        /// does not implement it.
        /// </summary>
        public virtual ConfigurableNodeMetadata Metadata => new ConfigurableNodeMetadata(Visualization.DocumentNodeId, Visualization.Title,
            ((ITitledItem)Visualization.IVisual).TitleExpression, IconIdentifier);

        protected TVisualization Visualization => visualization;
        Visualization IConfigurableVisualization.Visualization => visualization;

        /// <summary>
        /// Mod visualizations add the mod reference id to the icon, which is null when there is no
        /// reference; other visualizations use only the type name.
        /// </summary>
        protected IconIdentifier IconIdentifier => visualization is ModVisualization mod
            ? new IconIdentifier(visualization.TypeId.Name, mod.ModReference?.Id)
            : new IconIdentifier(visualization.TypeId.Name);

        public Trigger GetPropertiesTrigger() => propertiesTrigger();

        /// <summary>
        /// Items come in a fixed order: Maximize, Rename, Delete, Duplicate. Each lambda looks up
        /// the page ancestor when it is invoked, not when the item is built.
        /// </summary>
        public IEnumerable<ConfigurableNodeAction> GetContextMenuItems()
        {
            yield return ConfigurableNodeAction.Maximize(context =>
                {
                    // Sets the page to show the active visual maximized, then makes this visual
                    // active, so the flag and the active visual change together.
                    visualization.GetAncestor<Page>().ShowActiveVisualMaximized = true;
                    context.SetActiveVisual(visualization.Visual);
                }, Resources.ConfigurableVisualization_GetContextMenuItems___Maximize_visualization);
            yield return ConfigurableNodeAction.Rename(newName => visualization.Title = newName, Resources.ConfigurableVisualization_GetContextMenuItems___Rename_visualization);
            yield return ConfigurableNodeAction.Delete(
                () => visualization.GetAncestor<Page>().RemoveVisualContent(visualization), Resources.ConfigurableVisualization_GetContextMenuItems___Delete_visualization);
            // Duplicates the enclosing Visual, not the visualization itself, adding the copy to
            // the page's Visuals.
            yield return ConfigurableNodeAction.Duplicate(
                _ => visualization.GetAncestor<Page>().Visuals.AddDuplicate(visualization.GetAncestor<Visual>()), Resources.ConfigurableVisualization_GetContextMenuItems___Duplicate_visualization);
        }

        public virtual IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems() => null;

        public virtual IEnumerable<(IConfigurableProperty, bool)> GetConfigurableProperties() =>
            Visualization.GetConfigurableProperties().Select(p => (p, false));

        /// <summary>
        /// Combines the title trigger of the nearest IVisual ancestor with, for mod visualizations,
        /// a trigger on the mod reference's definition.
        /// </summary>
        public virtual Trigger GetMetadataTrigger()
        {
            var triggers = new List<Trigger>
            {
                visualization.GetAncestorInterface<IVisual>()?.GetTitleTrigger(),
            };

            if (visualization is ModVisualization modVisualization)
                triggers.Add(Trigger.CreateMutablePropertyTrigger<ManagedModDefinition>(modVisualization, ModVisualization.PropertyNames.ModReference, ManagedModDefinition.PropertyNames.ModDefinition));

            return Trigger.CreateCompositeTrigger(triggers.ToArray());
        }
    }
}
