/*
 * Acts as the root web view of a web analysis. It wires services, child views and menu handlers
 * together, answers client calls, and keeps the document web view in step with the loaded
 * document. The constructor adds child views, installs a menu handler lookup that asks the
 * platform view before the shared items, caches the first button and menu JSON, and subscribes to
 * application events; the matching unsubscriptions go into cleanup for Dispose. OnDocumentChanged
 * replaces the document web view each time the document changes, and many events end in
 * UpdateMenusAndToolbars, often queued on the application thread. Client calls arrive by method
 * name: InvokeModifyCore handles state changes, and InvokeReadOnBackgroundThreadCore answers
 * reads, switching to the application thread where it touches application state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Customization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;

using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using static Elteno.Dxp.Framework.Licenses.Administrator;
using Elteno.Dxp.Framework.Services;

using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Actions;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Forms.Data.Canvas;
using Elteno.Dxp.Web.Mods;
using Elteno.Dxp.Web.Notifications;
using Elteno.Dxp.Web.Search;
using Elteno.Dxp.Web.Menus;
using Elteno.Dxp.Web.ToolBar;
using Elteno.Dxp.Services;

using log4net;

namespace Elteno.Dxp.Web
{
	internal sealed partial class ApplicationWebView : NonDocumentWebView
	{
		public const string InitialStaticWebViewId = "ApplicationWebViewIdForWebAnalysis";

		private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationWebView));

		private readonly ConnectivityService connectivityService;
		private readonly ContentBrowserWebView contentBrowserWebView;
		private readonly DataUserActions dataUserActions;
		private readonly FxPanelWebView fxPanelWebView;
		private readonly LicenseManager licenseManager;
		private readonly ModManagementWebView modManagementWebView;
		private readonly NotificationService notificationService;
		private readonly PanelRegistry panelRegistry;
		private readonly VisualizationPreferences preferences;
		private readonly ToolRegistry toolRegistry;
		private readonly IUploadFileManager uploadFileManager;
		private readonly VisualizationsWebView visualizationsWebView;
		private readonly VisualRegistry visualRegistry;
		private readonly IWebAnalysis webAnalysis;
		private DocumentWebView documentWebView;
		private IAnalysisWebView implSpecificView;
		/// <summary>
		/// Highest modal generation number accepted from the client; guarded by modalLock and reset
		/// to 0 on initialization.
		/// </summary>
		private int modalGeneration;
		private ToolBarWebView toolbarWebView;
		private readonly PreferenceManager preferenceManager;
		private readonly WebViewRegistry webViewRegistry;
		/// <summary>
		/// Collects the event unsubscriptions made in SetupApplicationLifeCycleEvents; Dispose runs
		/// them first.
		/// </summary>
		private readonly Disposables cleanup = new Disposables();
		private readonly object modalLock = new object();

		public ApplicationWebView(IWebAnalysis webAnalysis, IAnalysisWebView implSpecificView, ApplicationPredicates applicationPredicates, bool rebuilding = false) : base(webAnalysis)
		{
			Robustness.ValidateArgumentNotNull("webAnalysis", webAnalysis);
			Robustness.ValidateArgumentNotNull("implSpecificView", implSpecificView);

			this.webAnalysis = webAnalysis;
			this.implSpecificView = AddChild(implSpecificView);
			// Uploads are only available outside the professional client; AddModFromUploadedFile
			// treats a null manager as no upload.
			uploadFileManager = webAnalysis.IsProfessionalClient ? null : webAnalysis.UploadFileManager;

			modManagementWebView = AddChild<ModManagementWebView>(new ModManagementWebView(this.webAnalysis));
			visualizationsWebView = AddChild<VisualizationsWebView>(new VisualizationsWebView(this.webAnalysis, modManagementWebView, AddModVisualizationToActivePageUsingModFile));
			licenseManager = webAnalysis.RequireService<LicenseManager>();
			menuItemRegistry = webAnalysis.RequireService<MenuItemRegistry>();
			notificationService = webAnalysis.RequireService<NotificationService>();
			toolRegistry = webAnalysis.RequireService<ToolRegistry>();
			panelRegistry = webAnalysis.RequireService<PanelRegistry>();
			connectivityService = webAnalysis.RequireService<ConnectivityService>();
			preferenceManager = webAnalysis.RequireService<PreferenceManager>();
			preferences = preferenceManager.GetPreference<VisualizationPreferences>();
			visualRegistry = webAnalysis.RequireService<VisualRegistry>();
			webViewRegistry = webAnalysis.RequireService<WebViewRegistry>();

			if (FeatureToggles.IsInternalBuild)
			{
				AddChild(new FeatureTogglesWebView(webAnalysis));
			}

			// When any web view is unregistered, the client registry is told to drop it too.
			webViewRegistry.WebViewUnregistered += RemoveWebViewFromClientRegistry_Trigger;

			// The shared predicates answer data canvas visibility by asking this view, which in
			// turn asks the current document view.
			applicationPredicates.SetDataCanvasVisibilityPredicate(IsDataCanvasVisible);
			contentBrowserWebView = this.AddChild(new ContentBrowserWebView(
				AnalysisApplication,
				implSpecificView, modManagementWebView, IsDataCanvasVisible,
				AnalysisApplication.Predicates().IsLibraryFavoritesEnabled(),
				HasInitialVisualization,
				AddModFromUploadedFile,
				AddModVisualizationToActivePageUsingModFile,
				preferenceManager.GetPreference<ContentBrowserPreferences>()));

			dataUserActions = AddChild<DataUserActions>(new DataUserActions(this.webAnalysis, this.implSpecificView, this.contentBrowserWebView.AddDataEngine));

			var sharedMenuItems = SharedMenuItems.Build(webAnalysis, applicationPredicates, dataUserActions);
			{
				sharedMenuItems.Add(MenuItemIdentifiers.ShowVisualizationFlyout, MenuItemHandler.CreateClientHandled(
					() =>
					{
						// The visualization flyout is enabled only with a document and while the
						// data canvas is hidden.
						return applicationPredicates.DocumentExists() && !IsDataCanvasVisible();
					},
					manager => { return visualizationsWebView.AnyLicensedVisualizations(); },
					true
				));
				sharedMenuItems.Add(MenuItemIdentifiers.PageLayoutOptions, MenuItemHandler.CreateClientHandled(applicationPredicates.ActivePageExists));

				// Handler lookup order is the platform-specific view first, then the shared items;
				// a key that neither knows gives null.
				menuItemRegistry.AssignHandlerLookup(key =>
				{
					MenuItemHandler handler;
					if (this.implSpecificView != null && this.implSpecificView.TryGetMenuItemHandler(key, out handler))
					{
						return handler;
					}
					if (sharedMenuItems.TryGetValue(key, out handler))
					{
						return handler;
					}
					return null;
				}, rebuilding);
			}

			// Called only after the handler lookup has been assigned.
			contentBrowserWebView.OnMenuItemRegistryInitialized();

			// Menu ids for the bookmark and filter panels are built from the registered panel
			// factories, and the button state and TopBarButtonClicked use them.
			bookmarkPanelMenuItemIdentifier = new MenuItemIdentifier(panelRegistry.FindFactory(PanelTypeIdentifiers.BookmarkPanel2));
			filterPanelMenuItemIdentifier = new MenuItemIdentifier(panelRegistry.FindFactory(PanelTypeIdentifiers.FilterPanel));

			fxPanelWebView = AddChild(new FxPanelWebView(this.webAnalysis, this.implSpecificView, contentBrowserWebView.AddDataEngine));
			AddChild(new TcsLibraryManagerWebView(AnalysisApplication));
			AddChild(new NotificationServiceWebView(AnalysisApplication));
			AddChild(new ManageTrustWebView(AnalysisApplication, true, null));

			// The first button and menu JSON are cached before any client read; license state is
			// updated on the menu registry before the menu bundle is built.
			buttonStateJson = CreateButtonStateBundle().ToJson();
			menuItemRegistry.UpdateLicenses(AnalysisApplication);
			menuStateJson = CreateMenuStateBundle().ToJson();

			toolbarWebView = CreateToolbarWebView();

			SetupApplicationLifeCycleEvents();

			// The document web view is created last, after all children and subscriptions exist,
			// for whatever document is already loaded.
			OnDocumentChanged();
		}

		public AddDataEngine AddDataEngine
		{
			get { return contentBrowserWebView.AddDataEngine; }
		}

		private AnalysisApplication AnalysisApplication
		{
			get { return webAnalysis.AnalysisApplication; }
		}

		private Document Document
		{
			get { return AnalysisApplication.Document; }
		}
		
		/// <summary>
		/// On a parse failure the errors are joined one per line into an error notification, and
		/// the file path is shown only in the professional client.
		/// </summary>
		public void AddModVisualizationToActivePageUsingModFile(string modFilePath, string origin)
		{
			ModDefinition modDefinition;
			string[] deserializationErrors;
			if (ModDefinition.TryCreateFromModFile(modFilePath, out modDefinition, out deserializationErrors))
			{
				ModOrigin modOrigin = ModOrigin.CreateFile(modFilePath);

				// The visualization is placed on the active page through the callback given to
				// AddModWithConfirmation.
				modManagementWebView.AddModWithConfirmation(modDefinition, modOrigin, def =>
					def.AddModVisualizationToActivePage(origin),
					null);
			}
			else
			{
				string deserializationErrorMessage = String.Join(Environment.NewLine, deserializationErrors);
				notificationService.AddErrorNotification(WebControlResources.VisualizationsWebViewController_BrowseLocalModFailed,
					webAnalysis.IsProfessionalClient ? modFilePath : null, deserializationErrorMessage);
			}
		}

		public void AddModVisualizationToActivePageUsingModStream(Stream modStream, string origin)
		{
			ModDefinition modDefinition;
			string[] deserializationErrors;
			if (ModDefinition.TryCreateFromModStream(modStream, out modDefinition, out deserializationErrors))
			{
				// A stream has no file path, so the mod origin is recorded as unknown.
				ModOrigin modOrigin = ModOrigin.CreateUnknown();
				modManagementWebView.AddModWithConfirmation(modDefinition, modOrigin, def => def.AddModVisualizationToActivePage(origin), null);
			}
			else
			{
				string deserializationErrorMessage = String.Join(Environment.NewLine, deserializationErrors);
				notificationService.AddErrorNotification(WebControlResources.VisualizationsWebViewController_BrowseLocalModFailed, null, deserializationErrorMessage);
			}
		}


		/// <summary>
		/// Throws when the platform view is not of the requested type or has been cleared by
		/// Dispose.
		/// </summary>
		public TView GetImplSpecificView<TView>() where TView : class, IAnalysisWebView
		{
			var view = this.implSpecificView as TView;
			if (view == null)
			{
				throw ExceptionHelper.InvalidOperation("No {0} assigned", typeof(TView).Name);
			}
			return view;
		}

		/// <summary>
		/// Services from the platform-specific view take precedence; the base lookup is used when
		/// it returns null or the view has been cleared.
		/// </summary>
		public override object GetService(Type serviceType)
		{
			var service = this.implSpecificView?.GetService(serviceType);
			if (service != null)
			{
				return service;
			}
			return base.GetService(serviceType);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Event unsubscriptions run first; implSpecificView is cleared before the document
				// and toolbar views are torn down.
				cleanup.Dispose();
				if (Document != null)
				{
					Document.CommandHistory.TransactionCompleted -= CommandHistoryTransactionCompleted;
				}
				if (webViewRegistry != null)
				{
					webViewRegistry.WebViewUnregistered -= RemoveWebViewFromClientRegistry_Trigger;
				}
				AnalysisApplication.DocumentChangedViewAware -= OnDocumentChangedDocumentChangedViewAware;
				implSpecificView = null;
				DisposeDocumentWebView();
				DisposeToolBarWebView();
			}

			base.Dispose(disposing);
		}

		protected override string GetContentCore()
		{
			return StringExtensions.Printf("<div id='{0}'></div>", this.Id);
		}
		protected override string GetResizeScript()
		{
			return null;
		}
		/// <summary>
		/// Resetting the generation lets a freshly initialized client's SetModal generations be
		/// accepted again, even if they are lower than ones seen before.
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			lock (modalLock)
			{
				modalGeneration = 0;
			}
			using (DocumentView.BeginUse(this.DocumentView))
			{
				scriptBuilder.Append(GetSetAuthorModeScript());
				// The client receives this view's id plus the web analysis initialization
				// parameters, with the maximize canvas flag added to the bundle.
				JsonBundle bundle = webAnalysis.CreateInitializationParameters().CreateBundle(webAnalysis);
				bundle["IsInMaximizeCanvasMode"] = webAnalysis.IsInMaximizeCanvasMode;
				scriptBuilder.AppendFormat("Elteno.WebAnalysis.initialize('{0}',{1});", this.Id, bundle.ToJson());

				scriptBuilder.Append(GetOnlineStatusScript());
			}
			// Only linux or windows is reported; any OS other than Linux reports windows.
			scriptBuilder.AppendFormat("Elteno.setPlatform('{0}');", RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "linux" : "windows");
		}

		/// <summary>
		/// Dispatches state-changing client calls by exact, case-sensitive method name; each branch
		/// returns, and an unknown name throws with the method and its raw arguments.
		/// </summary>
		protected override void InvokeModifyCore(string method, string args)
		{
			if ("VisibilityChanged".Equals(method, StringComparison.Ordinal))
			{
				// The visibility is applied only when a current analysis view exists; otherwise
				// the call is ignored.
				bool visibility = JsonSerializer.Deserialize<bool>(args);
				var current = AnalysisView.Current;
				if (current != null)
				{
					bool previousVisibility = current.Visible;
					current.Visible = visibility;
					if (Log.IsDebugEnabled)
					{
						Log.Debug(string.Format("Setting analysis view visibility to: {0} previous value was {1}",
						                        visibility, previousVisibility));
					}
				}
				return;
			}

			if ("FileOpen".Equals(method, StringComparison.Ordinal))
			{
				AddDataEngine.FileOpen = JsonSerializer.Deserialize<bool>(args);
				return;
			}
			if ("CancelAddData".Equals(method, StringComparison.Ordinal))
			{
				if (AddDataEngine.IsInProgress)
				{
					AddDataEngine.Cancel();
				}
				return;
			}

			if ("ToggleDataCanvas".Equals(method, StringComparison.Ordinal))
			{
				// A missing visible field counts as false; menus and toolbars are refreshed right
				// away because button state depends on canvas visibility.
				documentWebView?.SetDataCanvasVisible(JsonBundle.Deserialize(args).GetBool("visible", false));
				UpdateMenusAndToolbars();
				return;
			}

			if ("ToggleAuthorMode".Equals(method, StringComparison.Ordinal))
			{
				// Asks the platform view for the opposite of the current author mode.
				implSpecificView?.SetAuthorMode(!webAnalysis.IsInAuthorMode);
				return;
			}

			if ("ToggleVisualizationPropertiesPanel".Equals(method, StringComparison.Ordinal))
			{
				// Toggle visualization properties panel.
				var panelPref = preferenceManager.GetPreference<VisualizationPropertiesPanelPreferences>();
				// The preference is flipped and saved before the panel itself is toggled.
				panelPref.IsVisible = !panelPref.IsVisible;
				panelPref.Save();

				// Update the visualization properties panel.
				webAnalysis?.ToggleVisualizationPropertiesPanel();
				return;
			}

			if ("Undo".Equals(method, StringComparison.Ordinal))
			{
				// Undo and redo are silently ignored without the license or when nothing can be
				// undone or redone.
				if (!licenseManager.IsEnabled(LicensedFeatures.UndoRedo))
				{
					return;
				}

				if (Document != null && Document.CommandHistory.CanUndo())
				{
					Document.CommandHistory.UndoCommand();
				}
				return;
			}
			if ("Redo".Equals(method, StringComparison.Ordinal))
			{
				if (!licenseManager.IsEnabled(LicensedFeatures.UndoRedo))
				{
					return;
				}

				if (Document != null && Document.CommandHistory.CanRedo())
				{
					Document.CommandHistory.RedoCommand();
				}
				return;
			}

			if ("TopBarButtonClicked".Equals(method, StringComparison.Ordinal))
			{
				MenuItemIdentifier id = null;
				// An unknown button name leaves id null and the click is ignored, as is a click on
				// a disabled handler.
				switch (args)
				{
					case "Comments": id = MenuItemIdentifiers.ToggleCommentMode; break;
					case "Bookmarks": id = bookmarkPanelMenuItemIdentifier; break;
                    case "Filters": id = filterPanelMenuItemIdentifier; break;
					case "Properties": id = MenuItemIdentifiers.EditVisualizationProperties; break;
				}
				MenuItemHandler handler;
				if (id != null && menuItemRegistry.TryGetHandler(id, out handler) && handler.IsEnabled())
				{
					handler.Execute();
				}
				return;
			}


			if ("MenuItemClicked".Equals(method, StringComparison.Ordinal))
			{
				ExecuteMenuItemHandler(args);
				return;
			}

			if ("Log".Equals(method, StringComparison.Ordinal))
			{
				var logArgs = JsonBundle.Deserialize(args);
				LogClientIssue(logArgs.GetString("message"), logArgs.GetString("severity"), logArgs.GetBool("notify", false));
				return;
			}

			if ("LogPerformance".Equals(method, StringComparison.Ordinal))
			{
				// Missing fields in each item get defaults: empty strings, and -1 for the document
				// generation.
				if (AnalysisApplication.PerformanceLogger.IsEnabled)
				{
					foreach (JsonBundle item in JsonBundle.Deserialize(args).GetBundles("items"))
					{
						string eventType = item.GetString("eventType", string.Empty);
						DateTime time = item.GetDateTime("timeStamp");
						int docGen = item.GetInt("documentGeneration", -1);
						string nodeId = item.GetString("nodeId", string.Empty);
						string extraData = item.GetString("extraData", string.Empty);
						AnalysisApplication.PerformanceLogger.Log(eventType, time, nodeId, docGen, extraData);
					}
				}
				return;
			}

			if ("LogBrowserTimings".Equals(method, StringComparison.Ordinal))
			{
				var browserTimings = JsonBundle.Deserialize(args).GetBundle("browserTimings");
				Log.DebugFormat("BrowserTimings: {0}", browserTimings.ToJson());
				return;
			}

			if ("ResetPreference".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle bundle = JsonBundle.Deserialize(args);
				String categoryName, subCategoryName, propertyName;

				// All three keys must be present; a missing key or an unknown preference is
				// ignored.
				if (bundle.TryGet("category", out categoryName)
					&& bundle.TryGet("subCategory", out subCategoryName)
					&& bundle.TryGet("name", out propertyName))
				{
					// Let's not give terrible errors for mistakes in the StartPage - just ignore it if no preference was found.
					PreferencePropertyBase preference = preferenceManager.InternalPreferenceManager.GetPreference(categoryName, subCategoryName, propertyName);
					if (preference != null)
					{
						Log.Info("Resetting preference " + categoryName + " > " + subCategoryName + " > " + propertyName);

						preference.Reset();
						preference.Save();
					}
				}
				return;
			}

			if ("EditExternalAction".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle bundle = JsonBundle.Deserialize(args);
				documentWebView?.EditExternalAction(bundle);
				return;
			}
			
			if ("AddExternalAction".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle bundle = JsonBundle.Deserialize(args);
				// Only the service part of the arguments reaches AddExternalAction.
				documentWebView?.AddExternalAction(bundle.GetBundle("service"));
				return;
			}

			if ("RequestAuthToken".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle requestAuthContext = JsonBundle.Deserialize(args);
				string issuerUrl = requestAuthContext.GetString("issuerUrl");
				bool allowChangeIssuer = requestAuthContext.GetBool("allowChangeIssuer", true);
				// The resulting auth context is serialized and returned to the client through a
				// callback script.
				TibcoMeshAuthTokenController.Authenticate(this, issuerUrl, allowChangeIssuer, AddDataEngine.Context.AddDataController, 
					cloudAuthContext => Update("Elteno.Application.returnAuthToken({0});",JsonSerializer.Serialize(cloudAuthContext)));
				return;
			}

			if ("InvokeExternalAction".Equals(method, StringComparison.Ordinal))
			{
				InvokeArgs invokeArgs = InvokeArgs.FromJson(args);
				// Unlike most branches, arguments that cannot be parsed throw an argument
				// exception instead of being ignored.
				if (invokeArgs == null)
				{
					throw ExceptionHelper.Argument("Invoking external action with bad arguments: {0}", args);
				}

				documentWebView?.InvokeExternalAction(invokeArgs);
				return;
			}

			if ("InitializeExportDataToFileWebView".Equals(method, StringComparison.Ordinal))
			{
				documentWebView?.InitializeExportDataToFileWebView();
				return;
			}

			if ("InitializeExportDataToLibraryWebView".Equals(method, StringComparison.Ordinal))
			{
				documentWebView?.InitializeExportDataToLibraryWebView();
				return;
			}

			throw ExceptionHelper.InvalidOperation("Unknown method '{0}' args: {1}", method, args);
		}

		/// <summary>
		/// Answers client reads on a background thread; branches that touch application state run
		/// that part through ApplicationThread.Invoke before building the result.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if ("GetInitScripts".Equals(method, StringComparison.Ordinal))
			{
				return webAnalysis.InitializeClient();
			}

			if ("GetTitle".Equals(method, StringComparison.Ordinal))
			{
				return webAnalysis.GetTitleForWeb();
			}

			if ("SetModal".Equals(method, StringComparison.Ordinal))
			{
				var bundle = JsonBundle.Deserialize(args);
				var gen = bundle.GetInt("generation", 0);
				var validGen = false;
				lock (modalLock)
				{
					// Only a generation newer than any seen before is applied, so stale or
					// reordered modal requests are dropped. Example: with 3 already accepted,
					// generation 2 is ignored and 4 is applied.
					if (gen > modalGeneration)
					{
						modalGeneration = gen;
						validGen = true;
					}
				}
				if (validGen)
				{
					SetModal(bundle.GetBool("modal", false));
				}

				return new NullJsonReadResult();
			}

			if ("GetButtonState".Equals(method, StringComparison.Ordinal))
			{
				// Both reads return the cached JSON without recomputing it.
				return new JsonReadResult(buttonStateJson);
			}
			
			if ("GetMenu".Equals(method, StringComparison.Ordinal))
			{
				return new JsonReadResult(menuStateJson);
			}

			if ("GetCobrandingLandingPageInfo".Equals(method, StringComparison.Ordinal))
			{
				var cobrandingService = this.GetService<CobrandingService>();
				var bundle = new JsonBundle();
				var htmlContent = cobrandingService.CustomLandingPageContent;
				bundle["htmlContent"] = htmlContent;
				return bundle.AsReadResult();
			}

			if ("GetConnectivityStatus".Equals(method, StringComparison.Ordinal))
			{
				return GetConnectivityStatusBundle().AsReadResult();
			}

			if ("ToggleFullScreen".Equals(method, StringComparison.Ordinal))
			{
				bool isFullScreen = false;
				// The toggle runs on the application thread and its result is captured; a missing
				// platform view reports false.
				ApplicationThread.Invoke(() =>
				{
					isFullScreen = implSpecificView?.ToggleFullScreen() ?? false;
				});
				return new JsonBundle
				{
					["isFullScreen"] = isFullScreen
				}.AsReadResult();
			}
			if ("SetMaximizeCanvasMode".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle bundle = JsonBundle.Deserialize(args);
				webAnalysis.IsInMaximizeCanvasMode = bundle.GetBool("isMaximized", false);
				// Only entering maximize mode is logged as a user action.
				if (webAnalysis.IsInMaximizeCanvasMode)
				{
					ApplicationThread.Invoke(() => AnalysisApplication.LogAction(AnalysisAction.MaximizeCanvas, true));
				}
				return new NullJsonReadResult();
			}

			if ("GetViewVersionHistory".Equals(method, StringComparison.Ordinal))
			{
				var bundle = new JsonBundle();
				ApplicationThread.Invoke(() =>
				{
					bundle["analysisGuid"] = this.AnalysisApplication.DocumentManager.DocumentSaveLocation.Id;
					bundle["folderId"] = this.AnalysisApplication.DocumentManager.DocumentSaveLocation.LibraryEntry?.ParentId;
				});
				return bundle.AsReadResult();
			}

			throw ExceptionHelper.InvalidOperation("Unknown method '{0}' args: {1}", method, args);
		}
		/// <summary>
		/// The client's drag-and-drop and light box state is reset on every call, even when no
		/// upload is found.
		/// </summary>
		private void AddModFromUploadedFile(string fileId, string origin)
		{
			IFileUpload upload;
			if (!string.IsNullOrEmpty(fileId) && uploadFileManager != null && uploadFileManager.TryGetUpload(fileId, out upload))
			{
				// The uploaded file and its stream are both disposed once the mod has been read.
				using (IUploadedFile uploadedFile = upload.FetchUploadedFile())
				using (Stream modStream = uploadedFile.OpenRead())
				{
					AddModVisualizationToActivePageUsingModStream(modStream, origin);
				}
			}

			Update("Elteno.DragDropFiles.reset();Elteno.LightBox.hide();");
		}

		/// <summary>
		/// Runs when adding data ends. It acts only when a document exists, at least one table was
		/// added and the first added table has an initial visualization.
		/// </summary>
		private void AfterDataInsertion(object sender, EventArgs<Tuple<AddDataEngine.AddDataResult, bool>> e)
		{
			var addDataResult = e.Value.Item1;
			var excludedColumnsDetected = e.Value.Item2;

			if (Document == null || addDataResult.AddedTables == null || addDataResult.AddedTables.Count == 0)
			{
				return;
			}
			DataTable latestTable = addDataResult.AddedTables[0];

			if (!HasInitialVisualization(latestTable))
			{
				return;
			}

			// When excluded columns were detected the document is auto-configured; otherwise a new
			// auto-configured page is added and made active.
			if (excludedColumnsDetected)
			{
				Document.AutoConfigure();
			}
			else
			{
				Document.ActivePageReference = Document.Pages.AddNewAutoConfigured();
			}

			PreferenceIds.InternalId visualizationId = preferences.InitialVisualization.ToInternal();
			string actionLogOrigin = "Default Visualization";

			// Add map chart for geometry data
			if (FeatureLayerVisualization.IsGeometryTable(latestTable) && licenseManager.IsEnabled(LicensedFeatures.CreateMapChart))
			{
				// Geometry tables get a map chart when that is licensed, ahead of the preferred
				// initial visualization.
				Document.AddInitialVisualization(
					VisualTypeIdentifiers.MapChart2,
					latestTable,
					actionLogOrigin);
			}
			else
			{
				InstalledMod initialMod;
				// The preferred id is tried as an installed mod first, then as a licensed standard
				// visualization; if neither matches, nothing is added.
				if (TryGetInitialMod(visualizationId, out initialMod))
				{
					modManagementWebView.AddModWithConfirmation(initialMod.Definition, initialMod.Origin, mmd => Document.AddInitialMod(mmd, latestTable, actionLogOrigin), null);
				}
				else
				{
					TypeIdentifier visualizationTypeId;
					if (TryGetInitialVisualization(visualizationId, out visualizationTypeId))
					{
						Document.AddInitialVisualization(visualizationTypeId, latestTable, actionLogOrigin);
					}
				}
			}
		}

		private void CommandHistoryTransactionCompleted(object sender, TransactionCompletedEventArgs e)
		{
			// Highlight and streaming transactions do not refresh menus and toolbars.
			if (!e.WasHighlight && !e.WasStreaming)
			{
				UpdateMenusAndToolbarsUsingView();
			}
		}

		/// <summary>
		/// The toolbar model takes the registries, the visuals supported for this client type and
		/// the current author mode; the view is also told whether toolbar customization and
		/// administration are licensed.
		/// </summary>
		private ToolBarWebView CreateToolbarWebView()
		{
			ToolbarShortcutsService toolbarShortcutsService = webAnalysis.RequireService<ToolbarShortcutsService>();
			bool isCustomizeQuickAccessToolbarLicensed = licenseManager.IsEnabled(LicensedFeatures.CustomizeQuickAccessToolbar);
			var toolbarModel = new ToolBar.ToolBar(toolRegistry, panelRegistry, menuItemRegistry, webAnalysis.RequireService<VisualRegistry>(),
				SupportedVisuals.GetSupportedVisuals(webAnalysis.IsProfessionalClient), licenseManager, toolbarShortcutsService, webAnalysis.IsInAuthorMode);
			return AddChild(new ToolBarWebView(webAnalysis, toolbarModel, webAnalysis.RequireService<InstalledMods>(), toolbarShortcutsService, isCustomizeQuickAccessToolbarLicensed,
				licenseManager.IsEnabled(Administrator.Functions.Administrate)));
		}

		private void DisposeDocumentWebView()
		{
			// The field is cleared first, so IsDataCanvasVisible and other callers see no document
			// view while the old one is torn down, removed and disposed.
			var disposeMe = documentWebView;
			this.documentWebView = null;
			if (disposeMe != null)
			{
				disposeMe.TearDown();
				this.RemoveChild(disposeMe);
				disposeMe.Dispose();
			}
		}
		
		private void DisposeToolBarWebView()
		{
			if (toolbarWebView != null)
			{
				RemoveChild(toolbarWebView);
				toolbarWebView.Dispose();
				toolbarWebView = null;
			}
		}

		private string GetSetAuthorModeScript()
		{
			return StringExtensions.Printf("Elteno.setAuthorMode({0});", webAnalysis.IsInAuthorMode ? "true" : "false");
		}

		/// <summary>
		/// The None preference always gives false; otherwise a licensed map chart for geometry
		/// data, a licensed visualization with the preferred id, or an installed mod with that id
		/// each give true.
		/// </summary>
		private bool HasInitialVisualization(DataTable dataTable)
		{
			PreferenceIds.PublicId initialVisualizationPublicId = preferences.InitialVisualization;

			if (initialVisualizationPublicId == VisualizationPreferences.InitialVisualizationNone)
			{
				return false;
			}
			if (FeatureLayerVisualization.IsGeometryTable(dataTable) && licenseManager.IsEnabled(LicensedFeatures.CreateMapChart))
			{
				return true;
			}

			PreferenceIds.InternalId visualizationId = initialVisualizationPublicId.ToInternal();
			TypeIdentifier visualTypeIdentifier;
			InstalledMod _;
			if (TryGetInitialVisualization(visualizationId, out visualTypeIdentifier) || TryGetInitialMod(visualizationId, out _))
			{
				return true;
			}
			// Invalid id
			Log.Warn("Invalid group setting DefaultInitialVisualization: value '" + initialVisualizationPublicId.Id + "' is not an id corresponding to one of the following: licensed visualization, supported visualization, or a pinned mod.");
			return false;
		}

		private void LogClientIssue(string message, string severity, bool notify)
		{
			// Prefers the library path the document was loaded from, then the document manager's
			// title, then a fixed no-document text.
			string GetDocumentName()
			{
				//use in order of first non-null value
				var documentMetadata = AnalysisApplication.DocumentMetadata;
				if (documentMetadata != null)
				{
					var loadedFromLibraryPath = documentMetadata.LoadedFromLibraryPath;
					if (!string.IsNullOrEmpty(loadedFromLibraryPath))
					{
						return loadedFromLibraryPath;
					}
				}

				var docManager = AnalysisApplication.DocumentManager;
				if (docManager != null)
				{
					if (!string.IsNullOrEmpty(docManager.Title))
					{
						return docManager.Title;
					}
				}

				return WebControlResources.ApplicationWebView_LogClientIssue_NoDocument;
			}

			// Any severity other than INFO or WARN gets the error title.
			string NotificationTitle()
			{
				switch (severity)
				{
					case "INFO":
						return WebControlResources.ApplicationWebView_LogClientIssue_Information;
					case "WARN":
						return WebControlResources.ApplicationWebView_LogClientIssue_Warning;
					default:
						return WebControlResources.ApplicationWebView_LogClientIssue_Error;
				}
			}

			var logMessage = StringExtensions.Printf("[{0}]: {1}", GetDocumentName(), message);
			// The title resource is used as a format string, filled with the document name.
			var notificationTitle = StringExtensions.Printf(NotificationTitle(), GetDocumentName());
			// An unknown severity is neither logged nor notified, even though it gets the error
			// title above.
			switch (severity)
			{
				case "INFO":
					Log.Info(logMessage);
					if (notify)
					{
						notificationService.AddInformationNotification(notificationTitle, message);
					}
					break;
				case "WARN":
					Log.Warn(logMessage);
					if (notify)
					{
						notificationService.AddWarningNotification(notificationTitle, message);
					}
					break;
				case "ERROR":
					Log.Error(logMessage);
					if (notify)
					{
						notificationService.AddErrorNotification(notificationTitle, message);
					}
					break;
			}
		}

		/// <summary>
		/// The old document view is always disposed first; with no document author mode is turned
		/// off, otherwise the application determines it.
		/// </summary>
		private void OnDocumentChanged()
		{
			DisposeDocumentWebView();

			var analysis = Document;
			bool isInAuthorMode = analysis != null;
			if (analysis != null)
			{

				var searchWebView = new SearchWebView(this, AnalysisApplication, contentBrowserWebView, () => SupportedVisuals.GetLicensedVisualFactories(visualRegistry, licenseManager, webAnalysis.IsProfessionalClient));
				var actionsFlyoutWebView = new ActionsFlyoutWebView(analysis.ExternalActions, AddDataEngine, false);

				// The canvas and data panel views are passed as factories so DocumentWebView can
				// recreate them on author mode and canvas changes.
				var documentWebView = AddChild(new DocumentWebView(analysis, () => new DataCanvasWebView(this.implSpecificView.CreateDataCanvasImpl(analysis.Data, dataUserActions)), searchWebView, dataPanel => new DataPanelWebView(dataPanel, dataUserActions, licenseManager), actionsFlyoutWebView, AnalysisApplication.InsightServiceEnabled));
				
				this.documentWebView = documentWebView;
				// The new view's initialization script, which includes all its children, is pushed
				// to the client at once.
				Update(documentWebView.GetInitializationScripts());

				// Subscribed once per document; OnDocumentClosing and Dispose remove the handler.
				analysis.CommandHistory.TransactionCompleted += CommandHistoryTransactionCompleted;

				isInAuthorMode = AnalysisApplication.DetermineAuthorMode();
			}
			notificationService.ClearOtherSessions();

			implSpecificView?.SetAuthorMode(isInAuthorMode);
		}

		private void OnDocumentChangedDocumentChangedViewAware(object sender, DocumentChangedEventArgs e)
		{
			UpdateMenusAndToolbars();
		}

		private void RemoveWebViewFromClientRegistry_Trigger(object sender, IWebView webView)
		{
			// Unregistrations that happen on other threads are not forwarded to the client.
			if (ApplicationThread.IsCurrentThreadApplicationThread)
			{
				Update("Elteno.WebView.unregister('{0}');", webView.Id);
			}
		}

		private void OnRootWebControlInitialized()
		{
			// Removing before adding keeps a single subscription when the root control is
			// initialized more than once.
			AnalysisApplication.DocumentChangedViewAware -= OnDocumentChangedDocumentChangedViewAware;
			AnalysisApplication.DocumentChangedViewAware += OnDocumentChangedDocumentChangedViewAware;
			// The forced refresh re-sends the cached state even inside a transaction.
			UpdateMenusAndToolbars(false, true);
			Update(GetOnlineStatusScript());
		}

		/// <summary>
		/// Does nothing without a platform view or when the application is already in the requested
		/// modal state; after the state changes, the platform view is notified asynchronously.
		/// </summary>
		private void SetModal(bool modal)
		{
			var view = implSpecificView;
			if (view == null)
			{
				return;
			}

			if (ApplicationThread.IsModal() == modal)
			{
				return;
			}

			if (modal)
			{
				ApplicationThread.ApplicationEnterModal();
				ApplicationThread.InvokeAsynchronously(view.OnEnterModal);
			}
			else
			{
				ApplicationThread.ApplicationExitModal();
				ApplicationThread.InvokeAsynchronously(view.OnExitModal);
			}
		}

		/// <summary>
		/// Every subscription made here has a matching unsubscription added to cleanup, which
		/// Dispose runs.
		/// </summary>
		private void SetupApplicationLifeCycleEvents()
		{
			AnalysisApplication.DocumentChangedViewAware += OnDocumentChangedInApplication;
			AnalysisApplication.DocumentClosing += OnDocumentClosing;
			AnalysisApplication.DocumentSaved += OnDocumentSaved;
			cleanup.Add(new DisposableAction(() =>
			{
				AnalysisApplication.DocumentChangedViewAware -= OnDocumentChangedInApplication;
				AnalysisApplication.DocumentClosing -= OnDocumentClosing;
				AnalysisApplication.DocumentSaved -= OnDocumentSaved;
			}));

			webAnalysis.AuthorModeChanged += WebAnalysis_AuthorModeChanged;
			webAnalysis.RootWebControlInitialized += OnRootWebControlInitialized;
			
			cleanup.Add(new DisposableAction(() =>
			{
				webAnalysis.AuthorModeChanged -= WebAnalysis_AuthorModeChanged;
				webAnalysis.RootWebControlInitialized -= OnRootWebControlInitialized;
			}));
			var progressService = webAnalysis.RequireService<ProgressService>();
			progressService.AsynchronousProgressesChanged += OnAsynchronousProgressesChanged;
			cleanup.Add(new DisposableAction(() =>
			                                 	{
			                                 		progressService.AsynchronousProgressesChanged -= OnAsynchronousProgressesChanged;
			                                 	}));
			connectivityService.ServerAvailabilityChanged += ConnectivityService_ServerAvailabilityChanged;
			cleanup.Add(new DisposableAction(() =>
												{
													connectivityService.ServerAvailabilityChanged -= ConnectivityService_ServerAvailabilityChanged;
												}));


			menuItemRegistry.PollEnabledChanged += this.UpdateMenusAndToolbarsUsingView;
			cleanup.Add(new DisposableAction(() => menuItemRegistry.PollEnabledChanged -= this.UpdateMenusAndToolbarsUsingView));

			var bookmarkManager = this.RequireService<BookmarkManager>();
			bookmarkManager.CommentsVisibleChanged += OnCommentsVisibleChanged;
			cleanup.Add(new DisposableAction(() => bookmarkManager.CommentsVisibleChanged -= OnCommentsVisibleChanged));

			var visualizationAreaLayoutService = this.RequireService<VisualizationAreaLayoutService>();
			visualizationAreaLayoutService.AvailableVisualizationAreaSizeChanged += OnAvailableVisualizationAreaSizeChanged;
			cleanup.Add(new DisposableAction(() => visualizationAreaLayoutService.AvailableVisualizationAreaSizeChanged -= OnAvailableVisualizationAreaSizeChanged));

			var modDeveloperSettings = this.RequireService<ModDeveloperSettings>();
			modDeveloperSettings.DeveloperModeChanged += this.UpdateMenusAndToolbarsUsingView;
			cleanup.Add(new DisposableAction(() => modDeveloperSettings.DeveloperModeChanged -= this.UpdateMenusAndToolbarsUsingView));

			contentBrowserWebView.OnAddDataEnded += AfterDataInsertion;
			cleanup.Add(new DisposableAction(() => contentBrowserWebView.OnAddDataEnded -= AfterDataInsertion));

			void OnDocumentChangedInApplication(object sender, DocumentChangedEventArgs e)
			{
				OnDocumentChanged();
			}

			void OnDocumentClosing(object sender, ClosingEventArgs<Document> e)
			{
				var document = Document;
				// The current document is captured now; its handler is removed and the document
				// view disposed only when the close actions run.
				e.AddCloseAction(() =>
				{
					document.CommandHistory.TransactionCompleted -= CommandHistoryTransactionCompleted;
					DisposeDocumentWebView();
				});
			}

			void OnDocumentSaved(object sender, DocumentSavedEventArgs e)
			{
				UpdateMenusAndToolbarsUsingView();
			}

			void OnAsynchronousProgressesChanged(object sender, EventArgs e)
			{
				// The count is read on the firing thread, and the client update is queued on the
				// application thread.
				int count = progressService.CurrentAsynchronousProgress.Count;
				ApplicationThread.InvokeAsynchronously(() => Update("Elteno.Application.InfoBar.updateAsyncProgress({0});", count));
			}

			void WebAnalysis_AuthorModeChanged(object sender, EventArgs e)
			{
				// The author mode script goes out before menus are refreshed and before the
				// document view adds or drops its data canvas.
				using (DocumentView.BeginUse(this.DocumentView))
				{
					Update(GetSetAuthorModeScript());
					UpdateMenusAndToolbars();
					documentWebView?.OnAuthorModeChanged(webAnalysis.IsInAuthorMode);
				}
			}

			void OnCommentsVisibleChanged()
			{
				UpdateMenusAndToolbarsUsingView();
				// Hiding comments also closes any open comment and the comments dialog on the
				// client.
				if (!bookmarkManager.CommentsVisible)
				{
					Update("Elteno.Comments.closeComment();Elteno.CommentsToolbar.closeDialog();");
				}
			}

			void OnAvailableVisualizationAreaSizeChanged(object sender, EventArgs e)
			{
				UpdateMenusAndToolbarsUsingView();
			}
		}

		private bool TryGetInitialMod(PreferenceIds.InternalId visualizationId, out InstalledMod initialMod)
		{
			// A missing InstalledMods service counts as no mod.
			InstalledMods installedMods = webAnalysis.GetService<InstalledMods>();
			InstalledMod mod;
			if (installedMods != null && installedMods.TryGet(visualizationId, out mod))
			{
				initialMod = mod;
				return true;
			}
			initialMod = null;
			return false;
		}

		private bool TryGetInitialVisualization(PreferenceIds.InternalId internalId, out TypeIdentifier visualTypeIdentifier)
		{
			// Matches the id against the type names of licensed, supported standard visuals in the
			// Visualization category; the first match wins.
			var supportedStandardVisuals = SupportedVisuals.GetLicensedStandardVisualFactories(visualRegistry, licenseManager, webAnalysis.IsProfessionalClient)
				.Where(vf => vf.VisualCategory == VisualCategory.Visualization);
			visualTypeIdentifier = supportedStandardVisuals.FirstOrDefault(vf => vf.TypeId.Name == internalId.Id)?.TypeId;

			return visualTypeIdentifier != null;
		}
	}
}
