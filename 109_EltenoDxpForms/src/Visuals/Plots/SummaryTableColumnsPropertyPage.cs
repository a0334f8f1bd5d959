/*
 * Edits which data columns a summary table shows, along with its category axis and its auto-add
 * option, and keeps these controls in step with the plot. The constructor binds a column selector
 * and an axis tray to the plot. It also registers UpdateControls to run when the column list, the
 * data table reference or the auto-add flag changes. Each selector event writes its change back to
 * plot.Columns in one transaction, and most wrap that in SupressUpdate so the refresh it causes
 * leaves the selector alone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System.Drawing;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	class SummaryTableColumnsPropertyPage : PropertyPage {
		SummaryTable plot;

		System.ComponentModel.IContainer components;
		SelectColumnsControl selectColumns;
		Button categorizationSettingsButton;
		AxisTrayControl categorizationTrayControl;
		Label categorizationLabel;
		Panel axisPanel;
		CheckBox autoAddNewColumns;
		TableLayoutPanel tableLayoutPanel1;

		SummaryTableColumnsPropertyPage() {
			InitializeComponent();
		}

		public SummaryTableColumnsPropertyPage(SummaryTable plot, string topicId)
			: base(topicId) {
			InitializeComponent();

			// With a null plot the page keeps bare controls and never registers the trigger or
			// calls UpdateControls.
			if (plot == null) return;

			// Only columns with a simple data type are offered; this replaces the null predicate
			// set in InitializeComponent, so it must run after it.
			selectColumns.ColumnIncludePredicate = column => column.Properties.DataType.IsSimple;
			this.plot = plot;
			this.categorizationTrayControl.AutoSize = false;
			this.categorizationTrayControl.Init(plot.CategoryAxis);
			// A change to any of these three properties reruns UpdateControls, which reloads the
			// selector, the button state and the checkbox from the plot.
			EventManager.AddEventHandler(UpdateControls,
				Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this.plot.Columns, SummaryTableVisibleColumnCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(plot.Data, VisualizationData.PropertyNames.DataTableReference),
				Trigger.CreatePropertyTrigger(this.plot, SummaryTable.PropertyNames.AutoAddNewColumns)));
			UpdateControls();
		}


		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) components.Dispose();
				plot = null;
			}

			base.Dispose(disposing);
		}

		protected override void OnUpdateControls() {
			UpdateAvailableColumns();
			this.categorizationSettingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(plot.CategoryAxis);
			this.autoAddNewColumns.Checked = plot.AutoAddNewColumns;
		}

		/// <summary>
		/// True while the page writes its own edit to the plot; UpdateAvailableColumns then leaves
		/// the selector as it is.
		/// </summary>
		bool suppressUpdateFlag;
		private void UpdateAvailableColumns() {
			var dt = plot.Data.DataTableReference;
			// With no data table the selector is disabled and not reinitialized.
			selectColumns.Enabled = dt != null;
			if (!this.suppressUpdateFlag && dt != null && this.plot != null) {
				selectColumns.Init(dt, this.PlotExpressions);
			}
		}

		private PlotExpressionParsed PlotExpressions
		{
			get
			{
				// Appends one continuous column term per plot column in the plot's order; for
				// example, columns A and B give an expression over A, then B.
				var expr = PlotExpressionParsed.EmptyContinuous;
				foreach (var column in this.plot.Columns)
					expr = expr.Add(PlotExpressionParsed.ColumnContinuous(column.DataColumn.QualifiedName));
				return expr;
			}
		}

		private void selectColumns_ExpressionsChanged(object sender, EventArgs e) {
			if (IsUpdating) return;

			// Rebuilds the whole list from the selector's current expressions; unlike the other
			// handlers, this one does not set the suppress flag.
			plot.Transactions.ExecuteTransaction(() =>
			{
				plot.Columns.Clear();
				foreach (var column in selectColumns.Expressions.AxisExpressions)
					plot.Columns.AddNew(column.FirstColumnNameQualified.Name);
			});
		}

		private void selectColumns_ExpressionsAdded(object sender, SelectColumnsControl.ExpressionListEventArgs e) {
			if (IsUpdating) return;

			using (new SupressUpdate(this)) {
				this.plot.Transactions.ExecuteTransaction(() => {
					// The plain names are added together, so the whole addition is one
					// transaction.
					var columns = new List<string>(e.Expressions.AxisExpressions.Count);
					foreach (var column in e.Expressions.ColumnNamesQualified)
						columns.Add(column.Name);
					plot.Columns.AddRange(columns);
				});
			}
		}

		private void selectColumns_ExpressionsAllRemoved(object sender, EventArgs e) {
			if (IsUpdating) return;

			using (new SupressUpdate(this)) {
				this.plot.Transactions.ExecuteTransaction(() => plot.Columns.Clear());
			}
		}

		private void selectColumns_ExpressionsMovedDown(object sender, SelectColumnsControl.IndexListEventArgs e) {
			if (IsUpdating) return;

			using (new SupressUpdate(this)) {
				// The selector's indices are passed straight through, so they must match positions
				// in plot.Columns.
				this.plot.Transactions.ExecuteTransaction(() => plot.Columns.MoveDown(e.Indices));
			}
		}

		private void selectColumns_ExpressionsMovedUp(object sender, SelectColumnsControl.IndexListEventArgs e) {
			if (IsUpdating) return;

			using (new SupressUpdate(this)) {
				this.plot.Transactions.ExecuteTransaction(() => plot.Columns.MoveUp(e.Indices));
			}
		}

		private void selectColumns_ExpressionsRemoved(object sender, SelectColumnsControl.IndexListEventArgs e) {
			if (IsUpdating) return;

			using (new SupressUpdate(this)) {
				this.plot.Transactions.ExecuteTransaction(() => plot.Columns.Remove(e.Indices));
			}
		}

		private void categorizationSettingsButton_Click(object sender, EventArgs e) {
			using (var d = new AxisAdvancedSettingsDialog(plot.CategoryAxis)) {
				d.ShowDialog(this);
			}
		}

		private void autoAddNewColumns_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) return;

			using (new SupressUpdate(this)) {
				this.plot.Transactions.ExecuteTransaction(() => plot.AutoAddNewColumns = autoAddNewColumns.Checked);
			}
		}

		private void InitializeComponent() {
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryTableColumnsPropertyPage));
			this.selectColumns = new SelectColumnsControl();
			this.categorizationSettingsButton = new Button();
			this.categorizationTrayControl = new AxisTrayControl();
			this.categorizationLabel = new Label();
			this.axisPanel = new Panel();
			this.autoAddNewColumns = new CheckBox();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.axisPanel.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// selectColumns
			resources.ApplyResources(this.selectColumns, "selectColumns");
			this.selectColumns.ColumnIncludePredicate = null;
			this.selectColumns.Name = "selectColumns";
			this.selectColumns.SecondaryDataTables = (IList<Elteno.Dxp.Data.DataTable>)resources.GetObject("selectColumns.SecondaryDataTables");
			this.selectColumns.ShowDateParts = false;
			this.selectColumns.ShowHierarchies = false;
			this.selectColumns.ShowMoveUpDown = true;
			this.selectColumns.ShowVirtualColumns = false;
			this.selectColumns.UseFilter = true;
			this.selectColumns.ExpressionsAdded += new EventHandler<SelectColumnsControl.ExpressionListEventArgs>(this.selectColumns_ExpressionsAdded);
			this.selectColumns.ExpressionsAllRemoved += new EventHandler(this.selectColumns_ExpressionsAllRemoved);
			this.selectColumns.ExpressionsChanged += new EventHandler<SelectColumnsControl.UseHeuristicsEventArgs>(this.selectColumns_ExpressionsChanged);
			this.selectColumns.ExpressionsMovedDown += new EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsMovedDown);
			this.selectColumns.ExpressionsMovedUp += new EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsMovedUp);
			this.selectColumns.ExpressionsRemoved += new EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsRemoved);
			// categorizationSettingsButton
			resources.ApplyResources(this.categorizationSettingsButton, "categorizationSettingsButton");
			this.categorizationSettingsButton.Name = "categorizationSettingsButton";
			this.categorizationSettingsButton.UseVisualStyleBackColor = true;
			this.categorizationSettingsButton.Click += new EventHandler(this.categorizationSettingsButton_Click);
			// categorizationTrayControl
			this.categorizationTrayControl.AllowDrop = true;
			resources.ApplyResources(this.categorizationTrayControl, "categorizationTrayControl");
			this.categorizationTrayControl.BackColor = Color.White;
			this.categorizationTrayControl.BorderColor = SystemColors.ActiveBorder;
			this.categorizationTrayControl.Centered = false;
			this.categorizationTrayControl.DisplayExpression = false;
			this.categorizationTrayControl.ExcludeExpressionAlias = false;
			this.categorizationTrayControl.Name = "categorizationTrayControl";
			this.categorizationTrayControl.PreventDrag = false;
			this.categorizationTrayControl.ShowBorder = true;
			this.categorizationTrayControl.ShowCumulativeSum = false;
			this.categorizationTrayControl.Vertical = false;
			// categorizationLabel
			resources.ApplyResources(this.categorizationLabel, "categorizationLabel");
			this.categorizationLabel.Name = "categorizationLabel";
			// axisPanel
			this.axisPanel.Controls.Add(this.autoAddNewColumns);
			this.axisPanel.Controls.Add(this.categorizationTrayControl);
			this.axisPanel.Controls.Add(this.categorizationSettingsButton);
			this.axisPanel.Controls.Add(this.categorizationLabel);
			resources.ApplyResources(this.axisPanel, "axisPanel");
			this.axisPanel.Name = "axisPanel";
			// autoAddNewColumns
			resources.ApplyResources(this.autoAddNewColumns, "autoAddNewColumns");
			this.autoAddNewColumns.Name = "autoAddNewColumns";
			this.autoAddNewColumns.UseVisualStyleBackColor = true;
			this.autoAddNewColumns.CheckedChanged += new EventHandler(this.autoAddNewColumns_CheckedChanged);
			// tableLayoutPanel1
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.axisPanel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.selectColumns, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// SummaryTableColumnsPropertyPage
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "SummaryTableColumnsPropertyPage";
			this.axisPanel.ResumeLayout(false);
			this.axisPanel.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Restores the saved value on Dispose rather than clearing it, so scopes can nest: an
		/// inner scope restores true, and only the outer one restores false.
		/// </summary>
		class SupressUpdate : IDisposable {
			SummaryTableColumnsPropertyPage page;
			bool previousSuppressValue;

			public SupressUpdate(SummaryTableColumnsPropertyPage page) {
				this.page = page;
				this.previousSuppressValue = this.page.suppressUpdateFlag;
				this.page.suppressUpdateFlag = true;
			}

			public void Dispose() {
				page.suppressUpdateFlag = previousSuppressValue;
			}
		}
	}
}
