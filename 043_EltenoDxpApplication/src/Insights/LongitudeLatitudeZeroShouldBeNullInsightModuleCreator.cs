/*
 * Supplies the long/lat zero-coordinate module for a data table through the single-table creator
 * contract.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Insights
{
    internal class LongitudeLatitudeZeroShouldBeNullInsightModuleCreator : SingleTableInsightModuleCreator
    {

        internal override SingleTableInsightModule Create(DataTable model)
        {
            return new LongitudeLatitudeZeroShouldBeNullInsightModule(model);
        }
    }
}
