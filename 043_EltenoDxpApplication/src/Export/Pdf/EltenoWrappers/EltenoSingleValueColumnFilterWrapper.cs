using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using System.Collections.ObjectModel;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for SingleValueColumnFilter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoSingleValueColumnFilterWrapper : IEltenoSingleValueColumnFilter
    {
        /// <summary>
        /// Gets or sets SingleValueColumnFilter object which will by used for SingleValueColumnFilterWrapper object.
        /// </summary>
        private readonly SingleValueColumnFilter singleValueColumnFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="EltenoSingleValueColumnFilterWrapper"/> class.
        /// </summary>
        /// <param name="singleValueColumnFilter">SingleValueColumnFilter object.</param>
        public EltenoSingleValueColumnFilterWrapper(SingleValueColumnFilter singleValueColumnFilter)
        {
            this.singleValueColumnFilter = singleValueColumnFilter;
        }

        /// <summary>
        /// Gets a list of SingleValueColumnFilter's selected values.
        /// </summary>
        /// <param name="selectedValues">Active selected value collection of the filter. For example, for ItemFilter, its FilterReference.ActiveValueCollection.</param>
        /// <returns>List of SingleValueColumnFilter selected values.</returns>
        public Collection<object> GetValues(FilterValueCollection selectedValues)
        {
            // Selection is matched by comparing the FilterKey text with ToString of each filter
            // value. Values whose string forms coincide match together.
            Collection<object> filterValues = null;
            List<string> selectedItems = new List<string>();

            // Get selected values of SingleValueColumnFilter.
            foreach (ItemFilterValueInfo filterValueInfo in selectedValues)
            {
                selectedItems.Add(filterValueInfo.FilterKey);
            }

            filterValues = new Collection<object>();
            // The result follows the filter's own value order, not the order of the selection. An
            // empty selection yields an empty collection.
            foreach (object filterValue in this.singleValueColumnFilter.Values)
            {
                // List.Contains is a linear scan, so the cost grows with the number of values
                // times the number of selected items.
                if (selectedItems.Contains(filterValue.ToString()))
                {
                    filterValues.Add(filterValue);
                }
            }

            return filterValues;
        }

        /// <summary>
        /// Apply filter from pattern file.
        /// </summary>
        /// <param name="filterValue">Filter values.</param>
        public void ApplyFilterValue(object filterValue)
        {
            // This assigns the value directly to the filter, replacing its current single value.
            this.singleValueColumnFilter.Value = filterValue;
        }
    }
}
