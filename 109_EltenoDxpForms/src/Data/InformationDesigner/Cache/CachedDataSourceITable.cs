/*
 * Shared base for the table and table-alias cache entries. It fixes the wrapped item type to
 * DataSourceITable and passes construction straight through to the generic cached item.
 */
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Base class for cached data source tables and table aliases.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class CachedDataSourceITable : CachedDataSourceItem<DataSourceITable>
    {
        /// <summary>
        /// The parent may be null; the base class then resolves it lazily from the item's path.
        /// </summary>
        protected CachedDataSourceITable(InformationModelCache cache, DataSourceITable item, CachedDataSourceItem parent, string typeDisplayName) :
            base(cache, item, parent, typeDisplayName)
        {
        }

        /// <summary>
        /// Chains with a null parent.
        /// </summary>
        protected CachedDataSourceITable(InformationModelCache cache, DataSourceITable item, string typeDisplayName) :
            this(cache, item, null, typeDisplayName)
        {
        }
    }
}
