/*
 * Models a database schema inside a data source, optionally under a catalog, and builds default
 * models by recursion. Its relative path and element path come from the catalog and its own name.
 * CreateDefaultModelCore creates a folder for the schema and lists the schema's children through
 * the manager. It then asks each child to create its own default model inside that new folder, so
 * the schema's items end up grouped under one folder.
 */
using LibraryItem = Elteno.Dxp.Framework.Library.LibraryItem;
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Guid = System.Guid;
using GuidConverter = Elteno.Dxp.Services.GuidConverter;

namespace Elteno.Dxp.Data.InformationModel
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataSourceSchema : DataSourceItem
    {
        private readonly string catalog;

        /// <summary>
        /// From an element path: the schema name comes from path.schema, and the catalog may be
        /// null.
        /// </summary>
        public DataSourceSchema(DataSourceElementPath path)
            : base(GuidConverter.Convert(path.dataSourceId), path.dataSourceName, path.schema, DataSourceItemType.DataSourceSchema, BuildPath(path))
        {
            this.catalog = path.catalog;
        }

        public DataSourceSchema(DataSourceCatalog catalog, DataSourceElement element)
            : base(catalog.DataSourceId, catalog.DataSourceName, element, DataSourceItemType.DataSourceSchema, BuildPath(catalog, element))
        {
            this.catalog = catalog.Name;
        }

        /// <summary>
        /// Schema at data source level with no catalog, so IsRoot is true.
        /// </summary>
        public DataSourceSchema(Guid dataSourceId, string dataSourceName, DataSourceElement element)
            : base(dataSourceId, dataSourceName, element, DataSourceItemType.DataSourceSchema, BuildPath(element))
        {
        }

        private static string BuildPath(DataSourceElement element)
        {
            return DataSourceItem.PathSeparator + element.label.name;
        }

        /// <summary>
        /// A separator and the name are appended for catalog and schema only when each is non-null,
        /// so with both null the result is an empty string. Catalog C and schema S give separator C
        /// separator S.
        /// </summary>
        private static string BuildPath(DataSourceElementPath path)
        {
            StringBuilder fullPath = new StringBuilder();
            if (path.catalog != null)
            {
                fullPath.Append(DataSourceItem.PathSeparator);
                fullPath.Append(path.catalog);
            }

            if (path.schema != null)
            {
                fullPath.Append(DataSourceItem.PathSeparator);
                fullPath.Append(path.schema);
            }

            return fullPath.ToString();
        }

        private static string BuildPath(DataSourceCatalog catalog, DataSourceElement element)
        {
            return catalog.RelativePath + DataSourceItem.PathSeparator + element.label.name;
        }

        /// <summary>
        /// Root means only that there is no catalog.
        /// </summary>
        public override bool IsRoot
        {
            get
            {
                return this.catalog == null;
            }
        }

        public string Catalog
        {
            get
            {
                return this.catalog;
            }
        }

        public override DataSourceElementPath ToDataSourceElementPath()
        {
            DataSourceElementPath dataSourceElementPath = this.ToParentDataSourceElementPath();
            dataSourceElementPath.schema = Name;
            return dataSourceElementPath;
        }

        /// <summary>
        /// The parent path holds only id, name and catalog; ToDataSourceElementPath then adds the
        /// schema slot.
        /// </summary>
        public override DataSourceElementPath ToParentDataSourceElementPath()
        {
            return new DataSourceElementPath
            {
                dataSourceId = GuidConverter.Convert(DataSourceId),
                dataSourceName = DataSourceName,
                catalog = this.catalog,
            };
        }

        protected override string BuildSearchExpression()
        {
            StringBuilder expression = new StringBuilder();
            AddDataSourceDependency(expression);
            AddToSearchExpression(expression, DataSourceItem.SearchTermCatalog, this.catalog);
            AddToSearchExpression(expression, DataSourceItem.SearchTermSchema, Name);
            return expression.ToString();
        }

        /// <summary>
        /// The folder must be created first because every child writes into newFolder. Exceptions
        /// from listing the children are not caught here and propagate to the caller.
        /// </summary>
        protected override void CreateDefaultModelCore(LibraryItem saveFolder, Set<string> extraItemPaths, InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy)
        {
            LibraryItem newFolder = CreateFolder(saveFolder, libraryManager, settings, conflictStrategy);
            IList<DataSourceItem> dataSourceChildItems = internalInformationModelManager.ListDataSourceItemChildren(this);
            foreach (DataSourceItem dataSourceChild in dataSourceChildItems)
            {
                dataSourceChild.CreateDefaultModel(newFolder, extraItemPaths, libraryManager, internalInformationModelManager, settings, properties, conflictStrategy);
            }
        }
    }
}
