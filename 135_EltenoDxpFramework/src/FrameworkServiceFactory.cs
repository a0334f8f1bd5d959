/*
 * Builds and registers the framework's services in three scopes (global, per user and per
 * analysis), and then configures some of them in the matching Use phases. Each override calls the
 * base class first, and only then adds its own services. Many registrations read services that
 * were registered earlier, some from an earlier phase: PersistenceManager, ConnectivityService,
 * PreferenceRegistrationService and SubprocessServiceGlobal. So the order of the Register calls
 * inside a method matters. The client type passed to the constructor chooses how licenses are
 * loaded and is handed to several service factories.
 */
using System;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Cef;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Cache;
using Elteno.Dxp.Framework.License.Logging;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework
{
    /// <summary>
    /// Registers the services that are provided by the framework.
    /// </summary>
    internal class FrameworkServiceFactory : ServiceFactory
    {
        /// <summary>
        /// Decides between loading the license cache from a local file and fetching it straight
        /// from the server, and is passed to the logger, trust and certificate services.
        /// </summary>
        private readonly ClientType currentClientType;

        public FrameworkServiceFactory(ClientType currentClientType)
            : base(null)
        {
            this.currentClientType = currentClientType;
        }

        public override void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
        {
            base.RegisterGlobalServices(serviceRegistry);
            // This static is process-wide, so every later reader of ProductConstants.ClientType
            // sees the type given to this factory once global registration has run.
            ProductConstants.ClientType = currentClientType;
            serviceRegistry.Register<PersistenceManager>(ConstructBackwardsCompatiblePersistenceManager());
            RegisterPreferenceRegistrationService(serviceRegistry);
            serviceRegistry.Register<ViewRegistry>(new ViewRegistry());
            serviceRegistry.Register<WorkManager>(new WorkManager());
            serviceRegistry.Register<InitializationService>(new InitializationService());
            // May be null here, since nothing is checked; RegisterUserServices is the one that
            // throws when it is missing.
            var connectivityService = serviceRegistry.GetService<ConnectivityService>();
            serviceRegistry.Register<ScriptTrustService>(ScriptTrustService.Create(currentClientType, connectivityService));
            serviceRegistry.Register<CertificateVerificationService>(CertificateVerificationService.Create(currentClientType, connectivityService));
            serviceRegistry.Register<ShutdownService>(new ShutdownService());
            var modulesService = serviceRegistry.GetService<ModulesService>();
            // The global subprocess service is later wrapped by the per-user SubprocessService in
            // RegisterUserServices.
            serviceRegistry.Register<SubprocessServiceGlobal>(new SubprocessServiceGlobal(modulesService, true));
        }

        public override void RegisterUserServices(UserServiceRegistry serviceRegistry)
        {
            base.RegisterUserServices(serviceRegistry);
            var connectivityService = serviceRegistry.GetService<ConnectivityService>();
            // User services cannot be built without connectivity, so setup fails early with a
            // clear message rather than a null dereference further down.
            if (connectivityService == null)
            {
                throw new InvalidOperationException("The ConnectivityService must be registered in serviceRegistry prior to call FrameworkServiceRegistryExtensions.RegisterUserServices.");
            }

            RegisterLoggerManager(serviceRegistry, connectivityService);
            // Must come before UserLevelPersistenceManager, which reads the LicenseManager back
            // from the registry.
            RegisterLicenseManager(serviceRegistry);
            // The PersistenceManager comes from the global registration, so user registration
            // relies on global registration having run first.
            serviceRegistry.Register<UserLevelPersistenceManager>(
                new UserLevelPersistenceManager(
                    serviceRegistry.GetService<PersistenceManager>(),
                    serviceRegistry.GetService<LicenseManager>()));
            serviceRegistry.Register<LibraryImportExportManager>(new LibraryImportExportManager());
            // The TCS and access-control managers are registered before RegisterLibraryManager,
            // whose InternalLibraryManager is given the registry itself.
            RegisterTcsLibraryManager(serviceRegistry, connectivityService);
            RegisterLibraryAccessControlManager(serviceRegistry);
            RegisterLibraryManager(serviceRegistry);
            serviceRegistry.Register<CredentialsService>(new CredentialsService());
            // The returned instance is passed on directly to PreferenceObjectService, and it is
            // also the one that RegisterPreferenceManager later looks up in the analysis phase.
            var internalPreferenceManager = RegisterInternalPreferenceManager(connectivityService, serviceRegistry);
            serviceRegistry.Register<PreferenceObjectService>(new PreferenceObjectService(internalPreferenceManager));
            // CurrentNotNull captures the principal of the calling thread at registration time, so
            // the user context is fixed to whoever is current during this call.
            serviceRegistry.Register<UserContext>(new UserContext(EltenoPrincipal.CurrentNotNull));
            var subprocessServiceGlobal = serviceRegistry.GetService<SubprocessServiceGlobal>();
            serviceRegistry.Register<SubprocessService>(new SubprocessService(subprocessServiceGlobal));
            var licenseLogger = new LicenseLogger(connectivityService);
            serviceRegistry.Register<LicenseLogger>(licenseLogger);
            var dataFunctionLogger = new DataFunctionLogger(connectivityService);
            serviceRegistry.Register<DataFunctionLogger>(dataFunctionLogger);
        }

        public override void RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry)
        {
            base.RegisterAnalysisServices(serviceRegistry);
            // Must come first, because RegisterSignatureTrustService requires a PreferenceManager
            // in order to read ModsTrustPreferences.
            RegisterPreferenceManager(serviceRegistry);
            // The prompt service keeps a reference to the analysis registry itself.
            serviceRegistry.Register<PromptService>(new PromptService(serviceRegistry));
            serviceRegistry.Register<NotificationService>(new NotificationService());
            serviceRegistry.Register<BackgroundJobTrackerService>(new BackgroundJobTrackerService());
            RegisterSignatureTrustService(serviceRegistry);
            // Only registered here; it is initialized later in UseAnalysisServices, once all
            // analysis services exist.
            var identityProviderRegistry = new OAuth2IdentityProviderRegistry();
            serviceRegistry.Register<OAuth2IdentityProviderRegistry>(identityProviderRegistry);
        }

        public override void UseGlobalServices(GlobalServiceRegistry serviceProvider)
        {
            base.UseGlobalServices(serviceProvider);
            // Resolves the service registered by RegisterPreferenceRegistrationService during
            // RegisterGlobalServices.
            var preferenceRegistrationService = serviceProvider.GetService<PreferenceRegistrationService>();
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<LibraryPreferences>());
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<CefPreferences>());
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<ModsTrustPreferences>());
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<OAuth2Preferences>());
        }

        public override void UseAnalysisServices(AnalysisServiceRegistry serviceProvider)
        {
            base.UseAnalysisServices(serviceProvider);
            // Initialize receives the fully populated analysis registry, so it can look up
            // services registered after it.
            serviceProvider.GetService<OAuth2IdentityProviderRegistry>().Initialize(serviceProvider);
            // Resolved on the calling thread before the worker runs; the lambda captures this
            // instance.
            var subprocessService = serviceProvider.GetService<SubprocessService>();
            serviceProvider.RequireService<ApplicationThread>().ExecuteOnWorkerThread(
                "Subprocess service setup",
                new WorkerThreadExecutor(() =>
                {
                    // The value is discarded, and only the act of reading Available matters; it is
                    // done through ExecuteOnWorkerThread under the label given above.
                    _ = subprocessService.Available;
                }));
        }

        protected virtual void RegisterLicenseManager(ServiceRegistry serviceRegistry)
        {
            LicenseManager licenseManager;
            // Only ClientType.Client goes through the file-based path, with its error mapping and
            // empty-cache fallbacks; any other type fetches from the server directly, without
            // writing a file and without catching failures.
            if (currentClientType == ClientType.Client)
            {
                licenseManager = CreateLicenseManager(serviceRegistry, currentClientType);
            }
            else
            {
                licenseManager = new LicenseManager(LicenseManager.GetLicenseCacheFromServer(), currentClientType);
            }

            serviceRegistry.Register<LicenseManager>(licenseManager);
        }

        protected virtual void RegisterLibraryManager(ServiceRegistry serviceRegistry)
        {
            var libraryService = new LibraryServiceWrapper();
            InternalLibraryManager internalLibraryManager;
            try
            {
                internalLibraryManager = new InternalLibraryManager(libraryService, serviceRegistry);
            }
            catch (LibraryException e)
            {
                // Library failures are turned into ApplicationSetupException so that setup reports
                // a single kind of error.
                throw new ApplicationSetupException("Failed to initialize the library manager.", e);
            }

            // The same instance is registered under both its interface and its concrete type, so
            // lookups by either type share one state; the public LibraryManager wraps that same
            // instance.
            serviceRegistry.Register<IInternalLibraryManager>(internalLibraryManager);
            serviceRegistry.Register<InternalLibraryManager>(internalLibraryManager);
            serviceRegistry.Register<LibraryManager>(new LibraryManager(internalLibraryManager));
        }

        protected virtual void RegisterTcsLibraryManager(ServiceRegistry serviceRegistry, ConnectivityService connectivityService)
        {
            var tcsLibraryManager = new TcsLibraryManager(connectivityService);
            serviceRegistry.Register<TcsLibraryManager>(tcsLibraryManager);
        }

        protected virtual void RegisterLibraryAccessControlManager(ServiceRegistry serviceRegistry)
        {
            var accessControlManager = new LibraryAccessControlManager();
            serviceRegistry.Register<LibraryAccessControlManager>(accessControlManager);
        }

        protected virtual void RegisterPreferenceRegistrationService(ServiceRegistry serviceRegistry)
        {
            serviceRegistry.Register<PreferenceRegistrationService>(new PreferenceRegistrationService());
        }

        protected virtual InternalPreferenceManager RegisterInternalPreferenceManager(ConnectivityService connectivityService, ServiceRegistry serviceRegistry)
        {
            // Each call creates its own token, which is handed only to this
            // InternalPreferenceManager.
            var synchronisationToken = new ThreadSynchronisationToken();
            var internalPreferenceManager = new InternalPreferenceManager(
                serviceRegistry.GetService<PreferenceRegistrationService>(),
                PreferenceServiceWrapper.Instance(),
                connectivityService,
                serviceRegistry.GetService<PersistenceManager>(),
                true,
                synchronisationToken);
            serviceRegistry.Register<InternalPreferenceManager>(internalPreferenceManager);
            return internalPreferenceManager;
        }

        protected virtual void RegisterPreferenceManager(ServiceRegistry serviceRegistry)
        {
            var preferenceManager = new PreferenceManager(serviceRegistry.GetService<InternalPreferenceManager>());
            serviceRegistry.Register<PreferenceManager>(preferenceManager);
        }

        protected virtual void RegisterLoggerManager(ServiceRegistry serviceRegistry, ConnectivityService connectivityService)
        {
            var loggerManager = new ServerLoggerManager(currentClientType, connectivityService);
            serviceRegistry.Register<ServerLoggerManager>(loggerManager);
        }

        /// <summary>
        /// Creates a new persistence manager and binds the named Framework and Drawing assembly
        /// identities to the assemblies loaded here: the executing assembly, and the one that
        /// defines SfImage.
        /// </summary>
        private static PersistenceManager ConstructBackwardsCompatiblePersistenceManager()
        {
            var persistenceManager = new PersistenceManager();
            persistenceManager.LogUseNewMaxArraySizeIfDisabled();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            persistenceManager.AddAssemblyBinding("Elteno.Dxp.Framework, PublicKeyToken=789861576bd64dc5", executingAssembly);
            persistenceManager.AddAssemblyBinding("Elteno.Dxp.Drawing, PublicKeyToken=789861576bd64dc5", typeof(SfImage).Assembly);
            return persistenceManager;
        }

        private static LicenseManager CreateLicenseManager(IServiceProvider serviceProvider, ClientType clientType)
        {
            LicenseManager licenseManager;
            // The serverless flag is read before the online branch, and it alone decides how the
            // manager is built below.
            var connectivityService = serviceProvider.GetService<ConnectivityService>();
            bool serverless = connectivityService.Serverless;
            // When online, a fresh cache is fetched, stamped with the current user name and the
            // server host, and written to the cache file, so the non-serverless path below reads
            // that new file; when offline, whatever the file already holds is used.
            if (connectivityService.IsOnline)
            {
                try
                {
                    LicenseCache licenseCache = LicenseManager.GetLicenseCacheFromServer();
                    licenseCache.Username = EltenoPrincipal.CurrentNotNull.Identity.Name;
                    licenseCache.Server = connectivityService.Server.Uri.Host;
                    licenseCache.Write(LicenseManager.GetLicenseCacheFileName());
                }
                catch (EltenoHttpClientException e)
                {
                    // The HTTP error message is appended so that the setup failure shows why the
                    // fetch failed.
                    throw new ApplicationSetupException("Failed to fetch licenses. " + e.Message, e);
                }
            }

            try
            {
                if (serverless)
                {
                    // A serverless client never reads the cache file, even if one was just written
                    // above.
                    licenseManager = new LicenseManager(LicenseManager.CreateLicenseCacheForServerlessClient(), clientType, true);
                }
                else
                {
                    licenseManager = new LicenseManager(LicenseManager.GetLicenseCacheFileName(), clientType);
                }

                // A cache whose signature fails validation is replaced by an empty LicenseCache
                // rather than raising an error.
                if (!licenseManager.ValidSignature)
                {
                    licenseManager = new LicenseManager(new LicenseCache(), clientType);
                }
            }
            catch (IOException e)
            {
                throw new ApplicationSetupException("Failed to load licenses.", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new ApplicationSetupException("Failed to load licenses.", e);
            }
            catch (InvalidOperationException)
            {
                licenseManager = new LicenseManager(new LicenseCache(), clientType);
            }

            return licenseManager;
        }

        private void RegisterSignatureTrustService(AnalysisServiceRegistry serviceRegistry)
        {
            // With the mock toggle on, no SignatureTrustService is registered and the session
            // override is left unchanged, so lookups for that service get whatever the registry
            // returns for a missing one.
            if (FeatureToggles.MockTrustService)
            {
                return;
            }

            // Both may be null when absent; they are passed to Create unchecked, while
            // PreferenceManager is required.
            var connectivityService = serviceRegistry.GetService<ConnectivityService>();
            var certificateVerificationService = serviceRegistry.GetService<CertificateVerificationService>();
            var modsTrustPreferences = serviceRegistry.RequireService<PreferenceManager>().GetPreference<ModsTrustPreferences>();
            var signatureTrustService = SignatureTrustService.Create(currentClientType, connectivityService, certificateVerificationService, modsTrustPreferences);
            serviceRegistry.Register<SignatureTrustService>(signatureTrustService);
            // Besides being registered, the service is installed as the trust service of the
            // current session overrides.
            SessionOverrides.CurrentOverrides.SetTrustService(signatureTrustService);
        }
    }
}
