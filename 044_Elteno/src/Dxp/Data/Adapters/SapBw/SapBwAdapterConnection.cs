/*
 * Connects the cube adapter base class to an SAP BW client. Each server call borrows a
 * SapBwClientOperationProxy from SapBwClientManager, runs one operation on it and hands it back in
 * a finally block. Static helpers list catalogs and cubes from settings and credentials alone,
 * before a connection exists. Instance methods use the adapter's settings and the base class
 * credentials. Schema loading, prompt definitions built from BEx variables, prompt value parsing
 * and MDX execution are overrides that the base class calls. Operations report failure as a
 * returned DataAdapterMethodError, where null means success, and report cancellation by throwing
 * OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Debugging;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Elteno.Dxp.Data.Adapters.SapBw.Mdx;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using Elteno.Dxp.Data.Access.Query;


namespace Elteno.Dxp.Data.Adapters.SapBw
{
    using DataTable = System.Data.DataTable;
    /// <see cref="CubeAdapterConnection"/> implementation
    internal sealed class SapBwAdapterConnection : CubeAdapterConnection
    {
        /// <summary>
        /// Shared by all instances; its enabled levels decide whether debug timing loggers and
        /// query traces are built at all.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwAdapterConnection));
        /// <summary>
        /// Supplies the connection settings and the type identifier, both read through it on each
        /// access rather than cached here.
        /// </summary>
        private readonly SapBwAdapter adapter;

        /// <summary>
        /// Catalog name that spans all cubes; GetDatabases gives it a resource caption, and
        /// GetCubesForCurrentDatabase skips the fallback cube lookup for it.
        /// </summary>
        public const string AllCubesBwCatalog = "$INFOCUBE";

        /// <summary>
        /// Constructs a new instance of <see cref="SapBwAdapterConnection"/>
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="executionContext"></param>
        /// <param name="credentials"></param>
        public SapBwAdapterConnection(SapBwAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(executionContext, credentials)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Get ConnectionSettings
        /// </summary>
        public SapBwConnectionSettings ConnectionSettings
        {
            get { return adapter.ConnectionSettings; }
        }

        /// <see cref="Elteno.Dxp.Data.Adapters.Mdolap.CubeAdapterConnection.TypeIdentifier"/>
        protected override DataAdapterTypeIdentifier TypeIdentifier
        {
            get { return adapter.TypeIdentifier; }
        }

        /// <summary>
        /// Convert catalog name to cube name.
        /// The cube name is always "$" and the catalog name
        /// </summary>
        /// <param name="catalogName"></param>
        /// <returns></returns>
        public static string ConvertCatalogNameToCubeName(string catalogName)
        {
            return "$" + catalogName;
        }

        /// <summary>
        /// Gets all available BW catalogs
        /// </summary>
        /// <param name="connectionSettings"></param>
        /// <param name="credentials">Credentials used for connection to server</param>
        /// <param name="result">Dictionary with key/value as name/value</param>
        /// <returns></returns>
        public static DataAdapterMethodError GetDatabases(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue credentials, out IDictionary<string, string> result)
        {
            // Assigned before any early return, so callers get an empty dictionary, not null, when
            // the proxy cannot be acquired or discovery fails.
            result = new Dictionary<string, string>();

            DataAdapterMethodError error;
            SapBwClientOperationProxy clientProxy;
            // When no proxy is available nothing has been borrowed, so the method returns before
            // the try block and no ReturnClientProxy is needed.
            if (!SapBwClientManager.AcquireClientProxy(connectionSettings, credentials, out clientProxy, out error)) return error;

            // Did the query terminated with error (e.g. Cancelled with timeout, failing connection etc.)
            SortedSet<string> catalogs;
            try
            {
                bool cancelled;
                // The error return happens inside try, so the finally still hands the proxy back;
                // a cancelled flag from the server becomes an exception, not an error value.
                if (!clientProxy.DiscoverCatalogs(connectionSettings, credentials, out catalogs, out cancelled, out error))
                {
                    return error;
                }
                if (cancelled)
                {
                    throw new OperationCanceledException("Catalog discovery has been cancelled.");
                }
            }
            finally
            {
                // Runs on success, error and exception alike, so the proxy is not kept after the
                // call.
                SapBwClientManager.ReturnClientProxy(clientProxy);
            }

            // Translate into caption pairs.
            foreach (string cat in catalogs)
            {
                // Catalogs come from a SortedSet, so keys are unique and ordered; only an exact
                // ordinal match of "$INFOCUBE" gets the resource caption, and every other catalog
                // is captioned with its own name.
                result[cat] = cat.Equals(AllCubesBwCatalog, StringComparison.Ordinal) ? Resources.AllCubesCatalogCaption : cat;
            }
            return null;
        }

        /// <summary>
        /// Adds all cubes that do not start with "$" as well as the cube corresponding to the catalog name. i.e. a catalog name of "MYCUBE" will ensure that a cube with locigal name "$MYCUBE" is returned.
        /// </summary>
        /// <param name="connectionSettings"></param>
        /// <param name="credentials"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static DataAdapterMethodError GetCubesForCurrentDatabase(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue credentials, out IDictionary<string, string> result)
        {
            SapBwDebugLogger sapDebugLogger = null;
            var catalogName = connectionSettings.DatabaseName;
            // The debug logger exists only when debug logging is on, and each later use is guarded
            // by a null check.
            if (Logger.IsDebugEnabled) sapDebugLogger = new SapBwDebugLogger(Logger, string.Format(CultureInfo.InvariantCulture, "Reading cubes for catalog \"{0}\"", catalogName));
            result = new Dictionary<string, string>();

            DataAdapterMethodError error;
            SapBwClientOperationProxy clientProxy;
            if (!SapBwClientManager.AcquireClientProxy(connectionSettings, credentials, out clientProxy, out error)) return error;

            // Discover the Cubes and BEx queries available in the specified catalog
            IList<QualifiedCubeName> returnedCubes;
            try
            {
                bool cancelled;
                // Fills returnedCubes with the catalog's cubes and BEx queries; the list is later
                // extended in place with the fallback cube.
                if (!clientProxy.DiscoverCubes(connectionSettings, credentials, catalogName, out returnedCubes, out cancelled, out error))
                {
                    return error;
                }
                if (cancelled)
                {
                    throw new OperationCanceledException("Cube/BEx query discovery has been cancelled.");
                }
            }
            finally
            {
                SapBwClientManager.ReturnClientProxy(clientProxy);
            }
            if (sapDebugLogger != null) sapDebugLogger.LogSuccess(Logger);

            // Additional behaviour .. the "ALL BW CUBES" catalog will return all cubes in BW except for system cubes starting with $
            // But when the catalog is a string 0EMPLOYEACCOUNT (instead of $0EMPLOYEACCOUNT.. then ensure that a catalog of that name is also returned.
            if (!catalogName.Equals(AllCubesBwCatalog, StringComparison.Ordinal))
            {
                // For a catalog "0EMPLOYEACCOUNT" this gives "$0EMPLOYEACCOUNT", which is then
                // looked up in the "$INFOCUBE" catalog with a second borrowed proxy, since the
                // first one has already been handed back.
                string cubeName = ConvertCatalogNameToCubeName(catalogName);
                if (Logger.IsDebugEnabled) sapDebugLogger = new SapBwDebugLogger(Logger, string.Format(CultureInfo.InvariantCulture, "Reading cube \"{0}\" schema", cubeName));
                if (!SapBwClientManager.AcquireClientProxy(connectionSettings, credentials, out clientProxy, out error)) return error;
                IList<QualifiedCubeName> fallbackCubes;

                // Discover the Cubes and BEx queries available in the specified catalog
                try
                {
                    bool cancelled;
                    // fallbackCubes receives every cube of that name that was found and may be
                    // empty.
                    if (!clientProxy.ContainsCube(connectionSettings, credentials, AllCubesBwCatalog, cubeName, out fallbackCubes, out cancelled, out error))
                    {
                        return error;
                    }
                    if (cancelled) throw ExceptionHelper.OperationCanceled("Cube/BEx existance test has been cancelled.");
                }
                finally
                {
                    SapBwClientManager.ReturnClientProxy(clientProxy);
                }
                if (sapDebugLogger != null) sapDebugLogger.LogSuccess(Logger);

                // No match is only logged; the method still succeeds with the cubes from the first
                // discovery.
                if (fallbackCubes.Count == 0)
                {
                    if (sapDebugLogger != null) sapDebugLogger.LogWithDuration(Logger, "failed with no results");
                }
                else
                {
                    // With several matches only the first is added, and a warning records the
                    // count; for example, 2 matches for "$0EMPLOYEACCOUNT" logs "There were 2
                    // cubes..." and adds one of them.
                    if (fallbackCubes.Count != 1 && Logger.IsWarnEnabled) Logger.Warn("There were " + fallbackCubes.Count + " cubes named " + cubeName + " in catalog " + catalogName + ". Uses the first one.");
                    returnedCubes.Add(fallbackCubes.First());
                }
            }

            // Keys are cube names, so a cube returned by both discoveries appears once, with the
            // caption written last. A caption is "Description (CubeName)", for example "Sales
            // (SALES01)", or the bare name when the description is null or empty.
            foreach (QualifiedCubeName c in returnedCubes)
            {
                result[c.CubeName] = string.IsNullOrEmpty(c.Description) ? c.CubeName : string.Format(CultureInfo.InvariantCulture, "{0} ({1})", c.Description, c.CubeName);
            }

            return null;
        }

        /// <summary>
        /// Loads every member of one hierarchy in a single call. The token is checked before a
        /// proxy is borrowed and again after it is handed back, and while the call runs,
        /// cancellation is forwarded to the proxy through CancelOperation. On failure, members is
        /// an empty list and the error is returned; a null return means success.
        /// </summary>
        public DataAdapterMethodError LoadAllHierarchyMembers(string catalogName, string cubeName, string hierarchyUniqueName, CancellationToken cancellationToken, out IList<MemberData> members)
        {
            cancellationToken.ThrowIfCancellationRequested();
            DataAdapterMethodError error;
            SapBwClientOperationProxy clientProxy;
            if (!SapBwClientManager.AcquireClientProxy(ConnectionSettings, Credentials, out clientProxy, out error))
            {
                members = new List<MemberData>();
                return error;
            }

            try
            {
                // The registration is disposed at the end of the using block, so the cancel
                // callback is detached before the finally returns the proxy to SapBwClientManager.
                using (var reg = cancellationToken.Register(() => clientProxy.CancelOperation()))
                {
                    bool cancelled;
                    if (!clientProxy.LoadHierarchyMembers(ConnectionSettings, Credentials, catalogName, cubeName, hierarchyUniqueName, out members, out cancelled, out error))
                    {
                        members = new List<MemberData>();
                        return error;
                    }
                    if (cancelled)
                    {
                        throw new OperationCanceledException("Loading members (short format) was cancelled");
                    }
                }
            }
            finally
            {
                SapBwClientManager.ReturnClientProxy(clientProxy);
            }

            // Catches a cancel requested after the proxy call ended, so a cancelled caller does
            // not see a success return.
            cancellationToken.ThrowIfCancellationRequested();

            return null;
        }

        /// <summary>
        /// Uses the same acquire, forward-cancel and return steps as LoadAllHierarchyMembers, but
        /// fetches only the children of one member of the hierarchy.
        /// </summary>
        public DataAdapterMethodError LoadMemberChildren(string catalogName, string cubeName, string hierarchyUniqueName, string memberUniqueName, CancellationToken cancellationToken, out IList<MemberData> children)
        {
            cancellationToken.ThrowIfCancellationRequested();
            DataAdapterMethodError error;
            SapBwClientOperationProxy clientProxy;
            if (!SapBwClientManager.AcquireClientProxy(ConnectionSettings, Credentials, out clientProxy, out error))
            {
                children = new List<MemberData>();
                return error;
            }

            try
            {
                using (var reg = cancellationToken.Register(() => clientProxy.CancelOperation()))
                {
                    bool cancelled;
                    if (!clientProxy.LoadHierarchyMemberChildren(ConnectionSettings, Credentials, catalogName, cubeName, hierarchyUniqueName, memberUniqueName, out children, out cancelled, out error))
                    {
                        children = new List<MemberData>();
                        return error;
                    }
                    if (cancelled) throw new OperationCanceledException("Loading hierarchy member children was cancelled");
                }
            }
            finally
            {
                SapBwClientManager.ReturnClientProxy(clientProxy);
            }

            cancellationToken.ThrowIfCancellationRequested();
            return null;
        }

        /// <summary>
        /// Asks the server for members matching a caption and a unique name in one hierarchy;
        /// result may hold zero, one or several matches. Proxy and cancellation handling match the
        /// member loaders above.
        /// </summary>
        public DataAdapterMethodError MemberValidation(string catalogName,
                                                      string cubeName,
                                                      string hierarchyUniqueName,
                                                      string memberCaption,
                                                      string memberUniqueName,
                                                      CancellationToken cancellationToken,
                                                      out IList<MemberData> result)
        {
            cancellationToken.ThrowIfCancellationRequested();
            DataAdapterMethodError error;
            SapBwClientOperationProxy clientProxy;
            if (!SapBwClientManager.AcquireClientProxy(ConnectionSettings, Credentials, out clientProxy, out error))
            {
                result = new List<MemberData>();
                return error;
            }

            try
            {
                using (var reg = cancellationToken.Register(() => clientProxy.CancelOperation()))
                {
                    bool cancelled;
                    if (!clientProxy.MemberValidation(ConnectionSettings, Credentials, catalogName, cubeName, hierarchyUniqueName, memberCaption, memberUniqueName, out result, out cancelled,
                                                      out error))
                    {
                        result = new List<MemberData>();
                        return error;
                    }
                    if (cancelled) throw new OperationCanceledException("Member validation was cancelled");
                }
            }
            finally
            {
                SapBwClientManager.ReturnClientProxy(clientProxy);
            }

            cancellationToken.ThrowIfCancellationRequested();
            return null;
        }

        /// <see cref="Elteno.Dxp.Data.Adapters.Mdolap.CubeAdapterConnection.GetSchemaCore"/>
        protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterSchema)
        {
            SapBwDebugLogger sapDebugLogger = null;
            if (Logger.IsDebugEnabled)
                sapDebugLogger = new SapBwDebugLogger(Logger, "Loading metadata");

            // Times the schema load when debug logging is on; LogError receives the error, which
            // is null on success.
            var error = LoadSchema(cancellationToken, out adapterSchema);
            if (sapDebugLogger != null) sapDebugLogger.LogError(Logger, error);
            return error;
        }

        /// <see cref="Elteno.Dxp.Data.Adapters.Mdolap.CubeAdapterConnection.GetPromptDefinitionsCore"/>
        protected override DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            // ToList runs the lazy iterator right here, so the metadata is walked once and the
            // definitions are fixed from this point.
            promptDefinitions = GetBexVariablePromptDefinitions(schema).ToList();
            return null;
        }

        /// <see cref="Elteno.Dxp.Data.Adapters.Mdolap.CubeAdapterConnection.ParsePromptValuesCore"/>
        protected override DataAdapterMethodError ParsePromptValuesCore(CancellationToken cancellationToken, PromptDefinition promptDefinition, AdapterDataSchema adapterDataSchema, IReadOnlyList<string> valuesToParse, out IReadOnlyList<ParsedPromptValue> parsedValues)
        {
            // Throws InvalidOperationException, rather than returning an error, when the prompt
            // name is not a variable in the schema.
            var variableMetadata = GetVariableMetadata(promptDefinition, adapterDataSchema);
            DataAdapterMethodError error;

            parsedValues = ParseMemberVariable(valuesToParse, variableMetadata, cancellationToken, out error);
            return error;
        }

        /// <see cref="Elteno.Dxp.Data.Adapters.Mdolap.CubeAdapterConnection.GetDataForPromptCore"/>
        protected override DataAdapterMethodError GetDataForPromptCore(CancellationToken cancellationToken, AdapterDataSchema schema, PromptDefinition promptDefinition, SqlParameterCollection parameters,
                                                                      Elteno.Dxp.Data.Access.Adapters.Hierarchy.ValuesNode nodeToExpand, out Elteno.Dxp.Data.Access.Adapters.Hierarchy.ValuesNode valuesNode)
        {
            valuesNode = null;

            // The cast expects schema info of type SapBwMetadata, as produced by this adapter's
            // schema load.
            var metadata = (SapBwMetadata)schema.AdapterSchemaInfo;
            SapBwVariableMetadata variableMetadata;
            // Prompt names are the variables' unique identifiers (see
            // GetBexVariablePromptDefinitions), so this lookup pairs a prompt with its variable.
            if (!metadata.Variables.TryGetValue(promptDefinition.Name, out variableMetadata))
            {
                return DataAdapterMethodError.CreateConnectionUnknownError("Could not find variable for prompt definition name = " +
                                                                           promptDefinition.Name);
            }

            // Passes this connection, the parameters and the node to expand to VariableDataLoader,
            // which fills valuesNode.
            return VariableDataLoader.LoadDataForVariablePrompt(this, metadata, variableMetadata, parameters, nodeToExpand, cancellationToken, out valuesNode);
        }

        protected override DataTable ReadFlatData(String mdxQuery, MdxTranslationResult translationResult, IDictionary<string, string> logContext, CancellationToken cancellationToken, out DataAdapterMethodError error)
        {
            // When query execution logging is enabled, the MDX is recorded under the "ADOMD" label
            // before it runs.
            if (CubeAdapterConnection.QueryLogHelper.IsQueryExecutionLoggingEnabled)
            {
                LogHelper.AddQueryToBeExecutedToContext("ADOMD", mdxQuery, logContext); // No need for delta here as we well never read SAP BW query with delta
            }
            var catalogName = ConnectionSettings.DatabaseName;
            var cubeName = ConnectionSettings.CubeName;

            // Debug output holds the name of the Windows identity the code runs as, together with
            // the full MDX text.
            if (Logger.IsDebugEnabled)
                Logger.Debug("Executing query for:" + WindowsIdentity.GetCurrent().Name + "; Qry=" + mdxQuery);

            DataAdapterMethodError methodError;
            SapBwClientOperationProxy clientProxy;
            // If no proxy can be acquired, an empty invariant-culture table is returned with the
            // error, so callers still get a table rather than null.
            if (!SapBwClientManager.AcquireClientProxy(ConnectionSettings, Credentials, out clientProxy, out methodError))
            {
                error = methodError;
                return new DataTable { Locale = CultureInfo.InvariantCulture };
            }

            DataTable resultDataTable;
            bool cancelled;

            try
            {
                using (var reg = cancellationToken.Register(() => clientProxy.CancelOperation()))
                {
                    // Choose the default Query interface
                    var queryInterface = SapBwClientManager.DefaultQueryInterface;
                    // The manager default is used unless it is RsrMdx or OlapBapi and the settings
                    // set RsrMdxFunctions; then true selects RsrMdx and false selects OlapBapi.
                    // Example: with default OlapBapi and RsrMdxFunctions true, the query runs
                    // through RsrMdx; with default Odbo, the setting is ignored.
                    switch (SapBwClientManager.DefaultQueryInterface)
                    {
                        case QueryInterface.RsrMdx:
                        case QueryInterface.OlapBapi:
                            if (ConnectionSettings.RsrMdxFunctions.HasValue)
                            {
                                queryInterface = ConnectionSettings.RsrMdxFunctions.Value ? QueryInterface.RsrMdx : QueryInterface.OlapBapi;
                            }
                            break;
                        case QueryInterface.Odbo:
                            break;
                        default:
                            // Any other enum value stops the query with an exception before the
                            // server is called.
                            throw new InvalidOperationException("Illegal switch: " + SapBwClientManager.DefaultQueryInterface.ToString());
                    }
                    // On failure, whatever table the proxy produced is returned together with the
                    // error.
                    if (!clientProxy.ExecuteMdxQuery(ConnectionSettings, Credentials, queryInterface, mdxQuery, catalogName, cubeName, out resultDataTable, out cancelled, out methodError))
                    {
                        error = methodError;
                        return resultDataTable;
                    }
                    if (cancelled) throw new OperationCanceledException("Execute MDX query was canceled");
                }
            }
            finally
            {
                SapBwClientManager.ReturnClientProxy(clientProxy);
            }

            // Debug helper
            if (Logger.IsTraceEnabled()) Logger.Trace(DebugFormatter.FormatDataTable(resultDataTable, DebugFormatter.MaskedColumns(), "SAP BW: Results from SAPBW client:"));

            // On success the error is cleared and the table is returned; when trace logging is on,
            // it has already been dumped with masked columns.
            error = null;
            return resultDataTable;
        }

        /// <see cref="CubeAdapterConnection.CreateMdxTranslator"/>
        protected override MdxTranslator CreateMdxTranslator(AdapterDataSchema schema)
        {
            // Builds the translator from this adapter's metadata; the cast expects SapBwMetadata
            // schema info.
            return new SapBwMdxTranslator((SapBwMetadata)schema.AdapterSchemaInfo, false);
        }

        protected override MutableQueryExecutionInfo Update(MutableQueryExecutionInfo mutableQueryExecutionInfo)
        {
            // The connection settings decide how the execution info is adjusted; this class adds
            // nothing of its own.
            return adapter.ConnectionSettings.Update(mutableQueryExecutionInfo);
        }

		/// <summary>
		/// The error message names both the prompt name and the display name when the variable is
		/// missing.
		/// </summary>
		private static SapBwVariableMetadata GetVariableMetadata(PromptDefinition promptDefinition, AdapterDataSchema adapterDataSchema)
        {
            var metadata = (SapBwMetadata)adapterDataSchema.AdapterSchemaInfo;
            if (!metadata.Variables.ContainsKey(promptDefinition.Name))
            {
                throw ExceptionHelper.InvalidOperation("The prompt definition: Name = {0} DisplayName = {1} do not exist in the schema", promptDefinition.Name, promptDefinition.DisplayName);
            }
            return metadata.Variables[promptDefinition.Name];
        }

        /// <summary>
        /// Lazily yields one prompt definition per non-hierarchy BEx variable, in the order the
        /// variables dictionary enumerates its values.
        /// </summary>
        private static IEnumerable<PromptDefinition> GetBexVariablePromptDefinitions(AdapterDataSchema schema)
        {
            var metadata = (SapBwMetadata)schema.AdapterSchemaInfo;
            foreach (var variableMetadata in metadata.Variables.Values)
            {
                // Only generate prompt definitions for SINGLE, MULTI, RANGE and TEXT SAP Variables (no HIERS)
                if (variableMetadata.VariableType != VariableType.Hierarchy)
                {
                    // Selected values are the DefaultValues.
                    IReadOnlyList<PromptValue> selectedValues = null;
                    // Variables without a default value leave SelectedValues null.
                    if (variableMetadata.DefaultValue != null)
                    {
                        selectedValues = variableMetadata.DefaultValue.ToPromptValues();
                    }

                    // Name is the variable's unique identifier, the key that GetDataForPromptCore
                    // and GetVariableMetadata look up later. TableName takes the first table of
                    // the data schema, so that schema needs at least one table. Only member
                    // variables can load data and have their values parsed externally.
                    var resultBuilder = new MutablePromptDefinition
                    {
                        Name = variableMetadata.UniqueIdentifier,
                        DisplayName = variableMetadata.Caption,
                        ParameterType = "Variable",
                        OrderPriority = 0,
                        TableName = schema.DataSchema.Tables[0].Name,
                        SelectedValues = selectedValues,
                        ValueType = variableMetadata.DataType,
                        CanLoadData = variableMetadata.VariableType == VariableType.Member,
                        ExternalValueParsing = variableMetadata.VariableType == VariableType.Member
                    };

                    // Selection types not matched here add no prompt type in this switch.
                    switch (variableMetadata.VariableSelectionType)
                    {
                        case VariableSelectionType.OneValue:
                            resultBuilder.PromptTypes.Add(PromptType.Single);
                            break;
                        case VariableSelectionType.Interval:
                            resultBuilder.PromptTypes.Add(PromptType.Range);
                            break;
                        case VariableSelectionType.Complex:
                        case VariableSelectionType.MultiValue:
                            // SingleOrDefault returns null when no hierarchy has the identifier
                            // and throws when more than one does.
                            var hierarchyMetadata = metadata.Hierarchies.SingleOrDefault(h => h.UniqueIdentifier == variableMetadata.HierarchyUniqueIdentifier);

                            // Since SAP BW Multi-Value Variables can select NODES which are not displayed as members by SAP BW.. Always enable both node and member prompt type for Hierarchies
                            if (hierarchyMetadata != null && hierarchyMetadata.Levels.Count > 1)
                            {
                                // A hierarchy with two or more levels gets a tree prompt; a
                                // single-level or unknown hierarchy gets single plus multiple
                                // selection instead.
                                resultBuilder.PromptTypes.Add(PromptType.Hierarchical);
                            }
                            else
                            {
                                resultBuilder.PromptTypes.Add(PromptType.Single);
                                resultBuilder.PromptTypes.Add(PromptType.Multiple);
                            }
                            break;
                    }
                    yield return resultBuilder.AsImmutable();
                }
            }
        }

        /// <summary>
        /// Each distinct input is validated once against the server, then every input, duplicates
        /// included, is mapped back in its original order. Example: ["A","A","B"] validates A and B
        /// and yields three results. A value with no match gets a not-found message, more than one
        /// match gets an ambiguity message, and exactly one match gets its resolved value.
        /// </summary>
        private List<ParsedPromptValue> ParseMemberVariable(IReadOnlyList<string> valuesToParse, SapBwVariableMetadata variableMetadata, CancellationToken cancellationToken, out DataAdapterMethodError error)
        {
            var parsedValues = new List<ParsedPromptValue>(valuesToParse.Count);
            var validator = new VariableValidator(variableMetadata, this);
            // ToDictionary throws on duplicate keys, so Distinct is needed before it.
            Dictionary<string, ValidationParameter> validationParameters = valuesToParse.Distinct().ToDictionary(
                value => value,  // Key for Dictionary
                value => new ValidationParameter(value, null)); // Value for Dictionary

            IDictionary<string, IList<PromptValue>> resolvedValues;

            error = validator.ValidatePromptValues(validationParameters, cancellationToken, out resolvedValues);

            // A validator error discards all results and returns an empty list along with the
            // error.
            if (error != null)
                return new List<ParsedPromptValue>();

            foreach (var value in valuesToParse)
            {
                cancellationToken.ThrowIfCancellationRequested();

                IList<PromptValue> promptValues;
                // A value missing from resolvedValues is treated the same as one with zero
                // matches.
                if (!resolvedValues.TryGetValue(value, out promptValues) || promptValues.Count == 0)
                {
                    // Not found in SAP
                    string errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.ParseValueInvalidValueNotFound, value);
                    parsedValues.Add(new ParsedPromptValue(value, errorMessage));
                }
                else if (promptValues.Count > 1)
                {
                    // Berlin problem
                    string errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.ParseValueInvalidValueBerlinProblem, value);
                    parsedValues.Add(new ParsedPromptValue(value, errorMessage));
                }
                else
                {
                    parsedValues.Add(new ParsedPromptValue(value, promptValues[0]));
                }
            }

            return parsedValues;
        }


        /// <summary>
        /// Loads metadata with SapBwMetadata.Load from this connection's credentials and settings,
        /// and times the load at debug level.
        /// </summary>
        private DataAdapterMethodError LoadSchema(CancellationToken cancellationToken, out AdapterDataSchema adapterSchema)
        {
            SapBwDebugLogger sapDebugLogger = null;

            if (Logger.IsDebugEnabled)
            {
                var start = string.Format(CultureInfo.InvariantCulture, "Loading schema for cube {0} in catalog {1}", ConnectionSettings.CubeName, ConnectionSettings.DatabaseName);
                sapDebugLogger = new SapBwDebugLogger(Logger, start);
            }

            var result = SapBwMetadata.Load(Credentials, ConnectionSettings, cancellationToken, out adapterSchema);
            if (sapDebugLogger != null) sapDebugLogger.LogError(Logger, result);
            return result;
        }
    }
}
