/*
 * Caches a table alias, which differs from a table only in its display name and icon.
 */
using System.Drawing;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Cached representation of a CachedDatabaseTableAlias.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CachedDataSourceTableAlias : CachedDataSourceITable
    {
        /// <summary>
        /// The parent must be a schema.
        /// </summary>
        public CachedDataSourceTableAlias(InformationModelCache cache, DataSourceTableAlias item, CachedDataSourceSchema parent)
            : base(cache, item, parent, Resources.DataSourceTableAliasDisplayName)
        {
        }

        /// <summary>
        /// Parent is resolved lazily from the item's path.
        /// </summary>
        public CachedDataSourceTableAlias(InformationModelCache cache, DataSourceTableAlias item)
            : base(cache, item, Resources.DataSourceTableAliasDisplayName)
        {
        }

        public override Bitmap Icon
        {
            get { return global::Elteno.Dxp.Forms.Properties.Resources.FolderTableAlias; }
        }
    }
}
