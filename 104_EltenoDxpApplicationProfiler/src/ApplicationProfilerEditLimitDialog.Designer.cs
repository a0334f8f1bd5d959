using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System;

namespace Elteno.Dxp.ApplicationProfiler
{
	partial class ApplicationProfilerEditLimitDialog
	{
		private IContainer components = null;
		private Button okButton;
		private Button cancelButton;
		private RadioButton allButton;
		private RadioButton limitButton;
		private NumericUpDown limitNumericUpDown;


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationProfilerEditLimitDialog));
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.allButton = new RadioButton();
            this.limitButton = new RadioButton();
            this.limitNumericUpDown = new NumericUpDown();
            ((ISupportInitialize)(this.limitNumericUpDown)).BeginInit();
            SuspendLayout();
            //
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // allButton
            // 
            resources.ApplyResources(this.allButton, "allButton");
            this.allButton.Name = "allButton";
            this.allButton.TabStop = true;
            this.allButton.UseVisualStyleBackColor = true;
            this.allButton.CheckedChanged += new EventHandler(this.AllButton_CheckedChanged);
            // 
            // limitButton
            // 
            resources.ApplyResources(this.limitButton, "limitButton");
            this.limitButton.Name = "limitButton";
            this.limitButton.TabStop = true;
            this.limitButton.UseVisualStyleBackColor = true;
            this.limitButton.CheckedChanged += new EventHandler(this.LimitButton_CheckedChanged);
            // 
            // limitNumericUpDown
            // 
            resources.ApplyResources(this.limitNumericUpDown, "limitNumericUpDown");
            this.limitNumericUpDown.Maximum = new decimal(new int[] {9999, 0, 0, 0});
            this.limitNumericUpDown.Minimum = new decimal(new int[] {1, 0, 0, 0});
            this.limitNumericUpDown.Name = "limitNumericUpDown";
            this.limitNumericUpDown.Value = new decimal(new int[] {1, 0, 0, 0});
            this.limitNumericUpDown.ValueChanged += new EventHandler(this.LimitNumericUpDown_ValueChanged);
            // 
            // ApplicationProfilerEditLimitDialog
            // 
            AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            CancelButton = this.cancelButton;
            Controls.Add(this.limitNumericUpDown);
            Controls.Add(this.limitButton);
            Controls.Add(this.allButton);
            Controls.Add(this.cancelButton);
            Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplicationProfilerEditLimitDialog";
            this.ShowIcon = false;
            ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)(this.limitNumericUpDown)).EndInit();
            ResumeLayout(false);
            PerformLayout();

		}
	}
}
