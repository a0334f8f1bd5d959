/*
 * Lets the user set what limits a visualization's data: filterings, markings and how several
 * markings combine, a where-clause expression, a relative time range on a DateTime column, and
 * what to show when the limiting markings are empty. Init stores the DataManager and the
 * IDataLimitingModel, subscribes UpdateControls to model, table/column and active-filtering
 * triggers, and then calls UpdateControls once. UpdateControls rebuilds every section from the
 * model. Each event handler writes straight to the model, and the model's triggers lead back into
 * UpdateControls. The updatingControls flag stops programmatic control changes from being written
 * back, and the two isHandling flags keep a list from being rebuilt inside its own ItemCheck
 * event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// User control for marking limiting.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class DataLimitingControl : System.Windows.Forms.UserControl {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label filteringsLabel;
        private System.Windows.Forms.CheckedListBox filteringsListBox;
        private System.Windows.Forms.Button addFilteringButton;
        private System.Windows.Forms.Label whereClauseLabel;
        private System.Windows.Forms.TextBox whereClauseTextBox;
        private System.Windows.Forms.Label limitingLabel;
        private System.Windows.Forms.RadioButton markingOrRadioButton;
        private System.Windows.Forms.Button editWhereClauseButton;
        private ColorAndTextListView markingsListBox;
        private System.Windows.Forms.RadioButton markingAndRadioButton;
        private System.Windows.Forms.Button addMarkingButton;
        private System.Windows.Forms.Label markingCombinationLabel;
        private System.Windows.Forms.Label limitingMarkingsEmptyBehaviorLabel;
        private System.Windows.Forms.ComboBox limitingMarkingsEmptyBehaviorComboBox;
        private System.Windows.Forms.TextBox limitingMarkingsEmptyMessageTextBox;
        private System.Windows.Forms.Label whenClauseColumnLabel;
        private System.Windows.Forms.ComboBox whenClauseColumnComboBox;
        private System.Windows.Forms.CheckBox enableWhenClauseCheckBox;
        private RelativeTimeControl startRelativeTimeControl;
        private System.Windows.Forms.Label whenClauseStartLabel;
        private System.Windows.Forms.Button editWhenClauseButton;
		/// <summary>
        /// Initializes a new instance of the <see cref="DataLimitingControl"/> class.
		/// </summary>
		public DataLimitingControl() {
			// components must be non-null before Init runs, because Init hands it to the
			// ExternalEventManager, and Dispose later disposes it.
			this.InitializeComponent();
			if (this.components == null) {
				this.components = new System.ComponentModel.Container();
			}

			// Set limiting markings empty behavior combo box items
			this.filteringsListBox.DisplayMember = "Name";

            // Enum.GetValues returns values in ascending order, so the combo items are added in
            // enum order. The combo's SelectedIndex is later cast straight to the enum and back,
            // which only lines up while each enum value equals its position in the list. A value
            // that matches none of the three cases adds no item.
            foreach (LimitingMarkingsEmptyBehavior behavior in Enum.GetValues(typeof(LimitingMarkingsEmptyBehavior)).Cast<LimitingMarkingsEmptyBehavior>()) {
                switch (behavior) {
                    case LimitingMarkingsEmptyBehavior.ShowAll:
                        this.limitingMarkingsEmptyBehaviorComboBox.Items.Add(Properties.Resources.ShowAll);
                        break;
                    case LimitingMarkingsEmptyBehavior.ShowMessage:
                        this.limitingMarkingsEmptyBehaviorComboBox.Items.Add(Properties.Resources.ShowMessage);
                        break;
                    case LimitingMarkingsEmptyBehavior.ShowEmpty:
                        this.limitingMarkingsEmptyBehaviorComboBox.Items.Add(Properties.Resources.ShowEmpty);
                        break;
                }
            }
        }

        ///<summary>Initializes the user control with a specified Plot.</summary>
        ///<param name="plot">Plot.</param>
        public void Init(Visualization plot) {
            // Throws InvalidCastException if the plot's Data does not implement
            // IDataLimitingModel.
            Init(plot.Context.GetService<DataManager>(), (IDataLimitingModel)plot.Data);
        }

        ///<summary>Initializes the user control with a specified DataManager and DataAxisModel.</summary>
        ///<param name="dataManager">The DataManager object.</param>
        ///<param name="model">The data axis model.</param>
        public void Init(DataManager dataManager, IDataLimitingModel model) {
            this.dataManager = dataManager;
            this.model = model;
            // The event manager is created with the designer container, so disposing the control
            // also disposes it.
            this.eventManager = new ExternalEventManager(components);
            Document document = dataManager.Context.GetAncestor<Document>();

            // UpdateControls runs when the model changes, when its table or columns change, or
            // when the document's active filtering changes. The last trigger keeps the "currently
            // used" suffix in the filtering list current.
            eventManager.AddEventHandler(UpdateControls,
                this.model.GetTrigger(),
                this.model.GetDataTableOrColumnsTrigger(),
                Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActiveFilteringSelectionReference));

            // Changes to the empty-markings appearance only refresh that section and not the whole
            // control.
            eventManager.AddEventHandler(UpdateLimitingMarkingsEmptyControls,
                this.model.LimitingMarkingsEmptyAppearanceTrigger);

            // Fills the controls once with the current state, because no trigger has fired yet.
            UpdateControls();
        }

        /// <summary>
        /// Updates the controls for this user control with the current settings of the plot.
        /// </summary> 
        public void UpdateControls() {
            // A model that is not attached is not read, and the controls keep their previous
            // contents.
            if (!model.IsAttached)
                return;

            // While this is true, handlers that check it ignore the Checked, SelectedIndex and
            // item-check changes made below. Without it, refreshing the controls would write the
            // values straight back to the model.
            updatingControls = true;
            UpdateMarkningControls();
            // Besides the filtering list, this also refreshes the where-clause and when-clause
            // sections.
            UpdateFilteringControls();
            UpdateLimitingMarkingsEmptyControls();
            updatingControls = false;
        }

        //Returns pretty formatted expression and handles empty string
        string FormatExpression(string expression) {
            if (string.IsNullOrEmpty(expression))
            {
                return string.Empty;
            }

            // The expression is parsed against the model's data table, so column names resolve in
            // that table.
            ColumnExpressionParsed parsedExp = ColumnExpressionParsed.Create(expression, model.DataTableReference);

            //Pretty print expression
            if (parsedExp.IsValid && !parsedExp.IsPreprocessorEntitiesUsed) {
                // Only a valid expression without preprocessor entities is reformatted. Anything
                // else is returned exactly as stored, so an invalid text is still shown as
                // written.
                return parsedExp.PrettyPrint(PrettyPrintContext.Invariant);
            }

            return expression;
        }

        private void EditWhereClauseButtonClick(object sender, System.EventArgs e) {
            // The dialog edits this object in place. A null expression in the model starts the
            // dialog with empty text.
            WhereClauseExpression whereClauseExpression = new WhereClauseExpression(model.DataTableReference) { Expression = model.WhereClauseExpression ?? string.Empty };
            using (ExpressionDialog dlg = new ExpressionDialog(Properties.Resources.LimitDataUsingExpression, whereClauseExpression, dataManager, "201005")) {
                // On Cancel, neither the text box nor the model changes.
                if (dlg.ShowDialog(MainForm.Current) == System.Windows.Forms.DialogResult.OK) {
                    this.whereClauseTextBox.Text = FormatExpression(whereClauseExpression.Expression);
                    model.WhereClauseExpression = whereClauseExpression.Expression;
                }
            }
        }

        /// <summary>
        /// ItemCheck fires before the item's state changes, so e.NewValue holds the state being set
        /// and not the current one.
        /// </summary>
        private void FilteringsListBoxItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
            if (updatingControls) return;
            try {
                isHandlingFilteringClick = true;
                // The item with a null DataSelection is the "use current filtering from the page"
                // row, which maps to UseActiveFiltering instead of LimitBy.
                FilteringItem item = (FilteringItem)this.filteringsListBox.Items[e.Index];
                bool limit = e.NewValue == System.Windows.Forms.CheckState.Checked;
                if (item.DataSelection == null)
                    model.UseActiveFiltering = limit;
                else
                    model.LimitBy(item.DataSelection, limit);
            } finally {
                // Cleared in finally so that an exception from the model still lets later updates
                // rebuild the list.
                isHandlingFilteringClick = false;
            }
        }

        /// <summary>
        /// Wired to Click on both radio buttons. The AND button's state alone decides: checked
        /// gives Intersection, otherwise Union.
        /// </summary>
        private void MarkingRadioButtonCheckedChanged(object sender, System.EventArgs e) {
            if (updatingControls) return;
            if (this.markingAndRadioButton.Checked)
                model.MarkingCombinationMethod = DataSelectionCombinationMethod.Intersection;
            else
                model.MarkingCombinationMethod = DataSelectionCombinationMethod.Union;
        }

        /// <summary>
        /// Expects each item's Tag to hold the DataSelection of the marking it shows. The row
        /// itself stays in place while the model change is handled.
        /// </summary>
        private void MarkningsListBoxItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
            if (updatingControls) return;
            try {
                isHandlingMarkingClick = true;
                ColorAndTextItem item = (ColorAndTextItem)this.markingsListBox.Items[e.Index];
                bool limit = e.NewValue == System.Windows.Forms.CheckState.Checked;
                DataSelection dataSelection = (DataSelection)item.Tag;

                model.LimitBy(dataSelection, limit);
            } finally {
                isHandlingMarkingClick = false;
            }
        }

        /// <summary>
        /// The list is not changed here. The new filtering reaches it when a trigger causes
        /// UpdateControls to rebuild it.
        /// </summary>
        private void NewFilteringButtonClick(object sender, System.EventArgs e) {
            FilteringDialog dialog = new FilteringDialog(FilteringDialog.DialogMode.Add, dataManager);
            using (dialog) {
                if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                    dataManager.Filterings.Add(dialog.FilteringName);
                    // Scroll to the end.
                    filteringsListBox.TopIndex = filteringsListBox.Items.Count - 1;
                }
            }
        }

        private void NewMarkingButtonClick(object sender, System.EventArgs e) {
            // Names are taken from all selections but colors only from markings, so the new name
            // differs from every existing selection. The suggested color is chosen with only other
            // markings' colors in view.
            List<string> takenNames = dataManager.AllSelections.Select(selection => selection.Name).ToList();
            List<Color> takenColors = dataManager.Markings.Select(selection => selection.Color).ToList();
            MarkingDialog dialog = new MarkingDialog(MarkingDialog.DialogMode.Add, ColorPalette.SelectColor(ColorPalette.MarkingPaletteColors, takenColors), NameString.CreateUniqueName(DataSelectionHelper.MarkingTitleBasic, takenNames), ColorPalette.MarkingPaletteColors, takenNames);
            if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                dataManager.Transactions.ExecuteTransaction(() => {
                    // The new marking's identifier is a fresh GUID string. Its name and color are
                    // set in the same transaction so they are applied as one change.
                    var selection = dataManager.Markings.Add(System.Guid.NewGuid().ToString());
                    selection.Name = dialog.MarkingName;
                    selection.Color = dialog.MarkingColor;
                });
                // Scroll to the end.
                markingsListBox.TopIndex = markingsListBox.Items.Count - 1;
            }
        }

        /// <summary>
        /// This handler has no updatingControls guard. When UpdateLimitingMarkingsEmptyControls
        /// sets SelectedIndex from the model, the same value is written back to the model.
        /// </summary>
        private void LimitingMarkingsEmptyBehaviorComboBoxSelectedIndexChanged(object sender, System.EventArgs e) {
            model.LimitingMarkingsEmptyBehavior = (LimitingMarkingsEmptyBehavior)this.limitingMarkingsEmptyBehaviorComboBox.SelectedIndex;
            UpdateMessageControl();
        }

        private void LimitingMarkingsEmptyMessageTextBoxTextChanged(object sender, System.EventArgs e) {
            model.LimitingMarkingsEmptyMessage = this.limitingMarkingsEmptyMessageTextBox.Text;
        }

        private void WhenClauseColumnChanged(object sender, System.EventArgs e) {
            if (!updatingControls) {
                // This branch depends on whether the model already has a column, not on the combo.
                // With a column, only the column is swapped and the time range is kept. Without
                // one, a complete clause with a default range is built.
                if (model.WhenClause.DataColumn != null) {
                    // Column changed through combo box UI, simply set the column without modifying the time range.
                    var column = (DataColumn) whenClauseColumnComboBox.SelectedItem;
                    model.WhenClause.DataColumn = column;
                } else {
                    // Column cleared via UI.
                    UpdateWhenClauseWithDefaultEnd();
                }
            }
        }

        /// <summary>
        /// The checkbox is enabled only when the combo has items, so selecting index 0 below finds
        /// the first DateTime source column.
        /// </summary>
        private void EnableWhenClauseCheckedChanged(object sender, System.EventArgs e) {
            if (updatingControls) return;

            if (enableWhenClauseCheckBox.Checked) {
                // Setting SelectedIndex raises SelectedIndexChanged, which goes to
                // WhenClauseColumnChanged and writes the clause to the model.
                whenClauseColumnComboBox.SelectedIndex = 0;
            } else {
                // Clear and disable controls.
                whenClauseColumnComboBox.SelectedItem = null;
                startRelativeTimeControl.RelativeTime = null;
            }

            EnableDisableWhenClauseControls();
        }

        /// <summary>
        /// Every start change rebuilds the clause with the default end for that start. A custom end
        /// set through the range dialog is replaced.
        /// </summary>
        private void StartTimeChanged(object sender, System.EventArgs e) {
            if (!updatingControls) {
                UpdateWhenClauseWithDefaultEnd();
            }
        }

        /// <summary>
        /// The dialog receives the model's WhenClause object itself, and its result is not checked
        /// here.
        /// </summary>
        private void EditWhenClauseButtonClick(object sender, System.EventArgs e) {
            using (var dialog = new WhenClauseRangeDialog(dataManager, model.DataTableReference, model.WhenClause)) {
                dialog.ShowDialog(this);
            }
        }

        #region Update UI
        /// <summary>
        /// Skipped while a filtering check is being handled, so the list is not cleared and
        /// refilled inside its own ItemCheck event.
        /// </summary>
        private void UpdateFilteringControls() {
            if (!isHandlingFilteringClick) {
                this.filteringsListBox.CreateGraphics(); // to make sure SetItemChecked works
                this.filteringsListBox.BeginUpdate();
                this.filteringsListBox.Items.Clear();
                int checkCount = 0;
                int firstChecked = -1;

                FilteringItem all = new FilteringItem(Properties.Resources.UseTheCurrentFilteringFromThePage, null);
                checkCount += model.UseActiveFiltering ? 1 : 0;
                // Items.Count before Add is the index the new row will get. firstChecked records
                // only the first checked row, when checkCount becomes 1. Example: the page row is
                // unchecked and filterings A, B and C sit at rows 1 to 3, with B and C limiting. B
                // sets firstChecked to 2, C leaves it there, and the list scrolls to row 2.
                firstChecked = (model.UseActiveFiltering && (checkCount == 1)) ? filteringsListBox.Items.Count : firstChecked;
                filteringsListBox.Items.Add(all, model.UseActiveFiltering);
                Elteno.Dxp.Data.DataFilteringSelection activeFiltering = dataManager.Context.GetAncestor<Document>().ActiveFilteringSelectionReference;

                foreach (DataFilteringSelection fil in dataManager.Filterings) {
                    string filteringName = fil.Name;
                    // The document's active filtering is listed with a formatted name, so the user
                    // can see which filtering the page uses.
                    if (fil == activeFiltering) {
                        filteringName = Localization.Format(Properties.Resources.CurrentlyUsedFiltering, fil.Name);
                    }
                    FilteringItem item = new FilteringItem(filteringName, fil);
                    bool visible = model.IsLimitedBy(fil);
                    checkCount += visible ? 1 : 0;
                    firstChecked = (visible && (checkCount == 1)) ? filteringsListBox.Items.Count : firstChecked;
                    filteringsListBox.Items.Add(item, visible);
                }
                // When nothing is checked, firstChecked stays -1 and the scroll position is left
                // unchanged.
                if (checkCount > 0) filteringsListBox.TopIndex = firstChecked;
                this.filteringsListBox.EndUpdate();
            }
            whereClauseLabel.Enabled = model.SupportsWhereClauseExpression;
            editWhereClauseButton.Enabled = model.SupportsWhereClauseExpression;
            // The text is refreshed even while a filtering click is being handled, because the
            // where clause does not depend on the list.
            whereClauseTextBox.Text = FormatExpression(model.WhereClauseExpression ?? String.Empty);

            UpdateWhenClauseControls();
        }

        private void UpdateWhenClauseControls() {
            // Re-initialized on every update so that the start picker follows the model's current
            // data table.
            startRelativeTimeControl.Init(dataManager, model.DataTableReference);

            // This is reset to unchecked first and only checked again when a range exists. It runs
            // under updatingControls, so EnableWhenClauseCheckedChanged returns early, and enabled
            // states are set at the end instead.
            enableWhenClauseCheckBox.Checked = false;
            whenClauseColumnComboBox.Items.Clear();

            if (model.SupportsWhenClause) {
                // Only DateTime columns that come from the source data are offered. The model's
                // current column is selected if it is among them.
                foreach (DataColumn column in model.DataTableReference.Columns.Where(c => c.Source.IsSourceColumn && (c.DataType == DataType.DateTime))) {
                    whenClauseColumnComboBox.Items.Add(column);
                    if (model.WhenClause.DataColumn == column) {
                        whenClauseColumnComboBox.SelectedItem = column;
                    }
                }

                RelativeTimeRange relativeTimeRange = model.WhenClause.RelativeTimeRange;

                if (relativeTimeRange == null) {
                    startRelativeTimeControl.RelativeTime = null;
                } else {
                    enableWhenClauseCheckBox.Checked = true;
                    startRelativeTimeControl.RelativeTime = relativeTimeRange.Start;

                    // A start can only imply the default end. A non-default end puts the picker
                    // into its custom state, and the tooltip gives the full start and end
                    // expressions.
                    if (!relativeTimeRange.IsDefaultEndTime) {
                        startRelativeTimeControl.SetCustom();
                    }

                    string tooltip = Localization.Format(Properties.Resources.DataLimitingControl_WhenClauseCustomRangeToolTip, relativeTimeRange.Start.Expression, relativeTimeRange.End.Expression);
                    startRelativeTimeControl.SetToolTip(tooltip);
                }
            }

            EnableDisableWhenClauseControls();
        }

        private void EnableDisableWhenClauseControls() {
            // The checkbox can only be used when the model supports a when clause and at least one
            // column qualifies. All other when-clause controls follow the checkbox.
            enableWhenClauseCheckBox.Enabled = model.SupportsWhenClause && whenClauseColumnComboBox.Items.Count > 0;
            whenClauseColumnLabel.Enabled = enableWhenClauseCheckBox.Checked;
            whenClauseColumnComboBox.Enabled = enableWhenClauseCheckBox.Checked;
            startRelativeTimeControl.Enabled = enableWhenClauseCheckBox.Checked;
            whenClauseStartLabel.Enabled = enableWhenClauseCheckBox.Checked;
            editWhenClauseButton.Enabled = enableWhenClauseCheckBox.Checked;
        }

        private void UpdateMarkningControls() {
            // Skipped during a marking check, for the same reason as the filtering list.
            if (!isHandlingMarkingClick) {
                this.markingsListBox.CreateGraphics(); // to make sure SetItemChecked works
                markingsListBox.BeginUpdate();
                this.markingsListBox.Items.Clear();
                int checkCount = 0;
                int firstChecked = -1;
                foreach (DataMarkingSelection mark in dataManager.Markings) {
                    ColorAndTextItem item = new ColorAndTextItem(mark.Color, mark.Name, mark);
                    bool limited = model.IsLimitedBy(mark);
                    checkCount += limited ? 1 : 0;
                    // Same first-checked tracking as the filtering list, with the row index taken
                    // before Add.
                    firstChecked = (limited && (checkCount == 1)) ? markingsListBox.Items.Count : firstChecked;
                    markingsListBox.Items.Add(item);
                    markingsListBox.SetItemChecked(item, limited);
                }
                if (checkCount > 0) markingsListBox.TopIndex = firstChecked;
                markingsListBox.EndUpdate();
            }

            // This is counted from the model rather than from the list, so it is correct even when
            // the rebuild above was skipped.
            int limitingMarkingsCount = dataManager.Markings.Count(selection => model.IsLimitedBy(selection));

            markingAndRadioButton.Checked = model.MarkingCombinationMethod == DataSelectionCombinationMethod.Intersection;
            markingOrRadioButton.Checked = !markingAndRadioButton.Checked;

            // Choosing between AND and OR only matters when two or more markings limit the data,
            // so the choice is disabled below that.
            markingAndRadioButton.Enabled = limitingMarkingsCount > 1;
            markingOrRadioButton.Enabled = limitingMarkingsCount > 1;
            markingCombinationLabel.Enabled = limitingMarkingsCount > 1;
        }

        private void UpdateLimitingMarkingsEmptyControls() {
            this.limitingMarkingsEmptyBehaviorComboBox.SelectedIndex = (int)model.LimitingMarkingsEmptyBehavior;
            this.limitingMarkingsEmptyMessageTextBox.Text = model.LimitingMarkingsEmptyMessage;
            UpdateMessageControl();

            // This runs after UpdateMessageControl, so the message box's final Enabled state comes
            // from whether any marking limits.
            EnableLimitingMarkingsEmptyControls();
        }

        private void UpdateMessageControl() {
            // The message can only be edited when the behavior is ShowMessage. For any other
            // behavior it is read-only and disabled.
            this.limitingMarkingsEmptyMessageTextBox.ReadOnly = !(model.LimitingMarkingsEmptyBehavior == LimitingMarkingsEmptyBehavior.ShowMessage);
            this.limitingMarkingsEmptyMessageTextBox.Enabled = !limitingMarkingsEmptyMessageTextBox.ReadOnly;
        }
        #endregion

        #region Control state
        private void EnableLimitingMarkingsEmptyControls() {
            // Without a limiting marking the empty-marking behavior never applies, so its controls
            // are disabled.
            bool enabled = dataManager.Markings.Any(selection => model.IsLimitedBy(selection));
            this.limitingMarkingsEmptyBehaviorLabel.Enabled = enabled;
            this.limitingMarkingsEmptyBehaviorComboBox.Enabled = enabled;
            this.limitingMarkingsEmptyMessageTextBox.Enabled = enabled;
        }
        #endregion

        #region Private fields
        // Data structures
        private DataManager dataManager;
        private ExternalEventManager eventManager;
        private IDataLimitingModel model;
        /// <summary>
        /// True only while UpdateControls is running.
        /// </summary>
        private bool updatingControls = false;
        /// <summary>
        /// True while MarkningsListBoxItemCheck is calling the model. UpdateMarkningControls then
        /// leaves the list untouched.
        /// </summary>
        private bool isHandlingMarkingClick = false;
        /// <summary>
        /// True while FilteringsListBoxItemCheck is calling the model. UpdateFilteringControls then
        /// leaves the list untouched.
        /// </summary>
        private bool isHandlingFilteringClick = false;
        #endregion

        private void UpdateWhenClauseWithDefaultEnd() {
            // An unchecked checkbox means no when clause, so the model's clause is cleared rather
            // than rebuilt.
            if (!enableWhenClauseCheckBox.Checked) {
                model.WhenClause.Clear();
                return;
            }

            // Update when clause
            var capabilities = model.DataTableReference.Capabilites.RelativeTimeCapabilities;
            var column = (DataColumn) whenClauseColumnComboBox.SelectedItem;
            // With no start picked, the table's default start is used. The end always comes from
            // the table's default for that start.
            RelativeTime start = startRelativeTimeControl.RelativeTime ?? capabilities.DefaultStart;
            RelativeTime end = capabilities.GetDefaultEnd(start);

            // Column, start and end change in one transaction, so the three settings are applied
            // together as one change.
            model.WhenClause.Transactions.ExecuteTransaction(() => {
                model.WhenClause.DataColumn = column;
                model.WhenClause.Start.SetExpression(start.Expression, model.DataTableReference);
                model.WhenClause.End.SetExpression(end.Expression, model.DataTableReference);
            });
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // components also holds the ExternalEventManager created in Init, so this releases it
            // as well.
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataLimitingControl));
            this.filteringsLabel = new System.Windows.Forms.Label();
            this.filteringsListBox = new System.Windows.Forms.CheckedListBox();
            this.addFilteringButton = new System.Windows.Forms.Button();
            this.whereClauseLabel = new System.Windows.Forms.Label();
            this.whereClauseTextBox = new System.Windows.Forms.TextBox();
            this.limitingLabel = new System.Windows.Forms.Label();
            this.markingOrRadioButton = new System.Windows.Forms.RadioButton();
            this.editWhereClauseButton = new System.Windows.Forms.Button();
            this.markingAndRadioButton = new System.Windows.Forms.RadioButton();
            this.addMarkingButton = new System.Windows.Forms.Button();
            this.markingCombinationLabel = new System.Windows.Forms.Label();
            this.limitingMarkingsEmptyBehaviorLabel = new System.Windows.Forms.Label();
            this.limitingMarkingsEmptyBehaviorComboBox = new System.Windows.Forms.ComboBox();
            this.limitingMarkingsEmptyMessageTextBox = new System.Windows.Forms.TextBox();
            this.whenClauseColumnLabel = new System.Windows.Forms.Label();
            this.whenClauseColumnComboBox = new System.Windows.Forms.ComboBox();
            this.markingsListBox = new ColorAndTextListView();
            this.enableWhenClauseCheckBox = new System.Windows.Forms.CheckBox();
            this.startRelativeTimeControl = new RelativeTimeControl();
            this.whenClauseStartLabel = new System.Windows.Forms.Label();
            this.editWhenClauseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // filteringsLabel
            // 
            resources.ApplyResources(this.filteringsLabel, "filteringsLabel");
            this.filteringsLabel.Name = "filteringsLabel";
            // 
            // filteringsListBox
            // 
            resources.ApplyResources(this.filteringsListBox, "filteringsListBox");
            this.filteringsListBox.CheckOnClick = true;
            this.filteringsListBox.FormattingEnabled = true;
            this.filteringsListBox.Name = "filteringsListBox";
            this.filteringsListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.FilteringsListBoxItemCheck);
            // 
            // addFilteringButton
            // 
            resources.ApplyResources(this.addFilteringButton, "addFilteringButton");
            this.addFilteringButton.Name = "addFilteringButton";
            this.addFilteringButton.UseVisualStyleBackColor = true;
            this.addFilteringButton.Click += new System.EventHandler(this.NewFilteringButtonClick);
            // 
            // whereClauseLabel
            // 
            resources.ApplyResources(this.whereClauseLabel, "whereClauseLabel");
            this.whereClauseLabel.Name = "whereClauseLabel";
            // 
            // whereClauseTextBox
            // 
            resources.ApplyResources(this.whereClauseTextBox, "whereClauseTextBox");
            this.whereClauseTextBox.Name = "whereClauseTextBox";
            this.whereClauseTextBox.ReadOnly = true;
            // 
            // limitingLabel
            // 
            resources.ApplyResources(this.limitingLabel, "limitingLabel");
            this.limitingLabel.Name = "limitingLabel";
            // 
            // markingOrRadioButton
            // 
            this.markingOrRadioButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.OR;
            resources.ApplyResources(this.markingOrRadioButton, "markingOrRadioButton");
            this.markingOrRadioButton.Name = "markingOrRadioButton";
            this.markingOrRadioButton.TabStop = true;
            this.markingOrRadioButton.UseVisualStyleBackColor = true;
            this.markingOrRadioButton.Click += new System.EventHandler(this.MarkingRadioButtonCheckedChanged);
            // 
            // editWhereClauseButton
            // 
            resources.ApplyResources(this.editWhereClauseButton, "editWhereClauseButton");
            this.editWhereClauseButton.Name = "editWhereClauseButton";
            this.editWhereClauseButton.UseVisualStyleBackColor = true;
            this.editWhereClauseButton.Click += new System.EventHandler(this.EditWhereClauseButtonClick);
            // 
            // markingAndRadioButton
            // 
            this.markingAndRadioButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.AND;
            resources.ApplyResources(this.markingAndRadioButton, "markingAndRadioButton");
            this.markingAndRadioButton.Name = "markingAndRadioButton";
            this.markingAndRadioButton.TabStop = true;
            this.markingAndRadioButton.UseVisualStyleBackColor = true;
            this.markingAndRadioButton.Click += new System.EventHandler(this.MarkingRadioButtonCheckedChanged);
            // 
            // addMarkingButton
            // 
            resources.ApplyResources(this.addMarkingButton, "addMarkingButton");
            this.addMarkingButton.Name = "addMarkingButton";
            this.addMarkingButton.UseVisualStyleBackColor = true;
            this.addMarkingButton.Click += new System.EventHandler(this.NewMarkingButtonClick);
            // 
            // markingCombinationLabel
            // 
            resources.ApplyResources(this.markingCombinationLabel, "markingCombinationLabel");
            this.markingCombinationLabel.Name = "markingCombinationLabel";
            // 
            // limitingMarkingsEmptyBehaviorLabel
            // 
            resources.ApplyResources(this.limitingMarkingsEmptyBehaviorLabel, "limitingMarkingsEmptyBehaviorLabel");
            this.limitingMarkingsEmptyBehaviorLabel.Name = "limitingMarkingsEmptyBehaviorLabel";
            // 
            // limitingMarkingsEmptyBehaviorComboBox
            // 
            resources.ApplyResources(this.limitingMarkingsEmptyBehaviorComboBox, "limitingMarkingsEmptyBehaviorComboBox");
            this.limitingMarkingsEmptyBehaviorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.limitingMarkingsEmptyBehaviorComboBox.FormattingEnabled = true;
            this.limitingMarkingsEmptyBehaviorComboBox.Name = "limitingMarkingsEmptyBehaviorComboBox";
            this.limitingMarkingsEmptyBehaviorComboBox.SelectedIndexChanged += new System.EventHandler(this.LimitingMarkingsEmptyBehaviorComboBoxSelectedIndexChanged);
            // 
            // limitingMarkingsEmptyMessageTextBox
            // 
            resources.ApplyResources(this.limitingMarkingsEmptyMessageTextBox, "limitingMarkingsEmptyMessageTextBox");
            this.limitingMarkingsEmptyMessageTextBox.Name = "limitingMarkingsEmptyMessageTextBox";
            this.limitingMarkingsEmptyMessageTextBox.TextChanged += new System.EventHandler(this.LimitingMarkingsEmptyMessageTextBoxTextChanged);
            // 
            // whenClauseColumnLabel
            // 
            resources.ApplyResources(this.whenClauseColumnLabel, "whenClauseColumnLabel");
            this.whenClauseColumnLabel.Name = "whenClauseColumnLabel";
            // 
            // whenClauseColumnComboBox
            // 
            resources.ApplyResources(this.whenClauseColumnComboBox, "whenClauseColumnComboBox");
            this.whenClauseColumnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.whenClauseColumnComboBox.FormattingEnabled = true;
            this.whenClauseColumnComboBox.Name = "whenClauseColumnComboBox";
            this.whenClauseColumnComboBox.SelectedIndexChanged += new System.EventHandler(this.WhenClauseColumnChanged);
            // 
            // markingsListBox
            // 
            resources.ApplyResources(this.markingsListBox, "markingsListBox");
            this.markingsListBox.CheckOnClick = true;
            this.markingsListBox.DisplayMember = "EmptyDisplayString";
            this.markingsListBox.Name = "markingsListBox";
            this.markingsListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.MarkningsListBoxItemCheck);
            // 
            // enableWhenClauseCheckBox
            // 
            resources.ApplyResources(this.enableWhenClauseCheckBox, "enableWhenClauseCheckBox");
            this.enableWhenClauseCheckBox.Name = "enableWhenClauseCheckBox";
            this.enableWhenClauseCheckBox.UseVisualStyleBackColor = true;
            this.enableWhenClauseCheckBox.CheckedChanged += new System.EventHandler(this.EnableWhenClauseCheckedChanged);
            // 
            // startRelativeTimeControl
            // 
            resources.ApplyResources(this.startRelativeTimeControl, "startRelativeTimeControl");
            this.startRelativeTimeControl.Compact = true;
            this.startRelativeTimeControl.IncludeNow = false;
            this.startRelativeTimeControl.Name = "startRelativeTimeControl";
            this.startRelativeTimeControl.RelativeTimeChanged += new System.EventHandler(this.StartTimeChanged);
            // 
            // whenClauseStartLabel
            // 
            resources.ApplyResources(this.whenClauseStartLabel, "whenClauseStartLabel");
            this.whenClauseStartLabel.Name = "whenClauseStartLabel";
            // 
            // editWhenClauseButton
            // 
            resources.ApplyResources(this.editWhenClauseButton, "editWhenClauseButton");
            this.editWhenClauseButton.Name = "editWhenClauseButton";
            this.editWhenClauseButton.UseVisualStyleBackColor = true;
            this.editWhenClauseButton.Click += new System.EventHandler(this.EditWhenClauseButtonClick);
            // 
            // DataLimitingControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.editWhenClauseButton);
            this.Controls.Add(this.whenClauseStartLabel);
            this.Controls.Add(this.startRelativeTimeControl);
            this.Controls.Add(this.enableWhenClauseCheckBox);
            this.Controls.Add(this.whenClauseColumnComboBox);
            this.Controls.Add(this.whenClauseColumnLabel);
            this.Controls.Add(this.limitingMarkingsEmptyMessageTextBox);
            this.Controls.Add(this.limitingMarkingsEmptyBehaviorComboBox);
            this.Controls.Add(this.limitingMarkingsEmptyBehaviorLabel);
            this.Controls.Add(this.filteringsLabel);
            this.Controls.Add(this.filteringsListBox);
            this.Controls.Add(this.addFilteringButton);
            this.Controls.Add(this.whereClauseLabel);
            this.Controls.Add(this.whereClauseTextBox);
            this.Controls.Add(this.limitingLabel);
            this.Controls.Add(this.markingOrRadioButton);
            this.Controls.Add(this.editWhereClauseButton);
            this.Controls.Add(this.markingsListBox);
            this.Controls.Add(this.markingAndRadioButton);
            this.Controls.Add(this.addMarkingButton);
            this.Controls.Add(this.markingCombinationLabel);
            resources.ApplyResources(this, "$this");
            this.Name = "DataLimitingControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
