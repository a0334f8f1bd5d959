namespace Elteno.Dxp.Forms.Visuals.Plots
{
    partial class ScalePropertiesControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScalePropertiesControl));
            this.axisScaleLabelsControl = new Elteno.Dxp.Forms.Visuals.Plots.AxisScaleLabelsControl();
            this.reverseCheckBox = new System.Windows.Forms.CheckBox();
            this.displayGridlines = new System.Windows.Forms.CheckBox();
            this.scaleRangeButton = new System.Windows.Forms.Button();
            this.logScaleCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // axisScaleLabelsControl
            // 
            resources.ApplyResources(this.axisScaleLabelsControl, "axisScaleLabelsControl");
            this.axisScaleLabelsControl.Name = "axisScaleLabelsControl";
            // 
            // reverseCheckBox
            // 
            resources.ApplyResources(this.reverseCheckBox, "reverseCheckBox");
            this.reverseCheckBox.Name = "reverseCheckBox";
            this.reverseCheckBox.UseVisualStyleBackColor = true;
            this.reverseCheckBox.CheckedChanged += new System.EventHandler(this.ReverseCheckBoxCheckedChanged);
            // 
            // displayGridlines
            // 
            resources.ApplyResources(this.displayGridlines, "displayGridlines");
            this.displayGridlines.Name = "displayGridlines";
            this.displayGridlines.UseVisualStyleBackColor = true;
            this.displayGridlines.CheckedChanged += new System.EventHandler(this.DisplayGridlinesCheckedChanged);
            // 
            // scaleRangeButton
            // 
            resources.ApplyResources(this.scaleRangeButton, "scaleRangeButton");
            this.scaleRangeButton.Name = "scaleRangeButton";
            this.scaleRangeButton.UseVisualStyleBackColor = true;
            this.scaleRangeButton.Click += new System.EventHandler(this.ScaleRangeButtonClick);
            // 
            // logScaleCheckBox
            // 
            resources.ApplyResources(this.logScaleCheckBox, "logScaleCheckBox");
            this.logScaleCheckBox.Name = "logScaleCheckBox";
            this.logScaleCheckBox.UseVisualStyleBackColor = true;
            this.logScaleCheckBox.CheckedChanged += new System.EventHandler(this.LogScaleCheckBoxCheckedChanged);
            // 
            // ScalePropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.logScaleCheckBox);
            this.Controls.Add(this.scaleRangeButton);
            this.Controls.Add(this.displayGridlines);
            this.Controls.Add(this.reverseCheckBox);
            this.Controls.Add(this.axisScaleLabelsControl);
            this.Name = "ScalePropertiesControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private AxisScaleLabelsControl axisScaleLabelsControl;
        private System.Windows.Forms.CheckBox reverseCheckBox;
        private System.Windows.Forms.CheckBox displayGridlines;
        private System.Windows.Forms.Button scaleRangeButton;
        private System.Windows.Forms.CheckBox logScaleCheckBox;

    }
}
