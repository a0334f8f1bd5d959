/*
 * Visitor over data operation kinds, with one Visit overload per concrete operation class, each
 * returning T. An implementer supplies behavior for every operation type in one place.
 */
namespace Elteno.Dxp.Data.DataOperations
{
    internal interface IDataOperationVisitor<T>
    {
        T Visit(AddColumnsOperation operation);
        T Visit(AddRowsOperation operation);
        T Visit(CalculationOperation operation);
        T Visit(DataConnectionOnDemandOperation operation);
        T Visit(DataConnectionOperation operation);
        T Visit(DataFunctionOperation operation);
        T Visit(DataSourceOperation operation);
        T Visit(DataTableDataSourceOperation operation);
        T Visit(DataTransformationsOperation operation);
        T Visit(FreezeColumnOperation operation);
        T Visit(InformationLinkOnDemandOperation operation);
        T Visit(RemoveColumnsOperation operation);
        /// <summary>
        /// Adding an operation class needs a new overload here, and every implementer must then
        /// provide it.
        /// </summary>
        T Visit(RemoveRowsOperation operation);
    }
}
