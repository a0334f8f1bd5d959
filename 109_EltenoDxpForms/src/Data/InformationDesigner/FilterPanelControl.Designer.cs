namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	partial class FilterPanelControl
	{
		#region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterPanelControl));
            this.filterControl = new Elteno.Dxp.Forms.Data.InformationDesigner.SourceColumnExpressionControl();
            this.actionsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.saveButton = new System.Windows.Forms.Button();
            this.saveAsButton = new System.Windows.Forms.Button();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.expandPanel = new System.Windows.Forms.TableLayoutPanel();
            this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.descriptionExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
            ((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
            this.actionsPanel.SuspendLayout();
            this.contentPanel.SuspendLayout();
            this.expandPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // filterControl
            // 
            resources.ApplyResources(this.filterControl, "filterControl");
            this.filterControl.Name = "filterControl";
            // 
            // actionsPanel
            // 
            resources.ApplyResources(this.actionsPanel, "actionsPanel");
            this.actionsPanel.Controls.Add(this.saveButton);
            this.actionsPanel.Controls.Add(this.saveAsButton);
            this.actionsPanel.MinimumSize = new System.Drawing.Size(91, 41);
            this.actionsPanel.Name = "actionsPanel";
            // 
            // saveButton
            // 
            resources.ApplyResources(this.saveButton, "saveButton");
            this.saveButton.Name = "saveButton";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // saveAsButton
            // 
            resources.ApplyResources(this.saveAsButton, "saveAsButton");
            this.saveAsButton.Name = "saveAsButton";
            this.saveAsButton.UseVisualStyleBackColor = true;
            this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
            // 
            // contentPanel
            // 
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Controls.Add(this.expandPanel);
            this.contentPanel.Controls.Add(this.filterControl);
            this.contentPanel.Name = "contentPanel";
            // 
            // expandPanel
            // 
            resources.ApplyResources(this.expandPanel, "expandPanel");
            this.expandPanel.Controls.Add(this.descriptionTextBox, 0, 1);
            this.expandPanel.Controls.Add(this.descriptionExpander, 0, 0);
            this.expandPanel.Name = "expandPanel";
            this.expandPanel.Layout += new System.Windows.Forms.LayoutEventHandler(this.expandPanel_Layout);
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.TextChanged += new System.EventHandler(this.descriptionTextBox_TextChanged);
            // 
            // descriptionExpander
            // 
            resources.ApplyResources(this.descriptionExpander, "descriptionExpander");
            this.descriptionExpander.ControlToExpand = this.descriptionTextBox;
            this.descriptionExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.descriptionExpander.Name = "descriptionExpander";
            this.descriptionExpander.Tag = "Description";
            this.descriptionExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
            // 
            // FilterPanelControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.actionsPanel);
            this.Name = "FilterPanelControl";
            this.Controls.SetChildIndex(this.actionsPanel, 0);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            ((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
            this.actionsPanel.ResumeLayout(false);
            this.actionsPanel.PerformLayout();
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.expandPanel.ResumeLayout(false);
            this.expandPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

		private SourceColumnExpressionControl filterControl;
		private System.Windows.Forms.FlowLayoutPanel actionsPanel;
        private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Panel contentPanel;
		private System.Windows.Forms.TableLayoutPanel expandPanel;
        private System.Windows.Forms.Button saveAsButton;
        private System.Windows.Forms.TextBox descriptionTextBox;
		private ExpandableHeadingControl descriptionExpander;
	}
}
