/*
 * Wraps one column of a graphical table as a configurable node nested under that table. The node's
 * id and icon come from the column's miniature visualization, while its title is the column's own
 * title. Metadata is refreshed by a trigger that watches both the column's title and the Title of
 * the table's nearest Visual ancestor. The context menu offers rename, delete and duplicate for
 * the column, and the property list draws on both the miniature and the parent table.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using ResX = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableGraphicalTableColumn : ConfigurableNestedNode<GraphicalTableColumn, GraphicalTable>, IConfigurableVisualization
    {
        public ConfigurableGraphicalTableColumn(GraphicalTableColumn column, GraphicalTable parent)
            : base(column, parent)
        {
        }

        /// <summary>
        /// The id is the miniature's id rather than the column's, matching the id that the add and
        /// duplicate actions pass to SetActiveConfigurableNode.
        /// </summary>
        public override ConfigurableNodeMetadata Metadata => new ConfigurableNodeMetadata(
            Nested.Visualization.DocumentNodeId,
            Nested.Title,
            ((ITitledItem)Nested).TitleExpression,
            new IconIdentifier(Nested.Visualization.TypeId.Name),
            Parent.DocumentNodeId,
            isNested: true);

        public Visualization Visualization => Nested.Visualization;

        /// <summary>
        /// Description, Data, Legend and Marking are filtered out of the miniature's properties.
        /// </summary>
        protected override PropertyInvariantName[] ExcludedProperties =>
            new[]
            {
                PropertyInvariantName.Description,
                PropertyInvariantName.Data,
                PropertyInvariantName.Legend,
                PropertyInvariantName.Marking
            };

        /// <summary>
        /// An empty array, so no property of the parent table is filtered out.
        /// </summary>
        protected override PropertyInvariantName[] ExcludedParentProperties => new PropertyInvariantName[0];

        public override Trigger GetMetadataTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                ((IVisual)Nested).GetTitleTrigger(),
                Trigger.CreatePropertyTrigger(Parent.GetAncestor<Visual>(), Visual.PropertyNames.Title));
        }

        protected override IEnumerable<ConfigurableNodeAction> GetContextMenuItemsCore()
        {
            yield return ConfigurableNodeAction.Rename(newName => Nested.Title = newName, ResX.ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Rename_column);
            // The collection is found by walking up from the column rather than through Parent.
            yield return ConfigurableNodeAction.Delete(() => Nested.GetAncestor<GraphicalTableColumnCollection>().Remove(Nested), ResX.ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Delete_column);
            yield return ConfigurableNodeAction.Duplicate(context =>
            {
                // AddDuplicate returns the copy, whose miniature then becomes the active node
                // under the same parent table.
                GraphicalTableColumn res = Nested.GetAncestor<GraphicalTableColumnCollection>().AddDuplicate(Nested);
                context.SetActiveConfigurableNode(res.Visualization.DocumentNodeId, Parent.DocumentNodeId);
            }, ResX.ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Duplicate_column);
        }

        protected override IEnumerable<IConfigurableProperty> GetNodeProperties() => Nested.Visualization.GetConfigurableProperties();

        protected override IEnumerable<IConfigurableProperty> GetParentNodeProperties() => Parent.GetConfigurableProperties();
    }
}
