using Elteno.Dxp.Forms.Data.DataProperties;
namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    partial class ColumnPanelControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(ColumnPanelControl));
            System.Windows.Forms.Label dataTypeLabel;
            this.actionsPanel = new global::System.Windows.Forms.FlowLayoutPanel();
            this.saveButton = new global::System.Windows.Forms.Button();
            this.saveAsButton = new global::System.Windows.Forms.Button();
            this.contentPanel = new global::System.Windows.Forms.Panel();
            this.expandPanel = new global::System.Windows.Forms.TableLayoutPanel();
            this.filterControl = new global::Elteno.Dxp.Forms.Data.InformationDesigner.SourceColumnExpressionControl();
            this.dataPropertiesExpander = new global::Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
            this.panel2 = new global::System.Windows.Forms.Panel();
            this.dataPropertiesControl = new global::Elteno.Dxp.Forms.Data.DataProperties.DataPropertiesControl();
            this.panel3 = new global::System.Windows.Forms.Panel();
            this.columnAggregationControl1 = new global::Elteno.Dxp.Forms.Data.InformationDesigner.ColumnAggregationControl();
            this.aggrExpander = new global::Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
            this.filterExpander = new global::Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
            this.descriptionExpander = new global::Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
            this.descriptionTextBox = new global::Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.vipPanel = new global::System.Windows.Forms.Panel();
            this.dataTypeCombo = new global::System.Windows.Forms.ComboBox();
            this.sourceCols = new global::Elteno.Dxp.Forms.Data.InformationDesigner.SourceColumnExpressionControl();
            dataTypeLabel = new global::System.Windows.Forms.Label();
            ((global::System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
            this.actionsPanel.SuspendLayout();
            this.contentPanel.SuspendLayout();
            this.expandPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.vipPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataTypeLabel
            // 
            resources.ApplyResources(dataTypeLabel, "dataTypeLabel");
            dataTypeLabel.Name = "dataTypeLabel";
            // 
            // actionsPanel
            // 
            resources.ApplyResources(this.actionsPanel, "actionsPanel");
            this.actionsPanel.Controls.Add(this.saveButton);
            this.actionsPanel.Controls.Add(this.saveAsButton);
            this.actionsPanel.MinimumSize = new global::System.Drawing.Size(91, 41);
            this.actionsPanel.Name = "actionsPanel";
            // 
            // saveButton
            // 
            resources.ApplyResources(this.saveButton, "saveButton");
            this.saveButton.Name = "saveButton";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new global::System.EventHandler(this.saveButton_Click);
            // 
            // saveAsButton
            // 
            resources.ApplyResources(this.saveAsButton, "saveAsButton");
            this.saveAsButton.Name = "saveAsButton";
            this.saveAsButton.UseVisualStyleBackColor = true;
            this.saveAsButton.Click += new global::System.EventHandler(this.saveAsButton_Click);
            // 
            // contentPanel
            // 
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Controls.Add(this.expandPanel);
            this.contentPanel.Controls.Add(this.vipPanel);
            this.contentPanel.Controls.Add(this.sourceCols);
            this.contentPanel.Name = "contentPanel";
            // 
            // expandPanel
            // 
            resources.ApplyResources(this.expandPanel, "expandPanel");
            this.expandPanel.Controls.Add(this.filterControl, 0, 3);
            this.expandPanel.Controls.Add(this.dataPropertiesExpander, 0, 6);
            this.expandPanel.Controls.Add(this.panel3, 0, 5);
            this.expandPanel.Controls.Add(this.aggrExpander, 0, 4);
            this.expandPanel.Controls.Add(this.filterExpander, 0, 2);
            this.expandPanel.Controls.Add(this.descriptionExpander, 0, 0);
            this.expandPanel.Controls.Add(this.descriptionTextBox, 0, 1);
            this.expandPanel.Controls.Add(this.panel2, 0, 7);
            this.expandPanel.Name = "expandPanel";
            this.expandPanel.TabStop = true;
            this.expandPanel.Layout += new global::System.Windows.Forms.LayoutEventHandler(this.expandPanel_Layout);
            // 
            // filterControl
            // 
            resources.ApplyResources(this.filterControl, "filterControl");
            this.filterControl.Name = "filterControl";
            this.filterControl.ValidateColumnsUsedInExpression = true;
            // 
            // dataPropertiesExpander
            // 
            resources.ApplyResources(this.dataPropertiesExpander, "dataPropertiesExpander");
            this.dataPropertiesExpander.ControlToExpand = this.panel2;
            this.dataPropertiesExpander.DesignExperience = global::Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
            this.dataPropertiesExpander.HeadingFont = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold);
            this.dataPropertiesExpander.Name = "dataPropertiesExpander";
            this.dataPropertiesExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
            // 
            // panel2
            // 
            this.panel2.BackColor = global::System.Drawing.Color.Transparent;
            this.panel2.Controls.Add(this.dataPropertiesControl);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            this.panel2.TabStop = true;
            // 
            // dataPropertiesControl
            // 
            this.dataPropertiesControl.BackColor = global::System.Drawing.Color.Transparent;
            resources.ApplyResources(this.dataPropertiesControl, "dataPropertiesControl");
            this.dataPropertiesControl.Element = null;
            this.dataPropertiesControl.Name = "dataPropertiesControl";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.BackColor = global::System.Drawing.Color.Transparent;
            this.panel3.Controls.Add(this.columnAggregationControl1);
            this.panel3.Name = "panel3";
            this.panel3.TabStop = true;
            // 
            // columnAggregationControl1
            // 
            resources.ApplyResources(this.columnAggregationControl1, "columnAggregationControl1");
            this.columnAggregationControl1.BackColor = global::System.Drawing.Color.Transparent;
            this.columnAggregationControl1.Name = "columnAggregationControl1";
            // 
            // aggrExpander
            // 
            resources.ApplyResources(this.aggrExpander, "aggrExpander");
            this.aggrExpander.ControlToExpand = this.panel3;
            this.aggrExpander.DesignExperience = global::Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
            this.aggrExpander.HeadingFont = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold);
            this.aggrExpander.Name = "aggrExpander";
            this.aggrExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
            // 
            // filterExpander
            // 
            resources.ApplyResources(this.filterExpander, "filterExpander");
            this.filterExpander.ControlToExpand = this.filterControl;
            this.filterExpander.DesignExperience = global::Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
            this.filterExpander.HeadingFont = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold);
            this.filterExpander.Name = "filterExpander";
            this.filterExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
            // 
            // descriptionExpander
            // 
            resources.ApplyResources(this.descriptionExpander, "descriptionExpander");
            this.descriptionExpander.ControlToExpand = this.descriptionTextBox;
            this.descriptionExpander.DesignExperience = global::Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
            this.descriptionExpander.HeadingFont = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.descriptionExpander.Name = "descriptionExpander";
            this.descriptionExpander.Tag = "Description";
            this.descriptionExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.TextChanged += new global::System.EventHandler(this.descriptionTextBox_TextChanged);
            // 
            // vipPanel
            // 
            this.vipPanel.Controls.Add(this.dataTypeCombo);
            this.vipPanel.Controls.Add(dataTypeLabel);
            resources.ApplyResources(this.vipPanel, "vipPanel");
            this.vipPanel.Name = "vipPanel";
            // 
            // dataTypeCombo
            // 
            this.dataTypeCombo.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.dataTypeCombo, "dataTypeCombo");
            this.dataTypeCombo.Name = "dataTypeCombo";
            // 
            // sourceCols
            // 
            resources.ApplyResources(this.sourceCols, "sourceCols");
            this.sourceCols.Name = "sourceCols";
            this.sourceCols.ValidateColumnsUsedInExpression = false;
            // 
            // ColumnPanelControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.actionsPanel);
            this.Name = "ColumnPanelControl";
            this.Controls.SetChildIndex(this.actionsPanel, 0);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            ((global::System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
            this.actionsPanel.ResumeLayout(false);
            this.actionsPanel.PerformLayout();
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.expandPanel.ResumeLayout(false);
            this.expandPanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.vipPanel.ResumeLayout(false);
            this.vipPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel actionsPanel;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Panel vipPanel;
        private System.Windows.Forms.ComboBox dataTypeCombo;
        private ExpandableHeadingControl filterExpander;
        private ExpandableHeadingControl aggrExpander;
        private ExpandableHeadingControl dataPropertiesExpander;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private SourceColumnExpressionControl sourceCols;
        private SourceColumnExpressionControl filterControl;
        private System.Windows.Forms.TableLayoutPanel expandPanel;
        private System.Windows.Forms.Button saveAsButton;
        private ExpandableHeadingControl descriptionExpander;
        private System.Windows.Forms.TextBox descriptionTextBox;
        private ColumnAggregationControl columnAggregationControl1;
        private DataPropertiesControl dataPropertiesControl;
    }
}
