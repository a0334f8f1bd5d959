/*
 * Column filter contract whose whole state is a single settable string value.
 */
namespace Elteno.Dxp.Application.Filters
{
    internal interface ITextFilter : IColumnFilter
    {
        string Value { get; set; }
    }
}
