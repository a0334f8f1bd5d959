/*
 * Connects the data adapter framework to Salesforce. It logs in by SOAP or by a JSON token, lists
 * queryable objects and reports, reads their schemas and foreign keys over REST, and runs SQL
 * queries by turning them into REST, report CSV or Bulk API calls whose rows go to an SBDF table
 * writer. The listing, schema, relation and query operations call Login first, which fills the
 * urls object once per connection; later requests take their endpoints and session id from it.
 * Queries pass through Transform and may be split into partitions that run on cloned connections
 * sharing the same session. ExecuteQueryOnData then picks report, distinct, bulk or paged REST
 * reading, and relation metadata is fetched on demand to tag joins with Salesforce relationship
 * names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    internal class SalesforceAdapterConnection : DataAdapterConnection
    {
        /// <summary>
        /// Attribute keys stored on table identifiers and copied onto table schemas. Most checks
        /// test only whether a key is present, as with ContainsKey on IsCustomReport and
        /// IsStandardReport. SalesforceObjectName and ReportURL carry the object name, report id or
        /// report link used to build requests.
        /// </summary>
        internal const string IsCustomReportAttributeName = "IsCustomReport";

        internal const string IsStandardReportAttributeName = "IsStandardReport";

        internal const string IsCustomObjectAttributeName = "IsCustomObject";

        internal const string IsProcedureAttributeName = "IsProcedure";

        internal const string ReportUrlAttributeName = "ReportURL";

        internal const string SalesforceObjectNameAttributeName = "SalesforceObjectName";

        /// <summary>
        /// Batch size sent in Sforce-Query-Options for every follow-up REST page and every distinct
        /// query. GetDistinctResult also treats a page of exactly this many rows as full and asks
        /// for the next value range.
        /// </summary>
        internal const int MaxBatchSize = 2000;

        /// <summary>
        /// Batch size of the first REST page that ExecuteQueryOnData requests; later pages switch
        /// to MaxBatchSize.
        /// </summary>
        private const int MinBatchSize = 200;

        /// <summary>
        /// When the first REST page reports a totalSize above this count, GetResult stops paging
        /// and rereads the whole query through the Bulk API. This does not happen when the object
        /// is in TablesExcludedFromBulk or the query has a relation type.
        /// </summary>
        private const int BulkApiLimit = 30000;
        
        /// <summary>
        /// Chunk size put into the Sforce-Enable-PKChunking header when CreateJob creates a bulk
        /// job for a custom object or for an object listed in TablesThatSupportPKChunking.
        /// </summary>
        private const int ChunkSize = 100000;

        /// <summary>
        /// Fallback for QuerySplitMinUrlLength, used when the setting is zero or negative.
        /// </summary>
        private const int QuerySplitThreshold = 10000;

        /// <summary>
        /// A formatted query URL longer than this forces ExecuteQueryOnData onto the Bulk API, even
        /// after it first chose REST.
        /// </summary>
        private const int RestQueryMaxLength = 10000;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SalesforceAdapterConnection));

        /// <summary>
        /// Objects for which CreateJob asks for primary-key chunking. Names are matched
        /// case-sensitively, because the set uses the default ordinal string comparer.
        /// </summary>
        private static readonly ISet<string> TablesThatSupportPKChunking = CreateTablesSupportingPKChunkingSet();

        /// <summary>
        /// Objects kept off the Bulk API. GetCoreTables marks them with SupportsRelations set to
        /// False, and GetResult never switches them to bulk, however large the result.
        /// </summary>
        private static readonly ISet<string> TablesExcludedFromBulk = CreateTablesExcludedFromBulkSet();

        /// <summary>
        /// Objects left out of the table list built by GetCoreTables, even when the describe
        /// response marks them as queryable.
        /// </summary>
        private static readonly ISet<string> TablesToExclude = CreateTablesToExclude();

        /// <summary>
        /// Reads CSV from report and bulk result responses straight into the SBDF writer, and
        /// guesses the column schema of standard reports.
        /// </summary>
        private readonly ITextDataReader textDataReader;

        /// <summary>
        /// MigrateIfNeeded shows the migration notice only when both notification services are
        /// non-null.
        /// </summary>
        private readonly NotificationService notificationService;

        private readonly NotificationStateService notificationStateService;

        /// <summary>
        /// Wraps each query run in ExecuteQueryOnData and supplies the diagnostics object to which
        /// row and column counts are added.
        /// </summary>
        private readonly INativeQueryTrackerService nativeQueryTrackerService;

        /// <summary>
        /// Passed to AddNotifiedId so the migration notice is tied to this adapter.
        /// </summary>
        private readonly Guid adapterIdentifier;

        /// <summary>
        /// Chooses between the sandbox and the normal login URL in TestCredentials.
        /// </summary>
        private readonly bool useSandbox;

        /// <summary>
        /// Source of the username and password for every Login call. A password holding a JSON
        /// token skips the SOAP login.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        /// <summary>
        /// Null until Login succeeds. Afterwards it holds the session id, instance endpoints, user
        /// name and locale, and during a bulk read also the job id. Login returns at once while it
        /// is set, so the session is fetched once per connection.
        /// </summary>
        private SalesforceUrls urls;

        /// <summary>
        /// Used for a fresh connection: services come from the execution context, and urls stays
        /// null until the first Login.
        /// </summary>
        public SalesforceAdapterConnection(bool useSandbox, Guid adapterIdentifier, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) : base(executionContext)
        {
            this.textDataReader = executionContext.GetService<ITextDataReader>();
            this.notificationService = executionContext.GetService<NotificationService>();
            this.notificationStateService = executionContext.GetService<NotificationStateService>();
            this.nativeQueryTrackerService = executionContext.GetService<INativeQueryTrackerService>();
            this.useSandbox = useSandbox;
            this.adapterIdentifier = adapterIdentifier;
            this.credentials = credentials;
        }

        /// <summary>
        /// Used only by the partition callback in ExecuteDirectQueryCore. It reuses the parent's
        /// services and its already-filled urls object, so the child connection's Login returns at
        /// once without a second authentication.
        /// </summary>
        private SalesforceAdapterConnection(bool useSandbox, SalesforceUrls urls, Guid adapterIdentifier, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, ITextDataReader textDataReader, NotificationService notificationService, NotificationStateService notificationStateService, INativeQueryTrackerService nativeQueryTrackerService) : base(executionContext)
        {
            this.urls = urls;
            this.useSandbox = useSandbox;
            this.adapterIdentifier = adapterIdentifier;
            this.credentials = credentials;
            this.textDataReader = textDataReader;
            this.notificationService = notificationService;
            this.notificationStateService = notificationStateService;
            this.nativeQueryTrackerService = nativeQueryTrackerService;
        }

        /// <summary>
        /// The formatted URL must be longer than this threshold before a joined child-to-parent
        /// query is partitioned. Example: a setting of 0 yields 10000, and a setting of 8000 yields
        /// 8000.
        /// </summary>
        private static int QuerySplitMinUrlLength
        {
            get
            {
                if (Properties.Settings.Default.QuerySplitMinUrlLength > 0)
                {
                    return Properties.Settings.Default.QuerySplitMinUrlLength;
                }

                return QuerySplitThreshold;
            }
        }

        /// <summary>
        /// Runs the partner SOAP login and turns the response into SalesforceUrls. It returns null
        /// and sets urls on success. On any failure urls is null, and the error says whether the
        /// response was malformed, the password has expired or the request itself failed. The
        /// envelope is written by the initializer inside ExecuteWebRequest, so write failures are
        /// reported the same way as response failures.
        /// </summary>
        internal static DataAdapterMethodError TestCredentials(string username, string password, bool useSandbox, out SalesforceUrls urls)
        {
            var url = useSandbox ? SalesforceUrls.LoginSandboxUrl() : SalesforceUrls.LoginUrl();
            var soapEnvelopeXml = CreateSoapEnvelope(username, password);
            var webRequest = CreateSoapLoginWebRequest(url);
            SalesforceUrls resultUrls = null;
            // The token source is never cancelled here, so the login ends only with a response or
            // an error.
            using (var cancellationSource = new CancellationTokenSource())
            {
                var result = ExecuteWebRequest(
                    webRequest,
                    () => { InsertSoapEnvelopeIntoWebRequest(soapEnvelopeXml, webRequest); },
                    stream =>
                        {
                            try
                            {
                                var document = XDocument.Load(stream);
                                XNamespace ns = "urn:partner.soap.sforce.com";
                                // First throws InvalidOperationException when no result element
                                // exists. The catch below turns that into a bad-response error.
                                var result = document.Descendants().First(r => r.Name == ns + "result");
                                var userInfo = result.Element(ns + "userInfo");
                                if (userInfo == null)
                                {
                                    return DataAdapterMethodError.CreateConnectionUnknownError(Resources.BadServerResponseError);
                                }

                                // The remaining fields are matched by local name only, so their
                                // namespace prefix does not matter; a field that is missing comes
                                // back as null.
                                var passwordExpired = (from r in result.Descendants()
                                                       where r.Name.LocalName == "passwordExpired"
                                                       select r.Value).FirstOrDefault();

                                var serverUrl = (from r in result.Descendants()
                                                 where r.Name.LocalName == "serverUrl"
                                                 select r.Value).FirstOrDefault();

                                var sessionId = (from r in result.Descendants()
                                                 where r.Name.LocalName == "sessionId"
                                                 select r.Value).FirstOrDefault();

                                var userLocale = (from r in userInfo.Descendants()
                                                  where r.Name.LocalName == "userLocale"
                                                  select r.Value).FirstOrDefault();

                                var fullName = (from r in userInfo.Descendants()
                                                where r.Name.LocalName == "userFullName"
                                                select r.Value).FirstOrDefault();
                                // serverUrl and sessionId are required. userLocale and
                                // userFullName may be null and are passed on unchanged.
                                if (serverUrl == null || sessionId == null)
                                {
                                    return DataAdapterMethodError.CreateConnectionUnknownError(Resources.BadServerResponseError);
                                }

                                // Compared case-insensitively with "True", so "true" in the XML
                                // counts as expired. Such a login is refused even though serverUrl
                                // and sessionId came back.
                                if (passwordExpired != null && bool.TrueString.Equals(passwordExpired, System.StringComparison.OrdinalIgnoreCase))
                                {
                                    return DataAdapterMethodError.CreateConnectionPasswordError(Resources.PasswordExpiredError);
                                }

                                // Set through the closure because the lambda can only return an
                                // error. resultUrls stays null on every error path.
                                resultUrls = new SalesforceUrls(serverUrl, sessionId, username, fullName, userLocale);
                            }
                            catch (InvalidOperationException)
                            {
                                return DataAdapterMethodError.CreateConnectionUnknownError(Resources.BadServerResponseError);
                            }

                            return null;
                        },
                    cancellationSource.Token);
                urls = resultUrls;
                return result;
            }
        }

        /// <summary>
        /// Runs the SQL rewrite pipeline in a fixed order: unnest, constant folding and
        /// propagation, identifier length limiting, simplification, and finally the relation
        /// rewrite that uses the schema's relations and the query's relation type. It is applied to
        /// the original query in ExecuteDirectQueryCore and again in ExecuteQueryOnData, and to
        /// each next-range query in GetDistinctResult.
        /// </summary>
        internal static SqlQuery Transform(DataSchema schema, SqlQuery query, SalesforceRelationType relationType)
        {
            var unnested = UnnestSqlQueryTransformation.Unnest(query);
            SalesforceAdapterConnection.Logger.DebugFormat("Query after unnest transformation '{0}'", unnested);

            unnested = ConstantFoldingAndPropagation.Execute(unnested);
            SalesforceAdapterConnection.Logger.DebugFormat("Query after constant folding and propagation transformation '{0}'", unnested);

            unnested = LimitIdentifierNameLengths.Transform(unnested, 128, out _);
            SalesforceAdapterConnection.Logger.DebugFormat("Query after limit identifier name length transformation '{0}'", unnested);

            unnested = SqlQuerySimplifier.Simplify(unnested);
            SalesforceAdapterConnection.Logger.DebugFormat("Query after simplification transformation '{0}'", unnested);

            var relationsTransformed = SalesforceRelations.Apply(schema.Relations, unnested, relationType);
            SalesforceAdapterConnection.Logger.DebugFormat("Query after relations transformation '{0}'", relationsTransformed);

            return relationsTransformed;
        }

        /// <summary>
        /// Returns at once when urls is already set, so only the first successful call on a
        /// connection talks to the server. A failed attempt leaves urls null, and the next call
        /// tries again.
        /// </summary>
        internal DataAdapterMethodError Login(string username, string password)
        {
            if (this.urls != null)
            {
                return null;
            }

            try
            {
                // When the password deserializes as a JSON token, it is used directly as the
                // session and the SOAP login is skipped. Text that does not deserialize to a
                // token falls through to username and password login.
                var tmpToken = JsonConvert.DeserializeObject<SalesforceToken>(password);
                // A null deserialization result also falls through to the SOAP login below.
                if (tmpToken != null)
                {
                    // The token's instance URL and access token take the places of the SOAP
                    // serverUrl and sessionId.
                    this.urls = new SalesforceUrls(tmpToken.InstanceUrl, tmpToken.AccessToken, tmpToken.PreferredUsername, tmpToken.FullName, tmpToken.UserLocale);
                    return null;
                }
            }
            catch (JsonException)
            {
                SalesforceAdapterConnection.Logger.Debug("Password did not contain a JSON token. Username/password authentication is being used.");
            }

            var result = SalesforceAdapterConnection.TestCredentials(username, password, this.useSandbox, out var urls);
            if (result != null)
            {
                return result;
            }

            this.urls = urls;
            return null;
        }

        /// <summary>
        /// Lists all queryable objects first and all reports after them, then sorts everything by
        /// display name with ordinal comparison. Lower-case names therefore sort after every
        /// upper-case one, for example "Zebra" before "apple". tables refers to the list being
        /// filled, so after a failure it holds whatever was added before the error.
        /// </summary>
        protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            var builder = new List<TableIdentifier>();
            // Assigned before the login so the out parameter is set even when Login fails.
            tables = builder;

            var result = this.Login(this.credentials.Username, this.credentials.Password);
            if (result != null)
            {
                return result;
            }

            // GetCoreTables and GetCoreReports report failure by throwing
            // DataAdapterMethodException. The catch turns that back into a returned error.
            return CancellationHelper.Execute(
                cancellationToken,
                () =>
                    {
                        try
                        {
                            this.GetCoreTables(builder, cancellationToken);
                            this.GetCoreReports(builder, cancellationToken);
                            builder.Sort((x, y) => String.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal));
                        }
                        catch (DataAdapterMethodException e)
                        {
                            return e.Error;
                        }

                        return null;
                    });
        }

        /// <summary>
        /// Fetches one metadata document per requested table and builds a one-table schema from it,
        /// choosing the parser from the report attributes. Standard reports are requested with the
        /// session cookie instead of a bearer header. The first failing table stops the loop with
        /// an error that names it; schemas built for earlier tables stay in the returned list.
        /// </summary>
        protected override DataAdapterMethodError GetTableSchemasCore(
            CancellationToken cancellationToken,
            IEnumerable<TableIdentifier> tables,
            out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            var builder = new List<DataTableSchema>();
            tableSchemas = builder;

            var result = this.Login(this.credentials.Username, this.credentials.Password);
            if (result != null)
            {
                return result;
            }

            foreach (var selectedTable in tables)
            {
                result = CancellationHelper.Execute(
                    cancellationToken,
                    () =>
                        {
                            var schemaUrl = this.urls.SchemaUrl(selectedTable);
                            var isCustomReport = selectedTable.Attributes.ContainsKey(IsCustomReportAttributeName);
                            var isStandardReport = selectedTable.Attributes.ContainsKey(IsStandardReportAttributeName);
                            return this.ExecuteWebRequest(
                                schemaUrl,
                                isStandardReport,
                                stream =>
                                    {
                                        var schema = new MutableDataSchema();
                                        var table = schema.AddTable(selectedTable.Name, selectedTable.DisplayName);
                                        // Every table built here is marked with case-insensitive
                                        // collation.
                                        table.Attributes["CaseInsensitiveCollation"] = "True";
                                        SalesforceAdapterConnection.Logger.DebugFormat(
                                            "Get schema for: '{0}' ({1}).",
                                            selectedTable.Name,
                                            selectedTable.DisplayName);

                                        // Identifier attributes such as IsCustomReport and
                                        // SalesforceObjectName are copied onto the schema. Query
                                        // code later uses them to tell reports from objects and to
                                        // find the object name.
                                        foreach (var attribute in selectedTable.Attributes)
                                        {
                                            table.Attributes.Add(attribute);
                                        }

                                        if (isCustomReport)
                                        {
                                            using (var streamReader = new StreamReader(stream))
                                            {
                                                GetSchemaCoreCustomReport(streamReader, table);
                                            }
                                        }
                                        else if (isStandardReport)
                                        {
                                            GetSchemaCoreStandardReport(stream, table);
                                        }
                                        else
                                        {
                                            using (var streamReader = new StreamReader(stream))
                                            {
                                                GetSchemaCoreTable(streamReader, table);
                                            }
                                        }

                                        builder.AddRange(schema.AsImmutable().Tables);
                                        return null;
                                    },
                                cancellationToken);
                        });

                if (result != null)
                {
                    var errorMessage = $"{Resources.ErrorReadingMetadata} '{selectedTable.DisplayName}'.";
                    // The detailed inner error is attached as a labelled pair, so the main message
                    // only names the table.
                    var keyValuePairs = new List<LocalizedKeyValuePair> {new LocalizedKeyValuePair(Resources.ErrorDetailsLabel, result.GetDetailedError())};
                    return DataAdapterMethodError.CreateKnownRuntimeError(errorMessage, new List<LocalizedKeyValuePair>(keyValuePairs));
                }
            }

            return null;
        }

        /// <summary>
        /// Builds relations from the foreign keys of the requested tables. Each key whose
        /// referencing table was requested is followed, and the referenced table is added to the
        /// set to load when it is missing. All schemas are then fetched in one GetTableSchemasCore
        /// call before the relations are created between them.
        /// </summary>
        protected override DataAdapterMethodError GetTableRelationsCore(
            CancellationToken cancellationToken,
            IEnumerable<TableIdentifier> tables,
            bool recursive,
            out IReadOnlyList<DataRelationSchema> relations)
        {
            var builder = new List<DataRelationSchema>();
            relations = builder;
            var result = this.Login(this.credentials.Username, this.credentials.Password);
            if (result != null)
            {
                return result;
            }

            List<ForeignKey> foreignKeys;
            var tablesToGet = new HashSet<TableIdentifier>(tables);

            this.GetRelationsForTables(tables, cancellationToken, out foreignKeys);

            {
                var followedForeignKeys = new List<ForeignKey>();
                // A key is followed only when its referencing table, matched by display group and
                // by the table# name, is one of the requested tables.
                foreach (var fk in foreignKeys.Where(fk => !followedForeignKeys.Contains(fk) && tablesToGet.Any(t => t.DisplayGroup == fk.ForeignSchemaName && t.Name ==  fk.ForeignTableName)))
                {
                    if (tablesToGet.All(t => t.DisplayName != fk.PrimaryTableName))
                    {
                        var attributes = new Dictionary<string, string> { { SalesforceObjectNameAttributeName, fk.PrimaryTableDisplayName } };
                        // The added table gets the table# name and carries the object name as
                        // SalesforceObjectName, the same form that GetCoreTables produces.
                        var primaryTable = new TableIdentifier(fk.PrimaryTableName, fk.PrimaryTableDisplayName, fk.PrimarySchemaName, attributes);
                        tablesToGet.Add(primaryTable);
                    }

                    followedForeignKeys.Add(fk);
                }

                IReadOnlyList<DataTableSchema> tableSchemas;
                result = this.GetTableSchemasCore(cancellationToken, tablesToGet.ToList(), out tableSchemas);
                if (result != null)
                {
                    return result;
                }

                var schema = new MutableDataSchema();
                foreach (var tableSchema in tableSchemas)
                {
                    schema.Tables.Add(tableSchema.AsMutable());
                }

                foreach (var foreignKey in followedForeignKeys)
                {
                    // Single throws unless the fetched schemas contain each side exactly once.
                    // Despite the variable names, foreignTable is the referenced table and
                    // primaryTable is the referencing one, so the relation pairs the referenced
                    // table's Id with the referencing column.
                    var foreignTable = tableSchemas.Single(t => t.Name == foreignKey.PrimaryTableName).AsMutable();
                    var primaryTable = tableSchemas.Single(t => t.Name == foreignKey.ForeignTableName).AsMutable();

                    // Example: a key on Contact.AccountId gives the relation name
                    // FK_Contact_AccountId.
                    var relationName = $"FK_{foreignKey.ForeignTableDisplayName}_{foreignKey.ForeignColumnName}";
                    var relation = schema.AddRelation(relationName, foreignTable, primaryTable);
                    relation.AddColumnPair(foreignTable.Columns[foreignKey.PrimaryColumnName], primaryTable.Columns[foreignKey.ForeignColumnName]);
                    // This attribute marks the relation as known. GetAdapterSchemaInfoCore and
                    // GetRelationInformationIfNeeded treat relations without it as manually
                    // defined.
                    relation.Attributes.Add("SalesforceTableName", foreignKey.RelationshipName);
                }

                builder.AddRange(schema.AsImmutable().Relations);
            }

            return null;
        }

        /// <summary>
        /// Prepares the schema and the session, then decides between partitioned and single
        /// execution. Old schemas are migrated first. For joined queries, relations that lack
        /// Salesforce names are resolved, which also yields the relation type that Transform and
        /// the formatter need.
        /// </summary>
        protected override DataAdapterDirectQueryResult ExecuteDirectQueryCore(IDataSourceLinkExecutionContext dataSourceLink, SqlQuery query, AdapterDataSchema schema, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            var result = MigrateIfNeeded(schema, cancellationToken, out schema);
            if (result != null)
            {
                return DataAdapterDirectQueryResult.Error(result);
            }

            result = this.Login(this.credentials.Username, this.credentials.Password);
            if (result != null)
            {
                return DataAdapterDirectQueryResult.Error(result);
            }

            var containsJoins = QueryJoinFinder.Find(query);
            SalesforceRelationType relationTypeInQuery = SalesforceRelationType.None;

            if (containsJoins)
            {
                SalesforceAdapterConnection.Logger.Info("Query contains joins. Trying to get relation information.");
                result = GetRelationInformationIfNeeded(schema, cancellationToken, out schema, out relationTypeInQuery);
                if (result != null)
                {
                    return DataAdapterDirectQueryResult.Error(result);
                }
            }

            var transformedQuery = Transform(schema.DataSchema, query, relationTypeInQuery);
            
            //avoid infinite fibre recursion by calculating following condition before the TryPartitionQueryParallel
            //ParentToChild requires partitioning because it executes subqueries blindly without TableName reference
            var urlTooLong = SalesforceQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema, this.urls, false, relationTypeInQuery).Length > SalesforceAdapterConnection.QuerySplitMinUrlLength;
            // && binds tighter than ||. Partitioning is therefore tried for every query whose
            // relation type is None or ParentToChild, and for other types only when the query is
            // joined and its URL exceeds QuerySplitMinUrlLength. Example: a single-table query
            // keeps type None and is partitioned as well.
            var isParentToChild = relationTypeInQuery is SalesforceRelationType.None or SalesforceRelationType.ParentToChildRelation;
            if (urlTooLong && containsJoins || isParentToChild)
            {
                SalesforceAdapterConnection.Logger.DebugFormat("Query contains joins and URL length is {0}. Partition the query.", transformedQuery.ToString().Length, SalesforceAdapterConnection.QuerySplitMinUrlLength);
                // Each partition runs on a new connection that shares this session. It is executed
                // as a plain query with joins off and relation type None, and the using block
                // disposes that connection when the partition finishes.
                if (dataSourceLink.TryPartitionQueryParallel(query, schema, (pTransformedQuery, cancellationTokenPartitionQuery) => dataSourceLink.MaterializeQueryResult(pTransformedQuery, resultWriter => { using (var connection = new SalesforceAdapterConnection(this.useSandbox, this.urls, this.adapterIdentifier, this.ExecutionContext, this.credentials, this.textDataReader, this.notificationService, this.notificationStateService, this.nativeQueryTrackerService)) { return connection.ExecuteQueryOnData(false, SalesforceRelationType.None, pTransformedQuery, schema, resultWriter, logContext, cancellationTokenPartitionQuery); } }), cancellationToken, out var partitionedResult))
                {
                    return partitionedResult;
                }

                // Reached when the framework cannot partition the query.
                return DataAdapterDirectQueryResult.Error(DataAdapterMethodError.CreateUnsupportedExternalQueryError("Unsupported query.", transformedQuery.ToString()));
            }

            // Only queries whose relation type is neither None nor ParentToChild, and that are not
            // both joined and over the URL threshold, reach this direct path.
            return dataSourceLink.MaterializeQueryResult(query, resultWriter => this.ExecuteQueryOnData(containsJoins, relationTypeInQuery, query, schema, resultWriter, logContext, cancellationToken));
        }

        /// <summary>
        /// Offers one prompt per column of every non-report table, without contacting the server.
        /// List prompts are always offered. MinMax and ListOfMinMax are left out for DateTime,
        /// Double and Decimal columns, and ExistingValues is left out for Bool. Example: an Int
        /// column gets all four types, while a Bool column gets List, MinMax and ListOfMinMax.
        /// </summary>
        protected override DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            var builder = new List<PromptDefinition>();
            foreach (var table in schema.DataSchema.Tables)
            {
                var isCustomReport = table.Attributes.ContainsKey(IsCustomReportAttributeName);
                var isStandardReport = table.Attributes.ContainsKey(IsStandardReportAttributeName);
                if (isCustomReport || isStandardReport)
                {
                    continue; // Custom reports and Standard reports do not support filtering
                }

                foreach (var column in table.Columns)
                {
                    var prompt = new MutablePromptDefinition
                    {
                        DisplayName = column.Name,
                        Name = column.Name,
                        ParameterType = "Elteno.WhereParameter",
                        ValueType = column.ValueType,
                        TableName = table.Name,
                        CanLoadData = true
                    };

                    prompt.PromptTypes.Add(PromptType.List);
                    if (column.ValueType != DataValueType.DateTime && column.ValueType != DataValueType.Double && column.ValueType != DataValueType.Decimal)
                    {
                        prompt.PromptTypes.Add(PromptType.MinMax);
                        prompt.PromptTypes.Add(PromptType.ListOfMinMax);
                    }

                    if (column.ValueType != DataValueType.Bool)
                    {
                        prompt.PromptTypes.Add(PromptType.ExistingValues);
                    }

                    builder.Add(prompt.AsImmutable());
                }
            }

            promptDefinitions = builder;
            return null;
        }

        /// <summary>
        /// When any relation lacks the SalesforceTableName attribute, the relations are regenerated
        /// from Salesforce metadata, and each existing relation must match one of them before the
        /// base class sees the schema. The base call then receives the regenerated schema, which
        /// holds the original tables and only the generated relations.
        /// </summary>
        protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            if (dataSchema.Relations.Count > 0)
            {
                if (dataSchema.Relations.Any(r => !r.Attributes.ContainsKey("SalesforceTableName")))
                {
                    // There is relation defined to this data source that has been manually defined,
                    // this is so the schema is automatically converted from old one to the new one.
                    var loginResult = this.Login(this.credentials.Username, this.credentials.Password);
                    if (loginResult != null)
                    {
                        adapterSchemaInfo = null;
                        return loginResult;
                    }
                    
                    var oldRelations = dataSchema.Relations;
                    DataAdapterMethodError result = this.GetCustomRelationAttributes(dataSchema, cancellationToken, out dataSchema);
                    if (result != null)
                    {
                        adapterSchemaInfo = null;
                        return result;
                    }
                    
                    // Every old relation is checked, including ones that already carry the
                    // attribute; a single invalid relation fails the whole call.
                    foreach (var dataRelationSchema in oldRelations)
                    {
                        if (!IsCustomRelationValid(dataSchema, dataRelationSchema))
                        {
                            SalesforceAdapterConnection.Logger.DebugFormat("Relation between '{0}' and '{1}' is not valid.", dataRelationSchema.RightTable.DisplayName, dataRelationSchema.LeftTable.DisplayName);
                            adapterSchemaInfo = null;
                            return DataAdapterMethodError.CreateKnownRuntimeError(Resources.CustomRelationError);
                        }

                        SalesforceAdapterConnection.Logger.DebugFormat("Relation between '{0}' and '{1}' is valid.", dataRelationSchema.RightTable.DisplayName, dataRelationSchema.LeftTable.DisplayName);
                    }
                }
            }

            return base.GetAdapterSchemaInfoCore(cancellationToken, dataSchema, out adapterSchemaInfo);
        }

        /// <summary>
        /// A relation is valid only if it is a full outer join and some regenerated relation with
        /// the same left and right table names has a column pair whose two names equal one of its
        /// own pairs. Example: an old Contact-to-Account relation that pairs AccountId with Id
        /// matches a generated Contact/Account relation with that same pair.
        /// </summary>
        private static bool IsCustomRelationValid(DataSchema schema, DataRelationSchema customRelation)
        {
            bool IsRequiredPair(Tuple<DataColumnSchema, DataColumnSchema> relationSchemaPair)
            {
                foreach (Tuple<DataColumnSchema, DataColumnSchema> columnPair in customRelation.ColumnPairs)
                {
                    if (columnPair.Item1.Name == relationSchemaPair.Item1.Name && columnPair.Item2.Name == relationSchemaPair.Item2.Name)
                    {
                        return true;
                    }
                }

                return false;
            }

            if (customRelation.JoinType != DataRelationJoinType.FullOuter)
            {
                return false;
            }

            foreach (DataRelationSchema dataRelationSchema in schema.Relations)
            {
                if (dataRelationSchema.LeftTable.Name == customRelation.LeftTable.Name && dataRelationSchema.RightTable.Name == customRelation.RightTable.Name)
                {
                    foreach (Tuple<DataColumnSchema, DataColumnSchema> columnPair in dataRelationSchema.ColumnPairs)
                    {
                        if (IsRequiredPair(columnPair))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the body of a failed response so it can be added to the error text. Returns null
        /// when there is no response or stream, or when reading throws WebException.
        /// </summary>
        private static string TryReadResponse(WebResponse response)
        {
            if (response == null)
            {
                return null;
            }

            try
            {
                var stream = response.GetResponseStream();
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException e)
            {
                SalesforceAdapterConnection.Logger.Debug("Failed to read error response content.", e);
            }

            return null;
        }

        /// <summary>
        /// Reads one whole JSON document into T. Json.NET closes the underlying reader along with
        /// the JsonTextReader by default.
        /// </summary>
        private static T Deserialize<T>(StreamReader streamReader)
        {
            using (var jsonTextReader = new JsonTextReader(streamReader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<T>(jsonTextReader);
            }
        }

        /// <summary>
        /// Adds one column per describe field, in field order. Fields whose type maps to null, such
        /// as address or location, are skipped. Precision and scale are stored as invariant-culture
        /// attributes only when the precision is above zero.
        /// </summary>
        private static void GetSchemaCoreTable(StreamReader rd, MutableDataTableSchema table)
        {
            var tableSchema = Deserialize<SalesforceTableSchema>(rd);
            foreach (var field in tableSchema.Fields)
            {
                var valueType = CreateDataValueType(field.Type);
                if (valueType != null)
                {
                    var colProps = table.AddColumn(field.Name, valueType);
                    if (field.Precision > 0)
                    {
                        colProps.Attributes["ExternalPrecision"] = field.Precision.ToString(CultureInfo.InvariantCulture);
                        colProps.Attributes["ExternalScale"] = field.Scale.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Columns are named after the report's column labels, made unique case-insensitively, so
        /// the labels "Amount" and "amount" do not collide. Each column is marked as not supporting
        /// on-demand filtering.
        /// </summary>
        private static void GetSchemaCoreCustomReport(StreamReader rd, MutableDataTableSchema table)
        {
            var reportSchema = Deserialize<SalesforceReportSchema>(rd);
            var existingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var reportColumn in reportSchema.ReportExtendedMetadata.DetailColumnInfo)
            {
                var fieldType = reportColumn.Value.DataType;
                var fieldLabel = reportColumn.Value.Label;
                fieldLabel = NameString.CreateUniqueName(fieldLabel, existingNames);
                existingNames.Add(fieldLabel);
                var valueType = CreateDataValueType(fieldType);
                if (valueType != null)
                {
                    var colProps = table.AddColumn(fieldLabel, valueType);
                    colProps.Attributes["SupportsDataOnDemandFilter"] = bool.FalseString;
                }
            }
        }

        /// <summary>
        /// Collects a key for each field that references exactly one object and has a relationship
        /// name; fields that reference several objects or none give no key. The key's primary table
        /// is the referenced object, and ForeignKey fixes its column to Id.
        /// </summary>
        private static void GetForeignKeys(StreamReader rd, string foreignTableName, out List<ForeignKey> foreignKeys)
        {
            var relation = Deserialize<SalesforceRelation>(rd);

            var keys = new List<ForeignKey>();
            foreach (var field in relation.Fields)
            {
                if (field.ReferenceTo.Count == 1)
                {
                    var relationshipName = field.RelationshipName;
                    if (!String.IsNullOrEmpty(relationshipName))
                    {
                        var primaryTableDisplayName = field.ReferenceTo[0].ToString();
                        var foreignKey = new ForeignKey(foreignTableName, field.Name, relationshipName, primaryTableDisplayName);
                        keys.Add(foreignKey);
                    }
                }
            }

            foreignKeys = keys;
        }

        /// <summary>
        /// Builds the POST request for the partner SOAP login. The body is written later by
        /// InsertSoapEnvelopeIntoWebRequest.
        /// </summary>
        private static HttpWebRequest CreateSoapLoginWebRequest(string url)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webRequest.Headers.Add("SOAPAction", "login");
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            return webRequest;
        }

        /// <summary>
        /// The credentials are HTML-encoded before they are put into the XML text, so characters
        /// such as &amp; and &lt; keep the envelope well-formed. LoadXml would throw on unescaped
        /// markup.
        /// </summary>
        private static XmlDocument CreateSoapEnvelope(string username, string password)
        {
            var encodedUsername = WebUtility.HtmlEncode(username);
            var encodedPassword = WebUtility.HtmlEncode(password);
            var soapEnvelopeXml = new XmlDocument();
            soapEnvelopeXml.LoadXml(
                "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><SOAP-ENV:Body><n1:login xmlns:n1=\"urn:partner.soap.sforce.com\"><n1:username>" +
                encodedUsername + "</n1:username><n1:password>" + encodedPassword +
                "</n1:password></n1:login></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            return soapEnvelopeXml;
        }

        /// <summary>
        /// Must run before the response is requested; TestCredentials passes it as the request
        /// initializer.
        /// </summary>
        private static void InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
        {
            using (var stream = webRequest.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }
        }

        private static DataAdapterMethodError ExecuteWebRequest(HttpWebRequest request, Func<Stream, DataAdapterMethodError> action, CancellationToken cancellationToken)
        {
            return ExecuteWebRequest(request, null, action, cancellationToken);
        }

        /// <summary>
        /// Central request runner. It runs the initializer, waits for the response with
        /// cancellation, hands the response stream to action and returns action's result. A
        /// WebException, thrown directly or wrapped in an AggregateException, becomes an external
        /// error that includes any response body. Cancellation surfaces as
        /// OperationCanceledException, not as a returned error.
        /// </summary>
        private static DataAdapterMethodError ExecuteWebRequest(HttpWebRequest request, Action requestInitializer, Func<Stream, DataAdapterMethodError> action, CancellationToken cancellationToken)
        {
            try
            {
                if (requestInitializer != null)
                {
                    requestInitializer();
                }

                try
                {
                    var task = request.GetResponseAsync();
                    // Wait with the token throws OperationCanceledException when the token fires.
                    // The next check also covers a cancel that raced with completion.
                    task.Wait(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    using (var webResponse = task.Result)
                    {
                        var stream = webResponse.GetResponseStream();

                        Robustness.Validate(stream != null, "There should be a response stream.");

                        // The response, and with it the stream, is disposed once action returns,
                        // so action must read everything it needs before returning.
                        return action(stream);
                    }
                }
                catch (AggregateException ae)
                {
                    // Rethrowing the inner exception lets the outer catch attach the server's
                    // response body.
                    if (ae.InnerException is WebException)
                    {
                        throw ae.InnerException;
                    }

                    // Any other failure that happens while cancellation is requested is reported
                    // as cancellation rather than as an external error.
                    cancellationToken.ThrowIfCancellationRequested();

                    return DataAdapterMethodError.CreateUnknownExternalError(ae.ToString());
                }
            }
            catch (WebException e)
            {
                var message = Localization.FormatInvariant("Failed to execute web request '{0}'", request.RequestUri);
                SalesforceAdapterConnection.Logger.Debug(message, e);

                var responseText = TryReadResponse(e.Response);
                // Example layout: the exception message, a blank line, "Response content:", then
                // the body on the next line.
                return DataAdapterMethodError.CreateUnknownExternalError(responseText == null ? e.Message : Localization.FormatInvariant("{1}{0}{0}Response content:{0}{2}", Environment.NewLine, e.Message, responseText));
            }
        }

        /// <summary>
        /// Maps a Salesforce type name to a column type, ignoring case. Currency and percent become
        /// Double. Address and location return null, and callers skip those fields. Any other name,
        /// such as picklist or id, falls back to String with an info log.
        /// </summary>
        private static DataValueType CreateDataValueType(string typeName)
        {
            switch (typeName.ToUpperInvariant())
            {
                case "BOOLEAN":
                    return DataValueType.Bool;
                case "DOUBLE":
                    return DataValueType.Double;
                case "INT":
                    return DataValueType.Int;
                case "DATE":
                    return DataValueType.Date;
                case "DATETIME":
                    return DataValueType.DateTime;
                case "STRING":
                    return DataValueType.String;
                case "CURRENCY":
                    return DataValueType.Double;
                case "PERCENT":
                    return DataValueType.Double;
                case "ADDRESS":
                case "LOCATION":
                    SalesforceAdapterConnection.Logger.Warn("CreateDataValueType: Unrecognized SQL type " + typeName);
                    return null;
            }

            SalesforceAdapterConnection.Logger.Info("CreateDataValueType: " + typeName + " mapped as string");
            return DataValueType.String;
        }

        /// <summary>
        /// Returns a closure that writes one non-null value to the SBDF writer for a given pair of
        /// column types. For bool, double, int, decimal and DateTime the string form is parsed
        /// again. Text that does not parse writes that type's invalid marker, except for bool,
        /// which writes false. Unmatched pairs fall back to Convert.ChangeType with invariant
        /// culture and log a warning.
        /// </summary>
        private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type schemaColumnType, Type runtimeColumnType)
        {
            if (schemaColumnType == typeof(bool) && runtimeColumnType == typeof(bool))
            {
                return value =>
                    {
                        if (Boolean.TryParse(value.ToString(), out var tmpDouble))
                        {
                            writer.AddValue(tmpDouble);
                        }
                        else
                        {
                            writer.AddValue(false);
                        }
                    };
            }

            if (schemaColumnType == typeof(double) && runtimeColumnType == typeof(double))
            {
                return value =>
                    {
                        // Parsed with the current culture, because no format provider is given.
                        if (double.TryParse(value.ToString(), out var tmpDouble))
                        {
                            writer.AddValue(tmpDouble);
                        }
                        else
                        {
                            writer.AddValue(StdfValueType.Double.InvalidValue);
                        }
                    };
            }

            if (schemaColumnType == typeof(int) && runtimeColumnType == typeof(int))
            {
                return value =>
                    {
                        if (int.TryParse(value.ToString(), out var tmpInt))
                        {
                            writer.AddValue(tmpInt);
                        }
                        else
                        {
                            writer.AddValue(StdfValueType.Int.InvalidValue);
                        }
                    };
            }

            if (schemaColumnType == typeof(byte[]) && runtimeColumnType == typeof(byte[]))
            {
                return value =>
                    {
                        writer.AddValue((byte[])value);
                    };
            }

            if (schemaColumnType == typeof(int) && runtimeColumnType == typeof(decimal))
            {
                return value =>
                    {
                        // The explicit cast truncates toward zero, so 2.9m is written as 2, and it
                        // throws OverflowException outside the Int32 range.
                        writer.AddValue((int)(decimal)value);
                    };
            }

            if (schemaColumnType == typeof(long) && runtimeColumnType == typeof(decimal))
            {
                return value =>
                    {
                        writer.AddValue((long)(decimal)value);
                    };
            }

            if (schemaColumnType == typeof(decimal) && runtimeColumnType == typeof(decimal))
            {
                return value =>
                    {
                        // Parsed invariantly with NumberStyles.Any, so "1,234.50" is read as
                        // 1234.50.
                        if (decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var tmpDecimal))
                        {
                            writer.AddValue(tmpDecimal);
                        }
                        else
                        {
                            writer.AddValue(StdfValueType.Decimal.InvalidValue);
                        }
                    };
            }

            if (schemaColumnType == typeof(DateTime) && runtimeColumnType == typeof(DateTime))
            {
                return value =>
                    {
                        // Parsed with the current culture, so the expected date layout follows the
                        // machine's settings.
                        if (DateTime.TryParse(value.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out var tmpDateTime))
                        {
                            writer.AddValue(tmpDateTime);
                        }
                        else
                        {
                            writer.AddValue(StdfValueType.DateTime.InvalidValue);
                        }
                    };
            }

            if (schemaColumnType == typeof(DateTime) && runtimeColumnType == typeof(TimeSpan))
            {
                return value =>
                    {
                        // A time of day is written as that time on DateTime's default (minimum)
                        // date; for example, 13:30 becomes 13:30 on that date.
                        writer.AddValue(new DateTime() + (TimeSpan)value);
                    };
            }

            if (schemaColumnType == typeof(string) && runtimeColumnType == typeof(string))
            {
                return value =>
                    {
                        writer.AddValue((string)value);
                    };
            }

            if (SalesforceAdapterConnection.Logger.IsWarnEnabled)
            {
                SalesforceAdapterConnection.Logger.WarnFormat("Unknown type mapping {0} -> {1}", runtimeColumnType, schemaColumnType);
            }

            return value =>
                {
                    writer.AddValue(Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture));
                };
        }

        /// <summary>
        /// Rebuilds the select list so plain column selections lose their alias while every other
        /// expression keeps its own. The other clauses, DISTINCT and TOP are carried over
        /// unchanged. The result feeds only the SBDF metadata in ExecuteQueryOnData.
        /// </summary>
        private static SqlQuery RemoveAliasesForColumnName(SqlQuery query)
        {
            var tmpSelectColumns = new List<SqlColumnReference>();
            foreach (var tmpSelection in query.SelectClause.Columns)
            {
                SqlColumnReference tmpColumnAlias;
                if (tmpSelection.Expression is SqlColumnName)
                {
                    tmpColumnAlias = SqlQueryFactory.CreateColumnReference(tmpSelection.Expression);
                }
                else
                {
                    tmpColumnAlias = SqlQueryFactory.CreateAliasColumnReference(tmpSelection.Expression, tmpSelection.Alias);
                }

                tmpSelectColumns.Add(tmpColumnAlias);
            }

            return SqlQueryFactory.CreateQuery(SqlQueryFactory.CreateSelectClause(tmpSelectColumns, query.SelectClause.Distinct, query.SelectClause.TopClause), query.FromClause, query.WhereClause, query.GroupByClause, query.HavingClause, query.OrderByClause, query.Parameters);
        }

        /// <summary>
        /// Builds the next range of a single-column distinct query. The column's value is read from
        /// the last written record and becomes a "column &gt; last value" condition, which replaces
        /// the query's previous WHERE clause. Example: if the last page ended with Industry =
        /// "Retail", the next query asks for Industry &gt; 'Retail'. Single throws when the select
        /// list has more than one item.
        /// </summary>
        private static SqlQuery CreateQueryForNextResultSet(
            SqlQuery query,
            IDictionary<string, object> comparingObject,
            AdapterDataSchema schema)
        {
            var columnName = query.SelectClause.Columns.Single().Expression as SqlColumnName;
            Robustness.Validate(columnName != null, "Expected column.");

            var column = columnName.ColumnName;
            var table = columnName.TableName;

            var columnInfo = schema.DataSchema.Tables[table].Columns[column];
            var clause = comparingObject[column];
            SqlExpression valueExpression;
            // The switch keys on the schema type name: only STRING, INTEGER and DATE are handled
            // separately, and every other type is passed as text.
            switch (columnInfo.ValueType.TypeName.ToUpperInvariant())
            {
                case "STRING":
                    valueExpression = SqlQueryFactory.CreateValue(clause.ToString(), columnInfo.ValueType, null);
                    break;
                case "INTEGER":
                    valueExpression = SqlQueryFactory.CreateValue(Convert.ToInt64(clause, CultureInfo.InvariantCulture), columnInfo.ValueType, null);
                    break;
                case "DATE":
                    valueExpression = SqlQueryFactory.CreateDateValue(DateTime.Parse(clause.ToString(), CultureInfo.InvariantCulture), columnInfo.ValueType, null);
                    break;
                default:
                    valueExpression = SqlQueryFactory.CreateValue(clause.ToString(), columnInfo.ValueType, null);
                    break;
            }

            var additionalCondition = SqlQueryFactory.CreateWhereClause(
                SqlQueryFactory.CreateBinaryOperatorExpression(
                    ">",
                    SqlQueryFactory.CreateQualifiedColumnName(table, column, null),
                    valueExpression,
                    DataValueType.Bool));
            return SqlQueryFactory.CreateQuery(
                query.SelectClause,
                query.FromClause,
                additionalCondition,
                query.GroupByClause,
                query.HavingClause,
                query.OrderByClause,
                query.Parameters);
        }

        /// <summary>
        /// Shared CSV reader settings: comma separator, header in the first row, UTF-8, quoted
        /// fields that may span lines, and data mapped by column name. Callers adjust the minimum
        /// field count, culture and mapping for each kind of response.
        /// </summary>
        private static DataAccessTextDataReaderSettingsBuilder CreateSettings()
        {
            return new DataAccessTextDataReaderSettingsBuilder
            {
                MinimumFieldCount = 0,
                Separator = ",",
                ColumnNameRow = 0,
                AllowNewLinesInQuotedFields = true,
                CodePage = Encoding.UTF8.CodePage,
                MapDataOnColumnNames = true,
            };
        }

        private static ISet<string> CreateTablesSupportingPKChunkingSet()
        {
            return new HashSet<string>
            {
                "Account",
                "AccountContactRelation",
                "AccountTeamMember",
                "AiVisitSummary",
                "Asset",
                "B2BMktActivity",
                "B2BMktProspect",
                "AssignedResource",
                "Campaign",
                "CampaignMember",
                "CandidateAnswer",
                "Case",
                "CaseArticle",
                "CaseComment",
                "ChangeRequest",
                "Claim",
                "ClaimParticipant",
                "Contact",
                "ContractLineItem",
                "ConversationDefinitionEventLog",
                "ConversationEntry",
                "CustomerProperty",
                "EinsteinAnswerFeedback",
                "EmailMessage",
                "EngagementScore",
                "Event",
                "EventRelation",
                "FeedItem",
                "Incident",
                "Individual",
                "InsurancePolicy",
                "InsurancePolicyAsset",
                "InsurancePolicyParticipant",
                "Lead",
                "LeadInsight",
                "LinkedArticle",
                "LiveChatTranscript",
                "LoginHistory",
                "LoyaltyLedger",
                "LoyaltyMemberCurrency",
                "LoyaltyMemberTier",
                "LoyaltyPartnerProduct",
                "LoyaltyProgramMember",
                "LoyaltyProgramPartner",
                "MlRetrainingFeedback",
                "Note",
                "ObjectTerritory2Association",
                "Opportunity",
                "OpportunityContactRole",
                "OpportunityHistory",
                "OpportunityLineItem",
                "OpportunitySplit",
                "OpportunityTeamMember",
                "Order",
                "OrderItem",
                "Pricebook2",
                "PricebookEntry",
                "Problem",
                "Product2",
                "ProductConsumed",
                "ProductRequired",
                "QuickText",
                "Quote",
                "QuoteLineItem",
                "ReplyText",
                "ScoreIntelligence",
                "ServiceContract",
                "Task",
                "TaskRelation",
                "TermDocumentFrequency",
                "TransactionJournal",
                "User",
                "UserRole",
                "VoiceCall",
                "VoiceCallRecording",
                "WebCart",
                "WorkloadUnit",
                "WorkOrder",
                "WorkOrderLineItem",
                "WorkPlan",
                "WorkPlanTemplate"
            };
        }

        /// <summary>
        /// Matched with the default case-sensitive comparer against object names from the describe
        /// list and from table attributes.
        /// </summary>
        private static ISet<string> CreateTablesExcludedFromBulkSet()
        {
            return new HashSet<string>
            {
                "AttachedContentDocument",
                "CaseStatus",
                "CaseTeamMember",
                "CaseTeamRole",
                "CaseTeamTemplate",
                "CaseTeamTemplateMember",
                "CaseTeamTemplateRecord",
                "CombinedAttachment",
                "ContentFolderItem",
                "ContractStatus",
                "EventWhoRelation",
                "FolderedContentDocument",
                "KnowledgeArticle",
                "KnowledgeArticleVersion",
                "KnowledgeArticleVersionHistory",
                "KnowledgeArticleViewStat",
                "KnowledgeArticleVoteStat",
                "LeadStatus",
                "List item",
                "LookedUpFromActivity",
                "Name",
                "NoteAndAttachment",
                "OpenActivity",
                "OpportunityStage",
                "OwnedContentDocument",
                "PartnerRole",
                "RecentlyViewed",
                "ServiceAppointmentStatus",
                "SolutionStatus",
                "TaskPriority",
                "TaskStatus",
                "TaskWhoRelation",
                "UserRecordAccess",
                "WorkOrderLineItemStatus",
                "WorkOrderStatus"
            };
        }

        /// <summary>
        /// Matched case-sensitively against the object names in the sobjects response.
        /// </summary>
        private static ISet<string> CreateTablesToExclude()
        {
            return new HashSet<string>
            {
                "ActivityHistory",
                "AggregateResult",
                "AttachedContentDocument",
                "CollaborationGroupRecord",
                "CombinedAttachment",
                "ContentDocumentLink",
                "ContentFolderItem",
                "ContentFolderMember",
                "DatacloudAddress",
                "DatacloudCompany",
                "DatacloudContact",
                "DatacloudDandBCompany",
                "DatacloudSocialHandle",
                "DataStatistics",
                "DcSocialProfile",
                "DcSocialProfileHandle",
                "EmailStatus",
                "EntityDefinition",
                "EntityParticle",
                "FeedLike",
                "FeedTrackedChange",
                "FieldDefinition",
                "IdeaComment",
                "ListViewChartInstance",
                "LookedUpFromActivity",
                "Name",
                "NoteAndAttachment",
                "OpenActivity",
                "OutgoingEmail",
                "OutgoingEmailRelation",
                "OwnedContentDocument",
                "OwnerChangeOptionInfo",
                "PicklistValueInfo",
                "PlatformAction",
                "ProcessInstanceHistory",
                "RelationshipDomain",
                "RelationshipInfo",
                "SearchLayout",
                "UserEntityAccess",
                "UserFieldAccess",
                "UserRecordAccess",
                "Vote"
            };
        }

        /// <summary>
        /// Writes one REST record as one SBDF row, column by column, using value writers in the
        /// same order in which ColumnNamesFinder produced the names. A null value always writes the
        /// Int invalid marker. The record's shape depends on the relation type, so each branch
        /// reads a different part of it.
        /// </summary>
        private static void WriteResult(
            Dictionary<string, object> record,
            SbdfTableWriter writer,
            IList<Action<object>> valueWriters,
            IList<string> queryColumns,
            IList<string> subqueryColumns,
            SalesforceRelationType relationType,
            CancellationToken cancellationToken)
        {
            if (relationType == SalesforceRelationType.None)
            {
                // Query columns are looked up by name; a missing key throws KeyNotFoundException.
                for (var i = 0; i < queryColumns.Count; i++)
                {
                    var value = record[queryColumns[i]];
                    if (value == null)
                    {
                        writer.AddValue(StdfValueType.Int.InvalidValue);
                    }
                    else
                    {
                        valueWriters[i](value);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }

                // The record's last entry is read as the nested subquery result. Its value at
                // index 2 is the list of child records, and only the first child record is
                // written. Example: with 3 query columns and 2 subquery columns, the child's
                // entries 1 and 2 go to writers 3 and 4.
                var subqueryReader = (Dictionary<string, object>)record.ElementAt(record.Count - 1).Value;
                if (subqueryReader != null)
                {
                    var subqueryRecords = (ArrayList)subqueryReader.Values.ElementAt(2);
                    var query = (Dictionary<string, object>)subqueryRecords[0];

                    // Max limit in SELECT clause
                    var start = queryColumns.Count;

                    // Index from subquery reader which is equal to 1, which eliminates the first query
                    for (var i = 1; i <= subqueryColumns.Count; i++)
                    {
                        var value = query.ElementAt(i).Value;
                        if (value == null)
                        {
                            writer.AddValue(StdfValueType.Int.InvalidValue);
                            start++;
                        }
                        else
                        {
                            valueWriters[start++](value);
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                else
                {
                    // With no nested result, the subquery columns still get invalid markers, so
                    // every row has the same width.
                    for (var i = 0; i < subqueryColumns.Count; i++)
                    {
                        writer.AddValue(StdfValueType.Int.InvalidValue);
                    }
                }
            }
            else if (relationType == SalesforceRelationType.ChildToParentRelation)
            {
                // Reads record.Count - 2 columns by name. For example, a record with 6 entries
                // writes its first 4 query columns.
                var i = 0;
                for (; i < record.Count - 2; i++)
                {
                    var value = record[queryColumns[i]];
                    if (value == null)
                    {
                        writer.AddValue(StdfValueType.Int.InvalidValue);
                    }
                    else
                    {
                        valueWriters[i](value);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }

                // The nested parent object's values from index 1 onward continue the row, and the
                // writer index carries on from the loop above.
                var subqueryReader = (Dictionary<string, object>)record.ElementAt(record.Count - 1).Value;

                if (subqueryReader != null)
                {
                    var desiredReader = subqueryReader.Values;

                    // reader count - to eliminate subreader, - 1 to take into account that we already took the first column
                    for (var j = 1; j <= desiredReader.Count - 1; j++)
                    {
                        var value = desiredReader.ElementAt(j);
                        if (value == null)
                        {
                            writer.AddValue(StdfValueType.Int.InvalidValue);
                            i++;
                        }
                        else
                        {
                            valueWriters[i++](value);
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                else
                {
                    for (var j = 0; j < subqueryColumns.Count; j++)
                    {
                        writer.AddValue(StdfValueType.Int.InvalidValue);
                    }
                }
            }
            else
            {
                // For every other relation type, all entries except the last are written by name.
                for (var i = 0; i < record.Count - 1; i++)
                {
                    var value = record[queryColumns[i]];
                    if (value == null)
                    {
                        writer.AddValue(StdfValueType.Int.InvalidValue);
                    }
                    else
                    {
                        valueWriters[i](value);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// The body length must equal the ContentLength set in CreateBulkPostRequest.
        /// </summary>
        private static void CreateBulkRequestStream(HttpWebRequest webRequest, byte[] bytes)
        {
            var stream = webRequest.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
        }

        /// <summary>
        /// Returns the table name of a plain reference or, for a join, of its leftmost table by
        /// following Left recursively. Any other FROM form throws a query transformation error.
        /// Example: (A JOIN B) JOIN C gives A.
        /// </summary>
        private static string GetTableNameFromTableReference(SqlTableReference tableReference)
        {
            switch (tableReference)
            {
                case SqlTableNameReference reference:
                    return reference.TableName.Name;
                case SqlJoinOperation reference:
                    return GetTableNameFromTableReference(reference.Left);
                default:
                    throw new DataAdapterMethodException(DataAdapterMethodError.CreateQueryTransformationError("Unsupported FROM clause."));
            }
        }

        /// <summary>
        /// Runs one query against Salesforce and streams its rows into an SBDF writer. It
        /// transforms the query, derives the column lists and SBDF metadata, chooses a read
        /// strategy and runs it inside the native query tracker, so diagnostics and cancellation
        /// cover the whole read. Each strategy disposes the writer when it finishes successfully.
        /// </summary>
        private DataAdapterMethodError ExecuteQueryOnData(bool containsJoins, SalesforceRelationType relationTypeInQuery, SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
        {
            var transformedQuery = Transform(schema.DataSchema, query, relationTypeInQuery);
            // The column lists drive where WriteResult places values. With relation type None,
            // properties of function calls are counted as subquery columns.
            var columns = ColumnNamesFinder.Find(transformedQuery.SelectClause, relationTypeInQuery);
            var queryColumns = columns.queryColumns;
            var subqueryColumns = columns.subqueryColumns;
            var parametrizedQuery = RemoveAliasesForColumnName(transformedQuery); 
            
            var columnSchemaTypes = new List<Type>();
            // TypeInformation fills columnSchemaTypes in column order alongside the metadata.
            // GetResult and GetDistinctResult build one value writer per entry.
            var tableMetadata = TypeInformation.GetSbdfTableMetadata(parametrizedQuery, columnSchemaTypes);
            // The writer is acquired before the strategy is chosen; every strategy writes into
            // this one writer.
            var writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);

            // Identifies the Salesforce user and instance for the query tracker. KnownKeyLookup
            // maps the tracker's generic keys onto these entries.
            var dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
            {
                ["Username"] = this.urls?.Username,
                ["FullName"] = this.urls?.FullName,
                ["InstanceName"] = this.urls?.InstanceName,
            });

            var knownKeyLookup = new ReadOnlyAttributes(new Dictionary<string, string>
            {
                ["DatabaseUser"] = "Username",
                ["Database"] = "InstanceName",
            });

            var queryExecutionInfo = new MutableQueryExecutionInfo
            {
                QueryString = transformedQuery.ToString(),
                QueryParameters = null,
                DataSourceType = SalesforceAdapterFactory.TypeIdSingleton,
                DataSourceInfo = dataSourceInfo,
                KnownKeyLookup = knownKeyLookup,
                LogContext = new ReadOnlyAttributes(logContext),
            }.AsImmutable();

            // Report detection works only when FROM is a single table, so a joined query is never
            // treated as a report.
            var tableReference = query.FromClause.TableReference as SqlTableNameReference;
            var isCustomReport = false;
            var isStandardReport = false;
            if (tableReference != null)
            {
                var table = schema.DataSchema.Tables[tableReference.TableName.Name];
                isCustomReport = table.Attributes.ContainsKey(IsCustomReportAttributeName);
                isStandardReport = table.Attributes.ContainsKey(IsStandardReportAttributeName);
            }

            // Bulk is chosen up front only for joined queries with no detected relation type that
            // are neither reports nor DISTINCT.
            var useBulk = containsJoins && relationTypeInQuery == SalesforceRelationType.None && !isCustomReport && !isStandardReport && !query.SelectClause.Distinct;

            var url = SalesforceQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema, this.urls, useBulk, relationTypeInQuery);
            SalesforceAdapterConnection.Logger.DebugFormat("Query after formatting '{0}'", url);
            SalesforceAdapterConnection.Logger.DebugFormat("Use BULK for tables: {0}", useBulk);
            SalesforceAdapterConnection.Logger.DebugFormat("URL length: {0}", url.Length);
            // Example: a formatted URL of 12000 characters switches to bulk even for a single
            // table. The report and DISTINCT branches below still take priority.
            if (url.Length > RestQueryMaxLength)
            {
                useBulk = true;
                SalesforceAdapterConnection.Logger.Debug("Switching to BULK.");
            }
            
            return this.nativeQueryTrackerService.ExecuteQuery(queryExecutionInfo, executionDiagnostics =>
                {
                    return CancellationHelper.Execute(
                        cancellationToken,
                        () =>
                            {
                                // Branch order matters: reports first, then DISTINCT, then bulk,
                                // then paged REST starting with MinBatchSize.
                                if (isCustomReport)
                                {
                                    SalesforceAdapterConnection.Logger.Debug("Getting data for custom report.");
                                    return this.GetProcedureResult(url, writer, tableMetadata, executionDiagnostics, cancellationToken);
                                }

                                if (isStandardReport)
                                {
                                    SalesforceAdapterConnection.Logger.Debug("Getting data for standard report.");
                                    return this.GetProcedureResult(url, writer, tableMetadata, executionDiagnostics, cancellationToken);
                                }

                                if (query.SelectClause.Distinct)
                                {
                                    SalesforceAdapterConnection.Logger.Debug("Getting data for distinct result query.");
                                    return this.GetDistinctResult(url, writer, tableMetadata, columnSchemaTypes, null, query, schema, true, executionDiagnostics, relationTypeInQuery, queryColumns, subqueryColumns, cancellationToken);
                                }

                                if (useBulk)
                                {
                                    SalesforceAdapterConnection.Logger.Debug("Getting data by BULK.");
                                    return this.GetByBulk(writer, tableMetadata, transformedQuery, schema, executionDiagnostics, relationTypeInQuery, cancellationToken);
                                }

                                SalesforceAdapterConnection.Logger.Debug("Getting data for table.");
                                return this.GetResult(url, writer, tableMetadata, columnSchemaTypes, null, SalesforceAdapterConnection.MinBatchSize, transformedQuery, schema, true, executionDiagnostics, relationTypeInQuery, queryColumns, subqueryColumns, cancellationToken);
                            });
                },
                cancellationToken);
        }

        /// <summary>
        /// Lists queryable objects from the sobjects endpoint, skipping those in TablesToExclude.
        /// Each becomes a table# identifier in the tables group, with the object name kept as
        /// SalesforceObjectName. Objects kept off bulk get SupportsRelations set to False. Failure
        /// is thrown as DataAdapterMethodException for GetTablesCore to catch.
        /// </summary>
        private void GetCoreTables(List<TableIdentifier> builder, CancellationToken cancellationToken)
        {
            var url = this.urls.Tables();
            SalesforceAdapterConnection.Logger.DebugFormat("Get list of tables: '{0}'.", url);
            var result = this.ExecuteWebRequest(
                url,
                stream =>
                    {
                        // The reader is left to the response, which ExecuteWebRequest disposes
                        // once this lambda returns.
                        var allTables = Deserialize<SalesforceObject>(new StreamReader(stream));
                        foreach (var table in allTables.SObjects)
                        {
                            if (!TablesToExclude.Contains(table.Name) && table.Queryable)
                            {
                                var name = table.Name;
                                var attributes = new Dictionary<string, string>
                                                            {
                                                               { IsCustomObjectAttributeName, table.Custom.ToString(CultureInfo.InvariantCulture) },
                                                               { "SupportsRelations", TablesExcludedFromBulk.Contains(name) ? bool.FalseString : bool.TrueString },
                                                               { SalesforceObjectNameAttributeName, name },
                                                            };
                                var tableIdentifier = new TableIdentifier("table#" + name, name, Resources.GroupTables, attributes);
                                builder.Add(tableIdentifier);
                            }
                        }

                        return null;
                    },
                cancellationToken);
            if (result != null)
            {
                throw new DataAdapterMethodException(result);
            }
        }

        /// <summary>
        /// Parses the report list XML. Reports with an id element become custom reports in the
        /// procedures group and are queried by id; reports without one become standard reports
        /// reached through their URL. Both kinds share one case-insensitive name set, so a custom
        /// report and a standard report with the same name still get distinct names.
        /// </summary>
        private void GetCoreReports(List<TableIdentifier> builder, CancellationToken cancellationToken)
        {
            var url = this.urls.Reports();
            SalesforceAdapterConnection.Logger.DebugFormat("Get list of reports: '{0}'.", url);
            var result = this.ExecuteWebRequest(
                url,
                stream =>
                    {
                        var document = XDocument.Load(stream);

                        // Get result
                        var result = document.Element("result");
                        
                        Robustness.Validate(result != null, "Invalid response. There should be a 'result' element.");

                        var reports = result.Elements("report");
                        var existingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        foreach (var report in reports)
                        {
                            var reportId = (string)report.Element("id");
                            TableIdentifier tableIdentifier;
                            if (reportId != null)
                            {
                                // Go to table of reports to add a custom report
                                var reportName = (string)report.Attribute("name");
                                reportName = NameString.CreateUniqueName(reportName, existingNames);
                                existingNames.Add(reportName);

                                var attributes = new Dictionary<string, string>
                                                            {
                                                                           { IsCustomReportAttributeName, bool.TrueString },
                                                                           { "SupportsRelations", bool.FalseString },
                                                                           { "SupportsOnDemand", bool.FalseString },
                                                                           { "SupportsCustomRelations", bool.FalseString },
                                                                           { SalesforceObjectNameAttributeName, reportId },
                                                                           { IsProcedureAttributeName, bool.TrueString }
                                                                       };
                                tableIdentifier = new TableIdentifier("procedure#" + reportName, reportName, Resources.GroupProcedures, attributes);
                            }
                            else
                            {
                                // Go to salesforcetables to get a standard report
                                var category = (string)report.Attribute("foldername");
                                var reportName = (string)report.Attribute("name");
                                var reportUrl = (string)report.Element("url");
                                if (new[] { "paramform=yes", "edit=yes" }.Any(paramOption => reportUrl.Contains(paramOption)))
                                {
                                    // Only add reports where filter option is hidden
                                    SalesforceAdapterConnection.Logger.DebugFormat("Unsupported report: '{0}' in folder: {1}.", reportName, category);
                                    continue;
                                }

                                reportName = NameString.CreateUniqueName(reportName, existingNames);
                                existingNames.Add(reportName);
                                var attributes = new Dictionary<string, string>
                                {
                                    { ReportUrlAttributeName, reportUrl },
                                    { IsStandardReportAttributeName, bool.TrueString },
                                    { "SupportsRelations", bool.FalseString },
                                    { "SupportsOnDemand", bool.FalseString },
                                    { "SupportsCustomRelations", bool.FalseString },
                                    { IsProcedureAttributeName, bool.TrueString },
                                    { SalesforceObjectNameAttributeName, reportName }
                                };

                                tableIdentifier = new TableIdentifier("procedure#" + reportName, reportName, Resources.GroupStandardReports, attributes);
                            }

                            builder.Add(tableIdentifier);
                        }

                        return null;
                    },
                cancellationToken);
            if (result != null)
            {
                throw new DataAdapterMethodException(result);
            }
        }

        /// <summary>
        /// Guesses column names and types from the report's CSV body. Numbers and dates are read in
        /// the user locale returned at login, and rows need at least two fields. Every column is
        /// marked as not supporting on-demand filtering.
        /// </summary>
        private void GetSchemaCoreStandardReport(Stream stream, MutableDataTableSchema table)
        {
            var settings = SalesforceAdapterConnection.CreateSettings();
            settings.MinimumFieldCount = 2;
            settings.MapDataOnColumnNames = true;
            settings.CultureName = this.urls.UserLocale;

            var schema = this.textDataReader.GuessSchema(stream, settings.Build());
            foreach (var column in schema)
            {
                var colProps = table.AddColumn(column.Name, column.ValueType);
                colProps.Attributes["SupportsDataOnDemandFilter"] = bool.FalseString;
            }
        }

        /// <summary>
        /// Reads a REST query page by page. The first page uses the caller's batch size and gzip.
        /// Each nextRecordsUrl is followed recursively with MaxBatchSize, reusing the value writers
        /// built on the first page, and row counts add up in the diagnostics. A large first result
        /// can move the whole read to the Bulk API.
        /// </summary>
        private DataAdapterMethodError GetResult(
            string url,
            SbdfTableWriter writer,
            StdfTableMetadata tableMetadata,
            List<Type> columnSchemaTypes,
            List<Action<object>> valueWriters,
            int batchSize,
            SqlQuery transformedQuery,
            AdapterDataSchema schema,
            bool firstIteration,
            NativeQueryExecutionDiagnostics executionDiagnostics,
            SalesforceRelationType relationType,
            IList<string> queryColumns,
            IList<string> subqueryColumns,
            CancellationToken cancellationToken)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webRequest.Headers.Add("Authorization", "Bearer " + this.urls.SessionId);
            webRequest.Headers.Add("Sforce-Query-Options", "batchSize=" + batchSize);
            webRequest.Accept = "text/xml";
            webRequest.Method = "GET";

            if (firstIteration)
            {
                // Only the first request asks for gzip decompression; later pages are requested
                // without it.
                webRequest.AutomaticDecompression = DecompressionMethods.GZip;
            }

            return ExecuteWebRequest(webRequest, stream =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The whole page is parsed into a JObject before any row is written.
                JObject responseTree;
                using (var jsonTextReader = new JsonTextReader(new StreamReader(stream)))
                {
                    responseTree = (JObject)JToken.ReadFrom(jsonTextReader);
                }

                // totalSize counts the whole result, not only this page.
                var totalSize = Convert.ToInt32(responseTree["totalSize"], CultureInfo.InvariantCulture);
                var columnCount = tableMetadata.Columns.Count;

                if (totalSize == 0)
                {
                    SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "No query result.");
                }

                if (valueWriters == null)
                {
                    valueWriters = new List<Action<object>>(columnCount);

                    for (var i = 0; i < columnCount; i++)
                    {
                        var schemaColumnType = columnSchemaTypes[i];
                        // Both type arguments come from the same list, so only the branches of
                        // CreateValueWriter where the two types are equal can be taken.
                        var runtimeColumnType = columnSchemaTypes[i];
                        valueWriters.Add(CreateValueWriter(writer, schemaColumnType, runtimeColumnType));
                    }
                }

                if (firstIteration)
                {
                    var tableName = GetTableNameFromTableReference(transformedQuery.FromClause.TableReference);
                    var tableSchema = schema.DataSchema.Tables[tableName];
                    // Indexing requires the SalesforceObjectName attribute on the FROM table,
                    // which MigrateIfNeeded checks for before queries run.
                    var objectName = tableSchema.Attributes[SalesforceObjectNameAttributeName];

                    // Example: a first page that reports 45000 Account rows with no relation type
                    // returns GetByBulk's result, and none of this page's rows are written.
                    if (totalSize > SalesforceAdapterConnection.BulkApiLimit && !TablesExcludedFromBulk.Contains(objectName) && relationType == SalesforceRelationType.None)
                    {
                        SalesforceAdapterConnection.Logger.DebugFormat("Resultset big enough for Bulk API ({0}).", totalSize.ToString("N0", CultureInfo.InvariantCulture));
                        return this.GetByBulk(writer, tableMetadata, transformedQuery, schema, executionDiagnostics, relationType,  cancellationToken);
                    }
                }

                var records = responseTree["records"];
                var rowCount = 0;

                foreach (var record in records)
                {
                    // WriteResult reads some entries by position through ElementAt, so it relies
                    // on the dictionary's enumeration order.
                    var recordAsObject = record.ToObject<Dictionary<string, object>>();
                    SalesforceAdapterConnection.WriteResult(recordAsObject, writer, valueWriters, queryColumns, subqueryColumns, relationType, cancellationToken);
                    rowCount++;
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // NumberOfColumns is overwritten on each page, while RecordsReturned keeps a
                // running total across pages.
                executionDiagnostics.NumberOfColumns = queryColumns.Count;
                executionDiagnostics.RecordsReturned = executionDiagnostics.RecordsReturned.GetValueOrDefault() + rowCount;

                // The recursion depth grows by one for every further page.
                if (responseTree.ContainsKey("nextRecordsUrl"))
                {
                    var next = responseTree["nextRecordsUrl"];
                    var fullUrl = this.urls.NextRecordUrl(next.ToString());
                    SalesforceAdapterConnection.Logger.DebugFormat("Fetching next result set from {0}", fullUrl);
                    // An error returned by the nested page call is passed on to the caller.
                    var nextResult = this.GetResult(fullUrl, writer, tableMetadata, columnSchemaTypes, valueWriters, SalesforceAdapterConnection.MaxBatchSize, transformedQuery, schema, false, executionDiagnostics, relationType, queryColumns, subqueryColumns, cancellationToken);
                    if (nextResult != null)
                    {
                        return nextResult;
                    }
                }

                writer.Dispose();
                return null;
            },
            cancellationToken);
        }

        /// <summary>
        /// Reads a DISTINCT query in value ranges instead of following nextRecordsUrl. Each request
        /// uses MaxBatchSize. When a response holds exactly that many rows, a new query is built
        /// from the last record so that the next call asks only for greater values. A shorter page
        /// ends the chain.
        /// </summary>
        private DataAdapterMethodError GetDistinctResult(
            string url,
            SbdfTableWriter writer,
            StdfTableMetadata tableMetadata,
            List<Type> columnSchemaTypes,
            List<Action<object>> valueWriters,
            SqlQuery query,
            AdapterDataSchema schema,
            bool firstIteration,
            NativeQueryExecutionDiagnostics executionDiagnostics,
            SalesforceRelationType relationType,
            IList < string > queryColumns,
            IList < string > subqueryColumns,
            CancellationToken cancellationToken)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webRequest.Headers.Add("Authorization", "Bearer " + this.urls.SessionId);
            webRequest.Headers.Add("Sforce-Query-Options", "batchSize=" + MaxBatchSize);
            webRequest.Accept = "text/xml";
            webRequest.Method = "GET";

            if (firstIteration)
            {
                webRequest.AutomaticDecompression = DecompressionMethods.GZip;
            }

            return ExecuteWebRequest(
                webRequest,
                stream =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        JObject responseTree;
                        using (var jsonTextReader = new JsonTextReader(new StreamReader(stream)))
                        {
                            responseTree = (JObject)JToken.ReadFrom(jsonTextReader);
                        }

                        var totalSize = Convert.ToInt32(responseTree["totalSize"], CultureInfo.InvariantCulture);
                        var columnCount = tableMetadata.Columns.Count;

                        if (firstIteration && totalSize == 0)
                        {
                            SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "No query result.");
                        }

                        if (valueWriters == null)
                        {
                            valueWriters = new List<Action<object>>(columnCount);

                            for (var i = 0; i < columnCount; i++)
                            {
                                var schemaColumnType = columnSchemaTypes[i];
                                var runtimeColumnType = columnSchemaTypes[i];
                                valueWriters.Add(CreateValueWriter(writer, schemaColumnType, runtimeColumnType));
                            }
                        }

                        var records = responseTree["records"];
                        var rowCount = 0;
                        // Holds the last record after the loop; CreateQueryForNextResultSet takes
                        // its boundary value from it.
                        var result = new Dictionary<string, object>();

                        foreach (var record in records)
                        {
                            result = record.ToObject<Dictionary<string, object>>();
                            SalesforceAdapterConnection.WriteResult(result, writer, valueWriters, queryColumns, subqueryColumns, relationType, cancellationToken);
                            rowCount++;
                            cancellationToken.ThrowIfCancellationRequested();
                        }

                        executionDiagnostics.NumberOfColumns = queryColumns.Count;
                        executionDiagnostics.RecordsReturned = executionDiagnostics.RecordsReturned.GetValueOrDefault() + rowCount;
                
                        if (rowCount == SalesforceAdapterConnection.MaxBatchSize)
                        {
                            var queryForNextResult = CreateQueryForNextResultSet(query, result, schema);
                            // The next-range query is transformed and formatted again, always for
                            // REST, before the recursive call.
                            var formattedQuery = SalesforceQueryFormatter.FormatQuery(Transform(schema.DataSchema, queryForNextResult, relationType), schema.DataSchema, this.urls, false, relationType);
                            SalesforceAdapterConnection.Logger.DebugFormat("Query after formatting for distinct '{0}'", formattedQuery);
                            var nextResult = this.GetDistinctResult(formattedQuery, writer, tableMetadata, columnSchemaTypes, valueWriters, queryForNextResult, schema, false, executionDiagnostics, relationType,  queryColumns, subqueryColumns, cancellationToken);
                            if (nextResult != null)
                            {
                                return nextResult;
                            }
                        }

                        writer.Dispose();
                        return null;
                    },
                cancellationToken);
        }

        /// <summary>
        /// Reads the query through a Bulk API job. It creates the job, adds the query as one batch,
        /// then polls the batch list and waits on each batch, writing the CSV of each completed
        /// batch to the same writer. The writer is disposed after the last batch and the job is
        /// closed. A failing step returns its error at once, before the job is closed.
        /// </summary>
        private DataAdapterMethodError GetByBulk(
            SbdfTableWriter writer,
            StdfTableMetadata tableMetadata,
            SqlQuery transformedQuery,
            AdapterDataSchema schema,
            NativeQueryExecutionDiagnostics executionDiagnostics,
            SalesforceRelationType relationType,
            CancellationToken cancellationToken)
        {
            // Must be the base table
            var tableName = GetTableNameFromTableReference(transformedQuery.FromClause.TableReference);
            var tableSchema = schema.DataSchema.Tables[tableName];
            tableSchema.Attributes.TryGetValue(IsCustomObjectAttributeName, out var isCustomObject);
            var objectName = tableSchema.Attributes[SalesforceObjectNameAttributeName];

            // CreateJob stores the new job id on urls before AddBatch and the batch calls run.
            // Custom objects and objects in TablesThatSupportPKChunking get PK chunking, which can
            // split the work into several batches.
            var result = this.CreateJob(objectName, isCustomObject == bool.TrueString, cancellationToken);
            if (result != null)
            {
                return result;
            }
            
            var formattedQuery = SalesforceQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema, this.urls, true, relationType);
            SalesforceAdapterConnection.Logger.DebugFormat("Query after formatting for BULK '{0}'", formattedQuery);
            result = this.AddBatch(formattedQuery, cancellationToken);
            if (result != null)
            {
                return result;
            }

            var checkedBatchIds = new HashSet<string>();

            result = this.GetBatchIds(out var batchIds, cancellationToken);
            if (result != null)
            {
                return result;
            }

            // Each pass waits on the listed batches one after another, in set order.
            while (batchIds.Any())
            {
                foreach (var batchId in batchIds)
                {
                    result = this.WaitForBatchCompletion(batchId, formattedQuery, cancellationToken, out var resultAvailable);
                    if (result != null)
                    {
                        return result;
                    }

                    // Batches that end as NotProcessed are marked as checked without any result
                    // being read.
                    if (resultAvailable)
                    {
                        result = this.RetrieveResultId(batchId, cancellationToken, out var resultId);
                        if (result != null)
                        {
                            return result;
                        }

                        result = this.RetrieveResult(batchId, resultId, writer, tableMetadata, executionDiagnostics, cancellationToken);
                        if (result != null)
                        {
                            return result;
                        }
                    }

                    checkedBatchIds.Add(batchId);
                }

                result = this.GetBatchIds(out batchIds, cancellationToken);
                if (result != null)
                {
                    return result;
                }

                // SymmetricExceptWith keeps ids found in exactly one of the two sets, so a listed
                // id that was already processed drops out of the next pass.
                batchIds.SymmetricExceptWith(checkedBatchIds);
            }

            // The writer is disposed before the job is closed, so a CloseJob error is returned
            // after all rows have already been written.
            writer.Dispose();
            return this.CloseJob(cancellationToken);
        }

        /// <summary>
        /// Downloads a report's CSV with the session cookie and streams it into the writer in the
        /// user locale. The URL is the one the formatter built for the report table.
        /// </summary>
        private DataAdapterMethodError GetProcedureResult(string url, SbdfTableWriter writer, StdfTableMetadata tableMetadata, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
        {
            return this.ExecuteWebRequest(
                url,
                true,
                stream =>
                    {
                        var settings = SalesforceAdapterConnection.CreateSettings();
                        settings.MinimumFieldCount = 2;
                        // Rows must have at least two fields, and columns are mapped by name as
                        // set in CreateSettings.
                        settings.CultureName = this.urls.UserLocale;

                        var result = this.textDataReader.ReadData(stream, settings.Build(), tableMetadata, writer, cancellationToken);

                        cancellationToken.ThrowIfCancellationRequested();

                        executionDiagnostics.NumberOfColumns = tableMetadata.Columns?.Count;
                        executionDiagnostics.RecordsReturned = executionDiagnostics.RecordsReturned.GetValueOrDefault() + result.RowCount;

                        writer.Dispose();
                        return null;
                    },
                cancellationToken);
        }
        
        /// <summary>
        /// addCookie chooses cookie authentication instead of the Authorization header. Callers in
        /// this class pass true for report data, standard report schemas and bulk result downloads.
        /// </summary>
        private DataAdapterMethodError ExecuteWebRequest(string url, bool addCookie, Func<Stream, DataAdapterMethodError> action, CancellationToken cancellationToken)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webRequest.Method = "GET";
            if (addCookie)
            {
                webRequest.CookieContainer = new CookieContainer();
                var cookie = this.urls.SalesforceCookie();
                webRequest.CookieContainer.Add(cookie);
            }
            else
            {
                webRequest.Headers.Add("Authorization", "Bearer " + this.urls.SessionId);
            }

            return SalesforceAdapterConnection.ExecuteWebRequest(webRequest, action, cancellationToken);
        }

        /// <summary>
        /// Always authenticates with the bearer session id; used for the object and report
        /// listings.
        /// </summary>
        private DataAdapterMethodError ExecuteWebRequest(string url, Func<Stream, DataAdapterMethodError> action, CancellationToken cancellationToken)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webRequest.Headers.Add("Authorization", "Bearer " + this.urls.SessionId);
            webRequest.Method = "GET";

            return SalesforceAdapterConnection.ExecuteWebRequest(webRequest, action, cancellationToken);
        }

        /// <summary>
        /// Treats the schema as old when any table lacks SalesforceObjectName, and then rebuilds it
        /// with AutoMigrateSchema; otherwise the schema is returned unchanged. The migration notice
        /// is shown only when AddNotifiedId returns true for this adapter id.
        /// </summary>
        private DataAdapterMethodError MigrateIfNeeded(AdapterDataSchema originalSchema, CancellationToken cancellationToken, out AdapterDataSchema verifiedSchema)
        {
            verifiedSchema = originalSchema;

            var oldSchema = false;
            foreach (var table in originalSchema.DataSchema.Tables)
            {
                if (!table.Attributes.ContainsKey(SalesforceObjectNameAttributeName))
                {
                    oldSchema = true;
                    break;
                }
            }

            if (oldSchema)
            {
                SalesforceAdapterConnection.Logger.Info("Try to migrate from old connector version.");

                var sw = Stopwatch.StartNew();
                var result = this.AutoMigrateSchema(originalSchema, cancellationToken, out verifiedSchema);
                if (result != null)
                {
                    return result;
                }

                if (this.notificationService != null && this.notificationStateService != null && this.notificationStateService.AddNotifiedId(this.adapterIdentifier))
                {
                    var title = Resources.MigrationNotificationTitle;
                    var message = Resources.MigrationNotificationMessage;
                    var details = Resources.MigrationNotificationDetails;
                    this.notificationService.AddInformationNotification(title, message, details);
                }

                SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "Migration completed in {0} ms.", sw.ElapsedMilliseconds);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds an old schema from current metadata. It lists all tables, keeps those whose
        /// names appear in the old schema, fetches their relations, adds the related tables these
        /// need and copies the old column lists onto the new identifiers. Old custom relations with
        /// the fixed name prefix whose right table is kept are copied too, with fresh column
        /// objects. Exceptions thrown while rebuilding become connection errors.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Reliability",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Temporary till 3.0 is released")]
        private DataAdapterMethodError AutoMigrateSchema(AdapterDataSchema oldSchema, CancellationToken cancellationToken, out AdapterDataSchema newSchema)
        {
            newSchema = null;

            // Get all tables
            var result = GetTablesCore(cancellationToken, out var tables);
            // ToDictionary throws on duplicate keys, so the names returned by GetTablesCore must
            // be unique.
            var allTables = tables.ToDictionary(t => t.Name, t => t);

            if (result != null)
            {
                return result;
            }

            // Select the old tables
            var oldTableNames = new HashSet<string>(oldSchema.DataSchema.Tables.Select(t => t.Name));

            var tablesToGet = (from t in allTables
                               where oldTableNames.Contains(t.Key)
                               select t.Value).ToList();

            // Select the old relations
            var oldRelations = from r in oldSchema.DataSchema.Relations
                               where r.Name.StartsWith("EltenoCustomRelation_FK_", StringComparison.InvariantCulture) && oldTableNames.Contains(r.RightTable.Name)
                               select r;

            // Get all relations
            IReadOnlyList<DataRelationSchema> relations;
            result = GetTableRelationsCore(cancellationToken, tablesToGet, true, out relations);
            if (result != null)
            {
                return result;
            }

            try
            {
                // Add tables that relations requires
                foreach (var relation in relations)
                {
                    // Only relations whose left table is in the old schema are kept, both here and
                    // where relations are added below.
                    if (oldTableNames.Contains(relation.LeftTable.Name))
                    {
                        var foreignKeyTable = allTables.FirstOrDefault(t => t.Key == relation.LeftTable.Name);
                        var table = foreignKeyTable.Value;
                        if (!tablesToGet.Contains(table))
                        {
                            tablesToGet.Add(table);
                        }
                    }
                }

                var schema = new MutableDataSchema();

                // Add all tables which holds old tables and old relations
                foreach (var table in tablesToGet)
                {
                    var mutableTable = schema.AddTable(table.Name, table.DisplayName);
                    foreach (var attribute in table.Attributes)
                    {
                        mutableTable.Attributes.Add(attribute);
                    }

                    // FirstOrDefault finds the old table with the same name. Every table in
                    // tablesToGet comes from a name in the old schema.
                    foreach (var column in oldSchema.DataSchema.Tables.FirstOrDefault(t => t.Name == table.Name).Columns)
                    {
                        mutableTable.AddColumn(column.Name, column.ValueType);
                    }
                }

                foreach (var oldRelation in oldRelations)
                {
                    // Old relations keep their name, join type, attributes and table objects, but
                    // get new column objects for their pairs.
                    var mutableRelation = schema.AddRelation(oldRelation.Name, oldRelation.JoinType, oldRelation.LeftTable.AsMutable(), oldRelation.RightTable.AsMutable());
                    foreach (var keyValuePair in oldRelation.Attributes)
                    {
                        mutableRelation.Attributes.Add(keyValuePair);
                    }

                    foreach (var columnPair in oldRelation.ColumnPairs)
                    {
                        var matchingPair = new MutableDataColumnSchema(columnPair.Item1.Name, columnPair.Item1.ValueType);
                        foreach (var item in columnPair.Item1.Attributes)
                        {
                            matchingPair.Attributes.Add(item.Key, item.Value);
                        }

                        var otherColumn = new MutableDataColumnSchema(columnPair.Item2.Name, columnPair.Item2.ValueType);
                        foreach (var item in columnPair.Item2.Attributes)
                        {
                            otherColumn.Attributes.Add(item.Key, item.Value);
                        }

                        mutableRelation.AddColumnPair(matchingPair, otherColumn);
                    }
                }

                // Add relations to tables which the old schema holds
                foreach (var relation in relations)
                {
                    // We know this is a foreign relation and where left side points to the old schema.
                    if (oldTableNames.Contains(relation.LeftTable.Name))
                    {
                        var mutableRelation = schema.AddRelation(relation.Name, relation.JoinType, relation.LeftTable.AsMutable(), relation.RightTable.AsMutable());
                        foreach (var keyValuePair in relation.Attributes)
                        {
                            mutableRelation.Attributes.Add(keyValuePair);
                        }

                        foreach (var columnPair in relation.ColumnPairs)
                        {
                            var matchingPair = new MutableDataColumnSchema(columnPair.Item1.Name, columnPair.Item1.ValueType);
                            foreach (var item in columnPair.Item1.Attributes)
                            {
                                matchingPair.Attributes.Add(item.Key, item.Value);
                            }
                            
                            var otherColumn = new MutableDataColumnSchema(columnPair.Item2.Name, columnPair.Item2.ValueType);
                            foreach (var item in columnPair.Item2.Attributes)
                            {
                                otherColumn.Attributes.Add(item.Key, item.Value);
                            }

                            mutableRelation.AddColumnPair(matchingPair, otherColumn);
                        }
                    }
                }

                newSchema = new AdapterDataSchema(schema.AsImmutable(), oldSchema.AdapterSchemaInfo);
                return null;
            }
            catch (Exception e)
            {
                return DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
            }
        }

        /// <summary>
        /// Gathers foreign keys from the describe metadata of every non-report table into
        /// allForeignKeys, which is the same list that fills as requests succeed. The first failing
        /// request stops the loop and returns its error.
        /// </summary>
        private DataAdapterMethodError GetRelationsForTables(IEnumerable<TableIdentifier> tables, CancellationToken cancellationToken, out List<ForeignKey> allForeignKeys)
        {
            var resultForeignKeys = new List<ForeignKey>();
            allForeignKeys = resultForeignKeys;

            foreach (var selectedTable in tables)
            {
                var isCustomReport = selectedTable.Attributes.ContainsKey(IsCustomReportAttributeName);
                var isStandardReport = selectedTable.Attributes.ContainsKey(IsStandardReportAttributeName);
                if (!isCustomReport && !isStandardReport)
                {
                    var result = CancellationHelper.Execute(
                        cancellationToken,
                        () =>
                            {
                                var schemaUrl = this.urls.SchemaUrl(selectedTable);
                                return this.ExecuteWebRequest(
                                    schemaUrl,
                                    false,
                                    stream =>
                                        {
                                            SalesforceAdapterConnection.Logger.DebugFormat("Get foreign keys for table: '{0}'.", selectedTable.DisplayName);
                                            using (var streamReader = new StreamReader(stream))
                                            {
                                                var foreignTableName = selectedTable.Attributes[SalesforceObjectNameAttributeName];
                                                GetForeignKeys(streamReader, foreignTableName, out var foreignKeys);
                                                resultForeignKeys.AddRange(foreignKeys);
                                            }

                                            return null;
                                        },
                                    cancellationToken);
                            });

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Posts a jobInfo document for a CSV query job in parallel mode on the given object. On an
        /// OK or Created response, the first id element becomes urls.JobId. Any other status leaves
        /// JobId unchanged and still returns null.
        /// </summary>
        private DataAdapterMethodError CreateJob(string returnObjectName, bool isCustomObject, CancellationToken cancellationToken)
        {
            var url = this.urls.CreateJob();
            // HTML-encoding keeps the object name from breaking the XML body.
            var encodedReturnObjectName = WebUtility.HtmlEncode(returnObjectName);
            var sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendLine("<jobInfo");
            sb.AppendLine("xmlns=\"http://www.force.com/2009/06/asyncapi/dataload\">");
            sb.AppendLine("<operation>query</operation>");
            sb.AppendLine("<object>" + encodedReturnObjectName + "</object>");
            sb.AppendLine("<concurrencyMode>Parallel</concurrencyMode>");
            sb.AppendLine("<contentType>CSV</contentType>");
            sb.AppendLine("</jobInfo>");
            var bytes = Encoding.ASCII.GetBytes(sb.ToString());

            var webRequest = this.CreateBulkPostRequest(url, bytes.Length);
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";

            // PK chunking is requested with ChunkSize for custom objects and for names in
            // TablesThatSupportPKChunking.
            if (isCustomObject || SalesforceAdapterConnection.TablesThatSupportPKChunking.Contains(returnObjectName))
            {
                webRequest.Headers.Add("Sforce-Enable-PKChunking", "chunkSize=" + SalesforceAdapterConnection.ChunkSize);
            }

            return SalesforceAdapterConnection.ExecuteWebRequest(
                webRequest,
                () => { SalesforceAdapterConnection.CreateBulkRequestStream(webRequest, bytes); },
                stream =>
                    {
                        var response = (HttpWebResponse)webRequest.GetResponse();

                        if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                        {
                            var responseXml = XDocument.Load(response.GetResponseStream());
                            var tokens = responseXml.Descendants().Where(r => r.Name.LocalName == "id").Select(r => r.Value);
                            this.urls.JobId = tokens.FirstOrDefault();
                            SalesforceAdapterConnection.Logger.DebugFormat("Bulk job created with id: {0}", this.urls.JobId);
                        }

                        return null;
                    },
                cancellationToken);
        }

        /// <summary>
        /// Posts the formatted SOQL text as the job's only batch. The response body is ignored, so
        /// only transport or HTTP failures are reported.
        /// </summary>
        private DataAdapterMethodError AddBatch(string formattedQuery, CancellationToken cancellationToken)
        {
            var url = this.urls.AddBatch();

            var bytes = Encoding.ASCII.GetBytes(formattedQuery);
            SalesforceAdapterConnection.Logger.DebugFormat("Add batch to job id: {0}", this.urls.JobId);

            var webRequest = this.CreateBulkPostRequest(url, bytes.Length);

            return SalesforceAdapterConnection.ExecuteWebRequest(webRequest, () => SalesforceAdapterConnection.CreateBulkRequestStream(webRequest, bytes), rd => null, cancellationToken);
        }

        /// <summary>
        /// Lists the job's batches and returns their ids as a set. On failure the set is empty and
        /// the error is returned.
        /// </summary>
        private DataAdapterMethodError GetBatchIds(out HashSet<string> batchIds, CancellationToken cancellationToken)
        {
            var url = this.urls.GetBatchIds();

            var webRequest = this.CreateBulkGetRequest(url);

            IEnumerable<string> results = null;
            SalesforceAdapterConnection.Logger.DebugFormat("Get batchids for job id: {0}", this.urls.JobId);
            var result = SalesforceAdapterConnection.ExecuteWebRequest(
                webRequest,
                null,
                stream =>
                    {
                        // Read result
                        var resultXml = XDocument.Load(stream);
                        // Evaluated lazily when the HashSet below is built, after the document has
                        // been fully loaded.
                        results = resultXml.Descendants().Where(r => r.Name.LocalName == "id").Select(r => r.Value);
                        return null;
                    },
                cancellationToken);

            batchIds = new HashSet<string>(results ?? Enumerable.Empty<string>());
            return result;
        }

        /// <summary>
        /// Polls the batch state until it is final, sleeping one second longer before each check: 0
        /// s before the first, then 1 s, 2 s and so on, so the fifth check comes about 10 s after
        /// the start. resultAvailable is true only for Completed. NotProcessed ends polling with no
        /// result and no error. Cancellation takes effect through the request that each check
        /// makes.
        /// </summary>
        private DataAdapterMethodError WaitForBatchCompletion(string batchId, string formattedQuery, CancellationToken cancellationToken, out bool resultAvailable)
        {
            var iteration = 0;
            var keepPolling = true;
            var foundResult = false;
            DataAdapterMethodError result = null;
            while (keepPolling)
            {
                // Sleep secs between the checks
                Thread.Sleep(iteration * 1000);
                iteration++;

                result = this.CheckBatchState(batchId, formattedQuery, cancellationToken, out var batchStatus);
                // Queued and InProgress keep the loop polling.
                if (batchStatus == BatchStatus.Completed || batchStatus == BatchStatus.Failed || batchStatus == BatchStatus.NotProcessed || batchStatus == BatchStatus.Unknown)
                {
                    keepPolling = false;
                    if (batchStatus == BatchStatus.Completed)
                    {
                        foundResult = true;
                    }
                }
            }

            resultAvailable = foundResult;
            return result;
        }

        /// <summary>
        /// Reads the batch state and its message. A state that is missing or not a BatchStatus name
        /// becomes Unknown. Failed and Unknown are returned as an unsupported-query error carrying
        /// the state message and the query. A failed request also leaves the status Unknown, so
        /// this error replaces the request error.
        /// </summary>
        private DataAdapterMethodError CheckBatchState(string batchId, string formattedQuery, CancellationToken cancellationToken, out BatchStatus batchStatus)
        {
            var url = this.urls.CheckBatchState(batchId);

            var resultBatchStatus = BatchStatus.Unknown;
            var resultMessage = string.Empty;
            var result = SalesforceAdapterConnection.ExecuteWebRequest(
                this.CreateBulkGetRequest(url),
                null,
                stream =>
                    {
                        var responseXml = XDocument.Load(stream);
                        var stateTokens = responseXml.Descendants().Where(r => r.Name.LocalName == "state").Select(r => r.Value);
                        var state = stateTokens.FirstOrDefault();

                        if (!Enum.TryParse(state, true, out resultBatchStatus))
                        {
                            resultBatchStatus = BatchStatus.Unknown;
                        }

                        var stateMessages = responseXml.Descendants().Where(r => r.Name.LocalName == "stateMessage").Select(r => r.Value);
                        resultMessage = stateMessages.FirstOrDefault();

                        SalesforceAdapterConnection.Logger.DebugFormat("Status for batchid {0}: {1} - {2}", batchId, state, resultMessage);
                        return null;
                    },
                cancellationToken);

            batchStatus = resultBatchStatus;
            return batchStatus == BatchStatus.Failed || batchStatus == BatchStatus.Unknown ? DataAdapterMethodError.CreateUnsupportedExternalQueryError(resultMessage, formattedQuery) : result;
        }

        /// <summary>
        /// Looks up a completed batch's result id with the session cookie. Only the first result
        /// element in the response is taken.
        /// </summary>
        private DataAdapterMethodError RetrieveResultId(string batchId, CancellationToken cancellationToken, out string resultId)
        {
            var url = this.urls.RetrieveResultId(batchId);

            var tmpResultId = string.Empty;
            SalesforceAdapterConnection.Logger.DebugFormat("Get result id for batch: {0}", batchId);
            var result = this.ExecuteWebRequest(
                url,
                true,
                stream =>
                    {
                        var responseXml = XDocument.Load(stream);
                        var resultTokens = responseXml.Descendants().Where(r => r.Name.LocalName == "result").Select(r => r.Value);
                        tmpResultId = resultTokens.FirstOrDefault();
                        return null;
                    },
                cancellationToken);

            if (result != null)
            {
                resultId = null;
                return result;
            }

            resultId = tmpResultId;
            return null;
        }

        /// <summary>
        /// Streams one batch's CSV into the shared writer with en-US parsing, and adds its row
        /// count to the diagnostics. The writer stays open because GetByBulk writes further batches
        /// into it.
        /// </summary>
        private DataAdapterMethodError RetrieveResult(string batchId, string resultId, SbdfTableWriter writer, StdfTableMetadata tableMetadata, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
        {
            var url = this.urls.RetrieveResult(batchId, resultId);
            SalesforceAdapterConnection.Logger.DebugFormat("Get result for batchid: {0} (resultid: {1})", batchId, resultId);
            return this.ExecuteWebRequest(
                url,
                true,
                stream =>
                    {
                        var settings = SalesforceAdapterConnection.CreateSettings();
                        settings.CultureName = "en-US";
                        // Columns are mapped by position, so the batch CSV's column order must
                        // match the table metadata.
                        settings.MapDataOnColumnNames = false;
                        var result = this.textDataReader.ReadData(stream, settings.Build(), tableMetadata, writer, cancellationToken);
                        executionDiagnostics.NumberOfColumns = tableMetadata.Columns?.Count;
                        executionDiagnostics.RecordsReturned = executionDiagnostics.RecordsReturned.GetValueOrDefault() + result.RowCount;
                        return null;
                    },
                cancellationToken);
        }

        /// <summary>
        /// Posts a Closed state for the job whose id is stored on urls. The response body is
        /// ignored.
        /// </summary>
        private DataAdapterMethodError CloseJob(CancellationToken cancellationToken)
        {
            var url = this.urls.CloseJob();

            SalesforceAdapterConnection.Logger.DebugFormat("Close job id: {0}", this.urls.JobId);
            var sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendLine("<result-list xmlns=\"http://www.force.com/2009/06/asyncapi/dataload\">");
            sb.AppendLine("<state>Closed</state>");
            sb.AppendLine("</result-list>");

            var bytes = Encoding.ASCII.GetBytes(sb.ToString());

            var webRequest = this.CreateBulkPostRequest(url, bytes.Length);

            return SalesforceAdapterConnection.ExecuteWebRequest(webRequest, () => SalesforceAdapterConnection.CreateBulkRequestStream(webRequest, bytes), stream => null, cancellationToken);
        }

        /// <summary>
        /// Bulk endpoints authenticate with the X-SFDC-Session header instead of a bearer token.
        /// The content length must be set before the body is written.
        /// </summary>
        private HttpWebRequest CreateBulkPostRequest(string url, long contentLength)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webRequest.Headers.Add("X-SFDC-Session", this.urls.SessionId);
            webRequest.Accept = "application/xml";
            webRequest.ContentLength = contentLength;
            webRequest.Method = "POST";
            return webRequest;
        }

        /// <summary>
        /// Bulk status and list responses are requested with gzip decompression.
        /// </summary>
        private HttpWebRequest CreateBulkGetRequest(string url)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webRequest.Headers.Add("X-SFDC-Session", this.urls.SessionId);
            webRequest.Accept = "application/xml";
            webRequest.AutomaticDecompression = DecompressionMethods.GZip;
            webRequest.Method = "GET";
            return webRequest;
        }

        /// <summary>
        /// Fetches the describe document of each object, named by display name, and tags the parsed
        /// child relationships and fields with that name. It stops at the first failing object and
        /// returns the relationships read so far together with the error.
        /// </summary>
        private DataAdapterMethodError GetTableRelations(HashSet<string> tables, CancellationToken cancellationToken, out List<SalesforceChildRelationships> salesforceRelationships)
        {
            var relationships = new List<SalesforceChildRelationships>();
            foreach (var tableDisplayName in tables)
            {
                SalesforceAdapterConnection.Logger.DebugFormat("Get relations for: '{0}'.", tableDisplayName);
                var result = CancellationHelper.Execute(
                    cancellationToken,
                    () =>
                        {
                            var url = this.urls.TableSchema(tableDisplayName);
                            return this.ExecuteWebRequest(
                                url,
                                false,
                                stream =>
                                    {
                                        using (var streamReader = new StreamReader(stream))
                                        {
                                            var tableRelationships = Deserialize<SalesforceChildRelationships>(streamReader);
                                            tableRelationships.SalesforceTableName = tableDisplayName;
                                            relationships.Add(tableRelationships);
                                        }

                                        return null;
                                    },
                                cancellationToken);
                        });

                if (result != null)
                {
                    salesforceRelationships = relationships;
                    return result;
                }
            }

            salesforceRelationships = relationships;
            return null;
        }
        
        /// <summary>
        /// Regenerates relations among the schema's tables from Salesforce metadata, dropping the
        /// schema's existing relations. A child relationship to another listed object gives a
        /// relation from the child field to the parent's Id. A reference field to a listed object
        /// gives a relation from the referenced Id to that field. Both carry the relationship name
        /// as CustomRelationName.
        /// </summary>
        private DataAdapterMethodError GetCustomRelationAttributes(DataSchema schema, CancellationToken cancellationToken, out DataSchema newSchema)
        {
            var resultSchema = schema;
            var stopWatch = Stopwatch.StartNew();
            var tableNames = new HashSet<string>(schema.Tables.Select(t => t.DisplayName));
            var result = this.GetTableRelations(tableNames, cancellationToken, out var salesRelationships);
            
            if (result != null)
            {
                newSchema = resultSchema;
                return result;
            }

            stopWatch.Stop();
            SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "Relations fetched in {0} ms.", stopWatch.ElapsedMilliseconds);

            stopWatch.Restart();

            // It is important to generate new schema to avoid 'Column is already connected to a table.' error
            var filledSchema = new MutableDataSchema();

            // Add all tables
            foreach (var table in schema.Tables)
            {
                filledSchema.Tables.Add(table.AsMutable());
            }

            foreach (var salesforceChildRelationship in salesRelationships)
            {
                var table = salesforceChildRelationship.SalesforceTableName;

                foreach (var childRelation in salesforceChildRelationship.ChildRelationships)
                {
                    // Only relationships whose child object is itself in the schema and that have
                    // a relationship name give a relation; Single requires display names to be
                    // unique.
                    if (tableNames.Contains(childRelation.ChildSObject) && childRelation.RelationshipName != null)
                    {
                        var leftTable = schema.Tables.Single(t => t.DisplayName == childRelation.ChildSObject).AsMutable();
                        var rightTable = schema.Tables.Single(t => t.DisplayName == table).AsMutable();
                        // Example: Account with child Contact through the relationship Contacts
                        // gives Account_Contact_Contacts, pairing Contact's lookup field with
                        // Account.Id.
                        var relationName = table + "_" + childRelation.ChildSObject + "_" + childRelation.RelationshipName;
                        var customRelation = filledSchema.AddRelation(relationName, leftTable, rightTable);
                        customRelation.AddColumnPair(leftTable.Columns[childRelation.Field], rightTable.Columns["Id"]);
                        customRelation.Attributes.Add("CustomRelationName", childRelation.RelationshipName);
                    }
                }

                foreach (var field in salesforceChildRelationship.Fields)
                {
                    if (field.ReferenceTo.Count > 0 && tableNames.Contains(field.ReferenceTo[0]) && field.RelationshipName != null)
                    {
                        var leftTable = schema.Tables.Single(t => t.DisplayName == table).AsMutable();
                        var rightTable = schema.Tables.Single(t => t.DisplayName == field.ReferenceTo[0].ToString()).AsMutable();
                        // Example: Contact's AccountId field referencing Account through the
                        // relationship Account gives Contact_Account_Account, with Account on the
                        // left.
                        var relationName = table + "_" + field.ReferenceTo[0] + "_" + field.RelationshipName;
                        var customRelation = filledSchema.AddRelation(relationName, rightTable, leftTable);
                        customRelation.AddColumnPair(rightTable.Columns["Id"], leftTable.Columns[field.Name]);
                        customRelation.Attributes.Add("CustomRelationName", field.RelationshipName);
                    }
                }
            }

            SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "Dataschema for relation attributes regenerated in {0} ms.", stopWatch.ElapsedMilliseconds);

            resultSchema = filledSchema.AsImmutable();

            newSchema = resultSchema;
            return null;
        }

        /// <summary>
        /// Finds the relations without SalesforceTableName and tries to give each one a
        /// CustomRelationName from metadata. The returned relation type is that of the last match
        /// found. If none of them matches, the rebuilt schema is returned together with a custom
        /// relation error.
        /// </summary>
        private DataAdapterMethodError GetRelationInformationIfNeeded(AdapterDataSchema schema, CancellationToken cancellationToken, out AdapterDataSchema newSchema, out SalesforceRelationType relationType)
        {
            var resultSchema = schema;
            relationType = SalesforceRelationType.None;
            var emptyRelations = new List<string>(schema.DataSchema.Relations.Where(r => !r.Attributes.ContainsKey("SalesforceTableName")).Select(r => r.Name));

            // Relation information is not needed
            if (emptyRelations.Count == 0)
            {
                newSchema = resultSchema;
                return null;
            }

            var stopWatch = Stopwatch.StartNew();
            var tableNames = new HashSet<string>(schema.DataSchema.Tables.Select(t => t.DisplayName));
            var result = this.GetTableRelations(tableNames, cancellationToken, out var salesRelationships);
            if (result != null)
            {
                newSchema = resultSchema;
                return result;
            }

            stopWatch.Stop();
            SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "Relations fetched in {0} ms.", stopWatch.ElapsedMilliseconds);

            stopWatch.Restart();

            // It is important to generate new schema to avoid 'Column is already connected to a table.' error
            var filledSchema = new MutableDataSchema();

            // Add all tables
            foreach (var table in schema.DataSchema.Tables)
            {
                // Relations are rebuilt with new column objects so that attributes can be added to
                // the copies.
                filledSchema.Tables.Add(table.AsMutable());
            }

            // Add all relations
            foreach (var relation in schema.DataSchema.Relations)
            {
                var mutableRelation = filledSchema.AddRelation(relation.Name, relation.JoinType, relation.LeftTable.AsMutable(), relation.RightTable.AsMutable());
                foreach (var keyValuePair in relation.Attributes)
                {
                    mutableRelation.Attributes.Add(keyValuePair);
                }

                foreach (var columnPair in relation.ColumnPairs)
                {
                    var matchingPair = new MutableDataColumnSchema(columnPair.Item1.Name, columnPair.Item1.ValueType);
                    foreach (var item in columnPair.Item1.Attributes)
                    {
                        matchingPair.Attributes.Add(item.Key, item.Value);
                    }

                    var otherColumn = new MutableDataColumnSchema(columnPair.Item2.Name, columnPair.Item2.ValueType);
                    foreach (var item in columnPair.Item2.Attributes)
                    {
                        otherColumn.Attributes.Add(item.Key, item.Value);
                    }

                    mutableRelation.AddColumnPair(matchingPair, otherColumn);
                }
            }

            foreach (var salesforceChildRelationship in salesRelationships)
            {
                var table = salesforceChildRelationship.SalesforceTableName;

                // Identify parent to child relation
                foreach (var childRelation in salesforceChildRelationship.ChildRelationships)
                {
                    if (tableNames.Contains(childRelation.ChildSObject) && childRelation.RelationshipName != null)
                    {
                        foreach (var rtfName in emptyRelations)
                        {
                            // Single assumes relation names are unique. The Attributes.Count check
                            // means that the first matching metadata entry names a relation and
                            // later matches leave it alone.
                            var customRelation = filledSchema.Relations.Single(r => r.Name == rtfName);

                            // In case RTF does not have any attributes and relation is found, add RTF name to attributes
                            if (customRelation.Attributes.Count == 0 && customRelation.RightTable.DisplayName != childRelation.ChildSObject && customRelation.LeftTable.DisplayName == childRelation.ChildSObject && customRelation.RightTable.DisplayName == table)
                            {
                                SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "Identified a parent-to-child relation between '{0}({1})' and '{2}({3})' via '{4}'.", customRelation.RightTable.Name, customRelation.ColumnPairs.FirstOrDefault()?.Item2.Name, customRelation.LeftTable.Name, customRelation.ColumnPairs.FirstOrDefault()?.Item1.Name, childRelation.RelationshipName);
                                customRelation.Attributes.Add("CustomRelationName", childRelation.RelationshipName);
                                relationType = SalesforceRelationType.ParentToChildRelation;
                            }
                        }
                    }
                }

                // Identify child to parent relation
                foreach (var field in salesforceChildRelationship.Fields)
                {
                    if (field.ReferenceTo.Count > 0 && tableNames.Contains(field.ReferenceTo[0]) && field.RelationshipName != null)
                    {
                        foreach (var rtfName in emptyRelations)
                        {
                            var customRelation = filledSchema.Relations.Single(r => r.Name == rtfName);
                            // Self-references are excluded: the referenced object must be neither
                            // the relation's right table nor the described object itself. A match
                            // also needs a column pair whose second column has the field's name.
                            if (customRelation.RightTable.DisplayName != (string)field.ReferenceTo[0] && table != (string)field.ReferenceTo[0])
                            {
                                foreach (var columnPair in customRelation.ColumnPairs)
                                {
                                    // In case RTF does not have any attributes and relation is found, add RTF name to attributes
                                    if (customRelation.Attributes.Count == 0 && columnPair.Item2.Name == field.Name)
                                    {
                                        SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "Identified a child-to-parent relation between '{0}({1})' and '{2}({3})' via '{4}'.", customRelation.RightTable.Name, customRelation.ColumnPairs.FirstOrDefault()?.Item2.Name, customRelation.LeftTable.Name, customRelation.ColumnPairs.FirstOrDefault()?.Item1.Name, field.RelationshipName);
                                        customRelation.Attributes.Add("CustomRelationName", field.RelationshipName);
                                        relationType = SalesforceRelationType.ChildToParentRelation;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            resultSchema = new AdapterDataSchema(filledSchema.AsImmutable(), schema.AdapterSchemaInfo);
            SalesforceAdapterConnection.Logger.DebugFormat(CultureInfo.InvariantCulture, "Dataschema for relations regenerated in {0} ms.", stopWatch.ElapsedMilliseconds);

            // emptyRelations is never empty at this point, so finding no match at all fails the
            // query.
            if (relationType == SalesforceRelationType.None && emptyRelations.Count > 0)
            {
                newSchema = resultSchema;
                return DataAdapterMethodError.CreateKnownRuntimeError(Resources.CustomRelationError);
            }

            newSchema = resultSchema;
            return null;
        }

        /// <summary>
        /// Describes one lookup field: the referencing object and column on one side, and the
        /// referenced object, always on its Id column, on the other. Both table names get the
        /// table# prefix so they equal the identifiers that GetCoreTables creates.
        /// </summary>
        private class ForeignKey
        {
            public ForeignKey(string foreignTableDisplayName, string foreignColumnName, string relationshipName, string primaryTableDisplayName)
            {
                this.ForeignTableDisplayName = foreignTableDisplayName;
                this.ForeignColumnName = foreignColumnName;
                this.RelationshipName = relationshipName;
                this.PrimaryTableDisplayName = primaryTableDisplayName;
                this.ForeignSchemaName = Resources.GroupTables;
                this.PrimarySchemaName = Resources.GroupTables;
                this.PrimaryColumnName = "Id";
            }

            public string RelationshipName { get; }

            public string ForeignSchemaName { get; }

            public string ForeignColumnName { get; }

            public string PrimarySchemaName { get; }

            public string PrimaryColumnName { get; }

            public string PrimaryTableDisplayName { get; }

            public string ForeignTableDisplayName { get; }

            public string PrimaryTableName => Localization.FormatInvariant("table#{0}", this.PrimaryTableDisplayName);

            public string ForeignTableName => Localization.FormatInvariant("table#{0}", this.ForeignTableDisplayName);
        }

        /// <summary>
        /// Collects output column names in walk order, which is the order WriteResult uses to index
        /// value writers. A function call's second parameter names a nested property. With relation
        /// type None it becomes a subquery column written after the query columns; otherwise it is
        /// an ordinary query column.
        /// </summary>
        private class ColumnNamesFinder : SqlQueryWalker
        {
            private readonly SalesforceRelationType relationType;

            private readonly IList<string> queryColumns = new List<string>();

            private readonly IList<string> subqueryColumns = new List<string>();
            
            private ColumnNamesFinder(SalesforceRelationType salesforceRelationType)
            {
                this.relationType = salesforceRelationType;
            }

            public static (IList<string> queryColumns, IList<string> subqueryColumns) Find(SqlTreeNode node, SalesforceRelationType relationType)
            {
                var finder = new ColumnNamesFinder(relationType);
                node.Accept(finder);

                return (finder.queryColumns, finder.subqueryColumns);
            }
            
            public override void Visit(SqlColumnName columnName)
            {
                this.queryColumns.Add(columnName.ColumnName);
            }
            
            public override void Visit(SqlFunctionCall functionCall)
            {
                // The cast throws when that parameter is not a string value, and indexing throws
                // when the call has fewer than two parameters.
                var property = (SqlStringValue)functionCall.Parameters[1];
                if (this.relationType == SalesforceRelationType.None)
                {
                    this.subqueryColumns.Add(property.Value);
                }
                else
                {
                    this.queryColumns.Add(property.Value);
                }
            }
        }

        /// <summary>
        /// Reports whether the query has any join. A join sets the flag, and its left side is
        /// walked only when its right side is a plain table reference.
        /// </summary>
        private class QueryJoinFinder : SqlQueryWalker
        {
            private bool containsJoins;

            public static bool Find(SqlQuery query)
            {
                var finder = new QueryJoinFinder();
                query.Accept(finder);
                return finder.containsJoins;
            }
            
            public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
            {
                this.VisitJoinOperation(leftOuterJoinOperation);
            }
            
            public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
            {
                this.VisitJoinOperation(rightOuterJoinOperation);
            }
            
            public override void Visit(SqlInnerJoinOperation innerJoinOperation)
            {
                this.VisitJoinOperation(innerJoinOperation);
            }
            
            public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
            {
                this.VisitJoinOperation(fullOuterJoinOperation);
            }

            private void VisitJoinOperation(SqlJoinOperation joinOperation)
            {
                this.containsJoins = true;
                if (joinOperation.Right is SqlTableNameReference)
                {
                    joinOperation.Left.Accept(this);
                }
            }
        }

        /// <summary>
        /// Bulk batch states, parsed case-insensitively from the state element in CheckBatchState.
        /// Unknown is also the fallback for a missing or unrecognized state.
        /// </summary>
        internal enum BatchStatus
        {
            Queued,
            InProgress,
            Completed,
            Failed,
            NotProcessed,
            Unknown
        }
    }
}
