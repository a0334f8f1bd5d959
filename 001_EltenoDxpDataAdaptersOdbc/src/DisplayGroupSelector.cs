/*
 * Gives each table from another table provider a display group taken from its ODBC attributes.
 * GetTables first asks the wrapped provider and passes back any error unchanged. It then scans all
 * tables for non-blank catalog and schema names, and that scan picks one grouping rule for the
 * whole list. Each table is then rebuilt with its group, keeping its name, display name and
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class DisplayGroupSelector : ITableProvider
    {
        private readonly ITableProvider baseProvider;

        public DisplayGroupSelector(ITableProvider baseProvider)
        {
            this.baseProvider = baseProvider;
        }

        public DataAdapterMethodError GetTables(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            var result = baseProvider.GetTables(cancellationToken, out tables);
            if (result != null)
            {
                return result;
            }

            var catalogs = new HashSet<string>();
            var schemas = new HashSet<string>();
            foreach (var table in tables)
            {
                if (!string.IsNullOrWhiteSpace(table.Attributes["ODBC.SchemaName"]))
                {
                    schemas.Add(table.Attributes["ODBC.SchemaName"]);
                }

                if (!string.IsNullOrWhiteSpace(table.Attributes["ODBC.TableCatalog"]))
                {
                    catalogs.Add(table.Attributes["ODBC.TableCatalog"]);
                }
            }

            // The rule applies to the whole list, so a table with a blank catalog is still grouped
            // by catalog when any other table has one. When no table has a catalog or a schema,
            // tables are grouped by table type.
            Func<TableIdentifier, string> groupGetter;
            if (catalogs.Count > 0 && schemas.Count > 0)
            {
                groupGetter = (t) => GroupOnCatalogAndSchema(t.Attributes);
            }
            else if (catalogs.Count > 0)
            {
                groupGetter = (t) => t.Attributes["ODBC.TableCatalog"];
            }
            else if (schemas.Count > 0)
            {
                groupGetter = (t) => t.Attributes["ODBC.SchemaName"];
            }
            else
            {
                groupGetter = (t) => t.Attributes["ODBC.TableType"];
            }

            // The out list is replaced with new identifiers, so callers see only the regrouped
            // copies.
            tables = tables.Select(t => new TableIdentifier(t.Name, t.DisplayName, groupGetter(t), t.Attributes)).ToList();
            return null;
        }

        /// <summary>
        /// Joins catalog and schema with a dot using the invariant culture, e.g. catalog Sales and
        /// schema dbo give Sales.dbo.
        /// </summary>
        internal static string GroupOnCatalogAndSchema(IReadOnlyDictionary<string, string> identifierAttributes)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", identifierAttributes["ODBC.TableCatalog"], identifierAttributes["ODBC.SchemaName"]);
        }
    }
}
