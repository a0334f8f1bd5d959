/*
 * Wires the web front end into a chain of service factories. Every override first calls its base
 * implementation and then adds web services to the same registry. Global registration builds an
 * ExportRenderingEngine over a pool of ExportRenderer objects, each of which can open a blank HTML
 * renderer through the view registry. Analysis registration reads that engine back to build the
 * report exporter. UseGlobalServices maps model types to the controls, export views, export
 * contexts, notification views and offscreen views the view registry should build for them, and it
 * adds the export tools. UseAnalysisViewServices builds menus from the MenuItemRegistry that
 * RegisterAnalysisViewServices put in place.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Export.Tools;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Application;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Forms.DragDrop;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Filters;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Menus;
using Elteno.Dxp.Web.Notifications;

using DropTargetAreaController = Elteno.Dxp.Web.Forms.DragDrop.DropTargetAreaController;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Holds no state of its own. All of its work happens through the registries passed into the
	/// five overrides, so behaviour depends on the order in which the caller runs the Register and
	/// Use phases.
	/// </summary>
	internal class WebControlsServiceFactory : ServiceFactory
	{
		/// <summary>
		/// The factory passed in goes to the base constructor. Each override below calls its base
		/// method before doing its own work.
		/// </summary>
		public WebControlsServiceFactory(ServiceFactory serviceFactory) : base(serviceFactory) { }

		/// <summary>
		/// Calls base first because the WebServer, WebViewRegistry and ViewRegistry fetched next
		/// are read from this same registry, and they have to be registered by then.
		/// </summary>
		public override void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
		{
			base.RegisterGlobalServices(serviceRegistry);

            // These three services are resolved once, at registration time, and captured by the
            // lambdas below. Every renderer the pool creates later shares these same instances
            // instead of looking them up again.
            WebServer webServer = serviceRegistry.GetService<WebServer>();
            WebViewRegistry webViewRegistry = serviceRegistry.GetService<WebViewRegistry>();
			ViewRegistry viewRegistry = serviceRegistry.GetService<ViewRegistry>();
			
			// Not invoked here. Each time a renderer calls it, the view registry is asked for a
			// new IHtmlRenderer for the about:blank address, so a usable IHtmlRenderer view is
			// needed only when a renderer asks for a browser, not at startup.
			Func<IHtmlRenderer> createBrowserCallback = () => viewRegistry.CreateView<IHtmlRenderer>(new Uri("about:blank"));

			// Each call builds a fresh ExportRenderer over the shared web server, web view
			// registry and browser callback. The pool below uses this delegate to create its
			// members.
			Func<ExportRenderer> exportRendererFactory = () => new ExportRenderer(webServer, webViewRegistry, createBrowserCallback);
			// The pool gets the factory delegate and the count from
			// ExportRenderer.GetInstanceCount(). The finished engine is registered here, in the
			// global phase, because RegisterAnalysisServices looks it up to build the report
			// exporter.
			serviceRegistry.Register(new ExportRenderingEngine(new ResourcePool<ExportRenderer>(exportRendererFactory, ExportRenderer.GetInstanceCount())));
		}

		/// <summary>
		/// Depends on the ExportRenderingEngine registered in RegisterGlobalServices, so global
		/// registration must have run before this method.
		/// </summary>
		public override void RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry)
		{
			base.RegisterAnalysisServices(serviceRegistry);

			ExportRenderingEngine exportRenderingEngine = serviceRegistry.GetService<ExportRenderingEngine>();
			// Registered under the IReportExporter interface type, not its concrete class, so
			// callers resolve it through the interface.
			serviceRegistry.RegisterService(typeof(IReportExporter), new ReportExporter(exportRenderingEngine));
		}

		/// <summary>
		/// Each analysis view registry gets its own new MenuItemRegistry. UseAnalysisViewServices
		/// later reads it from the same registry.
		/// </summary>
		public override void RegisterAnalysisViewServices(AnalysisViewServiceRegistry serviceRegistry)
		{
			base.RegisterAnalysisViewServices(serviceRegistry);
			serviceRegistry.Register(new MenuItemRegistry());
		}

		/// <summary>
		/// Runs in the use phase, after registration, so the MenuItemRegistry added in
		/// RegisterAnalysisViewServices and the AnalysisApplication should both be present.
		/// </summary>
		public override void UseAnalysisViewServices(AnalysisViewServiceRegistry serviceProvider)
		{
			base.UseAnalysisViewServices(serviceProvider);
			// Menus are built against the analysis application taken from the same view registry.
			// This uses RequireService where the other methods use GetService.
			serviceProvider.RequireService<MenuItemRegistry>().BuildMenus(serviceProvider.RequireService<AnalysisApplication>());
		}

		/// <summary>
		/// Everything below adds mappings or tools to global services. Only the first line does
		/// more: it hands over a localization callback.
		/// </summary>
		public override void UseGlobalServices(GlobalServiceRegistry serviceProvider)
		{
			base.UseGlobalServices(serviceProvider);

			// LocalizationBundle.Populate is passed as a method-group delegate, not called, so
			// WebViewResources decides when localization resources are filled.
			serviceProvider.GetService<WebViewResources>().RegisterLocalizationResourceCallback(LocalizationBundle.Populate);

			// Each RegisterViewType call links a requested view type (first argument) and a model
			// type (second) to the concrete class to build (third), matching the CreateView
			// pattern used in RegisterGlobalServices. A model missing from a block simply has no
			// view of that kind.
			var viewRegistry = serviceProvider.GetService<ViewRegistry>();
			// Drag-and-drop target controllers, one concrete controller class per visualization
			// model.
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(BarChart), typeof(BarChartDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(CombinationChart), typeof(CombinationChartDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(HeatMap), typeof(HeatMapDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(LineChart), typeof(LineChartDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(ParallelCoordinatePlot), typeof(ParallelCoordinatePlotDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(PieChart), typeof(PieChartDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(ScatterPlot), typeof(ScatterPlotDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(ScatterPlot3D), typeof(ScatterPlot3DDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(Treemap), typeof(TreemapDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(BoxPlot), typeof(BoxPlotDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(CrossTablePlot), typeof(CrossTablePlotDropTargetAreaController));
            viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(TablePlot), typeof(TablePlotDropTargetAreaController));
            viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(SummaryTable), typeof(SummaryTableDropTargetAreaController));
            viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(Elteno.Dxp.Application.Visuals.Miniatures.GraphicalTable), typeof(GraphicalTableDropTargetAreaController));
            viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(Elteno.Dxp.Application.Visuals.Maps.MapChart), typeof(MapChartDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(WaterfallChart), typeof(WaterfallChartDropTargetAreaController));
			// KpiChart is paired with KpiChartPlotDropTargetAreaController. The controller name
			// differs in pattern from the model name, so search for that exact name when tracing
			// this mapping.
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(KpiChart), typeof(KpiChartPlotDropTargetAreaController));
			viewRegistry.RegisterViewType(typeof(DropTargetAreaController), typeof(Application.Mods.ModVisualization), typeof(ModVisualizationDropTargetAreaController));

			// Prompt controls for data-connection and add-data prompts. The same PromptControl2
			// view type is reused with different model types.
			viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(ConnectionPromptModel), typeof(ConnectionPromptControl));
			viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(Dxp.Data.Access.Modeling.DataConnectionSyncOptionsBuilder), typeof(DataConnectionSyncOptionsControl));
			viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(AddRowsPromptModel), typeof(AddRowsPromptControl));
			viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(AddColumnsPromptModel), typeof(AddColumnsPromptControl));
			// TransformationPromptModel is generic, and each closed type is a separate key. A new
			// transformation prompt needs its own line with its own TransformationPromptModel<T>.
			viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(TransformationPromptModel<ReplaceValuesTransformation>), typeof(ReplaceValuesPromptControl));
			viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(TransformationPromptModel<ReplaceSpecificValueTransformation>), typeof(ReplaceSpecificValuePromptControl));
			// The add-data summary is shown through an IFlyoutWebView, not a PromptControl2.
			viewRegistry.RegisterViewType(typeof(IFlyoutWebView), typeof(AddDataSummary), typeof(AddDataSummaryWebView));

			// Export views. Most visualization models share TrellisVisualizationExportView, while
			// the HTML text area and the two Predictives areas share HtmlTextAreaExportView.
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(BarChart), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(CombinationChart), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(LineChart), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(ScatterPlot),typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(PieChart), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(Treemap), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(WaterfallChart), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(HeatMap), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(ParallelCoordinatePlot), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(BoxPlot),typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(TablePlot), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(CrossTablePlot), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(DetailsOnDemandTablePlot), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(Elteno.Dxp.Application.Visuals.Miniatures.GraphicalTable), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(SummaryTable), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(KpiChart), typeof(TrellisVisualizationExportView));
			// The fully qualified Maps.MapChart and the unqualified MapChart, which resolves
			// through the using directives, get separate lines here, in the web control block and
			// in the export context blocks. Keep both in mind when changing map support.
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(Elteno.Dxp.Application.Visuals.Maps.MapChart), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(MapChart), typeof(TrellisVisualizationExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(Elteno.Dxp.Application.Visuals.HtmlTextArea), typeof(HtmlTextAreaExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(Elteno.Dxp.Application.Predictives.DiagnosticVisualizationsListArea), typeof(HtmlTextAreaExportView));
			viewRegistry.RegisterViewType(typeof(IVisualContentExportView), typeof(Elteno.Dxp.Application.Predictives.PredictiveModelSummaryArea), typeof(HtmlTextAreaExportView));
			// ModVisualization uses a factory delegate, not a fixed type.
			// ModWebControl.CreateExportView builds the export view, so the registry does not
			// create a fixed class for mods.
			viewRegistry.RegisterViewFactory<IVisualContentExportView, Application.Mods.ModVisualization>(ModWebControl.CreateExportView);

			// Interactive web controls. Page maps to VisualPageWebControl, and each visualization
			// model maps to its own control class.
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Page), typeof(VisualPageWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(TablePlot), typeof(TableWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Elteno.Dxp.Application.Visuals.Miniatures.GraphicalTable), typeof(GraphicalTableWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(BarChart), typeof(BarChartWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(WaterfallChart), typeof(WaterfallChartWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(PieChart), typeof(PieChartWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(CrossTablePlot), typeof(CrossTableWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(LineChart), typeof(LineChartWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(ScatterPlot), typeof(ScatterPlotWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(BoxPlot), typeof(BoxPlotWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(ParallelCoordinatePlot), typeof(ParallelCoordinatePlotWebControl));
			// MapChart maps to MapPlotWebControl while Maps.MapChart maps to MapChartWebControl,
			// so the two map entries lead to different controls.
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(MapChart), typeof(MapPlotWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Elteno.Dxp.Application.Visuals.Maps.MapChart), typeof(MapChartWebControl));
			// The HTML text area and the two Predictives areas share HtmlTextAreaWebControl, just
			// as they share HtmlTextAreaExportView above.
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Elteno.Dxp.Application.Visuals.HtmlTextArea), typeof(HtmlTextAreaWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Elteno.Dxp.Application.Predictives.PredictiveModelSummaryArea), typeof(HtmlTextAreaWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Elteno.Dxp.Application.Predictives.DiagnosticVisualizationsListArea), typeof(HtmlTextAreaWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(SummaryTable), typeof(SummaryTableWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Treemap), typeof(TreemapWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(HeatMap), typeof(HeatMapWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(CombinationChart), typeof(CombinationChartWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(KpiChart), typeof(KpiChartWebControl));
			// As with the export view, mod visualizations get their web control from
			// ModWebControl.Create, not from a registered type.
			viewRegistry.RegisterViewFactory<WebControlBase, Application.Mods.ModVisualization>(ModWebControl.Create);

			// Panel models get web controls through the same WebControlBase view type as the
			// visualizations. The collaboration panel maps to WebPagePanelWebControl.
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(FilterPanel), typeof(FilterPanelWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(AnalysisBookmarkPanelNode), typeof(BookmarkPanelWebControl));
			viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Elteno.Dxp.Application.Collaboration.CollaborationPanel), typeof(WebPagePanelWebControl));
            viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(DetailsOnDemandPanel), typeof(DetailsOnDemandWebControl));
            viewRegistry.RegisterViewType(typeof(WebControlBase), typeof(Elteno.Dxp.Application.TagPanel), typeof(TagPanelWebControl));

			// Export contexts per visualization model. Unlike the web control and export view
			// blocks, ModVisualization here maps to a plain type, ModVisualizationExportContext.
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(CrossTablePlot), typeof(CrossTableExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(TablePlot), typeof(TablePlotExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(Elteno.Dxp.Application.Visuals.Miniatures.GraphicalTable), typeof(GraphicalTableExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(SummaryTable), typeof(SummaryTableExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(DetailsOnDemandTablePlot), typeof(DetailsOnDemandExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(BarChart), typeof(BarChartExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(ScatterPlot), typeof(ScatterPlotExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(CombinationChart), typeof(CombinationChartExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(LineChart), typeof(LineChartExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(PieChart), typeof(PieChartExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(Treemap), typeof(TreemapExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(ParallelCoordinatePlot), typeof(ParallelCoordinatePlotExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(BoxPlot), typeof(BoxPlotExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(KpiChart), typeof(KpiChartExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(Elteno.Dxp.Application.Visuals.Maps.MapChart), typeof(MapChartExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(WaterfallChart), typeof(WaterfallChartExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(HeatMap), typeof(HeatMapExportContext));
			viewRegistry.RegisterViewType(typeof(ExportContext), typeof(ScatterPlot3D), typeof(ScatterPlot3DExportContext));
            viewRegistry.RegisterViewType(typeof(ExportContext), typeof(Application.Mods.ModVisualization), typeof(ModVisualizationExportContext));

			// The same concrete export context classes are registered again as
			// IVisualizationExportSettingsFactory for the same 19 models, in the same order. A
			// model added to or removed from the export context block has to change here too, with
			// the same class.
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(CrossTablePlot), typeof(CrossTableExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(TablePlot), typeof(TablePlotExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(Elteno.Dxp.Application.Visuals.Miniatures.GraphicalTable), typeof(GraphicalTableExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(SummaryTable), typeof(SummaryTableExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(DetailsOnDemandTablePlot), typeof(DetailsOnDemandExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(BarChart), typeof(BarChartExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(ScatterPlot), typeof(ScatterPlotExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(CombinationChart), typeof(CombinationChartExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(LineChart), typeof(LineChartExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(PieChart), typeof(PieChartExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(Treemap), typeof(TreemapExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(ParallelCoordinatePlot), typeof(ParallelCoordinatePlotExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(BoxPlot), typeof(BoxPlotExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(KpiChart), typeof(KpiChartExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(Elteno.Dxp.Application.Visuals.Maps.MapChart), typeof(MapChartExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(WaterfallChart), typeof(WaterfallChartExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(HeatMap), typeof(HeatMapExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(ScatterPlot3D), typeof(ScatterPlot3DExportContext));
			viewRegistry.RegisterViewType(typeof(IVisualizationExportSettingsFactory), typeof(Application.Mods.ModVisualization), typeof(ModVisualizationExportContext));

			// Five export tools are registered, each with null as the second argument: PDF export
			// of a plot, a page and a whole document, and image export of a plot and of a page.
			ToolRegistry toolRegistry = serviceProvider.GetService<ToolRegistry>();
			toolRegistry.Register(new PdfExportPlotTool(), null);
			toolRegistry.Register(new PdfExportPageTool(), null);
			toolRegistry.Register(new PdfExportDocumentTool(), null);
			// The export preview prompt control is registered among the tool registrations. It is
			// another PromptControl2 mapping, like the data prompts above.
			viewRegistry.RegisterViewType(typeof(PromptControl2), typeof(ExportPreviewPrompt), typeof(ExportPreviewPromptControl));
			toolRegistry.Register(new ExportPlotImageTool(), null);
			toolRegistry.Register(new ExportPageImageTool(), null);

			// Notification message views for the script trust error, the untrusted-scripts warning
			// and actionable notifications.
			viewRegistry.RegisterViewType(typeof(INotificationMessageView), typeof(ScriptTrustError), typeof(ScriptTrustErrorMessageView));
			viewRegistry.RegisterViewType(typeof(INotificationMessageView), typeof(UntrustedScriptsWarning), typeof(UntrustedScriptsWarningView));
            viewRegistry.RegisterViewType(typeof(INotificationMessageView), typeof(ActionableNotificationMessage), typeof(ActionableNotificationMessageView));

			// Offscreen-renderable web views, registered only for KpiChart and the three
			// HTML-style areas. Other models have no IOffscreenRenderableWebView mapping in this
			// method.
			viewRegistry.RegisterViewType(typeof(IOffscreenRenderableWebView), typeof(KpiChart), typeof(KpiChartWebView));
			viewRegistry.RegisterViewType(typeof(IOffscreenRenderableWebView), typeof(Elteno.Dxp.Application.Predictives.DiagnosticVisualizationsListArea), typeof(DiagnosticVisualizationsListAreaWebView));
			viewRegistry.RegisterViewType(typeof(IOffscreenRenderableWebView), typeof(Elteno.Dxp.Application.Predictives.PredictiveModelSummaryArea), typeof(PredictiveModelSummaryAreaWebView));
			viewRegistry.RegisterViewType(typeof(IOffscreenRenderableWebView), typeof(Elteno.Dxp.Application.Visuals.HtmlTextArea), typeof(HtmlTextAreaWebView));
		}
	}
}
