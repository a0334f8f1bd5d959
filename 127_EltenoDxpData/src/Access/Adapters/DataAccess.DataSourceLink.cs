using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using log4net.Core;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Adapters.Proxy;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using static Elteno.Dxp.Internal.Diagnostics.WebLogger;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Adapters
{
	[Serializable]
	internal class DataAccessDataSourceLink : XmlSerializableObject, ISerializable
	{
		/// <summary>
		/// The class-wide logger is used for diagnostics. Query outcomes go to the separate query
		/// log below.
		/// </summary>
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataAccessDataSourceLink));

		/// <summary>
		/// A separate query logger, so query execution logging can be switched on and off
		/// independently of diagnostic logging.
		/// </summary>
		private static readonly LogHelper QueryLogHelper = new LogHelper("Elteno.Dxp.Data.Queries.External");

		/// <summary>
		/// <para>
		/// Whether server-side connections may be bypassed (if they fail) bypassed in favor of a regular,
		/// local connection. This is <see langword="true"/> in Elteno Desktop, and <see langword="false"/> in Elteno Server and the Web Player.
		/// </para>
		/// </summary>
		/// <remarks>
		/// Note that the stand-in will do the same thing when exporting a data source link back into XML.
		/// This ensures that all data sources contained in the analysis file are functional for all clients,
		/// since the Web Player cannot use regular local data connections.
		/// </remarks>
		private static readonly bool AllowNonServerSideFallback = Elteno.Dxp.Data.Properties.Settings.Default.DataAccess_AllowNonServerSideFallback;

		public const string XmlLocalName = "DataSourceLink";
		public const string TypeIdPropertyName = "Elteno.Connector";
		public const string AliasPropertyName = "Elteno.ConnectorAlias";
		private const string AdapterInfoPropertyName = "AdapterInfo";
		private const string IsProxyPropertyName = "IsProxy";

		private const string TypeIdXmlAttributeName = "AdapterTypeId";
		private const string AliasNameXmlAttributeName = "AdapterAliasName";

		private readonly DataAdapterCredentialsSettings credentialSettings;

		private readonly DataAdapter dataAdapter;
		private readonly DataAdapterTypeIdentifier dataAdapterTypeIdentifier;
		private readonly DataAdapterAliasName adapterAliasName;

		public delegate DataAdapterError QueryResultProvider(QueryResultWriter resultWriter);

		private delegate DataAdapterError AdapterMethodDelegate(CancellationToken cancellationToken);

		public DataAccessDataSourceLink(DataAdapter dataAdapter, DataAdapterTypeIdentifier dataAdapterTypeIdentifier,
				DataAdapterCredentialsSettings credentialSettings = null, DataAdapterAliasName adapterAliasName = null)
		{
			this.dataAdapter = dataAdapter;
			this.dataAdapterTypeIdentifier = dataAdapterTypeIdentifier;
			// A null credentials setting is normalised to NotApplicable, so CredentialSettings is
			// never null.
			this.credentialSettings = credentialSettings ?? DataAdapterCredentialsSettings.NotApplicable;
			this.adapterAliasName = adapterAliasName;
		}

		/// <summary>
		/// Serialization constructor, the counterpart of GetObjectData. It reads the XML that
		/// WriteToXml produced and rebuilds the adapter from it.
		/// </summary>
		private DataAccessDataSourceLink(SerializationInfo info, StreamingContext context)
		{
			var xml = ReadXmlFromString(info.GetString("Xml"));
			var dataSourceLinkElement = (XmlElement)xml.SelectRequiredElement(XmlLocalName);
			var dataAdapterElement = (XmlElement)dataSourceLinkElement.SelectSingleNode("DataAdapter");
			var adapterRegistry = GlobalDataAdapterRegistry.GetRegistry(context);

			dataAdapterTypeIdentifier = new DataAdapterTypeIdentifier(dataSourceLinkElement.ReadAttribute(TypeIdXmlAttributeName, String.Empty));
			adapterAliasName = ReadAliasName(dataSourceLinkElement);

			// GetObjectData writes the proxy flag only for non-persistence contexts, so a
			// missing flag is read as a non-proxy link.
			if (info.GetValueOrDefault(IsProxyPropertyName, false))
			{
				// A proxy is rebuilt from the serialized adapter info. It does not contact the
				// server again or consult the registry.
				var adapterInfo = new DataAdapterInfo(JsonBundle.Deserialize(info.GetString(AdapterInfoPropertyName)));
				dataAdapter = new ProxyAdapter(dataSourceLinkElement, adapterInfo);
			}
			else
			{
				// The type id is used as stored, without the registry or server redirects that
				// Load applies.
				var factory = adapterRegistry.GetDataAdapterFactory(dataAdapterTypeIdentifier);
				var deserializationContext = CreateDeserializationContext(dataSourceLinkElement);
				dataAdapter = TryCreateAdapter(factory, dataAdapterElement, deserializationContext);
			}

			var credentialsSettingsElement = (XmlElement)dataSourceLinkElement.SelectRequiredElement("DataAdapterCredentialsSettings");
			credentialSettings = new DataAdapterCredentialsSettings(credentialsSettingsElement, dataAdapter);
		}

		/// <summary>
		/// Proxy adapters never run direct queries, whatever the capabilities report.
		/// </summary>
		private bool UseDirectQueryExecution => !IsProxy && this.DataAdapter.Capabilities.SupportsDirectQueryExecution;

		/// <summary>
		/// The credentials settings.
		/// </summary>
		public DataAdapterCredentialsSettings CredentialSettings => credentialSettings;

		/// <summary>
		/// Gets the data adapter.
		/// </summary>
		public DataAdapter DataAdapter => dataAdapter;

		/// <summary>
		/// Type of the adapter.
		/// </summary>
		public DataAdapterTypeIdentifier TypeId => dataAdapterTypeIdentifier;

		/// <summary>
		/// The name of the connector alias.
		/// </summary>
		public DataAdapterAliasName AliasName => adapterAliasName;

		/// <summary>
		/// Whether the data source link can be used.
		/// </summary>
		public bool IsAvailable => CheckIfAdapterIsAvailable() is null;

		public DataAdapterAuthenticationMethod AuthenticationMethod => credentialSettings.AuthenticationMethod;

		private bool IsProxy => dataAdapter is ProxyAdapter;

		/// <summary>
		/// A missing or empty attribute both mean no alias, so the alias is null, never an empty
		/// name.
		/// </summary>
		private static DataAdapterAliasName ReadAliasName(XmlElement element)
		{
			string name = element.ReadAttribute(AliasNameXmlAttributeName, (string)null);
			return String.IsNullOrEmpty(name) ? null : new DataAdapterAliasName(name);
		}

		/// <summary>
		/// The context needs to know whether database credentials are used before the adapter
		/// exists, so it reads that straight from the credentials XML.
		/// </summary>
		private static DataAdapterDeserializationContext CreateDeserializationContext(XmlElement element)
		{
			var credentialSettingsElement = (XmlElement)element.SelectRequiredElement("DataAdapterCredentialsSettings");
			var useDatabaseCredentials = DataAdapterCredentialsSettings.UsesDatabaseCredentials(credentialSettingsElement);

			var adapterAliasName = ReadAliasName(element);

			return new DataAdapterDeserializationContext(useDatabaseCredentials, adapterAliasName);
		}

		/// <summary>
		/// Load a data source link from xml.
		/// </summary>
		/// <param name="element">Xml element with the contents of the data source.</param>
		/// <param name="adapterRegistry">Registry containing information about adapters.</param>
		/// <param name="dataAccessClient">
		/// If non-<see langword="null"/>, server-side support is enabled. The client
		/// will be used for communicating with the Elteno Server to initialize server-side adapters.
		/// </param>
		/// <returns>The data source link.</returns>
		public static DataAccessDataSourceLink Load(XmlElement element, GlobalDataAdapterRegistry adapterRegistry, DataAccessClient dataAccessClient)
		{
			var dataAdapterElement = (XmlElement)element.SelectSingleNode("DataAdapter");
			var dataAdapterTypeId = new DataAdapterTypeIdentifier(element.ReadAttribute(TypeIdXmlAttributeName, String.Empty));
			var adapterAliasName = ReadAliasName(element);

			// Registry redirects are applied before the server-side redirect, so a server redirect
			// sees the already remapped id.
			dataAdapterTypeId = adapterRegistry.RedirectTypeId(dataAdapterTypeId);

			// This checks if the server-side approach is requested.
			bool useServerSide = dataAccessClient != null && dataAccessClient.UseServerSide;

			// If the user wants server side support, and the data adapter type is included in
			// the list of redirects, then redirect the type id to the proxy adapter.
			if (useServerSide)
			{
				// Only server-side mode may redirect the id, for example to the proxy adapter
				// type.
				dataAdapterTypeId = dataAccessClient.RedirectTypeId(dataAdapterTypeId);
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Creating adapter '{0}'.", dataAdapterTypeId.Name);
			}

			DataAdapter dataAdapter;
			if (useServerSide)
			{
				// If server side support has been requested try to create a proxy adapter.
				dataAdapter = CreateProxyAdapter(element, dataAdapterElement, adapterRegistry, dataAdapterTypeId, dataAccessClient);
			}
			else if (GlobalDataAdapterRegistry.IsDisabled(dataAdapterTypeId))
			{
				Logger.DebugFormat("The adapter '{0}' has been disabled on this machine.", dataAdapterTypeId.Name);
				dataAdapter = new StandInDataAdapter(Elteno.Dxp.Data.Properties.Resources.AdapterDisabledMessage, null, dataAdapterElement);
			}
			else
			{
				// Server side isn't enabled, this must be a regular, local, data source, as in Elteno Desktop.
				Logger.DebugFormat("Server-side is not enabled, creating a regular local adapter for '{0}'.", dataAdapterTypeId.Name);
				dataAdapter = CreateLocalAdapter(adapterRegistry, dataAdapterTypeId, dataAdapterElement, CreateDeserializationContext(element));
			}

			var credentialsSettingsElement = (XmlElement)element.SelectRequiredElement("DataAdapterCredentialsSettings");
			// Credential settings are read after the adapter exists because their constructor
			// takes the adapter.
			var credentialSettings = new DataAdapterCredentialsSettings(credentialsSettingsElement, dataAdapter);

			return new DataAccessDataSourceLink(dataAdapter, dataAdapterTypeId, credentialSettings, adapterAliasName);
		}

		/// <summary>
		/// Opens data adapter configuration from the library.
		/// </summary>
		/// <param name="internalLibraryManager">Library to open the connector configuration from.</param>
		/// <param name="libraryEntry">Object defining where the content is located in the library.</param>
		/// <param name="adapterRegistry">Registry containing information about adapters.</param>
		/// <param name="dataAccessClient">
		/// If non-<see langword="null"/>, indicates that server-side support should be enabled. The client
		/// will be used for communicating with the Elteno Server to initialize server-side adapters.
		/// </param>
		/// <returns>The new data adapter.</returns>
		public static DataAccessDataSourceLink OpenFromLibrary(InternalLibraryManager internalLibraryManager, LibraryEntry libraryEntry, GlobalDataAdapterRegistry adapterRegistry, DataAccessClient dataAccessClient)
		{
			// The library content is copied to a temporary file. The finally block deletes it on
			// every path, including cancellation.
			var tempFilePath = internalLibraryManager.LoadContent(libraryEntry);

			try
			{
				using (var stream = File.OpenRead(tempFilePath))
				{
					var document = SafeXmlHelper.LoadXmlDocument(stream);

					var element = (XmlElement)document.SelectRequiredElement(XmlLocalName);

					var dataSourceLink = Load(element, adapterRegistry, dataAccessClient);

					DataAccessLogging.LogOpenDataSource(new DataAdapterExecutionContext(AnalysisServices.CurrentServiceProvider), dataSourceLink, new DataAccessLibraryItem(libraryEntry));

					return dataSourceLink;
				}
			}
			catch (CanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Every other failure, including XML or adapter creation errors, reaches callers
				// as a SerializationException with the cause kept as inner exception.
				throw new SerializationException("Failed to open data source from library.", ex);
			}
			finally
			{
				InternalIOUtilities.TryDeleteFile(tempFilePath);
			}
		}

		/// <summary>
		/// Creates a new <see cref="DataAccessDataSourceLink"/> from a <see cref="DataAdapterViewModel"/>.
		/// </summary>
		/// <param name="typeId">The type id of the adapter to create.</param>
		/// <param name="aliasName">The alias name of the adapter to create.</param>
		/// <param name="viewModel">The adapter view model containing the necessary information for building a new <see cref="DataAccessDataSourceLink"/>.</param>
		/// <param name="persistenceOption">The persistence option for the credentials that are specified in the connection dialog.</param>
		/// <param name="credentialsProfile">The credentials profile that was selected in the connection dialog.</param>
		/// <param name="transientCredentialsBuilder">Contains the transient credentials, if any. This can be null if persistence option is not <see cref="CredentialsPersistenceOption.DontSave"/>. Otherwise, if specified, then the credentials will be committed to this object. If the builder contains null credentials when committing, the credentials from 'credentialsViewModel' will be used.</param>
		/// <returns>The new <see cref="DataAccessDataSourceLink"/>.</returns>
		public static DataAccessDataSourceLink Create(DataAdapterTypeIdentifier typeId, DataAdapterAliasName aliasName, DataAdapterViewModel viewModel, CredentialsPersistenceOption persistenceOption, AdapterCredentialsProfileName credentialsProfile, TransientCredentialsBuilder transientCredentialsBuilder)
		{
			var dataAdapter = viewModel.Build();

			var authenticationMethod = dataAdapter.CompatibilityGetAuthenticationMethod(viewModel.CredentialSettings.UseDatabaseCredentials);
			var credentialsSettings = DataAdapterCredentialsSettings.Create(viewModel.CredentialSettings, authenticationMethod, persistenceOption, credentialsProfile, transientCredentialsBuilder);

			return new DataAccessDataSourceLink(dataAdapter, typeId, credentialsSettings, aliasName);
		}

		/// <summary>
		/// Prompts the user for credentials, if needed. In server-side mode, two levels of credentials may
		/// be prompted for, in that case this method may return multiple requests which will need to be executed.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="credentialsBuilder">The target of the credentials, if needed.</param>
		/// <param name="name">A name to display in the prompt.</param>
		/// <param name="allowSkip">Whether the user will be allowed to "skip" authentication in the prompt.</param>
		/// <param name="canUseCachedData">Whether the user is allowed to choose using cached data in the prompt.</param>
		/// <returns>One or more <see cref="PromptRequest"/> instances that must be executed.</returns>
		public IEnumerable<PromptRequest> PromptForCredentialsIfNeeded(DataAdapterExecutionContext executionContext, TransientCredentialsBuilder credentialsBuilder, string name, bool allowSkip, bool canUseCachedData)
		{
			var authenticationHandler = GetAuthenticationHandler(executionContext);

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Prompting for '{0}' credentials.", authenticationHandler.GetType().Name);
			}

			// Credentials already present in the builder mean the user was prompted earlier in
			// this flow, so nothing is yielded.
			if (credentialsBuilder.Credentials != null)
			{
				Logger.Debug("Prompting for credentials is not needed.");
				yield break;
			}

			var needsToPrompt = NeedsToPromptForCredentials(authenticationHandler);
			if (!needsToPrompt.NeedsToPrompt)
			{
				yield break;
			}

			var promptModel = CreateCredentialsPromptModel(executionContext, name, allowSkip, canUseCachedData, needsToPrompt.Consent);
			var request = new PromptRequest(promptModel);
			// This is an iterator. The code after this yield runs only when the caller asks for
			// the next item, which must happen after the prompt has been executed.
			yield return request;

			// Throws if the prompt was cancelled or failed. A plain skip leaves null credentials
			// and ends with no error.
			request.ValidateAndThrowExceptionIfNecessary();

			if (promptModel.Credentials == null)
			{
				Logger.Debug("The user entered invalid credentials.");
				yield break;
			}

			Logger.Debug("The user entered valid credentials.");
			// Raw prompt credentials pass through the handler first, which may turn them into
			// their final form, such as tokens.
			credentialsBuilder.Credentials = authenticationHandler.HandleCredentialsPromptResult(promptModel.Credentials);
		}

		/// <summary>
		/// Handle the result of a credentials prompt.
		/// </summary>
		/// <param name="executionContext">The execution context in which the operation is executed.</param>
		/// <param name="promptedCredentials">The result of the credentials prompt.</param>
		/// <returns>Processed credentials ready to use.</returns>
		public AdapterCredentials HandleCredentialsPromptResult(DataAdapterExecutionContext executionContext, AdapterCredentials promptedCredentials)
		{
			var handler = GetAuthenticationHandler(executionContext);
			return handler.HandleCredentialsPromptResult(promptedCredentials);
		}

		/// <summary>
		/// Returns a result object describing whether <see cref="PromptForCredentialsIfNeeded"/> needs
		/// to prompt the user for credentials. The <see cref="NeedsToPromptResult.Consent"/> property
		/// would determine how to show the appropriate message to the user when prompting.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <returns>A result object describing whether <see cref="PromptForCredentialsIfNeeded"/> needs to prompt the user for credentials.</returns>
		public NeedsToPromptResult NeedsToPromptForCredentials(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials)
		{
			if (transientCredentials != null)
			{
				Logger.Debug("Prompting for credentials is not needed.");
				return new NeedsToPromptResult(false);
			}

			var authenticationHandler = GetAuthenticationHandler(executionContext);
			return NeedsToPromptForCredentials(authenticationHandler);
		}

		/// <summary>
		/// Any failure, an undecided result or an error answer all count as no prompt needed. A
		/// failing handler therefore never blocks the user with a prompt.
		/// </summary>
		private static NeedsToPromptResult NeedsToPromptForCredentials(IAuthenticationHandler handler)
		{
			Either<NeedsToPromptResult, DataAdapterError> result = null;
			var error = ExecuteAdapterMethod(null, (ct) =>
			{
				result = handler.NeedsToPromptForCredentials(ct);
				return null;
			});

			if (result is null || result.IsRight || error is not null)
			{
				Logger.Debug("Unable to determine whether prompting for credentials is needed. Assume prompting is not needed.");
				return new NeedsToPromptResult(false);
			}

			var needsToPrompt = result.Left.NeedsToPrompt;
			Logger.DebugFormat("Needs to prompt: {0}", needsToPrompt);
			return result.Left;
		}

		/// <summary>
		/// Creates the <see cref="TableSelectionViewModel"/> which is used in the table selection step of the connection wizard.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="sourceTables">The list of tables to select from in the table selection view model.</param>
		/// <param name="selectedTables">The list of initially selected tables.</param>
		/// <returns>A <see cref="TableSelectionViewModel"/>.</returns>
		public ITableSelectionViewModel CreateCustomTableSelectionViewModel(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, ReadOnlyCollection<TableIdentity> sourceTables, ReadOnlyCollection<TableIdentity> selectedTables)
		{
			// Credentials embedded in the analysis take precedence over transient ones for the
			// adapter's custom view model. The generic fallback receives only the transient ones.
			var credentials = CredentialSettings.EmbeddedCredentials ?? transientCredentials;
			var viewModel = dataAdapter.CreateCustomTableSelectionViewModel(executionContext, AdapterCredentialsValue.Create(credentials), sourceTables, selectedTables);
			return viewModel ?? new GenericTableSelectionViewModel(executionContext, this, transientCredentials, sourceTables, selectedTables);
		}

		public DataAdapterViewModel CreateViewModel(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials)
		{
			// Only two of the four authentication cases return credentials: the database one gives
			// the transient credentials, and the token one gives the profile token. All others
			// give null.
			var credentials = AuthenticationMethod.Handle<AdapterCredentials>(null,
				() => transientCredentials,
				null,
				() =>
				{
					// Token credentials are looked up only when a profile is used. Otherwise the
					// view model is built without credentials.
					if (CredentialSettings.PersistenceOption != CredentialsPersistenceOption.UseProfile)
					{
						return null;
					}

					var handler = GetAuthenticationHandler(executionContext);

					var error = handler.GetCredentialsInfo(transientCredentials, CancellationToken.None, out CredentialsInfo info);
					if (error != null)
					{
						Logger.Debug("Failed to get current token when preparing adapter view model.");
						return null;
					}

					// The info is disposed after its credentials are read, so the returned value
					// must not depend on it staying alive.
					using (info)
					{
						return info.Credentials;
					}
				});

			var credentialSettingsViewModel = CredentialSettings.CreateViewModel(credentials);
			// Any missing service or factory along the chain gives a null view model instead of an
			// exception.
			var viewModel = executionContext.GetService<GlobalDataAdapterRegistry>()
			                                ?.GetDataAdapterFactory(dataAdapterTypeIdentifier)
			                                ?.CreateViewModel(executionContext, credentialSettingsViewModel, DataAdapter, AliasName);
			return viewModel;
		}

		/// <summary>
		/// Executes a query.
		/// </summary>
		/// <param name="query">The query to execute.</param>
		/// <param name="adapterDataSchema">The schema for the adapter.</param>
		/// <param name="cacheSettings">The cache settings for the data source.</param>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="logContext">A dictionary object for sending information to the adapter (from core logging). This dictionary should be used to pass over information to the IronPython scripts so the execution can be correlated to the usage context.</param>
		/// <param name="partialTableCallback">The callback to be used for partial tables.</param>
		/// <param name="cancellationToken">The cancellation token</param>
		/// <returns>The method result which contains the result or error.</returns>
		public DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteQuery(SqlQuery query, AdapterDataSchema adapterDataSchema, CacheSettingsForDataAccessSource cacheSettings, DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, IDictionary<string, string> logContext, PartialTableCallback partialTableCallback, CancellationToken? cancellationToken)
		{
			// Custom SQL tables referenced by the query are checked for trust and licence first,
			// before any credentials are resolved or any connection is opened.
			if (!IsQueryTrusted(query, adapterDataSchema, executionContext, out var error))
			{
				return new DataAdapterMethodResult<DataAdapterQueryResultContent>(error);
			}

			error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				var result = new DataAdapterMethodResult<DataAdapterQueryResultContent>(error);
				return result;
			}

			// The query is not run here. The delegate is handed either to the cache, which may run
			// it on a miss, or is called directly below.
			Func<DataAdapterMethodResult<DataAdapterQueryResultContent>> resultProvider = () => ExecuteQueryAndCreateTable(executionContext,
				credentialsInfo, DataAdapter, query, adapterDataSchema, logContext, partialTableCallback, cancellationToken);

			// Direct execution replaces the normal provider only for non-proxy adapters that
			// advertise it. Proxy adapters always use the SBDF path.
			if (UseDirectQueryExecution)
			{
				resultProvider = () => ExecuteDirectQuery(query, adapterDataSchema, executionContext,
					credentialsInfo, logContext, cancellationToken);
			}

			// credentialsInfo is disposed when this block ends, so the provider must finish inside
			// it. The cache call below runs it synchronously for that reason.
			using (credentialsInfo)
			{
				if (cacheSettings.IsCachingEnabled)
				{
					var dataAccessManager = executionContext.GetService<DataAccessManager>();
					var dataImportSettings = executionContext.GetService<DataImportSettings>();

					// The cache key takes in the credentials' cache key and the current time,
					// besides the schema, adapter and query. Users with different credentials
					// therefore never share an entry.
					var cacheKey = DataAccessManager.GetDataAccessCacheKey(
						cacheSettings,
						dataImportSettings,
						adapterDataSchema, TypeId, DataAdapter, query, AuthenticationMethod, credentialsInfo.CacheKeyCredentials, System.DateTime.Now);

					var cxxSession = executionContext.GetService<CxxSession>();

					return dataAccessManager.Cache.GetAdapterQueryResult(cxxSession, cacheKey, resultProvider);
				}
				else
				{
					return resultProvider();
				}
			}
		}

		DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteDirectQuery(SqlQuery query, AdapterDataSchema adapterDataSchema,
			DataAdapterExecutionContext executionContext, CredentialsInfo credentialsInfo, IDictionary<string, string> logContext, CancellationToken? cancellationToken)
		{
			// This method is also used as a cached result provider, so the trust check is repeated
			// here for that path.
			if (!IsQueryTrusted(query, adapterDataSchema, executionContext, out DataAdapterError error))
			{
				return new DataAdapterMethodResult<DataAdapterQueryResultContent>(error);
			}

			var dataSourceLink = new DataSourceLinkWrapper(executionContext, this, credentialsInfo.Credentials);
			return ExecuteDirectQueryAndCreateTable(dataSourceLink, credentialsInfo, DataAdapter, query, adapterDataSchema, logContext, cancellationToken);
		}

		/// <summary>
		/// Executes a streaming query.
		/// </summary>
		/// <param name="query">The query to execute.</param>
		/// <param name="adapterDataSchema">Data schema used to generate the query.</param>
		/// <param name="settings">Settings governing how streaming will be done. If null, defaults will be applied.</param>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="logContext">A dictionary object for sending information to the adapter (from core logging). This dictionary should be used to pass over information to the IronPython scripts so the execution can be correlated to the usage context.</param>
		/// <param name="resultCallback">The callback used to handle arriving data.</param>
		/// <param name="cancellationToken">The cancellation token</param>
		/// <param name="triggeredByUser">Whether this query was initiated explicitly by the user, as opposed to implicitly triggered by a marking, filtering or data function.</param>
		/// <returns>The method result which contains the callback invoker or error.</returns>
		public StreamingQueryHandle ExecuteStreamingQuery(SqlQuery query, AdapterDataSchema adapterDataSchema, StreamingDataSettings settings, DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, IDictionary<string, string> logContext, StreamingQueryCallback resultCallback, CancellationToken? cancellationToken,
			bool triggeredByUser)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Missing state: DataAdapter={0}, DataAdapterCapabilities={1}, StreamingDataSettings={2}",
					DataAdapter == null, DataAdapter?.Capabilities == null, settings == null);
			}

			if (settings == null)
			{
				settings = new StreamingDataSettings();
			}

			if (!IsQueryTrusted(query, adapterDataSchema, executionContext, out var error))
			{
				return new StreamingQueryHandle(error);
			}

			error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new StreamingQueryHandle(error);
			}

			// Executed later by the streaming manager, possibly more than once. Each call opens
			// its own connection through the ref parameter and hands it back as the disposable
			// result.
			DataAdapterMethodResult<IDisposable> TryExecuteStreamingQuery(StreamingQueryCallback callback)
			{
				DataAdapterConnection connection = null;

				// This assigns the outer error variable captured from the enclosing method. The
				// value returned is built from that same variable.
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.TryExecuteStreamingQuery(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials),
						query, adapterDataSchema, callback, logContext, out connection, token), cancellationToken);
				return error is not null ? new DataAdapterMethodResult<IDisposable>(error) : new DataAdapterMethodResult<IDisposable>(connection);
			}

			// credentialsInfo is disposed when ExecuteQuery returns. The streaming executer still
			// captures it, so later executions depend on what the manager keeps.
			using (credentialsInfo)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Executing streaming query on '{0}': {1}", DataAdapter.GetType().Name, query);
				}
				return executionContext
					.RequireService<StreamingQueryManager>()
					.ExecuteQuery(query, adapterDataSchema, DataAdapter, settings, credentialsInfo, executionContext, new StreamingQueryExecuter(TryExecuteStreamingQuery), resultCallback, triggeredByUser);
			}
		}

		/// <summary>
		/// Executes a query and gets a reader for the result.
		/// </summary>
		/// <param name="query">The query to execute.</param>
		/// <param name="adapterDataSchema">The schema for the adapter.</param>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="logContext">A dictionary object for sending information to the adapter (from core logging). This dictionary should be used to pass over information to the IronPython scripts so the execution can be correlated to the usage context.</param>
		/// <param name="columnOrigins">The origins of the result columns.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A data row reader, or an error if the adapter failed to execute the query.</returns>
		/// <remarks>This query bypasses caching.</remarks>
		public DataAdapterMethodResult<DataRowReader> ExecuteQueryReader(SqlQuery query, AdapterDataSchema adapterDataSchema, DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, IDictionary<string, string> logContext, ImmutableList<ColumnOrigin> columnOrigins,
			CancellationToken? cancellationToken = null)
		{
			// The result is buffered in full before reading starts. On failure the buffer is
			// disposed here. On success it belongs to the returned reader.
			var streamToWriteTo = new HybridStream("hch");

			var result = ExecuteQueryStream(query, adapterDataSchema, executionContext, transientCredentials, logContext, streamToWriteTo, cancellationToken);
			if (result.Successful == false)
			{
				streamToWriteTo.Dispose();
				return new DataAdapterMethodResult<DataRowReader>(result.Error);
			}

			// The stream is rewound because ExecuteQueryStream leaves it positioned at the end of
			// the written SBDF data.
			streamToWriteTo.Seek(0, SeekOrigin.Begin);

			// The row reader asks for one origin per column, in order. The captured counter walks
			// columnOrigins from index 0, so the list must have at least one entry for each result
			// column, in column order.
			int i = 0;
			var reader = new SbdfDataRowReader(streamToWriteTo, new PartialDataLoadReport(), null, (ColumnOrigin _) => columnOrigins[i++], false);
			return new DataAdapterMethodResult<DataRowReader>(reader);
		}

		/// <summary>
		/// Executes a query, and writes the result to a stream by writing SBDF data to it.
		/// </summary>
		/// <param name="query">The query to execute.</param>
		/// <param name="adapterDataSchema">The schema for the adapter.</param>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="logContext">A dictionary object for sending information to the adapter (from core logging). This dictionary should be used to pass over information to the IronPython scripts so the execution can be correlated to the usage context.</param>
		/// <param name="streamToWriteTo">The stream to write the query result to.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteQueryStream(SqlQuery query, AdapterDataSchema adapterDataSchema, DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, IDictionary<string, string> logContext, Stream streamToWriteTo,
			CancellationToken? cancellationToken)
		{
			if (!IsQueryTrusted(query, adapterDataSchema, executionContext, out var error))
			{
				return new DataAdapterMethodResult<DataAdapterQueryResultContent>(error);
			}

			var credentialsInfoError = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);

			if (credentialsInfoError is not null)
			{
				return new DataAdapterMethodResult<DataAdapterQueryResultContent>(credentialsInfoError);
			}

			using (credentialsInfo)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Executing query on '{0}': {1}", DataAdapter.GetType().Name, query);
				}

				// Both branches write SBDF into streamToWriteTo. Success is signalled by a null
				// error, not by returned content, and the method result below always carries null
				// content.
				DataAdapterError Run()
				{
					if (UseDirectQueryExecution)
					{
						var directQueryResult = ExecuteDirectQuery(query, adapterDataSchema, executionContext, credentialsInfo, logContext, cancellationToken);
						if (!directQueryResult.Successful)
						{
							return directQueryResult.Error;
						}

						// For direct execution the SBDF metadata comes from the query itself,
						// because no adapter result writer supplies it.
						var metadata = query.GetSbdfTableMetadata(new List<Type>());
						var session = executionContext.GetService<CxxSession>();
						var globalMethodRegistry = executionContext.GetService<GlobalMethodRegistry>();
						using (var sbdfTableWriter = new QueryResultWriter(new BinaryWriter(streamToWriteTo, Encoding.UTF8))
							.AcquireSbdfTableWriter(metadata))
						{
							// A fresh GUID gives the temporary view a name that does not clash
							// with other views in the session.
							string viewName = Guid.NewGuid().ToString();
							var viewHandle = new ViewHandle(directQueryResult.Content.CreateCxxView(viewName, globalMethodRegistry, ColumnOrigin.Temporary).View, session,
								globalMethodRegistry);
							using (var directDataRowReader = viewHandle.CreateReader(null))
							{
								while (directDataRowReader.MoveNext())
								{
									foreach (DataRowReaderColumn column in directDataRowReader.Columns)
									{
										// Each row is written column by column in reader order. An
										// invalid cell is written as the Int invalid marker
										// whatever the column type.
										if (column.Cursor.IsCurrentValueValid)
										{
											sbdfTableWriter.AddValue(column.Cursor.CurrentDataValue.ValidValue);
										}
										else
										{
											sbdfTableWriter.AddValue(StdfValueType.Int.InvalidValue);
										}
									}
								}
							}
						}

						return null;
					}
					else
					{
						var binaryWriter = new BinaryWriter(streamToWriteTo, Encoding.UTF8);
						var resultWriter = new QueryResultWriter(binaryWriter);
						var adapterQueryError = ExecuteAdapterMethod(
							credentialsInfo.ImpersonationPolicy,
							// ReSharper disable once AccessToDisposedClosure
							token => DataAdapter.TryExecuteQuery(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), query, adapterDataSchema, resultWriter, logContext, token),
							cancellationToken);
						if (adapterQueryError is not null)
						{
							return adapterQueryError;
						}

						// An adapter can return no error yet never write metadata. That case is
						// turned into an internal error so the caller never reads a stream without
						// a table header.
						if (resultWriter.SbdfTableMetadata is null)
						{
							return DataAdapterMethodError.CreateInternalError("Adapter did not provide metadata for the result.");
						}

						return null;
					}
				}

				var runError = Run();
				if (runError is not null)
				{
					return new DataAdapterMethodResult<DataAdapterQueryResultContent>(runError);
				}

				return new DataAdapterMethodResult<DataAdapterQueryResultContent>((DataAdapterQueryResultContent)null);
			}
		}

		/// <summary>
		/// Executes a method that gets a connection to the given data source.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		/// <param name="method">Method that executes with a connection.</param>
		public void ExecuteWithConnection<TConnection>(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, CancellationToken? cancellationToken, CancelableConnectionHandler<TConnection> method)
			where TConnection : DataAdapterConnection
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);

			if (error is not null)
			{
				throw new DataAdapterException(error);
			}

			using (credentialsInfo)
			{
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
				{
					using (var connection = DataAdapter.CreateConnection(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials)))
					{
						if (!(connection is TConnection myConnection))
						{
							throw ExceptionHelper.InvalidOperation("Unexpected data adapter connection type: '{0}'.", connection.GetType().FullName);
						}

						method(myConnection, token);

						return null;
					}
				}, cancellationToken);

				if (error is not null)
				{
					throw new DataAdapterException(error);
				}
			}
		}

		/// <summary>
		/// Returns a properly formatted string that contains the display information
		/// </summary>
		public string GetFormattedDisplayInfo(GlobalDataAdapterRegistry adapterRegistry)
		{
			var builder = new StringBuilder();

			foreach (var keyValue in GetDisplayInfo(adapterRegistry))
			{
				builder.Append(keyValue.Key);
				builder.Append(Elteno.Dxp.Data.Properties.Resources.ColonWithSpaceStringForDisplay);
				builder.Append(keyValue.Value);
				builder.Append(Environment.NewLine);
			}

			return builder.ToString();
		}

		/// <returns>Returns an enumertation of KeyValuePairs (localized)</returns>
		public IEnumerable<LocalizedKeyValuePair> GetDisplayInfo(GlobalDataAdapterRegistry adapterRegistry)
		{
			yield return new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataAdapterType, GetDisplayName(adapterRegistry, Elteno.Dxp.Data.Properties.Resources.MissingAdapterDeployment));

			var aliasDisplayName = GetDisplayAliasName(adapterRegistry);
			if (aliasDisplayName != null)
			{
				yield return new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataAdapterAliasType, aliasDisplayName);
			}

			foreach (var pair in DataAdapter.AdapterDisplayInfo.LocalizedKeyValuePairs)
			{
				yield return pair;
			}
		}

		/// <summary>
		/// Get the display name of the type of adapter.
		/// </summary>
		/// <param name="registry">The adapter registry.</param>
		public string GetDisplayName(GlobalDataAdapterRegistry registry)
		{
			return GetDisplayName(registry, TypeId.Name);
		}

		/// <summary>
		/// Gets the SVG icons to show for this data source link.
		/// </summary>
		/// <param name="registry">The adapter registry.</param>
		/// <returns>The <see cref="DataAdapterSvgIcons"/> for the data adapter, or <see langword="null"/> if none are available.</returns>
		public DataAdapterSvgIcons GetSvgIcons(GlobalDataAdapterRegistry registry)
		{
			if (this.DataAdapter is ProxyAdapter proxyAdapter)
			{
				return proxyAdapter.AdapterInfo.SvgIcons;
			}

			var adapterFactory = registry.GetDataAdapterFactory(TypeId);
			return adapterFactory?.AdapterFactoryResources.SvgIcons;
		}

		/// <summary>
		/// Gets if the data source supports web UIs of any type.
		/// </summary>
		/// <param name="registry">The adapter registry.</param>
		/// <returns><see langword="true"/> if the data source supports web UIs.</returns>
		public bool SupportsWebUIs(GlobalDataAdapterRegistry registry)
		{
			if (this.DataAdapter is ProxyAdapter proxyAdapter)
			{
				return proxyAdapter.AdapterInfo.SupportsWebUI;
			}

			var adapterFactory = registry.GetDataAdapterFactory(TypeId);
			return adapterFactory != null && adapterFactory.SupportsWebUI;
		}

		/// <summary>
		/// Populates the data history to trace the origin of the data.
		/// </summary>
		/// <param name="adapterRegistry">The adapter registry.</param>
		/// <param name="builder">The object that should be updated with the detail.</param>
		public void PopulateDataHistory(GlobalDataAdapterRegistry adapterRegistry, DataHistoryBuilder builder)
		{
			foreach (var row in GetDisplayInfo(adapterRegistry))
			{
				builder.AddDetail(row.Key, row.Value);
			}
		}

		/// <summary>
		/// Creates the model Web UI handler for this data source.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		public WebUIHandler<AdapterDataModeling> CreateModelingWebUIHandler(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials)
		{
			if (IsProxy)
			{
				// Proxy links are modeled through the data access client, not through the adapter.
				return new ProxyAdapterModelingWebUIHandler(executionContext.GetService<DataAccessClient>(), this, transientCredentials);
			}

			// The modeling handler gets the same wrapper, so the adapter calls back through this
			// link with the transient credentials.
			IDataSourceLinkExecutionContext dataSourceLink = new DataSourceLinkWrapper(executionContext, this, transientCredentials);
			return dataAdapter.CreateModelingWebUIHandler(dataSourceLink);
		}

		/// <summary>
		/// Attempts to get the tables that have been defined in the data source.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The tables, or an error.</returns>
		public DataAdapterMethodResult<IReadOnlyList<TableIdentifier>> GetTables(DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, CancellationToken? cancellationToken = null)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<IReadOnlyList<TableIdentifier>>(error);
			}

			using (credentialsInfo)
			{
				IReadOnlyList<TableIdentifier> tables = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.GetTables(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, out tables), cancellationToken);

				// The adapter's out value is passed on only when there is no error.
				return error is null ? new DataAdapterMethodResult<IReadOnlyList<TableIdentifier>>(tables) : new DataAdapterMethodResult<IReadOnlyList<TableIdentifier>>(error);
			}
		}

		/// <summary>
		/// Gets information about the tables the data source contains. This information is used to populate the database tree view in the data source web ui.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="tableIdentifiers">The table identifiers for the tables we are interested in obtaining schemas for.</param>
		/// <returns>The table schema information, or an error.</returns>
		public DataAdapterMethodResult<IReadOnlyList<DataTableSchema>> GetTableSchemas(DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, CancellationToken? cancellationToken,
			IEnumerable<TableIdentifier> tableIdentifiers)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>(error);
			}

			using (credentialsInfo)
			{
				var tables = tableIdentifiers.ToList();
				IReadOnlyList<DataTableSchema> tableSchemas = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.GetTableSchemas(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, tables, out tableSchemas), cancellationToken);

				// A count mismatch is treated as an adapter fault, because the reordering below
				// matches schemas to requests one for one.
				if (error is null && tableSchemas.Count != tables.Count)
				{
					Logger.ErrorFormat("GetTableSchemas returned {0} schemas instead of the expected {1}.", tableSchemas.Count, tables.Count);
					error = DataAdapterMethodError.CreateInternalError(
						Properties.Resources.DataAdapterGenericInternalError);
				}

				if (error is not null)
				{
					return new DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>(error);
				}
				else
				{
					// Sort the result so it is in the same order as the table identifiers we used to call get children
					var orderedSchemas = tableSchemas
						.OrderBy(ts => tables.FindIndex(ti => ti.Name == ts.Name))
						.ToList();

					return new DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>(orderedSchemas);
				}
			}
		}

		/// <summary>
		/// Returns <see cref="DataRelationSchema"/> for each relation defined among the table identifiers that are sent in. This
		/// is used by the relation modeling wizard when opening a data source.
		/// </summary>
		/// <param name="executionContext">The execution context of the execution.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="tables">The tables to retrieve relations for, and to build relations from.</param>
		/// <param name="recursive">Indicates if all relations starting from and involving the provided tables should be returned.</param>
		/// <returns><see cref="DataRelationSchema"/> for relations defined between the tables.</returns>
		public DataAdapterMethodResult<IReadOnlyList<DataRelationSchema>> GetTableRelations(DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, CancellationToken? cancellationToken,
			IEnumerable<TableIdentifier> tables, bool recursive)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<IReadOnlyList<DataRelationSchema>>(error);
			}

			using (credentialsInfo)
			{
				IReadOnlyList<DataRelationSchema> relations = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
						DataAdapter.GetTableRelations(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials),
							token, tables, recursive, out relations), cancellationToken);

				return error is null ? new DataAdapterMethodResult<IReadOnlyList<DataRelationSchema>>(relations) : new DataAdapterMethodResult<IReadOnlyList<DataRelationSchema>>(error);
			}
		}

		/// <summary>
		/// This operation is used when the available <see cref="DataTableSchema"/> does not contain sufficient column information. For instance if the table is a custom view. In general there will
		/// not actually be a partial schema to send in.
		/// </summary>
		/// <param name="executionContext">The execution context of the execution.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="partialSchema">The incomplete <see cref="DataTableSchema"/> object that requires additional information.</param>
		/// <returns>A <see cref="DataTableSchema"/> with complete column information, or an error.</returns>
		public DataAdapterMethodResult<IReadOnlyList<DataTableSchema>> GetCompleteTableSchema(DataAdapterExecutionContext executionContext,
			AdapterCredentials transientCredentials, DataTableSchema partialSchema, CancellationToken cancellationToken)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>(error);
			}

			using (credentialsInfo)
			{
				DataTableSchema schema = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.GetCompleteTableSchema(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, partialSchema, out schema), cancellationToken);

				// The single complete schema is returned wrapped in a one-element list.
				return error is null ? new DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>(new[] { schema }) : new DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>(error);
			}
		}

		/// <summary>
		/// Retrieves additional information for an existing <see cref="DataSchema"/>
		/// </summary>
		/// <param name="executionContext">The execution context of the execution.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="dataSchema">The initial schema.</param>
		/// <returns>Information about the data schema, or an error.</returns>
		public DataAdapterMethodResult<AdapterSchemaInfo> GetAdapterSchemaInfo(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, CancellationToken? cancellationToken,
			DataSchema dataSchema)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<AdapterSchemaInfo>(error);
			}

			using (credentialsInfo)
			{
				AdapterSchemaInfo adapterSchemaInfo = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.GetAdapterSchemaInfo(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, dataSchema, out adapterSchemaInfo), cancellationToken);

				return error is null ? new DataAdapterMethodResult<AdapterSchemaInfo>(adapterSchemaInfo) : new DataAdapterMethodResult<AdapterSchemaInfo>(error);
			}
		}

		/// <summary>
		/// Lists information about the tables in the datasource. Used, for example, when selecting which tables to add to the data set.
		/// </summary>
		public DataAdapterMethodResult<ReadOnlyCollection<TableIdentity>> ListTables(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<ReadOnlyCollection<TableIdentity>>(error);
			}

			using (credentialsInfo)
			{
				ReadOnlyCollection<TableIdentity> tables = null;
				// This call passes no cancellation token, so only the current progress's cancel
				// can stop it.
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.TryListTables(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, out tables));

				return error is null ? new DataAdapterMethodResult<ReadOnlyCollection<TableIdentity>>(tables) : new DataAdapterMethodResult<ReadOnlyCollection<TableIdentity>>(error);
			}
		}

		/// <summary>
		/// Tests a user id and password under database or Windows integrated authentication. Token
		/// authentication throws. A null return means success. A failure is logged at Info level
		/// and returned.
		/// </summary>
		public DataAdapterError TestCredentials(string userId, string password, IDataAdapterExecutionContext executionContext)
		{
			var result = AuthenticationMethod.Handle<DataAdapterError>(
				null,
				() =>
				{
					var credentials = AdapterCredentialsValue.Create(new BasicAdapterCredentials(userId, password));
					// Test calls pass no impersonation for database credentials, and the
					// cancellation token is ignored.
					return ExecuteAdapterMethod(null, _ => DataAdapter.TestDatabaseCredentials(credentials, executionContext));
				},
				() =>
				{
					// For integrated security the user and password form a Windows impersonation
					// policy, so the adapter test runs as that Windows user.
					var error = WindowsUserImpersonationPolicy.TryCreate(userId, password, out WindowsUserImpersonationPolicy policy);

					if (error is not null)
					{
						return error;
					}

					return ExecuteAdapterMethod(policy, _ => DataAdapter.TestIntegratedSecurityCredentials(executionContext));
				},
				() => throw ExceptionHelper.InvalidOperation("TestCredentials should not be called when using token based authentication."));

			result?.Log(Logger, Level.Info, "Credentials test failed.");
			return result;
		}

		/// <summary>
		/// Gets the schema of the queryable data in the source.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="tableSelection">The object that holds a description of the tables that should be included in the schema.</param>
		public DataAdapterMethodResult<AdapterDataSchema> GetSchema(DataAdapterExecutionContext executionContext,
				AdapterCredentials transientCredentials, ReadOnlyCollection<TableIdentity> tableSelection)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<AdapterDataSchema>(error);
			}

			using (credentialsInfo)
			{
				AdapterDataSchema schema = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.TryGetSchema(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, tableSelection, out schema));

				return error is null ? new DataAdapterMethodResult<AdapterDataSchema>(schema) : new DataAdapterMethodResult<AdapterDataSchema>(error);
			}
		}

		/// <summary>
		/// Gets the schema of the queryable data in the source from a SchemaConstructionDescription.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="capabilities">Used to check that the adapter supports native relations when trying to get the schema.</param>
		/// <param name="cancellationToken">Used to cancel adapter operations</param>
		/// <param name="previousSchema">The previous schema.</param>
		/// <param name="virtualJoinViews">A list of all VJVs that should be included in the schema.</param>
		internal DataAdapterMethodResult<DataAdapterSchemaResultContent> GetSchema(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, ConsolidatedAdapterCapabilities capabilities, CancellationToken? cancellationToken, AdapterDataSchema previousSchema, IEnumerable<VirtualJoinView> virtualJoinViews)
		{
			// Tables

			var listTablesResult = GetTables(executionContext, transientCredentials, cancellationToken);
			if (!listTablesResult.Successful)
			{
				return new DataAdapterMethodResult<DataAdapterSchemaResultContent>(listTablesResult.Error);
			}

			var tableNamesInSchema = new HashSet<string>(previousSchema.DataSchema.Tables.Select(t => t.Name));
			tableNamesInSchema.AddRange(virtualJoinViews.Select(vjv => vjv.BaseTableName));
			var tableMap = new Dictionary<string, DataTableSchema>();
			DataAdapterMethodResult<IReadOnlyList<DataRelationSchema>> relationResult = null;
			// Tables are matched by name between the listing and the previous schema together with
			// the virtual join views.
			var tablesToGetEvenMoreDetails = listTablesResult.Content.Where(t => tableNamesInSchema.Contains(t.Name)).ToList();
			if (tablesToGetEvenMoreDetails.Any())
			{
				// When native relations are supported, the relation call also supplies full
				// schemas for the tables on both sides. Those tables are then not requested again.
				if (capabilities.SupportsNativeRelations)
				{
					// Relations are requested for the selected tables only, without recursion.
					relationResult = GetTableRelations(executionContext, transientCredentials, cancellationToken, tablesToGetEvenMoreDetails, false);
					if (!relationResult.Successful)
					{
						return new DataAdapterMethodResult<DataAdapterSchemaResultContent>(relationResult.Error);
					}

					tableMap = new Dictionary<string, DataTableSchema>();
					foreach (var relation in relationResult.Content)
					{
						tableMap[relation.LeftTable.Name] = relation.LeftTable;
						tableMap[relation.RightTable.Name] = relation.RightTable;
					}
				}

				// Only tables that no relation covered are requested individually, which saves one
				// schema round-trip per covered table.
				tablesToGetEvenMoreDetails = tablesToGetEvenMoreDetails.Where(t => !tableMap.ContainsKey(t.Name)).ToList();
				if (tablesToGetEvenMoreDetails.Any())
				{
					var tableSchemasResult = GetTableSchemas(executionContext, transientCredentials, cancellationToken, tablesToGetEvenMoreDetails);
					if (!tableSchemasResult.Successful)
					{
						return new DataAdapterMethodResult<DataAdapterSchemaResultContent>(tableSchemasResult.Error);
					}

					foreach (var table in tableSchemasResult.Content)
					{
						tableMap[table.Name] = table;
					}
				}
			}

			// Custom-definition tables get their previous columns appended, because the adapter
			// does not know the columns of a user-defined query.
			foreach (var customDefinitionWithColumns in GetCustomDefinitionTablesWithColumns(tableMap.Values, previousSchema))
			{
				tableMap[customDefinitionWithColumns.Name] = customDefinitionWithColumns;
			}

			// Relations

			var relations = relationResult is null
				? Array.Empty<DataRelationSchema>()
				: relationResult.Content.Where(r => tableNamesInSchema.Contains(r.LeftTable.Name) && tableNamesInSchema.Contains(r.RightTable.Name));

			// Schema

			var relevantTables = tableMap.Values.Where(t => tableNamesInSchema.Contains(t.Name));
			var dataSchema = new DataSchema(relevantTables, relations);
			var info = GetAdapterSchemaInfo(executionContext, transientCredentials, cancellationToken, dataSchema);
			if (!info.Successful)
			{
				return new DataAdapterMethodResult<DataAdapterSchemaResultContent>(info.Error);
			}

			var schema = new AdapterDataSchema(dataSchema, info.Content);

			// The full table list is returned with the schema so callers can show tables that are
			// not yet selected.
			return new DataAdapterMethodResult<DataAdapterSchemaResultContent>(new DataAdapterSchemaResultContent(listTablesResult.Content, schema));
		}

		private static IEnumerable<DataTableSchema> GetCustomDefinitionTablesWithColumns(IEnumerable<DataTableSchema> tables, AdapterDataSchema previousSchema)
		{
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (var table in tables.Where(t => t.SupportsCustomDefinition).ToList())
			{
				// If adapter returns Custom Definition table in diffrent case, ignore it.
				if (previousSchema.DataSchema.Tables.TryGet(table.Name, out DataTableSchema previousSchemaTable))
				{
					var newTableBuilder = table.AsMutable();
					foreach (var column in previousSchemaTable.Columns)
					{
						newTableBuilder.Columns.Add(column.AsMutable());
					}

					yield return newTableBuilder.AsImmutable();
				}
			}
		}

		/// <summary>
		/// Gets the schema of the queryable data in the source using a Unified Schema Context.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="adapterDataModeling">An with object with detailed information about user preferences.</param>
		/// <returns>The schema of the queryable database.</returns>
		public DataAdapterMethodResult<AdapterDataSchema> GetUpdatedSchema(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, AdapterDataModeling adapterDataModeling)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<AdapterDataSchema>(error);
			}

			using (credentialsInfo)
			{
				AdapterDataSchema adapterDataSchema = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token => DataAdapter.TryGetUpdatedSchema(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), adapterDataModeling, token, out adapterDataSchema));

				return error is null ? new DataAdapterMethodResult<AdapterDataSchema>(adapterDataSchema) : new DataAdapterMethodResult<AdapterDataSchema>(error);
			}
		}

		/// <summary>
		/// Returns the relations defined from and recursively starting from all given tables.
		/// </summary>
		public DataAdapterMethodResult<IReadOnlyList<TableRelation>> GetTableRelations(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<IReadOnlyList<TableRelation>>(error);
			}

			using (credentialsInfo)
			{
				List<TableRelation> tableRelations = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.TryGetTableRelations(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, out tableRelations));

				return error is null ? new DataAdapterMethodResult<IReadOnlyList<TableRelation>>(tableRelations) : new DataAdapterMethodResult<IReadOnlyList<TableRelation>>(error);
			}
		}

		/// <summary>
		/// Loads the consolidated version of of the capabilities from the data adapter factory and the data adapter.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="credentials">The credentials to use.</param>
		/// <returns><see cref="DataAdapterMethodResult{T}"/> of <see cref="ConsolidatedAdapterCapabilities"/> if operation succeeded, otherwise containing a <see cref="DataAdapterMethodResult{T}.Error"/> instance.</returns>
		public DataAdapterMethodResult<ConsolidatedAdapterCapabilities> LoadConsolidatedCapabilities(DataAdapterExecutionContext executionContext, AdapterCredentials credentials)
		{
			Logger.Debug("Loading consolidated adapter capabilities.");
			var capabilities = DataAdapter.Capabilities;

			// Adapters without connection capabilities get empty ones at once, with no credentials
			// and no connection.
			if (!capabilities.SupportsConnectionCapabilities)
			{
				Logger.Debug("The adapter doesn't use connection capabilities.");
				return new DataAdapterMethodResult<ConsolidatedAdapterCapabilities>(new ConsolidatedAdapterCapabilities(capabilities, DataAdapterConnectionCapabilities.Empty));
			}

			var queryError = TryGetCredentialsInfo(executionContext, credentials, out CredentialsInfo credentialsInfo);

			if (queryError is not null)
			{
				Logger.Debug("Unable to get credentials info.");
				return new DataAdapterMethodResult<ConsolidatedAdapterCapabilities>(queryError);
			}

			using (credentialsInfo)
			{
				DataAdapterConnectionCapabilities connectionCapabilities = null;
				queryError = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.LoadConnectionCapabilities(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, out connectionCapabilities));

				if (queryError is not null)
				{
					queryError.Log(Logger, "Failed to load connection capabilities.");
					return new DataAdapterMethodResult<ConsolidatedAdapterCapabilities>(queryError);
				}

				return new DataAdapterMethodResult<ConsolidatedAdapterCapabilities>(new ConsolidatedAdapterCapabilities(capabilities, connectionCapabilities));
			}
		}

		/// <summary>
		/// Generates new table schemas for the generated schema.
		/// </summary>
		public DataAdapterMethodResult<DataTableSchema> ValidateCustomQuery(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, CancellationToken? cancellationToken, string name, string query, SqlParameterCollection parameters, bool useUsersAndGroups)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<DataTableSchema>(error);
			}

			using (credentialsInfo)
			{
				DataTableSchema schema = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token => DataAdapter.TryValidateCustomQuery(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), token, name, query, parameters, useUsersAndGroups, out schema), cancellationToken);

				return error is null ? new DataAdapterMethodResult<DataTableSchema>(schema) : new DataAdapterMethodResult<DataTableSchema>(error);
			}
		}

		/// <summary>
		/// Generates the prompt definitions for the schema. Used only in server-side.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="schema">The schema to get prompts for.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public DataAdapterMethodResult<IReadOnlyList<PromptDefinition>> GetPromptDefinitions(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, AdapterDataSchema schema, CancellationToken? cancellationToken = null)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<IReadOnlyList<PromptDefinition>>(error);
			}

			using (credentialsInfo)
			{
				IReadOnlyList<PromptDefinition> promptDefinitions = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token => DataAdapter.TryGetPromptDefinitions(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), schema, token, out promptDefinitions), cancellationToken);

				return error is null ? new DataAdapterMethodResult<IReadOnlyList<PromptDefinition>>(promptDefinitions) : new DataAdapterMethodResult<IReadOnlyList<PromptDefinition>>(error);
			}
		}

		/// <summary>
		/// Gets the data for a prompt. The prompt data in general depends on user selections in other parts of the automation.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="cacheSettings">The cache settings used when accessing the data source.</param>
		/// <param name="adapterDataSchema">The active schema.</param>
		/// <param name="table">The table in which we are getting data.</param>
		/// <param name="promptDefinition">The object used to define what data we need.</param>
		/// <param name="filterExpression">The filter used to constrain the schema.</param>
		/// <param name="parameterValues">The parameter values that has already been selected by the user.</param>
		/// <param name="nodeToExpand">The node to expand values for. If <see langword="null"/> we are dealing with all values.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public DataAdapterMethodResult<ValuesNode> GetDataForPrompt(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, CacheSettingsForDataAccessSource cacheSettings, AdapterDataSchema adapterDataSchema, DataTableSchema table,
				PromptDefinition promptDefinition, SqlExpression filterExpression, SqlParameterCollection parameterValues, ValuesNode nodeToExpand, CancellationToken cancellationToken)
		{
			// Where-clause prompts get their values from a distinct-values query on the table.
			// Named prompts ask the adapter directly.
			if (promptDefinition.IsWhereParameterType)
			{
				return GetDataForFilterPrompt(executionContext, transientCredentials, cacheSettings, adapterDataSchema, table, promptDefinition, filterExpression, parameterValues, cancellationToken);
			}
			else
			{
				return GetDataForNamedPrompt(executionContext, transientCredentials, adapterDataSchema, promptDefinition, parameterValues, nodeToExpand, cancellationToken);
			}
		}

		/// <summary>
		/// Parses the supplied strings into typed values using the factory.
		/// This is useful for inputs such as web services or SQL text box parameters, in which we don't have a filter expression to get values from.
		/// </summary>
		public DataAdapterMethodResult<IReadOnlyList<ParsedPromptValue>> ParsePromptValues(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, PromptDefinition promptDefinition,
				AdapterDataSchema adapterDataSchema, IReadOnlyList<string> valuesToParse, CancellationToken cancellationToken)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<IReadOnlyList<ParsedPromptValue>>(error);
			}

			using (credentialsInfo)
			{
				IReadOnlyList<ParsedPromptValue> parsedValues = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
					DataAdapter.TryParsePromptValues(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), promptDefinition, adapterDataSchema, valuesToParse, token, out parsedValues), cancellationToken);

				// A count mismatch is treated as an internal error, because callers match parsed
				// values to inputs by position.
				if (error is null && parsedValues.Count != valuesToParse.Count)
				{
					Logger.ErrorFormat("ParsePromptValues returned {0} values instead of the expected {1}.", parsedValues.Count, valuesToParse.Count);
					error = DataAdapterMethodError.CreateInternalError(
						Properties.Resources.DataAdapterGenericInternalError);
				}

				if (error is not null)
				{
					return new DataAdapterMethodResult<IReadOnlyList<ParsedPromptValue>>(error);
				}
				else
				{
					return new DataAdapterMethodResult<IReadOnlyList<ParsedPromptValue>>(parsedValues);
				}
			}
		}

		/// <summary>
		/// Checks whether the adapter is available for use.
		/// </summary>
		/// <returns>Information about why the adapter is not available, or <see langword="null"/> if the adapter is available.</returns>
		public DataAdapterNotAvailableError CheckIfAdapterIsAvailable()
		{
			// A StandInDataAdapter is the only adapter reported as unavailable. Its message and
			// reason become the error.
			if (DataAdapter is StandInDataAdapter standInDataAdapter)
			{
				return new DataAdapterNotAvailableError(
					standInDataAdapter.ErrorMessage, standInDataAdapter.ErrorReason);
			}

			return null;
		}

		/// <summary>
		/// Wraps the retrieval of an <see cref="AdapterCredentialsValue"/> and converts any thrown
		/// <see cref="DataAdapterException">DataAdapterExceptions</see> into <see cref="DataAdapterError"/> instances.
		/// </summary>
		/// <param name="executionContext">The execution context to get the cached tokens from.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="credentialsInfo">The credentials info.</param>
		/// <returns>The <see cref="DataAdapterError"/> if something went wrong or <see langword="null"/> if there is no error.</returns>
		public DataAdapterError TryGetCredentialsInfo(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, out CredentialsInfo credentialsInfo)
		{
			// A StandInDataAdapter short-circuits every credential-based operation. Its
			// not-available error is returned before any authentication handler is built.
			var availabilityCheckResult = CheckIfAdapterIsAvailable();
			if (availabilityCheckResult is not null)
			{
				// The out value is null whenever an error is returned. Callers must check the
				// error before using credentialsInfo in a using block.
				credentialsInfo = null;
				return availabilityCheckResult;
			}

			var authenticationHandler = GetAuthenticationHandler(executionContext);

			CredentialsInfo credentialsInfoResult = null;
			// Would prefer to avoid the closure, but it is necessary to assure that the method results is coming from the right thread.
			var error = ExecuteAdapterMethod(null, token => authenticationHandler.GetCredentialsInfo(transientCredentials, token, out credentialsInfoResult));

			if (error is not null)
			{
				credentialsInfo = null;
				return error;
			}

			credentialsInfo = credentialsInfoResult;
			return null;
		}

		/// <summary>
		/// Tries to export a plain string representation of the credentials managed by this authentication handler.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="transientCredentials">Transient credentials that will be used, if any. If <see langword="null"/>, default credentials will be used.</param>
		/// <param name="credentials">The credentials to export.</param>
		/// <returns>A value indicating whether the exported credentials were successfully retrieved.</returns>
		public bool TryExportCredentials(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, out AdapterCredentials credentials)
		{
			// An unavailable adapter exports nothing. The out value is default and the result is
			// false.
			if (CheckIfAdapterIsAvailable() is not null)
			{
				credentials = default;
				return false;
			}

			var authenticationHandler = GetAuthenticationHandler(executionContext);

			return authenticationHandler.TryExportCredentials(transientCredentials, out credentials);
		}

		public AdapterCredentialsPromptModelBase CreateCredentialsPromptModel(DataAdapterExecutionContext executionContext, string name, bool allowSkip, bool canUseCachedData, bool consent)
		{
			var adapterRegistry = executionContext.RequireService<GlobalDataAdapterRegistry>();

			var options = new CredentialsPromptOptions(name, allowSkip, canUseCachedData, GetDisplayInfo(adapterRegistry));

			// A custom prompt model is used when the adapter supplies one. A missing view for its
			// type is only logged, and the model is still returned.
			if (dataAdapter.HasCustomCredentialsPromptModel)
			{
				var credentialsViewModel = dataAdapter.CreateCredentialsPromptModel(executionContext, options);
				if (Logger.IsErrorEnabled)
				{
					var registry = executionContext.GetService<ViewRegistry>();
					var extensionType = credentialsViewModel.GetType();
					if (!registry.Contains(extensionType))
					{
						Logger.ErrorFormat("Could not create data adapter credentials dialog for model of type '{0}'. This typically indicates a faulty deployment.", extensionType.FullName);
					}
				}
				return credentialsViewModel;
			}

			var authenticationService = executionContext.GetService<ITokenAuthenticationService>();
			var settingsService = executionContext.GetService<ITokenAuthenticationSettingsService>();

			// Only token authentication yields a token prompt. Every other method falls back to
			// the user name and password prompt, tested through TestCredentials.
			AdapterCredentialsPromptModelBase tokenCredentialsModel = AuthenticationMethod.Handle<TokenCredentialsPromptModel>(
				null,
				null,
				null,
				() => new TokenCredentialsPromptModel(
					authenticationService,
					ct => settingsService.ComputeSettings(dataAdapter, executionContext, ct),
					options,
					(token, _) => dataAdapter.TestDatabaseCredentials(new AdapterCredentialsValue(token), executionContext),
					consent,
					null,
					"Images/Application/LandingPage/externalLink_16x16.svg"));

			return tokenCredentialsModel ?? new BasicCredentialsPromptModel(options, (username, password, ct) => TestCredentials(username, password, executionContext));
		}

		public DataAdapterSettingsPromptModel CreateSettingsPromptModel(DataAdapterExecutionContext executionContext, AdapterCredentials credentials, AdapterDataSchema schema, HierarchyNode node, NamedValues values, ReadOnlyAttributes attributes)
		{
			// The wrapper gives the adapter this link together with the given credentials for the
			// settings prompt.
			IDataSourceLinkExecutionContext dataSourceLink = new DataSourceLinkWrapper(executionContext, this, credentials);
			return dataAdapter.CreateSettingsPromptModel(dataSourceLink, schema, node, values, attributes);
		}

		/// <summary>
		/// Saves data adapter configuration to the library.
		/// </summary>
		/// <param name="internalLibraryManager">Library to save the connector configuration to.</param>
		/// <param name="libraryEntry">Object defining where the content will be saved in the library.</param>
		/// <returns>The new library entry.</returns>
		public LibraryEntry SaveToLibrary(InternalLibraryManager internalLibraryManager, LibraryEntry libraryEntry)
		{
			SetLibraryProperties(libraryEntry);

			// Properties and the content hash are listed as the fields to update along with the
			// XML content.
			return internalLibraryManager.Save(libraryEntry, stream =>
			{
				var writerSettings = new XmlWriterSettings
				{
					Encoding = Encoding.UTF8,
					Indent = true,
				};

				using (var writer = XmlWriter.Create(stream, writerSettings))
				{
					WriteToXml(writer);
					// Flushed inside the using block so that all XML reaches the library stream
					// before the save callback returns.
					writer.Flush();
				}
			}, Elteno.Dxp.Framework.Library.LibraryEntry.Fields.Properties | Elteno.Dxp.Framework.Library.LibraryEntry.Fields.ContentHash,
				true);
		}

		/// <summary>
		/// Set the libraryEntry properties when a saving this to library
		/// </summary>
		/// <param name="libraryEntry">Object defining where the content will be saved in the library.</param>
		public void SetLibraryProperties(LibraryEntry libraryEntry)
		{
			// The type id and alias go into library properties so entries can be recognised
			// without loading the content. A missing alias is written as null.
			libraryEntry.Properties.SetProperty(TypeIdPropertyName, TypeId.Name);
			libraryEntry.Properties.SetProperty(AliasPropertyName, AliasName?.Name);
			// Adapter connection properties are written after the type and alias properties.
			foreach (var property in DataAdapter.ConnectionInfo.GetLibraryProperties())
			{
				libraryEntry.Properties.SetProperty(property.Key, property.Value);
			}
		}

		/// <summary>
		/// Wraps this instance in a new instance that does not have any embedded credentials.
		/// </summary>
		/// <remarks>
		/// Since the current <see cref="DataAccessDataSourceLink"/> is immutable, it is possible to safely share it between
		/// multiple data sources. This method is used when exporting/serializing a data source.
		/// </remarks>
		public DataAccessDataSourceLink CreateWithoutCredentials()
		{
			// Only credentials saved in the analysis are embedded. For other options the same
			// instance is returned, since it holds nothing to remove.
			if (CredentialSettings.PersistenceOption != CredentialsPersistenceOption.SaveInAnalysis)
			{
				return this;
			}

			// The new settings keep the authentication method but carry no saved credentials. The
			// adapter instance is shared with the original link.
			var credentialSettings = DataAdapterCredentialsSettings.Create(CredentialSettings.AuthenticationMethod);
			return new DataAccessDataSourceLink(DataAdapter, TypeId, credentialSettings, AliasName);
		}

		/// <summary>
		/// Writes the data source to XML, but omits any stored credentials.
		/// </summary>
		public void WriteToXmlWithoutCredentials(XmlWriter writer)
		{
			CreateWithoutCredentials().WriteToXml(writer);
		}

		/// <summary>
		/// The XML always goes in. The proxy flag and the adapter info go in only for
		/// non-persistence contexts, because a proxy needs the server's adapter info to be rebuilt.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Xml", WriteToXmlString());

			if (!context.IsPersistenceSerialization())
			{
				if (this.DataAdapter is ProxyAdapter proxyAdapter)
				{
					info.AddValue(IsProxyPropertyName, true);
					info.AddValue(AdapterInfoPropertyName, proxyAdapter.AdapterInfo.ToJsonBundle().ToJson());
				}
				else
				{
					info.AddValue(IsProxyPropertyName, false);
				}
			}
		}

		/// <summary>
		/// Writes the query outcome to the debug log, to the optional query execution log, and
		/// always to the server audit log.
		/// </summary>
		internal void LogQueryExecutionResult(
			ServerLoggerManager serverLoggerManager,
			IDictionary<string, string> logContext,
			GlobalDataAdapterRegistry adapterRegistryService,
			DataAccessLibraryItem libraryItem,
			string queryString,
			DataAdapterMethodResult<DataAdapterQueryResultContent> queryResult,
			long executionTimeMilliSeconds)
		{
			if (Logger.IsDebugEnabled)
			{
				string queryId = LogHelper.GetQueryId(logContext);
				Logger.DebugFormat("{0} Execution Time {1} ms", queryId, executionTimeMilliSeconds);
			}

			if (QueryLogHelper.IsQueryExecutionLoggingEnabled)
			{
				LogHelper.ExecutionStatus stat;
				string errorMessage = null;
				if (queryResult.Successful)
				{
					stat = LogHelper.ExecutionStatus.Success;
				}
				else
				{
					// Timeouts get a status of their own, so they can be told apart from other
					// failures in the query log.
					stat = (queryResult.Error is DataAdapterQueryTimeoutError)
						? LogHelper.ExecutionStatus.Timeout
						: LogHelper.ExecutionStatus.Error;
					errorMessage = queryResult.Error.GetLogMessage();
				}
				QueryLogHelper.LogQueryExecutionResult(logContext, stat, errorMessage, executionTimeMilliSeconds);
			}

			LogQueryExecutionResultToServer(serverLoggerManager, logContext, adapterRegistryService, libraryItem, queryString, queryResult, executionTimeMilliSeconds);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);

			// Attributes with null or empty values are left out. ReadAliasName turns a missing
			// alias back into null.
			writer.WriteAttributeIfNotNullOrEmpty(TypeIdXmlAttributeName, dataAdapterTypeIdentifier.Name);
			writer.WriteAttributeIfNotNullOrEmpty(AliasNameXmlAttributeName, adapterAliasName?.Name);

			// The order is adapter, then credentials. The readers select both by element name.
			dataAdapter.WriteToXml(writer);
			credentialSettings.WriteToXml(writer);

			writer.WriteEndElement();
		}

		private void LogQueryExecutionResultToServer(
			ServerLoggerManager serverLoggerManager,
			IDictionary<string, string> logContext,
			GlobalDataAdapterRegistry adapterRegistryService,
			DataAccessLibraryItem libraryItem,
			string queryString,
			DataAdapterMethodResult<DataAdapterQueryResultContent> queryResult,
			long executionTimeMilliSeconds)
		{
			string adapterName = TypeId.Name;
			string connectionDetails = GetFormattedDisplayInfo(adapterRegistryService);
			bool isSuccess = queryResult.Successful;
			// Failed queries are audited with zero rows.
			int rowsReturned = isSuccess ? queryResult.Content.RowCount : 0;
			string[] logParameters = new[]
			{
				adapterName,
				connectionDetails,
				queryString,
				rowsReturned.ToString(CultureInfo.InvariantCulture),
				executionTimeMilliSeconds.ToString(CultureInfo.InvariantCulture),
				logContext.ContainsKey("Query") ? logContext["Query"] : null,
				logContext.ContainsKey("Visualization") ? logContext["Visualization"] : null,
			};

			serverLoggerManager.AuditLog(
				ServerLoggerManager.AuditAction.DataSourceQueried,
				isSuccess,
				libraryItem == null ? String.Empty : libraryItem.Id.ToString(),
				libraryItem == null ? String.Empty : libraryItem.Path,
				logParameters,
				true);

			if (WebTimingLog.IsInfoEnabled)
			{
				var parameters = new TimingLogEventData(
					TimingOperations.DataConnectorGetData,
					Level.Debug,
					executionTimeMilliSeconds,
					null,
					null,
					isSuccess ? OperationStatus.Success : OperationStatus.Fail,
					libraryItem == null ? String.Empty : libraryItem.Path,
					null);

				WebTimingLog.LogToTimingLog(parameters);
			}
		}

		/// <summary>
		/// Creates a proxy adapter.
		/// </summary>
		/// <param name="dataSourceLinkElement">The data source link element.</param>
		/// <param name="adapterElement">The element containing the adapter information.</param>
		/// <param name="adapterRegistry">The adapter registry.</param>
		/// <param name="typeId">The type id of the adapter.</param>
		/// <param name="dataAccessClient">
		/// The dataAccessClient is used to check if it is possible to load the connector on the server. If it is not possible, either a local
		/// connector or an error connector will be returned.
		/// </param>
		private static DataAdapter CreateProxyAdapter(XmlElement dataSourceLinkElement, XmlElement adapterElement,
				GlobalDataAdapterRegistry adapterRegistry, DataAdapterTypeIdentifier typeId, DataAccessClient dataAccessClient)
		{
			string message;

			// Load information about the data adapter and determine if the Web Player is able to use it.
			//
			try
			{
				// Three outcomes: the server accepts the adapter and a proxy is returned; the type
				// is barred server-side and a StandInDataAdapter is returned with no local
				// fallback; or the server disables it or fails, and the fallback rule below
				// decides.
				if (dataAccessClient.AllowServerSide(typeId))
				{
					Logger.DebugFormat("Creating server-side adapter for '{0}'.", typeId.Name);
					DataAdapterInfo info = null;
					// Loading adapter info is a server round-trip, so it runs as a progress
					// subtask with its own title.
					ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Data.Properties.Resources.ServerSideLoadingInformation, () =>
						info = dataAccessClient.LoadAdapterInfo(dataSourceLinkElement.OuterXml));
					if (info.IsEnabled)
					{
						return new ProxyAdapter(dataSourceLinkElement, info);
					}
					else
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("Server-side is not supported for adapter '{0}'.", typeId.Name);
						}
						// The server's disabled message is kept for the StandInDataAdapter used
						// when local fallback is not allowed.
						message = info.DisabledMessage;
					}
				}
				else
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Server-side is explicitly disabled for adapter '{0}'. Creating a stand-in instead.", typeId.Name);
					}
					return new StandInDataAdapter(Elteno.Dxp.Data.Properties.Resources.ServerSideAdapterDisabled, null, adapterElement);
				}
			}
			catch (DataAdapterException e)
			{
				Logger.Error("Failed to initialize server-side data adapter.", e);
				message = Elteno.Dxp.Data.Properties.Resources.ServerSideLoadingInformationFailure;
			}

			// If non-server-side fallback is enabled, try creating an adapter the "regular way".
			//
			if (AllowNonServerSideFallback)
			{
				Logger.Debug("Creating a regular local adapter instead.");
				return CreateLocalAdapter(adapterRegistry, typeId, adapterElement, CreateDeserializationContext(dataSourceLinkElement));
			}
			else
			{
				Logger.DebugFormat("Creating a stand-in for adapter '{0}' since local adapters are disallowed.", typeId.Name);
				return new StandInDataAdapter(message, null, adapterElement);
			}
		}

		/// <summary>
		/// A missing factory or an unavailable driver gives a StandInDataAdapter holding the
		/// original adapter XML, so the configuration survives a save.
		/// </summary>
		private static DataAdapter CreateLocalAdapter(GlobalDataAdapterRegistry adapterRegistry, DataAdapterTypeIdentifier typeId, XmlElement adapterElement, DataAdapterDeserializationContext context)
		{
			var dataAdapterFactory = adapterRegistry.GetDataAdapterFactory(typeId);
			if (dataAdapterFactory is not null)
			{
				if (dataAdapterFactory.DriverAvailability != DriverAvailability.Installed)
				{
					return new StandInDataAdapter(
							Internal.Utilities.Localization.Format(Dxp.Data.Properties.Resources.AdapterIsNotAvailable, dataAdapterFactory.DisplayName),
							dataAdapterFactory.UnavailableMessage,
							adapterElement);
				}

				return TryCreateAdapter(dataAdapterFactory, adapterElement, context);
			}
			else
			{
				return new StandInDataAdapter(
						Internal.Utilities.Localization.Format(Dxp.Data.Properties.Resources.AdapterIsNotAvailable, typeId.Name),
						Dxp.Data.Properties.Resources.AdapterIsNotDeployed,
						adapterElement);
			}
		}

		/// <summary>
		/// No creation failure escapes. Each one becomes a StandInDataAdapter that keeps the
		/// element, so the link still loads and reports itself as unavailable.
		/// </summary>
		private static DataAdapter TryCreateAdapter(DataAdapterFactory factory, XmlElement adapterElement, DataAdapterDeserializationContext context)
		{
			try
			{
				return factory.Create(adapterElement, context);
			}
			catch (DataAdapterException ex)
			{
				// Only the DataAdapterException path logs full error details. The generic path
				// keeps only the exception message.
				Logger.ErrorFormat("Unable to create adapter:" + Environment.NewLine + "{0}", ex.Error.GetErrorDetails());
				return new StandInDataAdapter(ex.Error.GetShortDisplayMessage(), null, adapterElement);
			}
			catch (Exception ex)
			{
				return new StandInDataAdapter("Unable to create adapter: " + ex.Message, null, adapterElement);
			}
		}

		/// <summary>
		/// Executes a method that retrieves a result from the adapter.
		/// </summary>
		private static DataAdapterError ExecuteAdapterMethod(ImpersonationPolicy impersonationPolicy, AdapterMethodDelegate method, CancellationToken? cancellationToken = null)
		{
			// Runs the adapter call under a private token source, so one cancellation path reaches
			// the adapter whether the caller passed a token or not. A ProgressCanceledException is
			// rethrown unchanged. An OperationCanceledException becomes a
			// ProgressCanceledException, so callers see a single cancellation type. Adapter
			// exceptions come back as errors, not exceptions.
			DataAdapterError Execute()
			{
				using (var progressCancellationTokenSource = new CancellationTokenSource())
				using (RegisterCancelCallback(progressCancellationTokenSource))
				{
					try
					{
						return method(progressCancellationTokenSource.Token);
					}
					catch (ProgressCanceledException)
					{
						// Each catch cancels the private source before it is disposed, so any work
						// the adapter started on its token is told to stop.
						progressCancellationTokenSource.Cancel();
						throw;
					}
					catch (OperationCanceledException e)
					{
						progressCancellationTokenSource.Cancel();
						// Cancellation is never turned into a DataAdapterError. It always leaves
						// this method as an exception, so callers that check only the returned
						// error never treat a cancelled call as a failure.
						throw new ProgressCanceledException("Adapter query canceled", e);
					}
					catch (DataAdapterException e)
					{
						progressCancellationTokenSource.Cancel();
						// A DataAdapterException keeps its own error object, so the adapter's
						// message and details reach the caller unchanged.
						return e.Error;
					}
					catch (Exception e)
					{
						progressCancellationTokenSource.Cancel();
						// Any other exception is wrapped instead of thrown, so a faulty adapter
						// surfaces as an ordinary method error.
						return new DataAdapterExceptionError(e);
					}
				}
			}

			// The caller's token takes precedence. Only when none is given is the current
			// progress's cancel button wired to the private source.
			IDisposable RegisterCancelCallback(CancellationTokenSource tokenSource)
			{
				void CancelCallback()
				{
					try
					{
						// The callback can fire after the using block has disposed the source. It
						// is wrapped so that a late cancel never throws back into the caller's
						// cancellation.
						tokenSource.Cancel();
					}
					catch (ObjectDisposedException)
					{
						// Ignore - cancel was triggered after the progress task finished.
					}
					catch (AggregateException)
					{
						Logger.Debug("An AggregateException was thrown during cancellation.");
					}
				}

				if (cancellationToken.HasValue)
				{
					return cancellationToken.Value.Register(CancelCallback);
				}

				return ProgressService.CurrentProgress.RegisterCancelCallback(CancelCallback);
			}

			// With a policy, the whole execution, including token setup and exception mapping,
			// runs inside the impersonated context. Without one it runs as the current identity.
			if (impersonationPolicy != null)
			{
				return impersonationPolicy.RunImpersonated(Execute);
			}
			else
			{
				return Execute();
			}
		}

		/// <summary>
		/// Loads the SBDF that the provider writes into a new CxxTable in the session. If anything
		/// fails before the content object takes ownership, the partly loaded table is removed.
		/// </summary>
		public static DataAdapterMethodResult<DataAdapterQueryResultContent> CreateTableForQueryResult(SqlQuery query, CxxSession cxxSession, QueryResultProvider queryResultProvider,
			PartialTableCallback partialTableCallback)
		{
			QueryResultWriter resultWriter = null;
			DataAdapterError error = null;
			CxxTable cxxTable = null;

			try
			{
				cxxTable = CxxDataTransfer.LoadSBDF(cxxSession, stream =>
				{
					ProgressService.CurrentProgress.ExecuteSubtask(
						Dxp.Data.Properties.Resources.ProgressTitle_ReadingData,
						(IndeterminateProgressFormatter)new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Dxp.Data.Properties.Resources.Progress_ReadingData, false),
						new ProgressOperation(() =>
						{
							// Check this up-front since the grouping information is not available at the point where it is normally used.
							// Do it before using the using-statement to make sure the writer is flushed.
							var hasGrouping = query.IsGrouping();

							// Strict UTF-8 without a byte-order mark. leaveOpen is true because
							// CxxDataTransfer owns the stream and closes it.
							using (var writer = new BinaryWriter(stream, new UTF8Encoding(false, true), true))
							{
								// Report progress since this can take a while
								int lastRowCount = 0;
								// Progress counts rows added since the last report. Going from
								// 1000 rows to 1500, for example, reports 500, not 1500.
								void reportProgress(int rowCount)
								{
									ProgressService.CurrentProgress.TryReportProgress(rowCount - lastRowCount);
									lastRowCount = rowCount;
								}

								resultWriter = new QueryResultWriter(writer, reportProgress, hasGrouping);
								error = queryResultProvider(resultWriter);
							}
						})
						);
				}, partialTableCallback);

				// A cancel raised while loading throws here, before the error or metadata checks.
				// The finally block then removes the table.
				ProgressService.CurrentProgress.CheckCancel();

				if (error is not null)
				{
					return new DataAdapterMethodResult<DataAdapterQueryResultContent>(error);
				}

				var schema = resultWriter.SbdfTableMetadata;

				// No metadata means the adapter never started a table. That is a contract breach,
				// so it throws rather than returning an error.
				if (schema is null)
				{
					throw new InvalidOperationException("Adapter did not provide metadata for the result.");
				}

				// A table id of None means the SBDF import produced no table, even though the
				// provider reported success.
				if (cxxTable.Id == CxxTableId.None)
				{
					throw new InvalidOperationException("Failed to import SBDF data.");
				}

				var content = new DataAdapterQueryResultContent(cxxSession, cxxTable, schema);

				// The content object now owns the table. Clearing the local keeps the finally
				// block from removing it.
				cxxTable = null;

				return new DataAdapterMethodResult<DataAdapterQueryResultContent>(content);
			}
			finally
			{
				// Reached on every early return or exception while this method still holds the
				// table.
				if (cxxTable is not null)
				{
					var cxxColumnManager = new CxxColumnManager(cxxSession);
					// Remove the table and all its columns (the columns may or may not have been loaded):
					cxxColumnManager.Tables.Remove(cxxTable.Id);
				}
			}
		}

		private static DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteQueryAndCreateTable(DataAdapterExecutionContext executionContext,
			CredentialsInfo credentialsInfo, DataAdapter dataAdapter, SqlQuery query, AdapterDataSchema schema, IDictionary<string, string> logContext,
			PartialTableCallback partialTableCallback, CancellationToken? cancellationToken)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Executing query on '{0}': {1}", dataAdapter.GetType().Name, query);
			}

			var cxxSession = executionContext.GetService<CxxSession>();

			// The adapter writes straight into the SBDF stream of CreateTableForQueryResult, under
			// the credentials' impersonation policy.
			return CreateTableForQueryResult(query, cxxSession, resultWriter => ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy,
				// ReSharper disable once AccessToDisposedClosure
				token => dataAdapter.TryExecuteQuery(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), query, schema, resultWriter, logContext, token), cancellationToken), partialTableCallback);
		}

		private static DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteDirectQueryAndCreateTable(IDataSourceLinkExecutionContext dataSourceLink,
			CredentialsInfo credentialsInfo, DataAdapter dataAdapter, SqlQuery query, AdapterDataSchema schema, IDictionary<string, string> logContext,
			CancellationToken? cancellationToken)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Executing direct query on '{0}': {1}", dataAdapter.GetType().Name, query);
			}

			DataAdapterDirectQueryResult result = null;
			// The direct result is taken through a captured local. The delegate returns null, so
			// only exceptions become errors here, and adapter-level failures come from
			// ExtractMethodResult.
			var error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token =>
			{
				result = dataAdapter.TryExecuteDirectQuery(dataSourceLink, AdapterCredentialsValue.Create(credentialsInfo.Credentials), query, schema, logContext, token);
				return null;
			}, cancellationToken);

			if (error is not null)
			{
				return new DataAdapterMethodResult<DataAdapterQueryResultContent>(error);
			}

			// result is non-null here only if the adapter returned one. A null return with no
			// exception would fail at this call.
			return result.ExtractMethodResult();
		}

		public IAuthenticationHandler GetAuthenticationHandler(DataAdapterExecutionContext executionContext)
		{
			var credentialSettings = CredentialSettings;
			var authenticationMethod = AuthenticationMethod;

			// No-authentication comes first. For any other method the source is chosen by how the
			// credentials are persisted, and an unknown option throws.
			var credentialSource = authenticationMethod.Handle(() => AdapterCredentialSources.NoAuthentication, null, null, null)
			                       ?? CredentialSettings.PersistenceOption switch
				                       {
					                       CredentialsPersistenceOption.UseProfile => AdapterCredentialSources.Profile(authenticationMethod, TypeId, credentialSettings.Profile.Name, DataAdapter.ConnectionInfo),
					                       CredentialsPersistenceOption.SaveInAnalysis => AdapterCredentialSources.Embedded(authenticationMethod, AdapterCredentialsValue.Create(credentialSettings.EmbeddedCredentials)),
					                       CredentialsPersistenceOption.DontSave => AdapterCredentialSources.AuthenticateUser(authenticationMethod, TypeId),
					                       _ => throw new EnumNotImplementedException<CredentialsPersistenceOption>(credentialSettings.PersistenceOption),
				                       };

			return executionContext.RequireService<AuthenticationHandlerService>().GetHandler(executionContext, credentialSource, DataAdapter.GetTokenSettingsProvider);
		}

		private DataAdapterMethodResult<ValuesNode> GetDataForFilterPrompt(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, CacheSettingsForDataAccessSource cacheSettings, AdapterDataSchema adapterDataSchema, DataTableSchema table, PromptDefinition promptDefinition, SqlExpression filterExpression, SqlParameterCollection parameterValues, CancellationToken cancellationToken)
		{
			var loader = new ConnectorValuesLoader(executionContext, cacheSettings, transientCredentials, this, adapterDataSchema, table);

			var error = loader.TryLoadDistinctValues(promptDefinition.Name, filterExpression, parameterValues, cancellationToken, out IList values);
			if (error is not null)
			{
				return new DataAdapterMethodResult<ValuesNode>(error);
			}

			// We know this will be an allowed type since getting this far assumes that the prompt generation was correct.
			var dataType = DataType.ToDataType(promptDefinition.ValueType);
			var factory = dataType.Formatter;
			var rootNode = new MutableValuesNode();
			foreach (var value in values)
			{
				// Null values are shown with the formatter's invalid-value text, so they are not
				// dropped from the prompt list.
				var text = value == null ? factory.FormatInvalid(null) : factory.Format(value);
				rootNode.Children.Add(new MutableValuesNode { Text = text, Value = value });
			}

			return new DataAdapterMethodResult<ValuesNode>(rootNode.AsImmutable());
		}

		/// <summary>
		/// Gets the name to display for this data source link.
		/// If the data source is not a proxy adapter, the type name will be returned if we are not able to
		/// get a <see cref="DataAdapterFactory"/> for this data source. If it is a proxy adapter, we get the underlying
		/// adapter info and return the name from the <see cref="DataAdapterInfoLocalizationProxy"/>.
		/// </summary>
		/// <param name="registry">The adapter registry.</param>
		/// <param name="defaultValue">The value to return if we are unable to get a display value.</param>
		/// <returns>The name for the data source link.</returns>
		private string GetDisplayName(GlobalDataAdapterRegistry registry, string defaultValue)
		{
			// Proxy adapters take their names from the server's adapter info, because the local
			// registry may not have the factory.
			if (this.DataAdapter is ProxyAdapter proxyAdapter)
			{
				return proxyAdapter.AdapterInfo.DisplayName;
			}
			var factory = registry.GetDataAdapterFactory(TypeId);
			if (factory == null)
			{
				return defaultValue;
			}
			return factory.DisplayName;
		}

		/// <summary>
		/// If the data source link is using an alias, this will return the Display alias name if it exists, otherwise it will return null
		/// </summary>
		/// <param name="registry">The adapter registry.</param>
		public string GetDisplayAliasName(GlobalDataAdapterRegistry registry)
		{
			if (this.DataAdapter is ProxyAdapter proxyAdapter)
			{
				return proxyAdapter.AdapterInfo.AliasDisplayName;
			}

			var factory = registry.GetDataAdapterFactory(TypeId);
			// The alias display name comes from the factory's alias list. When there is no alias,
			// no factory or no match, the result is null.
			return factory?.AdapterAliases.FirstOrDefault(a => a.Name == adapterAliasName)?.DisplayName;
		}

		private DataAdapterMethodResult<ValuesNode> GetDataForNamedPrompt(DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, AdapterDataSchema schema,
			PromptDefinition promptDefinition, SqlParameterCollection parameterValues, ValuesNode nodeToExpand, CancellationToken cancellationToken)
		{
			var error = TryGetCredentialsInfo(executionContext, transientCredentials, out CredentialsInfo credentialsInfo);
			if (error is not null)
			{
				return new DataAdapterMethodResult<ValuesNode>(error);
			}

			using (credentialsInfo)
			{
				ValuesNode valuesNode = null;
				error = ExecuteAdapterMethod(credentialsInfo.ImpersonationPolicy, token => DataAdapter.TryGetDataForPrompt(executionContext, AdapterCredentialsValue.Create(credentialsInfo.Credentials), schema, promptDefinition, parameterValues, nodeToExpand, token, out valuesNode), cancellationToken);

				return error is null ? new DataAdapterMethodResult<ValuesNode>(valuesNode) : new DataAdapterMethodResult<ValuesNode>(error);
			}
		}

		/// <summary>
		/// Only custom SQL tables named in the query are checked. A query over ordinary tables
		/// always passes.
		/// </summary>
		private static bool IsQueryTrusted(SqlQuery query, AdapterDataSchema adapterDataSchema, DataAdapterExecutionContext executionContext, out DataAdapterError error)
		{
			// Create a list of tables being queried
			var visitor = new TableReferenceFinder();
			visitor.Visit(query);

			// Get the list of custom queries based on the list of tables
			var queriedCustomQueries = adapterDataSchema.DataSchema.Tables.CustomQueries.Where(cq => visitor.TableNames.Contains(cq.Name));

			var scriptTrustService = executionContext.GetService<ScriptTrustService>();
			var libraryManager = executionContext.GetService<InternalLibraryManager>();

			foreach (var table in queriedCustomQueries)
			{
				DefaultScriptTruster trusterToUse = new DefaultScriptTruster(table.CustomQuery, table.DisplayName, ScriptTrustService.ScriptType.CustomQuery, table.CustomQueryApprovedStamp);
				var isTrusted = scriptTrustService.IsTrusted(trusterToUse, libraryManager);
				// A query the service does not trust may still run if the current user approved it
				// and holds the custom query licence. Both are required.
				if (!isTrusted)
				{
					var userTruster = trusterToUse.IsApprovedByCurrentUser(scriptTrustService.ClientType, Logger);
					if (!userTruster || !HasCustomQueryLicense(executionContext))
					{
						// The first failing table ends the check, and its display name goes into
						// the error.
						error = new DataAdapterCustomQueryTrustError(table.DisplayName);
						return false;
					}
				}
			}

			error = null;
			return true;
		}

		private static bool HasCustomQueryLicense(DataAdapterExecutionContext context)
		{
			var licenseManager = context.GetService<LicenseManager>();
			return licenseManager.IsEnabled(LicensedFeatures.CustomQuery);
		}
	}
}
