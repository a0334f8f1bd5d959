namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {
    partial class MiniatureVisualizationDataPropertyPage {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MiniatureVisualizationDataPropertyPage));
            this.dataLimitingControl = new Elteno.Dxp.Forms.Visuals.Plots.DataLimitingControl();
            this.useDefaultDataLimitingRadioButton = new System.Windows.Forms.RadioButton();
            this.useExplicitDataLimitingRadioButton = new System.Windows.Forms.RadioButton();
            this.dataLimitingLabel = new System.Windows.Forms.Label();
            this.multipleTablesPanel = new System.Windows.Forms.Panel();
            this.matchingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.multipleTablesPropertyControl1 = new Elteno.Dxp.Forms.Visuals.Plots.MultipleTablesPropertyControl();
            this.multipleTablesPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataLimitingControl
            // 
            resources.ApplyResources(this.dataLimitingControl, "dataLimitingControl");
            this.dataLimitingControl.Name = "dataLimitingControl";
            // 
            // useDefaultDataLimitingRadioButton
            // 
            resources.ApplyResources(this.useDefaultDataLimitingRadioButton, "useDefaultDataLimitingRadioButton");
            this.useDefaultDataLimitingRadioButton.Name = "useDefaultDataLimitingRadioButton";
            this.useDefaultDataLimitingRadioButton.TabStop = true;
            this.useDefaultDataLimitingRadioButton.UseVisualStyleBackColor = true;
            this.useDefaultDataLimitingRadioButton.CheckedChanged += new System.EventHandler(this.UseDefaultDataLimitingRadioButton_CheckedChanged);
            // 
            // useExplicitDataLimitingRadioButton
            // 
            resources.ApplyResources(this.useExplicitDataLimitingRadioButton, "useExplicitDataLimitingRadioButton");
            this.useExplicitDataLimitingRadioButton.Name = "useExplicitDataLimitingRadioButton";
            this.useExplicitDataLimitingRadioButton.TabStop = true;
            this.useExplicitDataLimitingRadioButton.UseVisualStyleBackColor = true;
            this.useExplicitDataLimitingRadioButton.CheckedChanged += new System.EventHandler(this.UseExplicitDataLimitingRadioButton_CheckedChanged);
            // 
            // dataLimitingLabel
            // 
            resources.ApplyResources(this.dataLimitingLabel, "dataLimitingLabel");
            this.dataLimitingLabel.Name = "dataLimitingLabel";
            // 
            // multipleTablesPanel
            // 
            resources.ApplyResources(this.multipleTablesPanel, "multipleTablesPanel");
            this.multipleTablesPanel.Controls.Add(this.matchingLabel);
            this.multipleTablesPanel.Controls.Add(this.multipleTablesPropertyControl1);
            this.multipleTablesPanel.Name = "multipleTablesPanel";
            // 
            // matchingLabel
            // 
            resources.ApplyResources(this.matchingLabel, "matchingLabel");
            this.matchingLabel.Name = "matchingLabel";
            // 
            // multipleTablesPropertyControl1
            // 
            resources.ApplyResources(this.multipleTablesPropertyControl1, "multipleTablesPropertyControl1");
            this.multipleTablesPropertyControl1.Name = "multipleTablesPropertyControl1";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.multipleTablesPanel);
            this.Controls.Add(this.dataLimitingLabel);
            this.Controls.Add(this.useExplicitDataLimitingRadioButton);
            this.Controls.Add(this.useDefaultDataLimitingRadioButton);
            this.Controls.Add(this.dataLimitingControl);
            this.Name = "MiniatureVisualizationDataPropertyPage";
            this.multipleTablesPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DataLimitingControl dataLimitingControl;
        private System.Windows.Forms.RadioButton useDefaultDataLimitingRadioButton;
        private System.Windows.Forms.RadioButton useExplicitDataLimitingRadioButton;
        private System.Windows.Forms.Label dataLimitingLabel;
        private System.Windows.Forms.Panel multipleTablesPanel;
        private LabelWithDivider matchingLabel;
        private MultipleTablesPropertyControl multipleTablesPropertyControl1;
    }
}
