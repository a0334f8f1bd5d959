/*
 * Contract for the loader that supplies roots, children, ancestors, search results and details to
 * the library's browse, search and detail calls.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Adapters.Composite.Properties;

namespace Elteno.Dxp.Data.Adapters.Composite.Library
{
    internal interface IAdapterLibraryLoader
    {
        IEnumerable<AdapterLibraryItem> GetRoots();
        IEnumerable<AdapterLibraryItem> GetChildrenOf(AdapterLibraryItemInfo item);
        IEnumerable<AdapterLibraryItem> Search(AdapterLibrarySearchExpression expression);
        /// <summary>
        /// The returned items form the folder path when browsing below a parent.
        /// </summary>
        IEnumerable<AdapterLibraryItem> GetAncestorsOf(AdapterLibraryItemInfo item);
        IEnumerable<LocalizedKeyValuePair> GetDetails(AdapterLibraryItemInfo item);
    }
}
