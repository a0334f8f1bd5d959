/*
 * Builds and manages the web view tree for one document. The constructor attaches the data canvas,
 * search, actions flyout, optional insight view, data panel and consent view as children, and
 * later methods swap some of them out. The data canvas view exists only while author mode is on.
 * Showing or hiding it rebuilds the data panel so that it shows either the canvas's panel or the
 * document's own panel. Several steps send script to the client, so the order of Update,
 * RemoveChild and Dispose calls matters. External-action and export requests from the owning
 * application view open short-lived child views that are given RemoveAndDisposeChild to remove
 * themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Data.Canvas;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;

using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Actions;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Forms.Data.Canvas;
using Elteno.Dxp.Web.Search;

using log4net;

namespace Elteno.Dxp.Web
{
	internal partial class ApplicationWebView
	{
		private class DocumentWebView : NestingWebView<Document>
		{
			private static readonly ILog log = LogManager.GetLogger(typeof(DocumentWebView));

			/// <summary>
			/// Kept so the data canvas view can be rebuilt whenever author mode is turned back on;
			/// the constructor also uses it once.
			/// </summary>
			private readonly Func<DataCanvasWebView> dataCanvasWebViewCreator;
			/// <summary>
			/// Kept so ReInitDataPanel can create a fresh data panel view over either the
			/// document's data panel or the data canvas panel.
			/// </summary>
			private readonly Func<DataPanel, DataPanelWebView> dataPanelWebViewCreator;
			/// <summary>
			/// Null while author mode is off, because OnAuthorModeChanged removes it and recreates
			/// it later; every use checks for null.
			/// </summary>
			private DataCanvasWebView dataCanvasWebView;
			private DataPanelWebView dataPanelWebView;
			private ActionsFlyoutWebView actionsFlyoutWebView;

			public DocumentWebView(Document document, Func<DataCanvasWebView> dataCanvasWebViewCreator, SearchWebView searchWebView, Func<DataPanel, DataPanelWebView> dataPanelWebViewCreator, ActionsFlyoutWebView actionsFlyoutWebView, bool insightServiceEnabled) : base(document)
			{
				this.dataCanvasWebViewCreator = dataCanvasWebViewCreator;
				this.dataPanelWebViewCreator = dataPanelWebViewCreator;
				// The canvas view is always created here; a later OnAuthorModeChanged(false)
				// removes it again.
				this.dataCanvasWebView = AddChild(dataCanvasWebViewCreator());
				AddChild(searchWebView);
				this.actionsFlyoutWebView = AddChild(actionsFlyoutWebView);
				if (insightServiceEnabled)
				{
					AddChild(new InsightFromMarkingWebView(document));
				}
				// The data panel view starts on the document's own data panel; ReInitDataPanel
				// switches it to the canvas panel when the canvas is shown.
				dataPanelWebView = AddChild(dataPanelWebViewCreator(document.DataPanel));

				var connectivityService = document.RequireService<ConnectivityService>();
				var notificationService = document.RequireService<NotificationService>();
				// The manager is looked up through the interface and cast to the concrete generic
				// type that ConsentWebView needs. A failed cast gives null, and the constructor
				// then throws, so no document view is built without such a manager.
				var documentManager = document.RequireService<Elteno.Dxp.Framework.DocumentModel.IDocumentManager>() as Elteno.Dxp.Framework.DocumentModel.DocumentManager<Document>;
				if (documentManager != null)
				{
					AddChild(new ConsentWebView(document, documentManager, connectivityService, notificationService));
				}
				else
				{
					throw new InvalidOperationException("Cannot create a ConsentWebView since no DocumentManager can be found.");
				}
			}

			public bool IsDataCanvasVisible()
			{
				return dataCanvasWebView != null && dataCanvasWebView.Visible;
			}

			public void OnAuthorModeChanged(bool authorMode)
			{
				// Turning author mode on while a canvas view already exists needs nothing; every
				// other case first discards the current canvas view.
				if (dataCanvasWebView != null && authorMode)
				{
					return; // Already visible, no action required
				}

				if (dataCanvasWebView != null)
				{
					// If the canvas was showing, the data panel is rebuilt on the document's own
					// panel before the canvas goes away, so the panel is not left on the removed
					// canvas's source.
					if (dataCanvasWebView.Visible)
					{
						ReInitDataPanel(false);
					}
					// The client-side teardown runs before the view is removed from the tree and
					// disposed.
					TearDownDataCanvas();
					RemoveChild(dataCanvasWebView);
					dataCanvasWebView.Dispose();
					dataCanvasWebView = null;
				}

				if (authorMode)
				{
					// The new canvas view's initialization script is pushed to the client at once,
					// because this view's own initialization script has already been sent.
					dataCanvasWebView = AddChild(dataCanvasWebViewCreator());
					Update(dataCanvasWebView.GetInitializationScripts());
				}
			}

			public void SetDataCanvasVisible(bool visible)
			{
				// Nothing happens without a canvas view or when the state does not change, so
				// repeating the current state does not rebuild the data panel.
				if (dataCanvasWebView != null && visible != dataCanvasWebView.Visible)
				{
					// The data panel is rebuilt before the canvas visibility flips.
					ReInitDataPanel(visible);
					dataCanvasWebView.Visible = visible;
				}
			}

			/// <summary>
			/// Example: ReInitDataPanel(true) replaces the panel view with one over
			/// Model.DataCanvasDataPanel, and ReInitDataPanel(false) goes back to Model.DataPanel.
			/// </summary>
			private void ReInitDataPanel(bool dataCanvasVisible)
			{
				// Dispose datapanel webview and re-initialize to ensure the correct source to be showed.
				Update("Elteno.Application.tearDownDataPanel();");
				RemoveChild(dataPanelWebView);
				dataPanelWebView.Dispose();
				dataPanelWebView = AddChild(dataPanelWebViewCreator(dataCanvasVisible ? Model.DataCanvasDataPanel : Model.DataPanel));
				Update(dataPanelWebView.GetInitializationScripts());
			}

			/// <summary>
			/// The owning application view calls this before it removes and disposes this view. It
			/// only sends client scripts and tears children down; it removes no child.
			/// </summary>
			public void TearDown()
			{
				MoveStatusIndicator();
				Update("Elteno.Application.tearDownDataPanel();");
				TearDownDataCanvas();
				TearDownActionFlyOut();
			}
			
			/// <summary>
			/// The document's script is the base script followed by every descendant's script, so
			/// all children present at this point are initialized together with the document.
			/// </summary>
			protected override void GetInitializationScriptCore(System.Text.StringBuilder scriptBuilder, Document snapshotNode)
			{
				base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
				ForEachDescendant(view => scriptBuilder.Append(view.GetInitializationScripts()));
			}

			/// <summary>
			/// Model update notifications send no script from this view; its client state changes
			/// only through the explicit methods here.
			/// </summary>
			protected override void OnUpdateRequired(bool isStreaming)
			{
			}

			private void MoveStatusIndicator()
			{
				Update("Elteno.Application.InfoBar.onClose();");
			}

			private void TearDownDataCanvas()
			{
				// Null-conditional because the canvas view is absent while author mode is off.
				dataCanvasWebView?.TearDown();
			}

			private void TearDownActionFlyOut()
			{
				actionsFlyoutWebView.TearDown();
			}

			/// <summary>
			/// The editor view adds itself as a child through the first callback and is removed and
			/// disposed through the second. A given currentTransaction is passed on to the editor.
			/// </summary>
			public void EditExternalAction(JsonBundle bundle, AggregatedTransactionHandle currentTransaction = null)
			{
				IExternalActionClientSpecifics clientSpecifics = Model.RequireService<IExternalActionClientSpecifics>();
				EditExternalActionWebView.Create(
					Model.ExternalActions,
					bundle,
					wView =>
					{
						AddChild(wView);
					},
					RemoveAndDisposeChild,
					clientSpecifics,
					currentTransaction
				);
			}

			public void InvokeExternalAction(InvokeArgs invokeArgs)
			{
				// One external-action flow runs at a time: a pending trust review, a pending data
				// leak decision, or an invocation view that is not yet invoking makes this call
				// return without effect.
				if (TryGetChildOfType(out ReviewTrustWebView _)) return; // Waiting for trust decision

				if (TryGetChildOfType(out DataLeakWebView _)) return; // Waiting for data leak decision

				if (TryGetChildOfType(out InvokeExternalActionWebView _, v => !v.IsInvoking)) return; // Already waiting for response for same action

				AnalysisApplication analysisApplication = this.GetService<AnalysisApplication>();
				// The trust review and data leak views are built on demand through the two
				// factories, so InvokeExternalActionWebView decides when each step appears.
				InvokeExternalActionWebView.Create(
					Model.ExternalActions,
					Model.ActiveVisualReference?.ActionTriggers,
					invokeArgs,
					wView => AddChild(wView),
					RemoveAndDisposeChild,
					action => ReviewTrustWebView.Create(analysisApplication, false, action.ManagedSignedExternalAction.SignedExternalAction),
					result => new DataLeakWebView(analysisApplication, result)
				);
			}

			public void AddExternalAction(JsonBundle bundle)
			{
				// TryCreate reports failure through errorMessage, and TryCreateActionInputs
				// overwrites it, so the logged message comes from whichever step failed.
				MeshActionEndPoint endPoint = MeshActionEndPoint.TryCreate(bundle, out var errorMessage);
				ExternalActionInput[] inputs = endPoint?.TryCreateActionInputs(out errorMessage);
				if (endPoint != null && inputs != null)
				{
					var externalAction = new ExternalAction(bundle.GetString("title"), endPoint);
					// The aggregated transaction is begun before the action's inputs are set and
					// the action is added, and is passed to EditExternalAction together with the
					// new action.
					AggregatedTransactionHandle currentTransaction = Model.Transactions.BeginAggregatedTransaction();
					externalAction.Inputs.Replace(inputs);
					Model.ExternalActions.Add(externalAction);

					// The editor is opened on the new action, addressed by its document node id.
					EditExternalAction(new JsonBundle().Add("id", externalAction.DocumentNodeId), currentTransaction);
				}
				else // This is a bug - user should never be able to add external inside this web control to the document
				{
					log.ErrorFormat("Unexpected error '{0}' when creating a new external action. JSON from ASR dialog: {1}{2}", errorMessage, Environment.NewLine, bundle.ToJson());
					this.GetService<NotificationService>().AddErrorNotification(WebControlResources.DocumentWebView_AddExternalAction_Add_external_action_title, WebControlResources.DocumentWebView_AddExternalAction_Add_external_action_summary, errorMessage);
				}
			}

			public void InitializeExportDataToFileWebView()
			{
				// Each export view is told whether the canvas is visible at the moment it opens,
				// and is given RemoveAndDisposeChild to remove itself.
				ExportDataWebView exportDataToFileWebView = new ExportDataWebView(Model, w => RemoveAndDisposeChild(w), IsDataCanvasVisible());
				AddChild(exportDataToFileWebView);
				// Initialize runs after AddChild, so the view is already in the tree when it
				// starts.
				exportDataToFileWebView.Initialize();
			}

			public void InitializeExportDataToLibraryWebView()
			{
				ExportDataToLibraryWebView exportDataToLibraryWebView = new ExportDataToLibraryWebView(Model, RemoveAndDisposeChild, IsDataCanvasVisible());
				AddChild(exportDataToLibraryWebView);
				exportDataToLibraryWebView.Initialize();
			}

			
		}
	}
}
