/*
 * Backs a property page for editing the ordered list of action triggers of a visual: a list view
 * shows each trigger's access point and target, and a settings group box edits the selected one's
 * access point and external action. Buttons and combo boxes write only to the model collections;
 * the page redraws through the change handler registered in the constructor, which ends in
 * OnUpdateControls rebuilding the list and then the settings controls. Selection changes in the
 * list are not applied at once but batched through a 100 ms Throttle. The combo box handlers
 * return early while IsUpdating is set, so refreshing the controls does not write back into the
 * model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using static Elteno.Dxp.Internal.Utilities.Robustness;
using Elteno.Dxp.Web;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Visuals.Actions {
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal partial class ActionsPropertyPage : PropertyPage {

		private readonly ActionTriggerCollection actionTriggers;
		private readonly VisualContent visualContent;
		private readonly Document document;
		/// <summary>
		/// Read once from the license manager; together with whether any external actions exist, it
		/// decides if the add button is enabled.
		/// </summary>
		private readonly bool canCreateOrEditActions;

		private ExternalEventManager eventManager;

		/// <summary>
		/// Delays UpdateSettingsControls after list selection changes, and is disposed with the
		/// page so its timer cannot fire afterwards.
		/// </summary>
		private readonly Throttle selectedTriggerChangedThrottle;

		/// <summary>
		/// Runs an action once, some time after the first Update call in a quiet period. Changes at
		/// 0, 30 and 60 ms with a 100 ms timeout give one call at about 100 ms, which then reads
		/// the latest state.
		/// </summary>
		private sealed class Throttle : IDisposable {

			private readonly Timer timer;

			public Throttle(Action action, int timeoutMs) {
				timer = new Timer();
				timer.Interval = timeoutMs;
				timer.Tick += (_, _) => {
					// Stopping first makes the action fire once per start rather than repeatedly
					// every interval.
					timer.Stop();
                    action();
                };
			}

			public void Update() {
				// A running timer absorbs further updates instead of restarting, so the delay runs
				// from the first update, not the last.
				if (timer.Enabled) return;
				timer.Start();
			}

			public void Dispose() {
				timer?.Dispose();
			}
		}

		// This constructor is invoked by the Windows Forms designer.
		private ActionsPropertyPage() {
			InitializeComponent();
		}

		public ActionsPropertyPage(VisualContent model, string topicId)
			: base(topicId) {

			Robustness.ValidateArgumentNotNull("model", model);

			visualContent = model;
			document = model.Context.GetAncestor<Document>();
			actionTriggers = model.Context.GetAncestor<Elteno.Dxp.Application.Visual>().ActionTriggers;

			// Created before InitializeComponent because the list view's SelectedIndexChanged
			// handler calls into it.
			selectedTriggerChangedThrottle = new Throttle(UpdateSettingsControls, 100);

			canCreateOrEditActions = document.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ConfigureExternalActions);

			InitializeComponent();

			// The trigger type items must exist before the first UpdateControls, which selects
			// among them.
			InitializeTriggerTypeComboBox();

			var actions = document.ExternalActions;
			// One composite trigger covers added, removed or reordered actions and triggers, plus
			// renamed actions and changed trigger targets or access points, so any of these
			// refreshes the whole page.
			EventManager.AddEventHandler(UpdateControls,
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(actions, ExternalActionCollection.PropertyNames.Items),
					Trigger.CreatePropertyTrigger(actionTriggers, ActionTriggerCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(actions, typeof(ExternalAction),
						ExternalAction.PropertyNames.Name,
						ExternalAction.PropertyNames.Description),
					Trigger.CreateSubTreeTrigger(actionTriggers, typeof(ActionTrigger),
						ActionTrigger.PropertyNames.Target,
						ActionTrigger.PropertyNames.AccessPoint)));

			UpdateControls();

			availableActionsControl.Initialize(document);
		}

		private ActionTrigger SelectedActionTrigger {
			get {
				if (triggersListView.SelectedItems.Count > 0) {
					// The trigger is recovered from the row's Tag, which PopulateTriggersListView
					// sets on every row.
					return triggersListView.SelectedItems[0].Tag as ActionTrigger;
				}
				return null;
			}
		}

		private class TriggerAccessPointComboBoxItem {

			public ActionTriggerAccessPointDisplay AccessPoint { get; set; }

			public override string ToString() {
				return ActionTriggerAccessPoint.GetDisplayName(AccessPoint);
			}
		}

		private void InitializeTriggerTypeComboBox() {

			foreach (var display in ActionTriggerAccessPoint.GetDisplayValuesInUiOrder()) {
				triggerTypeComboBox.Items.Add(new TriggerAccessPointComboBoxItem() {
					AccessPoint = display
				});
			}
		}

		private class ActionComboBoxItem {

			private readonly string name;

			public ActionComboBoxItem(ExternalAction action) {
				name = action.Name;
				Action = action;
			}

			public ExternalAction Action { get; }

			public override string ToString() {
				return name;
			}

			/// <summary>
			/// Compares by reference and by the name captured at construction, so an action renamed
			/// since the combo was filled counts as different and forces a rebuild.
			/// </summary>
			public static bool Compare(ActionComboBoxItem item1, ActionComboBoxItem item2) {
				return item1.Action == item2.Action && item1.name.Equals(item2.name);
			}
		}

		private void UpdateSettingsControls() {
			using (BeginUpdateControls(this)) {
				addButton.Enabled = canCreateOrEditActions || document.ExternalActions.Any();
				int selectedIndex = triggersListView.SelectedIndices.Count > 0 ? triggersListView.SelectedIndices[0] : -1;
				// With 3 rows, index 2 gives 2 < 2, false: the last row cannot move down; index -1
				// fails the first test.
				moveDownButton.Enabled = selectedIndex >= 0 && selectedIndex < triggersListView.Items.Count - 1;
				moveUpButton.Enabled = selectedIndex > 0;
				removeButton.Enabled = selectedIndex > -1;

				var selectedActionTrigger = SelectedActionTrigger;

				bool isActionTriggerSelected = selectedActionTrigger != null;

				if (settingsGroupBox.Enabled != isActionTriggerSelected) {
					settingsGroupBox.Enabled = isActionTriggerSelected;
				}

				// With no trigger selected, both combos are cleared and the rest is skipped.
				if (!isActionTriggerSelected) {
					triggerTypeComboBox.SelectedIndex = -1;
					actionComboBox.SelectedIndex = -1;
					return;
				}

				foreach (var item in triggerTypeComboBox.Items.OfType<TriggerAccessPointComboBoxItem>()) {
					if (selectedActionTrigger.AccessPoint.Display == item.AccessPoint) {
						triggerTypeComboBox.SelectedItem = item;
						break;
					}
				}

				var currentItems = actionComboBox.Items.OfType<ActionComboBoxItem>().ToList();
				var newItems = document.ExternalActions.Select((action) => new ActionComboBoxItem(action)).ToList();

				// Rebuilding only when the action list really changed keeps the combo's items
				// stable across refreshes.
				if (!currentItems.SequenceEquals(newItems, ActionComboBoxItem.Compare)) {
					actionComboBox.Items.Clear();
					actionComboBox.Items.AddRange(newItems.Cast<object>().ToArray());
					actionComboBox.SelectedIndex = -1;
				}

				// Gives -1 when the trigger has no external action target or its action is no
				// longer listed, which clears the combo's selection.
				int actionIndex = newItems.FindIndex(item =>
					item.Action == selectedActionTrigger.ExternalActionTriggerTarget?.ExternalActionReference);

				actionComboBox.SelectedIndex = actionIndex;
			}
		}

		/// <summary>
		/// Repopulates the list before the settings controls, because the latter read the list's
		/// selection.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();
			PopulateTriggersListView();
			UpdateSettingsControls();
		}

		private void PopulateTriggersListView() {

			// The selection is captured before Items.Clear discards it.
			var selectedActionTrigger = SelectedActionTrigger;
			int oldIndex = -1;

			if (triggersListView.SelectedIndices.Count == 1) {
				oldIndex = triggersListView.SelectedIndices[0];
			}

			triggersListView.Items.Clear();

			foreach (var item in actionTriggers.Select(ToItem)) {
				triggersListView.Items.Add(item);
			}

			ListViewItem ToItem(ActionTrigger actionTrigger) {
				var targetName = actionTrigger.Target?.DisplayName ?? string.Empty;
				var item = new ListViewItem(new string[] { actionTrigger.AccessPoint.DisplayName, targetName });
				item.Tag = actionTrigger;
				return item;
			}

			// If the former selected trigger is still there to select,
			// select it, not the specific index.
			int indexToSelect = actionTriggers.ToArray().IndexOf(selectedActionTrigger);

			// Example: the third of three triggers is selected and removed; it is no longer found,
			// so Math.Min(1, 2) selects the new last row.
			if (indexToSelect > -1) {
				triggersListView.SelectedIndices.Add(indexToSelect);
			} else if (selectedActionTrigger != null && triggersListView.Items.Count > 0) {
				// else, select either the item at the same index as
				// the previously selected one, or the last item.
				triggersListView.SelectedIndices.Add(Math.Min(triggersListView.Items.Count - 1, oldIndex));
			} else if (selectedActionTrigger == null && triggersListView.Items.Count > 0) {
				// nothing was selected before, so select the first item.
				triggersListView.SelectedIndices.Add(0);
			}

			if (triggersListView.SelectedIndices.Count > 0) {
				triggersListView.EnsureVisible(triggersListView.SelectedIndices[0]);
			}
		}

		private void AddButtonClick(object sender, EventArgs e) {
			// New triggers start with the Marking access point and no target.
			var trigger = new ActionTrigger(new ActionTriggerAccessPoint(ActionTriggerAccessPointDisplay.Marking));
			actionTriggers.Add(trigger);

			if (triggersListView.Items.Count > 0) {
				// Picks the last row of the list view as the selection.
				triggersListView.SelectedIndices.Add(triggersListView.Items.Count - 1);
			}
		}

		private void MoveUpButtonClick(object sender, EventArgs e) {
			var selectedActionTrigger = SelectedActionTrigger;

			if (selectedActionTrigger != null) {
				// Only the collection is reordered; the list follows through the change handler.
				actionTriggers.MoveForwards(selectedActionTrigger);
			}
		}

		private void MoveDownButtonClick(object sender, EventArgs e) {
			var selectedActionTrigger = SelectedActionTrigger;

			if (selectedActionTrigger != null) {
				actionTriggers.MoveBackwards(selectedActionTrigger);
			}
		}

		private void RemoveButtonClick(object sender, EventArgs e) {
			var selectedActionTrigger = SelectedActionTrigger;

			if (selectedActionTrigger != null) {
				actionTriggers.Remove(selectedActionTrigger);
			}
		}

		private void TriggerTypeComboBoxSelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating) return;

			var selectedActionTrigger = SelectedActionTrigger;

			if (selectedActionTrigger != null) {

				var item = (TriggerAccessPointComboBoxItem)triggerTypeComboBox.SelectedItem;
				// A new access point object is assigned rather than changing the existing one.
				selectedActionTrigger.AccessPoint = new ActionTriggerAccessPoint(item.AccessPoint);
			}
		}

		private void TriggersListViewSelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating) return;

			// Settings controls are refreshed later by the throttle, not here.
			selectedTriggerChangedThrottle.Update();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Disposing the throttle stops its timer so UpdateSettingsControls cannot run on a
				// disposed page.
				selectedTriggerChangedThrottle?.Dispose();
				components?.Dispose();
                components = null;

                eventManager?.Dispose();
				eventManager = null;
			}
			base.Dispose(disposing);
		}

		private void ActionComboBoxSelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating) return;

			var selectedActionTrigger = SelectedActionTrigger;

			var action = (actionComboBox.SelectedItem as ActionComboBoxItem)?.Action;

			if (action == null || selectedActionTrigger == null)
				return;

			var actionTarget = selectedActionTrigger.Target as ExternalActionTriggerTarget;
			// Choosing the action already targeted leaves Target unchanged, avoiding a change
			// notification and the refresh it would set off.
			if (action != actionTarget?.ExternalActionReference) {
				selectedActionTrigger.Target = new ExternalActionTriggerTarget(action);
			}
		}

		private void ModifyActionName(object sender, EventArgs e) {
			var action = SelectedActionTrigger?.ExternalActionTriggerTarget?.ExternalActionReference;
			if (action == null) {
				return;
			}
			// Appends a letter to the selected trigger's action name, which fires the rename
			// trigger and refreshes the page.
			action.Name = action.Name + "m";
		}

		private void RunMenuItemClick(object sender, EventArgs e) {
			var action = SelectedActionTrigger?.ExternalActionTriggerTarget?.ExternalActionReference;
			if (action == null) {
				return;
			}

			// An untrusted action is shown in a review dialog first; if it is still untrusted
			// after the dialog closes, nothing runs.
			if (!action.IsTrusted()) {
				var application = action.Context.GetService<AnalysisApplication>();
				using (ReviewTrustDialog reviewTrustDialog = new ReviewTrustDialog(ReviewTrustWebView.Create(application, true, action.ManagedSignedExternalAction.SignedExternalAction)))
					reviewTrustDialog.ShowDialog(MainForm.Current);
				if (!action.IsTrusted())
					return;
			}

			var verifyResult = action.Verify();
			// A result that cannot be executed is shown in a data leak view instead of the plain
			// confirmation.
			if (verifyResult.CanBeExecuted()) {
				System.Windows.Forms.MessageBox.Show("Ok");
			} else {
				ReviewTrustWebView view = new DataLeakWebView(action.Context.GetService<AnalysisApplication>(), verifyResult);
				using (ReviewTrustDialog reviewTrustDialog = new ReviewTrustDialog(view))
					reviewTrustDialog.ShowDialog(MainForm.Current);
			}
		}
	}
}
