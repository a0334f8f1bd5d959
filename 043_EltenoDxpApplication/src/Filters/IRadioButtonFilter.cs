namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A radio button filter: a single value column filter that shows one button per value.
    /// </summary>
    internal interface IRadioButtonFilter : ISingleValueColumnFilter
    {
    }
}
