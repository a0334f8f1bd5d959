using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Property page for <see cref="Details"/>
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class DetailsPropertyPage : PropertyPage
	{
		/// <summary>
		/// Null until one of the public constructors supplies it; every handler below reads it
		/// without a null check.
		/// </summary>
		private Details details;
		private readonly AxisChange axisChange;

		/// <summary>
		/// Builds only the controls. details stays null, so Initialize must not be called on an
		/// instance made this way.
		/// </summary>
		private DetailsPropertyPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of <see cref="DetailsPropertyPage" />
		/// </summary>
		public DetailsPropertyPage(Details details, string topicId)
			: base(topicId)
		{
			// Initialize reads details right away to attach handlers and fill the list, so it has
			// to be set first.
			Robustness.ValidateArgumentNotNull("Details", details);
			this.details = details;
			// The controls have to exist before Initialize fills checkedListView and sets the
			// button states.
			this.InitializeComponent();
			this.Initialize();
		}

		/// <summary>
		/// Initializes a new instance of <see cref="DetailsPropertyPage" />
		/// </summary>
		/// <param name="topicId">The page's topic id.</param>
		/// <param name="axisChangeTrigger">Description of when this should be updated</param>
		/// <param name="axisChange">A delegate with a method returning the current detail</param>
		public DetailsPropertyPage(string topicId, Trigger axisChangeTrigger, AxisChange axisChange)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("axisChangeTrigger", axisChangeTrigger);
			Robustness.ValidateArgumentNotNull("axisChange", axisChange);
			this.axisChange = axisChange;
			this.InitializeComponent();
			// In this form details is fetched again through axisChange each time the trigger
			// fires. The direct call below loads the first value.
			EventManager.AddEventHandler(this.OnDetailsChange, axisChangeTrigger);
			this.OnDetailsChange();
		}

		/// <summary>
		/// A delegate method that returns the current <see cref="Details" />
		/// </summary>
		public delegate Details AxisChange();

		/// <summary>
		/// Initializer code after construction
		/// </summary>
		private void Initialize()
		{
			// A change to the collection itself rebuilds the list. Display mode, Visible,
			// DisplayName and data table changes only refresh texts, checks and buttons on the
			// existing entries.
			EventManager.AddEventHandler(this.ItemsChanged, Trigger.CreatePropertyTrigger(this.details.Items, DetailItemCollection.PropertyNames.Items));
			EventManager.AddEventHandler(this.UpdateControls, Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this.details, Details.PropertyNames.DisplayMode),
				Trigger.CreateSubTreeTrigger(this.details.Items, typeof(DetailItem), DetailItem.PropertyNames.Visible, DetailItem.PropertyNames.DisplayName),
				Trigger.CreatePropertyTrigger(this.details.Context.GetService<VisualizationData>(), VisualizationData.PropertyNames.DataTableReference)
			));
			// The list has to be filled first, because UpdateControls walks the existing list
			// entries.
			this.LoadCheckedListBox();
			this.UpdateControls();
		}

		/// <summary>
		/// Update the list when items change
		/// </summary>
		private void ItemsChanged()
		{
			this.LoadCheckedListBox();
			this.UpdateButtons();
		}

		private void OnDetailsChange()
		{
			// The selection is cleared before the swap so that no entry from the previous Details
			// stays selected when the list is rebuilt.
			this.checkedListView.SelectedItems.Clear();
			this.details = this.axisChange();
			// A null Details disables every control and attaches no handlers. The list keeps
			// whatever it showed before.
			if (this.details == null)
			{
				this.checkedListView.Enabled = false;
				this.moveUpButton.Enabled = false;
				this.moveDownButton.Enabled = false;
				this.addButton.Enabled = false;
				this.editButton.Enabled = false;
				this.deleteButton.Enabled = false;
				this.radioShowColumnNames.Enabled = false;
				this.radioShowPropertyNames.Enabled = false;
				return;
			}
			this.checkedListView.Enabled = true;
			this.moveUpButton.Enabled = true;
			this.moveDownButton.Enabled = true;
			this.addButton.Enabled = true;
			this.editButton.Enabled = true;
			this.deleteButton.Enabled = true;
			this.radioShowColumnNames.Enabled = true;
			this.radioShowPropertyNames.Enabled = true;

			// Attaches handlers for the Details just returned and fills the list from it.
			this.Initialize();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null) { this.components.Dispose(); }
				// Drops the reference so the page no longer holds the Details after disposal.
				this.details = null;
			}
			base.Dispose(disposing);
		}

		#region Overrides

		/// <summary>
		/// Called when it is time to update controls in the dialog
		/// </summary>
		protected override void OnUpdateControls()
		{
			// Both radio buttons are set explicitly. Any mode other than ColumnNames shows as
			// property names.
			if (this.details.DisplayMode == DetailsDisplayMode.ColumnNames)
			{
				this.radioShowColumnNames.Checked = true;
				this.radioShowPropertyNames.Checked = false;
			}
			else
			{
				this.radioShowColumnNames.Checked = false;
				this.radioShowPropertyNames.Checked = true;
			}

			foreach (ListViewItem item in this.checkedListView.Items)
			{
				var detailItem = (DetailItem)item.Tag;
				var expressionColumn = detailItem.Context.GetService<ExpressionColumn>();
				// An expression item with an invalid expression is shown in red with the none text
				// instead of its name.
				if (expressionColumn != null && !expressionColumn.IsValid)
				{
					item.ForeColor = System.Drawing.Color.Red;
					item.Text = Resources.AxisSelectorMenuNone;
				}
				else
				{
					item.ForeColor = this.ForeColor;
					item.Text = detailItem.DisplayName;
				}
				item.Checked = detailItem.Visible;
			}

			this.UpdateButtons();
		}

		#endregion

		/// <summary>
		/// Loads ListView control
		/// </summary>
		private void LoadCheckedListBox()
		{
			// The selection is remembered by DetailItem, not by index, so an item that moved stays
			// selected at its new position.
			var initialSelection = new Set<DetailItem>();
			foreach (ListViewItem item in this.checkedListView.SelectedItems)
			{ initialSelection.Add((DetailItem)item.Tag); }

			this.checkedListView.SuspendLayout();
			this.checkedListView.Items.Clear();

			// The list order mirrors details.Items, so a list index equals a collection index.
			// ItemCheck, delete and the move buttons rely on this.
			foreach (var item in this.details.Items)
			{
				var viewItem = new ListViewItem(item.DisplayName);
				viewItem.Tag = item;
				viewItem.Checked = item.Visible;
				viewItem.Selected = initialSelection.Contains(item);
				this.checkedListView.Items.Add(viewItem);
			}
			this.checkedListView.ResumeLayout();
		}

		/// <summary>
		/// Determines if edit / delete enabled
		/// </summary>
		private static bool IsEditable(DetailItem item)
		{
			// Only custom expression items can be edited or deleted.
			return item is ExpressionDetailItem;
		}

		/// <summary>
		/// Updates the button availability
		/// </summary>
		private void UpdateButtons()
		{
			var index = this.GetSelectedIndex();
			if (index != -1)
			{
				var detail = this.GetSelectedItem();
				this.editButton.Enabled = IsEditable(detail);
				this.deleteButton.Enabled = IsEditable(detail);
				// The first entry cannot move up and the last cannot move down. With 3 entries and
				// index 2 selected, move down is off.
				this.moveUpButton.Enabled = index > 0;
				this.moveDownButton.Enabled = index != this.checkedListView.Items.Count - 1;
			}
			else
			{
				this.editButton.Enabled = false;
				this.deleteButton.Enabled = false;
				this.moveUpButton.Enabled = false;
				this.moveDownButton.Enabled = false;
			}

			var dataTableNode = this.details.Context.GetService<VisualizationData>();
			// Add is enabled only when there is a data table, because addButton_Click takes its
			// default column from it.
			this.addButton.Enabled = dataTableNode != null && dataTableNode.DataTableReference != null;
		}

		/// <summary>
		/// Returns selected DetailItem
		/// </summary>
		private DetailItem GetSelectedItem()
		{
			// MultiSelect is off, so there is at most one selected entry.
			return this.checkedListView.SelectedItems.Count > 0 ? (DetailItem)this.checkedListView.SelectedItems[0].Tag : null;
		}

		/// <summary>
		/// Gets the selected index, or -1 if there are no selected items
		/// </summary>
		private int GetSelectedIndex()
		{
			var selectedIndices = this.checkedListView.SelectedIndices;
			return selectedIndices.Count > 0 ? selectedIndices[0] : -1;
		}

		/// <summary>
		/// Move item up
		/// </summary>
		private void moveUpButton_Click(object sender, EventArgs e)
		{
			var index = this.GetSelectedIndex();
			// The move runs as a single transaction, and then the moved item is reselected at its
			// new position.
			this.details.Transactions.ExecuteTransaction(() => this.details.Items.Move(index, Math.Max(0, index - 1)));
			this.checkedListView.Items[index - 1].Selected = true;
		}

		/// <summary>
		/// Move item down
		/// </summary>
		private void moveDownButton_Click(object sender, EventArgs e)
		{
			var index = this.GetSelectedIndex();
			this.details.Transactions.ExecuteTransaction(() => this.details.Items.Move(index, Math.Min(index + 1, this.details.Items.Count - 1)));
			this.checkedListView.Items[index + 1].Selected = true;
		}

		/// <summary>
		/// Adds columns from the input expression to the input set.
		/// </summary>
		private static void AddColumns(Elteno.Dxp.Data.Expressions.AxisExpressionParsed expression, System.Collections.Generic.ISet<Elteno.Dxp.Data.Expressions.QualifiedName> columns)
		{
			foreach (var column in expression.ColumnNamesQualified)
			{
				if (!columns.Contains(column))
				{
					columns.Add(column);
				}
			}
		}

		/// <summary>
		/// Adds a new <see cref="ExpressionDetailItem"/> to <see cref="Details"/>
		/// </summary>
		private void addButton_Click(object sender, EventArgs e)
		{
			// Everything below, including AddExpression, runs inside one aggregated transaction
			// that is committed only when the dialog returns OK.
			using (var handle = this.details.BeginAggregatedTransaction("Add new item"))
			{
				// Collects every column already used by an item, through a data axis or an
				// expression column, so the new item can default to an unused one.
				var columns = new System.Collections.Generic.HashSet<Elteno.Dxp.Data.Expressions.QualifiedName>();
				foreach (var item in this.details.Items)
				{
					var dataAxis = item.Context.GetService<Elteno.Dxp.Application.Visuals.Components.IDataAxis>();
					if (dataAxis != null)
					{
						foreach (var expression in dataAxis.PlotExpressionParsed.AxisExpressions)
						{
							AddColumns(expression, columns);
						}
					}
					var expressionColumn = item.Context.GetService<ExpressionColumn>();
					if (expressionColumn != null)
					{
						AddColumns(expressionColumn.InternalExpression, columns);
					}
				}

				var dataTable = this.details.Context.GetService<VisualizationData>().DataTableReference;
				Elteno.Dxp.Data.Expressions.QualifiedName column = null;
				// Takes the first unused column in data table order. If every column is in use,
				// column stays null.
				foreach (var c in dataTable.Columns)
				{
					if (!columns.Contains(c.QualifiedName))
					{
						column = c.QualifiedName;
						break;
					}
				}
				// The new item starts as the row count expression and keeps it when no unused
				// named column was found.
				var detailItem = this.details.Items.AddExpression(Elteno.Dxp.Data.Expressions.PlotExpressionParsed.RowCountContinuous.PrettyPrint());
				if (column != null && !String.IsNullOrEmpty(column.Name))
				{
					var expressionColumn = detailItem.Context.GetService<ExpressionColumn>();
					PlotHeuristics.ChangeColumnExpression(expressionColumn, Elteno.Dxp.Data.Expressions.AxisExpressionParsed.ColumnContinuous(column));
					// The value renderer follows the chosen column's data type and content type.
					var columnProperties = dataTable.Columns[column.Name].Properties;
					detailItem.ValueRenderer = Elteno.Dxp.Application.Visuals.Components.ValueRendererSettingsAdapter.GetPreferredValueRendererSettings(columnProperties.DataType, columnProperties.ContentType);
				}

				DialogResult result;
				using (var dlg = new AddOrEditImageDetailItemDialog(detailItem, true))
				{
					result = dlg.ShowDialog(this);
				}

				if (result == DialogResult.OK)
				{
					handle.OldCommit();
				}
			}

			// Selects the last list entry whether or not the dialog was confirmed.
			if (this.checkedListView.Items.Count > 0)
			{
				this.checkedListView.Items[this.checkedListView.Items.Count - 1].Selected = true;
			}
		}

		/// <summary>
		/// Opens up a dialog to edit <see cref="ExpressionDetailItem"/> properties
		/// </summary>
		private void editButton_Click(object sender, EventArgs e)
		{
			// The edits are committed as one transaction only on OK.
			using (var handle = this.details.BeginAggregatedTransaction("Edit item"))
			{
				var item = this.GetSelectedItem();
				if (item is ExpressionDetailItem)
				{
					DialogResult result;
					using (var dlg = new AddOrEditImageDetailItemDialog(item as ExpressionDetailItem))
					{
						dlg.Text = Resources.EditToolTipDialogTitle;
						result = dlg.ShowDialog(this);
					}
					if (result == DialogResult.OK)
					{
						handle.OldCommit();
					}
				}
			}
		}

		/// <summary>
		/// Deletes item in list
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e)
		{
			var value = this.GetSelectedIndex();
			// Removes by list index, which matches the collection index.
			this.details.Items.RemoveAt(value, false);
		}

		/// <summary>
		/// Check / uncheck checkbox
		/// </summary>
		private void checkedListView_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (this.IsUpdating) { return; }
			// Toggling a checkbox also selects its row, so the buttons follow the item that was
			// just toggled.
			this.details.Items[e.Index].Visible = e.NewValue == CheckState.Checked;
			this.checkedListView.Items[e.Index].Selected = true;
		}

		/// <summary>
		/// Handle select in listview
		/// </summary>
		private void checkedListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating) { return; }
			this.UpdateButtons();
		}

		/// <summary>
		/// Updates whether to show the original column names
		/// </summary>
		private void radioShowColumnNames_CheckedChanged(object sender, EventArgs e)
		{
			// A change made while IsUpdating is set is not written back to details.
			if (this.IsUpdating) { return; }
			this.details.DisplayMode = DetailsDisplayMode.ColumnNames;
		}

		/// <summary>
		/// Updates whether to show the original property names
		/// </summary>
		private void radioShowPropertyNames_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating) { return; }
			this.details.DisplayMode = DetailsDisplayMode.PropertyNames;
		}

		/// <summary>
		/// Handles Load event
		/// </summary>
		private void DetailsPropertyPage_Load(object sender, EventArgs e)
		{
			// Doing this to bring about checkbox changes when the first item should be highlighted (but is not).
			if (this.checkedListView.Items.Count > 0)
			{
				this.checkedListView.Items[0].Selected = true;
				this.checkedListView.Items[0].Selected = false;
			}
		}
	}
}
