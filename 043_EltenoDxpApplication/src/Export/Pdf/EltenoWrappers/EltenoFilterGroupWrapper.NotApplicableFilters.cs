using System.Collections.Generic;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wrapper class for a filter container.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoFilterGroupWrapper : IEltenoFilterGroup
    {
        /// <summary>
        ///     Gets or sets FilterContainer object which will be used for EltenoFilterGroupWrapper object.
        /// </summary>
        private readonly FilterGroupCollapsibleTreeNode filterGroup;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoFilterGroupWrapper" /> class.
        /// </summary>
        /// <param name="filterGroup">
        ///     FilterContainer object that will be used for wrapper object.
        /// </param>
        public EltenoFilterGroupWrapper(FilterGroupCollapsibleTreeNode filterGroup)
        {
            // Table groups and subgroups both pass through this constructor, so
            // NotApplicableFilters works for either.
            this.filterGroup = filterGroup;
        }

        /// <summary>
        ///     Gets not applicable items.
        /// </summary>
        public IList<IEltenoApplicableFilter> NotApplicableFilters
        {
            get
            {
                List<IEltenoApplicableFilter> notApplicableFilters = new List<IEltenoApplicableFilter>();
                // The list is rebuilt on each read, in the group's own order.
                foreach (IApplicableFilter notApplicableFilter in this.filterGroup.NotApplicableFilters)
                {
                    notApplicableFilters.Add(new EltenoApplicableFilterWrapper(notApplicableFilter));
                }

                return notApplicableFilters;
            }
        }
    }
}
