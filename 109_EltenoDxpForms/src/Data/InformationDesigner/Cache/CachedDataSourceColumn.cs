/*
 * Wraps a DataSourceColumn as a cache item. Its constructors take a parent table, a parent table
 * alias, or no parent argument, and all use the column display name.
 */
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class CachedDataSourceColumn : CachedDataSourceIColumn
	{
		public CachedDataSourceColumn(InformationModelCache cache, DataSourceColumn item, CachedDataSourceTable table) : base(cache, item, table, Properties.Resources.DataSourceColumnDisplayName)
		{
		}

		public CachedDataSourceColumn(InformationModelCache cache, DataSourceColumn item, CachedDataSourceTableAlias table) : base(cache, item, table, Properties.Resources.DataSourceColumnDisplayName)
		{
		}

        public CachedDataSourceColumn(InformationModelCache cache, DataSourceColumn item) : base(cache, item, Properties.Resources.DataSourceColumnDisplayName)
        {
        }

        /// <summary>
        /// Casts Parent: a null Parent yields null, and a parent of another type throws
        /// InvalidCastException.
        /// </summary>
        public CachedDataSourceITable Table
		{
			get { return (CachedDataSourceITable)Parent; }
		}
	}
}
