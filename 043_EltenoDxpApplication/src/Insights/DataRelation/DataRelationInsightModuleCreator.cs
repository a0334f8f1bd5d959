/*
 * Creates a DataRelationInsightModule over a given table collection, through the
 * AllTablesInsightModuleCreator base.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Insights.DataRelation
{
    internal class DataRelationInsightModuleCreator : AllTablesInsightModuleCreator
    {
        internal override AllTablesInsightModule Create(DataTableCollection model)
        {
            return new DataRelationInsightModule(model);
        }
    }
}
