/*
 * Lists the ways added data can land, from new tables to property values.
 */
namespace Elteno.Dxp.Data.DataRecommendations
{
    internal enum AddDataOutputType
    {
        Table,
        Rows,
        Columns,
        Replace,
        DocumentProperty,
        DataTableProperty,
        DataColumnProperty,
        CalculatedColumns,
        UpdateData
    }
}
