namespace Elteno.Dxp.Forms.Application.Administration
{
    partial class PreferencesControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreferencesControl));
            this.preferencesTreeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.treeAndPropertiesPanel = new System.Windows.Forms.Panel();
            this.treeAndPropertiesSplitter = new System.Windows.Forms.Splitter();
            this.label1 = new System.Windows.Forms.Label();
            this.groupNameLabel = new System.Windows.Forms.Label();
            this.topPanel = new System.Windows.Forms.Panel();
            this.treeAndPropertiesPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // preferencesTreeView
            // 
            resources.ApplyResources(this.preferencesTreeView, "preferencesTreeView");
            this.preferencesTreeView.HideSelection = false;
            this.preferencesTreeView.Name = "preferencesTreeView";
            this.preferencesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.preferencesTreeView_AfterSelect);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList, "imageList");
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // propertyGrid
            // 
            resources.ApplyResources(this.propertyGrid, "propertyGrid");
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // treeAndPropertiesPanel
            // 
            this.treeAndPropertiesPanel.Controls.Add(this.propertyGrid);
            this.treeAndPropertiesPanel.Controls.Add(this.treeAndPropertiesSplitter);
            this.treeAndPropertiesPanel.Controls.Add(this.preferencesTreeView);
            resources.ApplyResources(this.treeAndPropertiesPanel, "treeAndPropertiesPanel");
            this.treeAndPropertiesPanel.Name = "treeAndPropertiesPanel";
            // 
            // treeAndPropertiesSplitter
            // 
            resources.ApplyResources(this.treeAndPropertiesSplitter, "treeAndPropertiesSplitter");
            this.treeAndPropertiesSplitter.Name = "treeAndPropertiesSplitter";
            this.treeAndPropertiesSplitter.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupNameLabel
            // 
            resources.ApplyResources(this.groupNameLabel, "groupNameLabel");
            this.groupNameLabel.Name = "groupNameLabel";
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.label1);
            this.topPanel.Controls.Add(this.groupNameLabel);
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Name = "topPanel";
            // 
            // PreferencesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeAndPropertiesPanel);
            this.Controls.Add(this.topPanel);
            this.Name = "PreferencesControl";
            this.treeAndPropertiesPanel.ResumeLayout(false);
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView preferencesTreeView;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        private System.Windows.Forms.Panel treeAndPropertiesPanel;
        private System.Windows.Forms.Splitter treeAndPropertiesSplitter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label groupNameLabel;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Panel topPanel;
    }
}
