/*
 * Column filter contract for list selection: empty and all-value switches, selected values,
 * height, search field and text, and multi-select and show-all flags.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System.Collections.Generic;

    internal interface IListBoxFilter : IColumnFilter
    {
        bool IncludeEmpty { get; set; }
        bool IncludeAllValues { get; set; }

        IEnumerable<object> SelectedValues { get; set; }

        int Height { get; set; }

        bool SearchFieldVisible { get; set; }

        string SearchExpression { get; set; }

        bool MultiSelectMode { get; set; }

        bool ShowAll { get; set; }

        void SetSelectionIgnoreNonPresent(IEnumerable<object> values);
    }
}
