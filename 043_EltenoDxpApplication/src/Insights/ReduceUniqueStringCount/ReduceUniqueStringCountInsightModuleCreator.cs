/*
 * Factory that gives each data table its own ReduceUniqueStringCountInsightModule; that module's
 * constructor decides whether it is enabled.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Insights.ReduceUniqueStringCount
{
    /// <summary>
    /// Creates <see cref="ReduceUniqueStringCountInsightModule"/>.
    /// </summary>
    internal class ReduceUniqueStringCountInsightModuleCreator : SingleTableInsightModuleCreator
    {
        internal override SingleTableInsightModule Create(DataTable model)
        {
            return new ReduceUniqueStringCountInsightModule(model);
        }
    }
}
