/*
 * Exposes a graphical table as a configurable parent node whose add menu offers four kinds of
 * miniature column: calculated value, icon, sparkline and bullet graph. Each menu entry takes its
 * name, display name and icon from the miniature's type identifier. Choosing an entry appends a
 * new column of that miniature type to the table and makes the new miniature the active node, with
 * the table recorded as its parent.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableGraphicalTable : ConfigurableParentVisualization<GraphicalTable>
    {
        public ConfigurableGraphicalTable(GraphicalTable visualization)
            : base(visualization)
        {
        }

        public override IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems()
        {
            yield return CreateAddAction<CalculatedValueMiniatureVisualization>(VisualTypeIdentifiers.CalculatedValueMiniatureVisualization);
            yield return CreateAddAction<IconMiniatureVisualization>(VisualTypeIdentifiers.IconMiniatureVisualization);
            yield return CreateAddAction<SparklineMiniatureVisualization>(VisualTypeIdentifiers.SparklineMiniatureVisualization);
            yield return CreateAddAction<BulletGraphMiniatureVisualization>(VisualTypeIdentifiers.BulletGraphMiniatureVisualization);
        }

        private ConfigurableNodeAddAction CreateAddAction<T>(TypeIdentifier identifier) where T : MiniatureVisualization
        {
            // The entry's icon is looked up by the identifier's Name, the same string that serves
            // as the action's name.
            return new ConfigurableNodeAddAction(identifier.Name,
             identifier.DisplayName,
             new IconIdentifier(identifier.Name),
            context =>
            {
                GraphicalTable table = Visualization;
                // Inserting at Columns.Count appends, so a table with three columns gets the new
                // one at index 3.
                table.Columns.InsertNew<T>(table.Columns.Count, out T newVisualization);
                // The cast gives access to the new miniature's DocumentNodeId, which becomes the
                // active node's id.
                context.SetActiveConfigurableNode(((DocumentNode)newVisualization).DocumentNodeId, table.DocumentNodeId);
            });
        }
    }
}
