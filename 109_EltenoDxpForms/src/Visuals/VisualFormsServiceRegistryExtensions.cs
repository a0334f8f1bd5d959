/*
 * Wires the forms layer into the application by filling two shared registries. A ViewRegistry
 * pairs model and settings types with the controls, dialogs, property populators, type editors and
 * web view controllers that present them. A ToolRegistry receives print, export, alert and list
 * tools. UseGlobalServices fetches each service from the provider and makes its registrations in
 * one pass; most entries are type triples, and a few are factory delegates. It also queues a
 * background initialization callback and subscribes to WebViewRegistry, so that web views
 * registered later can be given a WebViewController looked up from the same ViewRegistry.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Portfolio.Prompting;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Application.AnalyticItems;
using Elteno.Dxp.Forms.Application.UserPreferences;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Predictives;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Components;
using Elteno.Dxp.Forms.Portfolio;
using Elteno.Dxp.Forms.Portfolio.Prompting;
using Elteno.Dxp.Forms.Portfolio.Tools;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Forms.Visuals.ActionLinks;
using Elteno.Dxp.Forms.Visuals.Export;
using Elteno.Dxp.Forms.Visuals.Export.Pdf;
using Elteno.Dxp.Forms.Visuals.FittingModels;
using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages;
using Elteno.Dxp.Forms.Visuals.Plots.Miniatures;
using Elteno.Dxp.Forms.Visuals.Print;
using Elteno.Dxp.Forms.Visuals.ValueRenderers;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Export.Tools;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Application;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Filters;
using Elteno.Dxp.Web.Forms.Visuals.LegendView;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Mods;
using Elteno.Dxp.Web.Notifications;
using ImageLayer = Elteno.Dxp.Application.Visuals.Maps.ImageLayer;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using ApplyBookmarkDocumentOperation = Elteno.Dxp.Application.AnalyticItems.ApplyBookmarkDocumentOperation;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Contain extension methods for setting up forms services.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class VisualFormsServiceRegistryExtensions
    {
        /// <summary>
        /// Configures the services.
        /// </summary>
        /// <param name="serviceProvider">The service provider</param>
        // ReSharper disable once MethodTooLong
        public static void UseGlobalServices(IServiceProvider serviceProvider)
        {
            // Registers the axis expression popout preferences through
            // PreferenceFactory.CreateSimpleFactory. GetService is not null-checked here, so if it
            // returns null the member call throws NullReferenceException before any view is
            // registered.
            serviceProvider.GetService<PreferenceRegistrationService>().RegisterPreference(
                PreferenceFactory.CreateSimpleFactory<AxisExpressionPopoutPreferences>());

            // Enable DirectX in the DXP Framework if the service "RenderManager" is supported.
            serviceProvider.GetService<RenderManager>()?.EnableDirectX();

            // Both registries are fetched once and reused by every registration below;
            // viewRegistry is also captured by the WebViewRegistered handler. Unlike RenderManager
            // above, neither is null-checked, so a null from GetService throws at its first use.
            ViewRegistry viewRegistry = serviceProvider.GetService<ViewRegistry>();
            ToolRegistry toolRegistry = serviceProvider.GetService<ToolRegistry>();
            // Each RegisterViewType call takes three types: the kind of view wanted first, the
            // model or settings type it is for second, and the implementing type third. Here
            // AnalyticModelsPanel is paired with AnalyticModelsPanelUI under Control.
            viewRegistry.RegisterViewType(
                typeof(Control), typeof(AnalyticModelsPanel), typeof(AnalyticModelsPanelUI));

            // Map chart data, image, standard tile, TMS and WMS layers are paired one to one with
            // their own IPropertyDialogPopulator in the five calls starting here.
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(MapChartDataLayer),
                typeof(DataLayerPropertyDialogPopulator));
            // ImageLayer resolves through the using alias to the Maps namespace type, which pins
            // the name among the many imported namespaces. The coordinate system entries further
            // down use the same alias.
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(ImageLayer),
                typeof(ImageLayerPropertyDialogPopulator));
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(StandardTileLayer),
                typeof(StandardTileLayerPropertyDialogPopulator));
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(TmsLayer),
                typeof(TmsLayerPropertyDialogPopulator));
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(WmsLayer),
                typeof(WmsLayerPropertyDialogPopulator));

            // Component shown in visualization title bar for predictive model summary (only used in DesignStudio)
            viewRegistry.RegisterViewType(
                typeof(Web.Forms.Visuals.Plots.TitleBarExtension), typeof(PredictiveModelSummaryArea),
                typeof(PredictiveModelSummaryAreaTitleBarExtension));

            // Component shown in visualization title bar for predictive model diagnostic visualization selection
            viewRegistry.RegisterViewType(
                typeof(Web.Forms.Visuals.Plots.TitleBarExtension), typeof(DiagnosticVisualizationsListArea),
                typeof(DiagnosticVisualizationsListAreaTitleBarExtension));

            // Prompt UI for the ApplyFilterBookmarkArgument used by MacroTesting baseline tests
            viewRegistry.RegisterViewType(
                typeof(PromptControl), typeof(ApplyFilterBookmarkArgument),
                typeof(FilterSettingsBookmarkComponentPromptControl));

            // Registering the document operation views here since the document operation dialog is created from this class
            viewRegistry.RegisterViewType(
                typeof(DocumentOperationView), typeof(ShowHidePanelDocumentOperation),
                typeof(ShowHidePanelDocumentOperationView));
            // ApplyBookmarkDocumentOperation resolves through the using alias to the AnalyticItems
            // type, even though the Bookmarks namespace is also imported.
            viewRegistry.RegisterViewType(
                typeof(DocumentOperationView), typeof(ApplyBookmarkDocumentOperation),
                typeof(ApplyBookmarkDocumentOperationView));
            viewRegistry.RegisterViewType(
                typeof(DocumentOperationView), typeof(GotoPageDocumentOperation), typeof(GotoPageDocumentOperationView));
            viewRegistry.RegisterViewType(
                typeof(DocumentOperationView), typeof(GotoVisualDocumentOperation),
                typeof(GotoVisualDocumentOperationView));
            viewRegistry.RegisterViewType(
                typeof(DocumentOperationView), typeof(RunUserActionDocumentOperation),
                typeof(UserActionDocumentOperationView));

            // Register prompt UI for fitting model controls
            viewRegistry.RegisterViewType(
                typeof(Control), typeof(LogisticRegressionFittingModel), typeof(LogisticRegressionMinMaxControl));
            // Polynomial fitting models get DegreeControl. Each fitting model type named in this
            // group is keyed on its concrete type and has its own control.
            viewRegistry.RegisterViewType(
                typeof(Control), typeof(PolynomialFittingModel), typeof(DegreeControl));
            viewRegistry.RegisterViewType(
                typeof(Control), typeof(GaussianFittingModel), typeof(GaussianCurveFitControl));
            // Holt-Winters forecast models get HoltWintersFittingModelControl, the last of the
            // four fitting model controls.
            viewRegistry.RegisterViewType(
                typeof(Control), typeof(ForecastHoltWintersFittingModel), typeof(HoltWintersFittingModelControl));

            // Type editors must be registered here to reference Application.dll
            viewRegistry.RegisterViewType(
                typeof(System.Drawing.Design.UITypeEditor), typeof(ValueRendererPreferenceCollection),
                typeof(ValueRendererPreferenceCollectionTypeEditor));
            // XmlPreference values are edited through XmlPreferenceTypeEditor, registered under
            // UITypeEditor like the two collection editors around it.
            viewRegistry.RegisterViewType(
                typeof(System.Drawing.Design.UITypeEditor), typeof(XmlPreference), typeof(XmlPreferenceTypeEditor));
            // Map chart layer preference collections get their own collection type editor.
            viewRegistry.RegisterViewType(
                typeof(System.Drawing.Design.UITypeEditor), typeof(MapChartLayerPreferenceCollection),
                typeof(MapChartLayerPreferenceCollectionTypeEditor));

            // Link value settings (currently only used for the value editor dialog).
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(LinkValueRendererSettings), typeof(LinkValueRendererArgsDialog));

            // Geometry renderer settings.
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(GeometryRendererSettings),
                typeof(GeometryRendererSettingsDialog));

            // ClusterFromTable dialog (Data > Heat Map > Cluster Analysis)
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(ClusterFromTableToolContext), typeof(ClusterFromTableForm));

            // Register the print tool and settings.
            PrintTool printTool = new PrintTool(
                Resources.PrintMenuText, Resources.PrintMenuToolTip,
                Resources.Print.ConvertToSfImage().DisposeOnShutdown());
            // Print settings open PrintSettingsDialog as a Form. This pairing is made between
            // creating printTool and handing it to the tool registry.
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(PrintSettings), typeof(PrintSettingsDialog));
            // The print tool was built with strings read from Resources once, here. The export
            // tools below instead receive delegates that read their strings each time they are
            // invoked.
            toolRegistry.Register(printTool);

            // The menu text and tooltip are passed as lambdas, so the two resource strings are
            // read when the tool calls them. The image goes through ConvertToSfImage and
            // DisposeOnShutdown, like the print icon.
            PptExportTool pptExportTool = new PptExportTool(
                () => Resources.ToMicrosoftPowerPoint, () => Resources.ExportToMicrosoftPowerPoint,
                Resources.ExportToPowerPoint.ConvertToSfImage().DisposeOnShutdown());
            // PptExportSettings is paired with PptExportSettingsDialog before the tool itself is
            // registered.
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(PptExportSettings), typeof(PptExportSettingsDialog));
            toolRegistry.Register(pptExportTool);
            // The compatibility variant is a separate tool with its own menu text, but it uses the
            // same tooltip resource as pptExportTool. It is built without an image, and no
            // settings dialog is registered for it here.
            var pptExportToolCompatibility = new PptExportToolCompatibility(
                () => Resources.ToMicrosoftPowerPointCompatibility, () => Resources.ExportToMicrosoftPowerPoint);
            toolRegistry.Register(pptExportToolCompatibility);

            // The PDF tool is built like the compatibility tool, from two text delegates and no
            // image. Its settings type PdfExportSettings2 is paired with PdfExportSettingsForm
            // before the tool is registered.
            PdfSyncfusionExportTool pdfExportTool = new PdfSyncfusionExportTool(
                () => Resources.ToPDFCompatibility, () => Resources.ExportToPDF);
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(PdfExportSettings2), typeof(PdfExportSettingsForm));
            toolRegistry.Register(pdfExportTool);

            // Register the HTML export tool and settings.
            HtmlExportTool htmlExportTool = new HtmlExportTool(
                () => Resources.ToHTML, () => Resources.ExportToHTML);
            // Unlike the print, presentation and PDF tools, the HTML tool is registered before its
            // settings dialog pairing is made.
            toolRegistry.Register(htmlExportTool);

            // HtmlExportSettings opens HtmlExportSettingsDialog as a Form.
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(HtmlExportSettings), typeof(HtmlExportSettingsDialog));

            // LaunchAlertUiTool receives only an image, converted and passed through
            // DisposeOnShutdown like the print icon. No text and no settings dialog accompany it
            // here.
            toolRegistry.Register(new LaunchAlertUiTool(
                Resources.LaunchAlertUi.ConvertToSfImage().DisposeOnShutdown()));

            // HtmlTextArea tool support controllers.
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(PropertyControl), typeof(PropertyControlDialog));
            // Action and filter controls each open their own Form dialog, with one entry per
            // control type, as property controls do above.
            viewRegistry.RegisterViewType(typeof(Form), typeof(ActionControl), typeof(ActionControlDialog));
            viewRegistry.RegisterViewType(typeof(Form), typeof(FilterControl), typeof(FilterControlDialog));
            // Miniature visualization controls use a factory rather than a fixed type. The method
            // group HtmlTextAreaControlPropertyDialogFactory.Create produces the PropertyDialog
            // instead of the registry constructing a registered type.
            viewRegistry.RegisterViewFactory<PropertyDialog, MiniatureVisualizationControl>(
                HtmlTextAreaControlPropertyDialogFactory.Create);
            // Sparkline, calculated value, icon and bullet graph miniatures, plus KPI content,
            // each get their own IPropertyDialogPopulator in the calls from here on.
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(SparklineMiniatureVisualization),
                typeof(SparklinesPropertyDialogPopulator));
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(CalculatedValueMiniatureVisualization),
                typeof(CalculatedValuePropertyDialogPopulator));
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(IconMiniatureVisualization),
                typeof(IconPropertyDialogPopulator));
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(BulletGraphMiniatureVisualization),
                typeof(BulletGraphPropertyDialogPopulator));
            viewRegistry.RegisterViewType(
                typeof(IPropertyDialogPopulator), typeof(KpiContent), typeof(KpiContentPropertyDialogPopulator));

            // Register image from url value renderer settings.
            viewRegistry.RegisterViewType(
                typeof(Form), typeof(ImageFromUrlRendererSettings), typeof(ImageFromUrlRendererArgsDialog));

            // Create the scintilla text box in the background to avoid GUI freeze.
            serviceProvider.GetService<InitializationService>().RegisterBackgroundInitializationCallback(() =>
            {
                // Only the side effects of constructing the box and assigning its first Text
                // matter. The instance is never stored, and the using block disposes it even if
                // the assignment throws.
                using (ScintillaTextBox scintilla = new ScintillaTextBox())
                {
                    // The assigned text is never read back, so its content has no effect.
                    scintilla.Text = "Initializing the scinitilla text box.";
                }
            });

            // The 3D scatter plot web control and its export view go through dedicated
            // registration methods instead of RegisterViewType. The web control type is written
            // with its full namespace.
            viewRegistry.RegisterScatterPlot3DWebControl(typeof(Elteno.Dxp.Forms.WebView.ScatterPlot3DWebControl));
            viewRegistry.RegisterScatterPlot3DExportControl(
                typeof(TrellisVisualizationExportView));

            // Panel is written with its full namespace because System.Windows.Forms is also
            // imported and has its own Panel type, which would make the short name ambiguous.
            viewRegistry.RegisterViewType(
                typeof(IControlHostWebControl), typeof(Elteno.Dxp.Application.Panel), typeof(PanelControlHost));

            // Custom visual
            viewRegistry.RegisterViewType(
                typeof(IControlHostWebControl), typeof(CustomVisual), typeof(CustomVisualWebControl));

            // Register Web controllers.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(CommentsWebView), typeof(CommentsWebViewController));
            // The web view controller block starts here. Each entry pairs a web view type with the
            // WebViewController type that the WebViewRegistered handler below looks up.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(DataPanelWebView), typeof(DataPanelWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(HtmlTextAreaWebView), typeof(HtmlTextAreaWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(CrossTableWebView), typeof(CrossTableWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(TablePlotWebView), typeof(TablePlotWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(DataOverviewTablePlotWebView),
                typeof(DataOverviewTablePlotWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(GraphicalTableWebView), typeof(GraphicalTableWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(KpiChartWebView), typeof(KpiChartWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(SummaryTableWebView), typeof(SummaryTableWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(DetailsOnDemandWebView), typeof(DetailsOnDemandWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(MapChartWebView), typeof(MapChartWebViewController));
            // Vertical and horizontal legends share LegendWebViewController. Keying on the web
            // view type lets one controller type serve both orientations.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(VerticalLegendWebView), typeof(LegendWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(HorizontalLegendWebView), typeof(LegendWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(AxisTrayWebView), typeof(AxisTrayWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(WhereClauseExpressionWebView),
                typeof(WhereClauseExpressionWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(FilterPanelWebView), typeof(FilterPanelWebViewController));
            // The filter popout reuses FilterPanelWebViewController, the same controller as the
            // filter panel entry just above.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(FilterPopoutWebView), typeof(FilterPanelWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ListPanelWebView), typeof(ListPanelWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ModVisualizationWebView), typeof(ModVisualizationWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ManageTrustWebView), typeof(ManageTrustWebViewController));
            // The trust review views for external actions and for mods both map to
            // ReviewTrustWebViewController.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ReviewExternalActionTrustWebView), typeof(ReviewTrustWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ReviewModTrustWebView), typeof(ReviewTrustWebViewController));
            // VisualizationsWebView uses a factory lambda, so its controller comes from calling
            // the VisualizationsWebViewController constructor with the view object handed to the
            // factory.
            viewRegistry.RegisterViewFactory<WebViewController, VisualizationsWebView>(
                view => new VisualizationsWebViewController(view));

            // Chart web views from here down to the waterfall chart each have their own
            // controller, with one entry per view type.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(BarChartWebView), typeof(BarChartWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(BoxPlotWebView), typeof(BoxPlotWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(CombinationChartWebView), typeof(CombinationChartWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(HeatMapWebView), typeof(HeatMapWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(LineChartWebView), typeof(LineChartWebViewController));
            // OldMapChartWebView keeps its own controller, separate from the MapChartWebView entry
            // registered earlier; both pairings are in place at once.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(OldMapChartWebView), typeof(OldMapChartWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ParallelCoordinatePlotWebView),
                typeof(ParallelCoordinatePlotWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(PieChartWebView), typeof(PieChartWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ScatterPlot3DWebView), typeof(ScatterPlot3DWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(NavigationBar3DWebView), typeof(NavigationBar3DController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(ScatterPlotWebView), typeof(ScatterPlotWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(TreemapWebView), typeof(TreemapWebViewController));
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(WaterfallChartWebView), typeof(WaterfallChartWebViewController));

            // The key is the closed generic type CustomView<CustomVisual>. CustomVisual itself
            // also has the IControlHostWebControl entry above and the header button provider
            // below.
            viewRegistry.RegisterViewType(
                typeof(WebViewController), typeof(CustomView<CustomVisual>), typeof(CustomVisualViewController));
            // CustomVisual panels get their header buttons from
            // CustomVisualPropertiesButtonProvider.
            viewRegistry.RegisterViewType(
                typeof(IPanelViewHeaderButtonProvider), typeof(CustomVisual), typeof(CustomVisualPropertiesButtonProvider));


            // Fetched after every WebViewController entry is in place. Like the other registries,
            // it is used without a null check.
            WebViewRegistry webViewRegistry = serviceProvider.GetService<WebViewRegistry>();

            // The handler captures viewRegistry and webViewRegistry and runs once per
            // WebViewRegistered event raised after this subscription. It looks controllers up when
            // it runs, so entries added before the event fires are visible to it.
            webViewRegistry.WebViewRegistered += (sender, view) =>
                {
                    // A static document node view returns before any lookup and never gets a
                    // controller. Views that are not IDocumentNodeWebView, or that are but not
                    // static, go on to the lookup.
                    if (view is IDocumentNodeWebView documentNodeWebView && documentNodeWebView.IsStatic)
                    {
                        // We don't want a controller for analytic item documentation documents.
                        return;
                    }

                    // The lookup relies on the pairings above; for example, a
                    // VerticalLegendWebView has LegendWebViewController as its registered pairing.
                    WebViewController controller = viewRegistry.CreateView<WebViewController>(view);

                    // When CreateView returns null, such as for a view type with no pairing, the
                    // view is left without a registered controller and no error is raised.
                    if (controller != null)
                    {
                        webViewRegistry.RegisterController(view, controller);
                    }
                };

            // Export preview prompts and export results each open their own Form dialog.
            viewRegistry.RegisterViewType(typeof(Form), typeof(ExportPreviewPrompt), typeof(ExportPreviewDialog));
            viewRegistry.RegisterViewType(typeof(Form), typeof(ExportResult), typeof(ExportResultDialog));

            // Coordinate system dialogs
            viewRegistry.RegisterViewType(typeof(ICrsProvider), typeof(MapChart), typeof(CoordinateSystemPreferencesWebDialog));
            // MapChart, map chart data layers and image layers all share
            // CoordinateSystemPreferencesWebDialog as their ICrsProvider. MapChart and ImageLayer
            // resolve through the Maps namespace aliases.
            viewRegistry.RegisterViewType(typeof(ICrsProvider), typeof(MapChartDataLayer), typeof(CoordinateSystemPreferencesWebDialog));
            viewRegistry.RegisterViewType(typeof(ICrsProvider), typeof(ImageLayer), typeof(CoordinateSystemPreferencesWebDialog));


            // Portfolio panels are shown through ListPanelWebControl, registered under
            // WebControlBase.
            viewRegistry.RegisterViewType(typeof(Web.Forms.WebControlBase), typeof(PortfolioPanel), typeof(ListPanelWebControl));

            // Data function execution errors and the reload-after-script-trust warning each get
            // their own INotificationMessageView.
            viewRegistry.RegisterViewType(typeof(INotificationMessageView), typeof(DataFunctionExecutionError), typeof(DataFunctionExecutionErrorMessageView));
            viewRegistry.RegisterViewType(typeof(INotificationMessageView), typeof(ReloadDataAfterScriptTrustWarning), typeof(ReloadDataAfterScriptTrustWarningView));
            // The list-from-marked, list logic and annotation prompt contexts each open their own
            // Form dialog. The list tools registered after them are built with no constructor
            // arguments.
            viewRegistry.RegisterViewType(typeof(Form), typeof(ListFromMarkedPromptContext), typeof(ListFromMarkedPromptDialog));
            viewRegistry.RegisterViewType(typeof(Form), typeof(ListLogicPromptContext), typeof(ListLogicPromptDialog));
            viewRegistry.RegisterViewType(typeof(Form), typeof(AnnotationAndPropertiesPromptContext), typeof(AnnotationAndPropertiesPromptDialog));

            // Create new list from marked items
            toolRegistry.Register(new CreateNewListFromMarkingTool());

            // Add marked rows to list.
            toolRegistry.Register(new AddMarkedItemsToListTool());

            // Remove marked rows from list.
            toolRegistry.Register(new RemoveMarkedItemsFromListTool());

            // Search marked rows in lists.
            toolRegistry.Register(new SearchMarkedItemsInListsTool());

            // Excel export.
            toolRegistry.Register(new ExcelExportTool(true));
        }
    }
}
