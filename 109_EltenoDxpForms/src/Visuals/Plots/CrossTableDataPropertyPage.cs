/*
 * Edits the data settings of a cross-table plot: three axis trays hold the column, row and measure
 * expressions, and buttons open advanced axis and label-renderer dialogs. The constructor binds
 * each tray to its plot axis. It then registers UpdateControls on property triggers and runs it
 * once. OnUpdateControls enables or disables the four buttons from the current axis state. The
 * label-renderer handlers wrap their dialog in an aggregated transaction and commit it only when
 * the user confirms.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// This property/settings page allows the user to modify the data properties
	/// of a <see cref="CrossTablePlot"/> visualization.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class CrossTableDataPropertyPage : PropertyPage
	{
		/// <summary>
		/// The plot being edited; set by the public constructor and cleared in Dispose, so the
		/// handlers and OnUpdateControls assume the page has not been disposed.
		/// </summary>
		private CrossTablePlot plot;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label horizontalLabel;
		private AxisTrayControl horizontalTrayControl;
		private System.Windows.Forms.Label verticalLabel;
		private AxisTrayControl verticalTrayControl;
		private System.Windows.Forms.Label cellValuesLabel;
		private AxisTrayControl cellValuesTrayControl;
		private System.Windows.Forms.PictureBox horizontalPictureBox;
		private System.Windows.Forms.PictureBox verticalPictureBox;
		private System.Windows.Forms.PictureBox cellsPictureBox;
		private System.Windows.Forms.Button horizontalSettingsButton;
		private System.Windows.Forms.Button verticalSettingsButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel trayControlPanel;
		private System.Windows.Forms.Button horizontalLabelRendererSettingsButton;
		private System.Windows.Forms.Button verticalLabelRendererSettingsButton;

		/// <summary>
		/// Builds the controls without a plot; the plot field stays null, so Dispose skips the plot
		/// branch.
		/// </summary>
		private CrossTableDataPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new <see cref="CrossTableDataPropertyPage"/>.
		/// </summary>
		/// <param name="tablePlot">The plot this page should use.</param>
		/// <param name="topicId">The key to use when accessing localized help.</param>
		public CrossTableDataPropertyPage(CrossTablePlot tablePlot, string topicId) : base(topicId)
		{
			this.plot = tablePlot;

			InitializeComponent();

			// Each tray is bound to its own plot axis: horizontal to ColumnDataAxis, vertical to
			// RowDataAxis, cells to MeasureAxis.
			this.horizontalTrayControl.AutoSize = false;
			this.horizontalTrayControl.Init(this.plot.ColumnDataAxis);

			this.verticalTrayControl.AutoSize = false;
			this.verticalTrayControl.Init(this.plot.RowDataAxis);

			this.cellValuesTrayControl.AutoSize = false;
			this.cellValuesTrayControl.Init(this.plot.MeasureAxis);

			// Reruns UpdateControls when the data table reference changes or the row or column
			// axis expression changes, because both decide which buttons may be enabled.
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(this.plot.Data, VisualizationData.PropertyNames.DataTableReference));
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(this.plot.ColumnAxis, Axis.PropertyNames.PlotExpression));
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(this.plot.RowAxis, Axis.PropertyNames.PlotExpression));

			Connect();
			// Runs once here so the buttons match the plot before any trigger fires.
			UpdateControls();
		}

		private static void Connect()
		{
		}

		private static void Disconnect()
		{
		}

		/// <summary>
		/// Implements dispose.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.plot != null)
				{
					// Runs before the plot reference is cleared.
					Disconnect();
					this.plot = null;
				}

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Update the controls to reflect any data in the model.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// Each advanced-settings button is enabled by the dialog's own CanEdit check on the
			// matching axis.
			this.horizontalSettingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(this.plot.ColumnAxis);
			this.verticalSettingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(this.plot.RowAxis);

			SetLabelRenderingButtonEnabledState(this.plot.ColumnAxis, this.horizontalLabelRendererSettingsButton);
			SetLabelRenderingButtonEnabledState(this.plot.RowAxis, this.verticalLabelRendererSettingsButton);
		}

		private static void SetLabelRenderingButtonEnabledState(CategoricalAxisBase axis, Button button)
		{
			// All returns true for an empty list, so the Count check on the next line is what
			// rules out an axis with no expressions.
			bool usesSimpleHierarchyOrBinning = axis.PlotExpression.AxisExpressions.All(axisExpression => axisExpression.IsSimplePrunedHierarchyLevel || axisExpression.IsBinByDateTime);
			// Enabled only when the axis has at least one expression, is categorical, has no
			// error, and at least one expression is neither a simple pruned hierarchy level nor a
			// date-time binning. Example: one plain column plus one date-time binning gives All
			// false, so the button is enabled.
			button.Enabled = axis.PlotExpression.AxisExpressions.Count > 0 && axis.AxisMode == AxisMode.Categorical && !usesSimpleHierarchyOrBinning && axis.ErrorMessage == null;
		}

		/// <summary>
		/// Called when the Advanced setting button for the horizontal axis is clicked.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		private void horizontalSettingsButton_Click(object sender, EventArgs e)
		{
			using (AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.plot.ColumnAxis))
			{
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// Called when the advanced settings button for the vertical axis is clicked.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		private void verticalSettingsButton_Click(object sender, EventArgs e)
		{
			using (AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.plot.RowAxis))
			{
				dialog.ShowDialog(this);
			}
		}

		private void HorizontalLabelRendererSettingsButtonClick(object sender, EventArgs e)
		{
			// The dialog's edits to the axis go into one aggregated transaction.
			using (AggregatedTransactionHandle transactionHandle = this.plot.ColumnAxis.BeginAggregatedTransaction("Change label renderer settings"))
			{
				DialogResult result;
				using (ScaleLabelsRendererSettingsDialog dialog = new ScaleLabelsRendererSettingsDialog(this.plot.ColumnAxis, false))
				{
					result = dialog.ShowDialog(this);
				}
				// The dialog is disposed before the commit. Cancel or close leaves the handle to
				// be disposed without OldCommit.
				if (result == DialogResult.OK)
				{
					transactionHandle.OldCommit();
				}
			}
		}

		private void VerticalLabelRendererSettingsButtonClick(object sender, EventArgs e)
		{
			// Same flow as the horizontal handler, but applied to the row axis.
			using (AggregatedTransactionHandle transactionHandle = this.plot.RowAxis.BeginAggregatedTransaction("Change label renderer settings"))
			{
				DialogResult result;
				using (ScaleLabelsRendererSettingsDialog dialog = new ScaleLabelsRendererSettingsDialog(this.plot.RowAxis, false))
				{
					result = dialog.ShowDialog(this);
				}
				if (result == DialogResult.OK)
				{
					transactionHandle.OldCommit();
				}
			}
		}

		/// <summary>
		/// Creates the controls and nests them: the table layout holds one panel, which holds the
		/// labels, trays, buttons and images. Text, position and size come from the resource
		/// manager by control name. Layout is suspended until every control is added.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CrossTableDataPropertyPage));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.trayControlPanel = new System.Windows.Forms.Panel();
			this.verticalSettingsButton = new System.Windows.Forms.Button();
			this.horizontalSettingsButton = new System.Windows.Forms.Button();
			this.verticalLabelRendererSettingsButton = new System.Windows.Forms.Button();
			this.horizontalLabelRendererSettingsButton = new System.Windows.Forms.Button();
			this.horizontalLabel = new System.Windows.Forms.Label();
			this.horizontalTrayControl = new AxisTrayControl();
			this.verticalLabel = new System.Windows.Forms.Label();
			this.cellsPictureBox = new System.Windows.Forms.PictureBox();
			this.verticalTrayControl = new AxisTrayControl();
			this.verticalPictureBox = new System.Windows.Forms.PictureBox();
			this.cellValuesLabel = new System.Windows.Forms.Label();
			this.horizontalPictureBox = new System.Windows.Forms.PictureBox();
			this.cellValuesTrayControl = new AxisTrayControl();
			this.tableLayoutPanel1.SuspendLayout();
			this.trayControlPanel.SuspendLayout();
			((ISupportInitialize)this.cellsPictureBox).BeginInit();
			((ISupportInitialize)this.verticalPictureBox).BeginInit();
			((ISupportInitialize)this.horizontalPictureBox).BeginInit();
			this.SuspendLayout();
			//
			// tableLayoutPanel1
			//
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.trayControlPanel, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			//
			// trayControlPanel
			//
			this.trayControlPanel.Controls.Add(this.verticalSettingsButton);
			this.trayControlPanel.Controls.Add(this.horizontalSettingsButton);
			this.trayControlPanel.Controls.Add(this.verticalLabelRendererSettingsButton);
			this.trayControlPanel.Controls.Add(this.horizontalLabelRendererSettingsButton);
			this.trayControlPanel.Controls.Add(this.horizontalLabel);
			this.trayControlPanel.Controls.Add(this.horizontalTrayControl);
			this.trayControlPanel.Controls.Add(this.verticalLabel);
			this.trayControlPanel.Controls.Add(this.cellsPictureBox);
			this.trayControlPanel.Controls.Add(this.verticalTrayControl);
			this.trayControlPanel.Controls.Add(this.verticalPictureBox);
			this.trayControlPanel.Controls.Add(this.cellValuesLabel);
			this.trayControlPanel.Controls.Add(this.horizontalPictureBox);
			this.trayControlPanel.Controls.Add(this.cellValuesTrayControl);
			resources.ApplyResources(this.trayControlPanel, "trayControlPanel");
			this.trayControlPanel.Name = "trayControlPanel";
			//
			// verticalSettingsButton
			//
			resources.ApplyResources(this.verticalSettingsButton, "verticalSettingsButton");
			this.verticalSettingsButton.Name = "verticalSettingsButton";
			this.verticalSettingsButton.UseVisualStyleBackColor = true;
			this.verticalSettingsButton.Click += new EventHandler(this.verticalSettingsButton_Click);
			//
			// horizontalSettingsButton
			//
			resources.ApplyResources(this.horizontalSettingsButton, "horizontalSettingsButton");
			this.horizontalSettingsButton.Name = "horizontalSettingsButton";
			this.horizontalSettingsButton.UseVisualStyleBackColor = true;
			this.horizontalSettingsButton.Click += new EventHandler(this.horizontalSettingsButton_Click);
			//
			// verticalLabelRendererSettingsButton
			//
			resources.ApplyResources(this.verticalLabelRendererSettingsButton, "verticalLabelRendererSettingsButton");
			this.verticalLabelRendererSettingsButton.Name = "verticalLabelRendererSettingsButton";
			this.verticalLabelRendererSettingsButton.UseVisualStyleBackColor = true;
			this.verticalLabelRendererSettingsButton.Click += new EventHandler(this.VerticalLabelRendererSettingsButtonClick);
			//
			// horizontalLabelRendererSettingsButton
			//
			resources.ApplyResources(this.horizontalLabelRendererSettingsButton, "horizontalLabelRendererSettingsButton");
			this.horizontalLabelRendererSettingsButton.Name = "horizontalLabelRendererSettingsButton";
			this.horizontalLabelRendererSettingsButton.UseVisualStyleBackColor = true;
			this.horizontalLabelRendererSettingsButton.Click += new EventHandler(this.HorizontalLabelRendererSettingsButtonClick);
			//
			// horizontalLabel
			//
			resources.ApplyResources(this.horizontalLabel, "horizontalLabel");
			this.horizontalLabel.Name = "horizontalLabel";
			//
			// horizontalTrayControl
			//
			this.horizontalTrayControl.AllowDrop = true;
			resources.ApplyResources(this.horizontalTrayControl, "horizontalTrayControl");
			this.horizontalTrayControl.BackColor = System.Drawing.Color.White;
			this.horizontalTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.horizontalTrayControl.Centered = false;
			this.horizontalTrayControl.DisplayExpression = false;
			this.horizontalTrayControl.ExcludeExpressionAlias = false;
			this.horizontalTrayControl.Name = "horizontalTrayControl";
			this.horizontalTrayControl.PreventDrag = false;
			this.horizontalTrayControl.ShowBorder = true;
			this.horizontalTrayControl.ShowCumulativeSum = false;
			this.horizontalTrayControl.Vertical = false;
			//
			// verticalLabel
			//
			resources.ApplyResources(this.verticalLabel, "verticalLabel");
			this.verticalLabel.Name = "verticalLabel";
			//
			// cellsPictureBox
			//
			this.cellsPictureBox.Image = Properties.Resources.CrossTableCells;
			resources.ApplyResources(this.cellsPictureBox, "cellsPictureBox");
			this.cellsPictureBox.Name = "cellsPictureBox";
			this.cellsPictureBox.TabStop = false;
			//
			// verticalTrayControl
			//
			this.verticalTrayControl.AllowDrop = true;
			resources.ApplyResources(this.verticalTrayControl, "verticalTrayControl");
			this.verticalTrayControl.BackColor = System.Drawing.Color.White;
			this.verticalTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.verticalTrayControl.Centered = false;
			this.verticalTrayControl.DisplayExpression = false;
			this.verticalTrayControl.ExcludeExpressionAlias = false;
			this.verticalTrayControl.Name = "verticalTrayControl";
			this.verticalTrayControl.PreventDrag = false;
			this.verticalTrayControl.ShowBorder = true;
			this.verticalTrayControl.ShowCumulativeSum = false;
			this.verticalTrayControl.Vertical = false;
			//
			// verticalPictureBox
			//
			this.verticalPictureBox.Image = Properties.Resources.CrossTableVertical;
			resources.ApplyResources(this.verticalPictureBox, "verticalPictureBox");
			this.verticalPictureBox.Name = "verticalPictureBox";
			this.verticalPictureBox.TabStop = false;
			//
			// cellValuesLabel
			//
			resources.ApplyResources(this.cellValuesLabel, "cellValuesLabel");
			this.cellValuesLabel.Name = "cellValuesLabel";
			//
			// horizontalPictureBox
			//
			this.horizontalPictureBox.Image = Properties.Resources.CrossTableHorizontal;
			resources.ApplyResources(this.horizontalPictureBox, "horizontalPictureBox");
			this.horizontalPictureBox.Name = "horizontalPictureBox";
			this.horizontalPictureBox.TabStop = false;
			//
			// cellValuesTrayControl
			//
			this.cellValuesTrayControl.AllowDrop = true;
			resources.ApplyResources(this.cellValuesTrayControl, "cellValuesTrayControl");
			this.cellValuesTrayControl.BackColor = System.Drawing.Color.White;
			this.cellValuesTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.cellValuesTrayControl.Centered = false;
			this.cellValuesTrayControl.DisplayExpression = false;
			this.cellValuesTrayControl.ExcludeExpressionAlias = false;
			this.cellValuesTrayControl.Name = "cellValuesTrayControl";
			this.cellValuesTrayControl.PreventDrag = false;
			this.cellValuesTrayControl.ShowBorder = true;
			this.cellValuesTrayControl.ShowCumulativeSum = false;
			this.cellValuesTrayControl.Vertical = false;
			//
			// CrossTableDataPropertyPage
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "CrossTableDataPropertyPage";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.trayControlPanel.ResumeLayout(false);
			this.trayControlPanel.PerformLayout();
			((ISupportInitialize)this.cellsPictureBox).EndInit();
			((ISupportInitialize)this.verticalPictureBox).EndInit();
			((ISupportInitialize)this.horizontalPictureBox).EndInit();
			this.ResumeLayout(false);
		}
	}
}
