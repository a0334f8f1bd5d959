/*
 * Wraps an OLE DB connection to list schemas, tables, linked tables, views, columns and primary
 * keys, quote identifiers and reject some provider types. Each metadata call casts the base
 * Connection to OleDbConnection and calls GetOleDbSchemaTable, so the connection given to the
 * constructor must be an OleDbConnection. Failures of the caught exception types come back as null
 * rather than an exception, so callers must check for null. GetTables, GetLinkedTables and
 * GetViews all go through GetOleDbTables and differ only in the table type they filter on.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
    /// <summary>
    /// Manages an OLE DB data provider.
    /// </summary>
    internal sealed class OleDbDataProviderManager : DataProviderManager
    {
        /// <summary>
        /// List of unsupported OleDB types.
        /// </summary>
        static readonly OleDbType[] UnsupportedOleDbTypes = new[]
        {
            OleDbType.DBTime,
            OleDbType.IDispatch,
            OleDbType.IUnknown,
            OleDbType.PropVariant,
            OleDbType.Variant
        };

        /// <summary>
        /// Initializes a new instance of the OleDbDataProviderManager class.
        /// </summary>
        /// <param name="providerName">The ADO.NET data provider name or the COM ProgID.</param>
        /// <param name="connection">The database connection.</param>
        public OleDbDataProviderManager(string providerName, DbConnection connection)
            : base(providerName, connection)
        { }

        /// <inheritdoc />
        public override bool IsOleDbProvider
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override DataTable GetSchemas()
        {
            try
            {
                // Passing null restrictions asks for every schema the provider reports.
                return ((OleDbConnection)this.Connection).GetOleDbSchemaTable(OleDbSchemaGuid.Schemata, null);
            }
            catch (ArgumentException)
            { }
            catch (InvalidOperationException)
            { }
            catch (OleDbException)
            { }

            // Reached only after one of the three caught exceptions.
            return null;
        }

        /// <inheritdoc />
        public override DataTable GetTables()
        {
            return this.GetOleDbTables("TABLE");
        }

        /// <inheritdoc />
        public override DataTable GetLinkedTables()
        {
            // Linked tables are the rows whose table type is "PASS-THROUGH".
            return this.GetOleDbTables("PASS-THROUGH");
        }

        /// <inheritdoc />
        public override DataTable GetViews()
        {
            return this.GetOleDbTables("VIEW");
        }

        /// <inheritdoc />
        public override DataTable GetColumns(string tableCatalog, string tableSchema, string tableOrViewName)
        {
            try
            {
                // Restriction positions are catalog, schema and table name, so a null catalog or
                // schema leaves that part unfiltered.
                return ((OleDbConnection)this.Connection).GetOleDbSchemaTable(
                    OleDbSchemaGuid.Columns,
                    new object[] { tableCatalog, tableSchema, tableOrViewName });
            }
            catch (ArgumentException exception)
            {
                // Failures are logged only when debug logging is on; the method still returns null
                // either way.
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), exception);
                }
            }
            catch (InvalidOperationException exception)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), exception);
                }
            }
            catch (FormatException exception)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), exception);
                }
            }

            // Only ArgumentException, InvalidOperationException and FormatException are caught
            // here, so an OleDbException propagates to the caller, unlike in GetSchemas and
            // GetPrimaryKeys.
            return null;
        }

        /// <inheritdoc />
        public override string[] GetPrimaryKeys(string tableName)
        {
            try
            {
                // Only the table name is restricted; catalog and schema are null.
                DataTable schemaTable = ((OleDbConnection)this.Connection).GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, tableName });

                if (schemaTable != null)
                {
                    // A composite key gives one entry per key column, in the order the provider
                    // returns the rows.
                    return schemaTable.Rows.Cast<DataRow>().Select(row => row["COLUMN_NAME"].ToString()).ToArray();
                }
            }
            catch (ArgumentException)
            { }
            catch (InvalidOperationException)
            { }
            catch (OleDbException)
            { }

            return null;
        }

        /// <inheritdoc />
        public override string QuoteIdentifier(string identifier)
        {
            var oleDbCommandBuilder = (OleDbCommandBuilder)ProviderFactory.CreateCommandBuilder();

            // With no command builder, the identifier comes back unquoted.
            if (oleDbCommandBuilder == null)
            {
                return identifier;
            }

            return oleDbCommandBuilder.QuoteIdentifier(identifier, (OleDbConnection)this.Connection);
        }

        /// <inheritdoc />
        public override bool IsSupportedType(object dataType)
        {
            Robustness.ValidateArgumentNotNull("dataType", dataType);

            // This is a direct unboxing cast, so dataType must be a boxed OleDbType or int; a
            // boxed short, as the ODBC manager expects, would throw InvalidCastException.
            OleDbType oleDbType = (OleDbType)dataType;
            // True unless the type is in the list: OleDbType.Variant gives false, while
            // OleDbType.Integer gives true.
            return UnsupportedOleDbTypes.All(unsupported => oleDbType != unsupported);
        }

        private DataTable GetOleDbTables(string restriction)
        {
            DataTable schemaTable = null;

            try
            {
                // The fourth restriction is the table type, such as "TABLE" or "VIEW".
                schemaTable =
                    ((OleDbConnection)this.Connection).GetOleDbSchemaTable(
                        OleDbSchemaGuid.Tables,
                        new object[] { null, null, null, restriction });
            }
            catch (ArgumentException)
            { }

            // Null if only ArgumentException was thrown; other exceptions reach the caller.
            return schemaTable;
        }
    }
}
