/*
 * Shows and edits a cross table plot's row and column sort settings (sort category, order, row
 * sort mode, top-N limits and hidden indicators). The constructor subscribes UpdateControls to a
 * composite trigger over those plot properties and the data model's Views, so OnUpdateControls
 * copies plot state into the controls. It also creates two streaming snapshot computers that
 * rebuild the category lists for the two combo boxes on the application thread. The control event
 * handlers each write one plot property and return early while IsUpdating is true. Dispose
 * releases both computers and drops the plot reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using SortOrder = Elteno.Dxp.Data.SortOrder;

namespace Elteno.Dxp.Forms.Visuals.Plots {

	#region CrossTableSortOrderPropertyPage

	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class CrossTableSortOrderPropertyPage : PropertyPage {

		#region private members

		/// <summary>
		/// The plot this page reads and writes; set once in the public constructor and set to null
		/// in Dispose.
		/// </summary>
		private CrossTablePlot plot;

		/// <summary>
		/// Rebuilds the column-category list when CellMap, SortRowsMap or SortColumnsMap change,
		/// and feeds it to SortByColumnsCategory.
		/// </summary>
		private StreamingSnapshotComputer<CrossTablePlot, List<KeyValuePair<CategoryKey, string>>> sortByColumnsComputer;
		private StreamingSnapshotComputer<CrossTablePlot, List<KeyValuePair<CategoryKey, string>>> sortByRowsComputer;

		private IContainer components;
		private RadioButton DescendingRows;
		private RadioButton AscendingRows;
		private Label sortColumnslabel;
		private Label sortRowsLabel;
		private Panel panel1;
		private NumericUpDown rowsLimitValuesUpDown;
		private CheckBox rowsLimitCheckBox;
		private Panel panel2;
		private NumericUpDown columnsLimitValuesUpDown;
		private CheckBox columnsLimitCheckBox;
		private RadioButton AscendingColumns;
		private RadioButton DescendingColumns;
		private CheckBox ShowHiddenRows;
		private CheckBox ShowHiddenColumns;
		private CheckBox rowsGlobalSort;
		private SortOrderComboBox SortByColumnsCategory;
		private SortOrderComboBox SortByRowsCategory;

		#endregion

		#region construction and destruction

        /// <summary>
        /// Builds the controls only; no plot, triggers or computers are set up.
        /// </summary>
        private CrossTableSortOrderPropertyPage() {
			this.InitializeComponent();
		}

		public CrossTableSortOrderPropertyPage(CrossTablePlot plot, string topicId)
			: base(topicId) {
			this.InitializeComponent();

			// Rejects a null plot before any trigger or computer dereferences it.
			Robustness.ValidateArgumentNotNull("plot", plot);
			this.plot = plot;

			// Lists exactly the plot properties that OnUpdateControls reads, so any change to them
			// refreshes the controls.
			Trigger plotPropertyTrigger = Trigger.CreatePropertyTrigger(
				this.plot,
				CrossTablePlot.PropertyNames.TopNRowCount,
				CrossTablePlot.PropertyNames.TopNColumnCount,
				CrossTablePlot.PropertyNames.ShowTopNRows,
				CrossTablePlot.PropertyNames.ShowTopNColumns,
				CrossTablePlot.PropertyNames.SortColumnsCategory,
				CrossTablePlot.PropertyNames.SortColumnsOrder,
				CrossTablePlot.PropertyNames.SortRowsCategory,
				CrossTablePlot.PropertyNames.SortRowsOrder,
				CrossTablePlot.PropertyNames.IndicateHiddenRows,
				CrossTablePlot.PropertyNames.IndicateHiddenColumns,
				CrossTablePlot.PropertyNames.SortRowsMode);

			// Views is watched too, because the category labels are formatted against
			// PlotDataModel.View.
			Trigger plotDataModelPropertyTrigger = Trigger.CreatePropertyTrigger(
				this.plot.PlotDataModel,
				PlotDataModel.PropertyNames.Views);

			EventManager.AddEventHandler(this.UpdateControls, Trigger.CreateCompositeTrigger(
				plotPropertyTrigger,
				plotDataModelPropertyTrigger));

			// Both combo boxes are initialized before the computers are created, since the
			// computers push their results and progress into them.
			this.SortByColumnsCategory.Initialize();
			this.SortByRowsCategory.Initialize();

			ApplicationThread appThread = this.plot.Context.GetService<ApplicationThread>();
			// The columns combo box is filled from ComputeSortByColumns, and the rows combo box is
			// filled from ComputeSortByRows; the two computers share the same trigger properties.
			this.sortByColumnsComputer =
				StreamingSnapshotComputer<CrossTablePlot, List<KeyValuePair<CategoryKey, string>>>.Create(
					appThread,
					this.plot,
					Trigger.CreatePropertyTrigger(
						this.plot,
						CrossTablePlot.PropertyNames.CellMap,
						CrossTablePlot.PropertyNames.SortRowsMap,
						CrossTablePlot.PropertyNames.SortColumnsMap),
					ComputeSortByColumns,
					result => this.SortByColumnsCategory.OnNewResult(new SortByCategories<CrossTablePlot>(result)),
					this.SortByColumnsCategory.OnEnterProgress);

			this.sortByRowsComputer =
				StreamingSnapshotComputer<CrossTablePlot, List<KeyValuePair<CategoryKey, string>>>.Create(
					appThread,
					this.plot,
					Trigger.CreatePropertyTrigger(
						this.plot,
						CrossTablePlot.PropertyNames.CellMap,
						CrossTablePlot.PropertyNames.SortRowsMap,
						CrossTablePlot.PropertyNames.SortColumnsMap),
					ComputeSortByRows,
					result => this.SortByRowsCategory.OnNewResult(new SortByCategories<CrossTablePlot>(result)),
					this.SortByRowsCategory.OnEnterProgress);

			// Combo box handlers are attached here rather than in InitializeComponent.
			this.SortByColumnsCategory.SelectedItemChanged += this.SortByColumnsCategory_SelectedIndexChanged;
			this.SortByRowsCategory.SelectedItemChanged += this.SortByRowsCategory_SelectedIndexChanged;

			// Fills the controls once so the page shows the current plot state before any trigger
			// fires.
			this.UpdateControls();
		}

		/// <summary>
		/// Returns null while the plot is still awaiting streaming data. Otherwise it returns one
		/// pair per formatted column category, holding the category key and its ToString text. If
		/// there are no categories, the result is an empty list, not null.
		/// </summary>
		private static List<KeyValuePair<CategoryKey, string>> ComputeSortByColumns(CrossTablePlot plot) {
			if (plot.IsAwaitingStreamingData())
				return null;

			var categories = plot.CellMap.GetFormattedColumnCategories();

			var newResult = new List<KeyValuePair<CategoryKey, string>>();

			foreach (var category in categories) {
				var iteratedKey = category.Key;
				var iteratedValue = category.ToString();
				newResult.Add(new KeyValuePair<CategoryKey, string>(iteratedKey, iteratedValue));
			}
			return newResult;
		}

		/// <summary>
		/// Same as ComputeSortByColumns, but over the formatted row categories.
		/// </summary>
		private static List<KeyValuePair<CategoryKey, string>> ComputeSortByRows(CrossTablePlot plot) {
			if (plot.IsAwaitingStreamingData())
				return null;

			var categories = plot.CellMap.GetFormattedRowCategories();

			var newResult = new List<KeyValuePair<CategoryKey, string>>();

			foreach (var category in categories) {
				var iteratedKey = category.Key;
				var iteratedValue = category.ToString();
				newResult.Add(new KeyValuePair<CategoryKey, string>(iteratedKey, iteratedValue));
			}
			return newResult;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Each computer is nulled after disposal, so a second Dispose call skips it.
				if (this.sortByColumnsComputer != null) {
					this.sortByColumnsComputer.Dispose();
					this.sortByColumnsComputer = null;
				}
				if (this.sortByRowsComputer != null) {
					this.sortByRowsComputer.Dispose();
					this.sortByRowsComputer = null;
				}

				if (components != null) {
					components.Dispose();
				}

				plot = null;
			}

			base.Dispose(disposing);
		}

		#endregion
		/// <summary>
		/// Set the selected row's category of the drop down list
		/// </summary>
		private void SetSelectedRowsCategory() {
			// The row sort category is formatted against the column axis name. The result of
			// TryFormat isn't checked, so columnName is passed on as the out call left it.
			var selectedCategoryRow = this.plot.SortRowsCategory;
			DataView2WithHierarchies view = this.plot.PlotDataModel.View;
			string columnName;
			CategoryKey.TryFormat(selectedCategoryRow, view, this.plot.ColumnAxis.Name, out columnName);
			SortByRowsCategory.SetSelectedEntry(selectedCategoryRow, columnName);
		}
		/// <summary>
		/// Set the selected column's category of the drop down list
		/// </summary>
		private void SetSelectedColumnsCategory() {
			// Mirrors SetSelectedRowsCategory, formatting the column sort category against the row
			// axis name.
			var selectedCategoryColumn = this.plot.SortColumnsCategory;
			DataView2WithHierarchies view = this.plot.PlotDataModel.View;
			string columnName;
			CategoryKey.TryFormat(selectedCategoryColumn, view, this.plot.RowAxis.Name, out columnName);
			SortByColumnsCategory.SetSelectedEntry(selectedCategoryColumn, columnName);
		}

		/// <summary>
		/// Copies plot state into every control; the combo box selections are set first.
		/// </summary>
		protected override void OnUpdateControls() {
			SetSelectedRowsCategory();
			SetSelectedColumnsCategory();


			// With no row sort category, the order radios and the global-sort box are disabled and
			// cleared. Example: with a category set, SortRowsOrder Descending and SortRowsMode
			// Global, DescendingRows and rowsGlobalSort end up checked.
			if (this.plot.SortRowsCategory == null) {
				AscendingRows.Enabled = false;
				DescendingRows.Enabled = false;
				AscendingRows.Checked = false;
				DescendingRows.Checked = false;
				this.rowsGlobalSort.Enabled = false;
				this.rowsGlobalSort.Checked = false;

			} else {
				AscendingRows.Enabled = true;
				DescendingRows.Enabled = true;
				AscendingRows.Checked = this.plot.SortRowsOrder == SortOrder.Ascending;
				DescendingRows.Checked = this.plot.SortRowsOrder == SortOrder.Descending;
				this.rowsGlobalSort.Enabled = true;
				this.rowsGlobalSort.Checked = (this.plot.SortRowsMode == CrossTablePlot.SortMode.Global);
			}

			// Columns follow the same rule, but they have no global-sort box.
			if (this.plot.SortColumnsCategory == null) {
				AscendingColumns.Enabled = false;
				DescendingColumns.Enabled = false;
				AscendingColumns.Checked = false;
				DescendingColumns.Checked = false;
			} else {
				AscendingColumns.Enabled = true;
				DescendingColumns.Enabled = true;
				AscendingColumns.Checked = this.plot.SortColumnsOrder == SortOrder.Ascending;
				DescendingColumns.Checked = this.plot.SortColumnsOrder == SortOrder.Descending;
			}

			// The row count and the hidden-rows box are usable only while the top-N row limit is
			// on.
			if (this.plot.ShowTopNRows == true) {

				rowsLimitCheckBox.Checked = true;
				rowsLimitValuesUpDown.Enabled = true;
				ShowHiddenRows.Enabled = true;
			} else {

				rowsLimitCheckBox.Checked = false;
				rowsLimitValuesUpDown.Enabled = false;
				ShowHiddenRows.Enabled = false;
			}

			// The count and hidden flag are written even when disabled, so they show the stored
			// values. NumericUpDown.Value throws ArgumentOutOfRangeException for a value outside
			// its Minimum..Maximum range.
			rowsLimitValuesUpDown.Value = this.plot.TopNRowCount;
			ShowHiddenRows.Checked = this.plot.IndicateHiddenRows;


			if (this.plot.ShowTopNColumns == true) {

				columnsLimitCheckBox.Checked = true;
				columnsLimitValuesUpDown.Enabled = true;
				ShowHiddenColumns.Enabled = true;
			} else {
				columnsLimitCheckBox.Checked = false;
				columnsLimitValuesUpDown.Enabled = false;
				ShowHiddenColumns.Enabled = false;
			}
			columnsLimitValuesUpDown.Value = this.plot.TopNColumnCount;
			ShowHiddenColumns.Checked = this.plot.IndicateHiddenColumns;

		}


		/// <summary>
		/// Writes the combo box's selected entry straight into the plot's row sort category.
		/// </summary>
		private void SortByRowsCategory_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			this.plot.SortRowsCategory = SortByRowsCategory.SelectedEntry;
		}

		private void SortByColumnsCategory_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			this.plot.SortColumnsCategory = SortByColumnsCategory.SelectedEntry;
		}


		#region Event handlers

		/// <summary>
		/// Only the Ascending radios have handlers. Clicking Descending clears Ascending, so this
		/// handler fires with Checked false and writes Descending.
		/// </summary>
		private void AscendingRows_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			this.plot.SortRowsOrder = (AscendingRows.Checked ? SortOrder.Ascending : SortOrder.Descending);
		}

		private void AscendingColumns_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			this.plot.SortColumnsOrder = (AscendingColumns.Checked ? SortOrder.Ascending : SortOrder.Descending);
		}


		/// <summary>
		/// Only the up-down is enabled here. ShowHiddenRows is enabled by OnUpdateControls once the
		/// ShowTopNRows change fires the trigger.
		/// </summary>
		private void RowsLimitCheckBox_CheckedChanged(object sender, EventArgs e) {

			if (IsUpdating)
				return;

			rowsLimitValuesUpDown.Enabled = rowsLimitCheckBox.Checked;
			this.plot.ShowTopNRows = rowsLimitCheckBox.Checked;

		}

		private void RowsLimitValuesUpDown_ValueChanged(object sender, EventArgs e) {

			if (IsUpdating)
				return;

			// The decimal Value is cast to int for the plot.
			this.plot.TopNRowCount = (int)rowsLimitValuesUpDown.Value;
		}

		/// <summary>
		/// Column counterpart of RowsLimitCheckBox_CheckedChanged.
		/// </summary>
		private void ColumnsLimitCheckBox_CheckedChanged(object sender, EventArgs e) {

			if (IsUpdating)
				return;

			columnsLimitValuesUpDown.Enabled = columnsLimitCheckBox.Checked;
			this.plot.ShowTopNColumns = columnsLimitCheckBox.Checked;

		}

		private void ColumnsLimitValuesUpDown_ValueChanged(object sender, EventArgs e) {

			if (IsUpdating)
				return;

			this.plot.TopNColumnCount = (int)columnsLimitValuesUpDown.Value;
		}

		private void ShowHiddenRows_CheckedChanged(object sender, EventArgs e) {

			if (IsUpdating)
				return;

			this.plot.IndicateHiddenRows = ShowHiddenRows.Checked;

		}

		private void ShowHiddenColumns_CheckedChanged(object sender, EventArgs e) {

			if (IsUpdating)
				return;

			this.plot.IndicateHiddenColumns = ShowHiddenColumns.Checked;

		}

		#endregion

		/// <summary>
		/// Checked selects Global row sorting; unchecked selects Leaf.
		/// </summary>
		private void RowsGlobalSortCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;
			this.plot.SortRowsMode = (this.rowsGlobalSort.Checked ? CrossTablePlot.SortMode.Global : CrossTablePlot.SortMode.Leaf);
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer layout: text and geometry come from resources, and both Ascending radios start
		/// checked. Every control's event handler is attached here except the two combo boxes'.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CrossTableSortOrderPropertyPage));
			this.DescendingRows = new RadioButton();
			this.AscendingRows = new RadioButton();
			this.sortColumnslabel = new Label();
			this.sortRowsLabel = new Label();
			this.panel1 = new Panel();
			this.rowsGlobalSort = new CheckBox();
			this.ShowHiddenRows = new CheckBox();
			this.rowsLimitValuesUpDown = new NumericUpDown();
			this.rowsLimitCheckBox = new CheckBox();
			this.panel2 = new Panel();
			this.ShowHiddenColumns = new CheckBox();
			this.columnsLimitValuesUpDown = new NumericUpDown();
			this.columnsLimitCheckBox = new CheckBox();
			this.AscendingColumns = new RadioButton();
			this.DescendingColumns = new RadioButton();
			this.SortByColumnsCategory = new SortOrderComboBox();
			this.SortByRowsCategory = new SortOrderComboBox();
			this.panel1.SuspendLayout();
			((ISupportInitialize)this.rowsLimitValuesUpDown).BeginInit();
			this.panel2.SuspendLayout();
			((ISupportInitialize)this.columnsLimitValuesUpDown).BeginInit();
			this.SuspendLayout();
			// 
			// DescendingRows
			// 
			resources.ApplyResources(this.DescendingRows, "DescendingRows");
			this.DescendingRows.Name = "DescendingRows";
			this.DescendingRows.UseVisualStyleBackColor = true;
			// 
			// AscendingRows
			// 
			resources.ApplyResources(this.AscendingRows, "AscendingRows");
			this.AscendingRows.Checked = true;
			this.AscendingRows.Name = "AscendingRows";
			this.AscendingRows.TabStop = true;
			this.AscendingRows.UseVisualStyleBackColor = true;
			this.AscendingRows.CheckedChanged += new EventHandler(this.AscendingRows_CheckedChanged);
			// 
			// sortColumnslabel
			// 
			resources.ApplyResources(this.sortColumnslabel, "sortColumnslabel");
			this.sortColumnslabel.Name = "sortColumnslabel";
			// 
			// sortRowsLabel
			// 
			resources.ApplyResources(this.sortRowsLabel, "sortRowsLabel");
			this.sortRowsLabel.Name = "sortRowsLabel";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.rowsGlobalSort);
			this.panel1.Controls.Add(this.ShowHiddenRows);
			this.panel1.Controls.Add(this.rowsLimitValuesUpDown);
			this.panel1.Controls.Add(this.rowsLimitCheckBox);
			this.panel1.Controls.Add(this.AscendingRows);
			this.panel1.Controls.Add(this.DescendingRows);
			this.panel1.Name = "panel1";
			// 
			// rowsGlobalSort
			// 
			resources.ApplyResources(this.rowsGlobalSort, "rowsGlobalSort");
			this.rowsGlobalSort.Name = "rowsGlobalSort";
			this.rowsGlobalSort.UseVisualStyleBackColor = true;
			this.rowsGlobalSort.CheckedChanged += new EventHandler(this.RowsGlobalSortCheckedChanged);
			// 
			// ShowHiddenRows
			// 
			resources.ApplyResources(this.ShowHiddenRows, "ShowHiddenRows");
			this.ShowHiddenRows.Name = "ShowHiddenRows";
			this.ShowHiddenRows.UseVisualStyleBackColor = true;
			this.ShowHiddenRows.CheckedChanged += new EventHandler(this.ShowHiddenRows_CheckedChanged);
			// 
			// rowsLimitValuesUpDown
			// 
			resources.ApplyResources(this.rowsLimitValuesUpDown, "rowsLimitValuesUpDown");
			this.rowsLimitValuesUpDown.Name = "rowsLimitValuesUpDown";
			this.rowsLimitValuesUpDown.ValueChanged += new EventHandler(this.RowsLimitValuesUpDown_ValueChanged);
			// 
			// rowsLimitCheckBox
			// 
			resources.ApplyResources(this.rowsLimitCheckBox, "rowsLimitCheckBox");
			this.rowsLimitCheckBox.Name = "rowsLimitCheckBox";
			this.rowsLimitCheckBox.UseVisualStyleBackColor = true;
			this.rowsLimitCheckBox.CheckedChanged += new EventHandler(this.RowsLimitCheckBox_CheckedChanged);
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this.ShowHiddenColumns);
			this.panel2.Controls.Add(this.columnsLimitValuesUpDown);
			this.panel2.Controls.Add(this.columnsLimitCheckBox);
			this.panel2.Controls.Add(this.AscendingColumns);
			this.panel2.Controls.Add(this.DescendingColumns);
			this.panel2.Name = "panel2";
			// 
			// ShowHiddenColumns
			// 
			resources.ApplyResources(this.ShowHiddenColumns, "ShowHiddenColumns");
			this.ShowHiddenColumns.Name = "ShowHiddenColumns";
			this.ShowHiddenColumns.UseVisualStyleBackColor = true;
			this.ShowHiddenColumns.CheckedChanged += new EventHandler(this.ShowHiddenColumns_CheckedChanged);
			// 
			// columnsLimitValuesUpDown
			// 
			resources.ApplyResources(this.columnsLimitValuesUpDown, "columnsLimitValuesUpDown");
			this.columnsLimitValuesUpDown.Name = "columnsLimitValuesUpDown";
			this.columnsLimitValuesUpDown.ValueChanged += new EventHandler(this.ColumnsLimitValuesUpDown_ValueChanged);
			// 
			// columnsLimitCheckBox
			// 
			resources.ApplyResources(this.columnsLimitCheckBox, "columnsLimitCheckBox");
			this.columnsLimitCheckBox.Name = "columnsLimitCheckBox";
			this.columnsLimitCheckBox.UseVisualStyleBackColor = true;
			this.columnsLimitCheckBox.CheckedChanged += new EventHandler(this.ColumnsLimitCheckBox_CheckedChanged);
			// 
			// AscendingColumns
			// 
			resources.ApplyResources(this.AscendingColumns, "AscendingColumns");
			this.AscendingColumns.Checked = true;
			this.AscendingColumns.Name = "AscendingColumns";
			this.AscendingColumns.TabStop = true;
			this.AscendingColumns.UseVisualStyleBackColor = true;
			this.AscendingColumns.CheckedChanged += new EventHandler(this.AscendingColumns_CheckedChanged);
			// 
			// DescendingColumns
			// 
			resources.ApplyResources(this.DescendingColumns, "DescendingColumns");
			this.DescendingColumns.Name = "DescendingColumns";
			this.DescendingColumns.UseVisualStyleBackColor = true;
			// 
			// SortByColumnsCategory
			// 
			resources.ApplyResources(this.SortByColumnsCategory, "SortByColumnsCategory");
			this.SortByColumnsCategory.Name = "SortByColumnsCategory";
			// 
			// SortByRowsCategory
			// 
			resources.ApplyResources(this.SortByRowsCategory, "SortByRowsCategory");
			this.SortByRowsCategory.Name = "SortByRowsCategory";
			// 
			// CrossTableSortOrderPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.SortByColumnsCategory);
			this.Controls.Add(this.SortByRowsCategory);
			this.Controls.Add(this.sortColumnslabel);
			this.Controls.Add(this.sortRowsLabel);
			this.Name = "CrossTableSortOrderPropertyPage";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((ISupportInitialize)this.rowsLimitValuesUpDown).EndInit();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((ISupportInitialize)this.columnsLimitValuesUpDown).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}

	#endregion
}
