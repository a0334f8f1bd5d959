/*
 * Caches a database schema as a folder-like entry. Table aliases can be attached to it directly,
 * so they show up among its children.
 */
using System.Drawing;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Representation of a CachedDatabaseSchema in the cache.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CachedDataSourceSchema : CachedDataSourceItem<DataSourceSchema>
    {
        /// <summary>
        /// The parent must be a catalog.
        /// </summary>
        public CachedDataSourceSchema(InformationModelCache cache, DataSourceSchema item, CachedDataSourceCatalog parent)
            : base(cache, item, parent, Resources.DataSourceSchemaDisplayName)
        {
        }

        /// <summary>
        /// Parent is resolved lazily from the item's path.
        /// </summary>
        public CachedDataSourceSchema(InformationModelCache cache, DataSourceSchema item)
            : base(cache, item, Resources.DataSourceSchemaDisplayName)
        {
        }

        /// <summary>
        /// Adds the alias to this schema's children.
        /// </summary>
        public override void AddTableAlias(CachedDataSourceTableAlias alias)
        {
            AddChild(alias);
        }

        public override Bitmap Icon
        {
            get { return global::Elteno.Dxp.Forms.Properties.Resources.FolderUser; }
        }
    }
}
