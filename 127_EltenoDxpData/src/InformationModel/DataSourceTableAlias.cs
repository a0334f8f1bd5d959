/*
 * Models a table alias in a data source. An alias can sit under a schema, a catalog or a table, or
 * directly at data source level, and its catalog and schema are taken from that parent. Its
 * relative path comes from the parent's path, or, for a table parent, from the table's catalog and
 * schema. Like the other items, it turns its catalog, schema and name into an element path and a
 * search expression.
 */
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using GuidConverter = Elteno.Dxp.Services.GuidConverter;

namespace Elteno.Dxp.Data.InformationModel
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataSourceTableAlias : DataSourceITable
    {
        private readonly string catalog;
        private readonly string schema;

        public DataSourceTableAlias(DataSourceElementPath path)
            : base(GuidConverter.Convert(path.dataSourceId), path.dataSourceName, path.tableAlias, DataSourceItemType.DataSourceTableAlias, BuildPath(path))
        {
            this.catalog = path.catalog;
            this.schema = path.schema;
        }

        public DataSourceTableAlias(DataSourceSchema schema, DataSourceElement element)
            : base(schema.DataSourceId, schema.DataSourceName, element, DataSourceItemType.DataSourceTableAlias, BuildPath(schema, element))
        {
            this.catalog = schema.Catalog;
            this.schema = schema.Name;
        }

        public DataSourceTableAlias(DataSourceCatalog catalog, DataSourceElement element)
            : base(catalog.DataSourceId, catalog.DataSourceName, element, DataSourceItemType.DataSourceTableAlias, BuildPath(catalog, element))
        {
            this.catalog = catalog.Name;
            this.schema = null;
        }

        /// <summary>
        /// Under a table, the alias inherits the table's catalog and schema, but its path is built
        /// from them rather than from the table's relative path.
        /// </summary>
        public DataSourceTableAlias(DataSourceTable table, DataSourceElement element)
            : base(table.DataSourceId, table.DataSourceName, element, DataSourceItemType.DataSourceTableAlias, BuildPath(table, element))
        {
            this.catalog = table.Catalog;
            this.schema = table.Schema;
        }

        public DataSourceTableAlias(System.Guid dataSourceId, string dataSourceName, DataSourceElement element)
            : base(dataSourceId, dataSourceName, element, DataSourceItemType.DataSourceTableAlias, DataSourceItem.PathSeparator + element.label.name)
        {
            this.catalog = null;
            this.schema = null;
        }

        /// <summary>
        /// Catalog and schema are optional, and the alias name always comes last.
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

            fullPath.Append(DataSourceItem.PathSeparator + path.tableAlias);

            return fullPath.ToString();
        }

        /// <summary>
        /// The table's own name is not part of the result. An alias A under a table in catalog C
        /// and schema S gets separator C separator S separator A, the same path as an alias
        /// directly under that schema. A null schema drops that segment. A null catalog
        /// concatenates as an empty string, leaving just the leading separator.
        /// </summary>
        private static string BuildPath(DataSourceTable table, DataSourceElement element)
        {
            return DataSourceItem.PathSeparator + table.Catalog + (table.Schema != null ? (DataSourceItem.PathSeparator + table.Schema) : string.Empty) + DataSourceItem.PathSeparator + element.label.name;
        }

        /// <summary>
        /// Used by the schema and catalog constructors; appends a separator and the label name to
        /// the parent's relative path.
        /// </summary>
        private static string BuildPath(DataSourceItem parent, DataSourceElement element)
        {
            return parent.RelativePath + DataSourceItem.PathSeparator + element.label.name;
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
        /// The parent path has no table slot, even for an alias under a table; only tableAlias is
        /// set.
        /// </summary>
        public override DataSourceElementPath ToDataSourceElementPath()
        {
            DataSourceElementPath dataSourceElementPath = this.ToParentDataSourceElementPath();
            dataSourceElementPath.tableAlias = Name;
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
        /// Uses the table-alias term for the name instead of a table term.
        /// </summary>
        protected override string BuildSearchExpression()
        {
            StringBuilder expression = new StringBuilder();
            AddDataSourceDependency(expression);
            AddToSearchExpression(expression, DataSourceItem.SearchTermCatalog, this.catalog);
            AddToSearchExpression(expression, DataSourceItem.SearchTermSchema, this.schema);
            AddToSearchExpression(expression, DataSourceItem.SearchTermTableAlias, Name);
            return expression.ToString();
        }
    }
}
