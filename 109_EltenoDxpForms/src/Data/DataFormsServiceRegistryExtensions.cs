/*
 * Connects the desktop Windows Forms implementations to the application's service registry and
 * view registry. Three instance methods add services to a ServiceRegistry: global authentication
 * settings, analysis services for data sources and adding data, and a per-user token
 * authentication service built from services that must already be registered. The static
 * UseGlobalServices then works through an IServiceProvider. It registers preference factories and
 * maps each prompt or settings model type to the Forms dialog, control or web view that displays
 * it. It needs a PreferenceRegistrationService and a ViewRegistry to be resolvable, so it has to
 * run after those are registered.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Calculations.DataRelationships;
using Elteno.Dxp.Application.Predictives;
using static Elteno.Dxp.Application.Tools.PythonTools;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Forms.Data.Import.Database;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Prompts;
using Elteno.Dxp.Forms.Data.OnDemand;
using Elteno.Dxp.Forms.Data.Predictives;
using Elteno.Dxp.Forms.Data.Tools;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web;
using Elteno.Dxp.Framework.Security;

namespace Elteno.Dxp.Forms.Data
{    
    /// <summary>
    /// ServiceRegistry extensions to register services for Desktop builds
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DataFormsServiceRegistryExtensions
    {
        /// <summary>
        /// Register services to run Desktop Global API
        /// </summary>
        public void RegisterGlobalServices(ServiceRegistry serviceRegistry)
        {
            // Regular API services
            serviceRegistry.RegisterService(typeof(IModelingViewHandler), new FormsModelingViewHandler());
            // The manager is created here and passed only to the token settings below; it is not
            // registered as a service of its own.
            var authenticationService = new OAuth2ClientCredentialsManager(null);
            // The explicit generic argument registers the desktop implementation under the
            // settings interface, so lookups by that interface resolve to it.
            serviceRegistry.Register<ITibcoCloudTokenSettings>(new DesktopTibcoCloudTokenSettings(authenticationService));
            // The `as` cast fixes the inferred generic type to IOAuth2Capabilities, so the object
            // is registered under the interface rather than under its concrete type.
            serviceRegistry.Register(new OAuth2DesktopCapabilities() as IOAuth2Capabilities);
        }

        /// <summary>
        /// Register services to run Desktop Analysis API
        /// </summary>
        public void RegisterAnalysisServices(ServiceRegistry serviceRegistry)
        {
            // No generic argument is given, so the service is registered under its inferred
            // concrete type.
            serviceRegistry.Register(new DataSourceFactoryService());
            // Registers the Forms subclass under the base AddDataController type, so callers
            // asking for the base get the desktop version; the controller is handed the registry
            // itself.
            serviceRegistry.Register<AddDataController>(new FormsAddDataController(serviceRegistry));
        }

        /// <summary>
        /// Builds one TokenAuthenticationService and registers it twice; CobrandingService and
        /// ConnectivityService are fetched with RequireService, so they must already be in the
        /// registry.
        /// </summary>
        public void RegisterUserServices(ServiceRegistry serviceRegistry)
        {
            // Default used when there is no cloud tenant registry or it is not connected: a
            // TenantUrl whose provider lambda returns null.
            TenantUrl subscriberUrl = new TenantUrl(() => null);
            var cloudTenantRegistry = serviceRegistry.GetService<CloudTenantRegistry>();
            // Both checks are needed: the registry may be missing entirely, and an unconnected
            // registry is treated the same as a missing one.
            if (cloudTenantRegistry != null && cloudTenantRegistry.IsConnected)
            {
                // Only in the connected case is the default replaced by the subscriber cloud URL
                // resolved from the tenant registry.
                subscriberUrl = KnownCloudTenants.SubscriberCloud(cloudTenantRegistry);
            }

            // The tenant URL chosen above reaches only the adapter token provider; the token store
            // is a new in-memory instance each time this method runs.
            var tokenAuthenticationService = new TokenAuthenticationService(
                serviceRegistry.RequireService<CobrandingService>(),
                serviceRegistry.RequireService<ConnectivityService>(),
                new InMemoryTokenStore(),
                new FormsAdapterTokenProvider(subscriberUrl),
                new AuthorizationServerTokenRefresher(),
                StandInTokenRefresher.TokenRefreshNotSupported());

            // Registered under its concrete type and, on the next line, under the interface, so
            // both lookups return the same instance and share its in-memory token store.
            serviceRegistry.Register(tokenAuthenticationService);
            serviceRegistry.Register<ITokenAuthenticationService>(tokenAuthenticationService);
        }

        /// <summary>
        /// Adds UI services for the global view registry, to run Analysis API using Desktop GUI
        /// </summary>
        public static void UseGlobalServices(IServiceProvider serviceProvider)
        {
            // The result is used without a null check, so the preference service must be
            // resolvable from the provider before this method is called.
            var preferenceRegistrationService = serviceProvider.GetService<PreferenceRegistrationService>();
            // Each preference type is registered through a simple factory keyed by that type; the
            // five registrations do not depend on one another.
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<TransformationsPreference>());
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<CreateDefaultModelFolderPreference>());
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<RecentlyUsedPivotNamingExpressionsSettings>());
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<UnpivotDefaultSettings>());
            preferenceRegistrationService.RegisterPreference(PreferenceFactory.CreateSimpleFactory<DataPropertiesVisibilityPreference>());

            // Each RegisterViewType call pairs a requested view base type, a model type and the
            // view class used for that model; for example, asking for a Form for
            // TransformationPromptModel<PivotTransformation> is matched by the next line to
            // PivotDialog.
            var viewRegistry = serviceProvider.GetService<ViewRegistry>();
            // TransformationPromptModel<T> is a separate closed type for each transformation, so
            // every transformation needs its own registration; a transformation left out here has
            // no Form mapped to it.
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<PivotTransformation>), typeof(Transformations.PivotDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<ExcludeColumnsTransformation>), typeof(ExcludeColumnsDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<AddCalculatedColumnTransformation>), typeof(AddCalculatedColumnDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<FilterRowsTransformation>), typeof(FilterRowsTransformationDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<ReplaceColumnTransformation>), typeof(ReplaceColumnTransformationDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<ChangeDataTypeTransformation>), typeof(ChangeDataTypeDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<ChangeNameTransformation>), typeof(ChangeNameDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<NormalizationTransformation>), typeof(NormalizationTransformationDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(MissingLibrarySourcePromptModel), typeof(MissingLibrarySourceDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(DatabaseDataSourceSettings), typeof(DatabaseImportDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(DataTableDataSourcePromptModel), typeof(DataTableDataSourceDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(FailedToOpenDataTableModel), typeof(FailedToOpenDataTableDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(DatabaseSqlStatement), typeof(DatabaseSqlStatementDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(DataSourceCredentials), typeof(DataSourceCredentialsDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(CredentialsPromptModel<InformationModelCredentialsKey, InformationModelCredentials>), typeof(InformationModelCredentialsDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TextDataSourceUIHelper), typeof(ImportText));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(RichExcel2PromptModelWrapper), typeof(Excel2ImportDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(SasFilePromptModel), typeof(SasFileImportDialog));
            // These models are registered against PromptControl rather than Form, so they match
            // only when a PromptControl view is requested.
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(LineSimilarityPromptModel), typeof(SimilarityDialog));
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(KMeansPromptModel), typeof(KMeansDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(MissingFile), typeof(MissingFileDialog));
            // The wrapper has no view of its own: the factory asks the same registry for a view of
            // its AdapterModel, and the next line does the same for Form requests, so the wrapper
            // shows whatever view is registered for the adapter model.
            viewRegistry.RegisterViewFactory<IFlyoutWebView, ConnectionDataSourceModelWrapper>(model => viewRegistry.CreateView<IFlyoutWebView>(model.AdapterModel));
            viewRegistry.RegisterViewFactory<System.Windows.Forms.Form, ConnectionDataSourceModelWrapper>(model => viewRegistry.CreateView<System.Windows.Forms.Form>(model.AdapterModel));
            // Two different prompt models, this one and the library open prompt on the next line,
            // are both shown by the same LibraryOpenDialog.
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(InformationLinkPromptModel), typeof(LibraryOpenDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(Forms.Application.Library.LibraryOpenSave.LibraryOpenDialogPromptModel), typeof(LibraryOpenDialog));
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(DataRelationshipsCalculationSettings), typeof(DataRelationshipsDialog));
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(PredictiveModelingToolPromptModel), typeof(PredictiveModelingDialog));
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(ImportModelDialogModel), typeof(ImportModelDialog));
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(EvaluateAnalyticModelPromptModel), typeof(EvaluateAnalyticModelDialog));
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(InsertPredictedColumnPromptModel), typeof(InsertPredictedColumnDialog));
            // A sequential prompt model is shown as a wizard Form; its individual steps are
            // resolved through their own registrations.
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(SequentialPromptModel), typeof(PromptWizard));
            // Prompt devices map to plain Control views, so they can be placed inside another form
            // rather than opened as top-level windows.
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Control), typeof(ValuesFilterPromptDevice), typeof(ValuesFilterPromptDeviceControl));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Control), typeof(RangeFilterPromptDevice), typeof(RangeFilterPromptDeviceControl));
            // Multi-select and single-select filter devices share one list-box control class.
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Control), typeof(MultiSelectFilterPromptDevice), typeof(ListBoxFilterPromptDeviceControl));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Control), typeof(SingleSelectFilterPromptDevice), typeof(ListBoxFilterPromptDeviceControl));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Control), typeof(ValuesPromptDevice), typeof(ValuesPromptDeviceControl));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Control), typeof(SingleValuePromptDevice), typeof(SingleValuePromptDeviceControl));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<UnpivotTransformation>), typeof(UnpivotTransformationDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(TransformationPromptModel<DataFunctionTransformation>), typeof(DataFunctionTransformationPromptDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(MatchingModel), typeof(MatchColumnsDialog));
            viewRegistry.RegisterViewType(typeof(PromptControl), typeof(ConfigurationParameterValuePromptModel), typeof(ConfigurationParameterValueControl));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(EditDataOnDemandPromptModel), typeof(EditOnDemandSettingsDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(DataFunction), typeof(ExecuteFunctionParametersDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(DataFunctionExecutorCredentialsPromptModel), typeof(DataFunctionCredentialsPromptDialog));
            // Function definition models map to BaseRegisterFunctionControl views; R and Python
            // get dedicated controls, while the S-Plus, R, SNext, SAS and MATLAB script models all
            // reuse SPlusRegisterScriptFunctionControl.
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(SPlusFunctionDefinitionModel), typeof(SPlusRegisterFunctionControl));
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(SPlusScriptFunctionDefinitionModel), typeof(SPlusRegisterScriptFunctionControl));
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(RFunctionDefinitionModel), typeof(RRegisterFunctionControl));
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(RScriptFunctionDefinitionModel), typeof(SPlusRegisterScriptFunctionControl));
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(SNextScriptFunctionDefinitionModel), typeof(SPlusRegisterScriptFunctionControl));
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(SasScriptFunctionDefinitionModel), typeof(SPlusRegisterScriptFunctionControl));
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(MatlabScriptFunctionDefinitionModel), typeof(SPlusRegisterScriptFunctionControl));
            viewRegistry.RegisterViewType(typeof(BaseRegisterFunctionControl), typeof(PythonScriptFunctionDefinitionModel), typeof(PythonRegisterScriptFunctionControl));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(BasicCredentialsPromptModel), typeof(DataAdapterPasswordPromptDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(GenericTableSelectionViewModel), typeof(TableSelectionDialog));
            // The view is built by the IModelingViewHandler resolved from the model's
            // ExecutionContext at creation time, not from this provider; the `as` cast gives null
            // if the handler returns something that is not an IFlyoutWebView.
            viewRegistry.RegisterViewFactory<IFlyoutWebView, VirtualJoinViewsModel>(model => model.ExecutionContext.GetService<IModelingViewHandler>().CreateView(model) as IFlyoutWebView);
            // Same handler path for Form requests; the cast gives null when the handler's view is
            // not a Form.
            viewRegistry.RegisterViewFactory<System.Windows.Forms.Form, VirtualJoinViewsModel>(model => model.ExecutionContext.GetService<IModelingViewHandler>().CreateView(model) as System.Windows.Forms.Form);
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(EditTransformationsModel), typeof(EditTransformationsDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(SelectSingleVirtualJoinView), typeof(SelectVirtualJoinViewDialog));
            viewRegistry.RegisterViewType(typeof(System.Windows.Forms.Form), typeof(PythonToolsPromptModel), typeof(PythonToolsDialog));
            // This data function input prompt is mapped to a flyout web view type, so it is found
            // when an IFlyoutWebView is requested, not a Form.
            viewRegistry.RegisterViewType(typeof(IFlyoutWebView), typeof(DataFunctionInputPromptModel), typeof(FormsDataFunctionInputWebView));
        }
    }
}
