/*
 * Wires the visualization layer into a layered service setup, one lifecycle stage at a time. Most
 * overrides call the base implementation first and then add their own services for the global,
 * user, analysis or analysis view stage. Each Register method creates instances and puts them in a
 * registry. Its matching Use method looks the same instances up by type and fills them with
 * factories, tools, preferences and renderers, so every Use step depends on its Register step
 * having run first. The client type given to the constructor is the only state the methods share,
 * and it decides whether the web socket server, the mod content service and the desktop PDF export
 * tool are added.
 */
using System;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Subclass of ServiceFactory built on top of a nested factory. Its lifecycle overrides add to
    /// what the base class does rather than replace it, except RegisterTypeBindings, which does not
    /// call base.
    /// </summary>
    internal sealed class VisualsServiceFactory : ServiceFactory
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards. It is compared against in
        /// RegisterGlobalServices, UseGlobalServices and RegisterFrameworkSpecificTools. It is also
        /// passed to the bookmark synchronization service, the script service, the heuristics
        /// settings and InstalledMods.
        /// </summary>
        readonly Internal.Utilities.ClientType currentClientType;

        /// <summary>
        /// The nested factory is handed to the base constructor unchanged; this class itself keeps
        /// only the client type.
        /// </summary>
        public VisualsServiceFactory(ServiceFactory nestedServiceFactory, Internal.Utilities.ClientType currentClientType)
            : base(nestedServiceFactory)
        {
            this.currentClientType = currentClientType;
        }

        /// <summary>
        /// Creates the global services. The services built here are fetched again by type in
        /// UseGlobalServices, RegisterUserServices and the analysis stages, so removing a
        /// registration breaks those later lookups rather than this method.
        /// </summary>
        public override void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
        {
            // Runs before anything else so that services added by the base implementation are
            // already in the registry when the lookups below need them.
            base.RegisterGlobalServices(serviceRegistry);

            // ConnectivityService is not created in this method; it is required from the registry,
            // so it has to be registered before this point, for example by the base call.
            ConnectivityService connectivityService = serviceRegistry.RequireService<ConnectivityService>();
            // The bookmark synchronization service is built from the client type and the
            // connectivity service required just above.
            serviceRegistry.Register(new AnalyticItems.BookmarkSynchronizationService(currentClientType, connectivityService));
            
            // UseGlobalServices later fetches this same instance with GetService<ToolRegistry> and
            // adds the general and framework-specific tools to it.
            var toolRegistry = new ToolRegistry();
            serviceRegistry.Register(toolRegistry);

            // The entries for the visual, panel, filter, bookmark component, calculation, fitting
            // model, value renderer and HTML text area control registries created here are all
            // added later, in UseGlobalServices.
            serviceRegistry.Register(new Extension.VisualRegistry());

            serviceRegistry.Register(new Extension.PanelRegistry());

            serviceRegistry.Register(new Filters.FilterRegistry());

            serviceRegistry.Register(new Bookmarks.BookmarkComponentRegistry());

            serviceRegistry.Register(new Visuals.Components.RenderManager());

            serviceRegistry.Register(new Calculations.CalculationRegistry());

            serviceRegistry.Register(new ApplicationEventHandlerRegistry());

            serviceRegistry.Register(new Extension.FittingModelRegistry());

            serviceRegistry.Register(new Extension.ValueRendererRegistry());

            serviceRegistry.Register(new Extension.HelpRegistry());

            serviceRegistry.Register(new HtmlTextAreaControls.HtmlTextAreaControlRegistry());

            // ScriptTrustService is looked up at this moment, so only a registration made before
            // this line is seen by the script service. The client type is passed in as well.
            Scripting.ScriptService scriptingService = new Scripting.ScriptService(serviceRegistry.GetService<Framework.ScriptTrust.ScriptTrustService>(), currentClientType);
            serviceRegistry.Register(scriptingService);

            // Map-related global services follow. DefaultMapServiceUriService is created here
            // without arguments and receives its PreferenceManager only in UseAnalysisServices.
            serviceRegistry.Register(new Visuals.ValueRenderers.ImageFromUrlService());

            serviceRegistry.Register(new Visuals.MapComponents.Rendering.MapLayerDescriptionCacheService());

            serviceRegistry.Register(new Visuals.MapComponents.Rendering.DefaultMapServiceUriService());

            serviceRegistry.Register(new Visuals.MapComponents.Util.MapProjectionServiceJsonRest());

            // WebViewRegistry, WebViewResources and UploadFileManager are kept in locals because
            // the WebServer below is built from these same instances. RegisterAnalysisViewServices
            // later requires the WebViewRegistry again by type and wraps it.
            WebView.WebViewRegistry webViewRegistry = new WebView.WebViewRegistry();
            serviceRegistry.Register(webViewRegistry);
            
            WebView.WebViewResources webViewResources = new WebView.WebViewResources();
            serviceRegistry.Register(webViewResources);

            var uploadFileManager = new Internal.UploadFileManager();
            serviceRegistry.Register(uploadFileManager);
            // ModContentService is registered further down, so it is not passed to the web server
            // here. It reaches the server through Initialize in UseGlobalServices.
            serviceRegistry.Register(new WebView.WebServer(webViewRegistry, webViewResources, serviceRegistry.GetService<ModulesService>(), uploadFileManager));
            // The web socket server exists only for the EltenoNetPacked client type. Code that
            // looks it up on other client types must expect it to be absent.
            if (currentClientType == Internal.Utilities.ClientType.EltenoNetPacked)
            {
                serviceRegistry.Register(new WebView.WebSocketServer());
            }

            // Registered for every client type, with the client type passed to its constructor.
            serviceRegistry.Register(new Visuals.VisualizationHeuristicsSettings(currentClientType));

            serviceRegistry.Register(new UserPreferences.ExpressionSettings());

            // The cache is global, but the mod services built on it, LibraryMods and
            // InstalledMods, are created per user in RegisterUserServices, where this instance is
            // required again by type.
            serviceRegistry.Register(new Mods.ModDefinitionCache());

            // Mod content is served only on EltenoNetPacked and EltenoDesktop. The web server
            // initialization in UseGlobalServices depends on this condition.
            if (currentClientType == Internal.Utilities.ClientType.EltenoNetPacked || currentClientType == Internal.Utilities.ClientType.EltenoDesktop)
            {
                serviceRegistry.Register(new Mods.ModContentService());
            }

            // Registered for every client type, unlike the two conditional services above.
            serviceRegistry.Register(new Cef.CefRuntimeService());
        }

        /// <summary>
        /// Fills the global registries created in RegisterGlobalServices. Every GetService call
        /// here expects an instance registered there or by the base class, so this method has to
        /// run after RegisterGlobalServices. Base is called first for the same reason.
        /// </summary>
        public override void UseGlobalServices(GlobalServiceRegistry serviceProvider)
        {
            base.UseGlobalServices(serviceProvider);

            // ModContentService is registered only for the EltenoNetPacked and EltenoDesktop
            // client types; on the others the web server serves no mod content. Keep this
            // condition in step with the one in RegisterGlobalServices.
            if (currentClientType == Internal.Utilities.ClientType.EltenoNetPacked || currentClientType == Internal.Utilities.ClientType.EltenoDesktop)
            {
                // For these client types the already-constructed web server receives its
                // ModContentService through Initialize. For all other client types Initialize is
                // not called at all.
                serviceProvider.GetService<WebView.WebServer>().Initialize(serviceProvider.GetService<Mods.ModContentService>());
            }

            // Eight panel factories are added, each as a new instance, for every client type.
            var panelRegistry = serviceProvider.GetService<Extension.PanelRegistry>();
            panelRegistry.Register(new Filters.FilterPanelFactory());
            panelRegistry.Register(new DetailsOnDemandPanelFactory());
            panelRegistry.Register(new TagPanelFactory());
            panelRegistry.Register(new Portfolio.PortfolioPanel.PortfolioPanelFactory());
            panelRegistry.Register(new AnalysisBookmarkPanelFactory());
            panelRegistry.Register(new Collaboration.WebPagePanelFactory());
            panelRegistry.Register(new DataPanelFactory());
            panelRegistry.Register(new Predictives.AnalyticModelsPanelFactory());

            // The general tools are added for every client type. RegisterFrameworkSpecificTools
            // then appends the desktop-only export tool, so that tool always comes after these in
            // registration order.
            var toolRegistry = serviceProvider.GetService<ToolRegistry>();
            toolRegistry.Register(new Calculations.LineSimilarityLineChartTool());
            toolRegistry.Register(new Calculations.LineSimilarityDocumentTool());
            toolRegistry.Register(new Calculations.KMeansLineChartTool());
            toolRegistry.Register(new Calculations.KMeansDocumentTool());
            toolRegistry.Register(new Calculations.DataRelationships.DataRelationshipsTool());
            toolRegistry.Register(new Visuals.HeatMapComponents.ClusterFromTableTool());
            toolRegistry.Register(new Predictives.PredictiveRegressionModelingTool());
            toolRegistry.Register(new Predictives.PredictiveClassificationModelingTool());
            toolRegistry.Register(new Visuals.FittingModels.HoltWintersTool());
            toolRegistry.Register(new Tools.PythonTools());
            RegisterFrameworkSpecificTools(toolRegistry);

            // Four bookmark component factories, covering the active page, the active visual, the
            // filter settings and the marked records.
            var bookmarkComponentRegistry = serviceProvider.GetService<Bookmarks.BookmarkComponentRegistry>();
            bookmarkComponentRegistry.Register(new Bookmarks.ActivePageBookmarkComponentFactory());
            bookmarkComponentRegistry.Register(new Bookmarks.ActiveVisualBookmarkComponentFactory());
            bookmarkComponentRegistry.Register(new Bookmarks.FilterSettingsBookmarkComponentFactory());
            bookmarkComponentRegistry.Register(new Bookmarks.MarkedRecordsBookmarkComponentFactory());
            
            // Each InternalPlotFactory receives a type identifier, a lambda returning a resource
            // string, a null, the licensed feature it is tied to, and either a default-title
            // lambda or null. The lambdas are only stored here. The preference lookups through
            // AnalysisServices happen when a lambda is invoked, after the preference types it
            // reads have been registered further down in this method.
            var visualRegistry = serviceProvider.GetService<Extension.VisualRegistry>();
            // Worked case: for a Table, the last lambda reads TablePreferences.DefaultTitle from
            // the PreferenceManager each time it is invoked. A changed preference is therefore
            // seen without registering the factory again.
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.TablePlot>(Visuals.VisualTypeIdentifiers.Table, () => Properties.Resources.Table, null, Framework.Licenses.LicensedFeatures.CreateTable, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.TablePreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.CrossTablePlot>(Visuals.VisualTypeIdentifiers.CrossTable, () => Properties.Resources.CrossTableDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateCrossTable, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.CrossTablePreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<GraphicalTable>(Visuals.VisualTypeIdentifiers.GraphicalTable, () => Properties.Resources.GraphicalTableDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateGraphicalTable, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.GraphicalTablePreferences>().DefaultTitle));
            // The four miniature visualizations pass null as the default-title lambda and share
            // the CreateGraphicalTable feature. Their identifiers are reused below by the HTML
            // text area control factories and the web view mappings, so all three places have to
            // stay consistent.
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<SparklineMiniatureVisualization>(Visuals.VisualTypeIdentifiers.SparklineMiniatureVisualization, () => Properties.Resources.SparklinesDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateGraphicalTable, null));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<CalculatedValueMiniatureVisualization>(Visuals.VisualTypeIdentifiers.CalculatedValueMiniatureVisualization, () => Properties.Resources.CalculatedValueDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateGraphicalTable, null));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<IconMiniatureVisualization>(Visuals.VisualTypeIdentifiers.IconMiniatureVisualization, () => Properties.Resources.IconDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateGraphicalTable, null));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<BulletGraphMiniatureVisualization>(Visuals.VisualTypeIdentifiers.BulletGraphMiniatureVisualization, () => Properties.Resources.BulletGraphDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateGraphicalTable, null));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.BarChart>(Visuals.VisualTypeIdentifiers.BarChart, () => Properties.Resources.BarChartDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateBarChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.BarChartPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.WaterfallChart>(Visuals.VisualTypeIdentifiers.WaterfallChart, () => Properties.Resources.WaterfallChartDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateWaterfallChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.WaterfallChartPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.LineChart>(Visuals.VisualTypeIdentifiers.LineChart, () => Properties.Resources.LineChartDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateLineChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.LineChartPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.CombinationChart>(Visuals.VisualTypeIdentifiers.CombinationChart, () => Properties.Resources.CombinationChartDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateCombinationChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.CombinationChartPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.PieChart>(Visuals.VisualTypeIdentifiers.PieChart, () => Properties.Resources.PieChartDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreatePieChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.PieChartPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.ScatterPlot>(Visuals.VisualTypeIdentifiers.ScatterPlot, () => Properties.Resources.ScatterPlotDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateScatterPlot, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.ScatterPlotPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.ScatterPlot3D>(Visuals.VisualTypeIdentifiers.ScatterPlot3D, () => Properties.Resources.ScatterPlot3dDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateScatterPlot3d, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.ScatterPlot3DPreferences>().DefaultTitle));
            // The two map chart types share MapChartPreferences and MapPlotDefaultTitle and are
            // told apart only by the MapChart and MapChart2 identifiers. The two layer
            // visualizations that follow use the same feature but have no default-title lambda.
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.MapChart>(Visuals.VisualTypeIdentifiers.MapChart, () => Properties.Resources.MapPlotDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateMapChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.MapChartPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.Maps.MapChart>(Visuals.VisualTypeIdentifiers.MapChart2, () => Properties.Resources.MapPlotDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateMapChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.MapChartPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.Maps.MarkerLayerVisualization>(Visuals.VisualTypeIdentifiers.WebMarkerLayerVisualization, () => Properties.Resources.MapPlotDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateMapChart, null));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.Maps.FeatureLayerVisualization>(Visuals.VisualTypeIdentifiers.WebFeatureLayerVisualization, () => Properties.Resources.MapPlotDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateMapChart, null));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.Treemap>(Visuals.VisualTypeIdentifiers.Treemap, () => Properties.Resources.TreemapDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateTreemap, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.TreemapPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.HeatMap>(Visuals.VisualTypeIdentifiers.HeatMap, () => Properties.Resources.HeatMapDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateHeatMap, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.HeatMapPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.KpiChart>(Visuals.VisualTypeIdentifiers.KpiChart, () => Properties.Resources.KpiChartDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateKpiChart, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.KpiChartPreferences>().DefaultTitle));
            // Returns a fixed title string instead of reading a preference, and shares the
            // CreateKpiChart feature with KpiChart.
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.KpiVisualization>(Visuals.VisualTypeIdentifiers.KpiVisualization, () => Properties.Resources.KpiVisualizationDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateKpiChart, () => "${AutoTitle}"));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.ParallelCoordinatePlot>(Visuals.VisualTypeIdentifiers.ParallelCoordinatePlot, () => Properties.Resources.ParallelCoordinatePlotDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateParallelPlot, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.ParallelCoordinatePlotPreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.SummaryTable>(Visuals.VisualTypeIdentifiers.SummaryTable, () => Properties.Resources.SummaryTableDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateSummaryTable, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.SummaryTablePreferences>().DefaultTitle));
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Visuals.BoxPlot>(Visuals.VisualTypeIdentifiers.BoxPlot, () => Properties.Resources.BoxPlotDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateBoxPlot, () => AnalysisServices.GetService<Framework.Preferences.PreferenceManager>().GetPreference<UserPreferences.BoxPlotPreferences>().DefaultTitle));
            // InternalVisualFactory takes one argument fewer than InternalPlotFactory, because it
            // has no default-title lambda. The two predictive areas below are tied to
            // PredictiveModeling instead of a create feature.
            visualRegistry.RegisterInternal(new Visuals.InternalVisualFactory<Visuals.TextArea>(Visuals.VisualTypeIdentifiers.TextArea, () => Properties.Resources.TextBoxDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateTextArea));
            visualRegistry.RegisterInternal(new Visuals.InternalVisualFactory<Predictives.PredictiveModelSummaryArea>(Visuals.VisualTypeIdentifiers.PredictiveModelSummaryArea, () => Properties.Resources.TextBoxDefaultTitle, null, Framework.Licenses.LicensedFeatures.PredictiveModeling));
            visualRegistry.RegisterInternal(new Visuals.InternalVisualFactory<Predictives.DiagnosticVisualizationsListArea>(Visuals.VisualTypeIdentifiers.DiagnosticVisualizationsListArea, () => Properties.Resources.TextBoxDefaultTitle, null, Framework.Licenses.LicensedFeatures.PredictiveModeling));
            visualRegistry.RegisterInternal(new Visuals.InternalVisualFactory<Visuals.HtmlTextArea>(Visuals.VisualTypeIdentifiers.HtmlTextArea, () => Properties.Resources.TextBoxDefaultTitle, null, Framework.Licenses.LicensedFeatures.CreateTextArea));
            visualRegistry.RegisterInternal(new Visuals.InternalVisualFactory<Visuals.DetailsOnDemandTablePlot>(Visuals.VisualTypeIdentifiers.DetailsOnDemandTable, () => Properties.Resources.DetailsOnDemandDefaultTitle, null, Framework.License.License.Functions.AlwaysDisabled));
            visualRegistry.RegisterInternal(new Visuals.InternalVisualFactory<Visuals.Tables.DataOverviewTablePlot>(Visuals.VisualTypeIdentifiers.DataOverviewTable, () => Visuals.VisualTypeIdentifiers.DataOverviewTable.DisplayName, null, Framework.License.License.Functions.AlwaysDisabled));
            visualRegistry.RegisterInternal(new Visuals.InternalVisualFactory<Visuals.VisualStandIn>(Visuals.VisualTypeIdentifiers.VisualStandIn, () => Visuals.VisualTypeIdentifiers.VisualStandIn.DisplayName, null, Framework.License.License.Functions.AlwaysEnabled));
            // Tied to the CreateBarChart feature, and uses the same fixed title string as
            // KpiVisualization. Its lambdas never touch preferences.
            visualRegistry.RegisterInternal(new Visuals.InternalPlotFactory<Mods.ModVisualization>(Visuals.VisualTypeIdentifiers.Mod, () => "Mod", null, Framework.Licenses.LicensedFeatures.CreateBarChart, () => "${AutoTitle}"));

            // Seven filter add-ins, added through RegisterFilter rather than Register.
            var filterRegistry = serviceProvider.GetService<Filters.FilterRegistry>();
            filterRegistry.RegisterFilter(new Filters.RangeFilterAddIn());
            filterRegistry.RegisterFilter(new Filters.ItemFilterAddIn());
            filterRegistry.RegisterFilter(new Filters.CheckBoxFilterAddIn());
            filterRegistry.RegisterFilter(new Filters.RadioButtonFilterAddIn());
            filterRegistry.RegisterFilter(new Filters.HierarchyFilterAddIn());
            filterRegistry.RegisterFilter(new Filters.TextFilterAddIn());
            filterRegistry.RegisterFilter(new Filters.ListBoxFilterAddIn());

            // Every preference type read by a default-title lambda above is registered in this
            // list, for example TablePreferences for the Table factory. A new visual with such a
            // lambda needs its preference type added here as well.
            var prefRegistrationService = serviceProvider.GetService<Framework.Preferences.PreferenceRegistrationService>();
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.TablePreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.CrossTablePreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.BarChartPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.WaterfallChartPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.LineChartPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.ParallelCoordinatePlotPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.PieChartPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.ScatterPlotPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.ScatterPlot3DPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.MapChartPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.BoxPlotPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.SummaryTablePreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.TreemapPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.HeatMapPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.CombinationChartPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.GraphicalTablePreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.KpiChartPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<ApplicationPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<WebPlayerCustomizationPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<PptPreferences>());
            // VisualizationPreferences is the only entry in this list registered through its own
            // factory class instead of CreateSimpleFactory. UseUserServices later reads it and
            // synchronizes it with the default color schemes.
            prefRegistrationService.RegisterPreference(new UserPreferences.VisualizationPreferencesFactory());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<Filters.ListBoxFilterSizeSettings>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<SearchCommands.MostRecentlyUsedCommands>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.IntegerFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.RealFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.CurrencyFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.DateTimeFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.LongIntegerFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.SingleRealFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.TimeSpanFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.BooleanFormattingPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.ShortFormattingSymbolSchemePreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.TextAreaPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.DataTablePropertiesPreference>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.ExpressionPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<Data.DataFunctions.DataFunctionPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.ColorSchemePreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.PdfPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.BookmarkPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.DataPanelPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.FilterPanelPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<Mods.ModPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.ContentBrowserPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<Actions.ActionsPreferences>());
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserPreferences.VisualizationPropertiesPanelPreferences>());

            // Each calculation factory pairs a calculation type with its identifier from
            // CalculationTypeIdentifiers. Tools for data relationships, k-means and line
            // similarity were added to the tool registry above. DataRelationshipsPreferences is
            // registered here, next to its calculation, rather than in the list above.
            var calculationRegistry = serviceProvider.GetService<Calculations.CalculationRegistry>();
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<Calculations.DataRelationships.DataRelationshipsPreferences>());
            calculationRegistry.Register(new Calculations.CalculationFactory<Calculations.DataRelationships.DataRelationshipsCalculation>(Calculations.CalculationTypeIdentifiers.DataRelationships));
            calculationRegistry.Register(new Calculations.CalculationFactory<Calculations.KMeansCalculation>(Calculations.CalculationTypeIdentifiers.KMeansClustering));
            calculationRegistry.Register(new Calculations.CalculationFactory<Calculations.LineSimilarityCalculation>(Calculations.CalculationTypeIdentifiers.LineSimilarity));

            // Thirteen fitting model factories are registered. HoltWinters appears both here and
            // as a tool in the tool registry.
            var fittingModelRegistry = serviceProvider.GetService<Extension.FittingModelRegistry>();
            fittingModelRegistry.Register(new Visuals.FittingModels.ReferenceLineFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.ReferenceLineFromTableFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.ReferenceCurveFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.ReferenceCurveFromTableFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.ColumnValuesLineFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.StraightLineFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.PolynomialFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.LogisticRegressionFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.PowerFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.LogarithmicFittingModelFactory());
            fittingModelRegistry.Register(new Extension.ExponentialFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.GaussianFittingModelFactory());
            fittingModelRegistry.Register(new Visuals.FittingModels.HoltWintersFittingModelFactory());

            // LibraryUserSettings is registered through the same preference service as the lists
            // above, after all the registry entries.
            prefRegistrationService.RegisterPreference(Framework.Preferences.PreferenceFactory.CreateSimpleFactory<UserSettings.LibraryUserSettings>());

            // Five value renderer factories, including one for images loaded from a URL, alongside
            // the ImageFromUrlService registered in RegisterGlobalServices.
            var valueRendererRegistry = serviceProvider.GetService<Extension.ValueRendererRegistry>();
            valueRendererRegistry.Register(new Visuals.ValueRenderers.BitmapValueRendererFactory());
            valueRendererRegistry.Register(new Visuals.ValueRenderers.LinkValueRendererFactory());
            valueRendererRegistry.Register(new Visuals.ValueRenderers.DefaultValueRendererFactory());
            valueRendererRegistry.Register(new Visuals.ValueRenderers.GeometryRendererFactory());
            valueRendererRegistry.Register(new Visuals.ValueRenderers.ImageFromUrlRendererFactory());

            // Fetched once and used twice. ModFileReader is added as a document file reader, and
            // the same manager is passed along with each map data source factory below.
            Framework.Persistence.PersistenceManager persistenceManager = serviceProvider.GetService<Framework.Persistence.PersistenceManager>();
            persistenceManager.RegisterDocumentFileReader(new Mods.ModFileReader());

            var dataSourceRegistry = serviceProvider.GetService<Data.Import.GlobalDataSourceRegistry>();
            dataSourceRegistry.Register(new Visuals.MapComponents.ShapeFileDataSourceFactory(), persistenceManager);
            dataSourceRegistry.Register(new Visuals.MapComponents.GeoJson.GeoJsonFileDataSourceFactory(), persistenceManager);

            // Seven methods from the map components go into the global method registry: six WKB
            // envelope functions and a great circle distance method.
            var globalMethodRegistry = serviceProvider.GetService<Data.Computations.GlobalMethodRegistry>();
            globalMethodRegistry.Register(new Visuals.MapComponents.Geometries.WKBEnvelopeXMin());
            globalMethodRegistry.Register(new Visuals.MapComponents.Geometries.WKBEnvelopeXMax());
            globalMethodRegistry.Register(new Visuals.MapComponents.Geometries.WKBEnvelopeYMin());
            globalMethodRegistry.Register(new Visuals.MapComponents.Geometries.WKBEnvelopeYMax());
            globalMethodRegistry.Register(new Visuals.MapComponents.Geometries.WKBEnvelopeXCenter());
            globalMethodRegistry.Register(new Visuals.MapComponents.Geometries.WKBEnvelopeYCenter());
            globalMethodRegistry.Register(new Visuals.MapComponents.GreatCircleDistanceMethod());

            // PropertyControlFactory is reused for seven control identifiers, with one instance
            // per identifier. The four miniature control factories after it each pair a control
            // identifier with the visual type identifier registered above.
            var htmlTextAreaControlRegistry = serviceProvider.GetService<HtmlTextAreaControls.HtmlTextAreaControlRegistry>();
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.PropertyControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.Label));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.PropertyControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.TextBox));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.PropertyControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.MultiLineTextBox));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.PropertyControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.DropDown));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.PropertyControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.ListBox));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.PropertyControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.MultiSelectListBox));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.PropertyControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.Slider));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.ActionControlFactory());
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.FilterControlFactory());
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.MiniatureVisualizationControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.SparklineControl, Visuals.VisualTypeIdentifiers.SparklineMiniatureVisualization));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.MiniatureVisualizationControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.CalculatedValueControl, Visuals.VisualTypeIdentifiers.CalculatedValueMiniatureVisualization));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.MiniatureVisualizationControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.IconControl, Visuals.VisualTypeIdentifiers.IconMiniatureVisualization));
            htmlTextAreaControlRegistry.Register(new HtmlTextAreaControls.MiniatureVisualizationControlFactory(HtmlTextAreaControls.HtmlTextAreaControlTypeIdentifiers.BulletGraphControl, Visuals.VisualTypeIdentifiers.BulletGraphMiniatureVisualization));

            // Each of the four miniature visualization types is mapped to
            // MiniatureVisualizationWebView for the IDocumentNodeWebView view kind, so they all
            // share one web view class.
            var viewRegistry = serviceProvider.GetService<ViewRegistry>();
            viewRegistry.RegisterViewType(typeof(WebView.IDocumentNodeWebView), typeof(SparklineMiniatureVisualization), typeof(WebView.Plots.MiniatureVisualizationWebView));
            viewRegistry.RegisterViewType(typeof(WebView.IDocumentNodeWebView), typeof(CalculatedValueMiniatureVisualization), typeof(WebView.Plots.MiniatureVisualizationWebView));
            viewRegistry.RegisterViewType(typeof(WebView.IDocumentNodeWebView), typeof(IconMiniatureVisualization), typeof(WebView.Plots.MiniatureVisualizationWebView));
            viewRegistry.RegisterViewType(typeof(WebView.IDocumentNodeWebView), typeof(BulletGraphMiniatureVisualization), typeof(WebView.Plots.MiniatureVisualizationWebView));
            // The lambda builds a new CefHtmlRenderer for each Uri it is called with. Registering
            // it creates no renderer.
            viewRegistry.RegisterViewFactory<WebView.IHtmlRenderer, Uri>(uri => new Cef.CefHtmlRenderer(uri));
        }

        /// <summary>
        /// Registers user services.
        /// </summary>
        public override void RegisterUserServices(UserServiceRegistry serviceRegistry)
        {
            // The three RequireService calls below need their services to be present already,
            // either from the base call or from an earlier stage. ModDefinitionCache comes from
            // RegisterGlobalServices.
            base.RegisterUserServices(serviceRegistry);

            var libraryManager = serviceRegistry.RequireService<Framework.Library.InternalLibraryManager>();
            var preferenceManager = serviceRegistry.RequireService<Framework.Preferences.InternalPreferenceManager>();
            var modDefinitionCache = serviceRegistry.RequireService<Mods.ModDefinitionCache>();

            // Built here from the library and preference managers, but started only later, in
            // UseAnalysisServices.
            serviceRegistry.Register(new Visuals.MapComponents.Geocoding.GeocodingLibraryEntryCacheService(libraryManager, preferenceManager));

            // The variable's static type is ILibraryMods, and that is the type the Register call
            // receives the instance as.
            Mods.ILibraryMods libraryMods = new Mods.LibraryMods(libraryManager, modDefinitionCache);
            serviceRegistry.Register(libraryMods);

            // InstalledMods combines the client type, the global ModDefinitionCache and a
            // preference wrapper built over the per-user preference manager.
            var installedModsPreference = new Mods.InstalledModsPreference(preferenceManager);
            serviceRegistry.Register(new Mods.InstalledMods(currentClientType, modDefinitionCache, installedModsPreference));

            serviceRegistry.Register(new ToolbarShortcutsService());

            // The same PortfolioService instance is registered twice, once under its concrete type
            // and once as IPortfolioService, so both registrations refer to one object.
            var portfolioService = new Portfolio.PortfolioService();
            serviceRegistry.Register(portfolioService);
            serviceRegistry.Register<Portfolio.IPortfolioService>(portfolioService);
        }

        /// <summary>  
        /// Initiates user services.  
        /// </summary> 
        public override void UseUserServices(UserServiceRegistry serviceProvider)
        {
            // Adds the built-in categorical and continuous color schemes as application defaults
            // and then synchronizes VisualizationPreferences against them. The sync comes last so
            // that it sees both defaults.
            base.UseUserServices(serviceProvider);

            var preferenceObjectService = serviceProvider.GetService<Framework.Preferences.PreferenceObjectService>();

            // Set this categorical default color scheme as the current global default
            Visuals.CategoricalColorScheme newCategoricalScheme = Visuals.CategoricalColorScheme.CreateDefaultCategoricalColorScheme();
            // The identifier combines a fixed category string with the scheme's own Title, so
            // within that category this default is keyed by its title.
            var categoricalObject = new Framework.Preferences.PreferenceObject<Visuals.CategoricalColorScheme>(new Framework.Preferences.PreferenceObjectIdentifier("CategoricalColorSchemes", newCategoricalScheme.Title), newCategoricalScheme);
            preferenceObjectService.AddApplicationDefault(categoricalObject);

            // Set this continuous default color scheme as the current global default
            Visuals.ContinuousColorScheme newContinuousScheme = Visuals.ContinuousColorScheme.CreateDefaultContinuousColorScheme();

            // Same pattern as the categorical scheme, but under its own category string.
            var continuousObject = new Framework.Preferences.PreferenceObject<Visuals.ContinuousColorScheme>(new Framework.Preferences.PreferenceObjectIdentifier("ContinuousColorSchemes", newContinuousScheme.Title), newContinuousScheme);
            preferenceObjectService.AddApplicationDefault(continuousObject);

            serviceProvider.GetService<Framework.Preferences.InternalPreferenceManager>().GetPreference<UserPreferences.VisualizationPreferences>().SynchronizeDefaultPreferences(preferenceObjectService);
        }

        /// <summary>
        /// Completes services created in earlier stages. The map URI service receives its
        /// preference manager, the geocoding cache is started, and the mod developer settings are
        /// initialized when an application is present.
        /// </summary>
        public override void UseAnalysisServices(AnalysisServiceRegistry serviceProvider)
        {
            base.UseAnalysisServices(serviceProvider);

            // DefaultMapServiceUriService was created in RegisterGlobalServices with no arguments;
            // its PreferenceManager is supplied only here.
            serviceProvider.GetService<Visuals.MapComponents.Rendering.DefaultMapServiceUriService>().Initialize(serviceProvider.GetService<Framework.Preferences.PreferenceManager>());

            // The cache service was registered per user in RegisterUserServices and is started
            // only at this stage.
            serviceProvider.GetService<Visuals.MapComponents.Geocoding.GeocodingLibraryEntryCacheService>().Start();

            var modDeveloperSettings = serviceProvider.RequireService<Mods.ModDeveloperSettings>();
            // The null check covers an analysis stage without an AnalysisApplication. In that case
            // Initialize is skipped and the settings remain uninitialized.
            var app = serviceProvider.GetService<AnalysisApplication>();
            if (app != null)
            {
                modDeveloperSettings.Initialize(app);
            }
        }

        /// <summary>
        /// Registers analysis services.
        /// </summary>
        public override void RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry)
        {
            // Analysis-level services. ModDeveloperSettings is registered unconditionally, and
            // UseAnalysisServices relies on that when it requires the service.
            base.RegisterAnalysisServices(serviceRegistry);

            serviceRegistry.Register(new Mods.ModDeveloperSettings());

            // ApplicationThread is required from the registry and handed to the column values
            // materialization service.
            var applicationThread = serviceRegistry.RequireService<ApplicationThread>();
            serviceRegistry.Register(new Filters.ColumnValuesMaterializationService(applicationThread));
        }

        /// <summary>
        /// Registers analysis view services.
        /// </summary>
        public override void RegisterAnalysisViewServices(AnalysisViewServiceRegistry serviceRegistry)
        {
            base.RegisterAnalysisViewServices(serviceRegistry);
            // A new layout service and a new AnalysisViewWebViewRegistry are created on each call.
            // The latter wraps the single global WebViewRegistry from RegisterGlobalServices.
            serviceRegistry.Register(new VisualizationAreaLayoutService());
            serviceRegistry.Register(new WebView.AnalysisViewWebViewRegistry(serviceRegistry.RequireService<WebView.WebViewRegistry>()));
        }

        public override void RegisterTypeBindings(Framework.Persistence.PersistenceManager persistenceManager)
        {
            // Type bindings come only from CompatibilityBindings; unlike the other overrides, this
            // one does not call base.
            Compatibility.CompatibilityBindings.RegisterBindings(persistenceManager);
        }

        /// <summary>
        /// Adds the PDF export tool only for EltenoDesktop. For any other client type the tool
        /// registry is left unchanged.
        /// </summary>
        private void RegisterFrameworkSpecificTools(ToolRegistry toolRegistry)
        {
            if (currentClientType == Internal.Utilities.ClientType.EltenoDesktop)
            {
                // The tool receives two lambdas, one returning a fixed label and one returning an
                // empty string.
                Export.Pdf.PdfSyncfusionExportTool pdfSyncfusionTool = new Export.Pdf.PdfSyncfusionExportTool(
                    () => "Export to PDF",
                    () => string.Empty);

                toolRegistry.Register(pdfSyncfusionTool);
            }
        }
    }

}
