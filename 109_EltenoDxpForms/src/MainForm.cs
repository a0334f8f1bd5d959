/*
 * Hosts one top-level analysis window that owns an AnalysisView and shows the analysis in a web
 * browser. The browser is either embedded as a child control or shown as a separate transparent
 * overlay window owned by the form. The constructor wires up the services and registers the form
 * with MainFormManager, and BuildApplicationWebView has to create the ApplicationWebView before
 * Load creates the browser from it. At run time the form filters mouse messages, polls menu state
 * on idle no more than once every 500 ms, and sends keyboard shortcuts through the menu registry.
 * Only the last open window asks about unsaved changes and closes the document, and Dispose tears
 * everything down inside the view's use scope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Application.AnalyticItems;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Menus;
using Settings = Elteno.Dxp.Forms.Application.MainFormSettings;

namespace Elteno.Dxp.Forms
{
	using ColorMap = System.Drawing.Imaging.ColorMap;
	/// <summary>
	/// Main window shell. It also acts as a nested drop target, an application-wide message filter,
	/// a source of its window handle for other threads, and the source of the author-mode flag,
	/// which it reads from webAnalysis.
	/// </summary>
	internal class MainForm : SnapshotableForm, IHierarchicalDropTarget, IMessageFilter, ISafeWindowHandle, IAuthorModeProvider
	{
		private readonly AnalysisApplication analysisApplication;
		private readonly AnalysisView analysisView;
		private readonly ApplicationThread applicationThread;
		private readonly BackgroundControlHost backgroundControlHost;
		private readonly MenuItemRegistry menuItemRegistry;
		private readonly PreferenceManager preferenceManager;
		private readonly ProgressService progressService;
		private readonly VisibilityManager visibilityManager;
		private readonly WebViewRegistry webViewRegistry;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(MainForm));
		/// <summary>
		/// Set only by BuildApplicationWebView. Most browser, drag-drop and add-data members read
		/// it without a null check, so they rely on that call having been made.
		/// </summary>
		private ApplicationWebView applicationWebView;
		/// <summary>
		/// The embedded browser. CreateAnalysisBrowser sets either this field or browserOverlay,
		/// depending on the mode, and DisposeAnalysisBrowser clears both.
		/// </summary>
		private ApplicationWebViewControl applicationWebViewControl;
		private AsyncProgressDialog asyncProgressDialog;
		private TaskBarList taskBarList;
		/// <summary>
		/// The overlay browser window. Whenever it is non-null, members such as GetCurrentBrowser
		/// and AddNewComment use it in preference to the embedded control.
		/// </summary>
		private TransparentBrowser browserOverlay;
		private IDisposable documentTitleListener;
		private IDisposable dragImage;
		/// <summary>
		/// Set once the first background control is added while the windowed browser is in use, so
		/// that the browser is rebuilt in overlay mode. OnDocumentChanged and
		/// ToggleBrowserImplementation clear it again.
		/// </summary>
		private bool forceBrowserOverlay;
		/// <summary>
		/// Set by Exit after the user has already been asked to save, so that OnFormClosing does
		/// not ask a second time.
		/// </summary>
		private bool supressQueryForUnsavedChanges;
		private SystemContextMenu systemContextMenu;
		private TransparentOverlay transparentOverlay;
		private FormsWebAnalysis webAnalysis;
		/// <summary>
		/// Time of the last menu poll in ApplicationIdle. It is used to throttle polling to once
		/// per 500 ms.
		/// </summary>
		private DateTime lastUiUpdate;
		/// <summary>
		/// No Tick handler is attached here. Enabling the timer only makes WM_TIMER messages
		/// arrive, so the message loop goes idle again later and raises Application.Idle.
		/// </summary>
		private readonly System.Windows.Forms.Timer idleTimer;

		/// <summary>
		/// Chains to the private constructor so that InitializeComponent runs before any service
		/// wiring.
		/// </summary>
		public MainForm(MainForm spawningMainForm, AnalysisApplication analysisApplication, AnalysisView analysisView) : this()
		{
			Robustness.ValidateArgumentNotNull("analysisApplication", analysisApplication);
			Robustness.ValidateArgumentNotNull("analysisView", analysisView);

			this.analysisApplication = analysisApplication;
			this.analysisView = analysisView;
			// The form is registered before its handle exists, so the manager's count and index
			// already include it when the Load handlers build the title.
			MainFormManager.Singleton.Add(this);
			progressService = analysisApplication.RequireService<ProgressService>();
			preferenceManager = analysisApplication.RequireService<PreferenceManager>();
			webViewRegistry = analysisApplication.RequireService<WebViewRegistry>();
			menuItemRegistry = analysisApplication.RequireService<MenuItemRegistry>();
			applicationThread = analysisApplication.RequireService<ApplicationThread>();
			backgroundControlHost = new BackgroundControlHost(this);
			backgroundControlHost.ControlAdded += BackgroundControlHostControlAdded;
			webAnalysis = new FormsWebAnalysis(this.analysisApplication, backgroundControlHost);
			visibilityManager = new VisibilityManager(this, this.analysisView, applicationThread);
			taskBarList = new TaskBarList(this, preferenceManager);
			// Internal builds get extra entries in the window's system menu. Each time "Show
			// Feature Toggles" is chosen, the debug menu is disposed and recreated from
			// DebugToolStripCreator, and whichever strip is current is disposed together with the
			// form.
			if (Elteno.Dxp.Internal.FeatureToggles.IsInternalBuild)
			{
				SystemContextMenu sCM = systemContextMenu = new SystemContextMenu(this);
				sCM.AddSeparator();
				sCM.AddHandler("Toggle Browser Implementation", () => ToggleBrowserImplementation());
				var strip = DebugToolStripCreator?.Invoke(this);
				if (strip != null)
				{
					Disposed += (sender, args) => strip?.Dispose();
					sCM.AddHandler("Show Feature Toggles", () =>
					{
						strip?.Dispose();
						strip = DebugToolStripCreator?.Invoke(this);
						strip?.Show(this, PointToClient(Cursor.Position));
					});
				}
			}
			// The blocker is kept alive only through this closure and is disposed when the form is
			// disposed.
			var blocker = new DeactivationBlocker(this);
			Disposed += (sender, args) => blocker.Dispose();

			// The window stays invisible until the first Load handler has applied the saved or
			// cascaded bounds, so it never flashes at a default position.
			Opacity = 0;
			Load += (sender, eventArgs) =>
			{
				if (spawningMainForm == null)
				{
					// The first window restores its bounds from the saved MainFormSettings
					// preference.
					preferenceManager.GetPreference<Settings>().ApplyTo(this);
				}
				else
				{
					Screen screen = Screen.FromControl(spawningMainForm);

					WindowState = FormWindowState.Normal; // The cascade/tile of windows is OK with maximized windows, although it seems rather useless.
					// RestoreBounds is used when the spawning window is maximized or minimized, so
					// the new window copies that window's normal size.
					Rectangle spawningMainFormBounds = spawningMainForm.WindowState == FormWindowState.Normal ? spawningMainForm.Bounds : spawningMainForm.RestoreBounds;
					Size = spawningMainFormBounds.Size;

					Point location = spawningMainFormBounds.Location;
					// Cascades the new window 22 pixels right of and below the spawner. For
					// example, a spawner at (100,100) of size 800x600 on a 1920x1040 working area
					// gives (122,122). A spawner at (1200,500) would give a right edge of 2022, so
					// the window goes to the working area's top-left corner instead.
					location.Offset(22, 22);
					// If the new window would not fit in the working area, put it in the upper left corner.
					if ((location.X + Size.Width > screen.WorkingArea.Right) || (location.Y + Size.Height > screen.WorkingArea.Bottom) || (location.X < screen.WorkingArea.Left) || (location.Y < screen.WorkingArea.Top))
					{
						location.X = screen.WorkingArea.Left;
						location.Y = screen.WorkingArea.Top;
					}
					Location = location;
				}
				Opacity = 1;
			};
			// Runs after the positioning handler. The browser is created last because it uses
			// applicationWebView and the title and drag-drop wiring.
			Load += (sender, eventArgs) =>
			{
                Icon = Properties.Resources.Application;
				UpdateWindowTitle();
				InitializeFileDragDrop();
				CreateAnalysisBrowser();
				webAnalysis.BuildWebControlTree();
			};
			idleTimer = new System.Windows.Forms.Timer();
			// Both registrations are undone in Dispose. Without that, the static Application.Idle
			// event and the filter list would keep the disposed form reachable.
			System.Windows.Forms.Application.Idle += ApplicationIdle;
			System.Windows.Forms.Application.AddMessageFilter(this);
		}

		/// <summary>
		/// Creates the form's ApplicationWebView over the forms-specific view and registers it with
		/// the WebViewRegistry. Dispose later unregisters it. Its Updated scripts are forwarded to
		/// webAnalysis.
		/// </summary>
		internal void BuildApplicationWebView()
		{
			var predicate = analysisApplication.Predicates();
			FormsImplWebView formsImplWebView = new FormsImplWebView(this, webAnalysis, predicate);

			applicationWebView = new ApplicationWebView(webAnalysis, formsImplWebView, predicate, false)
				{
					ImageUrlGeneratorFactory = WebServer.UrlGeneratorFactory
				};
			applicationWebView.Updated += ApplicationWebViewOnUpdated;

			webViewRegistry.Register(applicationWebView);
		}

		private MainForm()
		{
			InitializeComponent();
		}

		public static MainForm Current
		{
			get { return MainFormManager.Singleton.CurrentMainForm; }
		}

		/// <summary>
		/// Factory for the debug context menu, used only in internal builds. When it returns null,
		/// the "Show Feature Toggles" entry is not added.
		/// </summary>
		public static Func<MainForm, ContextMenuStrip> DebugToolStripCreator { get; set; }

		public static bool IsRunning
		{
			get { return MainFormManager.Singleton.IsRunning; }
		}

		public AddDataEngine AddDataEngine
		{
			get { return applicationWebView.AddDataEngine; }
		}

		public AnalysisApplication AnalysisApplication
		{
			get { return analysisApplication; }
		}

		public AnalysisView AnalysisView
		{
			get { return analysisView; }
		}

		public BackgroundControlHost BackgroundControlHost
		{
			get { return backgroundControlHost; }
		}

		/// <summary>
		/// Evaluates script in the current browser. The result is null when there is no browser,
		/// the evaluation fails, or the result is not a string.
		/// </summary>
		public string BrowserSelection
		{
			get
			{
				IWebBrowser browser = GetCurrentBrowser();
				if (browser == null)
				{
					return null;
				}

				object result;
				return browser.TryEval("window.getSelection().toString();", out result) ? result as string : null;
			}
		}

		public HelpProvider HelpProvider
		{
			get { return helpProvider; }
		}

		public bool IsInAuthorMode
		{
			get { return webAnalysis.IsInAuthorMode; }
		}

		private FormsImplWebView FormsImplWebView
		{
			get { return applicationWebView.GetImplSpecificView<FormsImplWebView>(); }
		}

		[DoNotUseOutsideAssembly]
		internal TaskBarList TaskBarList
		{
			get { return taskBarList; }
		}

		/// <summary>
		/// Adds one full-size overlay per window, on top of everything else. A form that already
		/// has one is skipped. When a browser overlay window exists, the overlay goes inside that
		/// window, because the browser is not a child of the form.
		/// </summary>
		public static void AddTransparentOverlay()
		{
			ForEach(mainform =>
			{
				if (mainform.transparentOverlay != null) return;
				mainform.transparentOverlay = new TransparentOverlay
						{
							Dock = DockStyle.Fill,
							Name = "TransparentOverlay"
						};
				if (mainform.browserOverlay != null)
				{
					mainform.browserOverlay.Controls.Add(mainform.transparentOverlay);
				}
				else
				{
					mainform.Controls.Add(mainform.transparentOverlay);
				}
				mainform.transparentOverlay.BringToFront();
			});
		}

		/// <summary>
		/// Loops the callback action over all main forms.
		/// </summary>
		public static void ForEach(Action<MainForm> callbackAction)
		{
			MainFormManager.Singleton?.ForEach(callbackAction);
		}

		/// <summary>
		/// Removes by the control name "TransparentOverlay" that AddTransparentOverlay assigns. It
		/// uses the same overlay-window-or-form choice that was made when the overlay was added.
		/// </summary>
		public static void RemoveTransparentOverlay()
		{
			ForEach(mainform =>
			{
				if (mainform.browserOverlay != null)
				{
					mainform.browserOverlay.Controls.RemoveByKey("TransparentOverlay");
				}
				else
				{
					mainform.Controls.RemoveByKey("TransparentOverlay");
				}
				mainform.transparentOverlay = null;
			});
		}

		/// <summary>
		/// The right-click point arrives in screen coordinates and is converted to the client
		/// coordinates of whichever browser is active. The overlay window is activated again
		/// afterwards so it keeps focus. If neither browser exists, nothing happens.
		/// </summary>
		public void AddNewComment(BookmarkManager bookmarkManager, Point rightClickScreenPoint)
		{
			if (browserOverlay != null)
			{
				Point contextMenuMouseClickPoint = browserOverlay.PointToClient(rightClickScreenPoint);
				FormsImplWebView.AddNewComment(bookmarkManager, contextMenuMouseClickPoint);
				browserOverlay.Activate();
			}
			else if (applicationWebViewControl != null)
			{
				Point contextMenuMouseClickPoint = applicationWebViewControl.PointToClient(rightClickScreenPoint);
				FormsImplWebView.AddNewComment(bookmarkManager, contextMenuMouseClickPoint);
			}
		}

		/// <summary>
		/// Uses the same coordinate conversion as AddNewComment. The action is logged even when no
		/// browser exists.
		/// </summary>
		public void ShowInsightsForMarking(Point rightClickScreenPoint)
		{
			if (browserOverlay != null)
			{
				var contextMenuMouseClickPoint = browserOverlay.PointToClient(rightClickScreenPoint);
				FormsImplWebView.ShowInsightsForMarking(contextMenuMouseClickPoint);
				browserOverlay.Activate();
			}
			else if (applicationWebViewControl != null)
			{
				var contextMenuMouseClickPoint = applicationWebViewControl.PointToClient(rightClickScreenPoint);
				FormsImplWebView.ShowInsightsForMarking(contextMenuMouseClickPoint);
			}
			AnalysisApplication.LogAction(AnalysisAction.ShowInsightsForMarking, true, analysisApplication.Document?.ActiveVisualization?.GetType().Name, null, "contextMenu");
		}

		public void InvokeScript(string script)
		{
			FormsImplWebView.InvokeScript(script);
		}

		/// <summary>
		/// Returns early if the user cancels the save prompt. The other windows close first. Their
		/// OnFormClosing skips the save logic because more windows are still open at that point,
		/// and the flag then stops this window from asking again.
		/// </summary>
		public void Exit()
		{
			FileUserActions fileUserActions = new FileUserActions(analysisApplication);
			if (!fileUserActions.SaveFileIfDirty())
			{
				return;
			}
			ForEach(form =>
			{
				if (form != this)
				{
					form.Close();
				}
			});
			supressQueryForUnsavedChanges = true;
			Close();
		}

		/// <summary>
		/// The overlay browser takes precedence over the embedded one. The result is null before a
		/// browser is created or after it has been disposed.
		/// </summary>
		public IWebBrowser GetCurrentBrowser()
		{
			if (browserOverlay != null)
			{
				return browserOverlay.GetBrowser();
			}
			return applicationWebViewControl?.GetBrowser();
		}

		public void OnDocumentChanged()
		{
			// A new document drops the overlay mode that a background control forced, so the next
			// CreateAnalysisBrowser can return to the embedded browser.
			if (forceBrowserOverlay)
			{
				FeatureToggles.UseWindowlessCef = false;
				forceBrowserOverlay = false;
			}

			Document document = analysisApplication.Document;
			ColumnValuesMaterializationService columnValuesMaterializationService = analysisApplication.GetService<ColumnValuesMaterializationService>();
			if (columnValuesMaterializationService != null)
			{
				// Column value materialization is opened for a loaded document and cancelled when
				// the document is gone. Nothing happens if the service is not registered.
				if (document != null)
				{
					columnValuesMaterializationService.Open();
				}
				else
				{
					columnValuesMaterializationService.Cancel(progressService);
				}
			}

			UpdateWindowTitle();
		}

		public void OpenNewWindow(Page page)
		{
			MainFormManager.Singleton.OpenNewWindow(this, page);
		}

		/// <summary>
		/// Runs for every message on this thread's loop. Returning true swallows the message. While
		/// a progress operation is running, or once the form is dead, all messages pass through
		/// untouched.
		/// </summary>
		public bool PreFilterMessage(ref System.Windows.Forms.Message m)
		{
			if (this.IsDead())
			{
				return false;
			}
			if (progressService.InProgress)
			{
				return false;
			}

			switch (m.Msg)
			{
				case 0x0201: // WM_LBUTTONDOWN
				case 0x0204: // WM_RBUTTONDOWN
				case 0x0207: // WM_MBUTTONDOWN
					ControlHostWebControl webControl;
					// A click inside a hosted control from the background host raises mousedown
					// events on the browser page. If that control shows a visual, that visual
					// becomes the active one on its page.
					if (backgroundControlHost.TryGetControlHostWebControlFromDescendant(Control.FromHandle(m.HWnd), out webControl))
					{
						FormsImplWebView.InvokeScript("$(document.body).trigger('mousedown');$(document.body).trigger('sf-touchmousedown');");
						if (webControl.Model is VisualContent content)
						{
							content.Context.GetAncestor<Page>().ActiveVisualReference = content.Visual;
						}
					}
					break;
				case 0x020A: // WM_MOUSEWHEEL
					// Wheel messages are redirected to the window under the cursor instead of the
					// focused one. ComboBox, TrackBar and up-down controls, and lists whose items
					// all fit, pass the wheel on to their parent, so scrolling over them scrolls
					// the container rather than changing their value. If the window under the
					// cursor is not a .NET control, its handle is used as it is.
					IntPtr hwnd = NativeMethods.WindowFromPoint(new NativeMethods.POINT(NativeMethods.GetPoint(m.LParam)));
					var c = Control.FromHandle(hwnd);
					if (c != null)
					{
						Control parent = null;
						if (c is ComboBox || c is TrackBar || c is UpDownBase)
						{
							parent = c.Parent;
						}
						if (c.Parent is UpDownBase)
						{
							parent = c.Parent.Parent; // the domain selection list
						}
						var listBox = c as ListBox;
						if (listBox != null)
						{
							// For example, a list that is 160 pixels high with 8 items of 20
							// pixels shows every item, so the wheel goes to its parent.
							if (listBox.ClientSize.Height >= (listBox.Items.Count * listBox.ItemHeight))
							{
								parent = c.Parent; // so we don't scroll when mouse is over items and there is no scrollbar
							}
						}
						if (parent != null)
						{
							hwnd = parent.Handle;
						}
					}
					var focusHandle = NativeMethods.GetFocus();
					// When the target already has focus, the normal dispatch would reach it
					// anyway, so the message is left alone.
					if (focusHandle != hwnd)
					{
						//Send it back to the control itself
						NativeMethods.SendMessage(hwnd, m.Msg, m.WParam, m.LParam);
						return true;
					}
					break;
			}

			return false;
		}

		public void SendCopyCommandToBrowser()
		{
			var browser = GetCurrentBrowser();
			browser?.Copy();
		}

		public void ShowHelp(string topicId = null)
		{
			// Falls back to a fixed topic id when no topic is given.
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, topicId ?? "9999999");
		}

		/// <summary>
		/// Returns the live dialog if there is one, so repeated calls share a single dialog, and
		/// disposes a stale dialog before replacing it.
		/// </summary>
		public AsyncProgressDialog ShowAsyncProgressDialog()
		{
			if (asyncProgressDialog != null && !asyncProgressDialog.IsDisposed)
			{
				return asyncProgressDialog;
			}
			if (asyncProgressDialog != null)
			{
				asyncProgressDialog.Dispose();
				asyncProgressDialog = null;
			}
			Form parent = this;
			asyncProgressDialog = new AsyncProgressDialog(progressService);
			asyncProgressDialog.Owner = parent;
			asyncProgressDialog.TopLevel = true;
			asyncProgressDialog.ShowInTaskbar = false;
			asyncProgressDialog.StartPosition = FormStartPosition.Manual;
			// Centres the dialog over this form. For example, with the form at (100,50) sized
			// 1000x800 and the dialog sized 400x150, the dialog is placed at left 100+500-200=400
			// and top 50+400-75=375.
			var left = parent.Location.X + (parent.Width / 2) - (asyncProgressDialog.Width / 2);
			var top = parent.Location.Y + (parent.Height / 2) - (asyncProgressDialog.Height / 2);
			asyncProgressDialog.Location = new Point(left, top);
			asyncProgressDialog.Show();
			return asyncProgressDialog;
		}

		public void UpdateDragImage(Image image)
		{
			// Any previous drag image is always released, so passing null simply ends the current
			// drag image.
			dragImage?.Dispose();

			if (image != null)
			{
				dragImage = DragImage.InitDrag(this, image, -16, -16, 0.65, Color.Magenta);
			}
		}

		/// <summary>
		/// Each call disposes the previous TitleChanged subscription before subscribing again. The
		/// handler therefore follows the current DocumentManager and is never attached twice.
		/// </summary>
		public void UpdateWindowTitle()
		{
			DocumentManager<Document> documentManager = analysisApplication.DocumentManager;
			documentTitleListener?.Dispose();
			if (documentManager != null)
			{
				documentManager.TitleChanged += UpdateWindowTitleHandler;
				documentTitleListener = new Disposable(() => documentManager.TitleChanged -= UpdateWindowTitleHandler);
			}
			UpdateWindowTitleHandler();

			// Builds "title [read-only text] - product caption". When several windows are open, "
			// : n" is appended, where n is this window's one-based index. For example, the second
			// of two windows showing "Sales" ends with " : 2".
			void UpdateWindowTitleHandler()
			{
				string title = ProductConstants.ProductCaption;
				if (documentManager != null)
				{
					var strbuilder = new StringBuilder();
					strbuilder.Append(string.IsNullOrEmpty(documentManager.Title)
						? Properties.Resources.FileUntitledText
						: documentManager.Title);
					if (!string.IsNullOrEmpty(documentManager.CurrentFileName) && File.Exists(documentManager.CurrentFileName))
					{
						if ((File.GetAttributes(documentManager.CurrentFileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						{
							strbuilder.Append(' ');
							strbuilder.Append(Properties.Resources.FileReadOnlyText);
						}
					}
					strbuilder.Append(" - ");
					strbuilder.Append(title);
					title = strbuilder.ToString();
				}

				// The index suffix is recomputed on every call. It only changes when this method
				// runs again, for example from TitleChanged or OnDocumentChanged.
				if (MainFormManager.Singleton.MainFormCount > 1)
				{
					title += $" : {MainFormManager.Singleton.IndexOf(this) + 1}";
				}

				// Prevent re-setting Text member if text doesn't differ.
				if (!title.Equals(Text, StringComparison.Ordinal))
				{
					// The handler may be raised from DocumentManager outside the UI thread, so the
					// assignment is marshalled.
					this.InvokeIfRequired(() => Text = title);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Teardown runs inside the view's use scope. The outer using disposes the view
				// itself after that scope has ended.
				using (analysisView)
				using (AnalysisView.BeginUse(analysisView))
				{
					visibilityManager.Dispose();

					DisposeAnalysisBrowser();

					if (webAnalysis != null)
					{
						webAnalysis.Dispose();
						webAnalysis = null;
					}
					// The handler is removed and the view unregistered before the view is
					// disposed, so the registry never hands out a disposed view.
					if (applicationWebView != null)
					{
						applicationWebView.Updated -= ApplicationWebViewOnUpdated;
						webViewRegistry.Unregister(applicationWebView);
						applicationWebView.Dispose();
						applicationWebView = null;
					}
					if (systemContextMenu != null)
					{
						systemContextMenu.Dispose();
						systemContextMenu = null;
					}
					components?.Dispose();
					if (dragImage != null)
					{
						dragImage.Dispose();
						dragImage = null;
					}
					if (asyncProgressDialog != null)
					{
						asyncProgressDialog.Dispose();
						asyncProgressDialog = null;
					}
					taskBarList?.Dispose();
					taskBarList = null;

					idleTimer?.Dispose();
					System.Windows.Forms.Application.Idle -= ApplicationIdle;
					System.Windows.Forms.Application.RemoveMessageFilter(this);

					// Deregistration comes last, after the browser and web views are gone, so that
					// MainFormManager no longer counts or indexes this window.
					MainFormManager.Singleton.Remove(this);
					analysisApplication.RemoveAnalysisView(analysisView);
					documentTitleListener?.Dispose();
					documentTitleListener = null;
				}
			}
			base.Dispose(disposing);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			MainFormManager.Singleton.OnActivated(this);
			// With the overlay window and DWM composition turned off, the whole form is
			// invalidated so the area behind the overlay is redrawn. If the DWM query fails, the
			// error is logged and nothing is repainted.
			if (browserOverlay != null)
			{
				int returnValue = NativeMethods.DwmIsCompositionEnabled(out bool compositionEnabled);
				if (returnValue != 0)
				{
					Logger.WarnFormat("DwmIsCompositionEnabled failed with error code '{0}'.", returnValue);
					return;
				}
				if (!compositionEnabled)
				{
					this.Invalidate(true);
				}
			}
		}

		/// <summary>
		/// Paints a snapshot of the browser as the form's background while painting is disabled.
		/// The browser's transparent key colour is replaced with BackColor in the snapshot. Empty
		/// sizes and failed snapshots leave the background unchanged.
		/// </summary>
		protected override void OnBeforeDisablePaint()
		{
			base.OnBeforeDisablePaint();
			if (GetCurrentBrowser() is Control currentBrowser)
			{
				if (Size.IsEmpty)
				{
					return;
				}
				Bitmap bitmap = TakeSnapshot(currentBrowser.Handle, Size);
				if (bitmap == null)
				{
					return;
				}
				using (bitmap)
				{
					BackgroundImage = ReplaceColor(bitmap, TransparentBrowser.TransparentColor, BackColor);
				}
			}
		}

		/// <summary>
		/// Paired with OnBeforeDisablePaint: the snapshot is detached from the form first and then
		/// disposed.
		/// </summary>
		protected override void OnBeforeEnablePaint()
		{
			base.OnBeforeEnablePaint();
			var backgroundImage = BackgroundImage;
			BackgroundImage = null;
			if (backgroundImage == null)
				return;
			backgroundImage.Dispose();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.Cancel)
			{
				return;
			}
			// With other windows still open, this window closes without prompting or saving
			// preferences. It is only held open while add-data work is in progress.
			using (AnalysisView.BeginUse(analysisView))
			{
				if (MainFormManager.Singleton.MainFormCount > 1)
				{
					if (AddDataEngine.IsInProgress)
					{
						e.Cancel = true;
					}
					return;
				}
				if (!supressQueryForUnsavedChanges)
				{
					FileUserActions fileUserActions = new FileUserActions(analysisApplication);
					e.Cancel = !fileUserActions.SaveFileIfDirty();
					if (e.Cancel)
					{
						return;
					}
				}
				// Only the last window gets here. It saves its bounds, which the first window of
				// the next run restores in Load, then closes the document and cleans up the
				// temporary subdirectories.
				preferenceManager.GetPreference<Settings>().SaveFrom(this);
				if (analysisApplication.DocumentManager != null)
				{
					analysisApplication.CloseDocument();
				}

				InternalIOUtilities.CleanSubTempDirectories();
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			int returnValue;
			int preference = 1;
			// Passes a 4-byte int flag of 1 for the attribute named in the comment. A failure is
			// only logged.
			returnValue = NativeMethods.DwmSetWindowAttribute(Handle, 3, ref preference, 4); // DWMWA_TRANSITIONS_FORCEDISABLED
			if (returnValue != 0)
			{
				Logger.WarnFormat("DwmSetWindowAttribute failed with error code '{0}'.", returnValue);
			}
		}

		/// <summary>
		/// Handled only on the application thread, and only when this form or its own overlay
		/// window is the active form.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (!applicationThread.IsCurrentThreadApplicationThread)
			{
				return;
			}
			bool isActiveOrOverlayActive = ReferenceEquals(Form.ActiveForm, this);
			bool isBrowserOverlayActive = browserOverlay != null && ReferenceEquals(browserOverlay, Form.ActiveForm);
			if (!isActiveOrOverlayActive && !isBrowserOverlayActive)
			{
				return; // Don't run the shortcut when this form is running a modal dialog.
			}
			// While any modal state is active, every shortcut is ignored except Ctrl+V, and Ctrl+V
			// passes only when the add-data engine accepts input in that state.
			if (applicationThread.IsModal() && (e.KeyData != (Keys.V | Keys.Control) || !applicationWebView.AddDataEngine.AcceptsDataInputInModalState())) // Don't run the shortcut when any form is running a modal dialog, except when pasting callout text from clipboard in modal add data states.
			{
				return;
			}

			// Registered menu shortcuts take precedence over the built-in ones below. The callback
			// lets the registry evaluate script in the current browser and returns null when there
			// is no browser or the evaluation fails.
			if (menuItemRegistry.ProcessKeyDown((int) e.KeyData,
				scriptCode =>
				{
					IWebBrowser browser = GetCurrentBrowser();
					return (browser != null && browser.TryEval(scriptCode, out var result)) ? result : null;
				}))
			{
				base.OnKeyDown(e);
				return;
			}
			if (e.Control)
			{
				switch (e.KeyCode)
				{
					// Ctrl+Tab moves to the next page and Ctrl+Shift+Tab to the previous one. Both
					// do nothing when no document is loaded.
					case Keys.Tab:
						Document document = analysisApplication.Document;
						if (document != null)
						{
							if (e.Shift)
							{
								document.Pages.GoToPreviousPage();
							}
							else
							{
								document.Pages.GoToNextPage();
							}
						}
						break;
					// Ctrl+B adds a bookmark at once. Ctrl+Shift+B opens the dialog for a bookmark
					// with special options.
					case Keys.B:
						if (analysisApplication.Document != null)
						{
							BookmarkManager bookmarkManager = analysisApplication.GetService<BookmarkManager>();
							if (e.Shift)
							{
								using (AddBookmarkSpecialDialog dialog = new AddBookmarkSpecialDialog(bookmarkManager, preferenceManager))
								{
									dialog.ShowDialog(this);
								}
							}
							else
							{
								bookmarkManager.AddNew(null);
							}
						}
						break;
					// Ctrl+F4 removes the active visual. If there is no active visual, the page is
					// removed only when it has no visuals at all, so a page whose visuals are all
					// inactive stays.
					case Keys.F4:
						Document doc = analysisApplication.Document;
						Page page = doc?.ActivePageReference;
						if (page != null)
						{
							var visual = page.ActiveVisualReference;
							if (visual != null)
							{
								page.Visuals.Remove(visual);
							}
							else if (page.Visuals.Count == 0)
							{
								doc.Pages.Remove(page);
							}
						}
						break;
				}
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Returns the enabled popup owned by the window. The result is null when there is none or
		/// when the popup is not a .NET control.
		/// </summary>
		private static Control GetPopupContol(IntPtr windowHandle)
		{
			IntPtr popupHandle = NativeMethods.GetWindow(windowHandle, NativeMethods.GetWindowCommand.GW_ENABLEDPOPUP);
			return popupHandle == IntPtr.Zero ? null : Control.FromHandle(popupHandle);
		}

		/// <summary>
		///   Replace the old color with the new color.
		/// </summary>
		/// <remarks>
		///   This is very useful if another application, like CEF, is using <see
		///    cref="System.Drawing.Drawing2D.CompositingMode.SourceCopy" /> and keeps writing a specifc transparent color to
		///   the snapshot. The disabled snapshot mechanism breaks on all pixels with this
		///   transparent color.
		/// </remarks>
		private static Bitmap ReplaceColor(Image source, Color oldColor, Color newColor)
		{
			// A single-entry remap table. Every pixel that exactly matches oldColor is drawn as
			// newColor into a new bitmap of the same size, which the caller owns.
			var attributes = new ImageAttributes();
			attributes.SetRemapTable(new[] {new ColorMap {OldColor = oldColor, NewColor = newColor}});

			var bounds = new Rectangle(Point.Empty, source.Size);
			var bitmap = new Bitmap(bounds.Width, bounds.Height);

			using (var renderer = Graphics.FromImage(bitmap))
			{
				renderer.DrawImage(source, bounds, 0, 0, bounds.Width, bounds.Height, GraphicsUnit.Pixel, attributes);
			}
			return bitmap;
		}

		/// <summary>
		/// Reuses the form's own drag-over logic and accepts the drop when that logic sets any
		/// effect other than None.
		/// </summary>
		bool IHierarchicalDropTarget.AcceptsDrop(DragEventArgs e)
		{
			OnDragOver(e);
			return e.Effect != 0;
		}

		private void ApplicationIdle(object sender, EventArgs e)
		{
			// Mono raises Application.Idle for every thread's message loop (Windows only for the
			// subscribing thread's, the application thread): another thread's idle is not ours.
			if (!applicationThread.IsCurrentThreadApplicationThread)
			{
				return;
			}
			// Skips work while the window is minimized or a progress operation is running. When
			// the overlay window changes stacking order, the form is repainted.
			using (Timing.BeginBlock("MainForm.ApplicationIdle"))
			{
				if (WindowState == FormWindowState.Minimized)
				{
					return;
				}
				if (progressService.InProgress)
				{
					return;
				}
				if (browserOverlay != null)
				{
					if (browserOverlay.UpdateWindowOrder())
					{
						this.Invalidate(true);
					}
				}
				// Menus are polled at most every 500 ms. For example, 120 ms after the last poll
				// the timer is set to 380 ms, and 495 ms after it the 5 ms result is raised to the
				// 10 ms minimum. The timer is only armed if it is not already running.
				TimeSpan timeSinceLastUpdate = DateTime.Now.Subtract(lastUiUpdate);
				if (timeSinceLastUpdate.TotalMilliseconds < 500)
				{
					if (!idleTimer.Enabled)
					{
						idleTimer.Interval = Math.Max(500 - timeSinceLastUpdate.Milliseconds, 10);
						idleTimer.Enabled = true;
					}
					return;
				}
				idleTimer.Enabled = false;
				using (AnalysisView.BeginUse(analysisView))
				{
					menuItemRegistry.Poll();
				}
				lastUiUpdate = DateTime.Now;

				CorePerformanceCounters.Visualization.UpdateGdiCounters();
			}
		}

		private void ApplicationWebViewOnUpdated(object sender, EventArgs<string> args)
		{
			webAnalysis.InvokeScript(args.Value);
		}

		/// <summary>
		/// Subscribed only while the overlay browser exists. CreateAnalysisBrowser attaches it and
		/// the overlay's Disposed handler detaches it.
		/// </summary>
		private void OverlayWebViewOnUpdated(object sender, EventArgs<string> args)
		{
			webAnalysis.InvokeScript(args.Value);
		}

		/// <summary>
		/// The first background control added while the windowed browser is in use switches the
		/// form to the overlay browser. The running page is told to shut down, and the browser is
		/// disposed and recreated asynchronously so this does not happen inside the ControlAdded
		/// event.
		/// </summary>
		private void BackgroundControlHostControlAdded(object sender, EventArgs e)
		{
			if (forceBrowserOverlay || FeatureToggles.UseWindowlessCef)
			{
				return;
			}
			forceBrowserOverlay = true; // No need to run this again if we add more background controls.
			IWebBrowser currentBrowser = GetCurrentBrowser();
			if(currentBrowser != null && currentBrowser.TryEval("Elteno.shutdown(true);", out object result))
			{
				_ = (bool)result;
			}
			applicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
			{
				DisposeAnalysisBrowser();
				CreateAnalysisBrowser();
				return;
			}));
		}

		/// <summary>
		/// A click in the browser closes any open menu. The walk goes up through each OwnerItem to
		/// the root drop-down and closes it, which also closes all submenus. The work is posted
		/// with BeginInvoke so that submenus still being realized are finished first.
		/// </summary>
		private void BrowserMouseDown(object sender, EventArgs eventArgs)
		{
			// Get the topmost menu, given there are submenus that have not been fully realized.
			var child = GetPopupContol(Handle) as ToolStripDropDown;
			child?.BeginInvoke((Action) (() =>
			{
				ToolStripDropDown parent = child;
				while (true)
				{
					ToolStripItem item = parent.OwnerItem;
					if (item == null)
					{
						break;
					}
					if (!(item.Owner is ToolStripDropDown newParent))
					{
						break;
					}
					parent = newParent;
				}
				parent.Close();
			}));
		}

		private void CreateAnalysisBrowser()
		{
			// A forced overlay also turns on the windowless toggle, so later rebuilds stay in
			// overlay mode until OnDocumentChanged or ToggleBrowserImplementation resets it.
			if (FeatureToggles.UseWindowlessCef || forceBrowserOverlay)
			{
				if (forceBrowserOverlay)
				{
					FeatureToggles.UseWindowlessCef = true;
				}

				Uri url = analysisApplication.GetService<WebServer>().GetUrl(applicationWebView);

				// Location of the following line is of importance. The TransparentBrowser will show the browser_overlay.html and the javascript there will access the ActionUrlGenerator.
				applicationWebView.Updated += OverlayWebViewOnUpdated;
				TransparentBrowser b = new TransparentBrowser(url, this);
				browserOverlay = b; // Assign to field after b is fully constructed, as the source lambda test for field being non-null.
				b.DocumentMouseDown += BrowserMouseDown;
				b.Disposed += (sender, args) => applicationWebView.Updated -= OverlayWebViewOnUpdated;
				b.Show(this);
			}
			else
			{
				// The embedded browser fills the client area. A busy indicator is shown until its
				// first DocumentCompleted, or its disposal if that comes first. The handler then
				// unhooks both events, so it runs only once.
				var loadIndicator = new GifBusyOverlay(this);
				var browserControl = new ApplicationWebViewControl(applicationWebView)
					{
						Dock = DockStyle.Fill,
						Location = Point.Empty,
						Size = ClientSize
					};
				browserControl.DocumentMouseDown += BrowserMouseDown;
				browserControl.DocumentCompleted += AnalysisBrowserCompleted;
				browserControl.Disposed += AnalysisBrowserCompleted;
				applicationWebViewControl = browserControl; // Assign to field after b is fully constructed, as the source lambda test for field being non-null.
				Controls.Add(browserControl);

				loadIndicator.Show();

				void AnalysisBrowserCompleted(object sender, EventArgs args)
				{
					loadIndicator.Dispose();
					browserControl.DocumentCompleted -= AnalysisBrowserCompleted;
					browserControl.Disposed -= AnalysisBrowserCompleted;
				}
			}
		}

		/// <summary>
		/// Clears both browser fields and releases whichever browsers exist. The embedded control
		/// is removed and disposed, and the overlay window is closed.
		/// </summary>
		private void DisposeAnalysisBrowser()
		{
			ApplicationWebViewControl b = applicationWebViewControl;
			applicationWebViewControl = null; // Assign to field before dispose, as the source lambda test for field being non-null.
			if (b != null)
			{
				Controls.Remove(b);
				b.DocumentMouseDown -= BrowserMouseDown;
				b.Dispose();
			}

			TransparentBrowser tb = browserOverlay;
			browserOverlay = null; // Assign to field before dispose, as the source lambda test for field being non-null.
			if (tb != null)
			{
				tb.DocumentMouseDown -= BrowserMouseDown;
				tb.Close();
			}
		}

		void IHierarchicalDropTarget.DragLeave(Control c, EventArgs e)
		{
		}

		private void InitializeFileDragDrop()
		{
			var userLevelPersistenceManager = analysisApplication.RequireService<UserLevelPersistenceManager>();

			// Drops are blocked only in a modal state where the add-data engine does not accept
			// input.
			bool PreventAddData()
			{
				if (!applicationThread.IsModal())
				{
					return false;
				}
				return !applicationWebView.AddDataEngine.AcceptsDataInputInModalState();
			}

			// True only when the local mod-file license function is enabled and exactly one path
			// was given with a ".mod" extension, compared case-insensitively. For example,
			// "Chart.MOD" qualifies, but two files never do.
			bool IsOpenMod(IEnumerable<string> filePaths)
			{
				var licenseManager = analysisApplication.RequireService<Elteno.Dxp.Framework.License.LicenseManager>();
				if (licenseManager.IsEnabled(Functions.ModsLocalFile))
				{
					var filePathArray = filePaths.ToArray();
					return filePathArray.Length == 1 && ".mod".Equals(Path.GetExtension(filePathArray[0]), StringComparison.OrdinalIgnoreCase);
				}

				return false;
			}

			bool DocumentOpen() => webAnalysis.AnalysisApplication.Document != null;

			void OpenFile(IEnumerable<string> fileNames)
			{
				var filePaths = fileNames.ToList().AsReadOnly();
				if (IsOpenMod(filePaths))
				{
					applicationWebView.AddModVisualizationToActivePageUsingModFile(filePaths[0], "dragDrop");
				}
				else
				{
					AddDataEngine.OpenLocalFiles(filePaths);
				}
			}

			// While a document is open outside author mode, only a mod file or a single file that
			// can be opened as data is allowed. Otherwise every file that can be opened with the
			// current types is kept. When the destination does not support multiselect, more than
			// one file makes the whole drop empty instead of keeping just one file.
			IEnumerable<string> GetSupportedFiles(IReadOnlyCollection<string> filePaths)
			{
				AddDataEngine addDataEngine = applicationWebView.AddDataEngine;
				DocumentTypes fileTypes = addDataEngine.FileTypesSupportedInCurrentContext;

				if (DocumentOpen())
				{
					// If document is loaded, only "dxp" files, "mod" files or one local file/folder dragged from our user files are allowed. Preferably "data files".
					if (IsOpenMod(filePaths))
					{
						return filePaths;
					}
					else if (!webAnalysis.IsInAuthorMode)
					{
						if (filePaths.Count == 1
						    && userLevelPersistenceManager.CanOpen(filePaths.Single(), fileTypes & DocumentTypes.Data))
						{
							return filePaths;
						}
						return new List<string>();
					}
				}

				var droppedFiles = filePaths.Where(filePath => userLevelPersistenceManager.CanOpen(filePath, fileTypes)).ToList();
				if (!AddDataCapabilities.SupportsMultiselect(addDataEngine.CurrentAddDataInfo.DataDestination) &&
				    droppedFiles.Count > 1)
				{
					return new List<string>();
				}
				return droppedFiles;
			}

			DragDropHandler.Init(this, new MultipleFileOpener(OpenFile), GetSupportedFiles, PreventAddData);
		}

		/// <summary>
		/// Applies the form's resource values to the help provider and the form, and sets up the
		/// form's help keyword, navigator and show-help flag.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(MainForm));
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.Name = "MainForm";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ResumeLayout(false);
		}

		void IHierarchicalDropTarget.PerformDrop(DragEventArgs e)
		{
			OnDragDrop(e);
		}

		/// <summary>
		/// Switches between the embedded browser and the overlay browser. It clears any forced
		/// overlay so the toggle alone decides the mode, then rebuilds the browser and refreshes
		/// the title.
		/// </summary>
		private void ToggleBrowserImplementation()
		{
			DisposeAnalysisBrowser();
			FeatureToggles.UseWindowlessCef = !FeatureToggles.UseWindowlessCef;
			forceBrowserOverlay = false;
			CreateAnalysisBrowser();
			UpdateWindowTitle();
		}

		IntPtr ISafeWindowHandle.SafeWindowHandle
		{
			// Handle can only be read on the UI thread. From another thread, the read is posted
			// and polled after waits of 0, 10 and 20 ms, and zero is returned if it has not
			// completed by then, so the caller does not block.
			get
			{
				IntPtr ptr = IntPtr.Zero;
				if (InvokeRequired)
				{
					var asyncResult = BeginInvoke(new Func<IntPtr>(() => ptr = Handle));
					for (int i = 0; i < 3; i++)
					{
						Thread.Sleep(i * 10);
						if (asyncResult.IsCompleted)
						{
							EndInvoke(asyncResult);
							break;
						}
					}
				}
				else
				{
					return Handle;
				}
				return ptr;
			}
		}

		#region Visual Studio code
		/// <summary>
		/// Set by the designer pattern and disposed in Dispose when present.
		/// </summary>
		private IContainer components;
		private DxpHelpProvider helpProvider;
		#endregion
	}
}
