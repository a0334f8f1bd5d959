namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// An item filter: a single value column filter that steps through the values with a slider.
    /// </summary>
    internal interface IItemFilter : ISingleValueColumnFilter
    {
    }
}
