namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class ReplaceEmptyValuesControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox constantValueTextBox;
        private System.Windows.Forms.ComboBox emptyValueReplacementComboBox;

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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceEmptyValuesControl));
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.constantValueTextBox = new System.Windows.Forms.TextBox();
            this.emptyValueReplacementComboBox = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.constantValueTextBox);
            this.groupBox1.Controls.Add(this.emptyValueReplacementComboBox);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.MaximumSize = new System.Drawing.Size(132, 13);
            this.label2.MinimumSize = new System.Drawing.Size(132, 13);
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // constantValueTextBox
            // 
            resources.ApplyResources(this.constantValueTextBox, "constantValueTextBox");
            this.constantValueTextBox.Name = "constantValueTextBox";
            this.constantValueTextBox.Validated += new System.EventHandler(this.ConstantValueTextBox_Validated);
            this.constantValueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.ConstantValueTextBox_Validating);
            // 
            // emptyValueReplacementComboBox
            // 
            resources.ApplyResources(this.emptyValueReplacementComboBox, "emptyValueReplacementComboBox");
            this.emptyValueReplacementComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.emptyValueReplacementComboBox.FormattingEnabled = true;
            this.emptyValueReplacementComboBox.Name = "emptyValueReplacementComboBox";
            this.emptyValueReplacementComboBox.SelectedIndexChanged += new System.EventHandler(this.EmptyValueReplacementComboBox_SelectedIndexChanged);
            // 
            // ReplaceEmptyValuesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "ReplaceEmptyValuesControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
