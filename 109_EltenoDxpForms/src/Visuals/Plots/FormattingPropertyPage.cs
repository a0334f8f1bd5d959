/*
 * Lets the user pick formatting measure entries and edit their data formatter. The constructor
 * wires everything together: for a cross table it guesses a formatting axis and refreshes the axis
 * combo box when the data configuration or formatting axis changes; for other plots it hides that
 * row. The measure computer streams entries into the list view. Selection and interaction changes,
 * and formatting triggers, call UpdateFormattingControl to enable and load the formatting control.
 * Edits made there, and resets, are written to every selected entry inside a visualization
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {

    [DoNotUseOutsideAssembly]
    internal partial class FormattingPropertyPage : PropertyPage {
        private readonly FormattingContext context;
		/// <summary>
		/// Owned by this page, created in the constructor, and disposed in Dispose to stop
		/// streaming updates.
		/// </summary>
		private IDisposable measureComputer;
        private FormattingPropertyPage() {
			InitializeComponent();
		}

		private FormattingPropertyPage(string topicId) : base(topicId) {
			InitializeComponent();
		}

		/// <summary>
		/// Chains to the topic constructor, so InitializeComponent has created the controls before
		/// any of them are touched here.
		/// </summary>
		public FormattingPropertyPage(FormattingContext context, string topicId)
			: this(topicId) {
			this.context = context;

            var crossTablePlot = this.context.Visualization as CrossTablePlot; 
			if(crossTablePlot != null) {
				crossTablePlot.UpdateFormattingAxisWithGuess();
				EventManager.AddEventHandler(UpdateControls, new[] { Trigger.CreatePropertyTrigger(crossTablePlot, Visualization.PropertyNames.DataConfiguration, CrossTablePlot.PropertyNames.FormattingAxis, CrossTablePlot.PropertyNames.FormattingAxisLevel) });
			} else {
				tableLayoutPanel1.Visible = false;
				// Moves the formatting panel to y = 6 to take the space of the hidden combo-box
				// row.
				formattingPanel.Location = new System.Drawing.Point(0, 6);
			}

			this.measureLabel.Text = this.context.MeausureTitle;
			// The grid columns are built before the selection handlers are attached and before the
			// measure computer is created, which feeds its results to the list view.
			this.measureListView.Init();
			this.measureListView.SelectionChanged += OnMeasureListSelectionChanged;
			this.measureListView.InteractionEnabledChanged += (OnMeasureListInteractionEnabledChanged);

            EventManager.AddEventHandler(OnFormatterEvent, new[] { this.context.GetFormattingTrigger() });
			// OnEnterProgress is passed as the disable-interaction callback, so the list view
			// enters its progress state while measures are being computed.
			measureComputer = this.context.CreateMeasureComputer(measureListView.OnNewResult, measureListView.OnEnterProgress);

			// Brings the combo box and other controls into step with the plot's current state once
			// wiring is complete.
			UpdateControls();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// The field is set to null after disposal, so a later Dispose call does not
				// dispose the computer again.
				if(measureComputer != null) {
					measureComputer.Dispose();
					measureComputer = null;
				}

				if(components != null) {
                    base.Dispose(true);
					components.Dispose();
				}
			}
		    base.Dispose(disposing);
		}

		protected override void OnUpdateControls() {
		    base.OnUpdateControls();
		    UpdateCrossTableMeasureComboBox();
		}

	    /// <summary>
	    /// Returns without changing the selection if the context, its target or its category keys
	    /// are null. Otherwise the formatting context maps them to list entries.
	    /// </summary>
	    protected override void NavigateToCore(PropertyContext propertyContext) {
		    if (propertyContext == null || propertyContext.Target == null || propertyContext.CategoryKeys == null)
		        return;
		    measureListView.SetSelection(this.context.CreateSelection(propertyContext.Target, propertyContext.CategoryKeys));
		}

		/// <summary>
		/// idx counts every axis expression, including unsupported ones, so an item's level matches
		/// the expression's position on the axis. For example, with expressions [unsupported,
		/// supported] and a formatting level of 1 on this axis, the second expression is added with
		/// level 1 and becomes the selected index. selectedIndex is passed by ref so it carries
		/// over between the column-axis and row-axis calls.
		/// </summary>
		private static void PopulateComboBoxForAxis(CrossTablePlot crossTablePlot, CategoricalAxis formattingAxis, int formattingAxisLevel,
            CategoricalAxis axis, List<Object> measureTypesList, ref int selectedIndex) {

			int idx = 0;
			foreach(AxisExpressionParsed axisExpression in axis.PlotExpression.AxisExpressions) {
				if(CrossTablePlot.IsSupportedFormattingAxisLevel(axisExpression)) {
                    string displayName = axisExpression.GetDisplayName(null, false, false);
					if(!measureTypesList.Contains(displayName)) {
                        CrossTableComboBoxItem item = new CrossTableComboBoxItem(crossTablePlot, displayName, axis, idx);
						measureTypesList.Add(item);
                        if(Object.Equals(formattingAxis, axis) && formattingAxisLevel == idx) {
							selectedIndex = measureTypesList.Count - 1;
						}
					}
				}
				idx++;
			}
		}

        /// <summary>
        /// Each combo-box entry stores the axis and level to apply. Because the combo box is bound
        /// through DataSource without a DisplayMember, ToString supplies the displayed text.
        /// </summary>
        private class CrossTableComboBoxItem {

            private readonly CategoricalAxis axis;
            private readonly CrossTablePlot crossTable;
            private readonly string displayName;
            private readonly int level;

            public CrossTableComboBoxItem(CrossTablePlot crossTable, string displayName, 
                CategoricalAxis axis, int level) {
				this.crossTable = crossTable;
                this.displayName = displayName;
                this.axis = axis;
                this.level = level;
            }
			/// <summary>
			/// Setting the axis and level and calling ClearIndexed happen in one transaction, so
			/// they are applied together.
			/// </summary>
			public void OnItemSelected() {
				crossTable.Transactions.ExecuteTransaction(delegate { 
					crossTable.FormattingAxis = axis;
					crossTable.FormattingAxisLevel = level;
					crossTable.Formatting.ClearIndexed(); 
				});
			}

			public override String ToString() {
				return displayName;
			}
		}

		#region messy code

		#region User events

		/// <summary>
		/// Returns while IsUpdating is set, and also for selections that are not a
		/// CrossTableComboBoxItem, so that only user choices write to the plot.
		/// </summary>
		private void OnCrossTableComboBoxSelectedIndexChanged(object sender, EventArgs e) {
			if(this.IsUpdating) {
				return;
			}
            CrossTableComboBoxItem item = crossTableMeasureComboBox.SelectedItem as CrossTableComboBoxItem;
			if(item == null) {
				return;
			}
			item.OnItemSelected();
		}

		/// <summary>
		/// Repaints the grid so formatter text is current, then reloads the formatting control for
		/// the selection.
		/// </summary>
		private void OnFormatterEvent() {
			this.measureListView.InvalidateGrid();
			UpdateFormattingControl();
		}

		/// <summary>
		/// Does nothing when nothing is selected. Otherwise it applies the control's current
		/// formatter to every selected entry in a single transaction.
		/// </summary>
		private void OnFormattingControlFormatterChanged(object sender, EventArgs e) {
            ChunkedList<FormattingMeasureListEntry> selectedCategories = measureListView.SelectedEntries;
			if(selectedCategories == null || selectedCategories.Count == 0) {
				return;
			}
			context.Visualization.Transactions.ExecuteTransaction(delegate {
				foreach(var category in selectedCategories) {
					IDataFormatter newFormatter = formattingCtrl.Formatter;
					category.SetFormatter(newFormatter);
				}
			});
		}

		private void OnMeasureListInteractionEnabledChanged(object sender, EventArgs e) {
			UpdateFormattingControl();
		}

        private void OnMeasureListSelectionChanged(object sender, EventArgs e) {
			UpdateFormattingControl();
		}

		/// <summary>
		/// Resets all selected entries within one transaction. A null selection is skipped.
		/// </summary>
		private void OnResetButtonClick(object sender, EventArgs e) {
            ChunkedList<FormattingMeasureListEntry> selectedCategories = measureListView.SelectedEntries;
            if(selectedCategories != null) {
                context.Visualization.Transactions.ExecuteTransaction(delegate {
                    foreach(var category in selectedCategories) {
                        category.ResetFormatting();
                    }
                });
            }
		}

		#endregion
		#region UI Update

		/// <summary>
		/// For a cross table, an empty measure axis gives an empty list with index -1 and a
		/// disabled combo box. Otherwise the first item is the cell-values entry, with a null axis
		/// and level 0, and it is selected by default. Column-axis items and then row-axis items
		/// are added only when there is a single measure and a formatting axis is set. That is also
		/// the only case in which the combo box is enabled.
		/// </summary>
		private void UpdateCrossTableMeasureComboBox() {
            CrossTablePlot crossTablePlot = this.context.Visualization as CrossTablePlot; 
            if(crossTablePlot == null) {
                return;
            }

			List<Object> measureTypesList = new List<Object>();
			int selectedIndex = -1;
			bool enableComboBox = false;
			if(!crossTablePlot.MeasureAxis.PlotExpression.IsEmpty) {
                CrossTableComboBoxItem item = new CrossTableComboBoxItem(crossTablePlot, Properties.Resources.CellValues, null, 0);
				measureTypesList.Add(item);
				selectedIndex = 0;

				if(!crossTablePlot.MeasureAxis.PlotExpression.IsMultiple && crossTablePlot.FormattingAxisIsSet) {
					enableComboBox = true;
                    CategoricalAxis fixedFormattingAxis = crossTablePlot.FormattingAxis; 
					int fixedFormattingAxisLevel = crossTablePlot.FormattingAxisLevel; 
					PopulateComboBoxForAxis(crossTablePlot, fixedFormattingAxis, fixedFormattingAxisLevel, crossTablePlot.GetColumnAxis(), measureTypesList, ref selectedIndex);
					PopulateComboBoxForAxis(crossTablePlot, fixedFormattingAxis, fixedFormattingAxisLevel, crossTablePlot.GetRowAxis(), measureTypesList, ref selectedIndex);
				}
			}

			// The DataSource is replaced before the index is set, so the index refers to the new
			// list. With the empty list, -1 leaves nothing selected.
			crossTableMeasureComboBox.DataSource = measureTypesList;
			crossTableMeasureComboBox.SelectedIndex = selectedIndex;
			crossTableMeasureComboBox.Enabled = enableComboBox;
		}

        /// <summary>
        /// Has four outcomes in order. With interaction off, both controls are disabled. With no
        /// selection, the control is disabled and reset is off. With mixed data types, the control
        /// is disabled but reset follows the formatter check. Otherwise the reference entry's
        /// formatter is loaded.
        /// </summary>
        private void UpdateFormattingControl() {
			if(!measureListView.IsInteractionEnabled) {
				formattingCtrl.Enabled = false;
				resetButton.Enabled = false;
				return;
			}
			formattingCtrl.Enabled = true;

            ChunkedList<FormattingMeasureListEntry> selectedEntries = measureListView.SelectedEntries;
			if(selectedEntries == null || selectedEntries.Count == 0) {
				formattingCtrl.DisableControl();
				resetButton.Enabled = false;
				return;
			}

			// The last selected entry is the reference. The loop covers indices 0 to Count-2. For
			// example, with three entries, entry 2 is the reference and entries 0 and 1 are
			// compared against it.
			FormattingMeasureListEntry firstEntry = selectedEntries[selectedEntries.Count - 1];
			DataType dataType = firstEntry.DataType;
			bool allDataTypesAreSame = true;
			bool anyCategoryHasFormatter = firstEntry.HasDefinedFormatter();

			for(int i = 0; i < selectedEntries.Count - 1; i++) {
				var entry = selectedEntries[i];
				var entryDataType = entry.DataType;
				allDataTypesAreSame &= dataType.Equals(entryDataType);
				anyCategoryHasFormatter |= entry.HasDefinedFormatter();
			}
			// Reset is enabled if any selected entry has a defined formatter, even when the data
			// types differ.
			resetButton.Enabled = anyCategoryHasFormatter;

			if(!allDataTypesAreSame) {
				formattingCtrl.DisableControl();
				return;
			}

			IDataFormatter formatter;
			IDataFormatter formatterContextProvider;
            // The formatter and its context provider come from the reference entry alone. If it
            // has none, the control is disabled.
            if(!firstEntry.TryGetFormatter(out formatter, out formatterContextProvider)) {
				formattingCtrl.DisableControl();
				return;
			}

		    // The data table is set before UpdateControl loads the formatter and data type.
		    formattingCtrl.DataTable = context.Visualization.Data.DataTableReference;
            formattingCtrl.UpdateControl(formatter, dataType, formatterContextProvider);
		}
        #endregion
		#endregion
	}
}
