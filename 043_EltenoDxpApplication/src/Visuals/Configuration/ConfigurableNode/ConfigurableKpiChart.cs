/*
 * Exposes a KPI chart as a configurable parent node whose add menu has a single entry, labelled
 * and given its icon from the KPI visualization identifier. Choosing it appends new KPI content to
 * the chart's collection and makes that content's visualization the active node, with the chart as
 * its parent.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableKpiChart : ConfigurableParentVisualization<KpiChart>
    {
        public ConfigurableKpiChart(KpiChart visualization)
            : base(visualization)
        {
        }

        public override IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems()
        {
            yield return CreateAddAction<CalculatedValueMiniatureVisualization>(VisualTypeIdentifiers.KpiVisualization);
        }

        private ConfigurableNodeAddAction CreateAddAction<T>(TypeIdentifier identifier) where T : MiniatureVisualization
        {
            return new ConfigurableNodeAddAction(identifier.Name,
                identifier.DisplayName,
                new IconIdentifier(identifier.Name),
                context =>
                {
                    KpiChart kpi = Visualization;
                    // Inserting at KpiCollection.Count appends, so a chart with two KPIs gets the
                    // new one at index 2.
                    KpiContent newContent = kpi.KpiCollection.InsertNew(kpi.KpiCollection.Count);
                    context.SetActiveConfigurableNode(newContent.Visualization.DocumentNodeId, kpi.DocumentNodeId);
                });
        }
    }
}
