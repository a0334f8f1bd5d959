using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	internal partial class CheckedFilterValueControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		private CheckedListBox checkedListBox;
		private Panel panelCheckedListBox;
		private Panel panelTreeView;
		private TreeView treeView;
		private TableLayoutPanel tableLayoutPanelInProgress;
		private Button buttonFilterValuesLoadingCancel;
		private PictureBox pictureBoxFilterValuesLoadingSpinner;
		private SplitContainer splitContainer;
		private Button buttonDeselectAllFilterValues;
		private Button buttonSelectAllFilterValues;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CheckedFilterValueControl));
			this.checkedListBox = new CheckedListBox();
			this.panelCheckedListBox = new Panel();
			this.panelTreeView = new Panel();
			this.treeView = new TreeView();
			this.tableLayoutPanelInProgress = new TableLayoutPanel();
			this.buttonFilterValuesLoadingCancel = new Button();
			this.pictureBoxFilterValuesLoadingSpinner = new PictureBox();
			this.splitContainer = new SplitContainer();
			this.buttonDeselectAllFilterValues = new Button();
			this.buttonSelectAllFilterValues = new Button();
			this.panelCheckedListBox.SuspendLayout();
			this.panelTreeView.SuspendLayout();
			this.tableLayoutPanelInProgress.SuspendLayout();
			((ISupportInitialize)(this.pictureBoxFilterValuesLoadingSpinner)).BeginInit();
			((ISupportInitialize)(this.splitContainer)).BeginInit();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// checkedListBox
			// 
			this.checkedListBox.CheckOnClick = true;
			resources.ApplyResources(this.checkedListBox, "checkedListBox");
			this.checkedListBox.FormattingEnabled = true;
			this.checkedListBox.Name = "checkedListBox";
			this.checkedListBox.ItemCheck += new ItemCheckEventHandler(this.CheckedListBox_ItemCheck);
			// 
			// panelCheckedListBox
			// 
			this.panelCheckedListBox.Controls.Add(this.checkedListBox);
			resources.ApplyResources(this.panelCheckedListBox, "panelCheckedListBox");
			this.panelCheckedListBox.Name = "panelCheckedListBox";
			// 
			// panelTreeView
			// 
			this.panelTreeView.Controls.Add(this.treeView);
			resources.ApplyResources(this.panelTreeView, "panelTreeView");
			this.panelTreeView.Name = "panelTreeView";
			// 
			// treeView
			// 
			this.treeView.CheckBoxes = true;
			resources.ApplyResources(this.treeView, "treeView");
			this.treeView.Name = "treeView";
			this.treeView.AfterCheck += new TreeViewEventHandler(this.TreeView_AfterCheck);
			// 
			// tableLayoutPanelInProgress
			// 
			resources.ApplyResources(this.tableLayoutPanelInProgress, "tableLayoutPanelInProgress");
			this.tableLayoutPanelInProgress.Controls.Add(this.buttonFilterValuesLoadingCancel, 0, 2);
			this.tableLayoutPanelInProgress.Controls.Add(this.pictureBoxFilterValuesLoadingSpinner, 0, 1);
			this.tableLayoutPanelInProgress.Name = "tableLayoutPanelInProgress";
			// 
			// buttonFilterValuesLoadingCancel
			// 
			resources.ApplyResources(this.buttonFilterValuesLoadingCancel, "buttonFilterValuesLoadingCancel");
			this.buttonFilterValuesLoadingCancel.Name = "buttonFilterValuesLoadingCancel";
			this.buttonFilterValuesLoadingCancel.UseVisualStyleBackColor = true;
			this.buttonFilterValuesLoadingCancel.Click += new System.EventHandler(this.ButtonFilterValuesLoadingCancel_Click);
			// 
			// pictureBoxFilterValuesLoadingSpinner
			// 
			resources.ApplyResources(this.pictureBoxFilterValuesLoadingSpinner, "pictureBoxFilterValuesLoadingSpinner");
			this.pictureBoxFilterValuesLoadingSpinner.Name = "pictureBoxFilterValuesLoadingSpinner";
			this.pictureBoxFilterValuesLoadingSpinner.TabStop = false;
			// 
			// splitContainer
			// 
			resources.ApplyResources(this.splitContainer, "splitContainer");
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.buttonDeselectAllFilterValues);
			this.splitContainer.Panel2.Controls.Add(this.buttonSelectAllFilterValues);
			// 
			// buttonDeselectAllFilterValues
			// 
			resources.ApplyResources(this.buttonDeselectAllFilterValues, "buttonDeselectAllFilterValues");
			this.buttonDeselectAllFilterValues.Name = "buttonDeselectAllFilterValues";
			this.buttonDeselectAllFilterValues.UseVisualStyleBackColor = true;
			this.buttonDeselectAllFilterValues.Click += new System.EventHandler(this.ButtonSelectDeselectAllFilterValues_Click);
			// 
			// buttonSelectAllFilterValues
			// 
			resources.ApplyResources(this.buttonSelectAllFilterValues, "buttonSelectAllFilterValues");
			this.buttonSelectAllFilterValues.Name = "buttonSelectAllFilterValues";
			this.buttonSelectAllFilterValues.UseVisualStyleBackColor = true;
			this.buttonSelectAllFilterValues.Click += new System.EventHandler(this.ButtonSelectDeselectAllFilterValues_Click);
			// 
			// CheckedFilterValueControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.tableLayoutPanelInProgress);
			this.Controls.Add(this.panelTreeView);
			this.Controls.Add(this.panelCheckedListBox);
			this.Name = "CheckedFilterValueControl";
			this.panelCheckedListBox.ResumeLayout(false);
			this.panelTreeView.ResumeLayout(false);
			this.tableLayoutPanelInProgress.ResumeLayout(false);
			((ISupportInitialize)(this.pictureBoxFilterValuesLoadingSpinner)).EndInit();
			this.splitContainer.Panel2.ResumeLayout(false);
			((ISupportInitialize)(this.splitContainer)).EndInit();
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
