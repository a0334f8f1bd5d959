/*
 * Column filter contract holding two value ranges, an empty-value switch and a visual scale.
 */
namespace Elteno.Dxp.Application.Filters
{
    internal interface IRangeFilter : IColumnFilter
    {
        bool IncludeEmpty { get; set; }

        ValueRange ValueDataRange { get; set; }

        ValueRange ValueRange { get; set; }

        VisualScale VisualScale { get; set; }
    }
}
