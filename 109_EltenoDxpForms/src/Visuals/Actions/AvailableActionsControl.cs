/*
 * Shows the document's external actions in a single-column list and keeps the New, Edit and Delete
 * buttons in step with the selection and the license. Initialize stores the document, subscribes
 * UpdateAvailableActions to changes in the action collection and in action names or descriptions,
 * and fills the list, so it must run before the list has content. Edit and New hand control to the
 * main form's script host with a JSON context. Delete removes the action, and after confirmation
 * also removes the action triggers that refer to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Visuals.Actions
{
	[DoNotUseOutsideAssembly]
	internal partial class AvailableActionsControl : UserControl
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(AvailableActionsControl));
		private Document document;
		private ExternalEventManager eventManager;
		/// <summary>
		/// Set while the list is rebuilt so that SelectedIndexChanged raised by Clear and
		/// reselection does not re-run the button logic part-way through.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Read once in Initialize from the license manager and not refreshed afterwards.
		/// </summary>
		private bool canCreateOrEditActions;

		public AvailableActionsControl()
		{
			eventManager = new ExternalEventManager();
			InitializeComponent();
		}

		/// <summary>
		/// The Tag of each item holds its ExternalAction; MultiSelect is off, so at most one item
		/// is selected.
		/// </summary>
		private ExternalAction SelectedAction => availableActionsListView.SelectedItems.Count > 0 ? availableActionsListView.SelectedItems[0].Tag as ExternalAction : null;

		public void Initialize(Document document)
		{
			this.document = document;

			// The composite trigger refreshes the list when items are added to or removed from the
			// collection, or when any action's Name or Description changes.
			eventManager.AddEventHandler(
				UpdateAvailableActions,
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(document.ExternalActions, ExternalActionCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(
						document.ExternalActions,
						typeof(ExternalAction),
						ExternalAction.PropertyNames.Name,
						ExternalAction.PropertyNames.Description)));

			canCreateOrEditActions = document.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ConfigureExternalActions);

			UpdateAvailableActions();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				components = null;
				eventManager?.Dispose();
				eventManager = null;
			}

			base.Dispose(disposing);
		}

		private void AvailableActionsListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			if (isUpdating)
			{
				return;
			}

			UpdateAvailableActionsButtons();
		}

		private void AvailableActionsListViewSizeChanged(object sender, EventArgs e)
		{
			UpdateAvailableActionsColumnWidth();
		}

		private void DeleteButtonClick(object sender, EventArgs e)
		{
			var action = SelectedAction;
			if (action == null)
			{
				return;
			}

			// Only referring nodes that sit under an ActionTrigger are counted; others do not
			// block a plain removal. For example, two referring triggers give a count of 2 in the
			// prompt.
			var references = TransactionContext.GetReferringNodes(action)
				.Select(node => node.Context.GetAncestor<ActionTrigger>())
				.Where(trigger => trigger != null)
				.ToList();
			// With no triggers pointing at the action it is removed at once, without asking.
			if (references.Count == 0)
			{
				document.ExternalActions.Remove(action);
				return;
			}

			string dialogCaption = Elteno.Dxp.Forms.Properties.Resources.AvailableActionsControlDeleteActionTitle;
			if (MessageBox.Show(
				string.Format(Elteno.Dxp.Forms.Properties.Resources.AvailableActionsControlDeleteActionMessage, references.Count),
				dialogCaption,
				MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				// One transaction removes the triggers and the action together, so no trigger is
				// left pointing at a removed action.
				document.Transactions.ExecuteTransaction(
					() =>
					{
						foreach (var trigger in references)
						{
							trigger.Context.GetAncestor<ActionTriggerCollection>()?.Remove(trigger);
						}

						document.ExternalActions.Remove(action);
					});
			}
		}

		private void EditButtonClick(object sender, EventArgs e)
		{
			var externalAction = SelectedAction;
			if (externalAction == null)
			{
				return;
			}

			// For an action that is not trusted, the user must confirm with OK before editing goes
			// on.
			if (!externalAction.IsTrusted())
			{
				var result = MessageBoxUtilities.ShowLocalized(this,
					Dxp.Application.Properties.Resources.AvailableActionsControl_EditButtonClick_UntrustedAction_Title,
					MessageBoxButtons.OKCancel,
					MessageBoxDefaultButton.Button1,
					MessageBoxIcon.Warning,
					Dxp.Application.Properties.Resources.AvailableActionsControl_EditButtonClick_UntrustedAction_Message);

				if (result != DialogResult.OK)
				{
					return;
				}
			}

			ConsistencyVerificationError consistencyVerificationError;
			// An inconsistent action is logged and reported with its details, and the editor is
			// not opened.
			if (!externalAction.VerifyConsistency().IsConsistent(out consistencyVerificationError))
			{
				var message = consistencyVerificationError.GetLogMessage();
				if (log.IsWarnEnabled)
				{
					log.WarnFormat("Action \"{0}\" is not consistent. {1}", externalAction.Name, message);
				}

				Elteno.Dxp.Forms.Framework.ErrorDialogBase.ShowErrorDialog(this, Dxp.Application.Properties.Resources.AvailableActionsControl_EditButtonClick_CanNotEdit_Title, Dxp.Application.Properties.Resources.AvailableActionsControl_EditButtonClick_CanNotEdit_Message, message);
				return;
			}

			// The script gets the action's document node id as a JSON object under the key "id".
			var context = new JsonBundle().Add("id", externalAction.DocumentNodeId);
			MainForm.Current.InvokeScript("Elteno.Application.editExternalAction(" + context.ToJson() + ");");
			MainForm.Current.Activate();
		}

		private void EnsureSelectedActionIsVisible()
		{
			if (availableActionsListView.SelectedIndices.Count > 0)
			{
				availableActionsListView.EnsureVisible(availableActionsListView.SelectedIndices[0]);
			}
		}

		private void NewButtonClick(object sender, EventArgs e)
		{
			var addDataController = MainForm.Current.AddDataEngine.Context.AddDataController;
			// The script runs only when the callback receives a non-null context.
			TibcoMeshAuthTokenController.Authenticate(document, null, true, addDataController, context =>
			{
				if (context != null)
				{
					string script = "Elteno.Application.addExternalAction(" + context.ToJson() + ");";
					MainForm.Current.InvokeScript(script);
				}
			});
		}

		private void UpdateAvailableActions()
		{
			isUpdating = true;
			try
			{
				// The selection is captured before Clear drops it, then restored by reference; if
				// that action is gone, nothing stays selected.
				var selectedAction = SelectedAction;

				var items = document.ExternalActions.Select(action =>
				new ListViewItem(new[]
				{
					action.Name
				})
				{
					Tag = action
				}).ToArray();

				availableActionsListView.Items.Clear();
				availableActionsListView.Items.AddRange(items);
				availableActionsListView.SelectedIndices.Clear();

				var selectedIndex = items.FindIndex(item => item.Tag == selectedAction);
				if (selectedIndex >= 0)
				{
					availableActionsListView.SelectedIndices.Add(selectedIndex);
				}

				EnsureSelectedActionIsVisible();
				// Called here directly because isUpdating makes the selection handler return
				// early.
				UpdateAvailableActionsButtons();
			}
			finally
			{
				isUpdating = false;
			}
		}

		private void UpdateAvailableActionsButtons()
		{
			var selectedAction = SelectedAction;

			newButton.Enabled = canCreateOrEditActions;
			editButton.Enabled = selectedAction != null && canCreateOrEditActions;
			// Delete needs only a selection, not the license that New and Edit require.
			deleteButton.Enabled = selectedAction != null;
		}

		private void UpdateAvailableActionsColumnWidth()
		{
			// The header is hidden, so the one column is stretched to the client width to look
			// like a plain list.
			availableActionsListView.Columns[0].Width = availableActionsListView.ClientSize.Width;
		}
	}
}
