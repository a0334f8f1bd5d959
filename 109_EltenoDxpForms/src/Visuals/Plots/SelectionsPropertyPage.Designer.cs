using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class SelectionsPropertyPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needed for UI.")]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectionsPropertyPage));
			this.selectionsLabel = new System.Windows.Forms.Label();
			this.selectionsListView = new NoCheckOnDoubleClickListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.addButtonContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.markingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.filteringSchemeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.customExpressionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.addButtonContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// selectionsLabel
			// 
			resources.ApplyResources(this.selectionsLabel, "selectionsLabel");
			this.selectionsLabel.Name = "selectionsLabel";
			// 
			// selectionsListView
			// 
			resources.ApplyResources(this.selectionsListView, "selectionsListView");
			this.selectionsListView.CheckBoxes = true;
			this.selectionsListView.CheckOnDoubleClick = false;
			this.selectionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.selectionsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.selectionsListView.HideSelection = false;
			this.selectionsListView.MultiSelect = false;
			this.selectionsListView.Name = "selectionsListView";
			this.selectionsListView.ShowGroups = false;
			this.selectionsListView.ShowItemToolTips = true;
			this.selectionsListView.UseCompatibleStateImageBehavior = false;
			this.selectionsListView.View = System.Windows.Forms.View.Details;
			this.selectionsListView.ItemCheck += new ItemCheckEventHandler(this.SelectionsListViewItemCheck);
			this.selectionsListView.SelectedIndexChanged += new System.EventHandler(this.SelectionsListViewSelectedIndexChanged);
			this.selectionsListView.DoubleClick += new System.EventHandler(this.SelectionsListViewDoubleClick);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// addButtonContextMenu
			// 
			this.addButtonContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.markingToolStripMenuItem,
            this.filteringSchemeToolStripMenuItem,
            this.customExpressionToolStripMenuItem});
			this.addButtonContextMenu.Name = "addButtonContextMenu";
			resources.ApplyResources(this.addButtonContextMenu, "addButtonContextMenu");
			this.addButtonContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.AddButtonContextMenu_Opening);
			// 
			// markingToolStripMenuItem
			// 
			this.markingToolStripMenuItem.Name = "markingToolStripMenuItem";
			resources.ApplyResources(this.markingToolStripMenuItem, "markingToolStripMenuItem");
			this.markingToolStripMenuItem.Click += new System.EventHandler(this.MarkingToolStripMenuItem_Click);
			// 
			// filteringSchemeToolStripMenuItem
			// 
			this.filteringSchemeToolStripMenuItem.Name = "filteringSchemeToolStripMenuItem";
			resources.ApplyResources(this.filteringSchemeToolStripMenuItem, "filteringSchemeToolStripMenuItem");
			this.filteringSchemeToolStripMenuItem.Click += new System.EventHandler(this.FilteringSchemeToolStripMenuItem_Click);
			// 
			// customExpressionToolStripMenuItem
			// 
			this.customExpressionToolStripMenuItem.Name = "customExpressionToolStripMenuItem";
			resources.ApplyResources(this.customExpressionToolStripMenuItem, "customExpressionToolStripMenuItem");
			this.customExpressionToolStripMenuItem.Click += new System.EventHandler(this.CustomExpressionToolStripMenuItem_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.ContextMenuStrip = this.addButtonContextMenu;
			this.addButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButtonClick);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.EditButtonClick);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.MoveUpButtonClick);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.MoveDownButtonClick);
			// 
			// SelectionsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.moveDownButton);
			this.Controls.Add(this.moveUpButton);
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.selectionsListView);
			this.Controls.Add(this.selectionsLabel);
			this.Name = "SelectionsPropertyPage";
			this.addButtonContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label selectionsLabel;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private ContextMenuStrip addButtonContextMenu;
		private Button addButton;
		private Button removeButton;
		private Button editButton;
		private Button moveUpButton;
		private Button moveDownButton;
		private ToolStripMenuItem markingToolStripMenuItem;
		private ToolStripMenuItem filteringSchemeToolStripMenuItem;
		private ToolStripMenuItem customExpressionToolStripMenuItem;
		private NoCheckOnDoubleClickListView selectionsListView;
	}
}
