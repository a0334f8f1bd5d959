/*
 * Runs the web sidebar toolbar for the document's prepared export reports: it lists the reports,
 * tracks the active one and hosts one nested PreparedExportReportWebView that edits it. Client
 * requests arrive as method names in InvokeModifyImpl, which switches, creates, duplicates,
 * deletes, renames or closes reports and sends scripts back through Update. Edits are grouped in a
 * transaction opened with transactionHandler.Begin. SaveUnsavedChanges ends it with a commit in
 * author mode and a rollback otherwise, while CancelUnsavedChanges always rolls it back. An active
 * transaction counts as unsaved changes, so actions that would drop them first ask the client to
 * confirm and expect the same call again with "confirmed" set to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export
{
	[DoNotUseOutsideAssembly]
	internal class PreparedExportReportToolbar : NestingWebView<Document>
	{
		/// <summary>
		/// Shared transaction state: IsTransactionActive is what the toolbar reports as
		/// "unsavedChanges" and what HasUnsavedChanges tests.
		/// </summary>
		private readonly IdempotentAggregatedTransactionHandler transactionHandler;
		/// <summary>
		/// The single nested editor. It is replaced on every report switch and set to null by
		/// DisposeChildren and Dispose, so readers must check for null.
		/// </summary>
		private PreparedExportReportWebView preparedExportReportWebView;

		public PreparedExportReportToolbar(Document document, IdempotentAggregatedTransactionHandler transactionHandler,
			bool newReport)
			: base(document)
		{
			this.transactionHandler = transactionHandler;
			var activeExportView = document.PreparedExportReports.ActivePreparedExportReport;
			// For a new report the transaction begins before the report is created, so the empty
			// report is part of the pending changes and a rollback removes it; OpenRename makes
			// the client prompt for a name.
			if (newReport)
			{
				this.transactionHandler.Begin();
				Model.Transactions.ExecuteTransaction(() =>
				{
					activeExportView = PreparedExportReport.Create(Model, true, "");
					Model.PreparedExportReports.ActivePreparedExportReport = activeExportView;
				});
				preparedExportReportWebView = new PreparedExportReportWebView(activeExportView) {OpenRename = true};
			}
			else
			{
				preparedExportReportWebView = new PreparedExportReportWebView(activeExportView) {OpenRename = false};
			}

			// Every replacement editor subscribes here the same way, and DisposeChildren
			// unsubscribes, so a first edit in any editor opens the transaction.
			preparedExportReportWebView.BeginEdit += OnBeginEdit;
			AddChild(preparedExportReportWebView);

			// Fires when reports are added or removed, when the active report changes, or when any
			// report's Title or Description changes.
			var trigger = Trigger.CreateCompositeTrigger(
			Trigger.CreatePropertyTrigger(document.PreparedExportReports, PreparedExportReportCollection.PropertyNames.Items),
			Trigger.CreatePropertyTrigger(document.PreparedExportReports,
				PreparedExportReportCollection.PropertyNames.ActivePreparedExportReport),
			Trigger.CreateSubTreeTrigger(document.PreparedExportReports, typeof (PreparedExportReport),
				PreparedExportReport.PropertyNames.Title, PreparedExportReport.PropertyNames.Description));

			EventManager.AddThreadSafeEventHandler(UpdatePreparedExportReportToolbarDropdown, trigger);
			ExchangeSnapshot();
		}

		/// <summary>
		/// Outside author mode pending changes are never reported as unsaved, because
		/// SaveUnsavedChanges would only roll them back.
		/// </summary>
		internal bool HasUnsavedChanges => IsInAuthorMode && transactionHandler.IsTransactionActive;

		private bool IsInAuthorMode
		{
			get
			{
				var service = this.GetService<IWebAnalysis>();
				// With no IWebAnalysis service available, the toolbar behaves as if in author
				// mode.
				return service == null || service.IsInAuthorMode;
			}
		}

		/// <summary>
		/// Opens the sidebar with the toolbar data, appends the editor's own scripts, then clears
		/// OpenRename so the rename prompt shows only on this first render.
		/// </summary>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
		{
			if (preparedExportReportWebView != null)
			{
				var reportsBundle = new JsonBundle();
				var toolbarBundle = GetToolbarBundle(snapshotNode);
				reportsBundle.Add("toolbar", toolbarBundle);
				scriptBuilder.AppendFormat(
					"Elteno.Export.Preview.showCustomExportSidebar('{0}',{1});",
					Id, 
					reportsBundle.ToJson());
				scriptBuilder.Append(preparedExportReportWebView.GetInitializationScripts());
				preparedExportReportWebView.OpenRename = false;
			}
		}

		protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode,
			ReadContext readContext)
		{
			// Only "initialize" is answered, with the toolbar and an empty contents bundle; any
			// other read returns null.
			if ("initialize".Equals(method, StringComparison.Ordinal))
			{
				var bundle = new JsonBundle();
				var toolbarBundle = GetToolbarBundle(snapshotNode);
				var contents = new JsonBundle();
				bundle.Add("toolbar", toolbarBundle);
				bundle.Add("contents", contents);
				return bundle.AsReadResult();
			}

			return null;
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// The method checks below are separate ifs, but each compares against a different
			// name, so at most one branch runs per call.
			if ("updateInfo".Equals(method, StringComparison.Ordinal))
			{
				UpdateInfo(args);
				return;
			}


			if ("savePreparedExportReport".Equals(method, StringComparison.Ordinal))
			{
				SaveUnsavedChanges();
			}

			if ("selectPreparedExportReport".Equals(method, StringComparison.Ordinal))
			{
				Guid guid;
				var json = JsonBundle.Deserialize(args);
				// Confirm protocol: the dialog gets the method name and the original JSON, so the
				// client can resend the request with "confirmed" added.
				if (HasUnsavedChanges && !json.GetBool("confirmed", false))
				{
					Update("Elteno.Export.Prepared.Sidebar.confirm('{0}','{1}', '{2}',{3});",
						HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogTitle),
						HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogDescription), method,
						json.ToJson());
				}
				else
				{
					// The current editor is disposed and pending edits are rolled back before
					// switching. If the id is missing or unknown, the sidebar is left without an
					// editor.
					CancelUnsavedChanges();

					if (json.TryGetGuid("id", out guid))
					{
						var selected = Model.PreparedExportReports.FirstOrDefault(pp => pp.DocumentNodeId.Equals(guid));
						if (selected == null)
						{
							return;
						}

						preparedExportReportWebView = new PreparedExportReportWebView(selected) {OpenRename = false};
						preparedExportReportWebView.BeginEdit += OnBeginEdit;
						Update(preparedExportReportWebView.GetInitializationScripts());
						AddChild(preparedExportReportWebView);
						Model.PreparedExportReports.ActivePreparedExportReport = selected;
					}
				}
			}

			if ("saveAs".Equals(method, StringComparison.Ordinal))
			{
				var json = JsonBundle.Deserialize(args);
				if (Model.PreparedExportReports.ActivePreparedExportReport != null)
				{
					// Duplicate is called on the active report before CancelUnsavedChanges rolls
					// back the pending transaction.
					var newPreparedExportReport = Model.PreparedExportReports.ActivePreparedExportReport.Duplicate();
					CancelUnsavedChanges();
					// The copy is added in a fresh transaction and committed straight away by
					// SaveUnsavedChanges, so a saved-as report is not left pending.
					transactionHandler.Begin();
					Model.Transactions.ExecuteTransaction(() =>
					{
						newPreparedExportReport.Title =
							Application.Export.PreparedExportReport.PreparedExportReport.CreateUniqueName(Model, json.GetString("name"));
						newPreparedExportReport.Description = json.GetString("description");
						Model.PreparedExportReports.InternalAdd(newPreparedExportReport);
					});
					SaveUnsavedChanges();
					preparedExportReportWebView = new PreparedExportReportWebView(newPreparedExportReport)
					{
						OpenRename = newPreparedExportReport.Title != json.GetString("name")
					};
					preparedExportReportWebView.BeginEdit += OnBeginEdit;
					AddChild(preparedExportReportWebView);
					Model.PreparedExportReports.ActivePreparedExportReport = newPreparedExportReport;
					Update(preparedExportReportWebView.GetInitializationScripts());
				}
			}


			if ("createNewPreparedExportReport".Equals(method, StringComparison.Ordinal))
			{
				var json = JsonBundle.Deserialize(args);
				// A confirmed request discards pending edits before the new report is started.
				if (HasUnsavedChanges)
				{
					if (!json.GetBool("confirmed", false))
					{
						Update("Elteno.Export.Prepared.Sidebar.confirm('{0}','{1}', '{2}',{3});",
							HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogTitle),
							HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogDescription), method,
							json.ToJson());
						return;
					}
					CancelUnsavedChanges();
				}
				// As in the constructor, Begin precedes Create so the new report is pending until
				// saved.
				transactionHandler.Begin();
				var preparedExportReport = PreparedExportReport.Create(Model, true, "");
				preparedExportReportWebView = new PreparedExportReportWebView(preparedExportReport) {OpenRename = true};
				preparedExportReportWebView.BeginEdit += OnBeginEdit;

				AddChild(preparedExportReportWebView);

                Model.PreparedExportReports.ActivePreparedExportReport = preparedExportReport;

				Update(preparedExportReportWebView.GetInitializationScripts());

			}
			if ("deleteActivePreparedExportReport".Equals(method, StringComparison.Ordinal))
			{
				var json = JsonBundle.Deserialize(args);
				// Deletion always needs confirmation, whether or not there are unsaved changes;
				// here the raw args string is echoed back.
				if (!json.GetBool("confirmed", false))
				{
					Update("Elteno.Export.Prepared.Sidebar.confirm('{0}','{1}', '{2}', {3});",
						HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportDeleteDialogTitle),
						HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportDeleteDialogDescription), method, args);
				}
				else
				{
					Model.Transactions.ExecuteTransaction(() =>
					{
						Model.PreparedExportReports.InternalRemove(Model.PreparedExportReports.ActivePreparedExportReport);
					});
					// Pending edits are saved after the removal, not rolled back.
					if (HasUnsavedChanges)
					{
						SaveUnsavedChanges();
					}

					DisposeChildren();
                    // Falls back to the first remaining report. When none remain, the sidebar is
                    // closed and no editor exists.
                    var firstPrepReport = Model.PreparedExportReports.FirstOrDefault();
					if (firstPrepReport == null)
					{
						Update("Elteno.Export.Preview.closeCustomExportSidebar();");
						return;
					}
					
					preparedExportReportWebView = new PreparedExportReportWebView(firstPrepReport) {OpenRename = false};
					preparedExportReportWebView.BeginEdit += OnBeginEdit;
					Update(preparedExportReportWebView.GetInitializationScripts());
					AddChild(preparedExportReportWebView);
					Model.PreparedExportReports.ActivePreparedExportReport = firstPrepReport;
				}
			}

			if ("closeEditPreparedExportReport".Equals(method, StringComparison.Ordinal))
			{
				var json = JsonBundle.Deserialize(args);
				if (HasUnsavedChanges && !json.GetBool("confirmed", false))
				{
					Update("Elteno.Export.Prepared.Sidebar.confirm('{0}','{1}', '{2}', {3});",
						HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogTitle),
						HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogDescription), method, args);
				}
				else
				{
					// After the rollback, if no report is active but some exist, the first one is
					// made active before the sidebar closes.
					CancelUnsavedChanges();
                    if (Model.PreparedExportReports.ActivePreparedExportReport == null)
					{
                        if (Model.PreparedExportReports.Any())
						{
							var selected = Model.PreparedExportReports.First();
							Model.PreparedExportReports.ActivePreparedExportReport = selected;
						}
					}
                    Update("Elteno.Export.Preview.closeCustomExportSidebar();");
                }
			}
		}

		/// <summary>
		/// Trigger handler: sends the full toolbar again, then clears OpenRename so a later refresh
		/// does not reopen the rename prompt.
		/// </summary>
		private void UpdatePreparedExportReportToolbarDropdown()
		{
			var reportsBundle = new JsonBundle();
			var toolbarBundle = GetToolbarBundle(Model);
			reportsBundle.Add("toolbar", toolbarBundle);
			Update("Elteno.Export.Prepared.Sidebar.update({0});", reportsBundle.ToJson());

			if (preparedExportReportWebView != null)
			{
				preparedExportReportWebView.OpenRename = false;
			}
		}

		/// <summary>
		/// Items are sorted by title. "selected" is Guid.Empty when no report is active.
		/// </summary>
		private JsonBundle GetToolbarBundle(Document document)
		{
			var toolbarBundle = new JsonBundle();
			var items = new List<JsonBundle>();
			items.AddRange(
				document.PreparedExportReports.Select(
					pp =>
						new JsonBundle().Add("name", pp.Title).Add("description", pp.Description).Add("id", pp.DocumentNodeId)));
			items = items.OrderBy(jb => jb["name"]).ToList();

			var activePrepReport = document.PreparedExportReports.ActivePreparedExportReport;
			var preparedExportReportsInfo = new JsonBundle().Add("items", items)
				.Add("selected", activePrepReport != null ? activePrepReport.DocumentNodeId : Guid.Empty);

			toolbarBundle.Add("reports", preparedExportReportsInfo);
			toolbarBundle.Add("unsavedChanges", transactionHandler.IsTransactionActive);
			toolbarBundle.Add("openRename", preparedExportReportWebView != null && preparedExportReportWebView.OpenRename);
			return toolbarBundle;
		}

		/// <summary>
		/// Don't update automatically.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming) { }

		/// <summary>
		/// A first edit in the nested editor opens the transaction and tells the client there are
		/// unsaved changes.
		/// </summary>
		private void OnBeginEdit(object sender, EventArgs eventArgs)
		{
			transactionHandler.Begin();
			UpdateUnsavedChanges();
		}

		/// <summary>
		/// The transaction begins even when no report is active, in which case nothing is changed.
		/// Name and description are trimmed before being stored.
		/// </summary>
		private void UpdateInfo(string args)
		{
			var json = JsonBundle.Deserialize(args);
			transactionHandler.Begin();
			Model.Transactions.ExecuteTransaction(() =>
			{
				var activePreparedExportReport = Model.PreparedExportReports.ActivePreparedExportReport;
				if (activePreparedExportReport == null)
				{
					return;
				}

				activePreparedExportReport.Title = json.GetString("name").Trim();
				activePreparedExportReport.Description = json.GetString("description").Trim();
			});

			ExchangeSnapshot();
		}

		/// <summary>
		/// Base disposal runs first, then the nested editor is disposed and released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (preparedExportReportWebView != null)
			{
				preparedExportReportWebView.Dispose();
				preparedExportReportWebView = null;
			}
		}

		/// <summary>
		/// Sends a partial toolbar update that carries only the unsavedChanges flag.
		/// </summary>
		private void UpdateUnsavedChanges()
		{
			var jsonBundle = new JsonBundle()
				.Add("toolbar",
					new JsonBundle()
						.Add("unsavedChanges", transactionHandler.IsTransactionActive)
				);

			Update("Elteno.Export.Prepared.Sidebar.update({0});", jsonBundle.ToJson());
		}

		/// <summary>
		/// Outside author mode the changes are discarded rather than committed; the client's flag
		/// is refreshed either way.
		/// </summary>
		internal void SaveUnsavedChanges()
		{
			if (IsInAuthorMode)
			{
				transactionHandler.Commit();
			}
			else
			{
				transactionHandler.Rollback();
			}
			UpdateUnsavedChanges();
		}

		/// <summary>
		/// Unsubscribes before disposing, so a disposed editor can no longer start a transaction,
		/// then removes it from the children and runs the base cleanup.
		/// </summary>
		private void DisposeChildren()
		{
			if (preparedExportReportWebView != null)
			{
				preparedExportReportWebView.BeginEdit -= OnBeginEdit;
				preparedExportReportWebView.Dispose();
				RemoveChild(preparedExportReportWebView);
				preparedExportReportWebView = null;
			}

			base.DisposeChildren();
		}

		/// <summary>
		/// The editor is torn down before the rollback, so it is not live while the rolled-back
		/// state is restored.
		/// </summary>
		internal void CancelUnsavedChanges()
		{
			DisposeChildren();
			transactionHandler.Rollback();
			UpdateUnsavedChanges();
		}
	}
}
