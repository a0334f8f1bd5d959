/*
 * Lets the user choose which rows go to a script: one filtering entry from a combo box (none, the
 * active filtering, or a named filtering) plus any number of checked markings. Initialize must run
 * before the other members, because populating the lists reads context.Document. RowsDataSelection
 * joins the combo box selection with the set of checked markings, which the ItemCheck handler
 * keeps in step. Setting that property or calling UpDateRowsSelection rebuilds both lists, and
 * when a non-external table is current, each entry shows its included row count. The handlers stay
 * subscribed during rebuilds, so selection changes made while populating also raise
 * DataSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Control for selecting which rows from the current analysis to pass to a script.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RowsSelectorControl : UserControl
	{
		private AnalysisApplication context;
		/// <summary>
		/// Uses reference equality, so two distinct selection objects are kept apart even if they
		/// compare equal; it mirrors the checked items of MarkingsListView.
		/// </summary>
		private readonly Set<DataSelection> currentlySelectedMarkings = new Set<DataSelection>(ReferenceEqualityComparer<DataSelection>.Default);
		/// <summary>
		/// Null until UpDateRowsSelection is called; while it is null or external, entries carry
		/// plain names without row counts.
		/// </summary>
		private DataTable currentTable;

		/// <summary>
		/// Recreated on every rebuild of the combo box; the IncludeActiveFiltering setter selects
		/// this instance, so it must be the one in the current list.
		/// </summary>
		private FilteringComboBoxItem activeFilteringItem;

		private IContainer components;
		private ComboBox FilteredRowsComboBox;
		private Label label1;
		private Label filteredRowsLabel;
		private Label markedRowsLabel;
		private ColorAndTextListView MarkingsListView;
		private TableLayoutPanel tableLayoutPanel1;

		///<summary><c>true</c> if active filtering is part of the selections represented by the current state of this control.</summary>
		internal bool IncludeActiveFiltering
		{
			get
			{
				var selectedItem = (FilteringComboBoxItem)FilteredRowsComboBox.SelectedItem;
				// Both None and the active filtering item are built with the active flag set to
				// true, so None is excluded by reference; named filterings carry false.
				return selectedItem != FilteringComboBoxItem.None && selectedItem.IsActiveFiltering;
			}
			set
			{
				// Do nothing if nothing changed.
				if (value == IncludeActiveFiltering)
				{
					return;
				}
				// If value is true, respective value should be selected in the combobox.
				FilteredRowsComboBox.SelectedItem = value ? activeFilteringItem : FilteringComboBoxItem.None;
			}
		}

		///<summary>Fires when the row selection changes.</summary>
		internal event EventHandler DataSelectionChanged;

		/// <summary>
		/// Gets or sets the row selection represented by the current state of this control.
		/// </summary>
		internal IList<DataSelection> RowsDataSelection
		{
			get
			{
				var selections = new List<DataSelection>();
				var selectedItem = (FilteringComboBoxItem)FilteredRowsComboBox.SelectedItem;
				// None and the active filtering item both hold a null selection and add nothing
				// here, so the active filtering shows up only through IncludeActiveFiltering.
				// Named filtering F with markings M1 and M2 checked gives [F, M1, M2].
				if (selectedItem.Selection != null)
				{
					selections.Add(selectedItem.Selection);
				}
				selections.AddRange(currentlySelectedMarkings);
				return selections;
			}
			set
			{
				// Read before the rebuild, because repopulating replaces the combo box items and
				// their selection.
				bool includeActiveFiltering = IncludeActiveFiltering;
				var selections = CreateSet(value);
				PopulateMarkedRowsComboBox(selections);
				PopulateFilteredRowsComboBox(selections, includeActiveFiltering);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RowsSelectorControl"/> class.
		/// </summary>
		public RowsSelectorControl()
		{
			InitializeComponent();
			MarkingsListView.ItemCheck += MarkingsListView_ItemCheck;
			FilteredRowsComboBox.SelectedIndexChanged += FilteredRowsComboBox_SelectedIndexChanged;
		}

		/// <summary>
		/// Initializes this control.
		/// </summary>
		/// <param name="application">The application to operate on. Must not be null.</param>
		/// <param name="selections">The selections to use.</param>
		/// <param name="includeActiveFiltering">If true the active filtering will be include in selection.</param>
		internal void Initialize(AnalysisApplication application, IEnumerable<DataSelection> selections, bool includeActiveFiltering)
		{
			Robustness.ValidateArgumentNotNull("application", application);
			context = application;

			Set<DataSelection> dataSelections = CreateSet(selections);
			PopulateMarkedRowsComboBox(dataSelections);
			PopulateFilteredRowsComboBox(dataSelections, includeActiveFiltering);
		}

		/// <summary>
		/// Fires the <see cref="DataSelectionChanged"/>-event.
		/// </summary>
		protected void NotifyChange()
		{
			if (DataSelectionChanged != null)
			{
				DataSelectionChanged(this, EventArgs.Empty);
			}
		}

		private static Set<T> CreateSet<T>(IEnumerable<T> elements) where T : class
		{
			var set = new Set<T>(ReferenceEqualityComparer<T>.Default);
			if (elements != null)
			{
				set.AddRange(elements);
			}
			return set;
		}

		private void PopulateFilteredRowsComboBox(Set<DataSelection> selectedFilterings, bool includeActiveFiltering)
		{
			FilteredRowsComboBox.BeginUpdate();
			FilteredRowsComboBox.Items.Clear();
			FilteredRowsComboBox.Items.Add(FilteringComboBoxItem.None);
			// When there is no active filtering selection, the row count comes from the default
			// filtering.
			DataFilteringSelection dataFilteringSelection = context.Document.ActiveFilteringSelectionReference ??
			                                                context.Document.Data.Filterings.DefaultFilteringReference;
			string itemName = Resources.DataFunctionActiveFilteringItem;
			if (currentTable != null && !currentTable.IsExternal)
			{
				int numberOfIncludedRows = dataFilteringSelection.GetSelection2(currentTable).CalculateNumberOfIncludedRows(currentTable);
				itemName = Localization.Format(Resources.ExportData_Marking, itemName, numberOfIncludedRows);
			}
			activeFilteringItem = new FilteringComboBoxItem(null, true, itemName);
			FilteredRowsComboBox.Items.Add(activeFilteringItem);
			if (includeActiveFiltering)
			{
				// A named filtering found later in the given set reassigns SelectedItem and
				// overrides this choice.
				FilteredRowsComboBox.SelectedItem = activeFilteringItem;
			}

			foreach (DataFilteringSelection filtering in context.Document.Data.Filterings)
			{
				string name = filtering.Name;
				if (currentTable != null && !currentTable.IsExternal)
				{
					int numberOfIncludedRows = filtering.GetSelection2(currentTable).CalculateNumberOfIncludedRows(currentTable);
					name = Localization.Format(Resources.ExportData_Marking, filtering.Name, numberOfIncludedRows);
				}
				var item = new FilteringComboBoxItem(filtering, false, name);
				FilteredRowsComboBox.Items.Add(item);
				if (selectedFilterings.Contains(filtering))
				{
					FilteredRowsComboBox.SelectedItem = item;
				}
			}
			// None is always added first, so the list is never empty here; with no match the
			// selection falls back to None at index 0.
			if (FilteredRowsComboBox.Items.Count > 0 && FilteredRowsComboBox.SelectedIndex == -1)
			{
				FilteredRowsComboBox.SelectedIndex = 0;
			}
			FilteredRowsComboBox.EndUpdate();
			FilteredRowsComboBox.Enabled = true;
		}

		private void PopulateMarkedRowsComboBox(Set<DataSelection> selectedMarkings)
		{
			MarkingsListView.BeginUpdate();
			MarkingsListView.Items.Clear();
			// Rebuilt from the document, so the set only holds markings that still exist there and
			// were in the given set.
			currentlySelectedMarkings.Clear();
			foreach (DataMarkingSelection marking in context.Document.Data.Markings)
			{
				string name = marking.Name;
				if (currentTable != null && !currentTable.IsExternal)
				{
					int numberOfIncludedRows = marking.GetSelection2(currentTable).CalculateNumberOfIncludedRows(currentTable);
					name = Localization.Format(Resources.ExportData_Marking, marking.Name, numberOfIncludedRows);
				}
				var item = new ColorAndTextItem(marking.Color, name, marking);
				bool isSelected = selectedMarkings.Contains(marking);
				if (isSelected)
				{
					currentlySelectedMarkings.Add(marking);
				}
				MarkingsListView.Items.Add(item);
				MarkingsListView.SetItemChecked(item, isSelected);
			}
			MarkingsListView.EndUpdate();
			MarkingsListView.Enabled = true;
		}

		private void FilteredRowsComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			NotifyChange();
		}

		private void MarkingsListView_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// The item's Tag holds the marking. NewValue gives the state being applied; an
			// indeterminate value leaves the set as is but still notifies.
			var marking = (DataSelection)((ColorAndTextItem)MarkingsListView.Items[e.Index]).Tag;
			if (e.NewValue == CheckState.Checked)
			{
				currentlySelectedMarkings.Add(marking);
			}
			else if (e.NewValue == CheckState.Unchecked)
			{
				currentlySelectedMarkings.Remove(marking);
			}
			NotifyChange();
		}

		/// <summary>
		/// Updates the row selection lists for the given data table.
		/// </summary>
		internal void UpDateRowsSelection(DataTable dataTable)
		{
			// The current choices are captured before currentTable changes, so they survive the
			// rebuild that recomputes row counts for the new table.
			Set<DataSelection> selections = CreateSet(RowsDataSelection);
			bool includeActiveFiltering = IncludeActiveFiltering;
			currentTable = dataTable;
			PopulateMarkedRowsComboBox(selections);
			PopulateFilteredRowsComboBox(selections, includeActiveFiltering);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(RowsSelectorControl));
			filteredRowsLabel = new Label();
			markedRowsLabel = new Label();
			label1 = new Label();
			FilteredRowsComboBox = new ComboBox();
			tableLayoutPanel1 = new TableLayoutPanel();
			MarkingsListView = new ColorAndTextListView();
			tableLayoutPanel1.SuspendLayout();
			SuspendLayout();
			// 
			// filteredRowsLabel
			// 
			resources.ApplyResources(filteredRowsLabel, "filteredRowsLabel");
			filteredRowsLabel.Name = "filteredRowsLabel";
			// 
			// markedRowsLabel
			// 
			resources.ApplyResources(markedRowsLabel, "markedRowsLabel");
			markedRowsLabel.Name = "markedRowsLabel";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// FilteredRowsComboBox
			// 
			resources.ApplyResources(FilteredRowsComboBox, "FilteredRowsComboBox");
			FilteredRowsComboBox.DisplayMember = "Name";
			FilteredRowsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			FilteredRowsComboBox.FormattingEnabled = true;
			FilteredRowsComboBox.Name = "FilteredRowsComboBox";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
			tableLayoutPanel1.Controls.Add(label1, 0, 0);
			tableLayoutPanel1.Controls.Add(FilteredRowsComboBox, 0, 2);
			tableLayoutPanel1.Controls.Add(MarkingsListView, 0, 4);
			tableLayoutPanel1.Controls.Add(markedRowsLabel, 0, 3);
			tableLayoutPanel1.Controls.Add(filteredRowsLabel, 0, 1);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// MarkingsListView
			// 
			MarkingsListView.CheckOnClick = true;
			MarkingsListView.DisplayMember = "EmptyDisplayString";
			resources.ApplyResources(MarkingsListView, "MarkingsListView");
			MarkingsListView.Name = "MarkingsListView";
			// 
			// RowsSelectorControl
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(tableLayoutPanel1);
			MinimumSize = new Size(100, 165);
			Name = "RowsSelectorControl";
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			ResumeLayout(false);
		}

		private sealed class FilteringComboBoxItem
		{
			private readonly DataFilteringSelection dataFilteringSelection;
			private readonly bool isActiveFiltering;
			private readonly string name;
			/// <summary>
			/// Shared single instance; the checks against None compare by reference.
			/// </summary>
			private static readonly FilteringComboBoxItem none = new FilteringComboBoxItem(null, true, Resources.DataFunctionFilterByNoFilterSelected);

			public FilteringComboBoxItem(DataFilteringSelection dataFilteringSelection, bool isActiveFiltering, string name)
			{
				this.dataFilteringSelection = dataFilteringSelection;
				this.isActiveFiltering = isActiveFiltering;
				this.name = name;
			}

			public static FilteringComboBoxItem None => none;
			public DataFilteringSelection Selection => dataFilteringSelection;

			public bool IsActiveFiltering => isActiveFiltering;

			/// <summary>
			/// Supplies the text shown for the item in the combo box.
			/// </summary>
			public override string ToString()
			{
				return name;
			}
		}
	}
}
