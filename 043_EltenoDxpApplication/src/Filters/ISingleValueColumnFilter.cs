/*
 * Column filter contract with one settable value, two display flags and a read-only list of
 * values.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System.Collections;

    internal interface ISingleValueColumnFilter : IColumnFilter
    {
        object Value { get; set; }

        bool AllowAll { get; set; }

        bool ShowNone { get; set; }

        IList Values { get; }
    }
}
