/*
 * Wraps a DataSourceCatalog as a cache item with the catalog display name and the FolderDB icon.
 * Table aliases added to it become its direct children.
 */
using System.Drawing;

using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class CachedDataSourceCatalog : CachedDataSourceItem<DataSourceCatalog>
	{
		public CachedDataSourceCatalog(InformationModelCache cache, DataSourceCatalog item)
			: base(cache, item, Properties.Resources.DataSourceCatalogDisplayName)
		{
		}

		public override void AddTableAlias(CachedDataSourceTableAlias alias)
		{
			AddChild(alias);
		}

		#region Icons

		public override Bitmap Icon
		{
			get { return Properties.Resources.FolderDB; }
		}

		#endregion Icons
	}
}
