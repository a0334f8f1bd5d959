/*
 * Column filter contract that adds an empty-value switch and a settable sequence of unchecked
 * values.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System.Collections.Generic;

    using Elteno.Dxp.Internal;

    internal interface ICheckBoxFilter : IColumnFilter
    {
        bool IncludeEmpty { get; set; }

        [DoNotUseOutsideAssembly]
        IEnumerable<object> UncheckedValues { get; set; }
    }
}
