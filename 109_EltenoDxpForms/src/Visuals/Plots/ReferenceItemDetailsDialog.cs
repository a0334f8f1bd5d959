/*
 * Shows a modal grid of a reference curve's or reference point's detail items, where the user
 * toggles each item's label and tooltip visibility and picks a value formatter for items that
 * support one. A static EditDetails opens an aggregated transaction on the reference item and
 * builds the dialog over its Details and the plot's base table. It then commits the transaction if
 * the dialog closes with OK and rolls it back otherwise. The grid binds straight to the detail
 * items, so check-box and formatter edits land on them while the dialog is open, and the
 * transaction decides whether they are kept. Selection changes decide whether the formatting
 * button is enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    using Elteno.Dxp.Application.Visuals.FittingModels;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Formatters;
    using Elteno.Dxp.Forms.Data.Formatter;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Dialog for editing reference curve details.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class ReferenceItemDetailsDialog : Form
    {
        /// <summary>
        /// Base table of the owning visualization's plot data model, handed on to FormattingDialog
        /// when a formatter is edited.
        /// </summary>
        private readonly DataTable dataTable;

        /// <summary>
        /// Holds the designer-created components, such as the binding source, and is disposed in
        /// Dispose.
        /// </summary>
        private IContainer components;
        private Label label1;
        private Button cancelButton;
        private Button okButton;
        private Button formatValuesButton;
        private Button helpButton;
        private DataGridView settingsDataGridView;
        private DxpHelpProvider helpProvider;
        private BindingSource curveDetailBindingSource;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
        private DataGridViewTextBoxColumn displayNameDataGridViewTextBoxColumn;
        private DataGridViewCheckBoxColumn showInLabelDataGridViewCheckBoxColumn;
        private DataGridViewCheckBoxColumn showInTooltipDataGridViewCheckBoxColumn;

        /// <summary>
        /// Creates a new instance of the <see cref="ReferenceItemDetailsDialog"/> class.
        /// </summary>
        public ReferenceItemDetailsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens a dialog to edit the details of a reference curve
        /// </summary>
        /// <param name="owner">The dialog owner</param>
        /// <param name="referenceCurve">The reference curve to edit</param>
        public static void EditDetails(IWin32Window owner, ReferenceCurve referenceCurve)
        {
            // Opened before the dialog is shown, so every change made through the grid and the
            // formatting dialog falls under one transaction that the dialog result commits or
            // rolls back.
            var transaction = referenceCurve.BeginAggregatedTransaction("Edit curve details");
            // The visualization ancestor supplies the base table that the formatting dialog works
            // against.
            var v = referenceCurve.Context.GetAncestor<Elteno.Dxp.Application.Visuals.Visualization>();
            var dlg = new ReferenceItemDetailsDialog(referenceCurve.Details, v.PlotDataModel.BaseTable);
            if (dlg.ShowDialog(owner) == DialogResult.OK)
            {
                transaction.Commit();
            }
            else
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Opens a dialog to edit the details of a reference point
        /// </summary>
        /// <param name="owner">The dialog owner</param>
        /// <param name="referencePoint">The reference point to edit</param>
        public static void EditDetails(IWin32Window owner, ReferencePoint referencePoint)
        {
            // Same flow as the curve overload, applied to the reference point's details.
            var transaction = referencePoint.BeginAggregatedTransaction("Edit curve details");
            var v = referencePoint.Context.GetAncestor<Elteno.Dxp.Application.Visuals.Visualization>();
            var dlg = new ReferenceItemDetailsDialog(referencePoint.Details, v.PlotDataModel.BaseTable);
            if (dlg.ShowDialog(owner) == DialogResult.OK)
            {
                transaction.Commit();
            }
            else
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Used only by EditDetails; both arguments must be non-null.
        /// </summary>
        private ReferenceItemDetailsDialog(ReferenceDetailItemCollection detailCollection, DataTable dataTable)
            : this()
        {
            Robustness.ValidateArgumentNotNull(nameof(detailCollection), detailCollection);
            Robustness.ValidateArgumentNotNull(nameof(dataTable), dataTable);

            this.dataTable = dataTable;
            // The grid gets a list of the same item objects, which replaces the binding source set
            // at design time. Grid edits write to those items, while the list's membership is
            // fixed when the dialog opens.
            var elements = new List<ReferenceDetailItem>(detailCollection);
            this.settingsDataGridView.DataSource = elements;
        }

        /// <summary>
        /// MultiSelect is off and rows are selected whole, so the first selected row is the only
        /// one. The result is null when nothing is selected or the row is not bound to a
        /// ReferenceDetailItem.
        /// </summary>
        private ReferenceDetailItem SelectedCurveDetail =>
            this.settingsDataGridView.SelectedRows != null && this.settingsDataGridView.SelectedRows.Count > 0
                ? this.settingsDataGridView.SelectedRows[0].DataBoundItem as ReferenceDetailItem
                : null;

        /// <summary>
        /// Raises the <see cref="Control.Load" /> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.UpdateUI();
        }

        private void UpdateUI()
        {
            // The button is enabled only when the selected item supports a formatter and returns
            // one.
            formatValuesButton.Enabled = CurrentFormatter != null;
        }

        /// <summary>
        /// Returns null when no row is selected or the item does not support a formatter. The
        /// setter writes to the selected item and does nothing without a selection.
        /// </summary>
        private IDataFormatter CurrentFormatter
        {
            get
            {
                if (this.SelectedCurveDetail == null)
                {
                    return null;
                }

                if (!this.SelectedCurveDetail.SupportsFormatter)
                {
                    return null;
                }

                return this.SelectedCurveDetail.GetCurrentFormatter();
            }

            set
            {
                if (this.SelectedCurveDetail != null)
                {
                    this.SelectedCurveDetail.Formatter = value;
                }
            }
        }

        /// <summary>
        /// Tells FormattingDialog what kind of values it formats: Real for curve expression
        /// details, the variable's own type for result variable details, otherwise Undefined.
        /// </summary>
        private DataType CurrentFormatterDataType
        {
            get
            {
                var res = this.SelectedCurveDetail;
                if (res is CurveExpressionWithValuesReferenceItemDetail)
                {
                    return DataType.Real;
                }

                var resVar = res as ResultVariableReferenceItemDetail;
                if (resVar != null)
                {
                    return resVar.ResultVariableDataType;
                }

                return DataType.Undefined;
            }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// The item's formatter is replaced only when the formatting dialog returns OK.
        /// </summary>
        private void formatValuesButton_Click(object sender, EventArgs e)
        {
            var formatter = this.CurrentFormatter;
            if (formatter != null)
            {
                var dlg = new FormattingDialog(dataTable, CurrentFormatterDataType, formatter);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.CurrentFormatter = dlg.Formatter;
                }
            }
        }

        private void settingsDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        /// <summary>
        /// A check-box cell otherwise keeps its new value pending until the cell loses focus.
        /// Committing on every dirty change pushes each toggle to the bound item at once, so it is
        /// in place before OK commits the transaction.
        /// </summary>
        private void settingsDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            this.settingsDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from resources. The OK and Cancel buttons carry the DialogResult
        /// values that ShowDialog hands back to EditDetails. With AutoGenerateColumns off, the grid
        /// shows only the three columns bound to DisplayName, ShowInLabel and ShowInTooltip, and
        /// the name column is read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(ReferenceItemDetailsDialog));
            this.label1 = new Label();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.formatValuesButton = new Button();
            this.helpButton = new Button();
            this.settingsDataGridView = new DataGridView();
            this.displayNameDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.showInLabelDataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
            this.showInTooltipDataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
            this.curveDetailBindingSource = new BindingSource(this.components);
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
            this.dataGridViewCheckBoxColumn2 = new DataGridViewCheckBoxColumn();
            this.helpProvider = new DxpHelpProvider();
            ((ISupportInitialize)this.settingsDataGridView).BeginInit();
            ((ISupportInitialize)this.curveDetailBindingSource).BeginInit();
            this.SuspendLayout();

            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, (bool)resources.GetObject("label1.ShowHelp"));

            // cancelButton
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
            this.cancelButton.UseVisualStyleBackColor = true;

            // okButton
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.helpProvider.SetShowHelp(this.okButton, (bool)resources.GetObject("okButton.ShowHelp"));
            this.okButton.UseVisualStyleBackColor = true;

            // formatValuesButton
            resources.ApplyResources(this.formatValuesButton, "formatValuesButton");
            this.formatValuesButton.Name = "formatValuesButton";
            this.helpProvider.SetShowHelp(this.formatValuesButton, (bool)resources.GetObject("formatValuesButton.ShowHelp"));
            this.formatValuesButton.UseVisualStyleBackColor = true;
            this.formatValuesButton.Click += new EventHandler(this.formatValuesButton_Click);

            // helpButton
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.helpButton_Click);

            // settingsDataGridView
            this.settingsDataGridView.AllowUserToAddRows = false;
            this.settingsDataGridView.AllowUserToDeleteRows = false;
            this.settingsDataGridView.AllowUserToOrderColumns = true;
            this.settingsDataGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.settingsDataGridView, "settingsDataGridView");
            this.settingsDataGridView.AutoGenerateColumns = false;
            this.settingsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.settingsDataGridView.Columns.AddRange(new DataGridViewColumn[]
            {
                this.displayNameDataGridViewTextBoxColumn,
                this.showInLabelDataGridViewCheckBoxColumn,
                this.showInTooltipDataGridViewCheckBoxColumn
            });
            this.settingsDataGridView.DataSource = this.curveDetailBindingSource;
            this.settingsDataGridView.MultiSelect = false;
            this.settingsDataGridView.Name = "settingsDataGridView";
            this.settingsDataGridView.RowHeadersVisible = false;
            this.settingsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.settingsDataGridView.StandardTab = true;
            this.helpProvider.SetShowHelp(this.settingsDataGridView, (bool)resources.GetObject("settingsDataGridView.ShowHelp"));
            this.settingsDataGridView.CurrentCellDirtyStateChanged += new EventHandler(this.settingsDataGridView_CurrentCellDirtyStateChanged);
            this.settingsDataGridView.SelectionChanged += new EventHandler(this.settingsDataGridView_SelectionChanged);

            // displayNameDataGridViewTextBoxColumn
            this.displayNameDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.displayNameDataGridViewTextBoxColumn.DataPropertyName = "DisplayName";
            resources.ApplyResources(this.displayNameDataGridViewTextBoxColumn, "displayNameDataGridViewTextBoxColumn");
            this.displayNameDataGridViewTextBoxColumn.Name = "displayNameDataGridViewTextBoxColumn";
            this.displayNameDataGridViewTextBoxColumn.ReadOnly = true;

            // showInLabelDataGridViewCheckBoxColumn
            this.showInLabelDataGridViewCheckBoxColumn.DataPropertyName = "ShowInLabel";
            resources.ApplyResources(this.showInLabelDataGridViewCheckBoxColumn, "showInLabelDataGridViewCheckBoxColumn");
            this.showInLabelDataGridViewCheckBoxColumn.Name = "showInLabelDataGridViewCheckBoxColumn";

            // showInTooltipDataGridViewCheckBoxColumn
            this.showInTooltipDataGridViewCheckBoxColumn.DataPropertyName = "ShowInTooltip";
            resources.ApplyResources(this.showInTooltipDataGridViewCheckBoxColumn, "showInTooltipDataGridViewCheckBoxColumn");
            this.showInTooltipDataGridViewCheckBoxColumn.Name = "showInTooltipDataGridViewCheckBoxColumn";

            // curveDetailBindingSource
            this.curveDetailBindingSource.DataSource = typeof(ReferenceDetailItem);

            // dataGridViewTextBoxColumn1
            this.dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn1.DataPropertyName = "DisplayName";
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;

            // dataGridViewCheckBoxColumn1
            this.dataGridViewCheckBoxColumn1.DataPropertyName = "ShowInLabel";
            resources.ApplyResources(this.dataGridViewCheckBoxColumn1, "dataGridViewCheckBoxColumn1");
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";

            // dataGridViewCheckBoxColumn2
            this.dataGridViewCheckBoxColumn2.DataPropertyName = "ShowInTooltip";
            resources.ApplyResources(this.dataGridViewCheckBoxColumn2, "dataGridViewCheckBoxColumn2");
            this.dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";

            // helpProvider
            resources.ApplyResources(this.helpProvider, "helpProvider");

            // ReferenceItemDetailsDialog
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.settingsDataGridView);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.formatValuesButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label1);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReferenceItemDetailsDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)this.settingsDataGridView).EndInit();
            ((ISupportInitialize)this.curveDetailBindingSource).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
