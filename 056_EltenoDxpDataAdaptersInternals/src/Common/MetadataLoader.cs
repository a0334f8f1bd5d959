/*
 * Loads a provider schema collection from an open DbConnection into a DataTable and reports
 * failure as a DataAdapterMethodError rather than throwing. GetMetadata logs the request at Debug
 * level and picks the retrieval path. It then sets the result's locale to the invariant culture,
 * logs column and row counts with the elapsed time, and dumps the table at Trace level. On Mono an
 * OdbcConnection is served by building the ODBC metadata factory through reflection with an
 * embedded metadata file; every other connection uses DbConnection.GetSchema. The shorter
 * overloads pass null restrictions or a null exception transform.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
    internal static class MetadataLoader {
        /// <summary>
        /// Returns null on success with dataTable filled. On any exception it logs an error and
        /// sets dataTable to null, then returns the transform's error if the transform gives one,
        /// else an unknown external error carrying the exception message.
        /// </summary>
        public static DataAdapterMethodError GetMetadata(
            DbConnection connection,
            string collectionName,
            string[] restrictions,
            out System.Data.DataTable dataTable,
            ILog logger,
            Func<Exception, DataAdapterMethodError> exceptionTransform) {
            if (logger.IsDebugEnabled) {
                logger.Debug(string.Format(
                    CultureInfo.InvariantCulture,
                    "Retrieving metadata for '{0}' with restrictions '{1}'.",
                    collectionName,
                    restrictions != null ? string.Join(",", restrictions) : "NULL"));
            }

            try {
                var stopwatch = Stopwatch.StartNew();
                // Mono is detected by the presence of the Mono.Runtime type. Null restrictions
                // select the one-argument GetSchema, which applies no restrictions.
                dataTable = connection is OdbcConnection odbcConnection && Type.GetType("Mono.Runtime") != null
                    ? GetOdbcSchemaOnMono(odbcConnection, collectionName, restrictions)
                    : restrictions != null ? connection.GetSchema(collectionName, restrictions) : connection.GetSchema(collectionName);
                // The invariant locale keeps later string comparison, sorting and filtering on the
                // table independent of the current culture.
                dataTable.Locale = CultureInfo.InvariantCulture;
                stopwatch.Stop();

                if (logger.IsDebugEnabled) {
                    logger.DebugFormat(
                        CultureInfo.InvariantCulture, 
                        "Retrieved metadata for '{0}' with restrictions '{1}'. {2} columns and {3} records retrieved in {4} ms.",
                        collectionName,
                        restrictions != null ? string.Join(",", restrictions) : "NULL",
                        dataTable.Columns.Count,
                        dataTable.Rows.Count,
                        stopwatch.ElapsedMilliseconds);
                }

                // Uses the DataTable overload of Trace, titled with the table's name, which
                // formats nothing unless Trace is enabled.
                logger.Trace(dataTable);
                return null;
            } catch (Exception ex) {
                logger.ErrorFormat(CultureInfo.InvariantCulture, "Failed to read metadata information for '{0}'. Error message: {1}", collectionName, ex.Message);
                dataTable = null;
                // A transform that returns null falls through to the generic unknown-error result.
                if (exceptionTransform != null) {
                    DataAdapterMethodError methodError = exceptionTransform.Invoke(ex);
                    if (methodError != null)
                        return methodError;
                }
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Mono's System.Data holds the ODBC provider's metadata factory but not the metadata file
        /// that OdbcConnection.GetSchema hands it, so GetSchema throws there: the factory is made
        /// here with that file (Resources/OdbcMetaData.xml) and fills the collection from the
        /// driver's catalog functions, as GetSchema does elsewhere.
        /// </summary>
        private static System.Data.DataTable GetOdbcSchemaOnMono(OdbcConnection connection, string collectionName, string[] restrictions) {
            const BindingFlags Instance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            // throwOnError is true, so a runtime lacking the internal factory type throws here,
            // and GetMetadata's catch turns that into an error result.
            Type factoryType = typeof(OdbcConnection).Assembly.GetType("System.Data.Odbc.OdbcMetaDataFactory", true);
            using (Stream metaData = typeof(MetadataLoader).Assembly.GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Internals.Common.OdbcMetaData.xml")) {
                // The binding flags include NonPublic so a non-public constructor can be reached;
                // the connection's ServerVersion is passed for both version arguments.
                object factory = Activator.CreateInstance(factoryType, Instance, null, new object[] { metaData, connection.ServerVersion, connection.ServerVersion, connection }, CultureInfo.InvariantCulture);
                try {
                    return (System.Data.DataTable)factoryType.GetMethod("GetSchema", Instance, null, new[] { typeof(DbConnection), typeof(string), typeof(string[]) }, null)
                        .Invoke(factory, new object[] { connection, collectionName, restrictions });
                } catch (TargetInvocationException ex) {
                    // Unwraps the reflection wrapper so the provider's own exception and message
                    // reach GetMetadata's error handling.
                    throw ex.InnerException;
                }
            }
        }

        public static DataAdapterMethodError GetMetadata(
            DbConnection connection,
            string collectionName,
            out System.Data.DataTable dataTable,
            ILog logger,
            Func<Exception, DataAdapterMethodError> exceptionTransform) {
            return GetMetadata(connection, collectionName, null, out dataTable, logger, exceptionTransform);
        }

        public static DataAdapterMethodError GetMetadata(
            DbConnection connection,
            string collectionName,
            string[] restrictions,
            out System.Data.DataTable dataTable,
            ILog logger) {
            return GetMetadata(connection, collectionName, restrictions, out dataTable, logger, null);
        }

        public static DataAdapterMethodError GetMetadata(
            DbConnection connection,
            string collectionName,
            out System.Data.DataTable dataTable,
            ILog logger) {
            return GetMetadata(connection, collectionName, null, out dataTable, logger, null);
        }
    }
}
