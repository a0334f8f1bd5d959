/*
 * Adds three insight module creators to the registrar: data correlation, data relation and
 * reducing the unique string count.
 */
using System;
using Elteno.Dxp.Application.Insights.DataCorrelation;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Insights.DataRelation;
using Elteno.Dxp.Application.Insights.ReduceUniqueStringCount;

namespace Elteno.Dxp.Application.Insights
{
    internal class InsightAddIn : AddIn
    {
        /// <summary>
        /// Override to register Insight Modules.
        /// </summary>
        protected override void RegisterInsightModules(IServiceProvider serviceProvider, InsightModuleRegistrar registrar)
        {
            // Runs the base add-in's own registrations first. The three creators below are added
            // after them.
            base.RegisterInsightModules(serviceProvider, registrar);

            registrar.Register(new DataCorrelationInsightModuleCreator());

            DataRelationInsightModuleCreator dataRelation = new DataRelationInsightModuleCreator();
            registrar.Register(dataRelation);


            registrar.Register(new ReduceUniqueStringCountInsightModuleCreator());
        }
    }
}
