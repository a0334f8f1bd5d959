/*
 * Represents a catalog of a data source as a root data source item whose relative path is the path
 * separator followed by the catalog name. It converts back to a DataSourceElementPath that carries
 * the data source id, the data source name and the catalog. A default model is built by creating a
 * folder, then asking each child listed by the information model manager to build its own model
 * inside that folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using DataSourceElement = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElement;
using DataSourceElementPath = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElementPath;

namespace Elteno.Dxp.Data.InformationModel
{
	[DoNotUseOutsideAssembly]
	internal sealed class DataSourceCatalog : DataSourceItem
	{
		public DataSourceCatalog(DataSourceElementPath path)
			: base(GuidConverter.Convert(path.dataSourceId), path.dataSourceName, path.catalog, DataSourceItemType.DataSourceCatalog, BuildPath(path))
		{
		}

		public DataSourceCatalog(Guid dataSourceId, string dataSourceName, DataSourceElement element)
			: base(dataSourceId, dataSourceName, element, DataSourceItemType.DataSourceCatalog, BuildPath(element))
		{
		}

		private static string BuildPath(DataSourceElementPath path)
		{
			// For catalog "Sales" the path is PathSeparator followed by "Sales"; no data source
			// part is included.
			return PathSeparator + path.catalog;
		}

		private static string BuildPath(DataSourceElement element)
		{
			return PathSeparator + element.label.name;
		}

		public override DataSourceElementPath ToDataSourceElementPath()
		{
			// The parent path carries only the data source, so setting the catalog name on it
			// yields the catalog's own path.
			var retval = ToParentDataSourceElementPath();
			retval.catalog = Name;
			return retval;
		}

		public override DataSourceElementPath ToParentDataSourceElementPath()
		{
			return new DataSourceElementPath
			{
				dataSourceId = GuidConverter.Convert(DataSourceId),
				dataSourceName = DataSourceName
			};
		}

		public override bool IsRoot
		{
			// A catalog's parent path holds only the data source, so the catalog counts as a root
			// item.
			get { return true; }
		}

		protected override string BuildSearchExpression()
		{
			var retval = new StringBuilder();
			AddDataSourceDependency(retval);
			AddToSearchExpression(retval, SearchTermCatalog, Name);
			return retval.ToString();
		}

		protected override void CreateDefaultModelCore(LibraryItem saveFolder, Set<string> extraItemPaths, InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy)
		{
			// Children are created inside the new catalog folder, so the library folders follow
			// the data source hierarchy.
			var catalogFolder = CreateFolder(saveFolder, libraryManager, settings, conflictStrategy);
			var children = internalInformationModelManager.ListDataSourceItemChildren(this);
			foreach (var child in children)
			{
				child.CreateDefaultModel(catalogFolder, extraItemPaths, libraryManager, internalInformationModelManager, settings, properties, conflictStrategy);
			}
		}
	}
}
