namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	partial class TableMasterDetailsControl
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
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableMasterDetailsControl));
			this.addGroupButton = new System.Windows.Forms.Button();
			this.deleteGroupButton = new System.Windows.Forms.Button();
			this.mappingsTreeView = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.groupContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.editGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editGroupButton = new System.Windows.Forms.Button();
			this.groupsLabel = new System.Windows.Forms.Label();
			this.addContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.columnContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.colorByExpressionsDividerLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.groupContextMenuStrip.SuspendLayout();
			this.addContextMenuStrip.SuspendLayout();
			this.columnContextMenuStrip.SuspendLayout();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// addGroupButton
			// 
			resources.ApplyResources(this.addGroupButton, "addGroupButton");
			this.addGroupButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			this.addGroupButton.Name = "addGroupButton";
			this.addGroupButton.UseVisualStyleBackColor = true;
			this.addGroupButton.Click += new System.EventHandler(this.AddGroupButton_Click);
			// 
			// deleteGroupButton
			// 
			resources.ApplyResources(this.deleteGroupButton, "deleteGroupButton");
			this.deleteGroupButton.Name = "deleteGroupButton";
			this.deleteGroupButton.UseVisualStyleBackColor = true;
			this.deleteGroupButton.Click += new System.EventHandler(this.DeleteGroupButton_Click);
			// 
			// mappingsTreeView
			// 
			resources.ApplyResources(this.mappingsTreeView, "mappingsTreeView");
			this.mappingsTreeView.ImageList = this.imageList;
			this.mappingsTreeView.LineColor = System.Drawing.Color.White;
			this.mappingsTreeView.Name = "mappingsTreeView";
			this.tableLayoutPanel.SetRowSpan(this.mappingsTreeView, 3);
			this.mappingsTreeView.ShowNodeToolTips = true;
			this.mappingsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.MappingsTreeView_AfterSelect);
			this.mappingsTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MappingsTreeView_MouseDown);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageList, "imageList");
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// groupContextMenuStrip
			// 
			this.groupContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.groupContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editGroupToolStripMenuItem,
            this.deleteGroupToolStripMenuItem});
			this.groupContextMenuStrip.Name = "contextMenuStrip1";
			resources.ApplyResources(this.groupContextMenuStrip, "groupContextMenuStrip");
			// 
			// editGroupToolStripMenuItem
			// 
			this.editGroupToolStripMenuItem.Name = "editGroupToolStripMenuItem";
			resources.ApplyResources(this.editGroupToolStripMenuItem, "editGroupToolStripMenuItem");
			this.editGroupToolStripMenuItem.Click += new System.EventHandler(this.EditGroupToolStripMenuItem_Click);
			// 
			// deleteGroupToolStripMenuItem
			// 
			this.deleteGroupToolStripMenuItem.Name = "deleteGroupToolStripMenuItem";
			resources.ApplyResources(this.deleteGroupToolStripMenuItem, "deleteGroupToolStripMenuItem");
			this.deleteGroupToolStripMenuItem.Click += new System.EventHandler(this.DeleteGroupToolStripMenuItem_Click);
			// 
			// editGroupButton
			// 
			resources.ApplyResources(this.editGroupButton, "editGroupButton");
			this.editGroupButton.Name = "editGroupButton";
			this.editGroupButton.UseVisualStyleBackColor = true;
			this.editGroupButton.Click += new System.EventHandler(this.EditButton_Click);
			// 
			// groupsLabel
			// 
			resources.ApplyResources(this.groupsLabel, "groupsLabel");
			this.groupsLabel.Name = "groupsLabel";
			// 
			// addContextMenuStrip
			// 
			this.addContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.addContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addGroupToolStripMenuItem,
            this.toolStripSeparator1});
			this.addContextMenuStrip.Name = "contextMenuStrip1";
			resources.ApplyResources(this.addContextMenuStrip, "addContextMenuStrip");
			this.addContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.AddContextMenuStrip_Opening);
			// 
			// addGroupToolStripMenuItem
			// 
			this.addGroupToolStripMenuItem.Name = "addGroupToolStripMenuItem";
			resources.ApplyResources(this.addGroupToolStripMenuItem, "addGroupToolStripMenuItem");
			this.addGroupToolStripMenuItem.Click += new System.EventHandler(this.AddGroupToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// columnContextMenuStrip
			// 
			this.columnContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.columnContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeToolStripMenuItem});
			this.columnContextMenuStrip.Name = "deleteContextMenuStrip";
			resources.ApplyResources(this.columnContextMenuStrip, "columnContextMenuStrip");
			// 
			// removeToolStripMenuItem
			// 
			this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
			resources.ApplyResources(this.removeToolStripMenuItem, "removeToolStripMenuItem");
			this.removeToolStripMenuItem.Click += new System.EventHandler(this.RemoveToolStripMenuItem_Click);
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.colorByExpressionsDividerLabel, 0, 4);
			this.tableLayoutPanel.Controls.Add(this.groupsLabel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.mappingsTreeView, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.addGroupButton, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.editGroupButton, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.deleteGroupButton, 1, 3);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// colorByExpressionsDividerLabel
			// 
			resources.ApplyResources(this.colorByExpressionsDividerLabel, "colorByExpressionsDividerLabel");
			this.tableLayoutPanel.SetColumnSpan(this.colorByExpressionsDividerLabel, 3);
			this.colorByExpressionsDividerLabel.Name = "colorByExpressionsDividerLabel";
			// 
			// TableMasterDetailsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.DoubleBuffered = true;
			this.Name = "TableMasterDetailsControl";
			this.groupContextMenuStrip.ResumeLayout(false);
			this.addContextMenuStrip.ResumeLayout(false);
			this.columnContextMenuStrip.ResumeLayout(false);
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		private System.Windows.Forms.Button addGroupButton;
		private System.Windows.Forms.Button deleteGroupButton;
		private System.Windows.Forms.TreeView mappingsTreeView;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ContextMenuStrip groupContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem editGroupToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteGroupToolStripMenuItem;
		private System.Windows.Forms.Button editGroupButton;
		private System.Windows.Forms.Label groupsLabel;
		private System.Windows.Forms.ContextMenuStrip addContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem addGroupToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ContextMenuStrip columnContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem removeToolStripMenuItem;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private LabelWithDivider colorByExpressionsDividerLabel;
	}
}
