/*
 * Adds Windows Forms specific services to a wrapped ServiceFactory. Each Register override calls
 * the base method first, hands the registry to the framework, data and, for global services,
 * application extension objects, then registers a few concrete implementations. The Use overrides
 * call base and then configure services they fetch with GetService: preferences, browser and
 * prompt views, the graphics backend, the cloud resource server and data block notifications.
 * Those services must therefore already be registered when the Use methods run.
 * RegisterTypeBindings maps an assembly name to this assembly for the persistence manager.
 */
using System;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.Data;

namespace Elteno.Dxp.Forms
{
    /// <summary>
    /// Service factory that is used when running a Elteno.Dxp.Forms-based application.
    /// </summary>
    internal class FormsServiceFactory : ServiceFactory
    {
        #region Fields

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FormsServiceFactory));

        /// <summary>
        /// The name carries a public key token but no version, and it is bound to the loaded
        /// assembly in RegisterTypeBindings.
        /// </summary>
        private const string FormsAssemblyNameUnversioned = "Elteno.Dxp.Forms, PublicKeyToken=789861576bd64dc5";

        /// <summary>
        /// Instance fields serve the Register calls; the Use calls below reach these extension
        /// types through static methods instead.
        /// </summary>
        private readonly Framework.FrameworkFormsServiceServiceRegistryExtensions frameworkFormsExtensions;
        private readonly Data.DataFormsServiceRegistryExtensions dataFormsExtensions;
        private readonly Application.ApplicationFormsServiceRegistryExtensions applicationFormsExtensions;

        #endregion Fields

        #region Constructors

        public FormsServiceFactory(ServiceFactory serviceFactory) : base(serviceFactory)
        {
            frameworkFormsExtensions = new Framework.FrameworkFormsServiceServiceRegistryExtensions();
            dataFormsExtensions = new Data.DataFormsServiceRegistryExtensions();
            applicationFormsExtensions = new Application.ApplicationFormsServiceRegistryExtensions();
        }

        #endregion Constructors

        #region Methods

        public override void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
        {
            // Base registrations always come before the forms-specific ones, in all three Register
            // methods.
            base.RegisterGlobalServices(serviceRegistry);

            frameworkFormsExtensions.RegisterGlobalServices(serviceRegistry);
            dataFormsExtensions.RegisterGlobalServices(serviceRegistry);
            applicationFormsExtensions.RegisterGlobalServices(serviceRegistry);

            serviceRegistry.Register(new Shape3DRenderer());
            serviceRegistry.Register(new SplusLicenseService());
            // Registered under the IClipboard interface, so lookups by that interface receive this
            // implementation.
            serviceRegistry.Register<IClipboard>(new ClipboardImpl());
        }

        public override void RegisterUserServices(UserServiceRegistry serviceRegistry)
        {
            base.RegisterUserServices(serviceRegistry);

            // Each user registry gets its own crash handler instance.
            serviceRegistry.Register<ICrashHandler>(new Application.CrashDump.CrashHandler());
            frameworkFormsExtensions.RegisterUserServices(serviceRegistry);
            dataFormsExtensions.RegisterUserServices(serviceRegistry);
        }

        public override void RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry)
        {
            base.RegisterAnalysisServices(serviceRegistry);

            frameworkFormsExtensions.RegisterAnalysisServices(serviceRegistry);
            dataFormsExtensions.RegisterAnalysisServices(serviceRegistry);

            // The tool handler is given the same analysis registry it is being registered into.
            serviceRegistry.Register<IToolHandler>(new Application.FormsToolHandler(serviceRegistry));
        }

        public override void UseGlobalServices(GlobalServiceRegistry serviceProvider)
        {
            base.UseGlobalServices(serviceProvider);

            Framework.FrameworkFormsServiceServiceRegistryExtensions.UseGlobalServices(serviceProvider);
            Data.DataFormsServiceRegistryExtensions.UseGlobalServices(serviceProvider);
            Visuals.VisualFormsServiceRegistryExtensions.UseGlobalServices(serviceProvider);
            Application.FormsMRUListService.RegisterPreference(serviceProvider.GetService<PreferenceRegistrationService>());
            // The main window's size and place, which it reads when it is shown and saves when it closes.
            serviceProvider.GetService<PreferenceRegistrationService>().RegisterPreference(PreferenceFactory.CreateSimpleFactory<Application.MainFormSettings>());

            ViewRegistry viewRegistry = serviceProvider.GetService<ViewRegistry>();
            // Browser views are created per Uri: the plain and forwarding interfaces both yield
            // CefWebBrowser, and only the windowed interface yields CefWindowWebBrowser.
            viewRegistry.RegisterViewFactory<IWebBrowser, Uri>(uri => new CefWebBrowser(uri));
            viewRegistry.RegisterViewFactory<IForwardingWebBrowser, Uri>(uri => new CefWebBrowser(uri));
            viewRegistry.RegisterViewFactory<IWindowedWebBrowser, Uri>(uri => new CefWindowWebBrowser(uri));

            // Inside PromptControl2, each token credentials prompt model type is shown with its
            // matching forms control.
            viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(TokenCredentialsPromptModel), typeof(FormsTokenCredentialsControl));
            viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(InformationServicesTokenCredentialsPromptModel), typeof(InformationServicesFormsTokenCredentialsControl));
        }

        public override void UseAnalysisServices(AnalysisServiceRegistry serviceProvider)
        {
            base.UseAnalysisServices(serviceProvider);

            PreferenceManager preferenceManager = serviceProvider.GetService<PreferenceManager>();
            RenderManager.ApplyPreferences(serviceProvider.GetService<RenderManager>(), preferenceManager);
            ApplicationPreferences applicationPreferences = preferenceManager.GetPreference<ApplicationPreferences>();

            // A null override is also assigned, which clears any earlier DefaultOverride; only a
            // set value is logged.
            GraphicsBackend? graphicsBackendOverride = applicationPreferences.GraphicsBackendOverride;
            GraphicsFactory.DefaultOverride = graphicsBackendOverride;
            if (graphicsBackendOverride.HasValue)
            {
                Logger.InfoFormat($"{graphicsBackendOverride}");
            }

            // Chooses the static cloud resource source in order: the connected tenant's
            // integration URI, otherwise the issuer of the first OAuth2 cloud provider, otherwise
            // nothing. For example, with no tenant registry and no cloud providers the URI stays
            // null and the web server is left unchanged.
            Uri staticCloudUri = null;
            var cloudTenantRegistry = serviceProvider.GetService<CloudTenantRegistry>();
            // A registry that is missing or not connected skips the tenant lookup and falls
            // through to the identity providers.
            if (cloudTenantRegistry != null && cloudTenantRegistry.IsConnected)
            {
                staticCloudUri = KnownCloudTenants.CloudIntegration(cloudTenantRegistry).Invoke();
            }
            if (staticCloudUri == null)
            {
                staticCloudUri = serviceProvider.GetService<OAuth2IdentityProviderRegistry>().CloudProviders.FirstOrDefault()?.Issuer;
            }
            if (staticCloudUri != null)
            {
                Logger.DebugFormat("Will use '{0}' to load static cloud resources.", staticCloudUri);
                serviceProvider.GetService<WebServer>().SetCloudResourceServer(staticCloudUri);
            }

            // We have to set our NotificationService here, not when our provider loads.
            DataBlockStorage.Instance.SetNotificationService(serviceProvider.GetService<NotificationService>());
        }

        public override void RegisterTypeBindings(PersistenceManager persistenceManager)
        {
            base.RegisterTypeBindings(persistenceManager);

            var assembly = typeof(FormsServiceFactory).Assembly;
            // Persisted type references that use the unversioned name resolve to this assembly as
            // it is currently loaded.
            persistenceManager.AddAssemblyBinding(FormsAssemblyNameUnversioned, assembly);
        }

        #endregion Methods
    }
}
