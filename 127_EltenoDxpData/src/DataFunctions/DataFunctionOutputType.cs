/*
 * Lists the kinds of output a data function can produce, including None.
 */
namespace Elteno.Dxp.Data.DataFunctions
{
    internal enum DataFunctionOutputType
    {
        ColumnProperty,
        DataTableProperty,
        DocumentProperty,
        Table,
        Columns,
        Rows,
        Join,
        ReplaceData,
        None

    }
}
