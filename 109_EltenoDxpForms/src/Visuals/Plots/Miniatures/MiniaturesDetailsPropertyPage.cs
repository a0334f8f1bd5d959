/*
 * Shows a miniature visualization's detail items as a checkbox list in which the user can toggle
 * each item's visibility, reorder items and pick a display mode. The constructor calls Initialize,
 * which registers two triggers. Changes to the item collection rebuild the list through
 * LoadCheckedListBox. Changes to display mode, item visibility or display names, or the data table
 * reference refresh texts, checks and buttons through UpdateControls. Each list row carries its
 * DetailItem in Tag, and row positions match details.Items indices, which the check and move
 * handlers rely on.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {
	/// <summary>
	/// Property page for the detail items.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class MiniaturesDetailsPropertyPage : PropertyPage {

		MiniatureVisualizationDetails details;

		/// <summary>
		/// Creates a new <see cref="MiniaturesDetailsPropertyPage"/>
		/// </summary>
		/// <param name="details">The details this page controls.</param>
		/// <param name="topicId">Help topic id (KB Article id).</param>
		public MiniaturesDetailsPropertyPage(MiniatureVisualizationDetails details, string topicId) : base(topicId) {
			Robustness.ValidateArgumentNotNull("Details", details);
			this.details = details;
            InitializeComponent();
			// InitializeComponent has to run first, because Initialize fills checkedListView.
			Initialize();
		}

        private MiniaturesDetailsPropertyPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="MiniaturesDetailsPropertyPage"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			if(disposing) {
                if (components != null) {
				    components.Dispose();
                }

				// Drops the page's reference to the model once it is disposed.
				details = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the controls contained within this page.
		/// </summary>
		protected override void OnUpdateControls() {
			if (details.DisplayMode == DetailsDisplayMode.PropertyNames) {
				radioShowColumnNames.Checked = true;
				radioShowPropertyNames.Checked = false;
			} else {
				radioShowColumnNames.Checked = false;
				radioShowPropertyNames.Checked = true;
			}

			// Updates the existing rows in place rather than rebuilding them, so the current
			// selection and scroll position stay as they are.
			foreach (ListViewItem item in checkedListView.Items) {
				var detailItem = (DetailItem)item.Tag;
				item.Text = detailItem.DisplayName;
				item.Checked = detailItem.Visible;
			}

			UpdateButtons();
		}

		private void CheckedListView_ItemCheck(object sender, ItemCheckEventArgs e) {
			if (IsUpdating) {
				return;
			}
			// e.Index is used directly as an index into details.Items, because LoadCheckedListBox
			// adds the rows in collection order. ItemCheck fires before the check state changes,
			// so NewValue is the state being applied.
			details.Items[e.Index].Visible = e.NewValue == CheckState.Checked;

			// Moving the selection to the toggled row raises SelectedIndexChanged, which refreshes
			// the move buttons.
			checkedListView.Items[e.Index].Selected = true;
		}

		private void CheckedListView_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}

			UpdateButtons();
		}

		/// <summary>
		/// MultiSelect is false, so at most one index is selected; -1 means none.
		/// </summary>
		private int GetSelectedIndex() {
			var selectedIndices = checkedListView.SelectedIndices;
			if (selectedIndices.Count > 0) {
				return selectedIndices[0];
			}
			return -1;
		}

		private DetailItem GetSelectedItem() {
			if (checkedListView.SelectedItems.Count > 0) {
				return (DetailItem)checkedListView.SelectedItems[0].Tag;
			}

			return null;
		}

		private void Initialize() {
			// Any change to the collection rebuilds the whole list, since items may have been
			// added, removed or reordered.
			var itemsTrigger = Trigger.CreatePropertyTrigger(details.Items, DetailItemCollection.PropertyNames.Items);

			EventManager.AddEventHandler(LoadCheckedListBox, itemsTrigger);

			var propertiesTrigger = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(details, Details.PropertyNames.DisplayMode),
				Trigger.CreateSubTreeTrigger(details.Items, typeof(DetailItem), DetailItem.PropertyNames.Visible, DetailItem.PropertyNames.DisplayName),
				Trigger.CreatePropertyTrigger(details.Context.GetService<VisualizationData>(), VisualizationData.PropertyNames.DataTableReference)
			);

			EventManager.AddEventHandler(UpdateControls, propertiesTrigger);

			// The list must be filled before UpdateControls, because UpdateControls only touches
			// rows that already exist.
			LoadCheckedListBox();
			UpdateControls();
		}

		private void LoadCheckedListBox() {
			// Get selected items
			var selectedItems = new Set<DetailItem>();
			foreach (ListViewItem selectedItem in checkedListView.SelectedItems) {
				selectedItems.Add((DetailItem)selectedItem.Tag);
			}

			checkedListView.SuspendLayout();
			checkedListView.Items.Clear();
			foreach (var item in details.Items) {
				var listViewItem = new ListViewItem(item.DisplayName);
				listViewItem.Tag = item;
				listViewItem.Checked = item.Visible;
				listViewItem.Selected = selectedItems.Contains(item);
				checkedListView.Items.Add(listViewItem);
			}

			checkedListView.ResumeLayout();
		}

		private void MiniaturesDetailsPropertyPage_Load(object sender, EventArgs e) {
			if (checkedListView.Items.Count > 0) {
				checkedListView.Items[0].Selected = true;
				checkedListView.Items[0].Selected = false;
			}
		}

		private void MoveDownButton_Click(object sender, EventArgs e) {
			int selectedIndex = GetSelectedIndex();
            details.Transactions.ExecuteTransaction(() => {
				// Math.Min keeps the target within range; with 3 items and row 1 selected this
				// becomes Move(1, 2), and row 2 is selected afterwards.
				details.Items.Move(selectedIndex, Math.Min(selectedIndex + 1, details.Items.Count - 1));
			});
			checkedListView.Items[selectedIndex + 1].Selected = true;
		}

		private void MoveUpButton_Click(object sender, EventArgs e) {
			int selectedIndex = GetSelectedIndex();
			details.Transactions.ExecuteTransaction(() => {
				// Math.Max keeps the target at 0 or above; with row 2 selected this becomes
				// Move(2, 1), and row 1 is selected afterwards.
				details.Items.Move(selectedIndex, Math.Max(0, selectedIndex - 1));
			});
			checkedListView.Items[selectedIndex - 1].Selected = true;
		}

		private void RadioShowColumnNames_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}

			details.DisplayMode = DetailsDisplayMode.PropertyNames;
		}

		private void RadioShowPropertyNames_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			details.DisplayMode = DetailsDisplayMode.PropertyNames;
		}

		private void UpdateButtons() {
			// For example, with 3 rows, index 0 disables Up only and index 2 disables Down only.
			int selectedIndex = GetSelectedIndex();
			if (selectedIndex != -1) {
				moveUpButton.Enabled = selectedIndex > 0;
				moveDownButton.Enabled = selectedIndex != checkedListView.Items.Count - 1;
			} else {
				moveUpButton.Enabled = false;
				moveDownButton.Enabled = false;
			}
		}
    }
}
