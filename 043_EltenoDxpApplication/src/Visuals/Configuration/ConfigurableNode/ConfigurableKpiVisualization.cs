/*
 * Wraps a KPI visualization as a configurable node nested under its KPI chart, using the
 * visualization's own id, title and icon. Metadata is refreshed by a trigger on the KPI's title
 * and on the Title of the chart's nearest Visual ancestor. Delete and duplicate act on the
 * enclosing KpiContent, because the chart's collection holds content items rather than the
 * visualizations themselves. Properties come from both the KPI and the chart, with Description,
 * TrellisBy and Legend removed from the KPI and Data and Legend removed from the chart.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using ResX = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableKpiVisualization : ConfigurableNestedNode<KpiVisualization, KpiChart>, IConfigurableVisualization
    {
        public ConfigurableKpiVisualization(KpiVisualization visualization, KpiChart parent)
            : base(visualization, parent)
        {
        }

        public override ConfigurableNodeMetadata Metadata => new ConfigurableNodeMetadata(
            Nested.DocumentNodeId,
            Nested.Title,
            Nested.IVisual.TitleExpression,
            new IconIdentifier(Nested.TypeId.Name),
            Parent.DocumentNodeId,
            isNested: true);

        public Visualization Visualization => Nested;

        protected override PropertyInvariantName[] ExcludedProperties =>
            new[]
            {
                PropertyInvariantName.Description,
                PropertyInvariantName.TrellisBy,
                PropertyInvariantName.Legend
            };

        protected override PropertyInvariantName[] ExcludedParentProperties =>
            new[]
            {
                PropertyInvariantName.Data,
                PropertyInvariantName.Legend
            };

        public override Trigger GetMetadataTrigger()
        {
            // When the KPI has no IVisual ancestor, null is passed as the first part of the
            // composite trigger.
            return Trigger.CreateCompositeTrigger(
                Nested.GetAncestorInterface<IVisual>()?.GetTitleTrigger(),
                Trigger.CreatePropertyTrigger(Parent.GetAncestor<Visual>(), Visual.PropertyNames.Title));
        }

        protected override IEnumerable<ConfigurableNodeAction> GetContextMenuItemsCore()
        {
            yield return ConfigurableNodeAction.Rename(newName => Nested.Title = newName, ResX.ConfigurableKpiVisualization_GetContextMenuItemsCore___Rename_KPI);
            // Removes from the parent chart's collection the KpiContent that encloses this
            // visualization.
            yield return ConfigurableNodeAction.Delete(() => Parent.KpiCollection.Remove(Nested.GetAncestor<KpiContent>()), ResX.ConfigurableKpiVisualization_GetContextMenuItemsCore___Delete_KPI);
            yield return ConfigurableNodeAction.Duplicate(context =>
            {
                // The chart is found by walking up from the KPI rather than through Parent. The
                // copy's visualization then becomes the active node under the same chart.
                KpiContent newContent = Nested.GetAncestor<KpiChart>().KpiCollection.AddDuplicate(Nested.GetAncestor<KpiContent>());
                context.SetActiveConfigurableNode(newContent.Visualization.DocumentNodeId, Parent.DocumentNodeId);
            },
            ResX.ConfigurableKpiVisualization_GetContextMenuItemsCore___Duplicate_KPI);
        }

        protected override IEnumerable<IConfigurableProperty> GetNodeProperties() => Nested.GetConfigurableProperties();

        protected override IEnumerable<IConfigurableProperty> GetParentNodeProperties() => Parent.GetConfigurableProperties();
    }
}
