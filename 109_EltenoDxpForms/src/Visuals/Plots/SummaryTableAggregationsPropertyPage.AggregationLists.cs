/*
 * Keeps two list boxes in step with a SummaryTable's aggregations. The right list mirrors
 * plot.Aggregations and the left list mirrors plot.AvailableAggregations, and OnUpdateControls
 * rebuilds both from scratch. The constructor subscribes UpdateControls to changes of the
 * Aggregations item list, so each add, remove, clear or move made by a button handler goes into
 * the model and comes back as a full refresh; no handler edits the list boxes' items directly.
 * Handlers copy method names out of the selection before changing the model, and the move handlers
 * reselect those names afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <exclude/>
	/// <summary>
	/// A PropertyPage for editing the aggregations used by a SummaryTable.
	/// </summary>
	[DoNotUseOutsideAssembly]
	partial class SummaryTableAggregationsPropertyPage : PropertyPage
	{
		/// <summary>
		/// List box entry that pairs the method name, used to find model columns, with the text
		/// shown to the user. The list box displays ToString, so it shows presentationName.
		/// </summary>
		struct AggregationItem
		{
			private String name;
			private String presentationName;

			public AggregationItem(String name, String presentationName)
			{
				this.name = name;
				this.presentationName = presentationName;
			}

			public String Name { get { return name; } }

			public override String ToString()
			{
				return presentationName;
			}
		}

		private SummaryTable plot;
		private Dictionary<String, String> presentationNames;

		/// <summary>
		/// Only builds the controls: plot stays null, and neither Init nor the change subscription
		/// runs.
		/// </summary>
		private SummaryTableAggregationsPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes the property page.
		/// </summary>
		/// <param name="table">The SummaryTable instance to use.</param>
		/// <param name="topicId">the topicId for the help icon.</param>
		public SummaryTableAggregationsPropertyPage(SummaryTable table, String topicId) : base( topicId )
		{
			InitializeComponent();
			this.plot = table;

			// Init reads plot.Context, so plot must be assigned before this call.
			Init();

			EventManager.AddEventHandler
			(
				new ExternalEventHandler(UpdateControls),
				Trigger.CreatePropertyTrigger(plot.Aggregations, DocumentNodeListBase<SummaryTableAggregationColumn>.PropertyNames.Items)
			);

			// Fills the lists once; after this, a refresh runs when the Aggregations item list
			// changes.
			UpdateControls();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				plot = null;
			}
			base.Dispose(disposing);
		}

		private void Init()
		{
			// Maps each licensed aggregation method's Name to its DisplayName. When two methods
			// share a Name, the first DisplayName is kept and later duplicates are skipped.
			IList<IPublicMethod> licensedMethods = plot.Context.GetService<LicensedMethodRegistry>().GetLicensedMethods(DataMethodCategory.AggregationMethod);
			presentationNames = new Dictionary<string, string>();
			foreach (var method in licensedMethods)
			{
				if(!presentationNames.ContainsKey(method.Name))
					presentationNames.Add(method.Name, method.DisplayName);
			}
		}

		#region Event handling

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// Clearing the items drops any selection, which is why the move handlers reselect by
			// name.
			selectedItemsListBox.BeginUpdate();

			selectedItemsListBox.Items.Clear();
			foreach (SummaryTableAggregationColumn aggregation in this.plot.Aggregations)
			{
				// A column with a null DisplayName shows its MethodName instead, e.g. method "Sum"
				// with no display name is listed as "Sum".
				selectedItemsListBox.Items.Add(new AggregationItem(aggregation.MethodName, aggregation.DisplayName ?? aggregation.MethodName));
			}

			selectedItemsListBox.EndUpdate();

			availableItemsListBox.BeginUpdate();
			availableItemsListBox.Items.Clear();
			foreach (var aggregation in this.plot.AvailableAggregations)
			{
				availableItemsListBox.Items.Add(new AggregationItem(aggregation.Name, aggregation.GetDisplayName()));
			}

			availableItemsListBox.EndUpdate();

			// The buttons depend on list contents and selection, so they are recomputed after
			// every rebuild.
			UpdateButtonStatus();
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			int selectionCount = availableItemsListBox.SelectedItems.Count;
			if (selectionCount > 0)
			{
				// Names are copied out before the transaction so the edit does not rely on list
				// box items that a refresh replaces. All adds run in one transaction.
				List<string> aggregations = new List<string>(selectionCount);
				foreach (AggregationItem item in availableItemsListBox.SelectedItems)
				{
					aggregations.Add(item.Name);
				}
				plot.Transactions.ExecuteTransaction(delegate
				{
					aggregations.ForEach(name => plot.Aggregations.AddNew(name));
				});
			}
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			int selectionCount = selectedItemsListBox.SelectedItems.Count;
			if (selectionCount > 0)
			{
				List<String> aggregations = new List<string>(selectionCount);
				foreach (AggregationItem item in selectedItemsListBox.SelectedItems)
				{
					aggregations.Add(item.Name);
				}
				plot.Transactions.ExecuteTransaction(delegate()
				{
					foreach (String methodName in aggregations)
					{
						// Removes only the first column whose MethodName matches; a name with no
						// matching column is skipped.
						SummaryTableAggregationColumn column = plot.Aggregations.Find(delegate(SummaryTableAggregationColumn col) { return col.MethodName == methodName; });
						if (column != null)
						{
							plot.Aggregations.Remove(column);
						}
					}
				});
			}
		}

		private void removeAllButton_Click(object sender, EventArgs e)
		{
			if (plot.Aggregations.Count > 0)
			{
				plot.Transactions.ExecuteTransaction(delegate()
				{
					plot.Aggregations.Clear();
				});
			}
		}

		private void moveUpButton_Click(object sender, EventArgs e)
		{
			// Indices tell MoveUp what to move; names let the same aggregations be found and
			// reselected after their positions change and the list is rebuilt.
			var indeces = new List<int>(selectedItemsListBox.SelectedIndices.Count);
			var names = new List<string>(selectedItemsListBox.SelectedIndices.Count);

			foreach (var index in selectedItemsListBox.SelectedIndices)
			{
				indeces.Add((int)index);
				names.Add(((AggregationItem)selectedItemsListBox.Items[(int)index]).Name);
			}

			plot.Aggregations.MoveUp(indeces);
			SelectAggregations(names, selectedItemsListBox);
		}

		private void moveDownButton_Click(object sender, EventArgs e)
		{
			var indeces = new List<int>(selectedItemsListBox.SelectedIndices.Count);
			var names = new List<string>(selectedItemsListBox.SelectedIndices.Count);

			foreach (var index in selectedItemsListBox.SelectedIndices)
			{
				indeces.Add((int)index);
				names.Add(((AggregationItem)selectedItemsListBox.Items[(int)index]).Name);
			}

			// As with moving up, the model moves by index and the items are then found again by
			// name.
			plot.Aggregations.MoveDown(indeces);
			SelectAggregations(names, selectedItemsListBox);
		}

		private static void SelectAggregations(IList<string> aggregations, ListBox listBox)
		{
			foreach (var item in aggregations)
			{
				SelectAggregation(item, listBox);
			}
		}

		private static void SelectAggregation(string methodName, ListBox listBox)
		{
			// Matches by name only and stops at the first hit, so if one method appears twice only
			// its first entry is reselected. IndexOf uses struct value equality on both fields.
			foreach (AggregationItem item in listBox.Items)
			{
				if (item.Name == methodName)
				{
					listBox.SetSelected(listBox.Items.IndexOf(item), true);
					break;
				}
			}
		}

		private static bool HasSelection(ListBox listBox)
		{
			return listBox.SelectedIndices.Count > 0;
		}

		private static bool HasItems(ListBox listBox)
		{
			return listBox.Items.Count > 0;
		}

		private bool CanMoveSelectionUp
		{
			// HasSelection is checked first, so GetSelected(0) is never reached on an empty list.
			// A selection that includes the top item cannot move up.
			get { return HasSelection(selectedItemsListBox) && !selectedItemsListBox.GetSelected(0); }
		}

		private bool CanMoveSelectionDown
		{
			// Likewise, a selection that includes the last item (index Count - 1) cannot move
			// down.
			get { return HasSelection(selectedItemsListBox) && !selectedItemsListBox.GetSelected(selectedItemsListBox.Items.Count - 1); }
		}

		private void UpdateButtonStatus()
		{
			addButton.Enabled = HasSelection(availableItemsListBox);
			setButton.Enabled = HasSelection(availableItemsListBox);
			removeButton.Enabled = HasSelection(selectedItemsListBox);
			removeAllButton.Enabled = HasItems(selectedItemsListBox);

			moveUpButton.Enabled = CanMoveSelectionUp;
			moveDownButton.Enabled = CanMoveSelectionDown;
		}

		private void availableItemsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonStatus();
		}

		private void selectedItemsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonStatus();
		}

		private void availableItemsListBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+A selects every item. Modifiers must equal Control exactly, so Ctrl+Shift+A is
			// not handled. Each SetSelected raises SelectedIndexChanged, which refreshes the
			// buttons.
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
			{
				for (int i = 0; i < availableItemsListBox.Items.Count; i++)
					availableItemsListBox.SetSelected(i, true);

				e.Handled = true;
				// Marking the key as handled and suppressed keeps the list box from also
				// processing the A keystroke.
				e.SuppressKeyPress = true;
			}
		}
		private void selectedItemsListBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
			{
				for (int i = 0; i < selectedItemsListBox.Items.Count; i++)
					selectedItemsListBox.SetSelected(i, true);

				e.Handled = true;
				e.SuppressKeyPress = true;
			}
		}
		#endregion
	}
}
