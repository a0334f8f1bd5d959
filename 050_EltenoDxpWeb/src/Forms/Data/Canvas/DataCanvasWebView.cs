/*
 * Hosts the data canvas in the web client. It keeps one child view matching the model's ActiveType
 * next to a side-navigation child, and replaces that child whenever the ActiveView property
 * changes. The client scripts it emits carry the child ids: initialize on setup, update after a
 * view change, tearDown on request, and an error dialog for failures reported through the impl.
 * The static Navigate routes a client request to data table or data function selection.
 */
using System.Text;
using log4net;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
    internal sealed class DataCanvasWebView : Dxp.Application.WebView.NestingWebView<Dxp.Data.Canvas.DataCanvas>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataCanvasWebView));

        private readonly Web.DataCanvasWebViewImpl impl;
        private Dxp.Application.WebView.IWebView currentView;
        private readonly SideNavigationWebView sideNavigation;
        private bool visible = false;

        /// <summary>
        /// The error handler and both children are set up before the trigger is registered, so
        /// currentView is already set when initialization or update scripts read its Id.
        /// </summary>
        public DataCanvasWebView(DataCanvasWebViewImpl impl) : base(impl.DataManager.Canvas)
        {
            this.impl = impl;
            this.impl.AssignErrorHandler(HandleException);
            this.sideNavigation = AddChild(new SideNavigationWebView(Model));
            SetNewView();
            
            var trigger = Trigger.CreatePropertyTrigger(Model, Dxp.Data.Canvas.DataCanvas.PropertyNames.ActiveView);

            AddEventHandler(() =>
            {
                SetNewView();
                ScheduleUpdate();
            }, trigger);
        }

        /// <summary>
        /// Disposes the previous child before creating the new one, so at most one canvas view is
        /// attached. An ActiveType without a case throws EnumNotImplementedException.
        /// </summary>
        private void SetNewView()
        {
            // Remove the old view if needed
            if (this.currentView != null)
            {
                this.RemoveAndDisposeChild(currentView);
            }

            // Add a new view
            switch (this.Model.ActiveType)
            {
                case Dxp.Data.Canvas.DataCanvasItemType.DataTable:
                    this.currentView = AddChild(new DataTablesCanvasWebView(this.impl));
                    break;
                case Dxp.Data.Canvas.DataCanvasItemType.DataFunction:
                    this.currentView = AddChild(new DataFunctionsCanvasWebView(this.impl));
                    break;
                case Dxp.Data.Canvas.DataCanvasItemType.DataTableOverview:
                    this.currentView = AddChild(new DataTableOverviewCanvasWebView(this.impl));
                    break;
                default:
                    throw new EnumNotImplementedException<Dxp.Data.Canvas.DataCanvasItemType>(this.Model.ActiveType);
            }
        }

        /// <summary>
        /// The stored value goes into the initialization arguments. It is passed on only when the
        /// current child is a DataTablesCanvasWebView, so other child types never see it.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                this.visible = value;
                if (this.currentView is DataTablesCanvasWebView dataTablesCanvasWebView)
                {
                    dataTablesCanvasWebView.Visible = value;
                }
            }
        }

        public void TearDown() {
            Update(@"Elteno.Data.Canvas.tearDown();");
        }

        /// <summary>
        /// Sends this view's id, the current child's id, the snapshot's active type, visibility and
        /// the side-navigation id, so the client can attach the nested views.
        /// </summary>
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Dxp.Data.Canvas.DataCanvas snapshotNode)
        {
            var initArgs = new InitArgs(
                this.Id,
                this.currentView.Id,
                snapshotNode.ActiveType,
                this.Visible,
                this.sideNavigation.Id
            );

            scriptBuilder.AppendFormat(@"Elteno.Data.Canvas.initialize({0});", initArgs.ToJson());
        }

        /// <summary>
        /// Sends only the current child's id and active type, which is enough for the client to
        /// switch to the new child after SetNewView.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
            var updateArgs = new UpdateArgs(this.currentView.Id, this.Model.ActiveType);

            Update(@"Elteno.Data.Canvas.update({0});", updateArgs.ToJson());
        }

        /// <summary>
        /// Null and canceled exceptions return silently. For other exceptions the message is the
        /// exception's user message, or defaultMessage when that is null, and title and args are
        /// JSON-serialized into the error-dialog call.
        /// </summary>
        private void HandleException(System.Exception exception, string title, string defaultMessage)
        {
            if (exception == null || ExceptionHelper.IsOfType(typeof(CanceledException), exception, true))
            {
                return; // The user cancelled -> don't nag about it.
            }

            var userMessage = ExceptionHelper.GetUserMessage(exception) ?? defaultMessage;

            var args = new JsonBundle();
            args["Message"] = userMessage;

            var script = Localization.FormatInvariant("Elteno.Framework.ErrorDialog.show({0}, {1});",
                                                      JsonSerializer.Serialize(title), JsonSerializer.Serialize(args));
            Update(script);
        }

        /// <summary>
        /// Without "itemType" in args the target defaults to DataTable, and args gains "type" =
        /// "table" before the selection call. DataTableOverview and any other value throw
        /// NotImplementedException.
        /// </summary>
        public static void Navigate(Dxp.Data.Canvas.DataCanvas model, JsonBundle args, DataManager dataManager)
        {
            var targetType = args.GetEnumValue("itemType", Dxp.Data.Canvas.DataCanvasItemType.DataTable);
            switch (targetType)
            {
                case Dxp.Data.Canvas.DataCanvasItemType.DataTable:
                    args["type"] = "table";
                    DataTablesCanvasWebView.SetSelectedDataTableNode(model.DataTables, args, dataManager);
                    break;
                case Dxp.Data.Canvas.DataCanvasItemType.DataFunction:
                    DataFunctionsCanvasWebView.SetSelectedDataFunctionNode(model.DataFunctions, args, dataManager);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
