/*
 * Wires the data layer into the service registries at three scopes, driven by the client type
 * given to the constructor. RegisterGlobalServices creates the shared objects once: the property
 * register, the Cxx session, the method, adapter, source, writer, transformation and executor
 * registries and several services. UseGlobalServices then fills those registries with prompt
 * devices, function executors, data methods, preferences, sources, writers and transformations.
 * RegisterUserServices wraps the global registries in licensed views built on the user's
 * LicenseManager and adds per-user services, which UseUserServices then initializes.
 * RegisterAnalysisServices adds per-analysis settings and a DataAccessClient, and configures the
 * Cxx session. Because the later steps look up what the global step registered, global
 * registration has to run before the user and analysis steps.
 */
using Settings = Elteno.Dxp.Data.Properties.Settings;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.AggregationMethods;
using Elteno.Dxp.Data.Computations.CalculationMethods;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hierarchies.Navigation;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Data.Methods;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Data.Methods.ConversionMethods;
using Elteno.Dxp.Data.Methods.InternalMethods;
using Elteno.Dxp.Data.Methods.MiscMethods;
using Elteno.Dxp.Data.Methods.StringMethods;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Persistence.DataShelf;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Data.Threading;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// The service provider for the DataAccess service factories.
	/// </summary>
	internal class DataServiceFactory : ServiceFactory
	{
		/// <summary>
		/// Set once by the constructor. Compared with ClientType.Admin to choose the admin variants
		/// of the cache providers and to add LocalPythonProcessService, and with ClientType.Web to
		/// decide server-side data access; also passed to AuthenticationHandlerService and
		/// PinnedFunctionDefinitions.
		/// </summary>
		private readonly ClientType currentClientType;

		/// <summary>
		/// Creates a new DataService factory that forwards calls to the service of another factory.
		/// </summary>
		/// <param name="nestedServiceFactory"></param>
		/// <param name="currentClientType">Type of running client, f.ex AdministrationConsole, Cloud or Web</param>
		public DataServiceFactory(ServiceFactory nestedServiceFactory, ClientType currentClientType)
			: base(nestedServiceFactory)
		{
			// The nested factory goes to the base class; only the client type is kept here, and
			// every method that branches on the client reads this field.
			this.currentClientType = currentClientType;
		}

		/// <summary>
		/// Registers the global services of this service factory into the given registry.
		/// </summary>
		/// <param name="serviceRegistry">The <see cref="T:Elteno.Dxp.Framework.Services.ServiceRegistry"/> in which to register the services.</param>
		public override void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
		{
			// The base registration runs before any data service is added, so whatever the nested
			// factory registers is already present when the lookups later in this method run.
			base.RegisterGlobalServices(serviceRegistry);

			// The property register is created first because both the Cxx session and the
			// GlobalMethodRegistry are built from this same instance.
			var propertyRegistry = new RegisteredDataPropertyRegister();
			serviceRegistry.Register(propertyRegistry);

			// One Cxx session is started for the whole process and registered.
			// StreamingQueryManager, GlobalMethodRegistry and ColumnHeuristicsStorage all receive
			// this instance, and RegisterAnalysisServices later checks that it still exists and
			// has not been disposed.
			CxxSession cxxSession = CxxSessionService.StartSession(propertyRegistry);
			serviceRegistry.Register(cxxSession);

			// DataPool comes from its own static accessor, so the registry holds the instance that
			// GetInstance returns rather than a new one.
			serviceRegistry.Register(DataPool.GetInstance());

			// DataAccessManager is handed the registry itself rather than single services, and it
			// is created after the property register, session and pool are already registered.
			serviceRegistry.Register(DataAccessManager.Create(serviceRegistry));

			// Registered empty here; UseGlobalServices adds the six prompt device factories to
			// this same instance.
			serviceRegistry.Register(new InformationModelPromptDeviceRegistry());

			// A single refresh interval object is both registered and passed to
			// StreamingQueryManager, so anything that resolves it sees the same object the manager
			// holds.
			var refreshInterval = new StreamingDataRefreshInterval();
			serviceRegistry.Register(refreshInterval);
			serviceRegistry.Register(new StreamingQueryManager(cxxSession, refreshInterval));

			// Starts empty. RegisterDataMethods fills it during UseGlobalServices, and at user
			// scope LicensedMethodRegistry wraps this instance together with the user's license
			// manager.
			var globalMethodRegistry = new GlobalMethodRegistry(cxxSession, propertyRegistry);
			serviceRegistry.Register(globalMethodRegistry);

			serviceRegistry.Register(new VirtualColumnRegistry());

			// Holds adapter factories at process level. At user scope LicensedDataAdapterRegistry
			// wraps it, and at analysis scope DataAccessClient receives both the global and the
			// licensed registry.
			var globalDataAdapterRegistry = new GlobalDataAdapterRegistry();
			var draraNorLdmAdapterFactory = new DraraNorLdmAdapterFactory();
			// The DraraNor LDM adapter is bound to its licensed connector function. The licensed
			// adapter registry at user level filters on this.
			globalDataAdapterRegistry.Register(draraNorLdmAdapterFactory, new LicensedFunction[] { DraraNorLdmLicense.Functions.DraraNorLdmConnector });
			// The registry is registered only after the DraraNor LDM factory has been added, so it
			// already contains that adapter when first resolved.
			serviceRegistry.Register(globalDataAdapterRegistry);

			StreamingQueryRegistry streamingQueryRegistry = null;
			// Registered in the global registry, so one connection pool instance is resolved by
			// every user and analysis scope that asks for it.
			serviceRegistry.Register(new DraraNorLdmConnectionPool(streamingQueryRegistry));

			// Registered empty; RegisterDataSources fills it in UseGlobalServices, and
			// LicensedDataSourceRegistry wraps it per user.
			serviceRegistry.Register(new GlobalDataSourceRegistry());

			// The writer registry is filled by RegisterDataWriters and wrapped per analysis by
			// LicensedDataWriterRegistry; the transformation registry on the next line is filled
			// by RegisterDataTransformations and wrapped per user.
			serviceRegistry.Register(new GlobalDataWriterRegistry());
			serviceRegistry.Register(new GlobalDataTransformationRegistry());
			// Only created here; it is started in UseGlobalServices, and only when a
			// ShelfSettingsService can be resolved.
			serviceRegistry.Register(new ShelfCleaningService());
			// Initialized later in UseGlobalServices with the session, the property register and
			// the method registry, once data methods are registered.
			serviceRegistry.Register(new SbdfLibraryCacheService());
			// The authentication handler gets the client type the factory was built with.
			serviceRegistry.Register(new AuthenticationHandlerService(currentClientType));
			// Registered under the interface key only, so consumers that resolve
			// IPendingViewRequestsTrackerService get this ignoring implementation.
			serviceRegistry.Register<IPendingViewRequestsTrackerService>(new IgnoringPendingViewRequestsTrackerService());
			// One tracker instance is registered under two interface keys, so IQueryTrackerService
			// and INativeQueryTrackerService consumers share the same object and its state.
			var queryTrackerService = new QueryTrackerService();
			serviceRegistry.Register<IQueryTrackerService>(queryTrackerService);
			serviceRegistry.Register<INativeQueryTrackerService>(queryTrackerService);

			// The executor registry is registered empty and passed to DataFunctionExecutorService;
			// the executors added to it in UseGlobalServices are seen by that service through this
			// shared instance.
			var functionExecutorRegistry = new FunctionExecutorRegistry();
			serviceRegistry.Register(functionExecutorRegistry);
			var dataFunctionExecutorService = new DataFunctionExecutorService(functionExecutorRegistry);
			serviceRegistry.Register(dataFunctionExecutorService);

			// Built from the shared session and method registry; at user scope each
			// ColumnHeuristicsRegistryBuilder is created on top of this storage.
			var columnHeuristicsStorage = new ColumnHeuristicsStorage(cxxSession, globalMethodRegistry);
			serviceRegistry.Register(columnHeuristicsStorage);
			serviceRegistry.Register<ITextDataReader>(new AdapterTextDataReader());
			serviceRegistry.Register<IThreadSettingsProvider>(new ThreadSettingsService());

			// Registered under both the concrete type and the interface; UseGlobalServices later
			// calls Init on the concrete instance with the CobrandingService.
			var connectorCobrandingService = new ConnectorCobrandingService();
			serviceRegistry.Register(connectorCobrandingService);
			serviceRegistry.Register<IConnectorCobrandingService>(connectorCobrandingService);

			// The data streams library factory is added before the registry is registered, so it
			// is the one factory present when the registry is first resolved.
			var adapterLibraryFactoryRegistry = new AdapterLibraryFactoryRegistry();
			adapterLibraryFactoryRegistry.Register(new DataStreamsLibraryFactory());
			serviceRegistry.Register(adapterLibraryFactoryRegistry);

			// The connectivity service may be missing; the cloud tenant registry is created and
			// registered only when it was registered by an earlier factory.
			var connectivityService = serviceRegistry.GetService<ConnectivityService>();
			if (connectivityService != null)
			{
				CloudTenantRegistry cloudTenantRegistry = CloudTenantRegistry.Create(connectivityService);
				serviceRegistry.Register(cloudTenantRegistry);
			}

			// Background threads of the DataBlockStorage singleton are started during global
			// registration, before any user or analysis scope exists.
			DataBlockStorage.Instance.InitializeBackgroundThreads();
			// Virtual hook; the default registers DataCacheProviderOnGlobalLevel with the admin
			// flag, and a subclass can replace that.
			RegisterCacheProviderOnGlobalLevel(serviceRegistry);

			// Registered here because user scope resolves it with RequireService when building
			// PinnedFunctionDefinitions.
			serviceRegistry.Register(new FunctionDefinitionsCache());

			serviceRegistry.Register<IJsonWebServiceReader>(new JsonWebServiceReaderFacade());
		}

		/// <summary>
		/// Registers the user services of this service factory into the given service registry.
		/// </summary>
		/// <param name="serviceRegistry">The service registry.</param>
		public override void RegisterUserServices(UserServiceRegistry serviceRegistry)
		{
			// The base user services are registered first, so the LicenseManager lookup below can
			// find what the base put in.
			base.RegisterUserServices(serviceRegistry);

			// The same license manager is passed to all four licensed registries below, so they
			// all filter against one user's licenses.
			LicenseManager licenseManager = serviceRegistry.GetService<LicenseManager>();

			// Each licensed registry wraps the global registry of the same kind created in
			// RegisterGlobalServices, so the global content is shared and only the license
			// filtering is per user.
			serviceRegistry.Register(new LicensedMethodRegistry(serviceRegistry.GetService<GlobalMethodRegistry>(), licenseManager));
			serviceRegistry.Register(new LicensedDataSourceRegistry(serviceRegistry.GetService<GlobalDataSourceRegistry>(), licenseManager));
			serviceRegistry.Register(new LicensedDataTransformationRegistry(serviceRegistry.GetService<GlobalDataTransformationRegistry>(), licenseManager));
			serviceRegistry.Register(new LicensedDataAdapterRegistry(serviceRegistry.GetService<GlobalDataAdapterRegistry>(), licenseManager));

			// Registered under both the concrete type and the interface; UseUserServices resolves
			// the concrete type to call Init when a server connection exists.
			var clientInformationService = new ClientInformationService();
			serviceRegistry.Register(clientInformationService);
			serviceRegistry.RegisterService(typeof(IClientInformationService), clientInformationService);

			// The personalized parameters service depends on the client information instance
			// created just above, and is likewise registered under both keys.
			var personalizedParametersService = new PersonalizedParametersService(clientInformationService);
			serviceRegistry.Register(personalizedParametersService);
			serviceRegistry.RegisterService(typeof(IPersonalizedParametersService), personalizedParametersService);

			// True only for ClientType.Admin; the user-level cache provider receives the same flag
			// that RegisterCacheProviderOnGlobalLevel gives the global one.
			bool isInAdmin = currentClientType.Equals(ClientType.Admin);
			serviceRegistry.Register<CacheProviderOnUserLevel>(new DataCacheProviderUserLevel(isInAdmin));

			// The builder sits on the global ColumnHeuristicsStorage and is filled by
			// RegisterColumnHeuristics before the ColumnHeuristicsRegistry is constructed from it,
			// so every heuristic is in the builder when the registry is built.
			var registryBuilder = new ColumnHeuristicsRegistryBuilder(serviceRegistry.GetService<ColumnHeuristicsStorage>());
			RegisterColumnHeuristics(registryBuilder);
			serviceRegistry.Register(new ColumnHeuristicsRegistry(registryBuilder));

			// The preference manager resolved here is reused for AdapterPreferences and later for
			// PinnedFunctionDefinitionsPreference.
			var preferenceManager = serviceRegistry.RequireService<InternalPreferenceManager>();
			var adapterPreferences = new AdapterPreferences(preferenceManager);
			serviceRegistry.Register(adapterPreferences);
			serviceRegistry.RegisterService(typeof(IAdapterPreferences), adapterPreferences);

			serviceRegistry.Register(new AdapterLibraryRegistry());

			// Library function definitions need both the library manager and the script trust
			// service, and are registered under the ILibraryFunctionDefinitions key only.
			var libraryManager = serviceRegistry.RequireService<InternalLibraryManager>();
			var scriptTrustService = serviceRegistry.RequireService<ScriptTrustService>();
			var libraryFunctionDefinitions = new LibraryFunctionDefinitions(libraryManager, scriptTrustService);
			serviceRegistry.Register<ILibraryFunctionDefinitions>(libraryFunctionDefinitions);

			// Pinned function definitions combine the client type, the global
			// FunctionDefinitionsCache and a per-user preference built on the same preference
			// manager.
			var pinnedFunctionDefsPreference = new PinnedFunctionDefinitionsPreference(preferenceManager);
			var functionDefinitiosCache = serviceRegistry.RequireService<FunctionDefinitionsCache>();
			serviceRegistry.Register(new PinnedFunctionDefinitions(currentClientType, functionDefinitiosCache, pinnedFunctionDefsPreference));

			// One settings instance is registered under its concrete type and under
			// ITokenAuthenticationSettingsService.
			var tokenAuthenticationSettingsService = new TokenAuthenticationSettingsService();
			serviceRegistry.Register(tokenAuthenticationSettingsService);
			serviceRegistry.Register<ITokenAuthenticationSettingsService>(tokenAuthenticationSettingsService);

			// Create can return null; in that case IAdapterSecrets is not registered at all, so
			// consumers resolving it must handle its absence.
			AdapterSecretsService adapterSecretsService = AdapterSecretsService.Create();
			if (adapterSecretsService != null)
			{
				serviceRegistry.Register<IAdapterSecrets>(adapterSecretsService);
			}
		}

		/// <summary>
		/// Runs after RegisterUserServices. ClientInformationService is initialized only when a
		/// connectivity service exists and reports a server connection; otherwise it stays
		/// registered but uninitialized.
		/// </summary>
		public override void UseUserServices(UserServiceRegistry serviceProvider)
		{
			base.UseUserServices(serviceProvider);

			var connectivityService = serviceProvider.GetService<ConnectivityService>();
			if (connectivityService != null && connectivityService.HasServerConnection)
			{
				// Resolves the instance registered in RegisterUserServices, which is the same
				// object PersonalizedParametersService was built with.
				var clientInformationService = serviceProvider.GetService<ClientInformationService>();
				clientInformationService.Init(connectivityService);
			}
		}

		/// <summary>
		/// Adds per-analysis services, then validates and configures the shared Cxx session. The
		/// session checks come after several registrations, so an exception there leaves those
		/// earlier registrations in place.
		/// </summary>
		public override void RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry)
		{
			base.RegisterAnalysisServices(serviceRegistry);

			// Each analysis registry gets its own new settings objects and job manager, so these
			// are not shared between analyses.
			serviceRegistry.Register(new DataFunctionSettings());
			serviceRegistry.Register(new DataOptimizationSettings());
			serviceRegistry.Register(new DataImportSettings());
			serviceRegistry.Register(new HierarchyJobManager());
			serviceRegistry.Register(new StreamingQueryThrottlingContext());

			var licenseManager = serviceRegistry.GetService<LicenseManager>();
			// The licensed writer registry also receives the analysis registry itself, in addition
			// to the global writer registry and license manager.
			serviceRegistry.Register(new LicensedDataWriterRegistry(serviceRegistry.GetService<GlobalDataWriterRegistry>(), licenseManager, serviceRegistry));

			GlobalDataAdapterRegistry globalDataAdapterRegistry = serviceRegistry.GetService<GlobalDataAdapterRegistry>();
			LicensedDataAdapterRegistry licensedDataAdapterRegistry = serviceRegistry.GetService<LicensedDataAdapterRegistry>();
			ConnectivityService connectivityService = serviceRegistry.GetService<ConnectivityService>();
			TokenAuthenticationService tokenAuthenticationService = serviceRegistry.GetService<TokenAuthenticationService>();
			// Server-side access needs both the application setting and a Web client. A Web client
			// with the setting off gives false, and a non-Web client with the setting on also
			// gives false.
			bool serverSideEnabled = Settings.Default.DataAccess_EnableServerSide && currentClientType == ClientType.Web;
			// The last argument is the Web test on its own, so DataAccessClient learns the client
			// is Web even when serverSideEnabled is false.
			serviceRegistry.Register(new DataAccessClient(globalDataAdapterRegistry, licensedDataAdapterRegistry, connectivityService, tokenAuthenticationService, serverSideEnabled, currentClientType == ClientType.Web));

			// Virtual hook; the default registers the information model managers only for an
			// online client.
			RegisterInformationModelManager(serviceRegistry);

			// The session registered globally is required here; a missing session throws before
			// any session settings are applied.
			CxxSession cxxSession = serviceRegistry.GetService<CxxSession>();
			if (cxxSession == null)
			{
				throw ExceptionHelper.InvalidOperation("A session must exist when registering analysis services.");
			}

			// A disposed session is rejected too, because the settings service below is built
			// directly on it.
			if (cxxSession.IsDisposed)
			{
				throw ExceptionHelper.InvalidOperation("The session has been disposed.");
			}

			CxxSettingsService settingsService = new CxxSettingsService(cxxSession);
			CxxImportPreference preference = serviceRegistry.GetService<PreferenceManager>().GetPreference<CxxImportPreference>();
			// The query cache plan size limit is set from the preference only when result caching
			// is on; otherwise that session setting is left unchanged.
			if (preference.CacheQueryResults)
			{
				settingsService.SetSettingInt("query_cache_plan_size_limit", preference.QueryCacheSizeLimit);
			}

			// Settings parsed from the application settings string are applied after the
			// preference value, so a setting of the same name in that string is set last.
			foreach (CxxSetting setting in CxxSetting.Parse(Settings.Default.CxxSettings))
			{
				setting.Set(settingsService);
			}

			//Only serviceRegistries from web server or Web Player should get services for contacting tenant service
			if (connectivityService != null && !connectivityService.Serverless)
			{
				// The three session services share the one connectivity service resolved earlier
				// in this method.
				serviceRegistry.Register(new DaldatroServiceSessionService(connectivityService));
				serviceRegistry.Register(new RServiceSessionService(connectivityService));
				serviceRegistry.Register(new PythonServiceSessionService(connectivityService));
			}

			// LocalPythonProcessService is registered only for ClientType.Admin.
			if (currentClientType.Equals(ClientType.Admin))
			{
				serviceRegistry.Register(new LocalPythonProcessService());
			}

			serviceRegistry.Register<ICertificateFileManager>(new CertificateFileManager());

			OAuth2IdentityProviderRegistry idpRegistry = serviceRegistry.GetService<OAuth2IdentityProviderRegistry>();
			IOAuth2Capabilities oAuth2Capabilities = serviceRegistry.GetService<IOAuth2Capabilities>();
			// The OAuth2 identity provider service needs both the registry and the capabilities;
			// if either is missing it is not registered.
			if (idpRegistry != null && oAuth2Capabilities != null)
			{
				serviceRegistry.Register<IOAuth2IdentityProviders>(new OAuth2IdentityProviders(idpRegistry, oAuth2Capabilities));
			}
		}

		/// <summary>
		/// Runs after global registration and fills the registries created there. The order
		/// matters: data methods are registered before the SBDF library cache is initialized with
		/// the method registry.
		/// </summary>
		public override void UseGlobalServices(GlobalServiceRegistry serviceProvider)
		{
			base.UseGlobalServices(serviceProvider);

			// Adds six prompt device factories to the registry that RegisterGlobalServices
			// registered empty.
			InformationModelPromptDeviceRegistry promptDeviceRegistry = serviceProvider.GetService<InformationModelPromptDeviceRegistry>();
			promptDeviceRegistry.Add(new RangeFilterPromptDeviceFactory());
			promptDeviceRegistry.Add(new ValuesFilterPromptDeviceFactory());
			promptDeviceRegistry.Add(new MultiSelectFilterPromptDeviceFactory());
			promptDeviceRegistry.Add(new SingleSelectFilterPromptDeviceFactory());
			promptDeviceRegistry.Add(new SingleValuePromptDeviceFactory());
			promptDeviceRegistry.Add(new ValuesPromptDeviceFactory());

			FunctionExecutorRegistry functionExecutorRepository = serviceProvider.GetService<FunctionExecutorRegistry>();
			//We keep a reference to the executor in order to be able to pass it to the DaldatroMethods
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.SPlusExecutor,
				new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.SPlusExecutor),
				FunctionDefinitionModelFactory.CreateFactory<SPlusFunctionDefinitionModel>());
			// Each script kind gets its own SPlusFunctionExecutor built with that kind's
			// identifier, paired with a definition model factory for the matching model type.
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor,
				new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor),
				FunctionDefinitionModelFactory.CreateFactory<SPlusScriptFunctionDefinitionModel>());
			// The R identifiers are also served by SPlusFunctionExecutor; only the identifier
			// passed to it and the model type differ.
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.RExecutor,
				new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.RExecutor),
				FunctionDefinitionModelFactory.CreateFactory<RFunctionDefinitionModel>());
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.RScriptExecutor,
				new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.RScriptExecutor),
				FunctionDefinitionModelFactory.CreateFactory<RScriptFunctionDefinitionModel>());
			// A reference to this executor is kept because RegisterDataMethods passes it to every
			// DaldatroMethod and DaldatroAggregation.
			var daldatroFunctionExecutor = new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor,
				daldatroFunctionExecutor,
				FunctionDefinitionModelFactory.CreateFactory<SNextScriptFunctionDefinitionModel>());
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.SasScriptExecutor,
				new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.SasScriptExecutor),
				FunctionDefinitionModelFactory.CreateFactory<SasScriptFunctionDefinitionModel>());
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor,
				new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor),
				FunctionDefinitionModelFactory.CreateFactory<MatlabScriptFunctionDefinitionModel>());
			// The Python executor is a different class and is given the service provider instead
			// of an identifier.
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor,
				new PythonScriptExecutor(serviceProvider),
				FunctionDefinitionModelFactory.CreateFactory<PythonScriptFunctionDefinitionModel>());
			// The three executors that follow are registered with no definition model factory and
			// with private visibility.
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.InformationLinkExecutor,
				new InformationLinkFunctionExecutor(),
				null,
				TypeIdentifierVisibility.Private);
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.ConnectorImportExecutor,
				new ConnectorImportFunctionExecutor(),
				null,
				TypeIdentifierVisibility.Private);
			functionExecutorRepository.Register(
				DataFunctionExecutorTypeIdentifiers.ConnectorInDbExecutor,
				new ConnectorInDbFunctionExecutor(),
				null,
				TypeIdentifierVisibility.Private);

			// Lets the persistence manager read data function definition files.
			PersistenceManager persistenceManager = serviceProvider.GetService<PersistenceManager>();
			persistenceManager.RegisterDocumentFileReader(new DataFunctionDefinitionFileReader());

			GlobalMethodRegistry globalMethodRegistry = serviceProvider.GetService<GlobalMethodRegistry>();
			// The DALDATRO executor created above is passed as the IFunctionExecutor, so every
			// DaldatroMethod and DaldatroAggregation shares it.
			IFunctionExecutor functionExecutor = daldatroFunctionExecutor;
			RegisteredDataPropertyRegister propertyRegisterBase = serviceProvider.GetService<RegisteredDataPropertyRegister>();
			CxxSession cxxSession = serviceProvider.GetService<CxxSession>();

			// Method registration has to come before the SBDF cache Init below, which is given the
			// same method registry.
			RegisterDataMethods(globalMethodRegistry, functionExecutor, propertyRegisterBase);
			RegisterPreferences(serviceProvider);
			// Each data source factory is registered together with the persistence manager.
			RegisterDataSources(serviceProvider.GetService<GlobalDataSourceRegistry>(), serviceProvider.GetService<PersistenceManager>());
			RegisterDataWriters(serviceProvider.GetService<GlobalDataWriterRegistry>());
			RegisterDataTransformations(serviceProvider.GetService<GlobalDataTransformationRegistry>());

			var sbdfLibraryCacheService = serviceProvider.GetService<SbdfLibraryCacheService>();
			ISbdfLibraryCacheConfigurationSettings sbdfLibraryCacheConfigurationSettings = serviceProvider.GetService<ISbdfLibraryCacheConfigurationSettings>();
			// Initialized with the session, property register and method registry, which by now
			// holds every data method.
			sbdfLibraryCacheService.Init(cxxSession, propertyRegisterBase, globalMethodRegistry, sbdfLibraryCacheConfigurationSettings);

			var cobrandingService = serviceProvider.GetService<CobrandingService>();
			var connectorCobrandingService = serviceProvider.GetService<ConnectorCobrandingService>();
			// The connector cobranding service registered globally is linked to the framework
			// CobrandingService here.
			connectorCobrandingService.Init(cobrandingService);

			var shelfCleaningService = serviceProvider.GetService<ShelfCleaningService>();
			var shelfSettingsService = serviceProvider.GetService<ShelfSettingsService>();
			// Shelf cleaning starts only when shelf settings can be resolved; otherwise the
			// service stays registered but not started.
			if (shelfSettingsService != null)
			{
				shelfCleaningService.Start(shelfSettingsService);
			}
		}

		/// <summary>
		/// Adds persistence bindings for this assembly after the base bindings.
		/// </summary>
		public override void RegisterTypeBindings(PersistenceManager persistenceManager)
		{
			base.RegisterTypeBindings(persistenceManager);

			// AddAssemblyBinding maps this full assembly name to the running assembly, and both
			// type bindings below use the same name as their first argument.
			string assemblyName = "Elteno.Dxp.Data, PublicKeyToken=789861576bd64dc5";
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

			persistenceManager.AddAssemblyBinding(assemblyName, assembly);

			// Binds the type name DataOnDemandImpl under that assembly name, with the two numeric
			// arguments as given, to InformationLinkDataOnDemandImpl.
			persistenceManager.AddTypeBinding(assemblyName, "Elteno.Dxp.Data.OnDemand.DataOnDemandImpl", 13, 0, typeof(InformationLinkDataOnDemandImpl));
			// Binds the type name DataColumnValues, with its own numeric arguments, to
			// InMemoryDataColumnValues.
			persistenceManager.AddTypeBinding(assemblyName, "Elteno.Dxp.Data.DataColumnValues", 36, 0, typeof(InMemoryDataColumnValues));
		}

		/// <summary>
		/// Registers the <see cref="InformationModelManager"/> in the ServiceRegistry, if online.
		/// </summary>
		protected virtual void RegisterInformationModelManager(ServiceRegistry serviceRegistry)
		{
			// Since this only applies to online clients, skip registering of the InformationModelManager if the client is known to be offline or has no connectivity service.
			ConnectivityService connectivityService = serviceRegistry.GetService<ConnectivityService>();
			// Both a connectivity service and IsOnline are required; an offline or unconnected
			// client gets neither manager.
			if (connectivityService != null && connectivityService.IsOnline)
			{
				// The public InformationModelManager wraps the internal manager, and both are
				// registered so either type can be resolved.
				InternalInformationModelManager internalInformationModelManager = new InternalInformationModelManager(serviceRegistry);
				serviceRegistry.Register(internalInformationModelManager);
				serviceRegistry.Register(new InformationModelManager(internalInformationModelManager));
			}
		}

		protected virtual void RegisterCacheProviderOnGlobalLevel(ServiceRegistry serviceRegistry)
		{
			// True only for ClientType.Admin, matching the flag given to the user-level provider.
			bool isInAdmin = currentClientType.Equals(ClientType.Admin);
			serviceRegistry.Register<CacheProviderOnGlobalLevel>(new DataCacheProviderOnGlobalLevel(isInAdmin));
		}

		static void RegisterPreferences(IServiceProvider serviceProvider)
		{
			// Every preference factory below goes through this one registration service.
			PreferenceRegistrationService preferenceRegistrationService = serviceProvider.GetService<PreferenceRegistrationService>();
			// The pivot aggregation settings use their own factory; all others use the simple
			// factory for their type.
			preferenceRegistrationService.RegisterPreference(new PivotAggregationSettingsFactory());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<RecentlyUsedExpressionsSettings>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<AggregationMenuSettings>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<SPlusExecutorSettingsPreference>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<DataOptimizationPreferences>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<FiscalCalendarPreferences>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<SavePreferences>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<RecentlyUsedFunctionDefinitionsSettings>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<RecentlyUsedHierarchicalClusteringSettings>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<DataImportSettingsPreferences>());
			// This preference is what RegisterAnalysisServices reads to decide the query cache
			// size limit.
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<CxxImportPreference>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<SaveDataPreference>());
			preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<AdapterLibraryPreferences>());
		}

		/// <summary>
		/// Collects every method into one list and registers them all in a single pass after that.
		/// The DALDATRO method and aggregation variants cover one type each and all share the same
		/// executor. No DaldatroAggregation is added for LongInteger or SingleReal.
		/// </summary>
		private static void RegisterDataMethods(GlobalMethodRegistry globalMethodRegistry, IFunctionExecutor executor, IDataPropertyRegistry propertyRegistry)
		{
			// Column methods go first, then aggregations, navigation methods and the DALDATRO
			// variants; the loop at the end registers them in exactly this list order.
			var dataMethods = new List<DataMethod>();
			AddColumnMethods(dataMethods);
			AddAggregationMethods(dataMethods);
			AddNavigationMethods(dataMethods);
			// Nine method variants follow, for Integer, Real, DateTime, String, Boolean, Binary,
			// LongInteger, SingleReal and TimeSpan; none for Currency, Date or Time. Each gets the
			// same executor, method registry and property registry.
			dataMethods.Add(new DaldatroMethod<int>(DataType.Integer, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<double>(DataType.Real, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<DateTime>(DataType.DateTime, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<string>(DataType.String, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<bool>(DataType.Boolean, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<BinaryLargeObject>(DataType.Binary, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<long>(DataType.LongInteger, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<float>(DataType.SingleReal, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroMethod<TimeSpan>(DataType.TimeSpan, executor, globalMethodRegistry, propertyRegistry));
			// Seven aggregation variants follow, with the same shared executor and registries as
			// the method variants.
			dataMethods.Add(new DaldatroAggregation<int>(DataType.Integer, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroAggregation<double>(DataType.Real, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroAggregation<DateTime>(DataType.DateTime, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroAggregation<string>(DataType.String, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroAggregation<bool>(DataType.Boolean, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroAggregation<BinaryLargeObject>(DataType.Binary, executor, globalMethodRegistry, propertyRegistry));
			dataMethods.Add(new DaldatroAggregation<TimeSpan>(DataType.TimeSpan, executor, globalMethodRegistry, propertyRegistry));
			// Each method is registered individually in list order, after the list is complete.
			foreach (DataMethod dataMethod in dataMethods)
			{
				globalMethodRegistry.Register(dataMethod);
			}
		}

		/// <summary>
		/// Fourteen navigation methods, each built without arguments.
		/// </summary>
		private static void AddNavigationMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new NextMethod());
			dataMethods.Add(new PreviousMethod());
			dataMethods.Add(new ParentMethod());
			dataMethods.Add(new LastPeriodsMethod());
			dataMethods.Add(new IntersectMethod());
			dataMethods.Add(new AllPreviousMethod());
			dataMethods.Add(new AllMethod());
			dataMethods.Add(new NextPeriodMethod());
			dataMethods.Add(new PreviousPeriodMethod());
			dataMethods.Add(new ParallelPeriodMethod());
			dataMethods.Add(new NavigateMethod());
			dataMethods.Add(new AllNextMethod());
			dataMethods.Add(new FirstNodeMethod());
			dataMethods.Add(new LastNodeMethod());
		}

		/// <summary>
		/// The Real aggregations add their entries through static AddMethods helpers on the shared
		/// list, and most are followed by a single Decimal counterpart created directly.
		/// </summary>
		private static void AddAggregationMethods(List<DataMethod> dataMethods)
		{
			// Each AddMethods helper appends its own entries to the list passed in; how many
			// depends on that helper.
			RealOVCAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalOVCAggregation());
			RealOVPAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalOVPAggregation());
			RealP90Aggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalP90Aggregation());
			RealP10Aggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalP10Aggregation());
			RealLIFAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalLIFAggregation());
			RealUIFAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalUIFAggregation());
			FirstAggregation.AddMethods(dataMethods);
			LastAggregation.AddMethods(dataMethods);
			NoneAggregation.AddMethods(dataMethods);
			RealAverageAggregation.AddMethods(dataMethods);
			TrimmedMeanAggregation.AddMethods(dataMethods);
			dataMethods.Add(new TrimmedMeanDecimalAggregation());
			dataMethods.Add(new MeanDeviationAggregation());
			dataMethods.Add(new DecimalMeanDeviationAggregation());
			MedianAbsoluteDeviationAggregation.AddMethods(dataMethods);
			dataMethods.Add(new MedianAbsoluteDeviationDecimalAggregation());
			CountAggregation.AddMethods(dataMethods);
			CountBigAggregation.AddMethods(dataMethods);
			MaxAggregation.AddMethods(dataMethods);
			MinAggregation.AddMethods(dataMethods);
			RealMedianAggregation.AddMethods(dataMethods);
			RealRangeAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalRangeAggregation());
			DateTimeRangeAggregation.AddMethods(dataMethods);
			RealSumAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalProductAggregation());
			RealProductAggregation.AddMethods(dataMethods);
			UniqueCountAggregation.AddMethods(dataMethods);
			RealUOFAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalUOFAggregation());
			dataMethods.Add(new RealStdDevAggregation());
			dataMethods.Add(new DecimalStdDevAggregation());
			dataMethods.Add(new RealStdErrAggregation());
			dataMethods.Add(new DecimalStdErrAggregation());
			RealLOFAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalLOFAggregation());
			RealIQRAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalIQRAggregation());
			dataMethods.Add(new RealVarianceAggregation());
			// Q1 and Q3 for Real come from helpers, while the L95 and U95 Real aggregations are
			// single instances.
			RealQ1Aggregation.AddMethods(dataMethods);
			dataMethods.Add(new RealL95Aggregation());
			dataMethods.Add(new RealU95Aggregation());
			RealQ3Aggregation.AddMethods(dataMethods);
			RealLAVAggregation.AddMethods(dataMethods);
			RealUAVAggregation.AddMethods(dataMethods);
			RealWeightedAverageAggregation.AddMethods(dataMethods);
			dataMethods.Add(new DecimalSumAggregation());
			dataMethods.Add(new DecimalAverageAggregation());
			dataMethods.Add(new DecimalLAVAggregation());
			dataMethods.Add(new DecimalMedianAggregation());
			dataMethods.Add(new DecimalQ1Aggregation());
			dataMethods.Add(new DecimalQ3Aggregation());
			dataMethods.Add(new DecimalUAVAggregation());
			dataMethods.Add(new DecimalVarianceAggregation());
			dataMethods.Add(new DecimalWeightedAverageAggregation());
			dataMethods.Add(new DecimalL95Aggregation());
			dataMethods.Add(new DecimalU95Aggregation());
			dataMethods.Add(new DecimalCovarianceAggregation());
			// The Decimal covariance is created directly, and the Real covariance comes from its
			// helper.
			RealCovarianceAggregation.AddMethods(dataMethods);
			ConcatAggregation.AddMethods(dataMethods);
			UniqueConcatAggregation.AddMethods(dataMethods);
			PercentileAggregation.AddMethods(dataMethods);
			PercentileDateTimeAggregation.AddMethods(dataMethods);
			PercentAggregation.AddMethods(dataMethods);
			PercentDateTimeAggregation.AddMethods(dataMethods);
			// The Decimal and TimeSpan percentile and percent aggregations are single instances,
			// while the Real and DateTime ones come from helpers.
			dataMethods.Add(new PercentileDecimalAggregation());
			dataMethods.Add(new PercentileTimeSpanAggregation());
			dataMethods.Add(new PercentDecimalAggregation());
			dataMethods.Add(new PercentTimeSpanAggregation());
			dataMethods.Add(new TimeSpanMedianAggregation());
			dataMethods.Add(new TimeSpanSumAggregation());
			dataMethods.Add(new TimeSpanMeanDeviationAggregation());
			dataMethods.Add(new TimeSpanAverageAggregation());
			dataMethods.Add(new TimeSpanStdDevAggregation());
			DateTimeAverageAggregation.AddMethods(dataMethods);
			DateTimeMedianAggregation.AddMethods(dataMethods);
			MaxValueAggregation.AddMethods(dataMethods);
			MinValueAggregation.AddMethods(dataMethods);
			LastValueForMaxAggregation.AddMethods(dataMethods);
			LastValueForMinAggregation.AddMethods(dataMethods);
			NthLargestAggregation.AddMethods(dataMethods);
			NthSmallestAggregation.AddMethods(dataMethods);
			RealGeometricMeanAggregation.AddMethods(dataMethods);
			DecimalGeometricMeanAggregation.AddMethods(dataMethods);
			dataMethods.Add(new IsParentLevelOfMethod());
			InternalDistinctValueCountMethod.AddMethods(dataMethods);
			// The last helper adds the AllIn aggregation entries.
			AllInAggregation.AddMethods(dataMethods);
		}

		/// <summary>
		/// Builds most non-aggregation methods. Many are per-type families: the same generic method
		/// created once for each DataType listed, with Date and Time using the DateTime generic
		/// argument.
		/// </summary>
		private static void AddColumnMethods(List<DataMethod> dataMethods)
		{
			// Abs is created for Real, Currency and TimeSpan only.
			dataMethods.Add(new AbsMethod<double>(DataType.Real));
			dataMethods.Add(new AbsMethod<decimal>(DataType.Currency));
			dataMethods.Add(new AbsMethod<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new ACosMethod());
			dataMethods.Add(new ASinMethod());
			dataMethods.Add(new ATanMethod());
			dataMethods.Add(new ATan2Method());
			dataMethods.Add(new CeilingMethod());
			dataMethods.Add(new CeilingDecimalMethod());
			dataMethods.Add(new CosMethod());
			dataMethods.Add(new ExpMethod());
			dataMethods.Add(new FloorMethod());
			dataMethods.Add(new FloorDecimalMethod());
			dataMethods.Add(new LNMethod());
			dataMethods.Add(new Log10Method());
			dataMethods.Add(new LogMethod());
			dataMethods.Add(new PIMethod());
			dataMethods.Add(new PowerMethod());
			dataMethods.Add(new SinMethod());
			dataMethods.Add(new SqrtMethod());
			dataMethods.Add(new UpperMethod());
			dataMethods.Add(new RightMethod());
			dataMethods.Add(new LenMethod());
			dataMethods.Add(new LeftMethod());
			dataMethods.Add(new LowerMethod());
			dataMethods.Add(new MidMethod());
			dataMethods.Add(new SubstringMethod());
			// MostCommon is created for eleven types; Time, Date and DateTime all use the DateTime
			// generic argument.
			dataMethods.Add(new MostCommonAggregation<string>(DataType.String));
			dataMethods.Add(new MostCommonAggregation<int>(DataType.Integer));
			dataMethods.Add(new MostCommonAggregation<double>(DataType.Real));
			dataMethods.Add(new MostCommonAggregation<DateTime>(DataType.Time));
			dataMethods.Add(new MostCommonAggregation<DateTime>(DataType.Date));
			dataMethods.Add(new MostCommonAggregation<DateTime>(DataType.DateTime));
			dataMethods.Add(new MostCommonAggregation<decimal>(DataType.Currency));
			dataMethods.Add(new MostCommonAggregation<BinaryLargeObject>(DataType.Binary));
			dataMethods.Add(new MostCommonAggregation<long>(DataType.LongInteger));
			dataMethods.Add(new MostCommonAggregation<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new MostCommonAggregation<float>(DataType.SingleReal));
			dataMethods.Add(new RoundDecimalMethod());
			dataMethods.Add(new Decimal128ToDotNetDecimalMethod(DataType.Currency));
			// Two FindMethod instances are added, one with false and one with true.
			dataMethods.Add(new FindMethod(false));
			dataMethods.Add(new FindMethod(true));
			dataMethods.Add(new RoundMethod());
			// InternalRound is created for Real, SingleReal and Currency.
			dataMethods.Add(new InternalRoundMethod(DataType.Real));
			dataMethods.Add(new InternalRoundMethod(DataType.SingleReal));
			dataMethods.Add(new InternalRoundMethod(DataType.Currency));
			dataMethods.Add(new TanMethod());
			dataMethods.Add(new RowIdentifierMethod());
			dataMethods.Add(new BaseRowIdentifierMethod());
			dataMethods.Add(new TrimMethod());
			dataMethods.Add(new RankMethod());
			// DenseRank is created for twelve data types, one instance each.
			dataMethods.Add(new DenseRankMethod(DataType.Integer));
			dataMethods.Add(new DenseRankMethod(DataType.Real));
			dataMethods.Add(new DenseRankMethod(DataType.Currency));
			dataMethods.Add(new DenseRankMethod(DataType.DateTime));
			dataMethods.Add(new DenseRankMethod(DataType.Date));
			dataMethods.Add(new DenseRankMethod(DataType.Time));
			dataMethods.Add(new DenseRankMethod(DataType.String));
			dataMethods.Add(new DenseRankMethod(DataType.Boolean));
			dataMethods.Add(new DenseRankMethod(DataType.Binary));
			dataMethods.Add(new DenseRankMethod(DataType.LongInteger));
			dataMethods.Add(new DenseRankMethod(DataType.TimeSpan));
			dataMethods.Add(new DenseRankMethod(DataType.SingleReal));
			dataMethods.Add(new RankRealMethod());
			dataMethods.Add(new DateCreateMethod());
			dataMethods.Add(new TimeCreateMethod());
			dataMethods.Add(new DateTimeCreateMethod());
			dataMethods.Add(new TimeSpanCreateMethod());
			dataMethods.Add(new TimeSpanFromDaysMethod());
			dataMethods.Add(new TimeSpanFromHoursMethod());
			dataMethods.Add(new TimeSpanFromMinutesMethod());
			dataMethods.Add(new TimeSpanFromSecondsMethod());
			dataMethods.Add(new TimeSpanFromMillisecondsMethod());
			// If is created for twelve data types; Date and Time share the DateTime generic
			// argument with DateTime.
			dataMethods.Add(new IfMethod<int>(DataType.Integer));
			dataMethods.Add(new IfMethod<double>(DataType.Real));
			dataMethods.Add(new IfMethod<decimal>(DataType.Currency));
			dataMethods.Add(new IfMethod<DateTime>(DataType.DateTime));
			dataMethods.Add(new IfMethod<DateTime>(DataType.Date));
			dataMethods.Add(new IfMethod<DateTime>(DataType.Time));
			dataMethods.Add(new IfMethod<string>(DataType.String));
			dataMethods.Add(new IfMethod<bool>(DataType.Boolean));
			dataMethods.Add(new IfMethod<BinaryLargeObject>(DataType.Binary));
			dataMethods.Add(new IfMethod<long>(DataType.LongInteger));
			dataMethods.Add(new IfMethod<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new IfMethod<float>(DataType.SingleReal));
			dataMethods.Add(new CaseMethod());
			dataMethods.Add(new AsMethod());
			dataMethods.Add(new CrossMethod());
			dataMethods.Add(new DistinctMethod());
			dataMethods.Add(new ElseMethod());
			dataMethods.Add(new EndMethod());
			dataMethods.Add(new FalseMethod());
			dataMethods.Add(new IsMethod());
			dataMethods.Add(new NestMethod());
			dataMethods.Add(new NullMethod());
			dataMethods.Add(new OverMethod());
			dataMethods.Add(new ThenMethod());
			dataMethods.Add(new TrueMethod());
			dataMethods.Add(new WhenMethod());
			FromEpochMillisecondsMethod.AddMethods(dataMethods);
			FromEpochSecondsMethod.AddMethods(dataMethods);
			ToEpochMillisecondsMethod.AddMethods(dataMethods);
			ToEpochSecondsMethod.AddMethods(dataMethods);
			IsNullMethod.AddMethods(dataMethods);
			IsNotNullMethod.AddMethods(dataMethods);
			dataMethods.Add(new AndMethod());
			dataMethods.Add(new OrMethod());
			dataMethods.Add(new NotMethod());
			dataMethods.Add(new XorMethod());
			EqualMethod.AddMethods(dataMethods);
			NotEqualMethod.AddMethods(dataMethods);
			dataMethods.Add(new NotEqual2Method());
			GreaterThanMethod.AddMethods(dataMethods);
			GreaterThanOrEqualMethod.AddMethods(dataMethods);
			LessThanMethod.AddMethods(dataMethods);
			LessThanOrEqualMethod.AddMethods(dataMethods);
			NullEqualMethod.AddMethods(dataMethods);
			ParseRealMethod.AddMethods(dataMethods);
			ParseTimeSpanMethod.AddMethods(dataMethods);
			// SubstituteError, SubstituteNull, FirstValidAfter, LastValidBefore and
			// FirstValidBefore follow, each over the same twelve types in the same order.
			dataMethods.Add(new SubstituteErrorMethod<int>(DataType.Integer));
			dataMethods.Add(new SubstituteErrorMethod<double>(DataType.Real));
			dataMethods.Add(new SubstituteErrorMethod<decimal>(DataType.Currency));
			dataMethods.Add(new SubstituteErrorMethod<DateTime>(DataType.DateTime));
			dataMethods.Add(new SubstituteErrorMethod<DateTime>(DataType.Date));
			dataMethods.Add(new SubstituteErrorMethod<DateTime>(DataType.Time));
			dataMethods.Add(new SubstituteErrorMethod<string>(DataType.String));
			dataMethods.Add(new SubstituteErrorMethod<bool>(DataType.Boolean));
			dataMethods.Add(new SubstituteErrorMethod<BinaryLargeObject>(DataType.Binary));
			dataMethods.Add(new SubstituteErrorMethod<long>(DataType.LongInteger));
			dataMethods.Add(new SubstituteErrorMethod<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new SubstituteErrorMethod<float>(DataType.SingleReal));
			dataMethods.Add(new SubstituteNullMethod<int>(DataType.Integer));
			dataMethods.Add(new SubstituteNullMethod<double>(DataType.Real));
			dataMethods.Add(new SubstituteNullMethod<decimal>(DataType.Currency));
			dataMethods.Add(new SubstituteNullMethod<DateTime>(DataType.DateTime));
			dataMethods.Add(new SubstituteNullMethod<DateTime>(DataType.Date));
			dataMethods.Add(new SubstituteNullMethod<DateTime>(DataType.Time));
			dataMethods.Add(new SubstituteNullMethod<string>(DataType.String));
			dataMethods.Add(new SubstituteNullMethod<bool>(DataType.Boolean));
			dataMethods.Add(new SubstituteNullMethod<BinaryLargeObject>(DataType.Binary));
			dataMethods.Add(new SubstituteNullMethod<long>(DataType.LongInteger));
			dataMethods.Add(new SubstituteNullMethod<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new SubstituteNullMethod<float>(DataType.SingleReal));
			dataMethods.Add(new FirstValidAfter<int>(DataType.Integer));
			dataMethods.Add(new FirstValidAfter<double>(DataType.Real));
			dataMethods.Add(new FirstValidAfter<decimal>(DataType.Currency));
			dataMethods.Add(new FirstValidAfter<DateTime>(DataType.DateTime));
			dataMethods.Add(new FirstValidAfter<DateTime>(DataType.Date));
			dataMethods.Add(new FirstValidAfter<DateTime>(DataType.Time));
			dataMethods.Add(new FirstValidAfter<string>(DataType.String));
			dataMethods.Add(new FirstValidAfter<bool>(DataType.Boolean));
			dataMethods.Add(new FirstValidAfter<BinaryLargeObject>(DataType.Binary));
			dataMethods.Add(new FirstValidAfter<long>(DataType.LongInteger));
			dataMethods.Add(new FirstValidAfter<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new FirstValidAfter<float>(DataType.SingleReal));
			dataMethods.Add(new LastValidBefore<int>(DataType.Integer));
			dataMethods.Add(new LastValidBefore<double>(DataType.Real));
			dataMethods.Add(new LastValidBefore<decimal>(DataType.Currency));
			dataMethods.Add(new LastValidBefore<DateTime>(DataType.DateTime));
			dataMethods.Add(new LastValidBefore<DateTime>(DataType.Date));
			dataMethods.Add(new LastValidBefore<DateTime>(DataType.Time));
			dataMethods.Add(new LastValidBefore<string>(DataType.String));
			dataMethods.Add(new LastValidBefore<bool>(DataType.Boolean));
			dataMethods.Add(new LastValidBefore<BinaryLargeObject>(DataType.Binary));
			dataMethods.Add(new LastValidBefore<long>(DataType.LongInteger));
			dataMethods.Add(new LastValidBefore<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new LastValidBefore<float>(DataType.SingleReal));
			dataMethods.Add(new FirstValidBefore<int>(DataType.Integer));
			dataMethods.Add(new FirstValidBefore<double>(DataType.Real));
			dataMethods.Add(new FirstValidBefore<decimal>(DataType.Currency));
			dataMethods.Add(new FirstValidBefore<DateTime>(DataType.DateTime));
			dataMethods.Add(new FirstValidBefore<DateTime>(DataType.Date));
			dataMethods.Add(new FirstValidBefore<DateTime>(DataType.Time));
			dataMethods.Add(new FirstValidBefore<string>(DataType.String));
			dataMethods.Add(new FirstValidBefore<bool>(DataType.Boolean));
			dataMethods.Add(new FirstValidBefore<BinaryLargeObject>(DataType.Binary));
			dataMethods.Add(new FirstValidBefore<long>(DataType.LongInteger));
			dataMethods.Add(new FirstValidBefore<TimeSpan>(DataType.TimeSpan));
			dataMethods.Add(new FirstValidBefore<float>(DataType.SingleReal));
			DatePartMethod.AddMethods(dataMethods);
			DateDiffMethod.AddMethods(dataMethods);
			DateDiffToTimeSpanMethod.AddMethods(dataMethods);
			// DateAdd is created directly for DateTime, Time and Date; the TimeSpan variant comes
			// from its helper.
			dataMethods.Add(new DateAddMethod(DataType.DateTime));
			dataMethods.Add(new DateAddMethod(DataType.Time));
			dataMethods.Add(new DateAddMethod(DataType.Date));
			DateAddTimeSpanMethod.AddMethods(dataMethods);
			dataMethods.Add(new DateTimeNowMethod());
			dataMethods.Add(new TodayMethod());
			BinByEvenDistributionMethod.AddMethods(dataMethods);
			BinByEvenIntervalsMethod.AddMethods(dataMethods);
			// The even-distance binning helpers are each called twice, once with 2 and once with
			// 3, so each adds two sets of entries.
			BinByEvenDistanceMethod.AddMethods(dataMethods, 2);
			BinByEvenDistanceMethod.AddMethods(dataMethods, 3);
			BinByEvenDistanceLowerLimitMethod.AddMethods(dataMethods, 2);
			BinByEvenDistanceLowerLimitMethod.AddMethods(dataMethods, 3);
			BinByEvenDistanceUpperLimitMethod.AddMethods(dataMethods, 2);
			BinByEvenDistanceUpperLimitMethod.AddMethods(dataMethods, 3);
			AutoBinNumericMethod.AddMethods(dataMethods);
			AutoBinNumericLowerLimitMethod.AddMethods(dataMethods);
			AutoBinNumericUpperLimitMethod.AddMethods(dataMethods);
			BinBySpecificLimitsMethod.AddMethods(dataMethods);
			BinByStdDevMethod.AddMethods(dataMethods);
			BinByTimeSpanMethod.AddMethods(dataMethods);
			dataMethods.Add(new BinBySubstringMethod());
			dataMethods.Add(new SubstituteMethod());
			MinMethod.AddMethods(dataMethods);
			MaxMethod.AddMethods(dataMethods);
			dataMethods.Add(new RealAverageMethod());
			dataMethods.Add(new MeanDeviationMethod());
			dataMethods.Add(new MedianMethod());
			dataMethods.Add(new MedianAbsoluteDeviationMethod());
			dataMethods.Add(new DecimalAverageMethod());
			dataMethods.Add(new RXReplaceMethod());
			dataMethods.Add(new RXTestMethod());
			ColumnPropertyMethod.AddMethods(dataMethods);
			dataMethods.Add(new DocumentPropertyMethod());
			dataMethods.Add(new AnalysisPropertyMethod());
			dataMethods.Add(new TablePropertyMethod());
			QNormMethod.AddMethods(dataMethods);
			dataMethods.Add(new QFMethod());
			dataMethods.Add(new QTMethod());
			dataMethods.Add(new QChiSquareMethod());
			PNormMethod.AddMethods(dataMethods);
			dataMethods.Add(new PFMethod());
			dataMethods.Add(new PTMethod());
			dataMethods.Add(new PChiSquareMethod());
			dataMethods.Add(new RepeatMethod());
			dataMethods.Add(new RandMethod());
			dataMethods.Add(new RandBetweenMethod());
			YearMethod.AddMethods(dataMethods);
			YearAndWeekMethod.AddMethods(dataMethods);
			QuarterMethod.AddMethods(dataMethods);
			MonthMethod.AddMethods(dataMethods);
			WeekMethod.AddMethods(dataMethods);
			DayMethod.AddMethods(dataMethods);
			DayOfYearMethod.AddMethods(dataMethods);
			DayOfWeekMethod.AddMethods(dataMethods);
			DayOfMonthMethod.AddMethods(dataMethods);
			HourMethod.AddMethods(dataMethods);
			MinuteMethod.AddMethods(dataMethods);
			SecondMethod.AddMethods(dataMethods);
			MillisecondMethod.AddMethods(dataMethods);
			FiscalYearMethod.AddMethods(dataMethods);
			FiscalQuarterMethod.AddMethods(dataMethods);
			FiscalMonthMethod.AddMethods(dataMethods);
			IsoYearMethod.AddMethods(dataMethods);
			IsoWeekMethod.AddMethods(dataMethods);
			dataMethods.Add(new DaysMethod());
			dataMethods.Add(new HoursMethod());
			dataMethods.Add(new MinutesMethod());
			dataMethods.Add(new SecondsMethod());
			dataMethods.Add(new MillisecondsMethod());
			dataMethods.Add(new TotalDaysMethod());
			dataMethods.Add(new TotalHoursMethod());
			dataMethods.Add(new TotalMinutesMethod());
			dataMethods.Add(new TotalSecondsMethod());
			dataMethods.Add(new TotalMillisecondsMethod());
			// For each available data type eleven conversion methods are added; with N available
			// types this adds 11 × N entries.
			foreach (DataType dataType in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new StringMethod(dataType));
				dataMethods.Add(new RealMethod(dataType));
				dataMethods.Add(new IntegerMethod(dataType));
				dataMethods.Add(new LongIntegerMethod(dataType));
				dataMethods.Add(new FloatMethod(dataType));
				dataMethods.Add(new DateMethod(dataType));
				dataMethods.Add(new TimeMethod(dataType));
				dataMethods.Add(new DateTimeMethod(dataType));
				dataMethods.Add(new CurrencyMethod(dataType));
				dataMethods.Add(new TimeSpanMethod(dataType));
				dataMethods.Add(new BooleanMethod(dataType));
			}
			dataMethods.Add(new ConcatenateMethod());
			dataMethods.Add(new ConcatOperator());
			dataMethods.Add(new RealModMethod());
			dataMethods.Add(new DecimalModMethod());
			dataMethods.Add(new RealSumMethod());
			dataMethods.Add(new IntSumMethod());
			dataMethods.Add(new DecimalSumMethod());
			dataMethods.Add(new RealProductMethod());
			dataMethods.Add(new DecimalProductMethod());
			dataMethods.Add(new RealDivideOperator());
			dataMethods.Add(new DecimalDivideOperator());
			// Minus operators come from helpers per type, while most plus operators are single
			// instances; the DateTime plus TimeSpan operator uses a helper.
			RealMinusOperator.AddMethods(dataMethods);
			IntMinusOperator.AddMethods(dataMethods);
			LongIntMinusOperator.AddMethods(dataMethods);
			DecimalMinusOperator.AddMethods(dataMethods);
			FloatMinusOperator.AddMethods(dataMethods);
			TimeSpanMinusOperator.AddMethods(dataMethods);
			DateTimeMinusOperator.AddMethods(dataMethods);
			DateTimeMinusTimeSpanOperator.AddMethods(dataMethods);
			dataMethods.Add(new RealModOperator());
			dataMethods.Add(new DecimalModOperator());
			dataMethods.Add(new RealPlusOperator());
			dataMethods.Add(new IntPlusOperator());
			dataMethods.Add(new LongIntPlusOperator());
			dataMethods.Add(new DecimalPlusOperator());
			dataMethods.Add(new FloatPlusOperator());
			dataMethods.Add(new TimeSpanPlusOperator());
			DateTimePlusTimeSpanOperator.AddMethods(dataMethods);
			dataMethods.Add(new RealTimesOperator());
			dataMethods.Add(new DecimalTimesOperator());
			dataMethods.Add(new RealTimesTimeSpanOperator());
			dataMethods.Add(new PowerOperator());
			dataMethods.Add(new NameEncodeMethod());
			dataMethods.Add(new NameDecodeMethod());
			dataMethods.Add(new PreprocessorCSearchMethod());
			dataMethods.Add(new PreprocessorEscMethod());
			dataMethods.Add(new PreprocessorMapMethod());
			BinByDateTime.AddMethods(dataMethods);
			FiscalBinByDateTime.AddMethods(dataMethods);
			// Stack and WaterfallStack are each added twice, with false and with true.
			dataMethods.Add(new StackMethod(false));
			dataMethods.Add(new StackMethod(true));
			dataMethods.Add(new WaterfallStackMethod(false));
			dataMethods.Add(new WaterfallStackMethod(true));
			dataMethods.Add(new NormalizeMethod());
			dataMethods.Add(new NumericValueMethod());
			dataMethods.Add(new RxTestCIMethod());
			BinByDateTimeConcatenate.AddMethods(dataMethods);
			BinByHierarchyMethods.AddAllMethods(dataMethods);
			BinByDateTimeHierarchyMethods.AddBinByDateTimeHierarchyMethods(dataMethods);
			dataMethods.Add(new NodeIdMethod());
			GapFillerMethod.AddMethods(dataMethods);
			GapFillerTimestampsMethod.AddMethods(dataMethods);
			dataMethods.Add(new GroupByArbIntMethod());
			dataMethods.Add(new RowIndexMethod());
			dataMethods.Add(new BigOrMethod());
			dataMethods.Add(new BigAndMethod());
			SortByMethod.AddMethods(dataMethods);
			dataMethods.Add(new BarSortingMethod());
			DateCastMethod.AddMethods(dataMethods);
			// Four more methods per available data type: with N types, 4 × N entries.
			foreach (DataType dataType in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new CategoryIndexMethod(dataType));
				dataMethods.Add(new InternalCacheAnnotationMethod(dataType));
				dataMethods.Add(new FormatMethod(dataType));
				dataMethods.Add(new FormatValidOnlyMethod(dataType));
			}
			// The nested loop covers every ordered pair of Integer and Boolean: (Integer,
			// Integer), (Integer, Boolean), (Boolean, Integer), (Boolean, Boolean), adding two
			// methods per pair, eight in total.
			DataType[] types = new DataType[] { DataType.Integer, DataType.Boolean };
			foreach (DataType t1 in types)
			{
				foreach (DataType t2 in types)
				{
					dataMethods.Add(new SearchCombineAndMethod(t1, t2));
					dataMethods.Add(new SearchCombineOrMethod(t1, t2));
				}
			}
			dataMethods.Add(new IsBitmapMethod());
			dataMethods.Add(new IsPngMethod());
			dataMethods.Add(new IsImageMethod());
			dataMethods.Add(new Base64DecodeMethod());
			dataMethods.Add(new Base64EncodeMethod());
			dataMethods.Add(new SplitMethod());
			dataMethods.Add(new RXExtractMethod());
			// Lag and Lead are added last through their helpers.
			LagMethod.AddMethods(dataMethods);
			LeadMethod.AddMethods(dataMethods);
		}

		/// <summary>
		/// Eleven writer factories are registered into the global writer registry, which
		/// LicensedDataWriterRegistry wraps per analysis.
		/// </summary>
		private static void RegisterDataWriters(GlobalDataWriterRegistry globalDataWriterRegistry)
		{
			globalDataWriterRegistry.Register(new SpreadsheetDataWriterFactory());
			globalDataWriterRegistry.Register(new SpreadsheetUtf8DataWriterFactory());
			globalDataWriterRegistry.Register(new SpreadsheetCsvDataWriterFactory());
			globalDataWriterRegistry.Register(new SpreadsheetCsvUtf8DataWriterFactory());
			globalDataWriterRegistry.Register(new SpreadsheetCsvSemicolonDataWriterFactory());
			globalDataWriterRegistry.Register(new SpreadsheetCsvSemicolonUtf8DataWriterFactory());
			globalDataWriterRegistry.Register(new StdfDataWriterFactory());
			globalDataWriterRegistry.Register(new StdfOneDataWriterFactory());
			globalDataWriterRegistry.Register(new SbdfDataWriterFactory());
			globalDataWriterRegistry.Register(new ExcelXlsDataWriterFactory());
			globalDataWriterRegistry.Register(new ExcelXlsxDataWriterFactory());
		}

		/// <summary>
		/// Eleven file and database source factories, each registered with the persistence manager
		/// passed in from UseGlobalServices.
		/// </summary>
		private static void RegisterDataSources(GlobalDataSourceRegistry globalDataSourceRegistry, PersistenceManager persistenceManager)
		{
			globalDataSourceRegistry.Register(new ExcelFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new Excel2FileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new TextFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new StdfFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new AccessFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new SasFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new UdlFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new SfsFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new LogFilesDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new SbdfFileDataSourceFactory(), persistenceManager);
			globalDataSourceRegistry.Register(new DatabaseDataSourceFactory(), persistenceManager);
		}

		private static void RegisterColumnHeuristics(ColumnHeuristicsRegistryBuilder registry)
		{
			// Month and day names of the thread's current culture are registered first, then those
			// of the invariant culture; when the current culture is the invariant one, the same
			// lists are registered twice.
			RegisterCultureHeuristics(System.Threading.Thread.CurrentThread.CurrentCulture, registry);
			RegisterCultureHeuristics(System.Globalization.CultureInfo.InvariantCulture, registry);

			// After the culture lists come the TimeSpan formatter and the year, month and day
			// heuristics, the latter three for Integer and LongInteger only.
			registry.Register(ColumnHeuristic.CreateTimespanFormatterHeuristic());

			registry.Register(ColumnHeuristic.CreateYearHeuristic(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateYearHeuristic(DataType.LongInteger));
			registry.Register(ColumnHeuristic.CreateMonthHeuristic(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateMonthHeuristic(DataType.LongInteger));
			registry.Register(ColumnHeuristic.CreateDayHeuristic(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateDayHeuristic(DataType.LongInteger));

			registry.Register(ColumnHeuristic.CreateVersion());
			registry.Register(ColumnHeuristic.CreateText());
			registry.Register(ColumnHeuristic.CreateLinkTemplateHeuristic());

			// If the autmatically create column properties feature is enabled these heuristics
			// will not be used since a NonAdditiveFlagProperty is probably created before we
			// reach them.
			registry.Register(ColumnHeuristic.CreateNonAdditiveHeuristic(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateNonAdditiveHeuristic(DataType.Real));
			registry.Register(ColumnHeuristic.CreateNonAdditiveHeuristic(DataType.Currency));
			registry.Register(ColumnHeuristic.CreateNonAdditiveHeuristic(DataType.LongInteger));
			registry.Register(ColumnHeuristic.CreateNonAdditiveHeuristic(DataType.SingleReal));

			// The category heuristic is registered for the same five numeric types as the
			// non-additive heuristic above.
			registry.Register(ColumnHeuristic.CreateCategoryHeuristic(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateCategoryHeuristic(DataType.Real));
			registry.Register(ColumnHeuristic.CreateCategoryHeuristic(DataType.Currency));
			registry.Register(ColumnHeuristic.CreateCategoryHeuristic(DataType.LongInteger));
			registry.Register(ColumnHeuristic.CreateCategoryHeuristic(DataType.SingleReal));

			registry.Register(ColumnHeuristic.CreateImageHeuristic());

			// Time heuristics are registered for Integer and LongInteger only.
			registry.Register(ColumnHeuristic.CreateTime(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateTime(DataType.LongInteger));

			// Location heuristics cover five numeric types and String.
			registry.Register(ColumnHeuristic.CreateLocation(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateLocation(DataType.LongInteger));
			registry.Register(ColumnHeuristic.CreateLocation(DataType.Real));
			registry.Register(ColumnHeuristic.CreateLocation(DataType.SingleReal));
			registry.Register(ColumnHeuristic.CreateLocation(DataType.Currency));
			registry.Register(ColumnHeuristic.CreateLocation(DataType.String));

			// Identifier heuristics cover five numeric types and String, while the identifier
			// column heuristic that follows covers Integer and LongInteger only.
			registry.Register(ColumnHeuristic.CreateIdentifierHeuristic(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateIdentifierHeuristic(DataType.Real));
			registry.Register(ColumnHeuristic.CreateIdentifierHeuristic(DataType.Currency));
			registry.Register(ColumnHeuristic.CreateIdentifierHeuristic(DataType.SingleReal));
			registry.Register(ColumnHeuristic.CreateIdentifierHeuristic(DataType.LongInteger));
			registry.Register(ColumnHeuristic.CreateIdentifierHeuristic(DataType.String));
			
			registry.Register(ColumnHeuristic.CreateIdentifierColumnHeuristic(DataType.Integer));
			registry.Register(ColumnHeuristic.CreateIdentifierColumnHeuristic(DataType.LongInteger));

			// Microsoft Logging Utility Block predefined Warning level's
			// Category used as default to be able to set color and font-weight for a cell selection which is a Category
			registry.RegisterListComparer<string>(DataType.String, new [] { "TRACE", "DEBUG", "INFO", "WARN", "ERROR", "FATAL" }, ColumnCategory.Categories);
		}

		private static void RegisterCultureHeuristics(System.Globalization.CultureInfo culture, ColumnHeuristicsRegistryBuilder registry)
		{
			// .NET returns thirteen month names, the last empty for twelve-month calendars;
			// trailing empty names are removed before the lists are built.
			string[] months = RemoveEmptyMonthNames(culture.DateTimeFormat.MonthNames);
			string[] abbreviatedMonths = RemoveEmptyMonthNames(culture.DateTimeFormat.AbbreviatedMonthNames);
			// Abbreviated and full names are interleaved, so an English culture gives Jan,
			// January, Feb, February and so on, registered as one ordered list.
			RegisterListComparer(registry, Combine(abbreviatedMonths, months), culture, ColumnCategory.Time);

			// Day names are rotated to start on the culture's first day of the week, then
			// interleaved the same way as the months.
			string[] days = OrderDays(culture.DateTimeFormat.FirstDayOfWeek, culture.DateTimeFormat.DayNames);
			string[] abbreviatedDays = OrderDays(culture.DateTimeFormat.FirstDayOfWeek, culture.DateTimeFormat.AbbreviatedDayNames);
			RegisterListComparer(registry, Combine(abbreviatedDays, days), culture, ColumnCategory.Time);
		}

		/// <summary>
		/// Interleaves two arrays element by element. With first {a, b} and second {x, y, z} the
		/// result is a, x, b, y, z: once the shorter array runs out, the longer one's remaining
		/// items follow in order. Two empty arrays give an empty result.
		/// </summary>
		private static string[] Combine(string[] first, string[] second)
		{
			List<string> all = new List<string>();
			// Runs up to the longer length; each bounds check skips the array that has already run
			// out.
			for (int n = 0; n < Math.Max(first.Length, second.Length); n++)
			{
				if (n < first.Length)
				{
					all.Add(first[n]);
				}
				if (n < second.Length)
				{
					all.Add(second[n]);
				}
			}
			return all.ToArray();
		}

		/// <summary>
		/// Rotates a Sunday-first day name array, as .NET returns it, so it starts with the given
		/// first day. It expects seven entries.
		/// </summary>
		private static string[] OrderDays(DayOfWeek firstDay, string[] days)
		{
			int firstDayIndex;
			switch (firstDay)
			{
				case DayOfWeek.Sunday:
					// For Sunday the input array itself is returned, not a copy.
					return days;
				case DayOfWeek.Monday:
					firstDayIndex = 1;
					break;
				case DayOfWeek.Tuesday:
					firstDayIndex = 2;
					break;
				case DayOfWeek.Wednesday:
					firstDayIndex = 3;
					break;
				case DayOfWeek.Thursday:
					firstDayIndex = 4;
					break;
				case DayOfWeek.Friday:
					firstDayIndex = 5;
					break;
				case DayOfWeek.Saturday:
					firstDayIndex = 6;
					break;
				default:
					// Reached only for values outside the seven defined DayOfWeek members.
					throw new Internal.Utilities.EnumNotImplementedException<DayOfWeek>(firstDay);
			}

			// For Monday (index 1) the first loop copies days[1..6] into positions 0 to 5, and the
			// second puts days[0] (Sunday) into position 6, giving Monday through Sunday.
			string[] reordered = new string[7];
			for (int i = firstDayIndex; i < 7; i++)
			{
				reordered[i - firstDayIndex] = days[i];
			}
			for (int i = 0; i < firstDayIndex; i++)
			{
				reordered[7 - firstDayIndex + i] = days[i];
			}
			return reordered;
		}

		/// <summary>
		/// Drops only trailing null or empty entries; empty entries in the middle are kept. A
		/// thirteen-entry array with an empty last entry gives twelve entries, and an all-empty
		/// array gives a zero-length array.
		/// </summary>
		private static string[] RemoveEmptyMonthNames(string[] originalMonthNames)
		{
			int lastMonthIndex = originalMonthNames.Length - 1;
			// The index stops at the last non-empty entry, or at -1 when every entry is empty.
			while (lastMonthIndex >= 0 && string.IsNullOrEmpty(originalMonthNames[lastMonthIndex]))
			{
				lastMonthIndex--;
			}
			// The new length is the last kept index plus one, so the copy keeps entries 0 through
			// lastMonthIndex.
			string[] months = new string[lastMonthIndex + 1];
			Array.Copy(originalMonthNames, months, lastMonthIndex + 1);
			return months;
		}

		/// <summary>
		/// Registers two lists for the same names, one lower case and one title case, each in the
		/// original order. For example "January" yields "january" and "January".
		/// </summary>
		private static void RegisterListComparer(ColumnHeuristicsRegistryBuilder registry, string[] names, System.Globalization.CultureInfo culture, ColumnCategory category)
		{
			string[] lowerCaseNames = new string[names.Length];
			string[] titleCaseNames = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				// ToTitleCase in .NET leaves words written entirely in upper case unchanged, so
				// such names keep their casing in the title-case list.
				titleCaseNames[i] = culture.TextInfo.ToTitleCase(names[i]);
				lowerCaseNames[i] = names[i].ToLower(culture);
			}
			// The lower-case list is registered before the title-case list, both with the same
			// category.
			registry.RegisterListComparer<string>(DataType.String, lowerCaseNames, category);
			registry.RegisterListComparer<string>(DataType.String, titleCaseNames, category);
		}

		/// <summary>
		/// Twelve transformation factories are registered. All except the data function factory are
		/// tied to the AlwaysEnabled license function, so the licensed transformation registry does
		/// not hide them by license.
		/// </summary>
		private static void RegisterDataTransformations(GlobalDataTransformationRegistry globalDataTransformationRegistry)
		{
			globalDataTransformationRegistry.Register(new SimpleTransformationFactory<UnpivotTransformation>(
				DataTransformationTypeIdentifiers.UnpivotDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new SimpleTransformationFactory<Transformations.PivotTransformation>(
				DataTransformationTypeIdentifiers.PivotDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new ExcludeColumnsTransformationFactory(
				DataTransformationTypeIdentifiers.ExcludeColumnsDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			// The expression transformation factory takes a single license function rather than an
			// array.
			globalDataTransformationRegistry.Register(new ApiTransformationFactory<ExpressionTransformation>(
				DataTransformationTypeIdentifiers.ExpressionTransformation,
				License.Functions.AlwaysEnabled
				));
			globalDataTransformationRegistry.Register(new AddCalculatedColumnTransformationFactory(
				DataTransformationTypeIdentifiers.AddCalculatedColumnDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new FilterRowsTransformationFactory(
				DataTransformationTypeIdentifiers.FilterRowsDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new ReplaceColumnTransformationFactory(
				DataTransformationTypeIdentifiers.ReplaceColumnDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new ChangeDataTypeTransformationFactory(
				DataTransformationTypeIdentifiers.ChangeDataTypeDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new ReplaceSpecificValueTransformationFactory(
				DataTransformationTypeIdentifiers.ReplaceSpecificValueDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new ReplaceValueTransformationFactory(
				DataTransformationTypeIdentifiers.ReplaceValuesDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			globalDataTransformationRegistry.Register(new ChangeNameTransformationFactory(
				DataTransformationTypeIdentifiers.ChangeNameDataTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
			// The data function transformation factory is created without an identifier or license
			// function.
			globalDataTransformationRegistry.Register(new DataFunctionTransformationFactory());
			globalDataTransformationRegistry.Register(new NormalizationTransformationFactory(
				DataTransformationTypeIdentifiers.NormalizationTransformation,
				new[] { License.Functions.AlwaysEnabled }
				));
		}
	}
}
