/*
 * Connects one desktop main window to the web page that renders an analysis, turning requests sent
 * by the page into native dialogs, context menus, overlays, help windows and file exports, and
 * sending results back as script calls. The constructor builds one table of menu handlers from the
 * application's own items, registered panels, context tools and help items. Page-bus messages
 * arrive through InvokeModifyCore, are queued to the main form's thread by
 * PerformAsynchronousUiOperation, and are then routed by HandlePageBusTopic: first to a registered
 * view controller, then by subject to one of the private Show/Export methods. OnEnterModal and
 * OnExitModal work as a pair around a shared list of hidden forms, and Dispose releases the menus,
 * the drag-image cancellation source and the web analysis.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Tasks;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Utilities;
using ExportDataToFileControl = Elteno.Dxp.Web.ExportDataToFileControl;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Controls;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Forms.DragDrop;
using Elteno.Dxp.Web.Menus;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.WebView
{
	using AccessControlEntry = global::Elteno.Dxp.Framework.Library.AccessControlEntry;
	using Bookmark = global::Elteno.Dxp.Application.AnalyticItems.Bookmark;
	using FeatureToggles = global::Elteno.Dxp.Internal.FeatureToggles;
	using LicensedFeatures = global::Elteno.Dxp.Framework.Licenses.LicensedFeatures;
	using PropertyName = global::Elteno.Dxp.Framework.DocumentModel.PropertyName;
	/// <summary>
	/// Desktop implementation of the analysis web view, tied to one MainForm and one
	/// FormsWebAnalysis for its whole life; every dialog and menu it opens is parented to that
	/// form.
	/// </summary>
	internal sealed class FormsImplWebView : NonDocumentWebView, IAnalysisWebView
	{
		/// <summary>
		/// Forms made transparent by OnEnterModal. A non-empty list means a modal phase is active,
		/// so a second OnEnterModal throws until OnExitModal has cleared it.
		/// </summary>
		private readonly List<Form> modalHiddenForms = new List<Form>();

		/// <summary>
		/// Created once in the constructor from the same web analysis and only handed out through
		/// the AddDataController property.
		/// </summary>
		private readonly FormsAddDataController addDataController;

		// Main window for this document
		private readonly MainForm mainForm;

		/// <summary>
		/// Handler table looked up by TryGetMenuItemHandler. Dictionary.Add throws on a duplicate
		/// key, so any identifier produced twice by the panel, tool or help loops stops
		/// construction.
		/// </summary>
		private readonly Dictionary<MenuItemIdentifier, MenuItemHandler> menuItems;

		/// <summary>
		/// Latest menu returned by CreateContextMenu; each call disposes the previous one, so at
		/// most one of these menus is alive, and Dispose releases the last.
		/// </summary>
		private ContextMenuStrip contextMenu;

		// WebView and its DOM provides no native drag and drop support. This is used to forward
		// drag and drop events to the WebView
		private BrowserDragDropHandler dragDropHandler;

		// Cancellation source connected to the most recent "UpdateDragImage" request
		// from the web page
		private CancellationTokenSource dragImageCancellationTokenSource;

		// Context menu for page navigation (tabs etc.)
		private ContextMenuStrip navigationContextMenu;

		/// <summary>
		/// Not readonly because Dispose disposes it and sets it to null; members that go through it
		/// cannot be used after disposal.
		/// </summary>
		private FormsWebAnalysis webAnalysis;

		// State
		private FormWindowState beforeFullScreenWindowState;

		/// <summary>
		/// Order matters here: FormsMenuItems.Create must supply the dictionary before panel,
		/// context tool and help entries are added to it. The Update callbacks passed along send
		/// script text back to this view's page.
		/// </summary>
		public FormsImplWebView(MainForm mainForm, FormsWebAnalysis webAnalysis, ApplicationPredicates applicationPredicates) : base(webAnalysis)
		{
			this.webAnalysis = webAnalysis;
			this.mainForm = mainForm;
			// Image URLs for this view come from the shared web server's generator factory.
			this.ImageUrlGeneratorFactory = WebServer.UrlGeneratorFactory;
			this.menuItems = FormsMenuItems.Create(webAnalysis.AnalysisApplication, applicationPredicates, (s) => Update(s));

			// Each registered panel factory gets a menu entry whose action formats the panel
			// type's name into a script call that shows that panel as a popover in the page.
			foreach (var panelFactory in webAnalysis.AnalysisApplication.RequireService<PanelRegistry>().Factories)
			{
				menuItems.Add(new MenuItemIdentifier(panelFactory), MenuItemHandler.Create(webAnalysis.AnalysisApplication, panelFactory, (typeId) => Update("Elteno.PopoverPanel.show('{0}');".Printf(typeId.Name)), applicationPredicates, null));
			}

			// Paste and, below, every context tool are registered with the menu item registry for
			// polling; the other entries are not.
			MenuItemRegistry menuItemRegistry = webAnalysis.RequireService<MenuItemRegistry>();
			menuItemRegistry.RegisterForPolling(MenuItemIdentifiers.EditPaste);

			ToolRegistry toolRegistry = webAnalysis.RequireService<ToolRegistry>();
			IToolHandler toolHandler = webAnalysis.RequireService<IToolHandler>();
			NotificationService notificationService = webAnalysis.RequireService<NotificationService>();

			// The registry calls back once per context tool with the tool and its callback, and
			// each pair becomes both a handler in the table and a polled menu item.
			toolRegistry.ForAllContextTools(() => webAnalysis.AnalysisApplication, (tool, callback) =>
			{
				MenuItemIdentifier menuItemId = new MenuItemIdentifier(tool);
				this.menuItems.Add(menuItemId, MenuItemHandler.Create(tool, callback, toolHandler, notificationService));

				menuItemRegistry.RegisterForPolling(menuItemId);
			});
			this.addDataController = new FormsAddDataController(webAnalysis);
			// Built once here and reused: ShowNavigationContextMenu empties and refills it on
			// every right-click instead of creating a new strip.
			this.navigationContextMenu = new ContextMenuStrip();

			HelpRegistry helpRegistry = webAnalysis.RequireService<HelpRegistry>();

			// Help entries are added only when the help registry has items; the module service is
			// resolved only in that case.
			if (helpRegistry.Count > 0)
			{
				ModulesService modulesService = webAnalysis.AnalysisApplication.RequireService<ModulesService>();

				foreach (var helpItem in helpRegistry.GetHelpItems())
				{
					// The resource path is resolved once, at construction. The second lambda
					// enables the entry only when that path is non-empty; the first opens the
					// item's topic in the compiled help file. Each iteration captures its own
					// helpItem, so every entry keeps its own topic.
					var fullPath = modulesService.GetResourcePath(helpItem.ResourceName);
					MenuItemIdentifier menuItemId = new MenuItemIdentifier(helpItem);
					MenuItemHandler menuItemHandler = MenuItemHandler.CreateConsumerHandler(() => ShowChmHelp(fullPath, helpItem.TopicId), () => !string.IsNullOrEmpty(fullPath));
					this.menuItems.Add(menuItemId, menuItemHandler);
				}
			}
		}

		public Elteno.Dxp.Data.Access.AddData.AddDataController AddDataController
		{
			get
			{
				return this.addDataController;
			}
		}

		/// <summary>
		/// Read through the application on every access, so it always reflects the document the
		/// application currently holds rather than one captured at construction.
		/// </summary>
		private Document Model
		{
			get
			{
				return this.webAnalysis.AnalysisApplication.Document;
			}
		}

		/// <summary>
		/// Does nothing when no document web control exists. Comments are made visible first so the
		/// new comment is not added while comments are hidden; the point stays in client
		/// coordinates.
		/// </summary>
		public void AddNewComment(BookmarkManager bookmarkManager, Point rightClickOnClientPoint)
		{
			DocumentWebControl webControl = webAnalysis.GetWebControl<DocumentWebControl>();
			if (webControl != null)
			{
				if (!bookmarkManager.CommentsVisible)
				{
					bookmarkManager.ToggleCommentsVisible();
				}

				webControl.AddNewCommentInClientCoordinates(rightClickOnClientPoint);
			}
		}

		/// <summary>
		/// Only a Visualization as the active visual opens the dialog; the node id and the click's
		/// X and Y are formatted into the page script call, and any other active visual is ignored.
		/// </summary>
		public void ShowInsightsForMarking(Point rightClickOnClientPoint)
		{
			Visualization visualization = Model.ActiveVisualReference?.As<Visualization>();
			if (visualization != null)
			{
				Update("Elteno.Application.InsightFromMarking.showDialog('{0}',{1},{2});", visualization.DocumentNodeId, rightClickOnClientPoint.X, rightClickOnClientPoint.Y);
			}
		}

		public DataCanvasWebViewImpl CreateDataCanvasImpl(DataManager dataManager, IDataUserActions dataUserActions)
		{
			return new FormsDataCanvasWebViewImpl(dataManager, dataUserActions);
		}

		public FxPanelWebViewImpl CreateFxPanelImpl(Document document)
		{
			return new FormsFxPanelWebViewImpl(document, this);
		}

		/// <summary>
		/// The data user actions receive PerformAsynchronousUiOperation, so work they hand over
		/// runs later on the main form's thread instead of inside the calling request.
		/// </summary>
		public Elteno.Dxp.Web.Forms.Data.DataUserActionsWebView CreateDataUserActionsImpl(DataManager dataManager, AddDataEngine addDataEngine)
		{
			return new FormsDataUserActionsImpl(dataManager, mainForm, this.PerformAsynchronousUiOperation, addDataEngine);
		}

		/// <summary>
		/// BackgroundControlHost is answered from the main form; every other service type is
		/// resolved by the base view.
		/// </summary>
		public override object GetService(Type serviceType)
		{
			if (serviceType == typeof(BackgroundControlHost))
			{
				return mainForm.BackgroundControlHost;
			}

			return base.GetService(serviceType);
		}

		public void InvokeScript(String scriptCode)
		{
			webAnalysis.InvokeScript(scriptCode);
		}

		/// <summary>
		/// Under the async data load debugging toggle nothing is hidden, but the duplicate check
		/// still runs first. Otherwise Disposed is hooked so that disposing the main form mid-modal
		/// still ends the modal state and restores the forms. Every open form except the main form
		/// and the one owning the browser gets opacity 0 and stays open; with the main form, the
		/// browser's form and two tool windows open, the two tool windows are hidden.
		/// </summary>
		public void OnEnterModal()
		{
			if (modalHiddenForms.Count > 0)
			{
				throw ExceptionHelper.InvalidOperation("Already hidden forms");
			}

			if (FeatureToggles.AsyncDataLoadDebugging)
			{
				return;
			}

			mainForm.Disposed += this.MainFormDisposed;

			// When the current browser is not a Control this is null, and only the main form is
			// then left visible.
			Form formThatOwnsBrowser = (mainForm.GetCurrentBrowser() as Control)?.FindForm();
			modalHiddenForms.AddRange(System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f != mainForm && f != formThatOwnsBrowser));

			foreach (var form in modalHiddenForms)
			{
				form.Opacity = 0.0d;
			}
		}

		/// <summary>
		/// Safe to call without a matching OnEnterModal, since removing an unsubscribed handler
		/// does nothing and the list is empty. Forms closed during the modal phase are skipped, and
		/// the list is cleared before restoring so the next OnEnterModal passes its check.
		/// </summary>
		public void OnExitModal()
		{
			mainForm.Disposed -= this.MainFormDisposed;

			var allForms = modalHiddenForms.Where(f => !f.IsDisposed).ToArray();

			modalHiddenForms.Clear();

			foreach (var form in allForms)
			{
				form.Opacity = 1.0d;
			}
		}

		/// <summary>
		/// Only the "review" action, compared ordinally, does anything. It opens the trust dialog
		/// for the script definition or data function definition carried by the notification's
		/// message; any other message type leaves it without effect.
		/// </summary>
		public void OnNotificationAction(Notification notification, string actionName)
		{
			if ("review".EqualsOrdinal(actionName))
			{
				if (notification.Message is ScriptTrustError error)
				{
					Application.ManageTrustDialog.Show(webAnalysis.AnalysisApplication, (IApprovedScriptTrustIdentity) error.ScriptDefinition);
				}

				if (notification.Message is DataFunctionExecutionError dataFunctionExecutionError)
				{
					Application.ManageTrustDialog.Show(webAnalysis.AnalysisApplication, (IApprovedScriptTrustIdentity) dataFunctionExecutionError.DataFunctionDefinition);
				}
			}
		}

		public void PerformAsynchronousUiOperation(Action operation)
		{
			// The operation is queued to the main form's thread and this call returns at once.
			// Cancellation exceptions are swallowed there, so a user cancelling a progress prompt
			// does not surface as an error. Other exceptions still propagate on the UI thread.
			// The current document view (the web view's, in use while its request runs) is
			// captured here and re-established for the operation, which runs after the request.
			var documentView = DocumentView.UnsafeCurrent;
			mainForm.BeginInvoke((Action) (() =>
			{
				try
				{
					// The scope from BeginUse ends when the operation returns or throws, so the
					// captured view is not left active afterwards.
					using (DocumentView.BeginUse(documentView))
					{
						operation();
					}
				}
				catch (ProgressCanceledException)
				{
				}
				catch (OperationCanceledException)
				{
				}
			}));
		}

		public void SetAuthorMode(bool enabled)
		{
			webAnalysis.SetAuthorMode(enabled);
		}

		/// <summary>
		/// A borderless form is taken to be in full screen. Entering stores the window state, drops
		/// a maximized form to Normal so that setting Maximized afterwards is a real state change
		/// made with no border, and logs the action; leaving restores a sizable border and the
		/// stored state. A Maximized window returns to Maximized, a Normal one to Normal. Returns
		/// true only when entering.
		/// </summary>
		public bool ToggleFullScreen()
		{
			MainForm form = mainForm;

			bool isFullScreenMode = false;

			form.SuspendLayout();

			if (form.FormBorderStyle != FormBorderStyle.None)
			{
				this.beforeFullScreenWindowState = form.WindowState;
				if (form.WindowState == FormWindowState.Maximized)
				{
					form.WindowState = FormWindowState.Normal;
				}

				form.FormBorderStyle = FormBorderStyle.None;
				form.WindowState = FormWindowState.Maximized;
				isFullScreenMode = true;
				AnalysisApplication.LogAction(AnalysisAction.FullScreen, true);
			}
			else
			{
				form.FormBorderStyle = FormBorderStyle.Sizable;
				form.WindowState = this.beforeFullScreenWindowState;
			}

			form.ResumeLayout();

			return isFullScreenMode;
		}

		/// <summary>
		/// Plain dictionary lookup; unknown identifiers give false and a null handler.
		/// </summary>
		public bool TryGetMenuItemHandler(MenuItemIdentifier identifier, out MenuItemHandler handler)
		{
			return menuItems.TryGetValue(identifier, out handler);
		}

		/// <summary>
		/// The distribution dialog appears only after Save under a new name or after Save Copy,
		/// with a title matching the action; a plain Save to the same name or any other action
		/// shows nothing.
		/// </summary>
		public void PerformActionAfterSave(LibraryEntry entry, SaveAction action, bool savedWithNewName)
		{
			if ((action == SaveAction.Save && savedWithNewName) || action == SaveAction.SaveCopy)
			{
				using (var dialog = new Application.Library.PublishingResultsDistributionDialog(action == SaveAction.SaveCopy ? Properties.Resources.LibrarySaveCopyTitle : Properties.Resources.LibrarySaveAsTitle, this.RequireService<InternalLibraryManager>(), entry))
				{
					dialog.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Each owned resource is disposed and nulled, so a repeated Dispose skips what is already
		/// released before reaching the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (contextMenu != null)
				{
					contextMenu.Dispose();
					contextMenu = null;
				}

				if (navigationContextMenu != null)
				{
					navigationContextMenu.Dispose();
					navigationContextMenu = null;
				}

				if (dragImageCancellationTokenSource != null)
				{
					dragImageCancellationTokenSource.Dispose();
					dragImageCancellationTokenSource = null;
				}

				if (webAnalysis != null)
				{
					webAnalysis.Dispose();
					webAnalysis = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Passes this view's Id to the page's windows integration so later page calls can be
		/// routed back to this view.
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			scriptBuilder.AppendFormat("Elteno.WebAnalysis.initializeWindowsIntegration('{0}');", this.Id);
		}

		/// <summary>
		/// Only two methods are recognised; any other name is ignored. Page-bus messages that parse
		/// to a topic are queued to the UI thread, so this returns before the topic is handled.
		/// SetWebControlOrigin is applied at once: the origin goes to the background control host
		/// and the web analysis is told its control tree changed.
		/// </summary>
		protected override void InvokeModifyCore(string method, string args)
		{
			PageBusTopic topic;

			if ("PageBusMessage".Equals(method, StringComparison.Ordinal) && ((topic = PageBusTopic.FromJson(args)) != null))
			{
				PerformAsynchronousUiOperation(() => OnPageBusTopic(topic));
			}
			else if ("SetWebControlOrigin".Equals(method, StringComparison.Ordinal))
			{
				Point origin = JsonBundle.Deserialize(args).ToPoint();

				mainForm.BackgroundControlHost.SetWebControlOrigin(origin);
				webAnalysis.OnWebControlTreeChanged();
			}
		}

		/// <summary>
		/// Called off the UI thread, so the drag overlay is created through BeginInvoke on the main
		/// form's thread and an empty bundle is returned at once. Every other method gets null.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if ("HandleDragEnter".Equals(method, StringComparison.Ordinal))
			{
				mainForm.BeginInvoke((Action)(() =>
				{
					// Only one overlay exists per drag; the Disposed handler below nulls the
					// field, so the next drag enter builds a fresh one.
					if (dragDropHandler != null)
					{
						// Nothing to do, current drag and drop was already forwarded to java script
						return;
					}

					// The first callback tells the page, as a literal true or false, whether the
					// drop was deferred to the browser; the second passes the drag data to the
					// page as JSON.
					dragDropHandler = new BrowserDragDropHandler(
						deferedToBrowser => InvokeScript("Elteno.DragDrop.dropFormsClosed({0});".Printf(deferedToBrowser ? "true" : "false")),
						dragData => InvokeScript("Elteno.DragDrop.handleWindowsDragData({0});".Printf(dragData.ToJson())));

					// Clear handler on dispose
					dragDropHandler.Disposed += (object sender, EventArgs eventArgs) => dragDropHandler = null;

					// Display at, and match size with main window
					dragDropHandler.Location = mainForm.PointToScreen(Point.Empty);
					// The overlay starts at the client area's top-left in screen coordinates and
					// takes the main form's outer size.
					dragDropHandler.Size = mainForm.Size;

					dragDropHandler.Show(mainForm);
				}));

				return new JsonBundle().AsReadResult();
			}

			return null;
		}

		/// <summary>
		/// Visits the whole subtree without stopping at a match, so if several nodes share the id
		/// the last one visited is returned; null when none match.
		/// </summary>
		private static DocumentNode GetChildNode(DocumentNode parent, Guid childId)
		{
			DocumentNode foundNode = null;

			parent.ForEachNodeInSubTree<DocumentNode>(node =>
			{
				if (childId.Equals(node.DocumentNodeId))
				{
					foundNode = node;
				}
			});

			return foundNode;
		}

		/// <summary>
		/// A fresh strip is created on every call and the previous one disposed first. Access keys
		/// are fixed in Opening, when the caller's items are already in place.
		/// </summary>
		private ContextMenuStrip CreateContextMenu()
		{
			if (contextMenu != null)
			{
				contextMenu.Dispose();
			}

			contextMenu = new ContextMenuStrip();
			contextMenu.Opening += (sender, args) => Forms.Framework.Utilities.AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(contextMenu);

			return contextMenu;
		}

		/// <summary>
		/// A missing or malformed webViewId makes the Guid constructor throw. The drop only
		/// proceeds when the view is a drop target controller whose model is a Visualization and
		/// the data bundle names a tag, collection and table.
		/// </summary>
		private void HandleDropTag(string json)
		{
			WebViewRegistry webViewRegistry = this.GetService<WebViewRegistry>();
			JsonBundle bundle = JsonBundle.Deserialize(json);
			if (webViewRegistry.TryGetView(new Guid(bundle.GetString("webViewId", null)), out DropTargetAreaControllerWebView controller) && controller.Model is Visualization plot)
			{
				if (DropTargetArea.TryGetTag(bundle.GetBundle("data"), out string tagName, out string collectionName, out string tableName))
				{
					HandleTagDrop(tagName, collectionName, tableName, plot);
				}
			}
		}

		/// <summary>
		/// Requires a marking and a table name matching the plot's table ignoring case, so "Sales"
		/// matches "sales". If the tag intersects tags already on the marked rows the page's
		/// attach-tag popover opens instead; otherwise the tag is attached to the marked rows.
		/// </summary>
		private void HandleTagDrop(string tagName, string collectionName, string tableName, Visualization plot)
		{
			DataSelection dataSelection = plot.PlotDataModel.Marking;

			if (dataSelection == null)
			{
				return;
			}

			var dataTableReference = plot.Data.DataTableReference;
			if (dataTableReference == null || !string.Equals(dataTableReference.Name, tableName, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			TagsColumn tagsColumn = plot.Data.DataTableReference.Columns[collectionName].As<TagsColumn>();
			if (tagsColumn.IntersectsExistingTags(tagName, dataSelection))
			{
				Update("Elteno.Application.TagPanel.InitializeAttachTagPopoverDialog();");
				return;
			}

			tagsColumn.AttachTagToRows(tagName, dataSelection, true);
		}

		/// <summary>
		/// Routing order: console log messages are consumed and dropped; then a message whose JSON
		/// names a registered controller that accepts the topic wins; only then is the subject
		/// matched in the switch. Unknown subjects return false, and the web page panel case
		/// returns the dialog's own result. OnPageBusTopic discards the return value.
		/// </summary>
		private bool HandlePageBusTopic(PageBusTopic topic)
		{
			const string eltenoConsoleLog = "elteno.console.log";
			const string eltenoMultipleViewsPublish = "elteno.multipleviews.publish";

			string subject = topic.Subject;
			string message = topic.Message;

			if (subject == eltenoConsoleLog)
			{
				return true;
			}

			if (JsonBundle.TryDeserialize(message, out JsonBundle bundle) && TryGetController(bundle, out WebViewController controller) && controller.ProxyTopicPublished(topic, bundle))
			{
				// Handled
				return true;
			}

			switch (topic.Subject)
			{
				// Relays the message to every other main form's page; the sender's form is skipped
				// so it does not receive its own message.
				case eltenoMultipleViewsPublish:
					{
						MainForm currentForm = MainForm.Current;

						MainForm.ForEach(form =>
						{
							if (form != currentForm)
							{
								// The message is encoded as a JavaScript string so quotes or line
								// breaks in it cannot end the single-quoted literal early.
								form.InvokeScript("Elteno.MultipleViews.processMessage('" + System.Web.HttpUtility.JavaScriptStringEncode(message) + "');");
							}
						});
						return true;
					}

				case "elteno.visuals.closecontextmenus":
					MainFormManager.CloseAllContextMenus();
					return true;

				case "elteno.visuals.shownavigationcontextmenu":
					ShowNavigationContextMenu(message);
					return true;

				case "elteno.visuals.gotopropertypage":
					ShowPropertyPage(message);
					return true;

				case "elteno.visuals.bookmark.showdropdownmenu":
					ShowBookmarkDropDownMenu(message);
					return true;

				case "elteno.visuals.showhelp":
					mainForm.ShowHelp(JsonBundle.Deserialize(message).GetString("topicId", null));
					return true;

				case "elteno.visuals.bookmark.showadddropdownmenu":
					ShowAddBookmarkDropDownMenu(message);
					return true;

				case "elteno.splitter.show":
					ShowSplitter(message);
					return true;

				case "elteno.application.webpagepanel.configure":
					return Visuals.EditWebPagePanelDialog.Configure(Model.ActivePageReference);

				case "elteno.tabcontrol.showselectpagedropdownmenu":
					ShowSelectPageDropDown(message);
					return true;

				case "elteno.visuals.page.scroll":
					OnPageScroll(message);
					return true;

				case "elteno.visuals.droptag":
					HandleDropTag(message);
					return true;

				case "elteno.visuals.updatedragimage":
					UpdateDragImage(message);
					return true;

				case "elteno.filelinkclicked":
					WebLink.Open(JsonBundle.Deserialize(message).GetString("url", null));
					return true;

				case "elteno.showerrordialog":
					ShowErrorDialog(message);
					return true;

				case "elteno.visuals.tableplot.showprimarykeydialog":
					ShowPrimaryKeyDialog(message);
					return true;

				case "elteno.visuals.showscreencolorpicker":
					// The screen color picker needs the current browser to be an IWebBrowser;
					// otherwise nothing opens, but the topic still counts as handled.
					if (mainForm.GetCurrentBrowser() is IWebBrowser browser)
					{
						Visuals.Coloring.ScreenColorPicker.Show(mainForm, browser);
					}

					return true;

				case "elteno.visuals.showeditpropertiesdialog":
					ShowEditPropertiesDialog(message);
					return true;

				case "elteno.visuals.showeditfolderpermissiondialog":
					ShowEditFolderPermissionDialog(message);
					return true;

				case "elteno.showasyncprogress":
					mainForm.ShowAsyncProgressDialog();
					return true;

				case "elteno.visuals.showexportdatadialog":
					ExportFile(message);
					return true;

				case "elteno.visuals.showdatapropertiesdialog":
					ShowDataPropertiesDialog(message);
					return true;

				case "elteno.visuals.showdescriptiondialog":
					ShowDescriptionDialog();
					return true;

				case "elteno.visuals.showexpressiondialog":
					ShowExpressionDialog(message);
					return true;

				case "elteno.visuals.showdatatablepropertiesdialog":
					ShowDataTablePropertiesDialog();
					return true;

				case "elteno.visuals.showtextwithpropertiesdialog":
					ShowTextWithPropertiesDialog(message);
					return true;

				case "elteno.visuals.showcolumnrelationdialog":
					ShowColumnRelationDialog(message);
					return true;

				case "elteno.visuals.showtrellisaxisadvancedsettingsdialog":
					ShowTrellisAxisAdvancedSettingsDialog(message);
					return true;

				case "elteno.visuals.showkpiaxisadvancedsettingsdialog":
					ShowKpiAxisAdvancedSettingsDialog(message);
					return true;

				case "elteno.visuals.showscaleaxisadvancedsettingsdialog":
					ShowScaleAxisAdvancedSettingsDialog(message);
					return true;

				case "elteno.visuals.showhierarchyaxisadvancedsettingsdialog":
					ShowHierarchyAxisAdvancedSettingsDialog();
					return true;
			}

			return false;
		}

		/// <summary>
		/// Resolves the secondary table by name and parses the main expression against the same
		/// data manager, then asks the visualization's relations for those matching both.
		/// </summary>
		public static IEnumerable<Pair<MatchedColumnRelation, ColumnRelation>> GetMatches(MatchedExpression matchedExpression, Visualization visualization)
		{
			DataManager dataManager = visualization.Context.GetService<DataManager>();
			DataTable dataTable = dataManager.Tables[matchedExpression.SecondaryTableName];
			ColumnExpressionParsed parsedMainExpression = ColumnExpressionParsed.Create(matchedExpression.MainExpression, dataManager);
			return visualization.Data.Relations.GetMatchingRelations(parsedMainExpression, dataTable);
		}

		/// <summary>
		/// Needs an id in the JSON and a used match with that id on the active visualization; a
		/// missing id, visualization or match returns quietly. On OK the dialog's relation is added
		/// to the data manager's column relations.
		/// </summary>
		private void ShowColumnRelationDialog(string json)
		{
			Guid id;
			DataManager dataManager = Model.Data;
			if (JsonBundle.Deserialize(json).TryGetGuid("id", out id))
			{
				var matchedExpression = Model.ActiveVisualization?.Data.Relations.GetUsedMatches().FirstOrDefault(x => x.Id == id);

				if (matchedExpression == null)
				{
					return;
				}

				using (var dialog = Forms.Data.Relations.ColumnRelationDialog.CreateEditRightExpression(
					dataManager,
					matchedExpression.MainTableName,
					matchedExpression.MainExpression,
					matchedExpression.MainTransform,
					matchedExpression.SecondaryTableName))
				{
					if (dialog.ShowDialog(mainForm) == DialogResult.OK)
					{
						dataManager.ColumnRelations.Add(dialog.Relation);
					}
				}
			}
		}

		/// <summary>
		/// The JSON describes a time range and which side was clicked; Start edits the start
		/// expression, any other side the end. Cancelling or leaving a null expression changes
		/// nothing, and so does a target view that is not a streaming data limitation view. The
		/// formatted pair is stored back with the original side.
		/// </summary>
		private void ShowExpressionDialog(string json)
		{
			if (Model.ActiveVisualization is null)
			{
				return;
			}

			VisualizationData plotData = Model.ActiveVisualization.Data;
			var dataTable = plotData.DataTableReference;
			TimeRangeData value = TimeRangeData.FromJson(json);
			string expression = value.Side == Side.Start ? value.Start.Expression : value.End.Expression;

			var expressionContainer = new Visuals.WhenClauseExpression(dataTable)
			{
				Expression = expression
			};

			using (var dialog = new Data.ExpressionDialog(Properties.Resources.LimitDataUsingExpression, expressionContainer, Model.Data, "201005"))
			{
				// The predicate rejects every column, so none are offered in the expression
				// dialog.
				dialog.ColumnIncludePredicate = _ => false;

				if (dialog.ShowDialog(mainForm) != DialogResult.OK)
				{
					return;
				}

				if (expressionContainer.Expression == null)
				{
					return;
				}

				var webViewRegistry = this.RequireService<WebViewRegistry>();
				if (!webViewRegistry.TryGetView(value.WebViewId.Value, out IWebView webView) || !(webView is StreamingDataLimitationWebView streamingDataLimitationView))
				{
					return;
				}

				var formatted = StreamingDataLimitationWebView.FormatData(expressionContainer.Expression, value, plotData);

				streamingDataLimitationView.SetStreamingLimitation(new TimeRangeData(formatted.Item1, formatted.Item2, value.Side));
			}
		}

		/// <summary>
		/// Opens the data table properties on the column relations tab. On OK the plot's where
		/// clause is set from the expression container, which starts as the current clause.
		/// </summary>
		private void ShowDataTablePropertiesDialog()
		{
			if (Model.ActiveVisualization is null)
			{
				return;
			}

			VisualizationData plotData = Model.ActiveVisualization.Data;
			DataManager dataManager = Model.Data;
			var dataTable = plotData.DataTableReference;
			var expressionContainer = new Visuals.WhereClauseExpression(dataTable)
			{
				Expression = plotData.WhereClauseExpression ?? string.Empty
			};
			using (var dialog = new Data.DataTableProperties.DataTablePropertiesDialog(dataManager, dataTable, true))
			{
				dialog.SelectColumnRelationsTab();

				if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					plotData.WhereClauseExpression = expressionContainer.Expression;
				}
			}
		}

		/// <summary>
		/// Visualizations are searched on the active page only. With a ParentId the title belongs
		/// to a KPI inside a KPI chart: the chart is found by ParentId and the KPI by NodeId;
		/// otherwise NodeId names the visualization directly. On OK the edited text becomes the
		/// title expression.
		/// </summary>
		private void ShowTextWithPropertiesDialog(string json)
		{
			IEditTitleDialogData bundle = IEditTitleDialogData.FromJson(json);

			Visualization visualization = null;
			var activePage = Model.ActivePageReference;
			if (activePage is null)
			{
				return;
			}

			// Visuals that are not Visualizations convert to null and are skipped by the null
			// check.
			Visualization FindVisualization(Guid id) => activePage.Visuals.Select(visual => visual.As<Visualization>()).FirstOrDefault(v => v != null && v.DocumentNodeId == id);

			if (bundle.ParentId.HasValue)
			{
				if (FindVisualization(bundle.ParentId.Value) is KpiChart kpiChart)
				{
					visualization = kpiChart.KpiCollection.First(v => v.Visualization.DocumentNodeId == bundle.NodeId).Visualization;
				}
			}
			else
			{
				visualization = FindVisualization(bundle.NodeId);
			}

			if (visualization is null)
			{
				return;
			}

			using (Forms.Data.TextWithPropertiesDialog dialog = new Forms.Data.TextWithPropertiesDialog(visualization.IVisual.TitleExpression, Properties.Resources.DynamicTitleTitle, visualization))
			{
				if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					visualization.IVisual.TitleExpression = dialog.TitleText;
				}
			}
		}

		/// <summary>
		/// On OK the dialog's text replaces the active visualization's description expression; with
		/// no active visualization nothing opens.
		/// </summary>
		private void ShowDescriptionDialog()
		{
			Visualization visualization = Model.ActiveVisualization;
			if (visualization is null)
			{
				return;
			}

			using (Forms.Data.DescriptionWithPropertiesDialog dialog = new Forms.Data.DescriptionWithPropertiesDialog(visualization.DescriptionExpression, Properties.Resources.DynamicDescriptionTitle, visualization))
			{
				if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					visualization.DescriptionExpression = dialog.DescriptionText;
				}
			}
		}

		/// <summary>
		/// Each of the three checks returns quietly: the active visualization must be a trellis
		/// one, the JSON must have trellisAxisType, and the value must parse as an AxisTrayKey.
		/// </summary>
		private void ShowTrellisAxisAdvancedSettingsDialog(string json)
		{
			if (!(Model.ActiveVisualization is TrellisVisualization visualization))
			{
				return;
			}

			if (!JsonBundle.Deserialize(json).TryGet("trellisAxisType", out string value))
			{
				return;
			}

			if (!Enum.TryParse(value, out AxisTrayKey trellisAxisType))
			{
				return;
			}

			// For example "TrellisRow" selects the row axis; keys outside the four trellis keys
			// give null and no dialog.
			TrellisAxis axis = trellisAxisType switch
			{
				AxisTrayKey.TrellisPanel => visualization.Trellis.PanelAxis,
				AxisTrayKey.TrellisRow => visualization.Trellis.RowAxis,
				AxisTrayKey.TrellisColumn => visualization.Trellis.ColumnAxis,
				AxisTrayKey.TrellisPage => visualization.Trellis.PageAxis,
				_ => null,
			};

			if (axis is null)
			{
				return;
			}

			using (var dialog = new Visuals.Plots.AxisAdvancedSettingsDialog(axis))
			{
				dialog.ShowDialog(MainForm.Current);
			}
		}

		/// <summary>
		/// Needs a KPI chart with an active KPI and a kpiAxisType that parses; Time maps to the
		/// KPI's X axis and Tile to its tile axis, anything else to no dialog.
		/// </summary>
		private void ShowKpiAxisAdvancedSettingsDialog(string json)
		{
			if (!(Model.ActiveVisualization is KpiChart visualization))
			{
				return;
			}

			var kpi = visualization.ActiveKpi;
			if (kpi is null)
			{
				return;
			}

			if (!JsonBundle.Deserialize(json).TryGet("kpiAxisType", out string value))
			{
				return;
			}

			if (!Enum.TryParse(value, out KpiAxisType kpiAxisType))
			{
				return;
			}

			Axis axis = kpiAxisType switch
			{
				KpiAxisType.Time => kpi.XAxis,
				KpiAxisType.Tile => kpi.TileAxis,
				_ => null,
			};

			if (axis is null)
			{
				return;
			}

			using (var dialog = new Visuals.Plots.AxisAdvancedSettingsDialog(axis))
			{
				dialog.ShowDialog(MainForm.Current);
			}
		}

		/// <summary>
		/// The active visualization must be a 3D scatter plot or have X/Y axes. Each key is
		/// honoured only for the matching kind: ScaleAxisX on a chart without X/Y axes gives null,
		/// and the 3D keys need a 3D scatter plot.
		/// </summary>
		private void ShowScaleAxisAdvancedSettingsDialog(string json)
		{
			Visualization visualization = Model.ActiveVisualization;
			bool is3dChart = visualization is ScatterPlot3D;
			bool isXyChart = visualization is IXyAxes;
			if (!is3dChart && !isXyChart)
			{
				return;
			}

			if (!JsonBundle.Deserialize(json).TryGet("scaleAxisType", out string value))
			{
				return;
			}

			if (!Enum.TryParse(value, out ScaleAxisType scaleAxisType))
			{
				return;
			}

			ScaleAxisBase axis = scaleAxisType switch
			{
				ScaleAxisType.ScaleAxisX => isXyChart ? ((IXyAxes) visualization).XAxis : null,
				ScaleAxisType.ScaleAxisY => isXyChart ? ((IXyAxes) visualization).YAxis : null,
				ScaleAxisType.ScaleAxis3DX => is3dChart ? ((ScatterPlot3D) visualization).XAxis : null,
				ScaleAxisType.ScaleAxis3DY => is3dChart ? ((ScatterPlot3D) visualization).YAxis : null,
				ScaleAxisType.ScaleAxis3DZ => is3dChart ? ((ScatterPlot3D) visualization).ZAxis : null,
				_ => null,
			};

			if (axis is null)
			{
				return;
			}

			using (var dialog = new Visuals.Plots.AxisAdvancedSettingsDialog(axis))
			{
				dialog.ShowDialog(MainForm.Current);
			}
		}

		/// <summary>
		/// Only a treemap has a hierarchy axis here; any other active visualization opens nothing.
		/// </summary>
		private void ShowHierarchyAxisAdvancedSettingsDialog()
		{
			if (!(Model.ActiveVisualization is Treemap visualization))
			{
				return;
			}

			using (var dialog = new Visuals.Plots.AxisAdvancedSettingsDialog(visualization.HierarchyAxis))
			{
				dialog.ShowDialog(MainForm.Current);
			}
		}

		/// <summary>
		/// Subscribed only between OnEnterModal and OnExitModal; if the main form goes away
		/// mid-modal this ends the application's modal state and restores the hidden forms.
		/// </summary>
		private void MainFormDisposed(object sender, EventArgs e)
		{
			ApplicationThread.ApplicationExitModal();
			OnExitModal();
		}

		/// <summary>
		/// Runs on the UI thread through PerformAsynchronousUiOperation; whether the topic was
		/// handled is not used.
		/// </summary>
		private void OnPageBusTopic(PageBusTopic topic)
		{
			HandlePageBusTopic(topic);
		}

		/// <summary>
		/// Malformed JSON is ignored; otherwise the point becomes the background control host's
		/// scroll offset.
		/// </summary>
		private void OnPageScroll(string message)
		{
			if (JsonBundle.TryDeserialize(message, out JsonBundle bundle))
			{
				mainForm.BackgroundControlHost.SetScrollOffset(bundle.ToPoint());
			}
		}

		/// <summary>
		/// Builds two items: the plain one adds a bookmark with a null argument, the special one
		/// opens the add-bookmark dialog. Shortcut keys Ctrl+B and Ctrl+Shift+B are set on the
		/// items. The point is taken relative to the main form.
		/// </summary>
		private void ShowAddBookmarkDropDownMenu(String json)
		{
			Point location = JsonBundle.Deserialize(json).ToPoint();
			var bookmarkManager = Model.Context.GetService<BookmarkManager>();
			var preferenceManager = Model.Context.GetService<PreferenceManager>();

			var item = new ToolStripMenuItem(Properties.Resources.AddBookmarkContextMenu)
			{
				ShortcutKeys = Keys.B | Keys.Control
			};
			item.Click += (sender, args) => bookmarkManager.AddNew(null);

			var specialItem = new ToolStripMenuItem(Properties.Resources.AddBookmarkSpecialContextMenu)
			{
				ShortcutKeys = Keys.B | Keys.Shift | Keys.Control
			};
			specialItem.Click += (sender, args) =>
			{
				using (var dialog = new Application.AnalyticItems.AddBookmarkSpecialDialog(bookmarkManager, preferenceManager))
				{
					dialog.ShowDialog(this.mainForm);
				}
			};

			ContextMenuStrip contextMenu = CreateContextMenu();
			contextMenu.Items.Add(item);
			contextMenu.Items.Add(specialItem);

			contextMenu.Show(mainForm, location);
		}

		/// <summary>
		/// The location uses left and top, each defaulting to 0. Without a bookmarkId, or when the
		/// bookmark manager does not know it, no menu opens; otherwise BookmarkDropDownMenu fills
		/// the fresh strip and gets InvokeScript to call back into the page.
		/// </summary>
		private void ShowBookmarkDropDownMenu(string json)
		{
			var compound = JsonBundle.Deserialize(json);
			var point = compound.GetBundle("location");
			Point array = new Point(point.GetInt("left", 0), point.GetInt("top", 0));
			if (!compound.TryGetGuid("bookmarkId", out Guid guid))
			{
				return;
			}

			var bookmarkManager = Model.Context.GetService<BookmarkManager>();
			if (!bookmarkManager.TryGetBookmark(guid, out Bookmark bookmark))
			{
				return;
			}

			ContextMenuStrip contextMenu = CreateContextMenu();
			Application.AnalyticItems.BookmarkDropDownMenu menu = new Application.AnalyticItems.BookmarkDropDownMenu(contextMenu, mainForm, bookmarkManager, bookmark, this.InvokeScript);
			menu.InitializeContextMenu();

			contextMenu.Show(mainForm, array);
		}

		/// <summary>
		/// Missing keys reach the error dialog as null; the help file name and Error severity are
		/// fixed here.
		/// </summary>
		private void ShowErrorDialog(string json)
		{
			var bundle = JsonBundle.Deserialize(json);
			Forms.Framework.ErrorDialogBase.ShowErrorDialog(
				this.mainForm,
				bundle.GetString("Title", null),
				bundle.GetString("Message", null),
				bundle.GetString("Details", null),
				bundle.GetString("HelpTopicId", null),
				"elteno.help.client.chm",
				ErrorDialogPromptModel.Severity.Error);
		}

		/// <summary>
		/// A missing tabIndex counts as 0, and the position is read from the same bundle.
		/// </summary>
		private void ShowNavigationContextMenu(string message)
		{
			JsonBundle location = JsonBundle.Deserialize(message);

			int tabIndex = location.GetInt("tabIndex", 0);
			Point position = location.ToPoint();

			ShowNavigationContextMenu(position, tabIndex);
		}

		/// <summary>
		/// Rebuilds the shared navigation menu in sections: rename, then create and copy items,
		/// then delete items, then page panel items, navigation options and page layout. A
		/// separator follows a section only when it added at least one item. With three pages in
		/// Tabs mode, index 1 targets the second page, index 3 returns without a menu, and a
		/// negative index leaves no page so only page-independent items appear.
		/// </summary>
		private void ShowNavigationContextMenu(Point position, int pageIndex)
		{
			var mainForm = this.mainForm;
			AnalysisApplication analysisApplication = webAnalysis.AnalysisApplication;
			MenuItemRegistry menuItems = analysisApplication.RequireService<MenuItemRegistry>();
			Elteno.Dxp.Framework.License.LicenseManager licenseManager = analysisApplication.RequireService<Elteno.Dxp.Framework.License.LicenseManager>();

			Document document = analysisApplication.Document;
			PageManager pageManager = document.PageManager;
			PageCollection pageCollection = pageManager.Pages;

			if (pageIndex >= pageCollection.Count)
			{
				return;
			}

			// Outside Tabs mode the index does not pick the page; the active page is used instead.
			PageNavigationMode navigationMode = pageManager.NavigationMode;
			// Specific page to edit
			Page page = (navigationMode == PageNavigationMode.Tabs) ? (pageIndex < 0 ? null : pageCollection[pageIndex]) : pageManager.ActivePage;

			navigationContextMenu.SuspendLayout();

			// Old items are disposed rather than just removed before the strip is refilled.
			Components.ContextMenuUtilities.DisposeMenuContents(navigationContextMenu);

			var menuItemsCollection = navigationContextMenu.Items;

			// Edit page
			if (licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties) && navigationMode == PageNavigationMode.Tabs && page != null)
			{
				// Rename needs the advanced visualization properties license, Tabs mode and a
				// page, and is always followed by a separator.
				ToolStripMenuItem renamePage = new ToolStripMenuItem(Properties.Resources.UserActionRenamePageText) { Enabled = true };
				renamePage.Click += (sender, args) =>
				{
					using (Forms.Framework.Layout.RenamePageDialog dialog = new Forms.Framework.Layout.RenamePageDialog(page))
					{
						dialog.ShowDialog(mainForm);
					}
				};
				menuItemsCollection.Add(renamePage);

				menuItemsCollection.Add(new ToolStripSeparator());
			}

			// Create
			int sectionItemsCount = 0;
			// Checked once and reused by the create, copy, duplicate, hide and delete items.
			bool licensedToCreatePage = licenseManager.IsEnabled(LicensedFeatures.CreatePage);
			if (licensedToCreatePage && navigationMode == PageNavigationMode.Tabs)
			{
				ToolStripMenuItem newPage = new ToolStripMenuItem(Properties.Resources.MainFormNewPage) { Enabled = true };
				newPage.Click += (sender, args) =>
				{
					AnalysisApplication.LogAction(AnalysisAction.CreatePage, true, arg6: "ContextMenu");
					// The right-clicked page, which may be null, is passed to AddNewPage along
					// with the document.
					UserActions.AddNewPage(document, page, true);
				};
				menuItemsCollection.Add(newPage);

				sectionItemsCount++;
			}

			if (licensedToCreatePage && page != null)
			{
				var copyPage = new ToolStripMenuItem(Properties.Resources.PageTabContextMenuCopyPage) { Enabled = true };
				copyPage.Click += (sender, args) =>
					{
						string pageToClipBoardLabel = "Elteno.Page";
						Data.CopyPageBookmark.CopyPageToClipBoard(page, pageToClipBoardLabel);
					};
				menuItemsCollection.Add(copyPage);

				sectionItemsCount++;
			}

			if (licensedToCreatePage && navigationMode == PageNavigationMode.Tabs && page != null)
			{
				ToolStripMenuItem duplicatePageMenuItem = new ToolStripMenuItem(Properties.Resources.PageTabContextMenuDuplicatePage) { Enabled = true };
				duplicatePageMenuItem.Click += (sender, args) =>
				{
					// The index is read at click time, so moves made after the menu opened are
					// respected. AddDuplicate appends and Move places the copy right after the
					// original inside one transaction: with A, B, C, duplicating B appends B' at
					// index 3 and moves it to 2, giving A, B, B', C.
					int originalIndex = pageCollection.IndexOf(page);

					pageCollection.Transactions.ExecuteTransaction(() =>
					{
						pageCollection.AddDuplicate(page);
						pageCollection.Move(pageCollection.Count - 1, originalIndex + 1);
					});

					AnalysisApplication.LogAction(AnalysisAction.DuplicatePage, true, arg6: "ContextMenu", arg1: page.Title);
				};
				menuItemsCollection.Add(duplicatePageMenuItem);

				sectionItemsCount++;
			}

			if (licensedToCreatePage && navigationMode == PageNavigationMode.Tabs && page != null)
			{
				// The item is checked when the page is hidden; the click logs HidePage or ShowPage
				// from the state before flipping it.
				var hideShowPageItem = new ToolStripMenuItem(Properties.Resources.PageTabContextMenuHidePage) { Enabled = true, Checked = !page.Visible };
				hideShowPageItem.Click += (sender, args) =>
				{
					AnalysisApplication.LogAction(
						page.Visible ? AnalysisAction.HidePage : AnalysisAction.ShowPage,
						true,
						arg6: "contextMenu",
						arg1: page.Title);
					page.Visible = !page.Visible;
				};
				menuItemsCollection.Add(hideShowPageItem);

				sectionItemsCount++;
			}


			// Opening a page in a new window is offered only when multiple views are enabled, with
			// no license check.
			if (analysisApplication.DocumentViewManager.MultipleViewsEnabled && page != null)
			{
				ToolStripMenuItem openInNewWindow = new ToolStripMenuItem(Properties.Resources.PageTabContextMenuOpenInNewWindow) { Enabled = true };
				openInNewWindow.Click += (sender, args) =>
				{
					MainForm.Current.OpenNewWindow(page);
				};
				menuItemsCollection.Add(openInNewWindow);

				sectionItemsCount++;
			}

			if (sectionItemsCount > 0)
			{
				// Separator between sections
				menuItemsCollection.Add(new ToolStripSeparator());
			}

			// Reset so the delete section decides its own trailing separator.
			sectionItemsCount = 0;

			if (licensedToCreatePage && navigationMode == PageNavigationMode.Tabs && page != null)
			{
				ToolStripMenuItem delete = new ToolStripMenuItem(Properties.Resources.PageTabContextMenuDeletePage) { Enabled = true };
				delete.Click += (sender, args) =>
				{
					AnalysisApplication.LogAction(AnalysisAction.DeletePage, true, arg6: "ContextMenu", arg1: page.Title);
					analysisApplication.Document.Pages.Remove(page);
				};
				menuItemsCollection.Add(delete);

				sectionItemsCount++;
			}

			// Delete all is offered in Tabs mode even when no page was right-clicked.
			if (licensedToCreatePage && navigationMode == PageNavigationMode.Tabs)
			{
				ToolStripMenuItem deleteAll = new ToolStripMenuItem(Properties.Resources.DeleteAllPages) { Enabled = true };
				deleteAll.Click += (sender, args) =>
						{
							analysisApplication.Document.Pages.Clear();
						};
				menuItemsCollection.Add(deleteAll);

				sectionItemsCount++;
			}

			if (licensedToCreatePage && navigationMode == PageNavigationMode.Tabs && page != null)
			{
				ToolStripMenuItem deleteOthers = new ToolStripMenuItem(Properties.Resources.DeleteAllPagesButThis) { Enabled = true };
				deleteOthers.Click += (sender, args) =>
				{
					FormsMenuItems.DeleteAllPagesButThis(page);
				};
				menuItemsCollection.Add(deleteOthers);

				sectionItemsCount++;
			}

			if (sectionItemsCount > 0)
			{
				// Separator between sections
				menuItemsCollection.Add(new ToolStripSeparator());
			}

			// Panels
			if (page != null)
			{
				// Page-specific panel items are appended by ContextMenuUtilities directly to the
				// strip.
				Components.ContextMenuUtilities.AddPageContextMenuItems(navigationContextMenu, page);
			}

			// The following commands pertain to forms only
			if (licenseManager.IsEnabled(LicensedFeatures.AdvancedDocumentProperties))
			{
				// A submenu with four navigation modes, each checked when it is the current mode,
				// followed by separate toggles for the navigation bar and status bar positions.
				ToolStripMenuItem pageNavigation = new ToolStripMenuItem(Properties.Resources.MainFormContextMenuPageNavigation);
				menuItemsCollection.Add(pageNavigation);
				var pageNavigationItems = pageNavigation.DropDownItems;

				ToolStripMenuItem pageNavTabs = new ToolStripMenuItem(Properties.Resources.UserAction_PageNavigation_Tabs)
				{
					Enabled = true,
					Checked = navigationMode == PageNavigationMode.Tabs
				};
				pageNavTabs.Click += (sender, args) =>
				{
					document.PageManager.NavigationMode = PageNavigationMode.Tabs;
					AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, arg1: "titledTabs", arg6: "contextMenu");
				};
				pageNavigationItems.Add(pageNavTabs);

				ToolStripMenuItem pageNavStep = new ToolStripMenuItem(Properties.Resources.UserAction_PageNavigation_StepByStep)
				{
					Enabled = true,
					Checked = navigationMode == PageNavigationMode.Links
				};
				pageNavStep.Click += (sender, args) =>
				{
					document.PageManager.NavigationMode = PageNavigationMode.Links;
					AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, arg1: "stepByStep", arg6: "contextMenu");
				};
				pageNavigationItems.Add(pageNavStep);

				ToolStripMenuItem pageNavArrows = new ToolStripMenuItem(Properties.Resources.UserAction_PageNavigation_History)
				{
					Enabled = true,
					Checked = navigationMode == PageNavigationMode.History
				};
				pageNavArrows.Click += (sender, args) =>
				{
					document.PageManager.NavigationMode = PageNavigationMode.History;
					AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, arg1: "historyArrows", arg6: "contextMenu");
				};
				pageNavigationItems.Add(pageNavArrows);

				ToolStripMenuItem pageNavOff = new ToolStripMenuItem(Properties.Resources.UserAction_PageNavigation_Off)
				{
					Enabled = true,
					Checked = navigationMode == PageNavigationMode.Off
				};
				pageNavOff.Click += (sender, args) =>
				{
					document.PageManager.NavigationMode = PageNavigationMode.Off;
					AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, arg1: "off", arg6: "contextMenu");
				};
				pageNavigationItems.Add(pageNavOff);

				// Separator
				pageNavigationItems.Add(new ToolStripSeparator());

				// Each toggle flips the stored flag and logs the new position, top or bottom.
				ToolStripMenuItem moveNavBarOnTop = new ToolStripMenuItem(Properties.Resources.MoveNavToTop)
				{
					Enabled = true,
					Checked = document.PageManager.NavBarOnTop
				};
				moveNavBarOnTop.Click += (sender, args) =>
				{
					document.PageManager.NavBarOnTop = !document.PageManager.NavBarOnTop;
					AnalysisApplication.LogAction(
						AnalysisAction.PageNavigation,
						true,
						arg1: document.PageManager.NavBarOnTop ? "top" : "bottom",
						arg6: "contextMenu");
				};
				pageNavigationItems.Add(moveNavBarOnTop);

				ToolStripMenuItem moveStatusBarOnTop = new ToolStripMenuItem(Properties.Resources.MoveStatusToTop)
				{
					Enabled = true,
					Checked = document.PageManager.StatusBarOnTop
				};
				moveStatusBarOnTop.Click += (sender, args) =>
				{
					document.PageManager.StatusBarOnTop = !document.PageManager.StatusBarOnTop;
					AnalysisApplication.LogAction(
						AnalysisAction.StatusBar,
						true,
						arg1: document.PageManager.StatusBarOnTop ? "top" : "bottom",
						arg6: "contextMenu");
				};
				pageNavigationItems.Add(moveStatusBarOnTop);
			}

			// True only when the target page is the document's active page and the visualization
			// area fits the window; page layout options also need author mode and the dynamic page
			// layout toggle.
			bool statusBarRightClicked = (page == document.ActivePageReference && document.PageManager.Pages.VisualizationAreaSize.FitToWindow);
			if (webAnalysis.IsInAuthorMode && FeatureToggles.DynamicPageLayout && statusBarRightClicked)
			{
				ToolStripMenuItem pageLayout = new ToolStripMenuItem(Properties.Resources.PageNavigationContextMenuPageLayoutOptions) { Enabled = true };
				pageLayout.Click += (sender, args) =>
				{
					ShowPageLayoutOptionsForm();
				};
				menuItemsCollection.Add(pageLayout);
			}

			// Run after all items are added so duplicate or missing access keys are resolved
			// across the finished menu.
			Forms.Framework.Utilities.AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this.navigationContextMenu);

			navigationContextMenu.ResumeLayout();
			navigationContextMenu.Show(mainForm, position);
		}

		// Sends command to WebView to show a dialog for changing page layout
		private void ShowPageLayoutOptionsForm()
		{
			InvokeScript("Elteno.PageLayout.showPageLayoutOptionsDialog();");
		}

		/// <summary>
		/// An unknown table name returns without answering the page. Otherwise the chosen key
		/// columns are applied in a transaction on OK, and in every case the page's replace-value
		/// state is updated with whether the table now has a valid primary key, using the encoded
		/// id.
		/// </summary>
		private void ShowPrimaryKeyDialog(String message)
		{
			DataTable dataTable;
			string id = JsonBundle.Deserialize(message).GetString("id", null);
			string dataTableName = JsonBundle.Deserialize(message).GetString("dataTableName", null);

			if (!Model.Data.Tables.TryGetValue(dataTableName, out dataTable))
			{
				return;
			}

			Forms.Framework.SelectKeyColumnsDialog columnDialog = new Forms.Framework.SelectKeyColumnsDialog(dataTable, dataTable.PrimaryKey, true);
			if (columnDialog.ShowDialog() == DialogResult.OK)
			{
				dataTable.Transactions.ExecuteTransaction(() =>
				{
					dataTable.PrimaryKey = columnDialog.SelectedColumns;
				});
			}

			JsonBundle bundle = new JsonBundle();
			bool hasValidPk = ReplaceValuesBaseTransformation.HasValidPrimaryKey(dataTable);
			bundle.Add("primaryKeyIsMissing", !hasValidPk);

			string code = Localization.FormatInvariant("Elteno.Visuals.Table.Plot.updateReplaceValue('{0}', {1});", System.Web.HttpUtility.JavaScriptStringEncode(id), JsonSerializer.Serialize(bundle));
			InvokeScript(code);
			columnDialog.Dispose();
		}

		/// <summary>
		/// The controller must be found from viewId and provide property dialogs. When the JSON
		/// names a document node, the link text becomes the property name and the node becomes the
		/// target; if the node is not found the dialog still opens, just without a target.
		/// </summary>
		private void ShowPropertyPage(string json)
		{
			if (!JsonBundle.TryDeserialize(json, out JsonBundle bundle))
			{
				return;
			}

			if (!TryGetController(bundle, out IPropertiesDialogProvider controller))
			{
				return;
			}

			Visuals.PropertyContext context = new Visuals.PropertyContext { Path = bundle.GetString("path", null) };

			// Content dialog or property dialog

			if (bundle.TryGetGuid("documentNode", out Guid documentNodeId))
			{
				string linkText = bundle.GetString("text", null);
				context.PropertyName = new PropertyName(linkText);

				DocumentNode child = GetChildNode(Model, documentNodeId);
				if (child != null)
				{
					// Link text equal to the auto-geocoding action text on a layer visualization
					// runs auto-geocoding with progress instead of opening any dialog.
					if (string.Equals(Elteno.Dxp.Application.Properties.Resources.WebMapChart_PlotIssues_CanApplyAutoGeocoding_Action, linkText, StringComparison.Ordinal) && child is LayerVisualization layerVisualization)
					{
						layerVisualization.AutoConfigureGeocodingWithProgress(true, true, true);
						return;
					}

					context.Target = child;
				}
			}

			var dialogProvider = controller as IPropertiesDialogProvider;
			dialogProvider.ShowProperties(context);
		}

		private void ShowSelectPageDropDown(string message)
		{
			JsonBundle bundle = JsonBundle.Deserialize(message);
			Point point = bundle.GetBundle("point").ToPoint();
			var isAuthor = bundle.GetBool("isAuthor", false);
			PageManager pageManager = Model.PageManager;

			// dotnet 4.0 compliant fix, bug in .net, see
			//		https://connect.microsoft.com/VisualStudio/feedback/details/489806/contextmenustrip-refuses-to-dispose-after-the-parent-is-disposed
			//		http://stackoverflow.com/questions/1385853/controlcontextmenustrip-dispose-does-not-dispose-controlcontextmenustrip
			// is to create a new ContextMenuStrip everytime instead of resetting it.
			ContextMenuStrip contextMenu = CreateContextMenu();

			// Authors are offered all pages, hidden ones included; others only visible pages.
			IEnumerable<Page> pages = isAuthor ? pageManager.Pages.AllPages : pageManager.Pages.OnlyVisible;
			foreach (Page childPage in pages)
			{
				var selectPageTitle = childPage.Title;
				// Titles over 75 characters are cut to their first 75 followed by "...", so an
				// 80-character title shows 75 characters plus the dots.
				if (selectPageTitle.Length > 75)
				{
					selectPageTitle = Localization.Format("{0}...", selectPageTitle.Substring(0, 75));
				}

				// Ampersands are escaped so they show literally instead of marking access keys.
				selectPageTitle = Visuals.TextHelper.EscapeAmpersands(selectPageTitle);
				// The tag holds the index in the full page collection, not in the filtered list:
				// with A hidden, B and C visible, a non-author sees B and C tagged 1 and 2, and
				// the click handler selects the right page.
				ToolStripMenuItem childMenu = new ToolStripMenuItem(selectPageTitle)
				{
					Tag = pageManager.Pages.IndexOf(childPage)
				};

				contextMenu.Items.Add(childMenu);

				if (childPage.Equals(pageManager.ActivePage))
				{
					childMenu.Checked = true;
				}
			}

			contextMenu.ItemClicked += (sender, args) =>
			{
				pageManager.Pages.ActivePage = pageManager.Pages[(int) args.ClickedItem.Tag];
			};
			contextMenu.Show(mainForm, point);
		}

		/// <summary>
		/// Missing limits default to 0 and isVertical to false; the overlay covers the main form's
		/// client area in screen coordinates.
		/// </summary>
		private void ShowSplitter(string json)
		{
			JsonBundle bundle = JsonBundle.Deserialize(json);
			Rectangle bounds = bundle.GetBundle("rectangle").ToRectangle();
			string id = bundle.GetString("id", null);
			bool isVertical = bundle.GetBool("isVertical", false);
			int lowerLimit = bundle.GetInt("lowerLimit", 0);
			int upperLimit = bundle.GetInt("upperLimit", 0);
			int[] snapList = bundle.GetIntegerArray("snapList");
			int[] snapIdentifiers = bundle.GetIntegerArray("snapIdentifiers");

			SplitterOverlay splitterOverlay = new SplitterOverlay(mainForm.RectangleToScreen(mainForm.ClientRectangle), bounds, isVertical, lowerLimit, upperLimit, snapIdentifiers, snapList);
			// Each change calls the callback function on the page element with the encoded id,
			// passing the current displacement and the snap identifiers serialized as JSON.
			splitterOverlay.Changed += (sender, args) =>
			{
#pragma warning disable CA1305 // PortingErrorHandling_CA1305_Format
				string code = Localization.FormatInvariant("$('#{0}').each(function(){{ this.callback({1}, {2})}});", System.Web.HttpUtility.JavaScriptStringEncode(id), splitterOverlay.Displacement, JsonSerializer.Serialize(splitterOverlay.SnapIdentifiers));
#pragma warning restore CA1305 // PortingErrorHandling_CA1305_Format
				InvokeScript(code);
			};
			splitterOverlay.Show(this.mainForm);
		}

		/// <summary>
		/// The view id is read from the top level or, failing that, from a nested "settings"
		/// bundle. The registry must know the view and return a controller of the requested type;
		/// otherwise false with a null controller.
		/// </summary>
		private bool TryGetController<TController>(JsonBundle bundle, out TController controller) where TController : class, IWebViewController
		{
			controller = default(TController);

			if (!bundle.TryGetGuid("viewId", out Guid viewId))
			{
				JsonBundle sub = bundle.GetBundle("settings");
				if (sub == null || !sub.TryGetGuid("viewId", out viewId))
				{
					return false;
				}
			}

			WebViewRegistry viewRegistry = this.GetService<WebViewRegistry>();
			if (!viewRegistry.TryGetView(viewId, out IWebView view))
			{
				return false;
			}

			if (!viewRegistry.TryGetController(viewId, out controller))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Cancelling the previous token means only the newest request can change the drag image.
		/// Sizes must be positive with an area below the limit; 800 by 600 gives 480000 and
		/// renders, while a zero width or height clears the image with null.
		/// </summary>
		private void UpdateDragImage(string json)
		{
			if (dragImageCancellationTokenSource != null)
			{
				dragImageCancellationTokenSource.Cancel();
				dragImageCancellationTokenSource.Dispose();
				dragImageCancellationTokenSource = null;
			}

			JsonBundle bundle = JsonBundle.Deserialize(json);
			int width = bundle.GetInt("width", 0);
			int height = bundle.GetInt("height", 0);
			int maxRelevantSize = 2457600;
			if (width * height < maxRelevantSize && width > 0 && height > 0)
			{
				string fragment = bundle.GetString("fragment", null);
				dragImageCancellationTokenSource = new CancellationTokenSource();

				var clipBounds = new Rectangle(0, 0, width, height);
				// The task comes back unstarted, so both continuations are attached before Start
				// runs it.
				Task<Image> renderTask = HtmlToImage.CreateRenderTask(this, clipBounds, out var disposables, fragment, dragImageCancellationTokenSource.Token);

				// Runs on the synchronization context of the calling thread, the main form's
				// thread when reached through a page-bus topic. It is skipped when the task or
				// this token is cancelled, for example by a newer request.
				renderTask.ContinueWith(task => mainForm.UpdateDragImage(task.Result), dragImageCancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext());
				// Render resources are disposed whatever the outcome, including cancellation.
				renderTask.ContinueWith(_ => disposables.Dispose());
				renderTask.Start();
			}
			else
			{
				mainForm.UpdateDragImage(null);
			}
		}

		/// <summary>
		/// Both entries are fetched with the same fields. Cancelling returns without saving. On OK
		/// only the title and description fields are saved and the page's content browser is
		/// refreshed; library errors become an error notification.
		/// </summary>
		private void ShowEditPropertiesDialog(string json)
		{
			JsonBundle bundle = JsonBundle.Deserialize(json);
			bundle.TryGetGuid("id", out Guid folderId);
			bundle.TryGetGuid("parentId", out Guid parentFolderId);

			InternalLibraryManager internalLibraryManager = this.GetService<LibraryManager>().InternalLibraryManager;

			try
			{
				LibraryEntry folder = internalLibraryManager.GetEntry(folderId, LibraryEntry.Fields.Title | LibraryEntry.Fields.Description | LibraryEntry.Fields.Permissions | LibraryEntry.Fields.Type);
				LibraryEntry parentFolder = internalLibraryManager.GetEntry(parentFolderId, LibraryEntry.Fields.Title | LibraryEntry.Fields.Description | LibraryEntry.Fields.Permissions | LibraryEntry.Fields.Type);

				using (var dialog = new Forms.Application.Library.EditLibraryPropertiesDialog(internalLibraryManager, parentFolder, folder))
				{
					if (dialog.ShowDialog() != DialogResult.OK)
					{
						return;
					}

					internalLibraryManager.Save(dialog.Entry.Clone(LibraryEntry.Fields.Title), LibraryEntry.Fields.Title | LibraryEntry.Fields.Description);
					Update("Elteno.Application.ContentBrowser.update();");
				}
			}
			catch (LibraryException libraryException)
			{
				this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.VisualizationFlyout_FailToCreateFolder, libraryException);
			}
		}

		/// <summary>
		/// The raw message text is handed to SaveExpression before the dialog is shown modally.
		/// </summary>
		private void ShowDataPropertiesDialog(string args)
		{
			Data.DataProperties.DataPropertiesDialog dialog = new Data.DataProperties.DataPropertiesDialog(Model.GetService<DataManager>());
			dialog.SaveExpression(args);
			dialog.ShowDialog();
		}

		/// <summary>
		/// The library work runs inside ExecuteLibraryOperationHandleNotExist. The content browser
		/// is refreshed only when that returns true and the dialog was not cancelled. The steps
		/// inside gather the current entries into four groups, show the dialog and then either
		/// clear the explicit permissions or write new ones.
		/// </summary>
		private void ShowEditFolderPermissionDialog(String json)
		{
			Guid folderId;
			JsonBundle bundle = JsonBundle.Deserialize(json);
			bundle.TryGetGuid("id", out folderId);

			LibraryManager libraryManager = this.GetService<LibraryManager>();
			InternalLibraryManager internalLibrayManager = libraryManager.InternalLibraryManager;
			LibraryEntry currentFolder = internalLibrayManager.GetEntry(folderId, LibraryEntry.Fields.Title | LibraryEntry.Fields.Description | LibraryEntry.Fields.Permissions | LibraryEntry.Fields.Type);

			bool hasModifyRights = false;
			bool canceled = false;
			bool inherit = false;
			Forms.Application.Administration.Group accessMembers = new Forms.Application.Administration.Group("access");
			Forms.Application.Administration.Group browseMembers = new Forms.Application.Administration.Group("browse");
			Forms.Application.Administration.Group modifyMembers = new Forms.Application.Administration.Group("modify");
			Forms.Application.Administration.Group fullMembers = new Forms.Application.Administration.Group("full");
			List<AccessControlEntry> acls = null;
			Permissions userEntry = Permissions.None;

			LibraryException pex = null;
			if (!Forms.Application.Library.LibraryUtilities.ExecuteLibraryOperationHandleNotExist(() =>
			{
				Forms.Application.Administration.IUserDirectoryHandler userDirectoryHandler = new Forms.Application.Administration.UserDirectoryHandler(this);

				acls = internalLibrayManager.GetAccessControlEntries(currentFolder);

				// The user's own permissions come from the folder when it has the item type field;
				// otherwise they are read from a fresh fetch of the same id with that field, and
				// stay None if it returns null.
				if (currentFolder.HasField(LibraryEntry.Fields.ItemType))
				{
					userEntry = currentFolder.Permissions;
				}
				else
				{
					LibraryEntry parent = null;

					Forms.Application.Library.LibraryUtilities.ExecuteLibraryOperation(() =>
					{
						parent = internalLibrayManager.TryGetEntry(currentFolder.Id, LibraryEntry.Fields.ItemType);
					});
					if (parent != null)
					{
						userEntry = parent.Permissions;
					}
				}

				// Holding Execute permission on the folder gives the user rights to modify its
				// permissions in the dialog.
				if ((userEntry & Permissions.Execute) != 0)
				{
					hasModifyRights = true;
				}

				foreach (AccessControlEntry ace in acls)
				{
					Guid inherited = ace.InheritedFrom;
					// One entry inherited from any other entry is enough to mark the whole folder
					// as inheriting.
					if (!inherited.Equals(currentFolder.Id))
					{
						inherit = true;
					}

					Forms.Application.Administration.IPrincipal principal;
					if (ace.Principal is GroupPrincipal)
					{
						principal = new Forms.Application.Administration.Group((GroupPrincipal) ace.Principal);
					}
					else
					{
						principal = new Forms.Application.Administration.User((UserPrincipal) ace.Principal);
					}

					// Each principal goes only into the highest group its permissions include,
					// checked Execute, Modify, Browse, then View; Browse plus View lands in
					// browse, and entries with none of the four are dropped.
					Permissions permissions = ace.Permissions;
					if ((permissions & Permissions.Execute) != 0)
					{
						fullMembers.Add(principal);
						continue;
					}

					if ((permissions & Permissions.Modify) != 0)
					{
						modifyMembers.Add(principal);
						continue;
					}

					if ((permissions & Permissions.Browse) != 0)
					{
						browseMembers.Add(principal);
						continue;
					}

					if ((permissions & Permissions.View) != 0)
					{
						accessMembers.Add(principal);
						continue;
					}
				}

				Forms.Application.Library.SetFolderPermissionsDialog setFolderPermissionsDialog = new Forms.Application.Library.SetFolderPermissionsDialog(
					currentFolder.Title,
					currentFolder.IsRoot,
					inherit,
					accessMembers,
					browseMembers,
					modifyMembers,
					fullMembers,
					userDirectoryHandler,
					hasModifyRights);
				if (setFolderPermissionsDialog.ShowDialog(MainForm.Current) != DialogResult.OK)
				{
					canceled = true;
					return;
				}

				// Choosing inheritance clears all explicit permissions on the folder; otherwise
				// the dialog's four groups replace the local ones and are written back.
				if (setFolderPermissionsDialog.InheritPermissions)
				{
					internalLibrayManager.AccessControlManager.ClearAllPermissions(currentFolder.Id, false);
				}
				else
				{
					inherit = setFolderPermissionsDialog.InheritPermissions;
					accessMembers = setFolderPermissionsDialog.AccessMembers;
					browseMembers = setFolderPermissionsDialog.BrowseMembers;
					modifyMembers = setFolderPermissionsDialog.ModifyMembers;
					fullMembers = setFolderPermissionsDialog.FullMembers;

					// Groups are processed from highest to lowest with one shared set, so a
					// principal listed in several groups keeps only its highest permissions. Each
					// group's permission set includes all lower ones.
					List<AccessControlEntry> entries = new List<AccessControlEntry>();
					Set<string> alreadyAddedPrincipals = new Set<string>();

					entries.AddRange(CreateAcls(currentFolder, Permissions.View | Permissions.Browse | Permissions.Modify | Permissions.Execute, fullMembers, alreadyAddedPrincipals));
					entries.AddRange(CreateAcls(currentFolder, Permissions.View | Permissions.Browse | Permissions.Modify, modifyMembers, alreadyAddedPrincipals));
					entries.AddRange(CreateAcls(currentFolder, Permissions.View | Permissions.Browse, browseMembers, alreadyAddedPrincipals));
					entries.AddRange(CreateAcls(currentFolder, Permissions.View, accessMembers, alreadyAddedPrincipals));
					internalLibrayManager.AccessControlManager.SetPermissions(currentFolder.Id, entries);
				}
			}, currentFolder.Title, mainForm, out pex) || canceled)
			{
				return;
			}

			Update("Elteno.Application.ContentBrowser.update();");
		}

		/// <summary>
		/// Adds one entry per principal not already in the shared set and records it there; for
		/// example, with u1 in full and u1 and u2 in modify, u1 is written as full and only u2 as
		/// modify. The folder id is passed for both id arguments of every entry.
		/// </summary>
		private static List<AccessControlEntry> CreateAcls(LibraryEntry selectedFolder, Permissions p, Forms.Application.Administration.Group permissions, Set<string> alreadyAddedPrincipals)
		{
			List<AccessControlEntry> aclsToSave = new List<AccessControlEntry>();
			foreach (var principalWithSamePermissions in permissions)
			{
				if (!alreadyAddedPrincipals.Contains(principalWithSamePermissions.Id))
				{
					EltenoPrincipal principal = new EltenoPrincipal();
					principal.guid = principalWithSamePermissions.Id;
					principal.name = principalWithSamePermissions.Name;
					AccessControlEntry acl = new AccessControlEntry(selectedFolder.Id, selectedFolder.Id, p, principal);
					aclsToSave.Add(acl);

					alreadyAddedPrincipals.Add(principalWithSamePermissions.Id);
				}
			}

			return aclsToSave;
		}

		/// <summary>
		/// Arguments are parsed before the document check. With no licensed writers an error dialog
		/// ends the export. A requested format narrows the list to the first writer whose format
		/// string occurs in it. Then either the whole named table or one visual on the active page
		/// is exported.
		/// </summary>
		private void ExportFile(string args)
		{
			AnalysisApplication application = this.webAnalysis.AnalysisApplication;
			Document currentDocument = application.Document;
			ExportDataToFileControl.Arguments arguments = ExportDataToFileControl.Arguments.FromJson(args);

			if (currentDocument == null)
			{
				return;
			}

			// Available Export Data Formats
			var dataWriterFactories = application.RequireService<LicensedDataWriterRegistry>().GetOrderDataWriters(false);

			if (dataWriterFactories.Count == 0)
			{
				// No output writer found
				Forms.Framework.ErrorDialog.ShowDialog(ProductConstants.ProductCaption, Properties.Resources.Export_NoOutputFileFormatsFound, null);
				return;
			}

			if (!String.IsNullOrEmpty(arguments.FileFormat))
			{
				// Find the file format
				var dataWriterFactory = dataWriterFactories.FirstOrDefault<DataWriterFactory>(factory =>
				{
					// This is a substring test on the requested format text, so the first factory
					// whose format string appears anywhere in it is chosen.
					return arguments.FileFormat.Contains(ExportDataWebView.GetFileFormatAsString(factory));
				});

				// format the dataWriterFactories to contain the file extensions of the single dataWriterFactory in case we encountered one or none.
				dataWriterFactories = new List<DataWriterFactory>() { dataWriterFactory };
			}

			// Export data from selected data table
			if (arguments.ExportDataFromTable ?? false)
			{
				// Every column of the named table is exported, limited to the data selection named
				// in the arguments.
				string dataTableName = arguments.SelectedTableName;
				DataTable table = currentDocument.Data.Tables[dataTableName];
				DataSelection selection = currentDocument.Data.GetSelection(arguments.DataSelection);

				List<string> columns = new List<string>();

				foreach (DataColumn column in table.Columns)
				{
					columns.Add(column.Name);
				}

				ExportData(dataWriterFactories, table, columns, selection);
			}
			else
			{
				// A visual must be exportable and match both title and id, so visuals sharing a
				// title are told apart by id.
				Page page = application.Document.PageManager.ActivePage;

				// Select visualisation. If there are multiple visualisation with the same name, select the correct visualisation by their id
				var visualToExport = page.Visuals.FirstOrDefault<Visual>(v => ApplicationPredicates.IsVisualExportable(v) && v.Title == arguments.SelectedVisualizationName && v.Id == arguments.SelectedVisualizationId);

				DetailsOnDemandTablePlot detailsPlot = null;

				// When no visual matches, the visible details-on-demand table is used if its title
				// matches ignoring case.
				if (visualToExport == null && (page.DetailsOnDemandPanel.Visible && page.DetailsOnDemandPanel.ActiveTablePlot.Title.ToLower() == arguments.SelectedVisualizationName.ToLower()))
				{
					detailsPlot = page.DetailsOnDemandPanel.ActiveTablePlot;
				}

				bool onlyMarked = arguments.ExportMarkedItemsForVisualization ?? false;

				if (visualToExport != null || detailsPlot != null)
				{
					// A table plot exports its own table columns; a found visual that is not a
					// table plot takes the details export below, and nothing happens when neither
					// is found.
					var tablePlot = visualToExport?.As<Visualization>() as TablePlotBase ?? detailsPlot;
					if (tablePlot != null)
					{
						List<string> columns = new List<string>();

						foreach (TableColumn column in tablePlot.TableColumns)
						{
							columns.Add(column.Name);
						}

						this.ExportData(dataWriterFactories, tablePlot, columns, onlyMarked);
					}
					else
					{
						// Details are always written with the spreadsheet writer, whatever format
						// narrowing happened above.
						this.ExportPlotDetails(visualToExport.As<Visualization>(), onlyMarked);
					}
				}
			}
		}

		// Export Data of data table
		private void ExportData(IList<DataWriterFactory> dataWriterFactories, DataTable table, IList<string> columns, DataSelection selection)
		{
			// The table's name suggests the initial file name.
			string initialFileName = GetExportFileName(table.Name);

			Forms.Framework.Utilities.SaveFileHelper.SaveFileAs(
				Properties.Resources.ProgressTitle_ExportData,
				GlobalDataWriterRegistry.GetSupportedFileExtensionsFilter(dataWriterFactories),
				null,
				null,
				initialFileName,
				true,
				param =>
				{
					// The save dialog's filter index is 1-based and the filter was built from the
					// same list, so choosing the second filter gives index 2 and the factory at
					// position 1.
					DataWriterFactory dataWriterFactory = dataWriterFactories[param.FilterIndex - 1];

					webAnalysis.AnalysisApplication.GetService<ProgressService>().ExecuteWithProgress(
						Properties.Resources.ProgressTitle_ExportData,
						Localization.Format(Properties.Resources.ProgressDescription_ExportDataWithName, System.IO.Path.GetFileName(param.Filename)),
						() =>
						{
							ExportHandler.ExportDataTableToDisk(dataWriterFactory, table, columns, selection, param.Filename, ExportDataLimitValidator);
						});
				});
		}

		// Export Data of Visualization
		private void ExportData(IList<DataWriterFactory> dataWriterFactories, TablePlotBase plot, IList<string> columns, bool onlyMarked)
		{
			// Same flow as the table export, but columns are the plot's columns and onlyMarked
			// limits the export to marked rows.
			string initialFileName = GetExportFileName(plot.Title);

			Forms.Framework.Utilities.SaveFileHelper.SaveFileAs(
				Properties.Resources.ProgressTitle_ExportData,
				GlobalDataWriterRegistry.GetSupportedFileExtensionsFilter(dataWriterFactories),
				null,
				null,
				initialFileName,
				true,
				param =>
				{
					// The filter index maps to the factory at the same position, one lower.
					DataWriterFactory dataWriterFactory = dataWriterFactories[param.FilterIndex - 1];

					webAnalysis.AnalysisApplication.GetService<ProgressService>().ExecuteWithProgress(
						Properties.Resources.ProgressTitle_ExportData,
						Localization.Format(Properties.Resources.ProgressDescription_ExportDataWithName, System.IO.Path.GetFileName(param.Filename)),
						() =>
						{
							ExportHandler.ExportTablePlotToDisk(dataWriterFactory, plot, columns, onlyMarked, param.Filename, ExportDataLimitValidator);
						});
				});
		}

		/// <summary>
		/// A null or empty name becomes the untitled text before SanitizeFileName is applied with
		/// 100 as its second argument.
		/// </summary>
		private static string GetExportFileName(string initialFileName)
		{
			if (string.IsNullOrEmpty(initialFileName))
			{
				initialFileName = Properties.Resources.FileUntitledText;
			}
			return InternalIOUtilities.SanitizeFileName(initialFileName, 100);
		}

		/// <summary>
		/// Called during export with the limit results. With no limit exceeded it returns and the
		/// export continues; otherwise one message covers rows, columns or both, and a Yes/No
		/// prompt asks to continue.
		/// </summary>
		private void ExportDataLimitValidator(bool rowsOverLimit, int maxRowsCount, bool columnsOverLimit, int maxColumnCount)
		{
			string errorMessage;
			if (columnsOverLimit && rowsOverLimit)
			{
				errorMessage = Localization.Format(Forms.Properties.Resources.Export_ColumnRowLimit, maxRowsCount, maxColumnCount);
			}
			else if (columnsOverLimit)
			{
				errorMessage = Localization.Format(Forms.Properties.Resources.Export_ColumnLimit, maxColumnCount);
			}
			else if (rowsOverLimit)
			{
				errorMessage = Localization.Format(Forms.Properties.Resources.Export_RowLimit, maxRowsCount);
			}
			else
			{
				return;
			}

			// Prompt for confirmation
			MessageBoxPromptModel promptModel = new MessageBoxPromptModel(errorMessage, Forms.Properties.Resources.ProgressTitle_ExportData, MessageBoxPromptModel.MessageBoxButtons.YesNo);
			// Any answer other than Ok throws ProgressCanceledException to stop the export;
			// PerformAsynchronousUiOperation swallows that exception type if it reaches there.
			if (webAnalysis.AnalysisApplication.GetService<PromptService>().Prompt(promptModel) != PromptResult.Ok)
			{
				throw new ProgressCanceledException();
			}
		}

		// Export details
		private void ExportPlotDetails(Visualization plot, bool exportMarkedItems)
		{
			// Uses the spreadsheet writer only; the dialog's filter lists just that writer and the
			// dialog gets a null title.
			AnalysisApplication application = this.webAnalysis.AnalysisApplication;
			DataWriterFactory dataWriterFactory = application.RequireService<LicensedDataWriterRegistry>().GetDataWriterFactory(DataWriterTypeIdentifiers.SpreadsheetDataWriter);
			string initialFileName = GetExportFileName(plot.Title);

			Forms.Framework.Utilities.SaveFileHelper.SaveFileAs(
				null,
				GlobalDataWriterRegistry.GetSupportedFileExtensionsFilter(new List<DataWriterFactory>() { dataWriterFactory }),
				null,
				null,
				initialFileName,
				true,
				param =>
				{

					application.GetService<ProgressService>().ExecuteWithProgress(
						Properties.Resources.ProgressTitle_ExportData,
						Properties.Resources.TopLevelProgressDescription_ExportData,
						() =>
						{
							ExportHandler.ExportVisualizationDetailsToDisk(plot, param.Filename, exportMarkedItems);
						});
				});
		}

		/// <summary>
		/// Opens the compiled help file at the given topic id with no owner control; help menu
		/// handlers built in the constructor call this.
		/// </summary>
		internal static void ShowChmHelp(string fullPath, string topicId)
		{
			Help.ShowHelp(null, fullPath, HelpNavigator.TopicId, topicId);
		}
	}
}
