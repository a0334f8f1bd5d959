/*
 * Connects to a remote case service over HTTP to list its tables, describe their schemas and
 * relations, and stream query results into SBDF. Every remote call first logs in: GetAuthToken
 * exchanges username and password for an access token, GetAccountsAndAuthCookies posts that token
 * to the login endpoint, and the cookies from that answer authenticate the GET requests that
 * follow. The static methods serve account, sandbox and connection checks before a connection
 * exists. The instance methods build one WebServiceSpecification per application and share that
 * map through the execution-context cache. ExecuteQueryImpl then pages through case data and
 * writes each flattened row column by column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Rest;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Utils;
using Elteno.Dxp.Data.Adapters.LiveApps.DataClasses.LiveAppsAPI;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using LiveAppsResources = Elteno.Dxp.Data.Adapters.LiveApps.Properties.Resources;
using LiveAppsSettings = Elteno.Dxp.Data.Adapters.LiveApps.Properties.Settings;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// Adapter connection whose schema and query calls each log in again and read through the
    /// shared case-data-service cache.
    /// </summary>
    internal sealed class LiveAppsAdapterConnection : DataAdapterConnection
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveAppsAdapterConnection));

        /// <summary>
        /// Key under which the name-to-specification map of case data services is kept in the
        /// execution-context-scoped cache; GetTablesCoreImpl writes it, and the schema, relation
        /// and schema-info calls read it.
        /// </summary>
        private const string LiveAppsCaseDataServicesCacheKey = "LiveAppsCaseDataServices";
        /// <summary>
        /// Base64 text that GetAuthToken decodes as UTF-8 and puts at the start of the token
        /// request body.
        /// </summary>
        private const string EncodedClientKey = "BASE64_CLIENT_CREDENTIALS_PLACEHOLDER";
        /// <summary>
        /// Supplies the region, sandbox id, cases URL and types URL used by the instance requests.
        /// </summary>
        private readonly LiveAppsAdapter adapter;
        /// <summary>
        /// Username plus a password field that holds a serialized LiveAppsCredentialsWrapper, which
        /// GetAccountsAndAuthCookies deserializes to get the real password and optional account id.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        public LiveAppsAdapterConnection(
            LiveAppsAdapter adapter,
            IDataAdapterExecutionContext executionContext,
            AdapterCredentialsValue credentials) : base(executionContext)
        {
            this.adapter = adapter;
            this.credentials = credentials;
        }

        /// <summary>
        /// Returns either the accounts the credentials can reach or an error, never both. The login
        /// endpoint's status code decides the shape of the answer.
        /// </summary>
        public static (LiveAppsAccountsInfo?, DataAdapterMethodError?) GetAccounts(AdapterCredentialsValue credentials, string region)
        {
            Logger.Debug("Trying to fetch available TIBCO Cloud accounts.");

            (HttpStatusCode statusCode, var requestResult,
                var cookieContainer, var error) = GetAccountsAndAuthCookies(credentials, region);

            // A login or token failure is passed on unchanged, so the caller sees the server's own
            // error description.
            if (error != null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("GetAccounts failed ({0:d}: {0}). The server response was: {1}",
                    statusCode, error.GetLogMessage());
                }
                return (null, error);
            }

            LiveAppsAccountsInfo resultValue;
            switch (statusCode)
            {
                // A 200 means the user belongs to one organisation. The body only holds the
                // organisation name, so a single AccountInformation is built with empty id, role
                // and subscription and an empty region list.
                case HttpStatusCode.OK
                    :
                    LiveAppsAdapterConnection.Logger.Debug("Login with single account made.");
                    LiveAppsAccountsInfo.SingleAccountUser singleAccount =
                        JsonConvert.DeserializeObject<LiveAppsAccountsInfo.SingleAccountUser>(requestResult);
                    resultValue = new LiveAppsAccountsInfo();

                    List<LiveAppsAccountsInfo.AccountInformation> accountsInfo = new List<LiveAppsAccountsInfo.AccountInformation>();
                    List<string> regions = new List<string>();
                    accountsInfo.Add(new LiveAppsAccountsInfo.AccountInformation
                    {
                        AccountDisplayName = singleAccount.OrgName,
                        AccountId = string.Empty,
                        LoggedInUserRole = string.Empty,
                        SubscriptionId = string.Empty,
                        Regions = regions
                    });
                    resultValue.AccountsInfo = accountsInfo;

                    break;
                // A 300 Multiple Choices carries the full account list, which deserializes
                // directly into LiveAppsAccountsInfo.
                case HttpStatusCode.MultipleChoices:
                    Logger.Debug("Found multiple accounts.");
                    resultValue = JsonConvert.DeserializeObject<LiveAppsAccountsInfo>(requestResult);
                    break;
                default:
                    LiveAppsAdapterConnection.Logger.DebugFormat(
                        "GetAccounts failed. The server response status was {0:d}: {0}", statusCode);
                    error = DataAdapterMethodError.CreateUnknownExternalError("GetAccounts Failed");
                    return (null, error);
            }
            return (resultValue, null);
        }

        /// <summary>
        /// Logs in to get auth cookies, then asks the organisation API for sandboxes filtered to
        /// type Production and maps the JSON array onto LiveAppsSandboxInfo objects.
        /// </summary>
        public static (List<LiveAppsSandboxInfo>?, DataAdapterMethodError?) GetSandboxes(
            AdapterCredentialsValue credentials,
            string region)
        {
            LiveAppsAdapterConnection.Logger.Debug("Trying to fetch available Live Apps sandboxes.");

            (CookieContainer? AuthToken, DataAdapterMethodError? Error) result = GetAuthCookies(credentials, region);
            CookieContainer? authCookies = result.AuthToken;
            DataAdapterMethodError? error = result.Error;

            if (error is not null)
            {
                return (null, error);
            }

            // The cookie container from the login POST is what authenticates this GET; the filter
            // is sent as given in the URL text.
            JArray json = ExecuteWebRequest(
                    new Uri(LiveAppsAdapter.GetBaseUrl(region) + "/organisation/v1/sandboxes?$filter=type eq Production"),
                    authCookies!);

            List<LiveAppsSandboxInfo> resultValue = json.ToObject<List<LiveAppsSandboxInfo>>();

            return (resultValue, null);
        }

        /// <summary>
        /// A non-empty SandboxId in the settings is used as is and skips the network entirely.
        /// Otherwise the first returned sandbox whose Type is exactly "Production" is chosen, and
        /// First throws if there is none.
        /// </summary>
        public static (string? account, DataAdapterMethodError? Error) GetProductionSandboxId(AdapterCredentialsValue credentials, string region)
        {
            if (string.IsNullOrEmpty(LiveAppsSettings.Default.SandboxId))
            {
                (List<LiveAppsSandboxInfo>? sandboxes, DataAdapterMethodError? Error) result = GetSandboxes(credentials, region);
                List<LiveAppsSandboxInfo>? sandboxes = result.sandboxes;
                DataAdapterMethodError? error = result.Error;

                if (error is not null)
                {
                    return (null, error);
                }

                return (sandboxes!.First(s => s.Type == "Production").Id, null);
            }
            else
            {
                return (LiveAppsSettings.Default.SandboxId, null);
            }
        }

        /// <summary>
        /// Checks credentials by running the full account lookup and discarding the accounts; null
        /// means the login worked.
        /// </summary>
        public static DataAdapterMethodError? TestConnection(AdapterCredentialsValue testCredentials, string region)
        {
            LiveAppsAdapterConnection.Logger.Debug("Testing Live Apps credentials.");

            (_, DataAdapterMethodError? result) = GetAccounts(testCredentials, region);

            if (LiveAppsAdapterConnection.Logger.IsDebugEnabled && result != null)
            {
                LiveAppsAdapterConnection.Logger.DebugFormat("Testing Live Apps credentials failed: {0}", result.GetShortDisplayMessage());
            }

            return result;
        }

        /// <summary>
        /// Looks up one account by its display name for a plain username and password. The name
        /// match is exact and case-sensitive.
        /// </summary>
        public static (LiveAppsAccountsInfo.AccountInformation? accounts, DataAdapterMethodError? Error) GetAccountByName(
            string accountName, string username, string password, string region)
        {
            Logger.DebugFormat("Checking if users has access to TIBCO Cloud account '{0}'.", accountName);

            // The password is wrapped and serialized the same way stored credentials are, because
            // GetAccountsAndAuthCookies deserializes the password field before using it. No
            // account id is set, so the login is not narrowed to one account.
            var credentials = new LiveAppsCredentialsWrapper(password, null).ToJson();
            (LiveAppsAccountsInfo? authToken, DataAdapterMethodError? Error) acc = GetAccounts(
                new AdapterCredentialsValue(username, credentials), region);
            LiveAppsAccountsInfo? accounts = acc.authToken;
            DataAdapterMethodError? error = acc.Error;

            if (error is not null)
            {
                return (null, error);
            }

            LiveAppsAccountsInfo.AccountInformation? account = accounts?.AccountsInfo.FirstOrDefault(a => a.AccountDisplayName == accountName);

            // When no account matches, the result is a null account together with a known runtime
            // error that names the account.
            if (account == null)
            {
                Logger.DebugFormat("Account '{0}' was not found among the available accounts.", accountName);
                error = DataAdapterMethodError.CreateKnownRuntimeError(Localization.Format(LiveAppsResources.NoAccountAccessErrorFormat, accountName));
            }
            else
            {
                Logger.DebugFormat("Account '{0}' found.", accountName);
            }

            return (account, error);
        }

        /// <summary>
        /// Runs the query and turns an AggregateException from the query work into either a
        /// cancellation or a returned error.
        /// </summary>
        protected override DataAdapterMethodError? ExecuteQueryCore(
            SqlQuery query,
            AdapterDataSchema schema,
            QueryResultWriter resultWriter,
            CancellationToken cancellationToken,
            IDictionary<string, string?> logContext)
        {
            try
            {
                return this.ExecuteQueryImpl(query, schema, resultWriter, logContext, cancellationToken);
            }
            catch (AggregateException ex)
            {
                // If cancellation was requested, the failure is rethrown as
                // OperationCanceledException so callers see a cancel instead of an external error.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", ex);
                }

                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(
                        string.Format(CultureInfo.InvariantCulture, "Cannot execute query: '{0}'", query), ex);
                }

                // Only the first inner exception's message reaches the user; the whole exception
                // is kept in the error log.
                return DataAdapterMethodError.CreateUnknownExternalError(ex.InnerException?.Message ?? string.Empty);
            }
        }

        /// <summary>
        /// Collects table identifiers through CancellationHelper. On error the out list is set to
        /// null and must not be used.
        /// </summary>
        protected override DataAdapterMethodError? GetTablesCore(CancellationToken cancellationToken,
                                                                 out IReadOnlyList<TableIdentifier> tables)
        {
            Logger.Debug("Fetching tables from Live Apps.");
            List<TableIdentifier> tablesBuilder = new List<TableIdentifier>();
            DataAdapterMethodError? error = CancellationHelper.Execute(
                cancellationToken,
                () => this.GetTablesCoreImpl(tablesBuilder));
            if (error != null)
            {
                tables = null!;
                return error;
            }

            tables = tablesBuilder.AsReadOnly();
            return null;
        }

        /// <summary>
        /// Gets relations for each requested table. The tables sequence is copied to a list before
        /// the cancellable work runs.
        /// </summary>
        protected override DataAdapterMethodError? GetTableRelationsCore(CancellationToken cancellationToken,
                                                                         IEnumerable<TableIdentifier> tables,
                                                                         bool recursive,
                                                                         out IReadOnlyList<DataRelationSchema> relations)
        {
            Logger.Debug("Fetching table relations for Live Apps tables.");
            List<DataRelationSchema> builder = new List<DataRelationSchema>();
            DataAdapterMethodError? error = CancellationHelper.Execute(
                cancellationToken,
                () => this.GetTableRelationsCoreImpl(tables.ToList(), builder));
            if (error != null)
            {
                relations = null!;
                return error;
            }

            relations = builder;
            return null;
        }

        /// <summary>
        /// Builds the adapter schema info from the cached case data services; info is only read
        /// after the helper reports no error.
        /// </summary>
        protected override DataAdapterMethodError? GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema,
            out AdapterSchemaInfo adapterSchemaInfo)
        {
            LiveAppsAdapterSchemaInfo? info = null;
            DataAdapterMethodError? error = CancellationHelper.Execute(
                cancellationToken,
                () => this.GetAdapterSchemaInfoCoreImpl(out info));

            if (error is not null)
            {
                adapterSchemaInfo = null!;
                return error;
            }

            adapterSchemaInfo = info!;
            return null;
        }

        /// <summary>
        /// The lambda reassigns builder through its out parameter, so the list returned is the one
        /// made by GetTableSchemasCoreImpl, not the empty one created here.
        /// </summary>
        protected override DataAdapterMethodError? GetTableSchemasCore(
            CancellationToken cancellationToken,
            IEnumerable<TableIdentifier> tables,
            out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            List<DataTableSchema> builder = new();
            DataAdapterMethodError? error = CancellationHelper.Execute(
                cancellationToken,
                () => this.GetTableSchemasCoreImpl(tables.ToList(), out builder));

            if (error is not null)
            {
                tableSchemas = null!;
                return error;
            }

            tableSchemas = builder.AsReadOnly();
            return null;
        }

        /// <summary>
        /// Two-step login: a password grant gets an access token, then the token is posted to the
        /// region's login endpoint. The result carries the status code, the raw body and the
        /// cookies set by the server.
        /// </summary>
        private static (HttpStatusCode code, string requestResult, CookieContainer authCookies, DataAdapterMethodError? Error)
            GetAccountsAndAuthCookies(AdapterCredentialsValue credentials, string region)
        {
            Logger.Debug("Fetching Live Apps accounts and authentication cookies.");

            var wrappedCredentials = LiveAppsCredentialsWrapper.Deserialize(credentials.Password);
            (string? authToken, DataAdapterMethodError? Error) auth = GetAuthToken(credentials.Username, wrappedCredentials.Password);
            string? authToken = auth.authToken;
            DataAdapterMethodError? error = auth.Error;

            if (error is not null)
            {
                // BadRequest here only marks that the token step failed; no request was sent to
                // the account endpoint.
                return (HttpStatusCode.BadRequest, default!, default!, error);
            }

            // An account id stored in the credentials narrows the login to that account; without
            // one the server may answer 300 with the list of accounts.
            string accountString = string.IsNullOrEmpty(wrappedCredentials.AccountId) ? string.Empty : "&AccountId=" + wrappedCredentials.AccountId;

            (HttpStatusCode statusCode, string? requestResult, CookieContainer? authCookies) =
                MakePostRequest(GetAccountUrl(region), "TenantId=bpm&AccessToken=" + authToken + accountString);

            // Any status other than 200 or 300 is read as a JSON error body, and its description
            // becomes the returned error.
            if (statusCode is not HttpStatusCode.OK and not HttpStatusCode.MultipleChoices)
            {
                LiveAppsConnectionError? connectionError = JsonConvert.DeserializeObject<LiveAppsConnectionError>(requestResult);
                Logger.DebugFormat("Failed to fetch Live Apps accounts: {0}", connectionError.ErrorDescription);
                var result = DataAdapterMethodError.CreateUnknownExternalError(connectionError.ErrorDescription);
                return (statusCode, null!, null!, result);
            }

            return (statusCode, requestResult!, authCookies!, null);
        }

        /// <summary>
        /// Password grant: the body is the decoded client prefix followed by grant_type, username
        /// and password, and a 200 answer's access token is returned.
        /// </summary>
        private static (string? authToken, DataAdapterMethodError? Error) GetAuthToken(string username, string password)
        {
            Logger.Debug("Trying to obtain a valid TIBCO Cloud authentication token.");

            // Username and password are URL-encoded because the body is form-encoded, and this
            // also keeps the body ASCII for the byte conversion in MakePostRequest.
            string encodedUser = WebUtility.UrlEncode(username);
            string encodedPassword = WebUtility.UrlEncode(password);
            string requestAddress = LiveAppsSettings.Default.AuthenticationUrl;
            string basivAuthKey = Encoding.UTF8.GetString(Convert.FromBase64String(EncodedClientKey));
            string queryString = basivAuthKey + "&grant_type=password&username=" + encodedUser + "&password=" + encodedPassword;

            (HttpStatusCode statusCode, string? requestResult, _) = MakePostRequest(requestAddress, queryString);

            if (statusCode == HttpStatusCode.OK)
            {
                LiveAppsAccessToken? token = JsonConvert.DeserializeObject<LiveAppsAccessToken>(requestResult);
                Logger.Debug("TIBCO Cloud authentication succeeded.");
                return (token!.AccessToken, null);
            }

            // Any non-200 answer is parsed as an error body and reported as a login error with the
            // server's description.
            LiveAppsConnectionError? connectionError = JsonConvert.DeserializeObject<LiveAppsConnectionError>(requestResult);
            Logger.DebugFormat("TIBCO Cloud authentication failed: {0}: {1}", connectionError.Error, connectionError.ErrorDescription);
            var result = DataAdapterMethodError.CreateConnectionLoginError(connectionError.ErrorDescription);
            return (null, result);
        }

        /// <summary>
        /// Sends a form-encoded POST and returns the status, the trimmed body and the cookies of
        /// the response. HTTP error statuses come back as values instead of exceptions.
        /// </summary>
        private static (HttpStatusCode code, string? requestResult, CookieContainer authCookies)
            MakePostRequest(string url, string body)
        {
            Logger.Debug("Preparing POST request.");

            var authCookies = new CookieContainer();

            var request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            // Redirects are not followed, so a 3xx answer such as the 300 that GetAccounts reads
            // as multiple accounts reaches the caller as is.
            request.AllowAutoRedirect = false;
            var bytes = Encoding.ASCII.GetBytes(body);

            // The request uses its own cookie container. Cookies from a successful response are
            // copied into authCookies, and the caller then uses that container as the login
            // session.
            CookieContainer requests = new();
            request.ContentLength = bytes.Length;
            request.CookieContainer = requests;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var responseReader = new StreamReader(response.GetResponseStream()!))
                    {
                        authCookies.Add(response.Cookies);
                        var requestResult = responseReader.ReadToEnd().Trim();
                        Logger.Debug("POST request succeeded.");
                        return (response.StatusCode, requestResult, authCookies);
                    }
                }
            }
            catch (WebException ex)
            {
                // A protocol error still has an HTTP response; its status and body are returned so
                // callers can parse the server's error JSON. The cookie container is empty in that
                // case.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var webResponse = (HttpWebResponse)ex.Response!;
                    Stream? responseStream = webResponse.GetResponseStream();
                    if (responseStream != null)
                    {
                        Logger.DebugFormat("POST request returned a protocol error ({0:d}: {0}).",
                            webResponse.StatusCode);
                        using (StreamReader sr = new StreamReader(responseStream))
                        {
                            return (webResponse.StatusCode, sr.ReadToEnd().Trim(),
                                authCookies);
                        }
                    }
                }

                Logger.Debug("POST request encountered a web exception.", ex);
                // Failures with no readable response, such as network errors, go up to the caller.
                throw;
            }
            catch (ArgumentNullException)
            {
                Logger.Debug("The POST request returned no response stream.");
                throw;
            }
        }

        /// <summary>
        /// Builds one SBDF column per select-clause column, in select order. It also fills types
        /// with the key and runtime type used to read each value from the flattened rows.
        /// </summary>
        private static StdfTableMetadata GetSbdfTableMetadata(SqlQuery query, QueryInfo queryInfo,
            IList<(string name, Type colType)> types,
            Dictionary<string, (string fullyQualifiedTableName, string fullyQualifiedTableNameOnDisplayGroup)> fullyQualifiedTableNames)
        {
            Logger.Debug("Building SBDF table metadata.");
            StdfTableMetadataBuilder tableMetadataBuilder = new();
            foreach (SqlColumnReference column in query.SelectClause.Columns)
            {
                DataValueType valueType = column.Expression.ExpectedType;
                string columnName = ((SqlColumnName)column.Expression).Metadata.Name;
                // The __marking__ column is always written as Bool, whatever type the query
                // expects for it.
                if (columnName.Equals("__marking__", StringComparison.OrdinalIgnoreCase))
                {
                    valueType = DataValueType.Bool;
                }

                StdfColumnMetadata colMeta = new(columnName, DataValueTypeConverter.ToSbdfValueType(valueType));
                tableMetadataBuilder.AddColumn(colMeta);

                string queryTableName = ((SqlColumnName)column.Expression).TableName;
                // Columns of joined tables are keyed as the table's display-group-relative name,
                // then '¤', then the column name, and must match the keys in the rows. For
                // example, a column Price in a joined table whose relative name is Items is looked
                // up as "Items¤Price"; primary-table columns keep their plain name.
                if (queryTableName != queryInfo.PrimaryTableName)
                {
                    columnName = fullyQualifiedTableNames[queryTableName].Item2 + "¤" + columnName;
                }

                types.Add((columnName, DataValueTypeConverter.ToRuntimeType(valueType)));
            }

            return tableMetadataBuilder.Build();
        }

        private static string GetAccountUrl(string region)
        {
            return LiveAppsAdapter.GetBaseUrl(region) + "/idm/v1/login-oauth";
        }

        /// <summary>
        /// Returns a writer that converts each string value to the column's runtime type with the
        /// invariant culture before adding it. For example, "3.5" becomes the double 3.5 whatever
        /// the machine's locale is.
        /// </summary>
        private static Action<object?>? CreateValueWriter(
            SbdfTableWriter writer,
            Type schemaColumnType)
        {
            return value =>
            {
                object result = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(result);
            };
        }

        /// <summary>
        /// Keeps only the cookies from the account login; the status code and body are dropped.
        /// </summary>
        private static (CookieContainer? AuthCookies, DataAdapterMethodError? Error) GetAuthCookies(AdapterCredentialsValue credentials, string region)
        {
            LiveAppsAdapterConnection.Logger.Debug("Get authentication cookies.");

            (HttpStatusCode statusCode, string requestResult,
                CookieContainer? cookieContainer, DataAdapterMethodError? error) = GetAccountsAndAuthCookies(credentials, region);

            if (error is not null)
            {
                return (null, error);
            }

            return (cookieContainer, null);
        }

        private static JArray ExecuteWebRequest(Uri url, CookieContainer authCookies)
        {
            return JArray.Parse(ExecuteWebRequestRaw(url, authCookies));
        }

        /// <summary>
        /// Sends a cookie-authenticated GET and returns the body text. A WebException is logged and
        /// null is returned instead of being thrown.
        /// </summary>
        private static string ExecuteWebRequestRaw(Uri url, CookieContainer authCookies, bool retryOnFail = true)
        {
            Logger.Debug("Preparing GET request.");

            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.CookieContainer = authCookies;
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream() ?? throw new InvalidOperationException()))
                    {
                        string result = streamReader.ReadToEnd();
                        Logger.Debug("GET request succeeded.");
                        return result;
                    }
                }
            }
            catch (WebException webException)
            {
                HttpStatusCode status = ((HttpWebResponse)webException.Response!).StatusCode;
                Logger.Debug("The GET request encountered a web exception.", webException);
                if ((int)status == 419)
                {
                    return null!;
                }

                return null!;
            }
        }

        /// <summary>
        /// Reads the service map from the cache, building it through GetCaseDataServices only when
        /// the key is absent.
        /// </summary>
        private DataAdapterMethodError? GetAdapterSchemaInfoCoreImpl(out LiveAppsAdapterSchemaInfo? info)
        {
            Dictionary<string, WebServiceSpecification> caseDataServices = this.ExecutionContext.GetService<ExecutionContextScopedCache>().Get(
                    LiveAppsCaseDataServicesCacheKey,
                    this.GetCaseDataServices);

            info = new LiveAppsAdapterSchemaInfo(caseDataServices);
            return null;
        }

        /// <summary>
        /// Picks the application service from the primary table's group, builds the SBDF layout,
        /// pages through the case data and writes every row inside the native query tracker.
        /// </summary>
        private DataAdapterMethodError? ExecuteQueryImpl(SqlQuery query,
                                                         AdapterDataSchema schema,
                                                         QueryResultWriter resultWriter,
                                                         IDictionary<string, string?> logContext,
                                                         CancellationToken cancellationToken)
        {
            LiveAppsAdapterSchemaInfo adapterSchemaInfo = (LiveAppsAdapterSchemaInfo)schema.AdapterSchemaInfo;
            QueryInfo queryInfo = SqlQueryUtils.GetQueryInfo(query);
            // The group name selects the service, so a table's group must equal the name under
            // which GetCaseDataServices stored its specification.
            string group = schema.DataSchema.Tables[queryInfo.PrimaryTableName].Group;
            WebServiceSpecification applicationService = adapterSchemaInfo.ApplicationServices[group];
            TreeSchema applicationSchema = applicationService.TreeSchema.ToMutable();

            var queryString = applicationService.BuildGetUrl();
            if (LiveAppsAdapterConnection.Logger.IsDebugEnabled)
            {
                LiveAppsAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Running LiveApps query: {0}", queryString);
            }

            // SandboxId is the only data-source attribute given to the tracker; the known-key
            // lookup is empty.
            ReadOnlyAttributes dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>() { ["SandboxId"] = adapter.SandboxId });
            ReadOnlyAttributes knownKeyLookup = new ReadOnlyAttributes(new Dictionary<string, string>());
            QueryExecutionInfo queryExecutionInfo = new MutableQueryExecutionInfo()
            {
                QueryString = queryString,
                DataSourceType = LiveAppsAdapterFactory.TypeIdSingleton,
                DataSourceInfo = dataSourceInfo,
                KnownKeyLookup = knownKeyLookup,
                LogContext = new ReadOnlyAttributes(logContext),
            }.AsImmutable();

            return this.ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(queryExecutionInfo, executionDiagnostics =>
            {
                int numberOfItems = 0;
                // Maps each joined table name to its names relative to the primary table;
                // GetSbdfTableMetadata uses the second of these to build the row keys.
                var fullyQualifiedTableNames = applicationSchema.CalculateContextRelativeTableNames(
                    queryInfo.PrimaryTableName,
                    queryInfo.JoinTableNames.ToArray());

                List<(string name, Type colType)> types = new();
                StdfTableMetadata tableMetadata = GetSbdfTableMetadata(query, queryInfo, types, fullyQualifiedTableNames);

                var writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);

                Stopwatch sw = Stopwatch.StartNew();

                // All case pages are fetched before any row is written, so the whole result is
                // held in memory at this point.
                var (tableContent, error) =
                    this.GetTableContentImpl(queryInfo.PrimaryTableName, applicationService, queryInfo.JoinTableNames);

                if (error != null)
                    return error;

                // One writer per column key, built once so the runtime type is not looked up again
                // for every value.
                Dictionary<string, Action<object?>?> valueWriters = new();
                foreach ((string name, Type colType) in types)
                {
                    valueWriters.Add(name, CreateValueWriter(writer, colType));
                }

                // Values are written in the order of types, which follows the select clause, so
                // each row fills the SBDF columns in the right order.
                foreach (IDictionary<string, string> item in tableContent!)
                {
                    numberOfItems++;
                    foreach ((string name, _) in types)
                    {
                        if (item.TryGetValue(name, out string? valueAsString) && valueAsString != null)
                        {
                            valueWriters[name]?.Invoke(valueAsString);
                        }
                        else
                        {
                            // A missing key or null value is written as the SBDF invalid marker so
                            // the row keeps its column count.
                            writer.AddValue(StdfValueType.Int.InvalidValue);
                        }
                    }

                    // Cancellation is checked after each full row, so a cancel never leaves a
                    // partly written row.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Disposing the writer finishes the SBDF table; it happens only after every row is
                // written and cancellation has been checked one last time.
                writer.Dispose();
                sw.Stop();
                executionDiagnostics.NumberOfColumns = valueWriters.Count;
                executionDiagnostics.RecordsReturned = numberOfItems;

                if (LiveAppsAdapterConnection.Logger.IsDebugEnabled)
                {
                    LiveAppsAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture,
                        "LiveApps query completed in {0} ms. Retrieved {1} columns and {2} items.",
                        sw.ElapsedMilliseconds, valueWriters.Count, numberOfItems);
                }

                return null;
            }, cancellationToken);
        }

        /// <summary>
        /// Always fetches the services again and replaces the cached map, so later schema, relation
        /// and schema-info calls in the same scope use this fresh list.
        /// </summary>
        private DataAdapterMethodError? GetTablesCoreImpl(List<TableIdentifier> tablesBuilder)

        {
            Dictionary<string, WebServiceSpecification> caseDataServices = this.GetCaseDataServices();

            // Update the cached version of case data services.
            this.ExecutionContext.GetService<ExecutionContextScopedCache>().Set(LiveAppsCaseDataServicesCacheKey, caseDataServices);

            foreach (WebServiceSpecification caseDataService in caseDataServices.Values)
            {
                TreeSchema mutable = caseDataService.TreeSchema.ToMutable();
                // Adds every table of each application's tree schema to the list.
                tablesBuilder.AddRange(mutable.GetTables(true));
            }

            return null;
        }

        /// <summary>
        /// Logs in once and builds one specification per application, keyed by the case schema
        /// name. An application whose schema name repeats an earlier one replaces it.
        /// </summary>
        private Dictionary<string, WebServiceSpecification> GetCaseDataServices()
        {
            Logger.Debug("Fetching case data services from Live Apps.");
            var caseDataServices = new Dictionary<string, WebServiceSpecification>();
            var authCookies = GetAuthCookies(this.credentials, this.adapter.Region);

            foreach (LiveAppsAppInfo app in this.GetApplications(authCookies.Item1!))
            {
                WebServiceSpecification dataService = this.GetCaseDataService(app, authCookies.Item1!);
                caseDataServices[dataService.Name] = dataService;
            }

            return caseDataServices;
        }

        /// <summary>
        /// Describes how to read one application's case data: the cases URL plus sandbox,
        /// application-and-type filter and casedata selection parameters, together with the
        /// application's case schema.
        /// </summary>
        private WebServiceSpecification GetCaseDataService(LiveAppsAppInfo liveAppsAppInfo, CookieContainer authCookies)
        {
            var parameters = new Dictionary<string, string>
            {
                ["$sandbox"] = this.adapter.SandboxId,
                ["$filter"] = $"applicationId eq {liveAppsAppInfo.ApplicationId} AND typeId eq 1",
                ["$select"] = "casedata",
            };

            var url = new Uri(this.adapter.CasesUrl);

            TreeSchema applicationCaseSchema = this.GetApplicationCaseSchema(liveAppsAppInfo, authCookies);
            return new WebServiceSpecification(
                applicationCaseSchema.Name,
                url,
                applicationCaseSchema.ToImmutable(),
                parameters);
        }

        /// <summary>
        /// Reads up to 1000 type records for the application, with basic and attribute fields, and
        /// parses them into one tree schema. TypesUrl is extended with '&amp;', so it must already
        /// carry a query string.
        /// </summary>
        private TreeSchema GetApplicationCaseSchema(LiveAppsAppInfo liveAppsAppInfo, CookieContainer authCookies)
        {
            Logger.Debug("Fetching case schema for a Live Apps application.");

            var result = ExecuteWebRequestRaw(new Uri(this.adapter.TypesUrl + "&$select=basic,attributes&$top=1000&$filter=applicationId eq " +
                liveAppsAppInfo.ApplicationId), authCookies);

            TreeSchema caseSchema = LiveAppsParser.ParseCaseSchema(result);

            return caseSchema;
        }

        /// <summary>
        /// Pages through the application list with $top and $skip until a page comes back shorter
        /// than the page size. With a page size of 100 and 237 applications, pages at skip 0, 100
        /// and 200 return 100, 100 and 37, and the loop stops; with exactly 200, a third request
        /// returning 0 ends it.
        /// </summary>
        private List<LiveAppsAppInfo> GetApplications(CookieContainer authCookies)
        {
            LiveAppsAdapterConnection.Logger.Debug("Fetching Live Apps applications.");

            var pagingSize = LiveAppsSettings.Default.PageSize;
            int itemCountReturned = pagingSize;
            var result = new List<LiveAppsAppInfo>();
            int retrievedPages = 0;
            while (itemCountReturned == pagingSize)
            {
                int retrievalCount = retrievedPages * pagingSize;
                LiveAppsAdapterConnection.Logger.TraceFormat("Getting the next {0} application records starting at {1}.", pagingSize, retrievalCount);
                string jsonResult = ExecuteWebRequestRaw(new Uri(this.adapter.TypesUrl + $"&$top={pagingSize}&$skip={retrievalCount}"), authCookies);
                List<LiveAppsAppInfo>? partialResult = JsonConvert.DeserializeObject<List<LiveAppsAppInfo>>(jsonResult);
                itemCountReturned = partialResult.Count;
                result.AddRange(partialResult);
                retrievedPages += 1;
            }

            LiveAppsAdapterConnection.Logger.DebugFormat("Found {0} Live Apps applications.", result.Count);

            return result;
        }

        /// <summary>
        /// Returns one schema per selected table, in the order given. Each table must match exactly
        /// one schema by group and name, or Single throws.
        /// </summary>
        private DataAdapterMethodError? GetTableSchemasCoreImpl(IReadOnlyList<TableIdentifier> selectedTables,
            out List<DataTableSchema> schemas)
        {
            Dictionary<string, WebServiceSpecification> caseDataServices = this.ExecutionContext.GetService<ExecutionContextScopedCache>().Get(
                  LiveAppsCaseDataServicesCacheKey,
                  this.GetCaseDataServices);

            List<DataTableSchema> tableSchemas = caseDataServices.Values
                .SelectMany(service => service.TreeSchema.ToMutable().GetTableSchemas(true, false))
                .ToList();

            schemas = selectedTables
                .Select(table => tableSchemas.Single(tableSchema => tableSchema.Group == table.DisplayGroup && tableSchema.Name == table.Name))
                .ToList();
            return null;
        }

        /// <summary>
        /// Indexes the cached services by each table's display group, so that group must be a
        /// service name.
        /// </summary>
        private DataAdapterMethodError? GetTableRelationsCoreImpl(List<TableIdentifier> selectedTables, List<DataRelationSchema> builder)
        {
            Dictionary<string, WebServiceSpecification> caseDataServices = this.ExecutionContext.GetService<ExecutionContextScopedCache>().Get(
                       LiveAppsCaseDataServicesCacheKey,
                       this.GetCaseDataServices);

            foreach (TableIdentifier selectedTable in selectedTables)
            {
                TreeSchema mutable = caseDataServices[selectedTable.DisplayGroup].TreeSchema.ToMutable();
                List<DataRelationSchema> relations = mutable.GetRelations(selectedTable, true);
                builder.AddRange(relations);
            }

            return null;
        }

        /// <summary>
        /// Logs in, then pages through the case data for the application and flattens each page
        /// into rows of column key to string. The rows cover the main table node and the requested
        /// join nodes.
        /// </summary>
        private (List<IDictionary<string, string>>? tableData, DataAdapterMethodError? Error) GetTableContentImpl(string tableName, WebServiceSpecification applicationService, IEnumerable<string> joinTableNames)
        {
            Logger.DebugFormat("Getting Live Apps content for table '{0}'", tableName);
            var pagingSize = LiveAppsSettings.Default.PageSize;

            (CookieContainer? authCookies, DataAdapterMethodError? error) = GetAuthCookies(this.credentials, this.adapter.Region);

            if (error is not null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Failed getting table contents: {0}", error.GetLogMessage());
                }

                return (null!, error);
            }

            List<IDictionary<string, string>?> dataReturned = new List<IDictionary<string, string>?>();
            TreeSchema applicationSchema = applicationService.TreeSchema.ToMutable();
            // The main and joined tables are looked up by fully qualified name in a fresh mutable
            // copy of the schema, and First throws if a name is absent.
            ListNode mainNode = applicationSchema.Tables.First(t => t.FullyQualifiedName == tableName);
            var joinNodes = joinTableNames.Select(n => applicationSchema.Tables.First(t => t.FullyQualifiedName == n)).ToArray();

            var actualQueryString = applicationService.BuildGetUrl();
            int itemCountReturned = pagingSize;
            int retrievedItemCount = 0;
            int retrievedPages = 0;
            // Same paging rule as GetApplications: a page with fewer root items than PageSize ends
            // the loop. The count kept is case records per page, not flattened rows.
            while (itemCountReturned == pagingSize)
            {
                int retrievalCount = retrievedPages * pagingSize;
                LiveAppsAdapterConnection.Logger.TraceFormat("Getting the next {0} case records starting at {1}.", pagingSize, retrievalCount);
                string jsonResult = ExecuteWebRequestRaw(new Uri(actualQueryString + $"&$top={pagingSize}&$skip={retrievalCount}"), authCookies!, true);
                LiveAppsAdapterConnection.Logger.TraceFormat("Raw case data: {0}", jsonResult);
                IDataTreeListNode root = LiveAppsParser.ParseCaseData(jsonResult)!;
                itemCountReturned = root.Count;
                retrievedItemCount += itemCountReturned;

                // TreeDataReader flattens the page's tree from the main node and join nodes into
                // the keyed rows that ExecuteQueryImpl reads by column key.
                List<IDictionary<string, string>> partialResult = TreeDataReader.Read(mainNode, joinNodes, root);
                dataReturned.AddRange(partialResult);
                retrievedPages += 1;
            }

            LiveAppsAdapterConnection.Logger.DebugFormat("Read {0} case records from Live Apps.", retrievedItemCount);

            return (dataReturned!, null);
        }
    }
}
