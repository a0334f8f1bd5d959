/*
 * Caches a database table as an entry with its own folder icon. Everything else comes from the
 * shared table base class.
 */
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Representation of a CachedDatabaseTable in the cache.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CachedDataSourceTable : CachedDataSourceITable
    {
        /// <summary>
        /// The parent must be a schema.
        /// </summary>
        public CachedDataSourceTable(InformationModelCache cache, DataSourceTable item, CachedDataSourceSchema parent)
            : base(cache, item, parent, Resources.DataSourceTableDisplayName)
        {

        }

        /// <summary>
        /// Parent is resolved lazily from the item's path.
        /// </summary>
        public CachedDataSourceTable(InformationModelCache cache, DataSourceTable item)
            : base(cache, item, Resources.DataSourceTableDisplayName)
        {
        }

        public override Bitmap Icon
        {
            get { return global::Elteno.Dxp.Forms.Properties.Resources.FolderTable; }
        }
    }
}
