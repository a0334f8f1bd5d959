namespace Elteno.Dxp.Forms.Data.OnDemand
{
    partial class OnDemandRangeInputControl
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
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandRangeInputControl));
            this.minGroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.minSettingsButton = new System.Windows.Forms.Button();
            this.minLimitationTextBox = new System.Windows.Forms.TextBox();
            this.minBaseOnLabel = new System.Windows.Forms.Label();
            this.minLabel = new System.Windows.Forms.Label();
            this.minValuesControl = new Elteno.Dxp.Forms.Data.OnDemand.OnDemandValuesControl();
            this.maxGroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.maxLabel = new System.Windows.Forms.Label();
            this.maxValuesControl = new Elteno.Dxp.Forms.Data.OnDemand.OnDemandValuesControl();
            this.maxBaseOnLabel = new System.Windows.Forms.Label();
            this.maxLimitationTextBox = new System.Windows.Forms.TextBox();
            this.maxSettingsButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.distinctValuesCheckBox = new System.Windows.Forms.CheckBox();
            this.includeNullCheckBox = new System.Windows.Forms.CheckBox();
            this.minGroupBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.maxGroupBox.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // minGroupBox
            // 
            resources.ApplyResources(this.minGroupBox, "minGroupBox");
            this.minGroupBox.Controls.Add(this.tableLayoutPanel1);
            this.minGroupBox.Name = "minGroupBox";
            this.minGroupBox.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.minSettingsButton, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.minLimitationTextBox, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.minBaseOnLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.minLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.minValuesControl, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // minSettingsButton
            // 
            resources.ApplyResources(this.minSettingsButton, "minSettingsButton");
            this.minSettingsButton.Name = "minSettingsButton";
            this.minSettingsButton.UseVisualStyleBackColor = true;
            this.minSettingsButton.Click += new System.EventHandler(this.MinSettingsButton_Click);
            // 
            // minLimitationTextBox
            // 
            resources.ApplyResources(this.minLimitationTextBox, "minLimitationTextBox");
            this.minLimitationTextBox.Name = "minLimitationTextBox";
            this.minLimitationTextBox.ReadOnly = true;
            // 
            // minBaseOnLabel
            // 
            resources.ApplyResources(this.minBaseOnLabel, "minBaseOnLabel");
            this.minBaseOnLabel.Name = "minBaseOnLabel";
            // 
            // minLabel
            // 
            resources.ApplyResources(this.minLabel, "minLabel");
            this.minLabel.Name = "minLabel";
            // 
            // minValuesControl
            // 
            resources.ApplyResources(this.minValuesControl, "minValuesControl");
            this.tableLayoutPanel1.SetColumnSpan(this.minValuesControl, 2);
            this.minValuesControl.Name = "minValuesControl";
            this.minValuesControl.ParameterValue = null;
            this.minValuesControl.Settings = null;
            // 
            // maxGroupBox
            // 
            resources.ApplyResources(this.maxGroupBox, "maxGroupBox");
            this.maxGroupBox.Controls.Add(this.tableLayoutPanel3);
            this.maxGroupBox.Name = "maxGroupBox";
            this.maxGroupBox.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.maxLabel, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.maxValuesControl, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.maxBaseOnLabel, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.maxLimitationTextBox, 0, 3);
            this.tableLayoutPanel3.Controls.Add(this.maxSettingsButton, 1, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // maxLabel
            // 
            resources.ApplyResources(this.maxLabel, "maxLabel");
            this.maxLabel.Name = "maxLabel";
            // 
            // maxValuesControl
            // 
            resources.ApplyResources(this.maxValuesControl, "maxValuesControl");
            this.tableLayoutPanel3.SetColumnSpan(this.maxValuesControl, 2);
            this.maxValuesControl.Name = "maxValuesControl";
            this.maxValuesControl.ParameterValue = null;
            this.maxValuesControl.Settings = null;
            // 
            // maxBaseOnLabel
            // 
            resources.ApplyResources(this.maxBaseOnLabel, "maxBaseOnLabel");
            this.maxBaseOnLabel.Name = "maxBaseOnLabel";
            // 
            // maxLimitationTextBox
            // 
            resources.ApplyResources(this.maxLimitationTextBox, "maxLimitationTextBox");
            this.maxLimitationTextBox.Name = "maxLimitationTextBox";
            this.maxLimitationTextBox.ReadOnly = true;
            // 
            // maxSettingsButton
            // 
            resources.ApplyResources(this.maxSettingsButton, "maxSettingsButton");
            this.maxSettingsButton.Name = "maxSettingsButton";
            this.maxSettingsButton.UseVisualStyleBackColor = true;
            this.maxSettingsButton.Click += new System.EventHandler(this.MaxSettingsButton_Click);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.includeNullCheckBox, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.minGroupBox, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.maxGroupBox, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.distinctValuesCheckBox, 0, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // distinctValuesCheckBox
            // 
            resources.ApplyResources(this.distinctValuesCheckBox, "distinctValuesCheckBox");
            this.distinctValuesCheckBox.Name = "distinctValuesCheckBox";
            this.distinctValuesCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeNullCheckBox
            // 
            resources.ApplyResources(this.includeNullCheckBox, "includeNullCheckBox");
            this.includeNullCheckBox.Name = "includeNullCheckBox";
            this.includeNullCheckBox.UseVisualStyleBackColor = true;
            // 
            // OnDemandRangeInputControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "OnDemandRangeInputControl";
            this.minGroupBox.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.maxGroupBox.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox minGroupBox;
        private System.Windows.Forms.GroupBox maxGroupBox;
        private OnDemandValuesControl minValuesControl;
        private OnDemandValuesControl maxValuesControl;
        private System.Windows.Forms.Label minLabel;
        private System.Windows.Forms.Label maxLabel;
        private System.Windows.Forms.Label minBaseOnLabel;
        private System.Windows.Forms.Label maxBaseOnLabel;
        private System.Windows.Forms.TextBox minLimitationTextBox;
        private System.Windows.Forms.TextBox maxLimitationTextBox;
        private System.Windows.Forms.Button minSettingsButton;
        private System.Windows.Forms.Button maxSettingsButton;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.CheckBox includeNullCheckBox;
        private System.Windows.Forms.CheckBox distinctValuesCheckBox;
    }
}
