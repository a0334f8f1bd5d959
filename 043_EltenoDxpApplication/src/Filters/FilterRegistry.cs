/*
 * Keeps the filter add-ins registered with the extension registry. Adding a filter goes through
 * the base class's modification check, and reading the list goes through its reading check.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
    internal class FilterRegistry : ExtensionRegistry
    {
        private readonly List<IFilterAddIn> filters = new List<IFilterAddIn>();

        [DoNotUseOutsideAssembly]
        internal void RegisterFilter(IFilterAddIn filter)
        {
            // The base check decides whether registration is allowed right now, and it runs before
            // the list is touched.
            ValidateModificationAllowed();
            filters.Add(filter);
        }

        internal IList<IFilterAddIn> Filters
        {
            get
            {
                ValidateReadingAllowed();
                // Returns a fresh list built from the registered filters, so adding to or removing
                // from the result does not change the registry.
                return new List<IFilterAddIn>(filters);
            }
        }
    }
}
