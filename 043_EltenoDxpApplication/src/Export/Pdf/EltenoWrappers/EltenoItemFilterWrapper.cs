using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for ItemFilter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoItemFilterWrapper : EltenoSingleValueColumnFilterWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EltenoItemFilterWrapper" /> class.
        /// </summary>
        /// <param name="itemFilter">ItemFilter object.</param>
        public EltenoItemFilterWrapper(ItemFilter itemFilter)
            : base(itemFilter)
        {
        }
    }
}
