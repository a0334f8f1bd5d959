/*
 * Extends the base filter contract with a read-only reference to a data column.
 */
namespace Elteno.Dxp.Application.Filters
{
    using Elteno.Dxp.Data;

    internal interface IColumnFilter : IFilterBase
    {
        IDataColumn DataColumnReference { get; }
    }
}
