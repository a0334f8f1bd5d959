namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    using System.ComponentModel;

	partial class MapChartDefaultLayersControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapChartDefaultLayersControl));
            this.addButton = new System.Windows.Forms.Button();
            this.settingsButton = new System.Windows.Forms.Button();
            this.moveBackwardsButton = new System.Windows.Forms.Button();
            this.moveForwardButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.addButtonContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.defaultLayersListView = new System.Windows.Forms.ListView();
            this.titleHeader = new System.Windows.Forms.ColumnHeader();
            this.typeHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.OnAddButtonClicked);
            // 
            // settingsButton
            // 
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.OnSettingsButtonClicked);
            // 
            // moveBackwardsButton
            // 
            resources.ApplyResources(this.moveBackwardsButton, "moveBackwardsButton");
            this.moveBackwardsButton.Name = "moveBackwardsButton";
            this.moveBackwardsButton.UseVisualStyleBackColor = true;
            this.moveBackwardsButton.Click += new System.EventHandler(this.OnMoveBackwardButtonClicked);
            // 
            // moveForwardButton
            // 
            resources.ApplyResources(this.moveForwardButton, "moveForwardButton");
            this.moveForwardButton.Name = "moveForwardButton";
            this.moveForwardButton.UseVisualStyleBackColor = true;
            this.moveForwardButton.Click += new System.EventHandler(this.OnMoveForwardButtonClicked);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.OnRemoveButtonClicked);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // addButtonContextMenuStrip
            // 
            this.addButtonContextMenuStrip.Name = "addButtonContextMenuStrip";
            resources.ApplyResources(this.addButtonContextMenuStrip, "addButtonContextMenuStrip");
            this.addButtonContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnAddButtonContextMenuStripOpening);
            // 
            // defaultLayersListView
            // 
            resources.ApplyResources(this.defaultLayersListView, "defaultLayersListView");
            this.defaultLayersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.titleHeader, this.typeHeader });
            this.defaultLayersListView.FullRowSelect = true;
            this.defaultLayersListView.HideSelection = false;
            this.defaultLayersListView.Name = "defaultLayersListView";
            this.defaultLayersListView.UseCompatibleStateImageBehavior = false;
            this.defaultLayersListView.View = System.Windows.Forms.View.Details;
            this.defaultLayersListView.SelectedIndexChanged += new System.EventHandler(this.OnDefaultLayersListViewSelectedIndexChanged);
            this.defaultLayersListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDefaultLayersListViewDoubleClicked);
            // 
            // titleHeader
            // 
            resources.ApplyResources(this.titleHeader, "titleHeader");
            // 
            // typeHeader
            // 
            resources.ApplyResources(this.typeHeader, "typeHeader");
            // 
            // MapChartDefaultLayersControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.defaultLayersListView);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.moveBackwardsButton);
            this.Controls.Add(this.moveForwardButton);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.label1);
            this.Name = "MapChartDefaultLayersControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
#endregion

        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button settingsButton;
        private System.Windows.Forms.Button moveBackwardsButton;
        private System.Windows.Forms.Button moveForwardButton;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ContextMenuStrip addButtonContextMenuStrip;
        private System.Windows.Forms.ListView defaultLayersListView;
        private System.Windows.Forms.ColumnHeader titleHeader;
        private System.Windows.Forms.ColumnHeader typeHeader;
    }
}
