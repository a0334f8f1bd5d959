/*
 * Creates a data correlation insight module for a single data table. It reports that this insight
 * is supported on the desktop client only, building a new one-element array on each read.
 */
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Internal.Utilities;

#pragma warning disable CS1591

namespace Elteno.Dxp.Application.Insights.DataCorrelation
{
    internal class DataCorrelationInsightModuleCreator : Elteno.Dxp.Application.Insights.SingleTableInsightModuleCreator
    {
        public DataCorrelationInsightModuleCreator()
        {

        }

        internal override SingleTableInsightModule Create(Elteno.Dxp.Data.DataTable model)
        {
            return new DataCorrelationInsightModule(model);
        }
        
        internal override ClientType[] SupportedClients
        {
            get { return new ClientType[] { ClientType.DesktopClient }; }
        }

    }
}
