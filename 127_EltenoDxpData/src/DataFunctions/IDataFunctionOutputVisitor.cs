/*
 * Visitor over the six data function output kinds, with one Visit overload per output type
 * returning T.
 */
namespace Elteno.Dxp.Data.DataFunctions
{    
    internal interface IDataFunctionOutputVisitor<T>
    {
        T Visit(ColumnsOutput output);
        T Visit(JoinOutput output);
        T Visit(PropertyOutput output);
        T Visit(ReplaceDataOutput output);
        T Visit(RowsOutput output);
        T Visit(TableOutput output);
    }     
}
