namespace Elteno.Dxp.Forms.Visuals.Plots {

    partial class FormattingPropertyPage {
        private System.ComponentModel.IContainer components;
        private Elteno.Dxp.Forms.Data.Formatter.FormattingControl formattingCtrl;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.Label measureLabel;
        private System.Windows.Forms.ComboBox crossTableMeasureComboBox;
        private System.Windows.Forms.Panel formattingPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private FormattingMeasureListView measureListView;

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormattingPropertyPage));
            this.resetButton = new System.Windows.Forms.Button();
            this.measureLabel = new System.Windows.Forms.Label();
            this.crossTableMeasureComboBox = new System.Windows.Forms.ComboBox();
            this.formattingPanel = new System.Windows.Forms.Panel();
            this.measureListView = new FormattingMeasureListView();
            this.formattingCtrl = new Elteno.Dxp.Forms.Data.Formatter.FormattingControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.formattingPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // resetButton
            // 
            resources.ApplyResources(this.resetButton, "resetButton");
            this.resetButton.Name = "resetButton";
            this.resetButton.Text = global::Elteno.Dxp.Forms.Properties.Resources.FormattingResetButton;
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.OnResetButtonClick);
            // 
            // measureLabel
            // 
            resources.ApplyResources(this.measureLabel, "measureLabel");
            this.measureLabel.Name = "measureLabel";
            // 
            // crossTableMeasureComboBox
            // 
            this.crossTableMeasureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.crossTableMeasureComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.crossTableMeasureComboBox, "crossTableMeasureComboBox");
            this.crossTableMeasureComboBox.Name = "crossTableMeasureComboBox";
            this.crossTableMeasureComboBox.SelectedIndexChanged += new System.EventHandler(this.OnCrossTableComboBoxSelectedIndexChanged);
            // 
            // formattingPanel
            // 
            resources.ApplyResources(this.formattingPanel, "formattingPanel");
            this.formattingPanel.Controls.Add(this.measureListView);
            this.formattingPanel.Controls.Add(this.measureLabel);
            this.formattingPanel.Controls.Add(this.formattingCtrl);
            this.formattingPanel.Controls.Add(this.resetButton);
            this.formattingPanel.Name = "formattingPanel";
            // 
            // measureListView
            // 
            resources.ApplyResources(this.measureListView, "measureListView");
            this.measureListView.BackColor = System.Drawing.SystemColors.Window;
            this.measureListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.measureListView.Name = "measureListView";
            // 
            // formattingCtrl
            // 
            resources.ApplyResources(this.formattingCtrl, "formattingCtrl");
            this.formattingCtrl.DatePartFormattingEnabled = false;
            this.formattingCtrl.Name = "formattingCtrl";
            this.formattingCtrl.ShowApplyFormattingFromColumn = false;
            this.formattingCtrl.FormatterChanged += new System.EventHandler<System.EventArgs>(this.OnFormattingControlFormatterChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.crossTableMeasureComboBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // FormattingPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.formattingPanel);
            this.Name = "FormattingPropertyPage";
            this.formattingPanel.ResumeLayout(false);
            this.formattingPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
