/*
 * Models a database table in a data source, placed under a schema, under a catalog, or directly at
 * data source level. Each constructor sets catalog and schema from its parent or path and derives
 * the relative path from them. The same two values feed IsRoot, the element path and the search
 * expression, and are exposed through Catalog and Schema for child aliases.
 */
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using GuidConverter = Elteno.Dxp.Services.GuidConverter;

namespace Elteno.Dxp.Data.InformationModel
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataSourceTable : DataSourceITable
    {
        private readonly string catalog;
        private readonly string schema;

        /// <summary>
        /// From an element path: catalog and schema may each be null and are then left out of the
        /// path.
        /// </summary>
        public DataSourceTable(DataSourceElementPath path)
            : base(GuidConverter.Convert(path.dataSourceId), path.dataSourceName, path.table, DataSourceItemType.DataSourceTable, BuildPath(path))
        {
            this.catalog = path.catalog;
            this.schema = path.schema;
        }

        /// <summary>
        /// Under a schema: the catalog comes from the schema, which may itself have none.
        /// </summary>
        public DataSourceTable(DataSourceSchema schema, DataSourceElement element)
            : base(schema.DataSourceId, schema.DataSourceName, element, DataSourceItemType.DataSourceTable, BuildPath(schema, element))
        {
            this.catalog = schema.Catalog;
            this.schema = schema.Name;
        }

        /// <summary>
        /// Under a catalog: the schema is null.
        /// </summary>
        public DataSourceTable(DataSourceCatalog catalog, DataSourceElement element)
            : base(catalog.DataSourceId, catalog.DataSourceName, element, DataSourceItemType.DataSourceTable, BuildPath(catalog, element))
        {
            this.catalog = catalog.Name;
            this.schema = null;
        }

        /// <summary>
        /// At data source level: the path is the separator plus the label name, and IsRoot is true.
        /// </summary>
        public DataSourceTable(System.Guid dataSourceId, string dataSourceName, DataSourceElement element)
            : base(dataSourceId, dataSourceName, element, DataSourceItemType.DataSourceTable, DataSourceItem.PathSeparator + element.label.name)
        {
            this.catalog = null;
            this.schema = null;
        }

        /// <summary>
        /// The table name is always appended. For catalog C, a null schema and table T, the result
        /// is separator C separator T.
        /// </summary>
        private static string BuildPath(DataSourceElementPath path)
        {
            StringBuilder fullPath = new StringBuilder();

            if (path.catalog != null)
            {
                fullPath.Append(DataSourceItem.PathSeparator + path.catalog);
            }

            if (path.schema != null)
            {
                fullPath.Append(DataSourceItem.PathSeparator + path.schema);
            }

            fullPath.Append(DataSourceItem.PathSeparator + path.table);

            return fullPath.ToString();
        }

        private static string BuildPath(DataSourceSchema schema, DataSourceElement element)
        {
            return schema.RelativePath + DataSourceItem.PathSeparator + element.label.name;
        }

        private static string BuildPath(DataSourceCatalog catalog, DataSourceElement element)
        {
            return catalog.RelativePath + DataSourceItem.PathSeparator + element.label.name;
        }

        public string Catalog
        {
            get
            {
                return this.catalog;
            }
        }

        public string Schema
        {
            get
            {
                return this.schema;
            }
        }

        /// <summary>
        /// True only when both catalog and schema are null.
        /// </summary>
        public override bool IsRoot
        {
            get
            {
                return this.catalog == null && this.schema == null;
            }
        }

        /// <summary>
        /// Adds the table name to the parent path built from id, name, catalog and schema.
        /// </summary>
        public override DataSourceElementPath ToDataSourceElementPath()
        {
            DataSourceElementPath dataSourceElementPath = this.ToParentDataSourceElementPath();
            dataSourceElementPath.table = base.Name;
            return dataSourceElementPath;
        }

        public override DataSourceElementPath ToParentDataSourceElementPath()
        {
            return new DataSourceElementPath
            {
                dataSourceId = GuidConverter.Convert(DataSourceId), 
                dataSourceName = DataSourceName,
                catalog = this.catalog,
                schema = this.schema, 
            };
        }

        /// <summary>
        /// Catalog and schema terms come before the table term; either may be null for tables not
        /// under that level.
        /// </summary>
        protected override string BuildSearchExpression()
        {
            StringBuilder expression = new StringBuilder();
            AddDataSourceDependency(expression);
            AddToSearchExpression(expression, DataSourceItem.SearchTermCatalog, this.catalog);
            AddToSearchExpression(expression, DataSourceItem.SearchTermSchema, this.schema);
            AddToSearchExpression(expression, DataSourceItem.SearchTermTable, Name);
            return expression.ToString();
        }
    }
}
