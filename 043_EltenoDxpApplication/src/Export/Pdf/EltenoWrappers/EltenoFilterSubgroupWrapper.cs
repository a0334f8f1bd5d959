using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wrapper class for filter subgroups.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoFilterSubgroupWrapper : EltenoFilterGroupWrapper
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoFilterSubgroupWrapper" /> class.
        /// </summary>
        /// <param name="filterSubGroup">Filter subgroup object.</param>
        public EltenoFilterSubgroupWrapper(FilterSubGroup filterSubGroup)
            : base(filterSubGroup)
        {
        }
    }
}
