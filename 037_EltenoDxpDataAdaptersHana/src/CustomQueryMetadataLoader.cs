/*
 * Builds the schema of a user-supplied query without fetching any rows. Instances are pooled by
 * adapter, client information and credentials: Acquire returns a pooled or new loader,
 * LoadMetadata does the work, and Idle or Remove hands the loader back to the pool. The first
 * LoadMetadata call on an instance fills a list of the driver's data types from the DataTypes
 * schema collection. Later calls reuse that list to translate each result column's provider type
 * code into a HANA type name, which CommonMethods.CreateDataValueType turns into a DataValueType
 * before the column is added to a new table in the given schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using log4net;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    /// <summary>
    /// Encapsulates loading metadata from a custom query provided by the user.
    /// This differs from <see cref="MetadataLoader"/> in that it is a singleton,
    /// as we don't have to load the entire catalogue of a data source. Instead
    /// we validate the provided custom query.
    /// </summary>
    internal sealed class CustomQueryMetadataLoader : MetadataLoaderBase
    {
        /// <summary>
        /// Represents one row of the driver's DataTypes collection. The loader reads only TypeName
        /// and ProviderDbType; the other two values appear only in the ToString output used for
        /// tracing.
        /// </summary>
        private class DataTypeMetadata
        {
            internal DataTypeMetadata(string typeName, int providerDbType, int sqlType, string dataType)
            {
                TypeName = typeName;
                ProviderDbType = providerDbType;
                SqlType = sqlType;
                DataType = dataType;
            }

            internal string TypeName { get; private set; }

            internal int ProviderDbType { get; private set; }

            private int SqlType { get; set; }

            private string DataType { get; set; }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "DataTypeMetadata [ Type name = '{0}'; Provider DB type = '{1}; SQL type = '{2}'; Data type = '{3}']", TypeName, ProviderDbType, SqlType, DataType);
            }
        }

        /// <summary>
        /// Used as the prefix of pool keys, so every key built here starts with this type's full
        /// name.
        /// </summary>
        private static readonly string CacheKeyPrefix = typeof(CustomQueryMetadataLoader).FullName;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CustomQueryMetadataLoader));

        /// <summary>
        /// Filled once per instance and also used as its own lock object; an empty list means the
        /// types have not been loaded yet.
        /// </summary>
        private readonly IList<DataTypeMetadata> dataTypeMetadata = new List<DataTypeMetadata>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomQueryMetadataLoader"/> class.
        /// </summary>
        private CustomQueryMetadataLoader()
        {
        }

        /// <summary>
        /// Returns a <see cref="CustomQueryMetadataLoader"/>. This method normally returns an unused
        /// instance from a pool, but if none exists yet a new is created.
        /// </summary>
        /// <param name="adapter">Adapter.</param>
        /// <param name="productInformation">Client information.</param>
        /// <param name="credentials">Credentials.</param>
        /// <returns>A non-<c>null</c> instance.</returns>
        public static CustomQueryMetadataLoader Acquire(HanaAdapter adapter, IClientInformationService productInformation, AdapterCredentialsValue credentials)
        {
            // The key combines the prefix with the adapter, client information and credentials, so
            // calls with matching values look up the same pooled loader.
            string key = MetadataLoadersPool.CreateKey(CacheKeyPrefix, adapter, productInformation, credentials, null);
            CustomQueryMetadataLoader loader = MetadataLoadersPool.Find(key) as CustomQueryMetadataLoader;
            if (loader != null)
            {
                return loader;
            }

            // Nothing was pooled under this key, so a fresh loader is created and registered
            // before it is returned.
            loader = new CustomQueryMetadataLoader();
            MetadataLoadersPool.Add(key, loader);
            return loader;
        }

        /// <summary>
        /// Marks the loader as idle, i.e. available for use.
        /// </summary>
        public void Idle()
        {
            MetadataLoadersPool.Idle(this);
        }

        /// <summary>
        /// Removes the metadata loader.
        /// </summary>
        public void Remove()
        {
            MetadataLoadersPool.Remove(this);
        }

        /// <summary>
        /// Loads metadata from a custom query.
        /// </summary>
        /// <param name="connection">SAP HANA database connection (<c>.NET</c> side).</param>
        /// <param name="name">The name of the temporary table to create.</param>
        /// <param name="customQuery">The custom query to gather metadata from.</param>
        /// <param name="commandTimeout">Command timeout in seconds.</param>
        /// <param name="dataSchema">The schema to populate.</param>
        /// <param name="cancellationToken">Token to check for cancellation of the operation.</param>
        public void LoadMetadata(OdbcConnection connection, string name, string customQuery, int commandTimeout, MutableDataSchema dataSchema, CancellationToken cancellationToken)
        {
            // Tags the log lines and the cancel call so that one run can be traced from start to
            // finish.
            Guid identifier = Guid.NewGuid();

            // The lock stops two concurrent callers from both loading and appending the data
            // types. If GetSchema or the cancellation check throws, nothing has been added, so the
            // next call tries again.
            lock (dataTypeMetadata)
            {
                if (!dataTypeMetadata.Any())
                {
                    LoadDataTypesMetadata(connection, identifier, cancellationToken);
                }
            }

            using (OdbcCommand command = connection.CreateCommand())
            {
                // While the command runs, cancelling the token asks TryCancel to stop it. The
                // registration is disposed before the command, so the callback cannot fire on a
                // disposed command.
                using (CancellationTokenRegistration registration = cancellationToken.Register(() => command.TryCancel(identifier, Logger)))
                {
                    command.CommandTimeout = commandTimeout;
                    command.CommandText = customQuery;
                    command.CommandType = CommandType.Text;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Start validating custom query '{0}' ({1}).", identifier, !string.IsNullOrEmpty(command.CommandText) ? command.CommandText : "Empty");
                    }

                    Stopwatch watch = Stopwatch.StartNew();
                    // SchemaOnly asks the driver for column information only, and KeyInfo adds key
                    // and base-column details to the schema table.
                    using (OdbcDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                    {
                        // A cancellation that arrives during execution stops the method here,
                        // before any table is added to dataSchema.
                        cancellationToken.ThrowIfCancellationRequested();

                        MutableDataTableSchema tableSchema = dataSchema.AddTable(name, name);
                        DataTable schemaTable = reader.GetSchemaTable();
                        // fieldCount is the reader's column count, so the total in the final log
                        // line can exceed the number of columns actually added when some are
                        // skipped.
                        int fieldCount = reader.FieldCount;
                        foreach (DataRow row in schemaTable.Rows)
                        {
                            // Take care of basic information.
                            string columnName = ToStringValue(row["ColumnName"]);
                            int? columnOrdinal = ToNullableInt32(row["ColumnOrdinal"]);
                            int? columnSize = ToNullableInt32(row["ColumnSize"]);
                            int? providerTypeValue = ToNullableInt32(row["ProviderType"]);
                            int? precision = ToNullableInt16(row["NumericPrecision"]);
                            int? scale = ToNullableInt16(row["NumericScale"]);
                            bool isNullable = ValueOf(row["AllowDBNull"], true);

                            // Take care of data type information.
                            // SAP HANA currently doesn't populate DBCOLUMN_TYPENAME for a command so we need this mapping trick.
                            DataTypeMetadata dtm = dataTypeMetadata.FirstOrDefault(x => x.ProviderDbType == providerTypeValue);
                            // Columns whose provider type is not in the list are skipped and get
                            // no schema entry. This includes columns with no ProviderType at all,
                            // because a null code never equals an int.
                            if (dtm != null)
                            {
                                // An absent precision or scale is passed as -1; for a DECIMAL
                                // column this falls through to Double, while other types ignore
                                // both values.
                                DataValueType dvt = CommonMethods.CreateDataValueType(dtm.TypeName, precision.HasValue ? precision.Value : -1, scale.HasValue ? scale.Value : -1);
                                MutableDataColumnSchema colSchema = tableSchema.AddColumn(columnName, dvt);
                                colSchema.DisplayName = columnName;
                                // A null ordinal or type code is written as an empty string,
                                // because Nullable ToString returns that when there is no value.
                                colSchema.Attributes.Add("POSITION", columnOrdinal.ToString());
                                colSchema.Attributes.Add("DATA_TYPE_ID", providerTypeValue.ToString());
                                colSchema.Attributes.Add("ExternalPrecision", precision.HasValue ? precision.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                                colSchema.Attributes.Add("ExternalScale", scale.HasValue ? scale.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                                colSchema.Attributes.Add("Length", columnSize.HasValue ? columnSize.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                                colSchema.Attributes.Add("IS_NULLABLE", isNullable.ToString(CultureInfo.InvariantCulture));
                            }
                        }

                        watch.Stop();
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("Finished validating custom query '{0}' in {1} ms. Retrieved {2} columns in total.", identifier, watch.ElapsedMilliseconds, fieldCount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the driver's DataTypes schema collection into dataTypeMetadata; the caller holds
        /// the list's lock while this runs.
        /// </summary>
        private void LoadDataTypesMetadata(DbConnection connection, Guid identifier, CancellationToken cancellationToken)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Retrieving SAP HANA data type metadata ({0})", identifier);
            }

            Stopwatch watch = Stopwatch.StartNew();
            DataTable dataTypes = connection.GetSchema("DataTypes");
            watch.Stop();
            // Checked after the schema call but before any entry is added, so a cancelled load
            // leaves the list empty.
            cancellationToken.ThrowIfCancellationRequested();

            foreach (DataRow row in dataTypes.Rows)
            {
                string typeName = ToStringValue(row["TypeName"]);
                int? providerDbType = ToNullableInt32(row["ProviderDbType"]);
                string dataType = ToStringValue(row["DataType"]);
                int? sqlType = ToNullableInt16(row["SQLType"]);
                // A missing code becomes int.MinValue so that the entry can still be stored.
                dataTypeMetadata.Add(new DataTypeMetadata(typeName, providerDbType.HasValue ? providerDbType.Value : int.MinValue, sqlType.HasValue ? sqlType.Value : int.MinValue, dataType));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Retrieved SAP HANA data type metadata, {0} in {1} milliseconds ({2}).", dataTypeMetadata.Count, watch.ElapsedMilliseconds, identifier);
            }

            // At trace level, every entry is logged on its own line through its ToString output.
            if (Logger.IsTraceEnabled())
            {
                Logger.Trace("SAP HANA Data Type Metadata [");
                foreach (DataTypeMetadata dtm in dataTypeMetadata)
                {
                    Logger.TraceFormat("    {0}", dtm);
                }

                Logger.Trace("]");
            }
        }
    }
}
