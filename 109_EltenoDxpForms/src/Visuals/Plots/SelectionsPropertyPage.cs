/*
 * Shows the visualization's data subsets in a checkbox list and lets the user add, edit, remove,
 * reorder, enable and disable them. The page never edits the list view directly: each handler
 * changes visualization.Data.Subsets, and the constructor's event handler calls UpdateControls
 * when that collection's modification trigger fires, which rebuilds the list. The add and edit
 * handlers work inside aggregated transactions that are committed only when their dialog returns
 * OK. The focusLast flag carries state from an add handler into the next list rebuild.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Selections page.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class SelectionsPropertyPage : PropertyPage
	{
		/// <summary>
		/// Source of the subsets shown and the target of every change made on the page.
		/// </summary>
		private readonly Visualization visualization;
		/// <summary>
		/// Set by an add handler after its dialog returns OK; the next OnUpdateControls selects the
		/// last list item and then clears it.
		/// </summary>
		private bool focusLast;

		/// <summary>
		/// Creates an instance of SelectionsPropertyPage.
		/// </summary>
		/// <param name="visualization">
		/// The visualization this property page should handle.
		/// </param>
		/// <param name="topicId">
		/// The topic Id to use when the user selects to open the help.
		/// </param>
		public SelectionsPropertyPage(Visualization visualization, string topicId)
			: this(visualization, topicId, true)
		{ }

		/// <summary>
		/// Creates an instance of SelectionsPropertyPage.
		/// </summary>
		/// <param name="visualization">
		/// The visualization this property page should handle.
		/// </param>
		/// <param name="topicId">
		/// The topic Id to use when the user selects to open the help.
		/// </param>
		/// <param name="enabled">
		/// true if the control needs to be enabled; else false.
		/// </param>
		public SelectionsPropertyPage(Visualization visualization, string topicId, bool enabled)
			: base(topicId)
		{
			this.visualization = visualization;

			// Must run before UpdateControls, because OnUpdateControls uses the list view and
			// buttons created here.
			InitializeComponent();

			// Set before the first update, since OnUpdateControls and the check handler only
			// select items while the page is enabled.
			this.Enabled = enabled;

			UpdateControls();

			// Keeps the list in step with the document: adds, removes and moves show up through
			// this handler and not through the click handlers.
			EventManager.AddEventHandler(UpdateControls, visualization.Data.Subsets.ModificationTrigger);
		}

		#region For designer use only

		/// <summary>
		/// Constructor for designer use only.
		/// </summary>
		private SelectionsPropertyPage()
		{
			InitializeComponent();
		}

		#endregion For designer use only

		/// <summary>
		/// Index of the single selected item, or -1 when none. It is also used as an index into
		/// Subsets, which holds because OnUpdateControls builds the items in subset order.
		/// </summary>
		private int SelectedIndex
		{
			get
			{
				if (selectionsListView.SelectedIndices.Count != 1)
				{
					return -1;
				}
				return selectionsListView.SelectedIndices[0];
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region PropertyPage members

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			this.selectionsListView.SuspendLayout();
			// The selected subset is remembered through the item's Tag so the same subset, matched
			// with Equals, is selected again after the rebuild.
			VisualizationSubset currentSelection = null;
			if (this.selectionsListView.SelectedIndices.Count > 0)
			{
				currentSelection = this.selectionsListView.SelectedItems[0].Tag as VisualizationSubset;
			}

			List<ListViewItem> items = new List<ListViewItem>();
			foreach (var selection in this.visualization.Data.Subsets)
			{
				var item = new ListViewItem(selection.DisplayName);
				item.Tag = selection;
				item.Checked = selection.Enabled;
				item.Selected = selection.Equals(currentSelection);
				items.Add(item);
			}
			// The rebuilt items are handed to ListViewUpdater, which brings the list view's items
			// in line with them.
			ListViewUpdater.UpdateItems(items, this.selectionsListView.Items);
			this.selectionsListView.ResumeLayout();

			// After an add, the last item is selected and any earlier selection dropped; the flag
			// is cleared even when the page is disabled.
			if (this.focusLast)
			{
				if (this.Enabled)
				{
					this.selectionsListView.SelectedItems.Clear();
					var i = this.selectionsListView.Items.Count - 1;
					this.selectionsListView.Items[i].Selected = true;
				}
				this.focusLast = false;
			}

			// Done last so the buttons reflect the final selection.
			this.UpdateButtons();	
		}

		private void SelectionsListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			// Events raised while the page is itself updating the list are ignored.
			if (IsUpdating)
			{
				return;
			}
			this.UpdateButtons();
		}

		private void SelectionsListViewItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// ItemCheck fires before the check state changes, so e.NewValue is the state being
			// applied.
			if (e.Index >= 0)
			{
				var ppd = (VisualizationSubset) this.selectionsListView.Items[e.Index].Tag;
				bool enabled = e.NewValue == CheckState.Checked;
				// Nothing to do when the subset already has this state, for example when a rebuild
				// sets Checked from Enabled.
				if (ppd.Enabled == enabled) return;

				// The visualization is given the subset and its new state rather than this page
				// setting Enabled itself.
				this.visualization.HandleMultipleSelections(ppd, enabled);
				// The toggled item becomes the only selection, if the page is enabled.
				this.selectionsListView.SelectedIndices.Clear();
				if (this.Enabled)
				{
					this.selectionsListView.SelectedIndices.Add(e.Index);
				}
			}
		}

		private void HandleMultipleSelections()
		{
			// Counts enabled subsets; with 2 or more the visualization is told, with 0 or 1
			// nothing happens.
			int enabledSelectionsCount =
				this.visualization.Data.Subsets.Count(selection => selection.Enabled);
			if (enabledSelectionsCount > 1)
			{
				this.visualization.HandleMultipleSelections();
			}
		}

		private void AddButtonClick(object sender, EventArgs e)
		{
			// Opens the menu just below the button, its y offset being the button's height.
			this.addButtonContextMenu.Show(this.addButton, 0, this.addButton.Size.Height);
			this.addButtonContextMenu.Focus();
		}

		private void EditButtonClick(object sender, EventArgs e)
		{
			this.EditCurrentSelection();
		}

		/// <summary>
		/// Remove button click.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RemoveButtonClick(object sender, EventArgs e)
		{
			int selectedIndex = this.SelectedIndex;
			if (this.SelectedIndex > -1)
			{
				this.visualization.Data.Subsets.RemoveAt(selectedIndex);
			}
		}

		/// <summary>
		/// Move up button click.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Allow complexity.")]
		private void MoveUpButtonClick(object sender, EventArgs e)
		{
			int selectedIndex = this.SelectedIndex;

			// Excludes both no selection (-1) and the first item; for example index 2 moves to 1.
			if (selectedIndex > 0)
			{
				this.visualization.Data.Subsets.Move(selectedIndex, selectedIndex - 1);
			}
		}

		/// <summary>
		/// Move down button click.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Allow complexity.")]
		private void MoveDownButtonClick(object sender, EventArgs e)
		{
			int selectedIndex = this.SelectedIndex;

			if (selectedIndex < this.selectionsListView.Items.Count - 1)
			{
				this.visualization.Data.Subsets.Move(selectedIndex, selectedIndex + 1);
			}
		}

		/// <summary>
		/// Update buttons.
		/// </summary>
		private void UpdateButtons()
		{
			int selectedIndex = this.SelectedIndex;

			if (selectedIndex < 0)
			{
				this.editButton.Enabled = false;
				this.removeButton.Enabled = false;
				this.moveUpButton.Enabled = false;
				this.moveDownButton.Enabled = false;

				return;
			}
			this.editButton.Enabled = true;
			// The default subset can be edited but not removed.
			this.removeButton.Enabled = !(this.visualization.Data.Subsets[selectedIndex] is DefaultVisualizationSubset);
			this.moveUpButton.Enabled = selectedIndex > 0;
			// For example with 3 items, index 2 disables move down.
			this.moveDownButton.Enabled = selectedIndex < this.selectionsListView.Items.Count - 1;
		}

		private void SelectionsListViewDoubleClick(object sender, EventArgs e)
		{
			this.EditCurrentSelection();
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Allow complexity.")]
		private void EditCurrentSelection()
		{
			int selectedIndex = this.SelectedIndex;
			if (this.SelectedIndex == -1)
			{ return; }

			// Groups all changes the dialog makes under one transaction, committed only on OK.
			using (var transactionHandle =
				((DocumentNode)this.visualization).BeginAggregatedTransaction("Edit selection."))
			{
				VisualizationSubset selection = this.visualization.Data.Subsets[selectedIndex];
				// The DataManager is found as an ancestor of the data table reference's context
				// and passed to the selection dialog.
				DataManager dataManager = visualization.Data.DataTableReference.Context.GetAncestor<DataManager>();

				var whereClauseSelection = selection as WhereClauseVisualizationSubset;
				var defaultSelection = selection as DefaultVisualizationSubset;
				var combinationSelection = selection as DataSelectionVisualizationSubset;
				// The subset's type picks the dialog; a subset of none of these three types opens
				// nothing.
				if (whereClauseSelection != null)
				{
					var dialog =
						new EditVisualizationWhereSelectionDialog((WhereClauseVisualizationSubset) selection, true);
					dialog.Init();
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						transactionHandle.Commit();
					}
				}
				else if (defaultSelection != null)
				{
					var dialog = new EditVisualizationDefaultSelectionDialog(defaultSelection);
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						transactionHandle.Commit();
					}
				}
				else if (combinationSelection != null)
				{
					var dialog =
						new EditVisualizationSelectionDialog(dataManager, combinationSelection, true);
					dialog.Init();
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						transactionHandle.Commit();
					}
				}
			}
		}
		#endregion

		private void AddButtonContextMenu_Opening(object sender, CancelEventArgs e)
		{}

		private void MarkingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (var transactionHandle =
				((DocumentNode) this.visualization).BeginAggregatedTransaction(
					"Add marking selection."))
			{
				DataManager dataManager = visualization.Data.DataTableReference.Context.GetAncestor<DataManager>();
				DataMarkingSelection markingSelection = null;
				// Picks the first marking that is not the visualization's own marking reference
				// and that no data-selection subset already refers to.
				foreach (DataMarkingSelection m in dataManager.Markings)
				{
					// If this marking isn't the current marking and
					// there's no other subset referring to it
					if (!m.Equals(this.visualization.Data.MarkingReference))
					{
						bool selectionInUse = false;
						foreach (var s in this.visualization.Data.Subsets)
						{
							var combinationS = s as DataSelectionVisualizationSubset;

							if (combinationS != null && ((combinationS.SelectionReference != null)
								&& (m.Equals(combinationS.SelectionReference))))
							{
								selectionInUse = true;
								break;
							}
						}
						if (!selectionInUse)
						{
							markingSelection = m;
							break;
						}
					}
				}
				if (markingSelection == null)
				{
					// When every candidate is excluded, the first marking is used, which is null
					// if there are no markings.
					markingSelection = dataManager.Markings.FirstOrDefault();
				}

                // The subset is added before the dialog opens, inside the transaction, so the
                // dialog edits a subset already in the collection.
                DataSelectionVisualizationSubset configuration =
						this.visualization.Data.Subsets.AddDataSelection(markingSelection, false);
				
				var dialog =
					new EditVisualizationSelectionDialog(dataManager, configuration, false);
				dialog.Init();
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.focusLast = true;
					// Enabled only on OK, so HandleMultipleSelections counts the new subset.
					configuration.Enabled = true;
					this.HandleMultipleSelections();
					transactionHandle.Commit();
				}
			}
		}

		private void FilteringSchemeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (var transactionHandle =
				((DocumentNode) this.visualization).BeginAggregatedTransaction(
					"Add filtering selection."))
			{
				DataManager dataManager = visualization.Data.DataTableReference.Context.GetAncestor<DataManager>();
				DataFilteringSelection filteringScheme = null;
				// Same search over filtering schemes, but without excluding the visualization's
				// marking reference.
				foreach (DataFilteringSelection fs in dataManager.Filterings)
				{
					bool selectionInUse = false;
					foreach (var s in this.visualization.Data.Subsets)
					{
						var combinationS = s as DataSelectionVisualizationSubset;

						if (combinationS != null && (fs.Equals(combinationS.SelectionReference)))
						{
							selectionInUse = true;
							break;
						}
					}
					if (!selectionInUse)
					{
						filteringScheme = fs;
						break;
					}
				}
				if (filteringScheme == null)
				{
					filteringScheme = dataManager.Filterings.FirstOrDefault();
				}

                DataSelectionVisualizationSubset configuration =
						this.visualization.Data.Subsets.AddDataSelection(filteringScheme, false);
				
				var dialog =
					new EditVisualizationSelectionDialog(dataManager, configuration, false);
				dialog.Init();
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.focusLast = true;
					configuration.Enabled = true;
					this.HandleMultipleSelections();
					transactionHandle.Commit();
				}
			}

		}

		private void CustomExpressionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (var transactionHandle =
				((DocumentNode) this.visualization).BeginAggregatedTransaction(
					"Add custom expression selection."))
			{
				WhereClauseVisualizationSubset configuration =
					this.visualization.Data.Subsets.AddWhereClauseExpression(string.Empty, false);

				var dialog = new EditVisualizationWhereSelectionDialog(configuration, false);
				dialog.Init();
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.focusLast = true;
					configuration.Enabled = true;
					this.HandleMultipleSelections();
					transactionHandle.Commit();
				}
			}
		}
	}
}
