/*
 * Extension base class that bridges the host's IAddIn calls to protected virtual hooks a subclass
 * overrides to contribute services, visuals, tools, data sources, data functions and other items.
 * Each explicit IAddIn method looks up the matching registry through the supplied
 * IServiceProvider, wraps it in a nested registrar, passes that registrar to the hook, then closes
 * it and writes begin and end trace lines. Every registrar forwards to its registry only while
 * active; Close clears its registry reference or sets a flag, after which each register call
 * throws InvalidOperationException, so a registrar kept past its callback cannot be used. The
 * service-phase callbacks get a ServiceProvider wrapper that is closed the same way. Whether the
 * add-in may run at all depends on the extensions license checked in IsLicensed.
 */
using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Data.DataFunctions;
using TypeIdentifier = Elteno.Dxp.Framework.DocumentModel.TypeIdentifier;
using Utilities = Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Elteno specific AddIn base class (extendable).
	/// </summary>
	[ApiVersion("2.0")]
	[ApiExtendable]
	public abstract class AddIn : IAddIn
	{
		/// <summary>
		/// One logger shared by every subclass; it is keyed to AddIn, so subclass activity is
		/// traced under this logger, and the subclass is told apart only by the type name BeginLog
		/// and EndLog put in the message.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(AddIn));

		/// <summary>
		/// Initializes a new instance of the AddIn class.
		/// </summary>
		[ApiVersion("2.0")]
		protected AddIn()
		{
		}

		/// <summary>
		/// Each hook below defaults to doing nothing, so a subclass overrides only the
		/// registrations it contributes; the registrar it receives stops working as soon as the
		/// hook returns.
		/// </summary>
		[ApiVersion("2.0")]
		protected virtual void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar) { }

		/// <summary>
		/// Receives a registrar over the global service registry; services added here go through
		/// ServiceRegistrar.Register, which rejects null implementations.
		/// </summary>
		[ApiVersion("2.0")]
		protected virtual void RegisterGlobalServices(ServiceRegistrar registrar) { }
		
		/// <summary>
		/// Gets a ServiceProvider that is closed right after this call returns, so it must not be
		/// stored for later lookups.
		/// </summary>
		[ApiVersion("2.2.0")]
		protected virtual void OnGlobalServicesRegistered(ServiceProvider serviceProvider) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterUserServices(ServiceRegistrar registrar) { }

		[ApiVersion("2.2.0")]
		protected virtual void OnUserServicesRegistered(ServiceProvider serviceProvider) { }

		[ApiVersion("2.0")]		
		protected virtual void RegisterAnalysisServices(ServiceRegistrar registrar) { }
		
		[ApiVersion("2.2.0")]
		protected virtual void OnAnalysisServicesRegistered(ServiceProvider serviceProvider) { }

		/// <summary>
		/// Internal, so only types in this assembly can override the analysis-view hooks.
		/// </summary>
		internal virtual void OnAnalysisViewServicesRegistered(ServiceProvider serviceProvider) { }

		internal virtual void RegisterAnalysisViewServices(ServiceRegistrar registrar) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterDataSources(DataSourceRegistrar registrar) { }

		/// <summary>
		/// The IAddIn wrapper for this hook catches and logs any exception it throws, unlike the
		/// other registration hooks.
		/// </summary>
		[DataAccessApi]
		protected virtual void RegisterDataAdapters(DataAdapterRegistrar registrar) { }

		[ApiVersion("2.1.0")]
		protected virtual void RegisterDataTransformations(DataTransformationRegistrar registrar) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterDataWriters(DataWriterRegistrar registrar) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterDataMethods(DataMethodRegistrar registrar) { }

		/// <summary>
		/// Still invoked by IAddIn.RegisterCalculations, so existing overrides keep registering
		/// calculations.
		/// </summary>
		[ApiVersion("2.0")]
		[Obsolete("Use datafunctions instead")]
		protected virtual void RegisterCalculations(CalculationRegistrar registrar) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterTools(ToolRegistrar registrar) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterVisuals(VisualRegistrar registrar) { }		

		[ApiVersion("2.0")]
		protected virtual void RegisterPanels(PanelRegistrar registrar) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterViews(ViewRegistrar registrar) { }

		[ApiVersion("2.0")]
		protected virtual void RegisterPreferences(PreferenceRegistrar registrar) { }

		[ApiVersion("2.1.0")]
		protected virtual void RegisterFittingModels(FittingModelRegistrar registrar) { }

		[ApiVersion("2.1.0")]
		protected virtual void RegisterProperties(PropertyRegistrar registrar) { }

		[ApiVersion("2.2.0")]
		protected virtual void RegisterVirtualColumnProducers(VirtualColumnRegistrar registrar) { }

		[ApiVersion("2.2.0")]
		protected virtual void RegisterValueRenderers(ValueRendererRegistrar registrar) { }

        /// <summary>
        /// Unlike the other hooks it also receives the raw host IServiceProvider, not a closable
        /// wrapper; it is not called at all when no InsightModuleRegistry can be resolved.
        /// </summary>
        [EltenoInternal]
        protected virtual void RegisterInsightModules(IServiceProvider serviceProvider, InsightModuleRegistrar registrar)
        { }

	    [ApiVersion("2.2.0")]
		protected virtual void RegisterHelp(HelpRegistrar registrar) { }

		/// <summary>
		/// The registrar offers both a public registration that marks the executor's type as
		/// publicly visible and internal overloads that also take a function definition model
		/// factory.
		/// </summary>
		[ApiVersion("3.1.0")]
        protected virtual void RegisterDataFunctionExecutors(DataFunctionExecutorRegistrar registrar) { }

        /// <summary>
        /// Internal, so script engines can be contributed only from within this assembly.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal virtual void RegisterScriptEngines(ScriptEngineRegistrar registrar) { }

		/// <summary>
		/// Lets a subclass map assembly, type, namespace and field names from older persisted
		/// documents onto current types through the PersistenceManager.
		/// </summary>
		[ApiVersion("5.0.0")]
		protected virtual void RegisterTypeBindings(PersistenceManagerRegistrar registrar) { }

        /// <summary>
        /// Resolves a registry by type through the generic GetService on the host provider; the
        /// result goes straight into a registrar constructor.
        /// </summary>
        private static T GetService<T>(IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService<T>();
        }

		/// <summary>
		/// Equals, GetHashCode and ToString are sealed so subclasses keep the base object
		/// behaviour, meaning two add-in instances compare equal only by reference.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public sealed override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public sealed override string ToString()
		{
			return base.ToString();
		}

        /// <summary>
        /// Writes a trace entry naming the step and the concrete add-in type, for example
        /// "RegisterVisuals" followed by the full subclass name.
        /// </summary>
        private void BeginLog(string method)
        {
            // Returns before formatting when tracing is off, so the string is only built when it
            // will be written.
            if (!Elteno.Dxp.Internal.Diagnostics.TraceLogger.IsTraceEnabled(Log)) return;
            Elteno.Dxp.Internal.Diagnostics.TraceLogger.Trace(Log, Utilities.Localization.Format("{0} {1}", method, GetType().FullName));
        }

        private void EndLog(string method)
        {
            if (!Elteno.Dxp.Internal.Diagnostics.TraceLogger.IsTraceEnabled(Log)) return;
            // Same format with an "End" prefix, so begin and end entries for one step can be
            // paired in the trace.
            Elteno.Dxp.Internal.Diagnostics.TraceLogger.Trace(Log, Utilities.Localization.Format("End {0} {1}", method, GetType().FullName));
        }

        /// <summary>
        /// The registrar wraps the host's registry for this call only; Close afterwards makes any
        /// registrar retained by the subclass throw on use.
        /// </summary>
        void IAddIn.RegisterGlobalServices(Framework.Services.ServiceRegistry serviceRegistry)
        {
            BeginLog("RegisterGlobalServices");
            ServiceRegistrar registrar = new ServiceRegistrar(serviceRegistry);
            RegisterGlobalServices(registrar);
            // Reached only if the hook returns normally; an exception from the hook propagates and
            // skips Close and EndLog.
            registrar.Close();
            EndLog("RegisterGlobalServices");
        }

        /// <summary>
        /// Wraps the host provider so the subclass sees only GetService, and that only for the
        /// duration of the callback.
        /// </summary>
        void IAddIn.OnGlobalServicesRegistered(IServiceProvider serviceProvider)
        {
            BeginLog("OnGlobalServicesRegistered");
            ServiceProvider provider = new ServiceProvider(serviceProvider);
            OnGlobalServicesRegistered(provider);
			// After Close, both GetService overloads on this wrapper throw
			// InvalidOperationException.
			provider.Close();
            EndLog("OnGlobalServicesRegistered");
        }

        void IAddIn.RegisterUserServices(Framework.Services.ServiceRegistry serviceRegistry)
        {
            BeginLog("RegisterUserServices");
            ServiceRegistrar registrar = new ServiceRegistrar(serviceRegistry);
            RegisterUserServices(registrar);
            registrar.Close();
            EndLog("RegisterUserServices");
        }

        void IAddIn.OnUserServicesRegistered(IServiceProvider serviceProvider)
        {
            BeginLog("OnUserServicesRegistered");
            ServiceProvider provider = new ServiceProvider(serviceProvider);
			OnUserServicesRegistered(provider);
			provider.Close();
            EndLog("OnUserServicesRegistered");
        }

        void IAddIn.RegisterAnalysisServices(Framework.Services.ServiceRegistry serviceRegistry)
        {
            BeginLog("RegisterAnalysisServices");
            ServiceRegistrar registrar = new ServiceRegistrar(serviceRegistry);
            RegisterAnalysisServices(registrar);
            registrar.Close();
            EndLog("RegisterAnalysisServices");
        }

        void IAddIn.OnAnalysisServicesRegistered(IServiceProvider serviceProvider)
        {
            BeginLog("OnAnalysisServicesRegistered");
            ServiceProvider provider = new ServiceProvider(serviceProvider);
			OnAnalysisServicesRegistered(provider);
			provider.Close();
            EndLog("OnAnalysisServicesRegistered");
        }

        void IAddIn.RegisterAnalysisViewServices(Framework.Services.ServiceRegistry serviceRegistry)
        {
            BeginLog("RegisterAnalysisViewServices");
            ServiceRegistrar registrar = new ServiceRegistrar(serviceRegistry);
            RegisterAnalysisViewServices(registrar);
            registrar.Close();
            EndLog("RegisterAnalysisViewServices");
        }

        void IAddIn.OnAnalysisViewServicesRegistered(IServiceProvider serviceProvider)
        {
            BeginLog("OnAnalysisViewServicesRegistered");
			ServiceProvider provider = new ServiceProvider(serviceProvider);
			OnAnalysisViewServicesRegistered(provider);
			provider.Close();
            EndLog("OnAnalysisViewServicesRegistered");
        }

		/// <summary>
		/// Every registry-backed method from here on follows one pattern: resolve the registry by
		/// type, build its registrar, run the hook, close.
		/// </summary>
		void IAddIn.RegisterPanels(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterPanels");
            // PanelRegistrar later registers the factory's InternalFactory with this registry, not
            // the factory object itself.
            PanelRegistrar registrar = new PanelRegistrar(GetService<PanelRegistry>(serviceProvider));
			RegisterPanels(registrar);
			registrar.Close();
            EndLog("RegisterPanels");
        }

		void IAddIn.RegisterVisuals(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterVisuals");
            VisualRegistrar registrar = new VisualRegistrar(GetService<VisualRegistry>(serviceProvider));
			RegisterVisuals(registrar);
			registrar.Close();
            EndLog("RegisterVisuals");
        }

		void IAddIn.RegisterTools(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterTools");
			ToolRegistrar registrar = new ToolRegistrar(GetService<ToolRegistry>(serviceProvider));
			RegisterTools(registrar);
			registrar.Close();
            EndLog("RegisterTools");
        }

		/// <summary>
		/// Drives the obsolete calculation hook.
		/// </summary>
		void IAddIn.RegisterCalculations(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterCalculations");
            CalculationRegistrar registrar = new CalculationRegistrar(GetService<CalculationRegistry>(serviceProvider));
			RegisterCalculations(registrar);
			registrar.Close();
            EndLog("RegisterCalculations");
        }

		void IAddIn.RegisterViews(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterViews");
            ViewRegistrar registrar = new ViewRegistrar(GetService<ViewRegistry>(serviceProvider));
			RegisterViews(registrar);
			registrar.Close();
            EndLog("RegisterViews");
        }

		/// <summary>
		/// Bridges to RegisterVirtualColumnProducers; the interface member and the hook have
		/// different names.
		/// </summary>
		void IAddIn.RegisterVirtualColumn(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterVirtualColumn");
            VirtualColumnRegistrar registrar = new VirtualColumnRegistrar(GetService<VirtualColumnRegistry>(serviceProvider));
			RegisterVirtualColumnProducers(registrar);
			registrar.Close();
            EndLog("RegisterVirtualColumn");
        }

		void IAddIn.RegisterPreferences(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterPreferences");
            // The preference registrar is built on PreferenceRegistrationService, which also
            // answers whether a preference type already exists.
            PreferenceRegistrar registrar = new PreferenceRegistrar(GetService<PreferenceRegistrationService>(serviceProvider));
			RegisterPreferences(registrar);
			registrar.Close();
            EndLog("RegisterPreferences");
        }

		void IAddIn.RegisterApplicationEventHandlers(IServiceProvider serviceProvider)
		{
			BeginLog("RegisterApplicationEventHandlers");
			ApplicationEventHandlerRegistrar registrar = new ApplicationEventHandlerRegistrar(GetService<ApplicationEventHandlerRegistry>(serviceProvider));
			RegisterApplicationEventHandlers(registrar);
			registrar.Close();
			EndLog("RegisterApplicationEventHandlers");
		}

		void IAddIn.RegisterDataMethods(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterDataMethods");
			// The data method registrar also needs the script trust service, because registering
			// an expression function first records its hash as trusted.
			DataMethodRegistrar registrar = new DataMethodRegistrar(GetService<GlobalMethodRegistry>(serviceProvider), serviceProvider.GetService<ScriptTrustService>());
			RegisterDataMethods(registrar);
			registrar.Close();
            EndLog("RegisterDataMethods");
        }

		void IAddIn.RegisterDataWriters(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterDataWriters");
            DataWriterRegistrar registrar = new DataWriterRegistrar(GetService<GlobalDataWriterRegistry>(serviceProvider));
			RegisterDataWriters(registrar);
			registrar.Close();
			EndLog("RegisterDataWriters");
		}

		void IAddIn.RegisterDataSources(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterDataSources");
            // Data sources are registered together with the PersistenceManager, which the
            // registrar keeps for every Register call.
            DataSourceRegistrar registrar = new DataSourceRegistrar(GetService<GlobalDataSourceRegistry>(serviceProvider), GetService<PersistenceManager>(serviceProvider));
			RegisterDataSources(registrar);
			registrar.Close();
			EndLog("RegisterDataSources");
		}

		void IAddIn.RegisterDataAdapters(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterDataAdapters");
            // The adapter registrar writes to two registries: adapter factories go to one, adapter
            // library factories to the other.
            DataAdapterRegistrar registrar = new DataAdapterRegistrar(GetService<GlobalDataAdapterRegistry>(serviceProvider), GetService<AdapterLibraryFactoryRegistry>(serviceProvider));
            try
            {
                RegisterDataAdapters(registrar);
            }
            catch (Exception e)
            {
                // Any exception from the subclass is logged and swallowed here, so a failing
                // connector add-in does not stop the host; adapters registered before the
                // exception stay registered.
                Log.Error("An exception occurred when registering connectors. They might not be compatible with the current version.", e);
            }
            // Runs even after a caught exception, so the registrar is always deactivated on this
            // path.
            registrar.Close();
			EndLog("RegisterDataAdapters");
		}

		void IAddIn.RegisterDataTransformations(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterDataTransformations");
            DataTransformationRegistrar registrar = new DataTransformationRegistrar(GetService<GlobalDataTransformationRegistry>(serviceProvider));
			RegisterDataTransformations(registrar);
			registrar.Close();
			EndLog("RegisterDataTransformations");
		}

		void IAddIn.RegisterFittingModels(IServiceProvider serviceProvider)
		{
			BeginLog("RegisterFittingModels");
			FittingModelRegistrar registrar = new FittingModelRegistrar(GetService<FittingModelRegistry>(serviceProvider));
			RegisterFittingModels(registrar);
			registrar.Close();
			EndLog("RegisterFittingModels");
		}

        void IAddIn.RegisterProperties(IServiceProvider serviceProvider)
        {
            BeginLog("RegisterProperties");
            PropertyRegistrar registrar = new PropertyRegistrar(GetService<RegisteredDataPropertyRegister>(serviceProvider));
            RegisterProperties(registrar);
            registrar.Close();
            EndLog("RegisterProperties");
        }

        void IAddIn.RegisterValueRenderer(IServiceProvider serviceProvider)
        {
            BeginLog("RegisterValueRenderer");
            ValueRendererRegistrar registrar = new ValueRendererRegistrar(GetService<ValueRendererRegistry>(serviceProvider));
            RegisterValueRenderers(registrar);
            registrar.Close();
            EndLog("RegisterValueRenderer");
        }

        /// <summary>
        /// The insight step is optional: when the registry cannot be resolved nothing is registered
        /// and the hook is never called.
        /// </summary>
        void IAddIn.RegisterInsightModules(IServiceProvider serviceProvider)
        {
            BeginLog("RegisterInsightModule");
            InsightModuleRegistry insightModuleRegistry = GetService<InsightModuleRegistry>(serviceProvider);

            // With a null registry the hook is skipped rather than given a registrar that would
            // throw.
            if (insightModuleRegistry != null)
            {
                InsightModuleRegistrar registrar = new InsightModuleRegistrar(insightModuleRegistry);
                RegisterInsightModules(serviceProvider, registrar);
                registrar.Close();
            }
            EndLog("RegisterInsightModule");
        }

		void IAddIn.RegisterHelp(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterHelp");
			HelpRegistrar registrar = new HelpRegistrar(GetService<HelpRegistry>(serviceProvider));
			RegisterHelp(registrar);
			registrar.Close();
			EndLog("RegisterHelp");
		}

		/// <summary>
		/// Bridges to RegisterDataFunctionExecutors under a different interface member name.
		/// </summary>
		void IAddIn.RegisterFunctionExecutor(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterFunctionExecutor");
            DataFunctionExecutorRegistrar registrar = new DataFunctionExecutorRegistrar(GetService<FunctionExecutorRegistry>(serviceProvider));
            RegisterDataFunctionExecutors(registrar);
            registrar.Close();
			EndLog("RegisterFunctionExecutor");
		}

        /// <summary>
        /// Script engine registration needs both the script service and the initialization service;
        /// the registrar constructor rejects either being null.
        /// </summary>
        void IAddIn.RegisterScriptEngines(IServiceProvider serviceProvider)
        {
            BeginLog("RegisterScriptEngines");
            ScriptService scriptService = GetService<ScriptService>(serviceProvider);
            InitializationService initializationService = GetService<InitializationService>(serviceProvider);
            ScriptEngineRegistrar registrar = new ScriptEngineRegistrar(scriptService, initializationService);
            RegisterScriptEngines(registrar);
            registrar.Close();
            EndLog("RegisterScriptEngines");
        }

		void IAddIn.RegisterTypeBindings(IServiceProvider serviceProvider)
		{
            BeginLog("RegisterTypeBindings");

			// The same PersistenceManager type that DataSourceRegistrar receives is resolved here
			// for type binding registration.
			PersistenceManager persistenceManager = GetService<PersistenceManager>(serviceProvider);
			PersistenceManagerRegistrar registrar = new PersistenceManagerRegistrar(persistenceManager);
			RegisterTypeBindings(registrar);
			registrar.Close();

            EndLog("RegisterTypeBindings");
	    }

		/// <summary>
		/// Licensing does not depend on the subclass: any add-in derived from this class is enabled
		/// exactly when the AccessToExtensions function is enabled.
		/// </summary>
		bool IAddIn.IsLicensed(LicenseManager licenseManager)
		{
			return licenseManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
		}

		/// <summary>
		/// A class for registering services into the service registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class ServiceRegistrar : IServiceProvider
		{
			/// <summary>
			/// Null once Close has run; ValidateState treats null as the inactive state.
			/// </summary>
			private Framework.Services.ServiceRegistry registry;

			/// <summary>
			/// Internal constructor, so only this class's IAddIn methods can create a registrar
			/// over a host registry.
			/// </summary>
			internal ServiceRegistrar(Framework.Services.ServiceRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// TService is the type the implementation is registered under, inferred from the
			/// argument's static type unless given explicitly.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<TService> (TService serviceImplementation) where TService : class
			{
				// The null check comes before the state check, so a null argument on a closed
				// registrar reports the argument error.
				Utilities.Robustness.ValidateArgumentNotNull("serviceImplementation", serviceImplementation);
				ValidateState();
				registry.Register(serviceImplementation);
			}

			/// <summary>
			/// Shared guard used by both Register and GetService.
			/// </summary>
			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
			
			/// <summary>
			/// Allows lookups in the registry being filled, so a subclass can resolve services
			/// while registering its own.
			/// </summary>
			[ApiVersion("11.5.0")]
			public object GetService(Type serviceType)
			{
				ValidateState();
				return registry.GetService(serviceType);
			}
		}

	    /// <summary>
	    /// A class for accessing services during analysis
	    /// </summary>
		[ApiVersion("2.2.0")]
		public sealed class ServiceProvider : IServiceProvider
	    {
	        /// <summary>
	        /// Set to null by Close; every lookup goes through ValidateState first.
	        /// </summary>
	        private IServiceProvider serviceProvider;

	        internal ServiceProvider(IServiceProvider serviceProvider)
	        {
	            this.serviceProvider = serviceProvider;
	        }

			/// <summary>
			/// Gets the requested service.
			/// </summary>
			[ApiVersion("2.2.0")]
			public TService GetService<TService> ()
			{
				// Delegates to the non-generic overload and casts, so a closed wrapper throws
				// before the cast, and a returned object of another type fails the cast.
				return (TService) GetService(typeof(TService));
			}

			/// <summary>
			/// The inner provider's answer is passed back unchanged.
			/// </summary>
			[ApiVersion("2.2.0")]
			public object GetService(Type serviceType)
	        {
				ValidateState();
	            return serviceProvider.GetService(serviceType);
	        }

			private void ValidateState()
			{
				if (serviceProvider == null)
				{
					throw new InvalidOperationException("The service provider is not active.");
				}
			}

	        /// <summary>
	        /// Called by the owning IAddIn method straight after the callback returns.
	        /// </summary>
	        internal void Close()
	        {
	            serviceProvider = null;
	        }
	    }
		
		/// <summary>
		/// A class for registering tools into the tool registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class ToolRegistrar
		{
			/// <summary>
			/// Cleared by Close; all four Register overloads check it through ValidateState.
			/// </summary>
			private ToolRegistry registry;

			internal ToolRegistrar(ToolRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// Registers the tool with no menu group by passing null as the group.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<TContext>(CustomTool<TContext> tool) where TContext : class
			{
				Utilities.Robustness.ValidateArgumentNotNull("tool", tool);
				ValidateState();
				registry.Register(tool, null);
			}

			/// <summary>
			/// Both tool and menu group must be non-null; the group's ToolGroup is what the
			/// registry receives.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<TContext>(CustomTool<TContext> tool, CustomMenuGroup menuGroup) where TContext : class
			{
				Utilities.Robustness.ValidateArgumentNotNull("tool", tool);
				Utilities.Robustness.ValidateArgumentNotNull("menuGroup", menuGroup);
				ValidateState();
				registry.Register(tool, menuGroup.ToolGroup);
			}

			/// <summary>
			/// Share tools and export tools are likewise registered without a menu group.
			/// </summary>
			[ApiVersion("6.5.1")]
		    public void Register<TContext>(CustomShareTool<TContext> tool) where TContext : class
		    {
                Utilities.Robustness.ValidateArgumentNotNull("tool", tool);
                ValidateState();
				registry.Register(tool, null);
            }

            /// <summary>
            /// Non-generic, since export tools take no context type parameter.
            /// </summary>
            [ApiVersion("3.0.0")]
            public void Register(CustomExportTool tool)
            {
                Utilities.Robustness.ValidateArgumentNotNull("tool", tool);
                ValidateState();
				registry.Register(tool, null);
            }

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering a visual into the visual registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class VisualRegistrar
		{
			/// <summary>
			/// Null after Close; both Register overloads check it.
			/// </summary>
			private VisualRegistry registry;

			internal VisualRegistrar(VisualRegistry registry)
			{
				this.registry = registry;
			}

			[ApiVersion("2.0")]
			public void Register<T>(CustomVisualFactory<T> factory) where T : CustomVisual
			{
				Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
				ValidateState();
				registry.Register(factory);
			}

			/// <summary>
			/// A configured visual builds on an already registered visual, so the base visual must
			/// have been registered earlier, by this add-in or another.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<T>(ConfiguredVisualFactory<T> factory) where T : VisualContent
			{
				Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
				ValidateState();

				// Looks up the factory registered under the configured factory's BaseTypeId.
				VisualFactory baseFactory = registry.LookupFactory(factory.BaseTypeId);
				// No factory for that id means the base visual was never registered, which is
				// rejected with ArgumentException.
				if (baseFactory == null)
				{
					throw new ArgumentException(Utilities.Localization.Format("The baseTypeId '{0}' specified by the factory does not correspond to a registered visual.", factory.BaseTypeId.Name));
				}

				// The base factory's VisualType must be exactly T; a subclass or other type of
				// visual content is rejected.
				if (baseFactory.VisualType != typeof(T))
				{
					throw new ArgumentException(Utilities.Localization.Format("The baseTypeId '{0}' specified by the factory has a different type ({1}).", factory.BaseTypeId.Name, factory.VisualType.FullName));
				}

				// Reached only when the base visual exists and has the same visual type.
				registry.Register(factory);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering a panel into the panel registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class PanelRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private PanelRegistry registry;

			internal PanelRegistrar(PanelRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// The registry receives the wrapper's InternalFactory, not the public factory object.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<T>(CustomPanelFactory<T> factory) where T : CustomPanel
			{

				Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
				ValidateState();
				registry.Register(factory.InternalFactory);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering a data source into the data source registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class DataSourceRegistrar
		{
			/// <summary>
			/// Kept for the registrar's lifetime and not cleared by Close; only the registry field
			/// decides whether the registrar is active.
			/// </summary>
			private readonly PersistenceManager persistenceManager;
			private GlobalDataSourceRegistry registry;

			internal DataSourceRegistrar(GlobalDataSourceRegistry registry, PersistenceManager persistenceManager)
			{
				this.registry = registry;
				this.persistenceManager = persistenceManager;
			}

			/// <summary>
			/// Convenience overload that registers with no extra license requirement by passing
			/// null.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<T>(CustomTypeIdentifier typeId) where T : CustomDataSource, new()
			{
				Register<T>(typeId, null);
			}

			[ApiVersion("2.0")]
			public void Register<T>(CustomTypeIdentifier typeId, LicensedFunction requiredLicense) where T : CustomDataSource, new()
			{
				Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
				ValidateState();
				// Wraps T in a factory that creates instances with its parameterless constructor
				// and records both the given license and AccessToExtensions.
				registry.Register(new SimpleDataSourceFactory<T>(typeId, requiredLicense), persistenceManager);
			}

			/// <summary>
			/// File data sources supply their own factory, which is registered as is with the
			/// persistence manager.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<T>(CustomFileDataSourceFactory<T> factory) where T : CustomFileDataSource
			{
				Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
				ValidateState();
				registry.Register(factory, persistenceManager);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}

            /// <summary>
            /// Private adapter that lets any CustomDataSource with a parameterless constructor be
            /// registered by type alone.
            /// </summary>
            private class SimpleDataSourceFactory<T> : DataSourceFactory<T> where T : CustomDataSource, new()
			{
				/// <summary>
				/// Always adds AccessToExtensions beside the caller's license, which may be null.
				/// </summary>
				public SimpleDataSourceFactory(CustomTypeIdentifier typeId, LicensedFunction requiredLicense)
					: base(typeId, requiredLicense, CustomLicense.Functions.AccessToExtensions)
				{
				}

				/// <summary>
				/// Returns a new T on every call, so no data source instance is shared between
				/// creations.
				/// </summary>
				internal override DataSource Create()
				{
					return new T();
				}
			};
		}

        /// <summary>
        /// A class for registering a data adapter into the global data adapter registry.
        /// </summary>
		[DataAccessApi]
        public class DataAdapterRegistrar
        {
	        /// <summary>
	        /// Unlike the other registrars this one is deactivated by a flag, and its registry
	        /// references stay set after Close.
	        /// </summary>
	        private bool closed;
            private readonly GlobalDataAdapterRegistry registry;
            private readonly AdapterLibraryFactoryRegistry libraryRegistry;

            internal DataAdapterRegistrar(GlobalDataAdapterRegistry registry, AdapterLibraryFactoryRegistry libraryRegistry)
            {
                this.registry = registry;
                this.libraryRegistry = libraryRegistry;
            }

			/// <summary>
			/// Any number of licenses may be passed, including none; the array goes to the registry
			/// unchanged.
			/// </summary>
			public void Register(DataAdapterFactory factory, params LicensedFunction[] requiredLicenses)
			{
				Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
				ValidateState();
				registry.Register(factory, requiredLicenses);
			}
            
			/// <summary>
			/// Library factories go to the separate adapter library registry, not the adapter
			/// registry.
			/// </summary>
			public void Register(AdapterLibraryFactory libraryFactory)
			{
				Utilities.Robustness.ValidateArgumentNotNull("libraryFactory", libraryFactory);
				ValidateState();
				libraryRegistry.Register(libraryFactory);
			}

			private void ValidateState()
			{
				// Fails with the same message as the other registrars once closed; the exception
				// type depends on Robustness.Validate.
				Utilities.Robustness.Validate(!closed, "The registrar is not active.");
			}

			/// <summary>
			/// Called even after a failing registration hook, since IAddIn.RegisterDataAdapters
			/// catches the exception before reaching Close.
			/// </summary>
			internal void Close()
			{
				closed = true;
			}
        }

		/// <summary>
		/// A class for registering a data transformation into the global data transformation registry.
		/// </summary>
		[ApiVersion("2.1.0")]
		public class DataTransformationRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private GlobalDataTransformationRegistry registry;

			internal DataTransformationRegistrar(GlobalDataTransformationRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// Registers with no extra license by forwarding null as the required license.
			/// </summary>
			[ApiVersion("2.1.0")]
			public void Register<T>(CustomTypeIdentifier typeId) where T : CustomDataTransformation, new()
			{
				Register<T>(typeId, null);
			}

			[ApiVersion("2.1.0")]
			public void Register<T>(CustomTypeIdentifier typeId, LicensedFunction requiredLicense) where T : CustomDataTransformation, new()
			{
				Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
				ValidateState();
				// Besides the caller's license, AccessToExtensions is always attached to the
				// factory.
				registry.Register(new SimpleTransformationFactory<T>(typeId, requiredLicense, CustomLicense.Functions.AccessToExtensions));
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}
		
		/// <summary>
		/// A class for registering a data writer into the data writer registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class DataWriterRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private GlobalDataWriterRegistry registry;

			internal DataWriterRegistrar(GlobalDataWriterRegistry registry)
			{
				this.registry = registry;
			}

			[ApiVersion("2.0")]
			public void Register<T>(CustomTypeIdentifier typeId, SupportedFileExtension supportedFileExtension) where T : CustomDataWriter, new()
			{
				// Registers with no extra license; the file extension is still required.
				Register<T>(typeId, null, supportedFileExtension);
			}

			[ApiVersion("2.0")]
			public void Register<T>(CustomTypeIdentifier typeId, LicensedFunction requiredLicense, SupportedFileExtension supportedFileExtension) where T : CustomDataWriter, new()
			{
				Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
				Utilities.Robustness.ValidateArgumentNotNull("supportedFileExtension", supportedFileExtension);
				ValidateState();
				// The type id and supported file extension must both be non-null; the license may
				// be null.
				registry.Register(new SimpleDataWriterFactory<T>(typeId, requiredLicense, supportedFileExtension));
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}

			/// <summary>
			/// Private adapter that lets any CustomDataWriter with a parameterless constructor be
			/// registered by type alone.
			/// </summary>
			private class SimpleDataWriterFactory<T> : DataWriterFactory<T> where T : CustomDataWriter, new()
			{
                /// <summary>
                /// Always adds AccessToExtensions beside the caller's license, which may be null.
                /// </summary>
                public SimpleDataWriterFactory(CustomTypeIdentifier typeId, LicensedFunction requiredLicense, SupportedFileExtension supportedFileExtension)
					: base(typeId, supportedFileExtension, requiredLicense, CustomLicense.Functions.AccessToExtensions)
				{
				}

				/// <summary>
				/// Each call returns a fresh writer instance.
				/// </summary>
				internal override T CreateCore()
				{
					return new T();
				}
			};
		}

		/// <summary>
		/// Registers row, column and aggregation methods and expression functions into the global
		/// method registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class DataMethodRegistrar
		{
			private GlobalMethodRegistry registry;
		    /// <summary>
		    /// Not cleared by Close; it is used only while registering expression functions.
		    /// </summary>
		    private readonly ScriptTrustService scriptTrustService;

			internal DataMethodRegistrar(GlobalMethodRegistry registry, ScriptTrustService scriptTrustService)
			{
				this.registry = registry;
			    this.scriptTrustService = scriptTrustService;
			}

			/// <summary>
			/// T is the method's value type; the row method object itself is registered.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<T>(CustomRowMethod<T> rowMethod)
			{
				Utilities.Robustness.ValidateArgumentNotNull("rowMethod", rowMethod);
				ValidateState();
				registry.Register(rowMethod);
			}

			[ApiVersion("2.0")]
			public void Register<T>(CustomColumnMethod<T> columnMethod)
			{
				Utilities.Robustness.ValidateArgumentNotNull("columnMethod", columnMethod);
				ValidateState();
				registry.Register(columnMethod);
			}

			/// <summary>
			/// Aggregation methods are non-generic and go straight to the registry.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register(CustomAggregationMethod aggregationMethod)
			{
				Utilities.Robustness.ValidateArgumentNotNull("aggregationMethod", aggregationMethod);
				ValidateState();
				registry.Register(aggregationMethod);
			}

			/// <summary>
			/// The trust update below runs before registration, so if the registry call throws, the
			/// hash stays trusted.
			/// </summary>
			[ApiVersion("6.5.0")]
			public void Register(DataFunctionExpressionFunction expressionFunction)
			{
				Utilities.Robustness.ValidateArgumentNotNull("expressionFunction", expressionFunction);
				ValidateState();
                
                // The expression function's hash is marked as trusted for OldScripts scripts
                // before the function is registered. Its own scripts are therefore approved as
                // part of registration rather than prompting later.
                scriptTrustService.Update(new Dictionary<KeyValuePair<ScriptTrustService.ScriptType, string>, bool>
                {
                    {new KeyValuePair<ScriptTrustService.ScriptType, string>(ScriptTrustService.ScriptType.OldScripts,expressionFunction.TrustApproval.Hash), true}
                });

			    // The registry stores the function converted by AsDataMethod, not the expression
			    // function object.
			    registry.Register(expressionFunction.AsDataMethod());
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering a calculation into the calculation registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class CalculationRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private CalculationRegistry registry;

			internal CalculationRegistrar(CalculationRegistry registry)
			{
				this.registry = registry;
			}

			[ApiVersion("2.0")]
            public void Register(CalculationFactory calculationFactory)
			{
				Utilities.Robustness.ValidateArgumentNotNull("calculationFactory", calculationFactory);
				ValidateState();
				registry.Register(calculationFactory);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering an IView into the view registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class ViewRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private ViewRegistry registry;

			internal ViewRegistrar(ViewRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// Maps a view base type and model type to the concrete view type; all three types must
			/// be non-null.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register(Type viewBaseType, Type modelType, Type viewType)
			{
				Utilities.Robustness.ValidateArgumentNotNull("viewBaseType", viewBaseType);
				Utilities.Robustness.ValidateArgumentNotNull("modelType", modelType);
				Utilities.Robustness.ValidateArgumentNotNull("viewType", viewType);
				ValidateState();
				// The registry receives the three types in this order.
				registry.RegisterViewType(viewBaseType, modelType, viewType);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering a preference into the preference registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class PreferenceRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private PreferenceRegistrationService registry;

			internal PreferenceRegistrar(PreferenceRegistrationService registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// Takes no argument; the preference type T is both the registration key and the type
			/// the simple factory creates.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register<T>() where T : CustomPreference, new()
			{
				ValidateState();
				// Registering a preference type that already exists is silently skipped, so
				// repeated registration of the same T is harmless.
				if (!registry.PreferenceExists(typeof(T)))
				{
					registry.RegisterPreference(PreferenceFactory.CreateSimpleFactory<T>());
				}
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering an application event handlers into the event handler registry.
		/// </summary>
		[ApiVersion("2.0")]
		public class ApplicationEventHandlerRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private ApplicationEventHandlerRegistry registry;

			internal ApplicationEventHandlerRegistrar(ApplicationEventHandlerRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// The handler is passed straight to the registry.
			/// </summary>
			[ApiVersion("2.0")]
			public void Register(CustomApplicationEventHandler eventHandler)
			{
				ValidateState();
				registry.Register(eventHandler);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering a fitting model into the fitting model registry.
		/// </summary>
		[ApiVersion("2.1.0")]
		public class FittingModelRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private FittingModelRegistry registry;

			internal FittingModelRegistrar(FittingModelRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// The factory must be non-null and is registered as is.
			/// </summary>
			[ApiVersion("2.1.0")]
			public void Register<T>(CustomFittingModelFactory<T> factory) where T : CustomFittingModel
			{
				Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
				ValidateState();
				registry.Register(factory);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}
		
		/// <summary>
		/// Registers data property definitions into the registered data property register.
		/// </summary>
		[ApiVersion("2.1.0")]
		public class PropertyRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private RegisteredDataPropertyRegister registry;

			internal PropertyRegistrar(RegisteredDataPropertyRegister registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// Only the type id and value type are checked for null; the property class, default
			/// value and attributes go through unchecked.
			/// </summary>
			[ApiVersion("2.1.0")]
			public void Register(CustomTypeIdentifier typeId, DataPropertyClass propertyClass, object defaultValue, DataType valueType, DataPropertyAttributes attributes)
			{
				Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
				Utilities.Robustness.ValidateArgumentNotNull("valueType", valueType);
				ValidateState();
				// The type id is split into its Name and Description for the register; the id
				// object itself is not stored.
				registry.Register(typeId.Name, typeId.Description, propertyClass, defaultValue, valueType, attributes);
			}

			internal void Close()
			{
				registry = null;
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}
		}

		/// <summary>
		/// A class for registering a virtual column producer into the virtual column registry.
		/// </summary>
		[ApiVersion("2.2.0")]
		public sealed class VirtualColumnRegistrar
		{
			/// <summary>
			/// Null after Close; the private Register checks it for every path.
			/// </summary>
			private VirtualColumnRegistry registry;

			internal VirtualColumnRegistrar(VirtualColumnRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// Single point where every overload ends up, so the state check lives only here.
			/// </summary>
			private void Register(VirtualColumnProducerFactory factory)
			{
				ValidateState();
				registry.Register(factory);
			}

			/// <summary>
			/// Internal overload for non-custom producers and workers keyed by a plain
			/// TypeIdentifier.
			/// </summary>
			internal void Register<TColumnProducer, TVirtualWorker>(TypeIdentifier typeId, LicensedFunction requiredLicense)
				where TColumnProducer : VirtualColumnProducer, new()
				where TVirtualWorker : VirtualValueWorker<TColumnProducer>, new()
			{
				Register(new VirtualColumnProducerFactory<TColumnProducer, TVirtualWorker>(typeId, requiredLicense));
			}

            /// <summary>
            /// Registers with the AlwaysEnabled license, so this producer is not gated by any
            /// license function.
            /// </summary>
            [ApiVersion("2.2.0")]
			public void Register<TColumnProducer, TVirtualWorker>(CustomTypeIdentifier typeId)
				where TColumnProducer : CustomVirtualColumnProducer, new()
				where TVirtualWorker : CustomVirtualValueWorker<TColumnProducer>, new()
			{
				Register<TColumnProducer, TVirtualWorker>(typeId, Framework.License.License.Functions.AlwaysEnabled);
			}

			/// <summary>
			/// Wraps the custom producer and worker types in the private factory with the given
			/// license; no null check is made on the type id.
			/// </summary>
			[ApiVersion("2.2.0")]
			public void Register<TColumnProducer, TVirtualWorker>(CustomTypeIdentifier typeId, LicensedFunction requiredLicense)
				where TColumnProducer : CustomVirtualColumnProducer, new()
				where TVirtualWorker : CustomVirtualValueWorker<TColumnProducer>, new()
			{
				Register(new PrivateVirtualColumnProducerFactory<TColumnProducer, TVirtualWorker>(typeId, requiredLicense));
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}

            /// <summary>
            /// Exists only to expose the base factory constructor for custom producer and worker
            /// types.
            /// </summary>
            private sealed class PrivateVirtualColumnProducerFactory<TColumnProducer, TVirtualWorker> : VirtualColumnProducerFactory<TColumnProducer, TVirtualWorker>
                where TColumnProducer : CustomVirtualColumnProducer, new()
                where TVirtualWorker : CustomVirtualValueWorker<TColumnProducer>, new()
            {
                public PrivateVirtualColumnProducerFactory(CustomTypeIdentifier typeId, LicensedFunction requiredFunction)
                    : base(typeId, requiredFunction)
                {
                }
            }
		}

        /// <summary>
        /// A class for registering a value renderer into the value renderer registry.
        /// </summary>
        [ApiVersion("2.2.0")]
        public class ValueRendererRegistrar
        {
            /// <summary>
            /// Null after Close.
            /// </summary>
            private ValueRendererRegistry registry;

            internal ValueRendererRegistrar(ValueRendererRegistry registry)
            {
                this.registry = registry;
            }

            /// <summary>
            /// The factory is checked for a consistent caching setup before it reaches the
            /// registry.
            /// </summary>
            [ApiVersion("2.2.0")]
            public void Register(ValueRendererFactory factory)
            {
                Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
                ValidateState();

                // A factory that supports Create must have caching enabled; otherwise registration
                // fails with an invalid operation error.
                if (factory.SupportsCreate() && !factory.CachingBehavior.IsCachingEnabled)
                    throw Utilities.ExceptionHelper.InvalidOperation("When overriding SupportsCreateCore, caching must be enabled. This is done by overriding GetCachingBehaviorCore.");

                // Reached only when the factory does not support Create or has caching enabled.
                registry.Register(factory);
            }

            private void ValidateState()
            {
                if (registry == null)
                {
                    throw new InvalidOperationException("The registrar is not active.");
                }
            }

            internal void Close()
            {
                registry = null;
            }
        }

        /// <summary>
        /// Internal-use registrar; its only Register method is internal, so it is used from within
        /// this assembly.
        /// </summary>
        [EltenoInternal]
        public class InsightModuleRegistrar
        {
            private InsightModuleRegistry registry;

            internal InsightModuleRegistrar(InsightModuleRegistry registry)
            {
                this.registry = registry;
            }

            /// <summary>
            /// Registers an insight module creator; reached only when the host supplied an
            /// InsightModuleRegistry.
            /// </summary>
            [EltenoInternal]
            internal void Register(InsightModuleCreator creator)
            {
                // Checks the creator for null before the state check.
                Utilities.Robustness.ValidateArgumentNotNull("insightModule", creator);
                ValidateState();
                registry.Register(creator);
            }

            private void ValidateState()
            {
                if (registry == null)
                {
                    throw new InvalidOperationException("The registrar is not active.");
                }
            }

            internal void Close()
            {
                registry = null;
            }
        }

		/// <summary>
		/// A class for registering a help into the help registry.
		/// </summary>
		[ApiVersion("2.2.0")]
		public class HelpRegistrar
		{
			/// <summary>
			/// Null after Close.
			/// </summary>
			private HelpRegistry registry;

			internal HelpRegistrar(HelpRegistry registry)
			{
				this.registry = registry;
			}

			/// <summary>
			/// The menu text, resource name and topic id are passed to the help registry in that
			/// order, without null checks here.
			/// </summary>
			[ApiVersion("2.2.0")]
		    public void Register(string menuText, string resourceName, string topicId)
			{
				ValidateState();
				registry.Register(menuText, resourceName, topicId);
			}

			private void ValidateState()
			{
				if (registry == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}

			internal void Close()
			{
				registry = null;
			}
		}

		/// <summary>
		/// A class for registering a data function executor into the function executor registry.
		/// </summary>
		[ApiVersion("3.1.0")]
		public sealed class DataFunctionExecutorRegistrar
        {
            /// <summary>
            /// Null after Close.
            /// </summary>
            private FunctionExecutorRegistry registry;

            internal DataFunctionExecutorRegistrar(FunctionExecutorRegistry registry)
            {
                this.registry = registry;
            }

			/// <summary>
			/// Registers the executor with no definition model factory and with Public visibility.
			/// </summary>
			[ApiVersion("3.1.0")]
			public void Register(TypeIdentifier type, CustomDataFunctionExecutor functionExecutor)
            {
                Utilities.Robustness.ValidateArgumentNotNull("functionExecutor", functionExecutor);
                Utilities.Robustness.ValidateArgumentNotNull("type", type);
                ValidateState();
                // Null for the factory and an explicit Public visibility are what set this
                // overload apart.
                registry.Register(type, functionExecutor, null, TypeIdentifierVisibility.Public);
            }

			/// <summary>
			/// Internal-use overload that also requires a non-null definition model factory and
			/// leaves visibility to the registry.
			/// </summary>
			[EltenoInternal(Justification = "Elteno-internal data function API")]
            public void Register(TypeIdentifier type, CustomDataFunctionExecutor functionExecutor, FunctionDefinitionModelFactory factory)
            {
                Utilities.Robustness.ValidateArgumentNotNull("functionExecutor", functionExecutor);
                Utilities.Robustness.ValidateArgumentNotNull("type", type);
                Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
                ValidateState();
                // Calls the registry overload without a visibility argument.
                registry.Register(type, functionExecutor, factory);
            }

            /// <summary>
            /// Internal overload taking any IFunctionExecutor, not only CustomDataFunctionExecutor,
            /// with the same checks.
            /// </summary>
            internal void Register(TypeIdentifier type, IFunctionExecutor functionExecutor, FunctionDefinitionModelFactory factory)
	        {
                Utilities.Robustness.ValidateArgumentNotNull("functionExecutor", functionExecutor);
                Utilities.Robustness.ValidateArgumentNotNull("type", type);
                Utilities.Robustness.ValidateArgumentNotNull("factory", factory);
                ValidateState();
                registry.Register(type, functionExecutor, factory);
            }

            private void ValidateState()
            {
                if (registry == null)
                {
                    throw new InvalidOperationException("The registrar is not active.");
                }
            }

            internal void Close()
            {
                registry = null;
            }
        }

	    /// <summary>
	    /// Internal registrar that both adds a script engine and schedules its initialization.
	    /// </summary>
	    internal class ScriptEngineRegistrar
        {
            /// <summary>
            /// Cleared by Close and used as the active flag.
            /// </summary>
            private ScriptService scriptService;
            /// <summary>
            /// Kept after Close; only scriptService decides whether the registrar is active.
            /// </summary>
            private readonly InitializationService initializationService;

            /// <summary>
            /// Both services must be non-null at construction, so a missing service fails here
            /// before the hook runs.
            /// </summary>
            internal ScriptEngineRegistrar(ScriptService scriptService, InitializationService initializationService)
            {
                Utilities.Robustness.ValidateArgumentNotNull("scriptService", scriptService);
                Utilities.Robustness.ValidateArgumentNotNull("initializationService", initializationService);
                this.scriptService = scriptService;
                this.initializationService = initializationService;
            }

            /// <summary>
            /// The engine is registered with the script service first, then its initialization is
            /// queued.
            /// </summary>
            public void Register(IScriptEngine scriptEngine)
            {
                Utilities.Robustness.ValidateArgumentNotNull("scriptEngine", scriptEngine);
                ValidateState();
                scriptService.Register(scriptEngine);
                // Initialize is queued as a background initialization callback rather than run
                // here, so the engine is registered before it is initialized.
                initializationService.RegisterBackgroundInitializationCallback(scriptEngine.Initialize);
            }

            /// <summary>
            /// Checks only scriptService, the field Close clears.
            /// </summary>
            private void ValidateState()
            {
                if (scriptService == null)
                {
                    throw new InvalidOperationException("The registrar is not active.");
                }
            }

            /// <summary>
            /// Leaves initializationService set; ValidateState still rejects later calls because
            /// scriptService is null.
            /// </summary>
            internal void Close()
            {
                scriptService = null;
            }
        }

		/// <summary>
		/// Registers mappings from names in older persisted content to current assemblies, types,
		/// namespaces and fields.
		/// </summary>
		[ApiVersion("5.0.0")]
	    public class PersistenceManagerRegistrar
		{
			/// <summary>
			/// Null after Close; every Add method checks it first.
			/// </summary>
			private PersistenceManager persistenceManager;

			internal PersistenceManagerRegistrar(PersistenceManager persistenceManager)
			{
				this.persistenceManager = persistenceManager;
			}

			/// <summary>
			/// Each Add method forwards its arguments unchanged to the persistence manager method
			/// of the same name.
			/// </summary>
			[ApiVersion("5.0.0")]
			public void AddAssemblyBinding(string originalAssemblyName, System.Reflection.Assembly assembly)
			{
				ValidateState();
				persistenceManager.AddAssemblyBinding(originalAssemblyName, assembly);
			}

            /// <summary>
            /// The major and minor upper versions are passed through as given; how they bound the
            /// binding is up to the persistence manager.
            /// </summary>
            [ApiVersion("5.0.0")]
			public void AddTypeBinding(string originalAssemblyName, string originalTypeName, int majorUpperVersion, int minorUpperVersion, Type boundType)
			{
				ValidateState();
				persistenceManager.AddTypeBinding(originalAssemblyName, originalTypeName, majorUpperVersion, minorUpperVersion, boundType);
			}

            [ApiVersion("5.0.0")]
			public void AddNamespaceRename(string originalAssemblyName, string originalNamespaceName, System.Reflection.Assembly newAssembly, string newNamespaceName)
			{
				ValidateState();
				persistenceManager.AddNamespaceRename(originalAssemblyName, originalNamespaceName, newAssembly, newNamespaceName);
			}

            [ApiVersion("5.0.0")]
			public void AddFieldTypeBinding(Type definingType, string fieldName, Type fieldType)
			{
				ValidateState();
				persistenceManager.AddFieldTypeBinding(definingType, fieldName, fieldType);
			}

            [ApiVersion("5.0.0")]
			public void AddFieldRename(string originalAssemblyName, string originalTypeName, int majorUpperVersion, int minorUpperVersion, Type boundType, string originalFieldName, string newFieldName)
			{
				ValidateState();
				persistenceManager.AddFieldRename(originalAssemblyName, originalTypeName, majorUpperVersion, minorUpperVersion, boundType, originalFieldName, newFieldName);
			}

			/// <summary>
			/// Called by IAddIn.RegisterTypeBindings once the hook returns.
			/// </summary>
			internal void Close()
			{
				persistenceManager = null;
			}

			private void ValidateState()
			{
				if (persistenceManager == null)
				{
					throw new InvalidOperationException("The registrar is not active.");
				}
			}
		}
    }
}
