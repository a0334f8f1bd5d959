using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;
using Encoding = System.Text.Encoding;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Base class for all data adapters.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public abstract class DataAdapter : IXmlSerializableObject
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DataAdapter));
        private static readonly LogHelper QueryLogHelper = new LogHelper("Elteno.Dxp.Data.Queries.External");

        internal const string XmlLocalName = "DataAdapter";

        private readonly Lazy<Byte[]> _hashBytes;
        private DataAdapterCapabilities _capabilitiesCompatibility;

        /// <summary>
        /// Creates a new <see cref="DataAdapter"/>.
        /// </summary>
        protected DataAdapter()
        {
            // The hash is computed from the serialized form the first time it is requested and is
            // then cached. This relies on the adapter being immutable, so any state that affects
            // serialization must not change after the first call.
            _hashBytes = new Lazy<Byte[]>(() => XmlSerializableObject.CalculateHashBytes(this));
        }

        /// <summary>
        /// Gets or sets the <see cref="DataAdapterCapabilities"/> for this <see cref="DataAdapter"/>.
        /// </summary>
        public DataAdapterCapabilities Capabilities
        {
            // A value assigned through the protected setter takes precedence over
            // CapabilitiesCore. When nothing has been assigned, the virtual property is evaluated
            // again on every read.
            get => _capabilitiesCompatibility ?? CapabilitiesCore;
            protected set => _capabilitiesCompatibility = value;
        }

        /// <summary>
        /// Gets the capabilities of this data adapter.
        /// </summary>
        protected virtual DataAdapterCapabilities CapabilitiesCore => DataAdapterCapabilities.Default;

        /// <summary>
        /// Gets the <see cref="AdapterDisplayInfo"/> for this <see cref="DataAdapter"/>.
        /// </summary>
        public AdapterDisplayInfo AdapterDisplayInfo => AdapterDisplayInfoCore;

        /// <summary>
        /// Gets the <see cref="DataSourceInfo"/> for this <see cref="DataAdapter"/>.
        /// </summary>
        public DataSourceInfo ConnectionInfo => ConnectionInfoCore;

        /// <summary>
        /// Gets the <see cref="DataAdapterResources"/> for this <see cref="DataAdapter"/>.
        /// </summary>
        public DataAdapterResources AdapterResources => GetAdapterResourcesCore();

        /// <summary>
        /// Indicates whether this has a custom prompt model.
        /// </summary>
        public bool HasCustomCredentialsPromptModel => HasCustomCredentialsPromptModelCore();

        /// <summary>
        /// Gets the data adapter type identifier.
        /// </summary>
        public DataAdapterTypeIdentifier TypeIdentifier => TypeIdentifierCore;

        /// <summary>
        /// Specifies whether the adapter uses credentials to connect to the underlying data source. If
        /// <see langword="true"/> then credentials, i.e. information about user name and password, needs to be specified
        /// when establishing a connection. When <see langword="false"/> the database does not require any credentials to
        /// establish a connection. If a specific adapter does not override this property the default value of
        /// <see langword="true"/> should be accepted.
        /// </summary>
        protected virtual bool UsesCredentialsCore => true;

        /// <summary>
        /// Gets the <see cref="AdapterDisplayInfo"/> for this <see cref="DataAdapter"/> to be
        /// presented in the user-interface.
        /// </summary>
        protected virtual AdapterDisplayInfo AdapterDisplayInfoCore => new AdapterDisplayInfo();

        /// <summary>
        /// Gets the <see cref="DataAdapterAuthenticationMethod"/> for this <see cref="DataAdapter"/> to be used when connecting to
        /// the underlying data source.
        /// </summary>
        public DataAdapterAuthenticationMethod AuthenticationMethod
            => AuthenticationMethodCore ?? throw ExceptionHelper.NotSupported($"The adapter has not implemented '{nameof(AuthenticationMethodCore)}'.");

        /// <summary>
        /// Called to get the authentication method in a compatibility mode towards the v14.2 changes to authentications.
        /// </summary>
        internal DataAdapterAuthenticationMethod CompatibilityGetAuthenticationMethod(bool useDatabaseCredentials)
            => AuthenticationMethodCore ?? DataAdapterAuthenticationMethods.Compatibility(UsesCredentialsCore, useDatabaseCredentials);

        /// <summary>
        /// Gets the <see cref="DataAdapterAuthenticationMethod"/> for this <see cref="DataAdapter"/> to be used when connecting to
        /// the underlying data source.
        /// </summary>
        protected virtual DataAdapterAuthenticationMethod AuthenticationMethodCore => default;

        /// <summary>
        /// Gets an abstract token, which identifies the version or state of the <see cref="DataAdapter"/>. It is important
        /// to realize that this property gives no information of the contents of the token. It is solely suited for comparing
        /// with other tokens for equality and to store in some string form.
        /// </summary>
        /// <returns>
        /// A hash token for the <see cref="DataAdapter"/>.
        /// </returns>
        public byte[] GetHashBytes()
            => _hashBytes.Value;

        /// <summary>
        /// If the adapter does not override GetTokenSettingsProviderCore, the base returns null and
        /// this call throws NotSupportedException.
        /// </summary>
        internal TokenSettingsProvider GetTokenSettingsProvider(IDataAdapterExecutionContext executionContext)
            => GetTokenSettingsProviderCore(executionContext) ?? throw ExceptionHelper.NotSupported($"The adapter has not implemented '{nameof(GetTokenSettingsProviderCore)}'.");

        /// <summary>
        /// Will attempt to connect to the database using the given credentials and return an error if connection was not successful.
        /// </summary>
        /// <param name="credentials"> The credentials used to test the connection. </param>
        /// <param name="executionContext"> The execution context of the data source link being set up. </param>
        /// <returns> If connection was successful <see langword="null"/> is returned. Otherwise a <see cref="DataAdapterError"/> is returned. </returns>
        public DataAdapterError TestDatabaseCredentials(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
            => TestDatabaseCredentialsCore(credentials, executionContext);

        /// <summary>
        /// Will attempt to connect to the database using the given credentials and return an error if connection was not successful.
        /// </summary>
        /// <param name="credentials"> The credentials used to test the connection. </param>
        /// <returns> If connection was successful <see langword="null"/> is returned. Otherwise a <see cref="DataAdapterError"/> is returned. </returns>
        protected virtual DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
            => throw new NotImplementedException();

        /// <summary>
        /// Will attempt to connect to the database using the given credentials and return an error if connection was not successful.
        /// </summary>
        /// <param name="credentials"> The credentials used to test the connection. </param>
        /// <param name="executionContext"> The execution context of the data source link being set up. </param>
        /// <returns> If connection was successful <see langword="null"/> is returned. Otherwise a <see cref="DataAdapterError"/> is returned. </returns>
        protected virtual DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
            => TestDatabaseCredentialsCore(credentials);

        /// <summary>
        /// Will attempt to connect to the database using the current process credentials and return an error if connection was not successful.
        /// </summary>
        /// <param name="executionContext"> The execution context of the data source link being set up. </param>
        /// <returns> If connection was successful <see langword="null"/> is returned. Otherwise a <see cref="DataAdapterError"/> is returned. </returns>
        public DataAdapterError TestIntegratedSecurityCredentials(IDataAdapterExecutionContext executionContext)
            => TestIntegratedSecurityCredentialsCore(executionContext);

        /// <summary>
        /// Will attempt to connect to the database using the current process credentials and return an error if connection was not successful.
        /// </summary>
        /// <returns> If connection was successful <see langword="null"/> is returned. Otherwise a <see cref="DataAdapterError"/> is returned. </returns>
        protected virtual DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
            => throw new NotImplementedException();

        /// <summary>
        /// Will attempt to connect to the database using the current process credentials and return an error if connection was not successful.
        /// </summary>
        /// <param name="executionContext"> The execution context of the data source link being set up. </param>
        /// <returns> If connection was successful <see langword="null"/> is returned. Otherwise a <see cref="DataAdapterError"/> is returned. </returns>
        protected virtual DataAdapterMethodError TestIntegratedSecurityCredentialsCore(IDataAdapterExecutionContext executionContext)
            => TestIntegratedSecurityCredentialsCore();

        /// <summary>
        /// Loads the connection <paramref name="capabilities"/>.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used when loading the <paramref name="capabilities"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="capabilities">
        /// The loaded <see cref="DataAdapterConnectionCapabilities"/> object.
        /// </param>
        /// <returns>
        /// An error, if any, that occurred during loading. If there was no errors, <see langword="null"/> is returned.
        /// </returns>
        public DataAdapterError LoadConnectionCapabilities(
            IDataAdapterExecutionContext executionContext,
            AdapterCredentialsValue credentials,
            CancellationToken cancellationToken,
            out DataAdapterConnectionCapabilities capabilities)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                return connection.LoadCapabilities(cancellationToken, out capabilities);
            }
        }

        /// <summary>
        /// Retrieves a listing of all tables in the data source.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="tables">
        /// Returns the table identifiers for the requested DataTables.
        /// </param>
        /// <returns>
        /// An error, if any, that occurred while retrieving the requested
        /// DataTables. If there was no errors, <see langword="null"/> is returned.
        /// </returns>
        public DataAdapterError GetTables(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetTables(cancellationToken, out tables);
                // A connection that reports success but leaves the out value null is turned into a
                // logged internal error. Callers can therefore rely on a non-null result whenever
                // the error is null. The same check is used by the wrappers below.
                if (error == null && tables == null)
                {
                    error = CreateAndLogInternalError(nameof(GetTables), connection);
                }
                return error;
            }
        }

        /// <summary>
        /// Retrieves the DataTableSchemas for the indicated tables.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="tableNames">
        /// The names of the tables to retrieve.
        /// If null is passed, shallow DataTableSchemas for all Tables are returned.
        /// </param>
        /// <param name="tableSchemas">
        /// The schemas of the requested tables.
        /// </param>
        /// <returns>
        /// An error, if any, that occurred while retrieving the requested
        /// DataTables. If there was no errors, <see langword="null"/> is returned.
        /// </returns>
        public DataAdapterError GetTableSchemas(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, IEnumerable<TableIdentifier> tableNames, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetTableSchemas(tableNames, cancellationToken, out tableSchemas);
                if (error == null && tableSchemas == null)
                {
                    error = CreateAndLogInternalError(nameof(GetTableSchemas), connection);
                }
                return error;
            }
        }

        /// <summary>
        /// Retrieves the complete table schema of a custom query.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials to use when connecting to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="partialSchema">
        /// The <see cref="DataTableSchema"/> to be completed.
        /// </param>
        /// <param name="schema">
        /// The complete <see cref="DataTableSchema"/>.
        /// </param>
        /// <returns>
        /// An error, if any, that occurred while retrieving the requested
        /// DataTableSchema. If there was no errors, <see langword="null"/> is returned.
        /// </returns>
        public DataAdapterError GetCompleteTableSchema(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, DataTableSchema partialSchema, out DataTableSchema schema)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetCompleteTableSchema(partialSchema, cancellationToken, out schema);
                if (error == null && schema == null)
                {
                    error = CreateAndLogInternalError(nameof(GetCompleteTableSchema), connection);
                }
                return error;
            }
        }

        /// <summary>
        /// Retrieves the DataRelations for the indicated tables.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="tables">
        /// The names of the tables for which to load relations.
        /// If null is passed, all relations are loaded.
        /// </param>
        /// <param name="recursive">
        /// If true, load the given relations recursively.
        /// </param>
        /// <param name="relations">
        /// The loaded relations.
        /// </param>
        /// <returns>
        /// An error that occurred while retrieving the requested DataTables,
        /// or <see langword="null"/> if no errors occurred.
        /// </returns>
        public DataAdapterError GetTableRelations(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetTableRelations(tables, recursive, cancellationToken, out relations);
                if (error == null && relations == null)
                {
                    error = CreateAndLogInternalError(nameof(GetTableRelations), connection);
                }
                return error;
            }
        }

        /// <summary>
        /// Gets the <see cref="AdapterSchemaInfo"/> for the given <see cref="DataSchema"/>.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="dataSchema">
        /// The DataSchema for which to retrieve a <see cref="AdapterSchemaInfo"/>.
        /// </param>
        /// <param name="adapterSchemaInfo">
        /// The adapter schema information for the given <see cref="DataSchema"/>.
        /// </param>
        /// <returns>
        /// An error that occurred while retrieving the adapter schema information,
        /// or <see langword="null"/> if no errors occurred.
        /// </returns>
        public DataAdapterError GetAdapterSchemaInfo(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                // This wrapper, and the capabilities loader above, do not check the out value for
                // null, so a null schema info can come back together with a null error.
                return connection.GetAdapterSchemaInfo(dataSchema, cancellationToken, out adapterSchemaInfo);
            }
        }

        /// <summary>
        /// Gets the <see cref="AdapterDataSchema"/> for the given selection of tables.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="tableSelection">
        /// The selection of tables to get a schema for.
        /// </param>
        /// <param name="adapterDataSchema">
        /// The <see cref="AdapterDataSchema"/> for the selected tables.
        /// </param>
        /// <returns>
        /// An error that occurred while retrieving the adapter data schema,
        /// or <see langword="null"/> if no errors occurred.
        /// </returns>
        public DataAdapterError TryGetSchema(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterDataSchema)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetSchema(tableSelection, cancellationToken, out adapterDataSchema);
                if (error == null && adapterDataSchema == null)
                {
                    error = CreateAndLogInternalError("GetSchema", connection);
                }
                return error;
            }
        }

        /// <summary>
        /// Gets the list of source tables for the given <see cref="AdapterDataSchema"/>.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="tables">
        /// The list of tables that can be selected from to compose a <see cref="AdapterDataSchema"/>.
        /// </param>
        /// <returns>
        /// An error that occurred while retrieving the adapter data schema,
        /// or <see langword="null"/> if no errors occurred.
        /// </returns>
        public DataAdapterError TryListTables(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.ListTables(cancellationToken, out tables);
                if (error == null && tables == null)
                {
                    error = CreateAndLogInternalError("ListTables", connection);
                }
                return error;
            }
        }

        /// <summary>
        /// Validates the given custom query against a database
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="name">
        /// The name of the custom table.
        /// </param>
        /// <param name="query">
        /// The query to validate.
        /// </param>
        /// <param name="parameters">
        /// Any parameters used in the query.
        /// </param>
        /// <param name="useUsersAndGroups">
        /// Indicates if using personalized parameters.
        /// </param>
        /// <param name="schema">
        /// The <see cref="DataTableSchema"/> for validated query.
        /// </param>
        /// <returns>
        /// An error that occurred while validating the query,
        /// or <see langword="null"/> if no errors occurred.
        /// </returns>
        public DataAdapterError TryValidateCustomQuery(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, bool useUsersAndGroups, out DataTableSchema schema)
        {
            // The connection is opened before the personalized parameters are resolved. When the
            // parameter step fails, it is disposed by the using block without ever being used.
            using (var connection = CreateConnection(executionContext, credentials))
            {
                if (useUsersAndGroups)
                {
                    // Personalized parameters replace the local copy of the collection only. The
                    // collection passed in by the caller is never changed.
                    var error = TryAddUsersAndGroups(executionContext, ref parameters);

                    if (error != null)
                    {
                        schema = null;
                        return error;
                    }
                }
                var error1 = connection.ValidateCustomQuery(name, query, parameters, cancellationToken, out schema);
                if (error1 == null && schema == null)
                {
                    error1 = CreateAndLogInternalError("ValidateQuery", connection);
                }
                return error1;
            }
        }

        /// <summary>
        /// Retrieves <see cref="TableRelation"/>s to use to configure relations, when relations are not supported.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <param name="tableRelations">
        /// The list of <see cref="TableRelation"/>s.
        /// </param>
        /// <returns>
        /// An error that occurred while validating the query,
        /// or <see langword="null"/> if no errors occurred.
        /// </returns>
        public DataAdapterError TryGetTableRelations(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken, out List<TableRelation> tableRelations)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetTableRelations(cancellationToken, out tableRelations);
                if (error == null && tableRelations == null)
                {
                    error = CreateAndLogInternalError("GetTableRelations", connection);
                }
                return error;
            }
        }

        /// <summary>
        /// Creates an <see cref="DataAdapterCredentialsPromptModelBase"/> object to be used when prompting the user for credentials.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="options">
        /// The options for the credentials prompt.
        /// </param>
        /// <returns>
        /// A <see cref="DataAdapterCredentialsPromptModelBase"/> for the given adapter.
        /// </returns>
        public AdapterCredentialsPromptModelBase CreateCredentialsPromptModel(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            // Newer adapters override the options-based hook. If that hook throws
            // NotSupportedException, the older hook is called with the options taken apart. When
            // neither hook is overridden, the older hook's NotSupportedException reaches the
            // caller.
            try
            {
                return CreateCredentialsPromptModelCore(executionContext, options);
            }
            catch (NotSupportedException)
            {
                return CreatePromptModelCore(executionContext, options.Name, options.AllowSkip, options.CanUseCachedData);
            }
        }

        /// <summary>
        /// Serializes the object to an <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The writer to serialize to.</param>
        public void WriteToXml(XmlWriter writer)
        {
            if (this is IXmlStandIn standInDataAdapter)
            {
                standInDataAdapter.WriteStandInXml(writer);
            }
            else
            {
                writer.WriteStartElement(XmlLocalName);
                WriteToXmlCore(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Creates the <see cref="CubeViewHierarchyLoader"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="CubeViewHierarchyLoader"/> or <see langword="null"/> if this <see cref="DataAdapter"/> doesn't support loading <see cref="OlapPromptNode"/>s.
        /// </returns>
        public CubeViewHierarchyLoader CreateCubeHierarchyNodeLoader()
        {
            return CreateCubeHierarchyNodeLoaderCore();
        }

        internal DataAdapterSettingsPromptModel CreateSettingsPromptModel(IDataSourceLinkExecutionContext dataSourceLink, AdapterDataSchema schema, HierarchyNode node, NamedValues values, ReadOnlyAttributes attributes)
        {
            return CreateSettingsPromptModelCore(dataSourceLink, schema, node, values, attributes);
        }

        internal WebUIHandler<AdapterDataModeling> CreateModelingWebUIHandler(IDataSourceLinkExecutionContext executionContext)
        {
            var handler = CreateModelingWebUIHandlerCore(executionContext);
            // A null handler fails validation here, so callers never receive null. Adapters that
            // support custom modeling must override the Core method.
            Robustness.Validate(handler != null, "DataAdapter.CreateModelingWebUIHandlerCore must be overridden to support custom modeling.");
            return handler;
        }

        internal DataAdapterError TryGetUpdatedSchema(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, AdapterDataModeling adapterDataModeling, CancellationToken cancellationToken, out AdapterDataSchema adapterDataSchema)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetUpdatedSchema(adapterDataModeling, cancellationToken, out adapterDataSchema);
                if (error == null && adapterDataSchema == null)
                {
                    error = CreateAndLogInternalError("RefreshSchema", connection);
                }
                return error;
            }
        }

        internal DataAdapterError TryGetPromptDefinitions(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, AdapterDataSchema schema, CancellationToken cancellationToken, out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetPromptDefinitions(schema, cancellationToken, out promptDefinitions);
                if (error == null && promptDefinitions == null)
                {
                    error = CreateAndLogInternalError("GetPromptDefinitionsCore", connection);
                }
                return error;
            }
        }

        internal DataAdapterError TryGetDataForPrompt(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, AdapterDataSchema schema, PromptDefinition promptDefinition, SqlParameterCollection parameters, ValuesNode nodeToExpand, CancellationToken cancellationToken, out ValuesNode valuesNode)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.GetDataForPrompt(schema, promptDefinition, parameters, nodeToExpand, cancellationToken, out valuesNode);
                if (error == null && valuesNode == null)
                {
                    error = CreateAndLogInternalError("GetDataForPrompt", connection);
                }
                return error;
            }
        }

        internal DataAdapterError TryParsePromptValues(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, PromptDefinition promptDefinition, AdapterDataSchema adapterDataSchema, IReadOnlyList<string> valuesToParse, CancellationToken cancellationToken, out IReadOnlyList<ParsedPromptValue> parsedValues)
        {
            using (var connection = CreateConnection(executionContext, credentials))
            {
                var error = connection.ParsePromptValues(promptDefinition, adapterDataSchema, valuesToParse, cancellationToken, out parsedValues);
                if (error == null && parsedValues == null)
                {
                    error = CreateAndLogInternalError("ParsePromptValues", connection);
                }
                return error;
            }
        }

        internal ITableSelectionViewModel CreateCustomTableSelectionViewModel(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, ReadOnlyCollection<TableIdentity> sourceTables, ReadOnlyCollection<TableIdentity> selectedTables)
        {
            return CreateCustomTableSelectionViewModelCore(executionContext, credentials, sourceTables, selectedTables);
        }

        internal bool TryGetAlertUri(string tableName, out Uri uri)
            => TryGetAlertUriCore(tableName, out uri);

        /// <summary>
        /// Gets a value indicating the type of data adapter.
        /// </summary>
        protected abstract DataAdapterTypeIdentifier TypeIdentifierCore { get; }

        /// <summary>
        /// Gets information about the underlying data source of this <see cref="DataAdapter"/>.
        /// </summary>
        protected abstract DataSourceInfo ConnectionInfoCore { get; }

        /// <summary>
        /// Creates a custom <see cref="CubeViewHierarchyLoader"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="CubeViewHierarchyLoader"/> or <see langword="null"/> if it is not supported by this <see cref="DataAdapter"/>.
        /// </returns>
        protected virtual CubeViewHierarchyLoader CreateCubeHierarchyNodeLoaderCore()
        {
            return null;
        }

        /// <summary>
        /// Returns if a data table supports timeseries alerts.
        /// </summary>
        /// <param name="tableName">The table to get an alert uri.</param>
        /// <param name="uri">A string with a valid timeseries alerts uri.</param>
        [Protected]
        internal virtual bool TryGetAlertUriCore(string tableName, out Uri uri)
        {
            uri = null;
            return false;
        }

        /// <summary>
        /// Gets the <see cref="TokenSettingsProvider"/> for this adapter.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <returns>
        /// A <see cref="TokenSettingsProvider"/>.
        /// </returns>
        protected virtual TokenSettingsProvider GetTokenSettingsProviderCore(IDataAdapterExecutionContext executionContext)
        {
            return null;
        }

        /// <summary>
        /// Creates an <see cref="ITableSelectionViewModel"/> object to be used to present an alternative model for configuring
        /// relations between tables.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials to use when connecting to the data source.
        /// </param>
        /// <param name="sourceTables">
        /// The available (unselected) source tables.
        /// </param>
        /// <param name="selectedTables">
        /// The selected tables.
        /// </param>
        /// <returns>
        /// A <see cref="ITableSelectionViewModel"/> object for the given adapter or <see langword="null"/> if not implemented.
        /// </returns>
        protected virtual ITableSelectionViewModel CreateCustomTableSelectionViewModelCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, ReadOnlyCollection<TableIdentity> sourceTables, ReadOnlyCollection<TableIdentity> selectedTables)
        {
            return null;
        }

        /// <summary>
        /// Creates a <see cref="WebUIHandler"/> providing a model for this <see cref="DataAdapter"/>
        /// used for configuring the model.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <returns>
        /// A <see cref="WebUIHandler"/> or <see langword="null"/> if this <see cref="DataAdapter"/>
        /// doesn't support user defined models (optional).
        /// </returns>
        protected virtual WebUIHandler<AdapterDataModeling> CreateModelingWebUIHandlerCore(IDataSourceLinkExecutionContext executionContext)
        {
            return null;
        }

        /// <summary>
        /// Retrieves whether this instance has a custom prompt model (optional).
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if this instance has a custom prompt model; <see langword="false"/> otherwise.
        /// </returns>
        protected virtual bool HasCustomCredentialsPromptModelCore()
            => false;

        /// <summary>
        /// Creates a data adapter credentials prompt model for this <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="name">
        /// The name of the data source.
        /// </param>
        /// <param name="allowSkip">
        /// Will be set to true if the prompt should allow skipping the prompt for this data source.
        /// </param>
        /// <param name="canUseCachedData">
        /// Can the model use cached data to get an updated list of data sources.
        /// </param>
        /// <returns>
        /// A <see cref="DataAdapterCredentialsPromptModelBase"/> for this <see cref="DataAdapter"/>.
        /// </returns>
        protected virtual DataAdapterCredentialsPromptModelBase CreatePromptModelCore(IDataAdapterExecutionContext executionContext, string name, bool allowSkip, bool canUseCachedData)
            => throw new NotSupportedException("DataAdapter does not support prompt model.");

        /// <summary>
        /// Creates a data adapter credentials prompt model for this <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="options">
        /// The options for the credentials prompt.
        /// </param>
        /// <returns>
        /// An <see cref="AdapterCredentialsPromptModelBase"/> for this <see cref="DataAdapter"/>.
        /// </returns>
        protected virtual AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
            => throw new NotSupportedException("DataAdapter does not support prompt model.");

        protected virtual DataAdapterSettingsPromptModel CreateSettingsPromptModelCore(IDataSourceLinkExecutionContext dataSourceLink, AdapterDataSchema schema, HierarchyNode node, NamedValues values, ReadOnlyAttributes attributes)
            => null;

        /// <summary>
        /// Creates the <see cref="DataAdapterResources"/> for this <see cref="DataAdapter"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="DataAdapterResources"/> object.
        /// </returns>
        protected virtual DataAdapterResources GetAdapterResourcesCore()
        {
            return null;
        }

        /// <summary>
        /// Serializes additional metadata for the data adapter.
        /// </summary>
        /// <param name="writer">The writer to serialize to.</param>
        protected virtual void WriteToXmlCore(XmlWriter writer)
        {
        }

        /// <summary>
        /// The log entry names the connection type and its assembly, which points to the adapter
        /// implementation that broke the rule that results are non-null on success. The error
        /// returned to the caller carries only the method name.
        /// </summary>
        private static DataAdapterMethodError CreateAndLogInternalError(string methodName, DataAdapterConnection connection)
        {
            var connectionType = connection.GetType();
            Log.ErrorFormat("The {0} method name for the {1} returned a null reference as the output variable (assembly '{2}').", methodName, connectionType.Name, connectionType.Assembly.FullName);

            return DataAdapterMethodError.CreateInternalError(Resources.DataAdapterInternalError_NullValueReturned.FormatInvariant(methodName));
        }

        /// <summary>
        /// Tries to execute a query against the underlying data source.
        /// The result is written using the <paramref name="resultWriter"/>.
        /// </summary>
        /// <param name="executionContext">
        /// The current execution context.
        /// </param>
        /// <param name="credentials">
        /// The credentials used connect to the data source.
        /// </param>
        /// <param name="query">
        /// The query to execute.
        /// </param>
        /// <param name="schema">
        /// The schema for the requested query.
        /// </param>
        /// <param name="resultWriter">
        /// A <see cref="QueryResultWriter"/> taking care of exporting the data read from the fetcher.
        /// </param>
        /// <param name="logContext">
        /// The log context for the request.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to check for cancellation.
        /// </param>
        /// <returns>
        /// An error, if any, that occurred while retrieving the requested
        /// DataTables. If there was no errors, <see langword="null"/> is returned.
        /// </returns>
        public DataAdapterError TryExecuteQuery(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
        {
            // The query is transformed and personalized parameters are added before any connection
            // is opened, so a rejected custom query or a missing parameter service returns an
            // error without connecting to the data source. The out argument reuses the query
            // parameter, so from here on the method works only with the prepared query.
            DataAdapterError error = TryPrepareQuery(executionContext, query, schema, logContext, out query);
            if (error != null)
            {
                return error;
            }

            using (var connection = CreateConnection(executionContext, credentials))
            {
                // When the adapter declares its own query tracker, execution goes straight to the
                // connection and the native tracker service is bypassed. Wrapping it as well would
                // track the query twice.
                if (Capabilities.HasCustomQueryTracker)
                {
                    return connection.ExecuteQuery(query, schema, resultWriter, logContext, cancellationToken);
                }

                var attrs = new Dictionary<string, string>();
                // The database user is recorded only when credentials are present. For null
                // credentials the attribute set stays empty, which is the normal case for adapters
                // that connect without credentials.
                credentials?.Value.Handle(x => attrs["DatabaseUser"] = x.Username, _ => { });

                var dataSourceInfo = new ReadOnlyAttributes(attrs);
                var queryExecutionInfo = new MutableQueryExecutionInfo
                {
                    QueryString = query.PrettyPrint(),
                    DataSourceType = TypeIdentifier,
                    LogContext = new ReadOnlyAttributes(logContext),
                    DataSourceInfo = dataSourceInfo
                }.AsImmutable();

                // The tracker receives a delegate instead of a result, so the connection executes
                // inside the tracked scope. The connection is disposed only after the tracker
                // returns, because the using block encloses this call.
                return executionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(queryExecutionInfo, diag => connection.ExecuteQuery(query, schema, resultWriter, logContext, cancellationToken), cancellationToken);
            }
        }

        internal DataAdapterDirectQueryResult TryExecuteDirectQuery(IDataSourceLinkExecutionContext dataSourceLink, AdapterCredentialsValue credentials, SqlQuery query, AdapterDataSchema schema, IDictionary<string, string> logContext, CancellationToken cancellationToken)
        {
            DataAdapterError error = TryPrepareQuery(dataSourceLink, query, schema, logContext, out query);

            if (error != null)
            {
                return new DirectQueryErrorResult(error);
            }

            using (var connection = CreateConnection(dataSourceLink, credentials))
            {
                return connection.ExecuteDirectQuery(dataSourceLink, query, schema, logContext, cancellationToken);
            }
        }

        /// <summary>
        /// Common transformations are applied first, then personalized parameters. The out query is
        /// overwritten by the second step even when that step returns an error, in which case it
        /// holds the transformed query.
        /// </summary>
        private DataAdapterError TryPrepareQuery(IDataAdapterExecutionContext executionContext, SqlQuery query, AdapterDataSchema schema, IDictionary<string, string> logContext, out SqlQuery preparedQuery)
        {
            preparedQuery = PerformCommonTransformations(query, schema.DataSchema, logContext);

            return AddUsersAndGroupsToQueryParameters(executionContext, preparedQuery, schema, out preparedQuery);
        }

        /// <summary>
        /// The shown code rejects custom-query tables only when they are actually referenced by the
        /// query, and only when the custom-query setting is off. Personalized parameters are added
        /// if at least one referenced table asks for them. If the query references no schema
        /// tables, the query is returned unchanged with no error.
        /// </summary>
        private static DataAdapterMethodError AddUsersAndGroupsToQueryParameters(IDataAdapterExecutionContext executionContext, SqlQuery query, AdapterDataSchema schema, out SqlQuery transformedQuery)
        {
            transformedQuery = query;

            var tableReferenceFinder = new TableReferenceFinder();
            tableReferenceFinder.Visit(query);

            bool useUsersAndGroups = false;
            // Table names found by the visitor are matched against the schema tables by name. A
            // table that the query references but that is missing from the schema is simply
            // skipped here.
            foreach (var table in schema.DataSchema.Tables.Where(t => tableReferenceFinder.TableNames.Contains(t.Name)))
            {
                if (!Properties.Settings.Default.AllowCustomQueries && table.IsCustomQuery)
                {
                    Log.Error("Trying to execute a custom query when custom queries have been disabled.");
                    return new DataAdapterInternalError("Custom Queries have been disabled.");
                }

                // This is an OR across tables: a single referenced table that uses users and
                // groups is enough to personalize the whole query.
                useUsersAndGroups |= table.UseUsersAndGroups;
            }

            if (useUsersAndGroups)
            {
                var updatedParameters = query.Parameters;
                var error = TryAddUsersAndGroups(executionContext, ref updatedParameters);

                if (error != null)
                {
                    return error;
                }

                // The query is rebuilt with every clause kept and only the parameter collection
                // replaced. Any new clause added to SqlQuery must also be carried over here, or it
                // will be dropped.
                transformedQuery = new SqlQuery(query.SelectClause, query.FromClause, query.WhereClause, query.GroupByClause, query.HavingClause, query.OrderByClause, updatedParameters);
            }

            return null;
        }

        /// <summary>
        /// The existing parameters are copied into a dictionary that the service fills in. The
        /// caller's collection is replaced only after the service succeeds, so on failure the ref
        /// argument still holds the original parameters. If two parameters share a key,
        /// ToDictionary throws instead of returning an error.
        /// </summary>
        private static DataAdapterMethodError TryAddUsersAndGroups(IDataAdapterExecutionContext executionContext, ref SqlParameterCollection parameters)
        {
            var personalizedParameters = parameters.ToDictionary(p => p.Key, p => p.Value);
            var service                = executionContext.GetService<IPersonalizedParametersService>();

            if (service == null)
            {
                return DataAdapterMethodError.CreateInternalError("No personalized parameter service was found.");
            }

            if (!service.TryProvideParameters(personalizedParameters))
            {
                return DataAdapterMethodError.CreateInternalError("Personalized parameters could not be provided.");
            }

            parameters = new SqlParameterCollection(personalizedParameters);

            return null;
        }

        /// <summary>
        /// On success the caller owns the returned connection and must dispose it once streaming is
        /// done. On any error the connection is disposed here and the out value is set to null, so
        /// the caller never receives a connection it would have to clean up after a failure.
        /// </summary>
        internal DataAdapterError TryExecuteStreamingQuery(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, SqlQuery query, AdapterDataSchema schema, StreamingQueryCallback resultCallback, IDictionary<string, string> logContext, out DataAdapterConnection adapterConnection, CancellationToken cancellationToken)
        {
            // The common transformations run before the connection is created. Only the
            // users-and-groups step below comes after it, so a failure there has to dispose an
            // already open connection.
            query = PerformCommonTransformations(query, schema.DataSchema, logContext);

            adapterConnection = CreateConnection(executionContext, credentials);

            DataAdapterError error = AddUsersAndGroupsToQueryParameters(executionContext, query, schema, out query);

            if (error != null)
            {
                // This mirrors the failure path further down. Disposing here and nulling the out
                // value keeps the rule that a returned error never comes with a live connection.
                adapterConnection.Dispose();
                adapterConnection = null;
                return error;
            }

            error = adapterConnection.ExecuteStreamingQuery(query, schema, resultCallback, logContext, cancellationToken);

            if (error != null)
            {
                adapterConnection.Dispose();
                adapterConnection = null;
                return error;
            }

            return null;
        }

        internal DataAdapterConnection CreateConnection(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            => ConnectCore(executionContext, credentials);

        /// <summary>
        /// Connects the adapter to the underlying data source.
        /// </summary>
        /// <param name="executionContext">The current execution context.</param>
        /// <param name="credentials">Credentials used to connect to the data source.</param>
        /// <returns>A <see cref="DataAdapterConnection"/>.</returns>
        protected abstract DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials);

        /// <summary>
        /// The order of these steps matters. Unnesting runs first and only for adapters that
        /// aggregate implicitly. Constant folding then runs before the row-value optimization, and
        /// tuple rewriting follows that optimization. The schema annotation is always the last
        /// step, so it sees the final shape of the query.
        /// </summary>
        private SqlQuery PerformCommonTransformations(SqlQuery query, DataSchema dataSchema, IDictionary<string, string> logContext)
        {
            // Each stage logs only when transformation logging is enabled, which avoids the cost
            // of ToString on large queries in normal runs.
            if (QueryLogHelper.IsQueryTransformationLoggingEnabled) QueryLogHelper.LogQueryTransformation("ExecuteQuery - before transformation", query.ToString(), logContext);

            if (Capabilities.PerformsImplicitAggregation)
            {
                query = UnnestSqlQueryTransformation.UnnestAggressive(query);

                if (QueryLogHelper.IsQueryTransformationLoggingEnabled) QueryLogHelper.LogQueryTransformation("ExecuteQuery - after unnest transformation", query.ToString(), logContext);
            }

            query = ConstantFoldingAndPropagation.Execute(query);

            if (QueryLogHelper.IsQueryTransformationLoggingEnabled) QueryLogHelper.LogQueryTransformation("ExecuteQuery - after constant folding and propagation", query.ToString(), logContext);

            query = RowValuesTransformation.Optimize(query);

            if (QueryLogHelper.IsQueryTransformationLoggingEnabled) QueryLogHelper.LogQueryTransformation("ExecuteQuery - after optimizing tuples-in expressions", query.ToString(), logContext);

            // If tuple expressions are not supported, rewrite them to equivalent relational expressions
            if (!Capabilities.SqlQueryCapabilities.SupportsTuples)
            {
                query = RowValuesTransformation.RewriteToRelationalExpressions(query);

                if (QueryLogHelper.IsQueryTransformationLoggingEnabled) QueryLogHelper.LogQueryTransformation("ExecuteQuery - after rewriting tuples-in expressions", query.ToString(), logContext);
            }

            // Annotation runs after every rewrite, so nodes created by the earlier transformations
            // are annotated as well.
            query = DataSchemaAnnotationVisitor.Execute(query, dataSchema);
            return query;
        }
    }
}
