/*
 * Connects the cube adapter framework to SQL Server Analysis Services through ADOMD.NET. Static
 * helpers list the catalogs and cubes for a settings object. Instance members load cube metadata,
 * run MDX into a DataTable and add server, database and cube names to query execution info. Each
 * operation opens its own AdomdConnection from the adapter's connection settings and the
 * connection's credentials, and disposes it before returning, so no connection is shared between
 * calls. Most ADOMD failures are caught and turned into DataAdapterMethodError values, where null
 * means success. Query cancellation reaches AdomdCommand.Cancel through the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using Microsoft.AnalysisServices.AdomdClient;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Debugging;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Ssas.Mdx;
using Elteno.Dxp.Data.Adapters.Ssas.Properties;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;
    using System.Collections.Generic;

    /// <summary>
    /// Settings and the type id are read through to the owning adapter on every access, so later
    /// calls see the adapter's current settings.
    /// </summary>
    internal sealed class SsasAdapterConnection : CubeAdapterConnection
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SsasAdapterConnection));
        private readonly SsasAdapter adapter;

        public SsasAdapterConnection(SsasAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(executionContext, credentials)
        {
            this.adapter = adapter;
        }

        public SsasConnectionSettings ConnectionSettings
        {
            get { return this.adapter.ConnectionSettings; }
        }

        protected override DataAdapterTypeIdentifier TypeIdentifier
        {
            get { return this.adapter.TypeIdentifier; }
        }

        /// <summary>
        /// Lists the databases on the server that the settings describe. On success it returns null
        /// with the catalog names; on failure it returns a connection error with an empty array.
        /// </summary>
        public static DataAdapterMethodError GetDatabases(AdomdOdboConnectionSettings connectionSettings, AdapterCredentialsValue credentials, out string[] databases)
        {
            try
            {
                using (var connection = new AdomdConnection(connectionSettings.BuildConnectionString(credentials)))
                {
                    connection.Open();
                    // With no restrictions, the Catalogs schema rowset has one row per database
                    // visible to the login, and its first table carries the CATALOG_NAME column
                    // read below.
                    DataSet dataSet = connection.GetSchemaDataSet(AdomdSchemaGuid.Catalogs, null);
                    databases = (from DataRow row in dataSet.Tables[0].Rows select row["CATALOG_NAME"].ToString()).ToArray();
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The out array is never null: on any failure it is empty and the returned error
                // says why.
                databases = Array.Empty<string>();
                return CreateConnectError(ex, "Get databases");
            }
        }

        /// <summary>
        /// Gets the regular cubes for the set-up database
        /// </summary>
        /// <param name="connectionSettings">The connection settings</param>
        /// <param name="credentials">The credentials needed to connect</param>
        /// <param name="cubes">This output will contain the list of cube names</param>
        /// <returns>
        /// A <see cref="DataAdapterMethodError"/>, or <see langword="null"/>, if everything worked out ok.
        /// </returns>
        public static DataAdapterMethodError GetCubesForCurrentDatabase(AdomdOdboConnectionSettings connectionSettings, AdapterCredentialsValue credentials, out string[] cubes)
        {
            try
            {
                using (var connection = new AdomdConnection(connectionSettings.BuildConnectionString(credentials)))
                {
                    connection.Open();
                    // Only definitions of type Cube are kept, so dimension cubes and other cube
                    // types are left out; the database is the one in the connection string built
                    // from the settings.
                    cubes = (from CubeDef c in connection.Cubes where c.Type == CubeType.Cube select c.Name).ToArray();
                    return null;
                }
            }
            catch (Exception ex)
            {
                cubes = Array.Empty<string>();
                return CreateConnectError(ex, "Get cubes for " + connectionSettings.DatabaseName);
            }
        }

        protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterSchema)
        {
            // Out parameters cannot be captured by a lambda, so the schema goes into a local and
            // is copied to the out parameter after CancellationHelper.Execute returns.
            AdapterDataSchema resultingSchema = null;
            DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => this.LoadSchema(out resultingSchema));
            adapterSchema = resultingSchema;
            return error;
        }

        protected override DataAdapterMethodError PopulateResults(IDictionary<string, string> logContext, MdxTranslationResult translationResult, string mdxQuery, CancellationToken cancellationToken, out DataTable resultTable)
        {
            DataTable resultTableLocal = null;
            DataAdapterMethodError error = null;

            // A token that is already cancelled throws here, before any connection is opened.
            cancellationToken.ThrowIfCancellationRequested();

            CancellationHelper.Execute(
                cancellationToken,
                () =>
                    {
                        // Because of the ??, ReadFlatData and its server round trip run only when
                        // TryEmptyOrConstantResult returns null. The captured error is set either
                        // by ReadFlatData or by the catch blocks below.
                        try
                        {
                            resultTableLocal = TryEmptyOrConstantResult(translationResult, mdxQuery, cancellationToken)
                                               ?? this.ReadFlatData(mdxQuery, translationResult, logContext, cancellationToken, out error);
                        }
                        catch (AdomdErrorResponseException addex)
                        {
                            // For a lost or timed-out connection, the inner exception chain is
                            // walked to the first WebException so its status can be logged; this
                            // handler then still falls through to the normal error reporting.
                            if (Strings.Contains(addex.Message, "The connection either timed out or was lost", StringComparison.OrdinalIgnoreCase))
                            {
                                Exception innerException = addex.InnerException;
                                WebException webException = null;
                                while (innerException != null)
                                {
                                    webException = innerException as WebException;
                                    if (webException != null)
                                    {
                                        break;
                                    }
                                    innerException = innerException.InnerException;
                                }

                                if (webException != null)
                                {
                                    Logger.Debug("Operation was canceled due to connection lost/time out for " + mdxQuery, addex);
                                    Logger.Debug("The Web exception status was " + webException.Status, addex);
                                }
                            }

                            Logger.Error("The following MDX statement could not be processed correctly: " + Environment.NewLine + mdxQuery, addex);
                            // This one server error code is reported as a too-complex query, and
                            // every other error response becomes an unknown external query error;
                            // both keep the message and the MDX text.
                            if (addex.ErrorCode == -1056308850)
                            {
                                error = DataAdapterMethodError.CreateTooComplexExternalQueryError(addex.Message, mdxQuery);
                            }
                            else
                            {
                                error = DataAdapterMethodError.CreateUnknownExternalQueryError(addex.Message, mdxQuery);
                            }
                        }
                        catch (AdomdException adex)
                        {
                            // Same lost-connection check as above, but here a WebException in the
                            // chain turns the failure into an OperationCanceledException instead
                            // of a returned error.
                            if (Strings.Contains(adex.Message, "The connection either timed out or was lost", StringComparison.OrdinalIgnoreCase))
                            {
                                Exception innerException = adex.InnerException;
                                WebException webException = null;
                                while (innerException != null)
                                {
                                    webException = innerException as WebException;
                                    if (webException != null)
                                    {
                                        break;
                                    }
                                    innerException = innerException.InnerException;
                                }

                                if (webException != null)
                                {
                                    Logger.Debug("Operation was canceled due to connection lost/time out for " + mdxQuery, adex);
                                    Logger.Debug("The Web exception status was " + webException.Status, adex);
                                    throw new OperationCanceledException("Operation was canceled due to connection lost/time out for " + mdxQuery);
                                }
                            }

                            Logger.Error("The following MDX statement could not be processed correctly: " + Environment.NewLine + mdxQuery, adex);
                            error = DataAdapterMethodError.CreateUnknownExternalQueryError(adex.Message, mdxQuery);
                        }
                    });

            // Whenever a catch block set the error, the assignment inside the lambda never ran, so
            // the result table is null.
            resultTable = resultTableLocal;
            return error;
        }

        protected override DataTable ReadFlatData(string mdxQuery, MdxTranslationResult translationResult, IDictionary<string, string> logContext, CancellationToken cancellationToken, out DataAdapterMethodError error)
        {
            // Logging only records the MDX into logContext under the SSAS tag; execution does not
            // depend on it.
            if (CubeAdapterConnection.QueryLogHelper.IsQueryExecutionLoggingEnabled)
            {
                LogHelper.AddQueryToBeExecutedToContext("SSAS", mdxQuery, logContext);
            }

            // The invariant locale keeps the table's comparisons and formatting independent of the
            // current thread culture.
            DataTable table = new DataTable
                {
                    Locale = System.Globalization.CultureInfo.InvariantCulture
                };

            // Null or empty MDX returns this empty table, with no columns and no server call, and
            // error is still null.
            if (!string.IsNullOrEmpty(mdxQuery))
            {
                using (var connection = new AdomdConnection(this.ConnectionSettings.BuildConnectionString(this.Credentials)))
                {
                    connection.Open();
                    using (var command = new AdomdCommand(mdxQuery, connection))
                    {
                        // Without a configured CommandTimeout, the command keeps the AdomdCommand
                        // default.
                        if (this.ConnectionSettings.CommandTimeout.HasValue)
                        {
                            command.CommandTimeout = this.ConnectionSettings.CommandTimeout.Value;
                        }

                        // While Fill runs, cancelling the token calls TryCancel on this command;
                        // the registration is disposed before the command and the connection.
                        using (cancellationToken.Register(() => TryCancel(command)))
                        {
                            using (var adapter = new AdomdDataAdapter(command))
                            {
                                table.Clear();
                                // Fill builds the columns and rows from the query result, and any
                                // exception it throws propagates to PopulateResults.
                                adapter.Fill(table);
                            }
                        }
                    }
                }

                if (Logger.IsTraceEnabled())
                {
                    // At trace level the raw filled table is logged, with the columns from
                    // DebugFormatter.MaskedColumns masked.
                    Logger.Trace(DebugFormatter.FormatDataTable(table, DebugFormatter.MaskedColumns(), "Exact results from Microsoft.AnalysisServices.AdomdClient.AdomdDataAdapter.Fill():"));
                }
            }

            error = null;
            return table;
        }

        protected override MdxTranslator CreateMdxTranslator(AdapterDataSchema schema)
        {
            // The cast throws unless the schema's AdapterSchemaInfo is an SsasMetadata, and
            // MdxAllowSetsInWhere is passed through from the settings.
            return new SsasMdxTranslator((SsasMetadata)schema.AdapterSchemaInfo, false, this.ConnectionSettings.MdxAllowSetsInWhere);
        }

        /// <summary>
        /// Copies the existing data source entries into a new dictionary and then sets four keys.
        /// Earlier entries are kept, but these keys always hold the adapter's current settings.
        /// Database joins the MDX-safe database and cube names with a dot.
        /// </summary>
        protected override MutableQueryExecutionInfo Update(MutableQueryExecutionInfo mutableQueryExecutionInfo)
        {
            // Save connection information related to the generated query
            ReadOnlyAttributes dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>(mutableQueryExecutionInfo.DataSourceInfo)
            {
                ["DatabaseName"] = this.adapter.ConnectionSettings.DatabaseName,
                ["CubeName"] = this.adapter.ConnectionSettings.CubeName,
                ["Database"] = MdolapUtilityMethods.MakeMdxSafeName(this.adapter.ConnectionSettings.DatabaseName) + "." + MdolapUtilityMethods.MakeMdxSafeName(this.adapter.ConnectionSettings.CubeName),
                ["Server"] = this.adapter.ConnectionSettings.ServerName
            });

            mutableQueryExecutionInfo.DataSourceInfo = dataSourceInfo;
            return mutableQueryExecutionInfo;
        }

        /// <summary>
        /// Runs as the token's callback, possibly on another thread while Fill is blocked. An
        /// AdomdException from Cancel is only logged as a warning, so it does not escape the
        /// callback.
        /// </summary>
        private static void TryCancel(AdomdCommand command)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Canceling command");
            }

            try
            {
                command.Cancel();
            }
            catch (AdomdException e)
            {
                Logger.Warn("Failed to cancel command", e);
            }
        }

        /// <summary>
        /// Logs the raw exception at debug level, then maps it. An authentication failure becomes a
        /// login error, any other AdomdConnectionException a host error, a server error response an
        /// unknown error built from its error list, and anything else an unknown error with the
        /// chained message.
        /// </summary>
        private static DataAdapterMethodError CreateConnectError(Exception exception, string logMessage)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(logMessage, exception);
            }

            if (exception is AdomdConnectionException conException)
            {
                string message = CreateErrorMessage(conException);
                if (conException.ExceptionCause == ConnectionExceptionCause.AuthenticationFailed)
                {
                    return DataAdapterMethodError.CreateConnectionLoginError(message);
                }

                return DataAdapterMethodError.CreateConnectionHostError(message);
            }

            if (exception is AdomdErrorResponseException errResponse)
            {
                StringBuilder formattedMessage = new StringBuilder(2048);
                bool isFirst = true;
                // Errors are read from last to first and joined with newlines, so for errors A
                // then B the message is B, newline, A.
                for (int i = errResponse.Errors.Count - 1; i >= 0; i--)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        formattedMessage.Append(Environment.NewLine);
                    }

                    formattedMessage.Append(errResponse.Errors[i].Message);
                }

                return DataAdapterMethodError.CreateConnectionUnknownError(formattedMessage.ToString());
            }

            return DataAdapterMethodError.CreateConnectionUnknownError(CreateErrorMessage(exception));
        }

        /// <summary>
        /// With no inner exception the result is just the message. For outer X, inner Y and
        /// innermost Z it is IsCausedByErrorMessage(X, Y), then wrapped as
        /// WhichIsCausedByErrorMessage(that, Z), with one wrap per further level.
        /// </summary>
        private static string CreateErrorMessage(Exception exception)
        {
            Exception currException = exception.InnerException;
            if (currException == null)
            {
                return exception.Message;
            }

            string currentMessage = Localization.Format(Resources.IsCausedByErrorMessage, exception.Message, currException.Message);
            currException = currException.InnerException;
            while (currException != null)
            {
                currentMessage = Localization.Format(Resources.WhichIsCausedByErrorMessage, currentMessage, currException.Message);
                currException = currException.InnerException;
            }

            return currentMessage;
        }

        private DataAdapterMethodError LoadSchema(out AdapterDataSchema adapterSchema)
        {
            using (AdomdConnection con = new AdomdConnection(this.ConnectionSettings.BuildConnectionString(this.Credentials)))
            {
                // Hidden cube objects are included in the loaded metadata; the flag is set before
                // Open.
                con.ShowHiddenObjects = true;

                DataAdapterMethodError error = null;
                // An exception from Open or from metadata loading becomes a connection error with
                // a null schema; an error that SsasMetadata.Load returns itself is passed back
                // unchanged.
                try
                {
                    con.Open();
                    error = SsasMetadata.Load(this.ConnectionSettings, con, out adapterSchema);
                }
                catch (Exception ex)
                {
                    adapterSchema = null;
                    return CreateConnectError(ex, "Failed to open connection for metadata loading");
                }

                return error;
            }
        }
    }
}
