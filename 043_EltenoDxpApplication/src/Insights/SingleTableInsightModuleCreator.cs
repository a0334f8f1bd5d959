/*
 * Contract for creators that build a single-table insight module for a given table.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Insights
{
    internal abstract class SingleTableInsightModuleCreator : InsightModuleCreator
    {

        internal abstract SingleTableInsightModule Create(DataTable model);
    }
}
