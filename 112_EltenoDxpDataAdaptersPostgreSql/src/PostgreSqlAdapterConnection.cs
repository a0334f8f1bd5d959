/*
 * Adapts the shared PostgreSQL base connection to this adapter by supplying its type identifier, a
 * query formatter and a query transformer. It also supplies the catalog queries used to browse
 * tables and columns. Table listing picks an embedded SQL resource by server version, then fills
 * its placeholder with a predicate built from the adapter's SysTablePrefixes setting. Column
 * listing runs its own connection and parses precision and scale out of each row's TYPE_INFO text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using log4net;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    internal sealed class PostgreSqlAdapterConnection : PostgreSqlBaseAdapterConnection
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PostgreSqlAdapterConnection));

        public PostgreSqlAdapterConnection(PostgreSqlAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(adapter, executionContext, credentials)
        {
        }

        protected override DataAdapterTypeIdentifier TypeIdentifier
        {
            get
            {
                return PostgreSqlAdapterFactory.TypeIdSingleton;
            }
        }

        protected override PostgreSqlBaseQueryFormatter GetDefaultQueryFormatter()
        {
            // Has no schema and no parameters; FormatQuery below builds a formatter from the
            // schema and the query's parameters.
            return new PostgreSqlQueryFormatter(null, null);
        }

        protected override SqlQuery TransformQuery(SqlQuery query)
        {
            return PostgreSqlTransformer.Transform(query);
        }

        protected override string FormatQuery(SqlQuery query, AdapterDataSchema schema, out Dictionary<string, SqlConstantValue> parameters)
        {
            var formatter = new PostgreSqlQueryFormatter(schema.DataSchema, query.Parameters);
            return FormatQuery(query, formatter, out parameters);
        }

        protected override IEnumerable<TableIdentifier> GetTablesCore(OdbcConnection connection)
        {
            // Empty entries are dropped, so the default "dd_;" yields the single prefix "dd_", and
            // ";;" or "" yields none.
            string[] prefixes = ((PostgreSqlAdapter)Adapter).SysTablePrefixes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string query = GetTablesQuery(connection);

            string sysTablePrefixPredicates;
            if (prefixes.Length > 0)
            {
                // Each prefix becomes one NOT LIKE clause with its single quotes doubled; for
                // example, "dd_;o'x" gives "TABLE_NAME NOT LIKE 'dd_%' AND TABLE_NAME NOT LIKE
                // 'o''x%'".
                sysTablePrefixPredicates = String.Join(" AND ", prefixes.Select(sp => Strings.FormatInvariant("TABLE_NAME NOT LIKE '{0}%'", sp.ReplaceOrdinal("'", "''")))); // Avoid string injection.
            }
            else
            {
                // With no prefixes, the placeholder still receives a boolean expression, and that
                // expression filters out nothing.
                sysTablePrefixPredicates = "true";
            }

            // The loaded SQL resource must contain a {0} placeholder for the predicate.
            query = Strings.FormatInvariant(query, sysTablePrefixPredicates);
            return GetDataTable(connection, query, "tables").Rows.Cast<DataRow>().Select(dataRow => CreateTableIdentifier((string)dataRow["TABLE_SCHEMA"], (string)dataRow["TABLE_NAME"], (string)dataRow["TABLE_TYPE"]));
        }
        
        protected override IList<PostgreSqlBaseColumn> GetTableColumnsList(IEnumerable<TableIdentifier> tableSelection)
        {
            string sql = PostgreSqlAdapter.LoadResource("GetTableColumns.sql");
            sql = BuildQueryString(sql, tableSelection);
            DataTable dbColumns;
            // Uses a separate connection built from ConnectionString. The using block closes it
            // before the rows are parsed.
            using (OdbcConnection connection = new OdbcConnection(ConnectionString))
            {
                connection.Open();
                dbColumns = GetDataTable(connection, sql, "columns");
            }

            var result = new List<PostgreSqlBaseColumn>();
            foreach (DataRow dbColumn in dbColumns.Rows.Cast<DataRow>())
            {
                string typeInfo = (string)dbColumn["TYPE_INFO"];
                // Takes the first number as precision and an optional ",number" after it as scale.
                // For a value such as "(10,2)" this gives 10 and 2, "(255)" gives 255 and 0, and
                // text without digits leaves both at 0.
                Regex r = new Regex(@"(?<precision>\d+)(,(?<scale>\d+))?");
                Match m = r.Match(typeInfo);
                int precision = 0;
                int scale = 0;
                if (m.Success)
                {
                    precision = int.Parse(m.Groups["precision"].Value, CultureInfo.InvariantCulture);
                    if (m.Groups["scale"].Success)
                    {
                        scale = int.Parse(m.Groups["scale"].Value, CultureInfo.InvariantCulture);
                    }
                }

                // ORDINAL_POSITION must come back as a 16-bit integer, or this unboxing cast
                // throws InvalidCastException.
                result.Add(new PostgreSqlBaseColumn(CreateTableIdentifier((string)dbColumn["TABLE_SCHEMA"], (string)dbColumn["TABLE_NAME"]), (string)dbColumn["COLUMN_NAME"], (string)dbColumn["TYPE_NAME"], precision, scale, null, (short)dbColumn["ORDINAL_POSITION"], null));
            }

            return result;
        }

        private static string GetTablesQuery(OdbcConnection connection)
        {
            if (!TryParseServerVersion(connection.ServerVersion, out Version parsedServerVersion))
            {
                // Assume a recent version if the version cannot be parsed.
                // Since the schema query is mostly hard coded during the Build* methods this assumption
                // is always valid when trying to set up a source to a (new) PostgreSQL server. 
                // The only thing that can differ are params such as the cachesize which are determined during adapter creation.
                parsedServerVersion = new Version(11, 0);
            }

            if (parsedServerVersion < new Version(9, 3))
            {
                Logger.Debug("Materialized views will be excluded from the get tables query.");

                // Exclude materialized views (avoids errors for older PostgreSQL servers)
                return PostgreSqlAdapter.LoadResource("GetTablesExceptMaterializedViews.sql");
            }

            Logger.Debug("Materialized views will be included in the get tables query.");

            // Servers from 9.3 up to but not including 11 land here; for example, a parsed
            // "9.6.24" selects GetTables10.sql.
            if (parsedServerVersion < new Version(11, 0))
            {
                Logger.Debug("Using metadata query for version < 11.");

                return PostgreSqlAdapter.LoadResource("GetTables10.sql");
            }

            Logger.Debug("Using metadata query for version >= 11");
            return PostgreSqlAdapter.LoadResource("GetTables11.sql");
        }

        private static bool TryParseServerVersion(string serverVersion,
            out Version parsedServerVersion)
        {
            Logger.DebugFormat(
                "Trying to parse PostgreSQL server version from: '{0}'.",
                serverVersion);

            parsedServerVersion = null;

            if (string.IsNullOrEmpty(serverVersion))
            {
                Logger.Debug("Failed to parse PostgreSQL server version.");
                return false;
            }

            // Anchored at the start, this keeps only major.minor and an optional third part, so
            // "10.5 (Debian)" becomes 10.5. A bare "12" does not match, so the caller falls back
            // to 11.0.
            Match match = Regex.Match(serverVersion, @"^\d+\.\d+(\.\d+)?");

            if (match.Success)
            {
                // match = "11.14" or "9.6.24"
                parsedServerVersion = new Version(match.Value);

                Logger.DebugFormat(
                    "Successfully parsed PostgreSQL server version: '{0}'.",
                    parsedServerVersion);

                return true;
            }

            Logger.Debug("Failed to parse PostgreSQL server version.");
            return false;
        }
    }
}
