/*
 * Connects the data adapter to the Google Analytics 4 Admin and Data APIs. It lists accounts,
 * properties, columns and compatible fields as metadata, builds table schemas from a property's
 * metadata, and runs report queries whose rows it streams into an SBDF table writer. Each
 * operation first turns the stored credentials' Password into a Google user credential through
 * CreateGA4Credential, then builds a fresh admin or data client from it, so no client is kept
 * between calls. The synchronous entry points block on the async helpers and map exceptions to
 * DataAdapterMethodError through CreateError, throwing OperationCanceledException instead when the
 * token was cancelled. Schema refresh reads back the attributes that AddTableToSchemaAsync writes,
 * so both sides must agree on their keys and formats.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Google;
using Google.Analytics.Admin.V1Beta;
using Google.Analytics.Data.V1Beta;
using Google.Api.Gax.Grpc;
using Google.Apis.Auth.OAuth2.Responses;

using log4net;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Data.Adapters.GA4.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    /// <summary>
    /// Holds the OAuth client settings and the adapter credentials for one connection. Every API
    /// call builds its credential and client again from these two fields.
    /// </summary>
    internal sealed class GA4AdapterConnection : DataAdapterConnection
    {
        /// <summary>
        /// Name of the required Date parameter that a table gets only when its date range kind is
        /// Prompt.
        /// </summary>
        internal const string DateRangeParameterName = "Date range";
        /// <summary>
        /// Table and column attribute keys written by AddTableToSchemaAsync and AddColumnToTable
        /// and read back by GetUpdatedSchemaAsync and GetColumnsAsync. Changing a key stops
        /// existing schemas that carry the old key from being read back.
        /// </summary>
        internal const string ColumnTypeAttributeName = "ColumnType";
        internal const string SegmentIdAttributeName = "SegmentId";
        internal const string SegmentNameAttributeName = "SegmentName";
        internal const string SegmentDefinitionAttributeName = "SegmentDefinition";
        internal const string DateRangeKindAttributeName = "DateRangeKind";
        internal const string DateRangeStartAttributeName = "DateRangeStart";
        internal const string DateRangeEndAttributeName = "DateRangeEnd";
        internal const string AccountIdAttributeName = "AccountId";
        internal const string PropertyIdAttributeName = "PropertyId";
        internal const string ColumnRenameAttributeName = "ColumnRename";
        /// <summary>
        /// Holds the GA4 category of a column; GetColumnsAsync sorts its output by this attribute.
        /// </summary>
        private const string ColumnCategoryAttributeName = "ColumnCategory";
        /// <summary>
        /// Written only when AddColumnToTable gets a non-null template name, and every call in this
        /// class passes null, so GetColumnTemplateName returns null for columns built here.
        /// </summary>
        private const string TemplateNameAttributeName = "TemplateName";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GA4AdapterConnection));

        /// <summary>
        /// Keyed by GA4 API name. AddColumnToTable checks this map before it looks at the reported
        /// data type, so an entry here wins over that type.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, DataValueType> ColumnTypeOverrides =
            GetColumnTypeOverrides();

        /// <summary>
        /// Per-column attribute pairs that AddColumnToTable applies last. Because they are applied
        /// last, they overwrite earlier values such as the "Categories" default given to
        /// dimensions.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>
            ColumnExtraAttributes = GetColumnExtraAttributes();

        /// <summary>
        /// Passed to GoogleAuthorizationBroker to exchange the stored token for a user credential.
        /// </summary>
        private readonly GoogleOAuthSettings googleClientSettings;
        /// <summary>
        /// Its Password carries the token used by CreateGA4Credential, and its Username is reported
        /// in query tracking info.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        /// <summary>
        /// Only stores its arguments. The credentials are first checked when CreateGA4Credential
        /// runs.
        /// </summary>
        internal GA4AdapterConnection(
            GoogleOAuthSettings googleClientSettings,
            IDataAdapterExecutionContext executionContext,
            AdapterCredentialsValue credentials)
            : base(executionContext)
        {
            this.googleClientSettings = googleClientSettings;
            this.credentials = credentials;
        }

        /// <summary>
        /// Selects which branch of GetMetadata runs. Segment yields an empty list and never calls
        /// the API.
        /// </summary>
        internal enum MetadataType
        {
            Account,
            Property,
            Column,
            Segment,
            Compatibility,
            PreviewAllViews
        }

        /// <summary>
        /// Returns (resource name, display name) pairs for every account the credential can list.
        /// The paged result is drained completely before the pairs are built. A GoogleApiException
        /// whose message says the user has no Analytics account yields an empty list, which
        /// ValidateAccount reads as "no account".
        /// </summary>
        internal static async Task<List<Tuple<string, string>>> ConnectAndGetAccountsAsync(
            GoogleUserCredential credential,
            CancellationToken cancellationToken)
        {
            var stopWatch = Stopwatch.StartNew();
            Logger.Debug("Running ConnectAndGetAccountsAsync.");
            // Checked before any client is built, so a token that is already cancelled makes no
            // network call.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                Logger.Debug("Running AnalyticsService List Accounts");
                var authenticatedService = await CreateGoogleAdminServiceClient(credential, cancellationToken).ConfigureAwait(false);
                // The call returns a lazily paged sequence; pages are fetched as the await foreach
                // below iterates it, and the ConfigureAwait applies to that iteration.
                var accountSummaries = authenticatedService.ListAccountsAsync(new ListAccountsRequest(), CallSettings.FromCancellationToken(cancellationToken)).ConfigureAwait(false);

                var accounts = new List<Account>();
                await foreach (var account in accountSummaries)
                {
                    accounts.Add(account);
                }

                // Item1 is the account's resource name and Item2 its display name.
                var accountList = accounts.Select(n => Tuple.Create(n.Name, n.DisplayName)).ToList();

                stopWatch.Stop();
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(
                        CultureInfo.InvariantCulture,
                        "ConnectAndGetAccountsAsync completed in {0} ms.",
                        stopWatch.ElapsedMilliseconds);
                }

                return accountList;
            }
            catch (Google.GoogleApiException e)
            {
                // Only this exact message text is treated as an empty result; any other API error
                // is logged and rethrown unchanged.
                if (e.Message.ContainsOrdinal("User does not have any Google Analytics account"))
                {
                    Logger.Debug(e);
                    return new List<Tuple<string, string>>();
                }

                Logger.Error("Failed to get accounts.", e);
                throw;
            }
        }

        /// <summary>
        /// Blocks on ConnectAndGetAccountsAsync through Result. Returns null when at least one
        /// account exists, or the localized "no account" message when the list is empty. Other
        /// failures surface as an AggregateException from Result.
        /// </summary>
        internal static string ValidateAccount(GoogleUserCredential userCredential, CancellationToken cancellationToken)
        {
            var result = ConnectAndGetAccountsAsync(userCredential, cancellationToken);
            bool hasNoAccount = result.Result.Count == 0;
            if (!hasNoAccount)
            {
                return null;
            }

            Logger.Debug("No Google Analytics account is registered for this user.");
            return Resources.NoAnalyticsAccount;
        }

        /// <summary>
        /// Returns null on success with the list in result. On failure it returns the mapped error
        /// and leaves result null. Credential and both clients are built up front for every type,
        /// even types that use only one client. The restrictions are read by position: Property
        /// reads [0] as the account name, Column reads [1] as the property, and Compatibility reads
        /// [1] to [3].
        /// </summary>
        internal DataAdapterMethodError GetMetadata(
            MetadataType type,
            string[] restrictions,
            CancellationToken cancellationToken,
            out List<object> result)
        {
            var stopWatch = Stopwatch.StartNew();
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Running GetMetadata for {0} type.", type);
            }

            result = null;
            try
            {
                // Result blocks the calling thread, and a failure arrives wrapped in
                // AggregateException, which CreateError and the log call below unwrap.
                var googleCredential = CreateGA4Credential(cancellationToken)
                    .Result;

                var analyticsAdminServiceClient = CreateGoogleAdminServiceClient(googleCredential, cancellationToken)
                    .Result;

                var betaAnalyticsDataClient = CreateGoogleDataClient(googleCredential, cancellationToken)
                    .Result;

                List<object> returnedResult;
                switch (type)
                {
                    case MetadataType.Account:
                        returnedResult = GetAccountsAsync(analyticsAdminServiceClient, cancellationToken).Result;
                        break;
                    case MetadataType.Property:
                        returnedResult = GetProperties(analyticsAdminServiceClient, restrictions, cancellationToken).Result;
                        break;
                    case MetadataType.Column:
                        returnedResult = GetColumnsAsync(betaAnalyticsDataClient, restrictions, cancellationToken).Result;
                        break;
                    case MetadataType.Segment:
                        // Segments are not fetched; an empty list is returned so callers still get
                        // a non-null result.
                        returnedResult = new List<object>(); // Not supported
                        break;
                    case MetadataType.Compatibility:
                        returnedResult = GetCompatibility(betaAnalyticsDataClient, restrictions, cancellationToken).Result;
                        break;
                    case MetadataType.PreviewAllViews:
                        returnedResult = GetAccountSummaries(analyticsAdminServiceClient, cancellationToken).Result;
                        break;
                    default:
                        // Reached only for values outside the enum, for example an integer cast to
                        // MetadataType.
                        throw
                            new DataAdapterMethodException(
                                DataAdapterMethodError.CreateUnknownExternalError(
                                    $"Value '{type}' is unhandled for parameter '{"type"}'"));
                }

                // Assigned only after the switch succeeds, so a caller never sees a partial list
                // alongside an error.
                result = returnedResult;
                stopWatch.Stop();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "GetMetadata for {0} type completed in {1} ms.", type, stopWatch.ElapsedMilliseconds);
                }

                return null;
            }
            catch (Exception exception)
            {
                // Any exception raised after cancellation is reported as cancellation, with the
                // original exception kept as the inner exception.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", exception);
                }

                if (Logger.IsErrorEnabled)
                {
                    // Logs the inner exception when there is one, because blocking on Result wraps
                    // the real failure in AggregateException.
                    Logger.Error($"Failed to get metadata for {type} type.", exception.InnerException ?? exception);
                }

                return CreateError(exception);
            }
        }

        /// <summary>
        /// Fetches the property's full column metadata into a scratch table schema. It then adds a
        /// table called name to mutableDataSchema, with attributes recording account, property,
        /// segment and date range, and copies across only the requested columns that the metadata
        /// still offers. columnNames and columnRenames are paired by position, and a null rename
        /// keeps the GA4 display name.
        /// </summary>
        internal async Task AddTableToSchemaAsync(
            MutableDataSchema mutableDataSchema,
            string accountId,
            string propertyId,
            string name,
            string displayName,
            IEnumerable<string> columnNames,
            IEnumerable<string> columnRenames,
            string segmentId,
            string segmentName,
            string segmentDefinition,
            DateRangeKind dateRangeKind,
            DateTime dateRangeStart,
            DateTime dateRangeEnd,
            CancellationToken cancellationToken)
        {
            // Detached scratch schema that receives every non-cohort column of the property; only
            // the selected columns are copied from it later.
            var fullTableSchema = new MutableDataTableSchema(null, null);
            try
            {
                var googleCredential = await CreateGA4Credential(cancellationToken)
                    .ConfigureAwait(false);

                var analyticsService = await CreateGoogleDataClient(googleCredential, cancellationToken)
                    .ConfigureAwait(false);

                await AddColumnsToTableAsync(fullTableSchema, analyticsService, propertyId, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", exception);
                }

                // A 403 is logged as a warning and the method carries on. The table below is still
                // added, but fullTableSchema is empty, so the table gets no columns.
                if (exception is GoogleApiException apiException && apiException.Error.Code == 403)
                {
                    Logger.WarnFormat("Error 403 ({0}) when adding table '{1}' to the schema. Proceeding without the table.", apiException.Error.Message, displayName);
                }
                else
                {
                    if (Logger.IsErrorEnabled)
                    {
                        // GoogleApiException is logged as it stands, while other exceptions log
                        // their inner exception, which carries the failure from an awaited call.
                        Logger.Error("Cannot add table to schema", exception is GoogleApiException ? exception : (exception.InnerException ?? exception));
                    }

                    // Any failure other than cancellation or 403 aborts before the table is added,
                    // and carries the error mapped by CreateError.
                    throw new DataAdapterException(CreateError(exception));
                }
            }

            MutableDataTableSchema tableSchema = mutableDataSchema.AddTable(name, displayName);
            // Tables from this adapter declare that they take part in no relations.
            tableSchema.Attributes.Add("SupportsRelations", bool.FalseString);
            tableSchema.Attributes.Add(AccountIdAttributeName, accountId);
            tableSchema.Attributes.Add(PropertyIdAttributeName, propertyId);
            tableSchema.Attributes.Add(SegmentIdAttributeName, segmentId);
            tableSchema.Attributes.Add(SegmentNameAttributeName, segmentName);
            tableSchema.Attributes.Add(SegmentDefinitionAttributeName, segmentDefinition);
            tableSchema.Attributes.Add(DateRangeKindAttributeName, dateRangeKind.ToString());
            // Both dates are stored as invariant yyyy-MM-dd text, which GetUpdatedSchemaAsync
            // parses back with DateTime.Parse and the invariant culture.
            tableSchema.Attributes.Add(DateRangeStartAttributeName, dateRangeStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            tableSchema.Attributes.Add(DateRangeEndAttributeName, dateRangeEnd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

            if (dateRangeKind == DateRangeKind.Prompt)
            {
                // A prompted range is asked for at load time, so the table exposes a required date
                // parameter for the query to supply. Other ranges rely on their kind and the start
                // and end attributes alone.
                var param = tableSchema.AddNamedParameter(DateRangeParameterName, DataValueType.Date, null);
                param.IsRequired = true;
            }

            // Zip stops at the shorter sequence. For example, names [a, b, c] with renames [null,
            // "X"] consider only a and b, and c is dropped from the table.
            foreach ((string columnName, string columnRename) in columnNames.Zip(columnRenames, (a, b) => (a, b)))
            {
                // A requested column that the property's metadata no longer offers is skipped
                // without error, so it disappears from the rebuilt table.
                if (fullTableSchema.Columns.Contains(columnName))
                {
                    // The column object taken from the scratch schema is renamed in place and then
                    // added to the new table.
                    MutableDataColumnSchema column = fullTableSchema.Columns[columnName];
                    if (columnRename != null)
                    {
                        column.DisplayName = columnRename;
                        // The rename is kept as an attribute so that GetUpdatedSchemaAsync can
                        // read it back and apply it again on the next refresh.
                        column.Attributes.Add(ColumnRenameAttributeName, columnRename);
                    }

                    tableSchema.Columns.Add(column);
                }
            }
        }

        /// <summary>
        /// Delegates to the synchronous ExecuteQueryAsync overload, which returns null on success
        /// or an error. Exceptions that escape it are mapped here the same way as in GetMetadata.
        /// </summary>
        protected override DataAdapterMethodError ExecuteQueryCore(
            SqlQuery query,
            AdapterDataSchema schema,
            QueryResultWriter resultWriter,
            CancellationToken cancellationToken,
            IDictionary<string, string> logContext)
        {
            try
            {
                return this.ExecuteQueryAsync(query, schema, resultWriter, logContext, cancellationToken);
            }
            catch (Exception exception)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", exception);
                }

                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"Cannot execute query: '{query}'", exception.InnerException ?? exception);
                }

                return CreateError(exception);
            }
        }

        /// <summary>
        /// Rebuilds every table of the current schema from fresh GA4 metadata. On success the
        /// immutable result goes into adapterSchema and null is returned; on failure adapterSchema
        /// is null and the mapped error is returned.
        /// </summary>
        protected override DataAdapterMethodError GetUpdatedSchemaCore(
            CancellationToken cancellationToken,
            AdapterDataModeling adapterDataModeling,
            out AdapterDataSchema adapterSchema)
        {
            try
            {
                MutableDataSchema mutableSchema = new MutableDataSchema();
                // Wait blocks and wraps failures of the task in AggregateException; if the token
                // is cancelled while waiting, the catch below converts the exception to
                // OperationCanceledException.
                this.GetUpdatedSchemaAsync(adapterDataModeling.AdapterDataSchema.DataSchema, mutableSchema, cancellationToken)
                    .Wait(cancellationToken);
                // The schema is frozen only after every table has been added.
                adapterSchema = new AdapterDataSchema(mutableSchema.AsImmutable());
                return null;
            }
            catch (Exception exception)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", exception);
                }

                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Cannot update schema", exception.InnerException ?? exception);
                }

                adapterSchema = null;
                return CreateError(exception);
            }
        }

        /// <summary>
        /// Builds a new admin client from the user's OAuth credential on each call; callers do not
        /// share or cache it.
        /// </summary>
        private static async Task<AnalyticsAdminServiceClient> CreateGoogleAdminServiceClient(
            GoogleUserCredential credential,
            CancellationToken cancellationToken)
        {
            var googleAdminBuilder = new AnalyticsAdminServiceClientBuilder { Credential = credential.UserCredential };
            return await googleAdminBuilder.BuildAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a new Data API client in the same way as the admin client, on each call.
        /// </summary>
        private static async Task<BetaAnalyticsDataClient> CreateGoogleDataClient(
            GoogleUserCredential credential,
            CancellationToken cancellationToken)
        {

            var googleDataBuilder = new BetaAnalyticsDataClientBuilder { Credential = credential.UserCredential };
            return await googleDataBuilder.BuildAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Maps an exception to an adapter error, and the order of checks matters. An
        /// AggregateException is judged only by its first inner exception: a
        /// DataAdapterMethodException keeps its own error, and anything else becomes an unknown
        /// external error. So a GoogleApiException surfacing through Result becomes an unknown
        /// external error, not a connection error.
        /// </summary>
        private static DataAdapterMethodError CreateError(Exception exception)
        {
            if (exception is AggregateException aggregateException)
            {
                var dataAdapterExceptionInInnerException = aggregateException.InnerException as DataAdapterMethodException;
                if (dataAdapterExceptionInInnerException != null)
                {
                    return dataAdapterExceptionInInnerException.Error;
                }

                // An aggregate with no inner exception gives an unknown external error with an
                // empty message.
                return DataAdapterMethodError.CreateUnknownExternalError(aggregateException.InnerException?.Message ?? string.Empty);
            }

            // API errors are reported as connection errors of unknown cause, while network and
            // token failures below are reported as host errors.
            if (exception is GoogleApiException)
            {
                return DataAdapterMethodError.CreateConnectionUnknownError(exception.Message);
            }

            if (exception is WebException)
            {
                return DataAdapterMethodError.CreateConnectionHostError(exception.Message);
            }

            if (exception is TokenResponseException)
            {
                return DataAdapterMethodError.CreateConnectionHostError(exception.Message);
            }

            // An adapter exception passes its own error through unchanged; every other type falls
            // back to an unknown external error with the exception's message.
            return exception is DataAdapterMethodException dataAdapterException
                ? dataAdapterException.Error
                : DataAdapterMethodError.CreateUnknownExternalError(exception.Message);
        }

        /// <summary>
        /// Drains the paged account list and sorts it by resource name in descending order,
        /// ignoring case under the current culture. It projects each account to an anonymous object
        /// with Name and DisplayName.
        /// </summary>
        private static async Task<List<object>> GetAccountsAsync(AnalyticsAdminServiceClient serviceClient, CancellationToken cancellationToken)
        {
            Logger.Debug("Running AnalyticsService List Accounts");
            var accountSummaries = serviceClient.ListAccountsAsync(new ListAccountsRequest(), CallSettings.FromCancellationToken(cancellationToken)).ConfigureAwait(false);
            var accounts = new List<Account>();
            await foreach (var account in accountSummaries)
            {
                accounts.Add(account);
            }

            return accounts.OrderByDescending(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(a => new
                {
                    a.Name,
                    a.DisplayName
                })
                .Cast<object>()
                .ToList();
        }

        /// <summary>
        /// restrictions[0] must be an account resource name; it goes into a "parent:" filter. Each
        /// element of the returned list is a grouping keyed by Parent that holds anonymous property
        /// objects, not a single property. Properties keep their descending name order inside each
        /// group.
        /// </summary>
        private static async Task<List<object>> GetProperties(
            AnalyticsAdminServiceClient serviceClient,
            IReadOnlyList<string> restrictions,
            CancellationToken cancellationToken)
        {
            Logger.Debug("Running AnalyticsService List Properties");
            // Throws if restrictions is empty, since the account name is read by index without a
            // check.
            var request = new ListPropertiesRequest { Filter = $"parent:{restrictions[0]}" };
            var accountSummaries = serviceClient.ListPropertiesAsync(request, CallSettings.FromCancellationToken(cancellationToken)).ConfigureAwait(false);
            var properties = new List<Property>();

            await foreach (var property in accountSummaries)
            {
                properties.Add(property);
            }

            return properties.OrderByDescending(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToLookup(
                    p => p.Parent,
                    p => new
                    {
                        p.Name,
                        p.DisplayName,
                        p.Parent
                    })
                .Cast<object>()
                .ToList();
        }

        /// <summary>
        /// Flattens the property summaries of every account summary into one list. It sorts them by
        /// parent in descending order and groups them by Parent. ID repeats the Property resource
        /// name under a second member name.
        /// </summary>
        private static async Task<List<object>> GetAccountSummaries(
            AnalyticsAdminServiceClient serviceClient,
            CancellationToken cancellationToken)
        {
            Logger.Debug("Running AnalyticsService GetAccountSummaries");
            var accountSummaries = serviceClient.ListAccountSummariesAsync(new ListAccountSummariesRequest(), CallSettings.FromCancellationToken(cancellationToken)).ConfigureAwait(false);
            var propertySummaries = new Google.Protobuf.Collections.RepeatedField<PropertySummary>();
            await foreach (var account in accountSummaries)
            {
                // Adds every property summary of this account, not the account summary itself.
                propertySummaries.Add(account.PropertySummaries);
            }

            return propertySummaries.OrderByDescending(p => p.Parent, StringComparer.CurrentCultureIgnoreCase)
                .ToLookup(
                    p => p.Parent,
                    p => new
                    {
                        p.Property,
                        p.DisplayName,
                        p.Parent,
                        ID = p.Property
                    })
                .Cast<object>()
                .ToList();
        }

        /// <summary>
        /// Returns the TemplateName attribute, or null when the column has none.
        /// </summary>
        private static string GetColumnTemplateName(MutableDataColumnSchema column)
        {
            if (!column.Attributes.TryGetValue(TemplateNameAttributeName, out string templateName))
            {
                return null;
            }

            return templateName;
        }

        /// <summary>
        /// Every dimension arrives from AddColumnsToTableAsync with the type "STRING", so these
        /// date and time dimensions would become strings without an entry here. For example, "date"
        /// becomes Date, which CreateValueWriter parses with the format yyyyMMdd.
        /// </summary>
        private static IReadOnlyDictionary<string, DataValueType> GetColumnTypeOverrides()
        {
            return new Dictionary<string, DataValueType>
            {
                { "cohortNthDay", DataValueType.Int },
                { "cohortNthMonth", DataValueType.Int },
                { "cohortNthWeek", DataValueType.Int },
                { "date", DataValueType.Date },
                { "dateHour", DataValueType.Int },
                { "dateHourMinute", DataValueType.Long },
                { "day", DataValueType.Int },
                { "dayOfWeek", DataValueType.Int },
                { "dayOfWeekName", DataValueType.String },
                { "firstSessionDate", DataValueType.Date },
                { "hour", DataValueType.Int },
                { "isoWeek", DataValueType.Int },
                { "isoYear", DataValueType.Int },
                { "isoYearIsoWeek", DataValueType.Int },
                { "minute", DataValueType.Int },
                { "month", DataValueType.Int },
                { "nthDay", DataValueType.Int },
                { "nthHour", DataValueType.Int },
                { "nthMinute", DataValueType.Int },
                { "nthMonth", DataValueType.Int },
                { "nthWeek", DataValueType.Int },
                { "nthYear", DataValueType.Int },
                { "week", DataValueType.Int },
                { "year", DataValueType.Int },
                { "yearMonth", DataValueType.Int },
                { "yearWeek", DataValueType.Int }
            };
        }

        /// <summary>
        /// Builds flat (column, key, value) triples into one attribute dictionary per column. For
        /// example, "country" ends up with four keys: EltenoDefaultCategory=Location plus three
        /// geocoding keys. Repeating a key for the same column would make ToDictionary throw during
        /// static initialization of the class.
        /// </summary>
        private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> GetColumnExtraAttributes()
        {
            return new[]
            {
                new { column = "continent", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "subContinent", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "country", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "region", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "metro", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "city", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "latitude", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "longitude", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "networkDomain", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "networkLocation", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "cityId", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "countryIsoCode", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "regionId", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "regionIsoCode", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "subContinentCode", key = "EltenoDefaultCategory", value = "Location" },
                new { column = "date", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "year", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "month", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "week", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "day", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "hour", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "minute", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "nthMonth", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "nthWeek", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "nthDay", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "nthMinute", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "dayOfWeek", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "dayOfWeekName", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "dateHour", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "yearMonth", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "yearWeek", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "isoWeek", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "isoYear", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "isoYearIsoWeek", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "nthHour", key = "EltenoDefaultCategory", value = "Time" },
                new { column = "country", key = "GeocodingHierarchyName", value = "World" },
                new { column = "country", key = "GeocodingType", value = "Country" },
                new { column = "country", key = "GeocodingRepresentation", value = "en" },
                new { column = "countryIsoCode", key = "GeocodingHierarchyName", value = "World" },
                new { column = "countryIsoCode", key = "GeocodingType", value = "Country" },
                new { column = "countryIsoCode", key = "GeocodingRepresentation", value = "ISO 3166-1 alpha-2" },
                new { column = "city", key = "GeocodingHierarchyName", value = "World" },
                new { column = "city", key = "GeocodingType", value = "City" },
                new { column = "city", key = "GeocodingRepresentation", value = "local name" }
            }.GroupBy(t => t.column)
            .ToDictionary(g => g.Key, g => (IReadOnlyDictionary<string, string>)g.ToDictionary(t => t.key, t => t.value));
        }

        /// <summary>
        /// Adds one column, choosing its value type from ColumnTypeOverrides first and then from
        /// the GA4 type name in dataType. A metric reported as TypeSeconds becomes Double, while
        /// the dimension "date" becomes Date even though dimensions pass "STRING". It then attaches
        /// the attributes that GetColumnsAsync and query execution read.
        /// </summary>
        private static void AddColumnToTable(MutableDataTableSchema tableSchema, string name, string displayName, string dataType, string category, string description, bool isMetric, string templateName)
        {
            if (!ColumnTypeOverrides.TryGetValue(name, out DataValueType type))
            {
                // Dimensions reach this switch as "STRING", which matches no case and falls to the
                // default String type.
                switch (dataType)
                {
                    case "TypeCurrency":
                        // Currency values become Decimal, so they are parsed with decimal.Parse
                        // rather than as floating point.
                        type = DataValueType.Decimal;
                        break;
                    case "TypeFloat":
                    case "TypeHours":
                    case "TypeMiles":
                    case "TypePercent":
                    case "TypeSeconds":
                    case "TypeMinutes":
                    case "TypeMilliseconds":
                    case "TypeFeet":
                    case "TypeMeters":
                    case "TypeKilometers":
                        type = DataValueType.Double;
                        break;
                    case "TypeInteger":
                        // Integer metrics are Long, so their values are parsed with long.Parse by
                        // CreateValueWriter.
                        type = DataValueType.Long;
                        break;
                    case "TypeTime":
                        // Time metrics become TimeSpan; CreateValueWriter reads their values as a
                        // number of seconds.
                        type = DataValueType.TimeSpan;
                        break;
                    case "TypeStandard":
                        type = DataValueType.String;
                        break;
                    case "Unspecified":
                        type = DataValueType.String;
                        break;
                    default:
                        type = DataValueType.String;
                        break;
                }
            }

            var column = tableSchema.AddColumn(name, type);
            column.DisplayName = displayName;
            // Keeps the GA4 type name as reported, whatever type was chosen above.
            column.Attributes.Add("ExternalDataType", dataType);
            // "M" marks a metric and "D" a dimension; GetColumnsAsync returns this value as
            // ColumnType.
            column.Attributes.Add(ColumnTypeAttributeName, isMetric ? "M" : "D");
            column.Attributes.Add(ColumnCategoryAttributeName, category);
            column.Attributes.Add("Description", description);
            column.Attributes.Add("SupportsDataOnDemandFilter", bool.FalseString);

            if (templateName != null)
            {
                column.Attributes.Add(TemplateNameAttributeName, templateName);
            }

            if (!isMetric)
            {
                // Set through the indexer rather than Add, so that ColumnExtraAttributes can
                // replace it; for example, "city" ends with Location instead of Categories.
                column.Attributes["EltenoDefaultCategory"] = "Categories";
            }

            if (!ColumnExtraAttributes.TryGetValue(name, out IReadOnlyDictionary<string, string> extraAttributes))
            {
                // Most columns have no extra attributes and stop here.
                return;
            }

            foreach (var item in extraAttributes)
            {
                column.Attributes[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Returns one writer per output column, in the same order as types; ExecuteQueryAsync
        /// calls them by that index for each row.
        /// </summary>
        private static List<Action<string>> CreateValueWriters(SbdfTableWriter writer, IEnumerable<DataValueType> types)
        {
            return types.Select(type => CreateValueWriter(writer, type)).ToList();
        }

        /// <summary>
        /// Chooses a parser by the type's TypeName; every parser reads invariant-culture text.
        /// "(other)" in any numeric, date or time column is written as the invalid-value marker
        /// instead of being parsed. For example, the TimeSpan writer turns "90.5" into 1 minute
        /// 30.5 seconds. Types not listed, such as String, are written as the raw text.
        /// </summary>
        private static Action<string> CreateValueWriter(SbdfTableWriter writer, DataValueType type)
        {
            return type.TypeName switch
            {
                "Date" => value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture)),
                "Decimal" => value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : decimal.Parse(value, CultureInfo.InvariantCulture)),
                "Double" => value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : double.Parse(value, CultureInfo.InvariantCulture)),
                "Integer" => value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : int.Parse(value, CultureInfo.InvariantCulture)),
                "Long" => value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : long.Parse(value, CultureInfo.InvariantCulture)),
                "TimeSpan" => value => writer.AddValue(value == "(other)" ? StdfValueType.Int.InvalidValue : TimeSpan.FromSeconds(double.Parse(value, CultureInfo.InvariantCulture))),
                _ => value => writer.AddValue(value),
            };
        }

        /// <summary>
        /// restrictions[1] is the property, while [2] and [3] hold comma-separated metric and
        /// dimension names, where an empty string means none. The four branches build the request
        /// with only the lists that are non-empty. It asks only for compatible fields and returns
        /// their API names as one flat list: dimensions sorted first, then metrics sorted.
        /// </summary>
        private static async Task<List<object>> GetCompatibility(
            BetaAnalyticsDataClient dataClient,
            IReadOnlyList<string> restrictions,
            CancellationToken cancellationToken)
        {
            Logger.Debug("Running DataClient Check Compatibility");
            // Split does not trim, so "sessions, users" yields a second name with a leading space.
            string[] metrics = restrictions[2].Length > 0 ? restrictions[2].Split(',') : null;
            string[] dimensions = restrictions[3].Length > 0 ? restrictions[3].Split(',') : null;

            var dataMetrics = metrics?.Select(metric => new Metric { Name = metric });
            var dimensionsName = dimensions?.Select(dimension => new Dimension { Name = dimension });
            CheckCompatibilityRequest compatibilityRequest;
            if (dataMetrics != null && dimensionsName != null)
            {
                compatibilityRequest = new CheckCompatibilityRequest
                {
                    CompatibilityFilter = Compatibility.Compatible,
                    Property = restrictions[1],
                    Metrics = { dataMetrics },
                    Dimensions = { dimensionsName }
                };
            }
            else if (dataMetrics != null)
            {
                compatibilityRequest = new CheckCompatibilityRequest
                {
                    CompatibilityFilter = Compatibility.Compatible,
                    Property = restrictions[1],
                    Metrics = { dataMetrics }
                };
            }
            else if (dimensionsName != null)
            {
                compatibilityRequest = new CheckCompatibilityRequest
                {
                    CompatibilityFilter = Compatibility.Compatible,
                    Property = restrictions[1],
                    Dimensions = { dimensionsName }
                };
            }
            else
            {
                compatibilityRequest = new CheckCompatibilityRequest
                {
                    CompatibilityFilter = Compatibility.Compatible,
                    Property = restrictions[1]
                };
            }

            // One API call per request; the response lists the compatible fields with their
            // metadata.
            CheckCompatibilityResponse checkCompatibilityResponse = await dataClient.CheckCompatibilityAsync(compatibilityRequest, cancellationToken).ConfigureAwait(false);

            var metricCompatibility = checkCompatibilityResponse.MetricCompatibilities.OrderBy(p => p.MetricMetadata.ApiName, StringComparer.CurrentCultureIgnoreCase)
                .Select(p => p.MetricMetadata.ApiName);
            // Dimension names are materialized here, and metric names are appended after them, so
            // the final list is never interleaved.
            var dimensionCompatibility = checkCompatibilityResponse.DimensionCompatibilities.OrderBy(p => p.DimensionMetadata.ApiName, StringComparer.CurrentCultureIgnoreCase)
                .Select(p => p.DimensionMetadata.ApiName)
                .ToList()
                .Concat(metricCompatibility);

            return dimensionCompatibility.ToList<object>();
        }

        /// <summary>
        /// restrictions[1] is the property whose metadata is loaded into a scratch schema. Columns
        /// are sorted by category name, and because OrderBy is stable, columns within one category
        /// keep their order: dimensions before metrics, each in API order. Each column becomes an
        /// anonymous object for the caller.
        /// </summary>
        private static async Task<List<object>> GetColumnsAsync(
            BetaAnalyticsDataClient dataClient,
            IReadOnlyList<string> restrictions,
            CancellationToken cancellationToken)
        {
            Logger.Debug("Running AnalyticsService List Columns");
            var tableSchema = new MutableDataTableSchema(null, null);

            await AddColumnsToTableAsync(tableSchema, dataClient, restrictions[1], cancellationToken)
                .ConfigureAwait(false);

            return tableSchema
                .Columns
                .OrderBy(p => p.Attributes[ColumnCategoryAttributeName], StringComparer.CurrentCultureIgnoreCase)
                .Select(c => new {
                     c.Name,
                     c.DisplayName,
                     Template = GetColumnTemplateName(c),
                     Description = c.Attributes["Description"],
                     Category = c.Attributes[ColumnCategoryAttributeName],
                     ColumnType =  c.Attributes[ColumnTypeAttributeName]
                })
                .Cast<object>()
                .ToList();
        }

        /// <summary>
        /// Fetches the metadata of one property and adds a column for each dimension and metric
        /// whose category is not "Cohort". The request name is propertyId followed by "/metadata",
        /// so propertyId must already be the property resource name that the Data API accepts.
        /// </summary>
        private static async Task AddColumnsToTableAsync(
            MutableDataTableSchema tableSchema,
            BetaAnalyticsDataClient dataClient,
            string propertyId,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            GetMetadataRequest getMetadataRequest = new GetMetadataRequest
            {
                Name = $"{propertyId}/metadata"
            };

            Metadata metaData = await dataClient.GetMetadataAsync(getMetadataRequest, cancellationToken).ConfigureAwait(false);

            foreach (var dimension in metaData.Dimensions)
            {
                // Cohort dimensions and metrics are both left out; neither kind ever appears in a
                // table or column list.
                if (dimension.Category != "Cohort")
                {
                    // Dimensions always pass "STRING", so their value type comes only from
                    // ColumnTypeOverrides or the String default.
                    AddColumnToTable(tableSchema,
                        dimension.ApiName,
                        dimension.UiName,
                        "STRING",
                        dimension.Category,
                        dimension.Description,
                        false,
                        null);
                }
            }

            foreach (var metric in metaData.Metrics)
            {
                if (metric.Category != "Cohort")
                {
                    // Metrics pass the name of their type enum, such as "TypeCurrency", which
                    // AddColumnToTable maps to a value type.
                    AddColumnToTable(tableSchema,
                        metric.ApiName,
                        metric.UiName,
                        metric.Type.ToString(),
                        metric.Category,
                        metric.Description,
                        true,
                        null);
                }
            }
        }

        /// <summary>
        /// Exchanges the stored token in credentials.Password for a Google user credential. Every
        /// GetMetadata, schema and query call runs this again. An empty or null Password fails
        /// validation before any request is made.
        /// </summary>
        private async Task<GoogleUserCredential> CreateGA4Credential(
            CancellationToken cancellationToken)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("Password", this.credentials.Password);

            var googleBroker = new GoogleAuthorizationBroker(googleClientSettings);
            GoogleUserCredential googleCredential = await googleBroker.GetCredentialsFromTokenAsync(credentials.Password, cancellationToken).ConfigureAwait(false);
            // Checked after the token exchange, so a cancellation during the exchange stops the
            // work before any client is built.
            cancellationToken.ThrowIfCancellationRequested();
            return googleCredential;
        }

        /// <summary>
        /// Translates the SQL query into a GA4Query and rejects start dates before the year 2005
        /// without calling the API. It then builds a description of the query for the native query
        /// tracker. The tracker runs the async overload and blocks on its Result inside the
        /// callback, so this method returns only after every row has been written.
        /// </summary>
        private DataAdapterMethodError ExecuteQueryAsync(
            SqlQuery query,
            AdapterDataSchema schema,
            QueryResultWriter resultWriter,
            IDictionary<string, string> logContext,
            CancellationToken cancellationToken)
        {
            var context = GA4Formatter.FormatQuery(query, schema.DataSchema);

            // Only the year is compared, so any start in 2004 or earlier returns the known runtime
            // error before any network call.
            if (context.StartDate.Year < 2005)
            {
                Logger.DebugFormat("Invalid date range: {0} - {1} (before 2005-01-01)", context.StartDate, context.EndDate);
                return
                    DataAdapterMethodError.CreateKnownRuntimeError(
                        Resources.DateRangeBefore2005);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running GA4 query: {0}", query);
            }

            // The doubled braces emit literal braces, giving text shaped like "prop [start, end]
            // Metrics={a,b} Dimensions={c} Segment=… TopClause=…". This string is used only as the
            // tracked query text; the report request is built separately.
            var queryString = string.Format(CultureInfo.InvariantCulture,
                "{0} [{1}, {2}] Metrics={{{3}}} Dimensions={{{4}}} Segment={5} TopClause={6}",
                context.PropertyId,
                context.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                context.EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                string.Join(",", context.Metrics),
                string.Join(",", context.Dimensions),
                context.Segment,
                context.TopClause);

            var dataSourceInfo = new ReadOnlyAttributes(
                new Dictionary<string, string>
                {
                    {
                        PropertyIdAttributeName, context.PropertyId
                    },
                    {
                        "Username", this.credentials != null ? this.credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName(null)
                    }
                });
            // Maps the tracker's well-known keys to keys of dataSourceInfo: DatabaseUser reads
            // Username, and Database reads the property id.
            var knownKeyLookup = new ReadOnlyAttributes(
                new Dictionary<string, string>
                {
                    {
                        "DatabaseUser", "Username"
                    },
                    {
                        "Database", PropertyIdAttributeName
                    }
                });

            QueryExecutionInfo queryExecutionInfo =
                new MutableQueryExecutionInfo
                {
                    QueryString = queryString,
                    DataSourceType = GA4Factory.TypeIdSingleton,
                    DataSourceInfo = dataSourceInfo,
                    KnownKeyLookup = knownKeyLookup,
                    LogContext = new ReadOnlyAttributes(logContext)
                }.AsImmutable();

            // The tracker passes in a diagnostics object, which the async overload fills with the
            // column and row counts.
            return ExecutionContext.GetService<INativeQueryTrackerService>()
                .ExecuteQuery(
                    queryExecutionInfo,
                    (NativeQueryExecutionDiagnostics executionDia) =>
                    ExecuteQueryAsync(
                        context,
                        resultWriter,
                        executionDia,
                        cancellationToken).Result,
                    cancellationToken);
        }

        /// <summary>
        /// Acquires the SBDF writer and builds one value writer per output column. It then runs a
        /// single-date-range report and writes each row cell by cell in the order of
        /// context.ColumnPositions. On a request failure it returns the mapped error; otherwise it
        /// disposes the writer, fills diagnostics and returns null.
        /// </summary>
        private async Task<DataAdapterMethodError> ExecuteQueryAsync(
            GA4Query context,
            QueryResultWriter resultWriter,
            NativeQueryExecutionDiagnostics executionDiagnostics,
            CancellationToken cancellationToken)
        {
            var stopWatch = Stopwatch.StartNew();
            // The writer is acquired before the request, so the table metadata and the value
            // writers share one column order.
            var writer = resultWriter.AcquireSbdfTableWriter(context.SbdfTableMetadata);
            List<Action<string>> valueWriters = CreateValueWriters(writer, context.DataValueTypes);

            var rowsRead = 0;

            RunReportResponse response;
            try
            {
                var googleCredential = await CreateGA4Credential(cancellationToken)
                    .ConfigureAwait(false);

                var analyticsService = await CreateGoogleDataClient(googleCredential, cancellationToken)
                    .ConfigureAwait(false);

                // Dimensions and metrics are sent in context order, and the response headers
                // follow that order, which is what the position arithmetic below relies on.
                response = await analyticsService.RunReportAsync(
                    new RunReportRequest
                    {
                        Property = context.PropertyId,
                        DateRanges =
                            {
                                new DateRange
                                {
                                    StartDate = context.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                                    EndDate = context.EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                }
                            },
                        Dimensions = { context.Dimensions.ToArray().Select(dimension => new Dimension { Name = dimension }) },
                        Metrics = { context.Metrics.ToArray().Select(metric => new Metric { Name = metric }) },
                    },
                    cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", exception);
                }

                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query context: '{0}'", context), exception.InnerException ?? exception);
                }

                return CreateError(exception);
            }

            // GA4 returns dimension values and metric values as two arrays per row;
            // ColumnPositions index into their concatenation, dimensions first.
            var dimensionCount = response.DimensionHeaders.Count;

            foreach (Row row in response.Rows)
            {
                for (var i = 0; i < valueWriters.Count; i++)
                {
                    var position = context.ColumnPositions[i];
                    // With 2 dimensions, position 3 reads MetricValues[1] and position 1 reads
                    // DimensionValues[1].
                    var val = position > dimensionCount - 1
                        ? row.MetricValues[position - dimensionCount].Value
                        : row.DimensionValues[position].Value;

                    // A missing value or "(not set)" becomes the invalid marker for any column
                    // type, strings included, and bypasses that column's parser.
                    if (val is null or "(not set)")
                    {
                        writer.AddValue(StdfValueType.Int.InvalidValue);
                    }
                    else
                    {
                        valueWriters[i](val);
                    }
                }

                // Cancellation is checked once per row after the whole row is written, so a
                // cancelled query stops on a row boundary.
                cancellationToken.ThrowIfCancellationRequested();
                rowsRead++;
            }

            // Disposing the writer completes the table; diagnostics are set afterwards from the
            // final counts.
            writer.Dispose();
            stopWatch.Stop();
            executionDiagnostics.NumberOfColumns = valueWriters.Count;
            executionDiagnostics.RecordsReturned = rowsRead;

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "GA4 query completed in {0} ms. Retrieved {1} columns and {2} items.", stopWatch.ElapsedMilliseconds, valueWriters.Count, rowsRead);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds each table of the old schema, one after another, by reading back the attributes
        /// that AddTableToSchemaAsync wrote. Column names and renames are read in column order and
        /// passed to AddTableToSchemaAsync, which fetches fresh metadata for the property.
        /// </summary>
        private async Task GetUpdatedSchemaAsync(DataSchema oldSchema, MutableDataSchema newSchema, CancellationToken cancellationToken)
        {
            foreach (DataTableSchema oldTableSchema in oldSchema.Tables)
            {
                var accountId = oldTableSchema.Attributes[AccountIdAttributeName];
                var propertyId = oldTableSchema.Attributes[PropertyIdAttributeName];

                var columnNames = new List<string>();
                var columnRenames = new List<string>();
                foreach (DataColumnSchema column in oldTableSchema.Columns)
                {
                    columnNames.Add(column.Name);
                    string columnRename;
                    // A null entry when there is no rename keeps this list aligned by position
                    // with columnNames, which the Zip in AddTableToSchemaAsync requires.
                    columnRenames.Add(column.Attributes.TryGetValue(ColumnRenameAttributeName, out columnRename) ? columnRename : null);
                }

                (string segmentId, string segmentName, string segmentDefinition) =
                    (oldTableSchema.Attributes[SegmentIdAttributeName],
                    oldTableSchema.Attributes[SegmentNameAttributeName],
                    oldTableSchema.Attributes[SegmentDefinitionAttributeName]);

                // Parses the enum name that AddTableToSchemaAsync wrote with ToString.
                var dateRangeKind = (DateRangeKind) Enum.Parse(typeof(DateRangeKind), oldTableSchema.Attributes[DateRangeKindAttributeName]);
                // Reads back the invariant yyyy-MM-dd text written for the range start; the end
                // date below is read the same way.
                var dateRangeStart = DateTime.Parse(oldTableSchema.Attributes[DateRangeStartAttributeName], CultureInfo.InvariantCulture);
                var dateRangeEnd = DateTime.Parse(oldTableSchema.Attributes[DateRangeEndAttributeName], CultureInfo.InvariantCulture);

                // The table keeps its name and display name. A table whose metadata request fails
                // with 403 is re-added without columns.
                await this.AddTableToSchemaAsync(
                    newSchema,
                    accountId,
                    propertyId,
                    oldTableSchema.Name,
                    oldTableSchema.DisplayName,
                    columnNames,
                    columnRenames,
                    segmentId,
                    segmentName,
                    segmentDefinition,
                    dateRangeKind,
                    dateRangeStart,
                    dateRangeEnd,
                    cancellationToken).ConfigureAwait(false);
            }
        }

    }
}
