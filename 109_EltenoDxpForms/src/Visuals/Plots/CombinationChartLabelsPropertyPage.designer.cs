using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [global::System.ComponentModel.DesignTimeVisible(false)]
#pragma warning disable 1591
    // Disable missing XML comment warnings for private declarations.
    [DoNotUseOutsideAssembly]
    internal partial class CombinationChartLabelsPropertyPage {
                /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CombinationChartLabelsPropertyPage));
            this.labelVisibilityGroupBox = new System.Windows.Forms.GroupBox();
            this.allRadioButton = new System.Windows.Forms.RadioButton();
            this.noneRadioButton = new System.Windows.Forms.RadioButton();
            this.markedRowsRadioButton = new System.Windows.Forms.RadioButton();
            this.maxLabelsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxNumberOfLabelsLabel = new System.Windows.Forms.Label();
            this.showLineIndividualValuesCheckBox = new System.Windows.Forms.CheckBox();
            this.barsGroupBox = new System.Windows.Forms.GroupBox();
            this.barLabelOrientationLabel = new System.Windows.Forms.Label();
            this.showBarLabelsCheckBox = new System.Windows.Forms.CheckBox();
            this.barVerticalLabelsRadioButton = new System.Windows.Forms.RadioButton();
            this.barHorizontalLabelsButton = new System.Windows.Forms.RadioButton();
            this.labelVisibilityGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxLabelsNumericUpDown)).BeginInit();
            this.barsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelVisibilityGroupBox
            // 
            this.labelVisibilityGroupBox.Controls.Add(this.allRadioButton);
            this.labelVisibilityGroupBox.Controls.Add(this.noneRadioButton);
            this.labelVisibilityGroupBox.Controls.Add(this.markedRowsRadioButton);
            resources.ApplyResources(this.labelVisibilityGroupBox, "labelVisibilityGroupBox");
            this.labelVisibilityGroupBox.Name = "labelVisibilityGroupBox";
            this.labelVisibilityGroupBox.TabStop = false;
            // 
            // allRadioButton
            // 
            resources.ApplyResources(this.allRadioButton, "allRadioButton");
            this.allRadioButton.Name = "allRadioButton";
            this.allRadioButton.UseVisualStyleBackColor = true;
            this.allRadioButton.CheckedChanged += new System.EventHandler(this.AllRadioButton_CheckedChanged);
            // 
            // noneRadioButton
            // 
            resources.ApplyResources(this.noneRadioButton, "noneRadioButton");
            this.noneRadioButton.Name = "noneRadioButton";
            this.noneRadioButton.UseVisualStyleBackColor = true;
            this.noneRadioButton.CheckedChanged += new System.EventHandler(this.NoneRadioButton_CheckedChanged);
            // 
            // markedRowsRadioButton
            // 
            resources.ApplyResources(this.markedRowsRadioButton, "markedRowsRadioButton");
            this.markedRowsRadioButton.Name = "markedRowsRadioButton";
            this.markedRowsRadioButton.UseVisualStyleBackColor = true;
            this.markedRowsRadioButton.CheckedChanged += new System.EventHandler(this.MarkedRowsRadioButton_CheckedChanged);
            // 
            // maxLabelsNumericUpDown
            // 
            resources.ApplyResources(this.maxLabelsNumericUpDown, "maxLabelsNumericUpDown");
            this.maxLabelsNumericUpDown.Maximum = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.maxLabelsNumericUpDown.Name = "maxLabelsNumericUpDown";
            this.maxLabelsNumericUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.maxLabelsNumericUpDown.ValueChanged += new System.EventHandler(this.MaxLabelsNumericUpDown_ValueChanged);
            // 
            // maxNumberOfLabelsLabel
            // 
            resources.ApplyResources(this.maxNumberOfLabelsLabel, "maxNumberOfLabelsLabel");
            this.maxNumberOfLabelsLabel.Name = "maxNumberOfLabelsLabel";
            // 
            // showLineIndividualValuesCheckBox
            // 
            resources.ApplyResources(this.showLineIndividualValuesCheckBox, "showLineIndividualValuesCheckBox");
            this.showLineIndividualValuesCheckBox.Name = "showLineIndividualValuesCheckBox";
            this.showLineIndividualValuesCheckBox.UseVisualStyleBackColor = true;
            this.showLineIndividualValuesCheckBox.CheckedChanged += new System.EventHandler(this.ShowLineIndividualValuesCheckBox_CheckedChanged);
            // 
            // barsGroupBox
            // 
            resources.ApplyResources(this.barsGroupBox, "barsGroupBox");
            this.barsGroupBox.Controls.Add(this.barLabelOrientationLabel);
            this.barsGroupBox.Controls.Add(this.showBarLabelsCheckBox);
            this.barsGroupBox.Controls.Add(this.barVerticalLabelsRadioButton);
            this.barsGroupBox.Controls.Add(this.barHorizontalLabelsButton);
            this.barsGroupBox.Name = "barsGroupBox";
            this.barsGroupBox.TabStop = false;
            // 
            // barLabelOrientationLabel
            // 
            resources.ApplyResources(this.barLabelOrientationLabel, "barLabelOrientationLabel");
            this.barLabelOrientationLabel.Name = "barLabelOrientationLabel";
            // 
            // showBarLabelsCheckBox
            // 
            resources.ApplyResources(this.showBarLabelsCheckBox, "showBarLabelsCheckBox");
            this.showBarLabelsCheckBox.Name = "showBarLabelsCheckBox";
            this.showBarLabelsCheckBox.UseVisualStyleBackColor = true;
            this.showBarLabelsCheckBox.CheckedChanged += new System.EventHandler(this.ShowBarLabelsCheckBox_CheckedChanged);
            // 
            // barVerticalLabelsRadioButton
            // 
            resources.ApplyResources(this.barVerticalLabelsRadioButton, "barVerticalLabelsRadioButton");
            this.barVerticalLabelsRadioButton.Name = "barVerticalLabelsRadioButton";
            this.barVerticalLabelsRadioButton.UseVisualStyleBackColor = true;
            this.barVerticalLabelsRadioButton.CheckedChanged += new System.EventHandler(this.BarVerticalLabelsRadioButton_CheckedChanged);
            // 
            // barHorizontalLabelsButton
            // 
            resources.ApplyResources(this.barHorizontalLabelsButton, "barHorizontalLabelsButton");
            this.barHorizontalLabelsButton.Name = "barHorizontalLabelsButton";
            this.barHorizontalLabelsButton.UseVisualStyleBackColor = true;
            this.barHorizontalLabelsButton.CheckedChanged += new System.EventHandler(this.BarHorizontalLabelsButton_CheckedChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.showLineIndividualValuesCheckBox);
            this.Controls.Add(this.labelVisibilityGroupBox);
            this.Controls.Add(this.maxLabelsNumericUpDown);
            this.Controls.Add(this.maxNumberOfLabelsLabel);
            this.Controls.Add(this.barsGroupBox);
            this.Name = "CombinationChartLabelsPropertyPage";
            this.labelVisibilityGroupBox.ResumeLayout(false);
            this.labelVisibilityGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxLabelsNumericUpDown)).EndInit();
            this.barsGroupBox.ResumeLayout(false);
            this.barsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private GroupBox labelVisibilityGroupBox;
        private RadioButton markedRowsRadioButton;
        private Label maxNumberOfLabelsLabel;
        private GroupBox barsGroupBox;
        private RadioButton barVerticalLabelsRadioButton;
        private RadioButton barHorizontalLabelsButton;
        private Label barLabelOrientationLabel;
        private CheckBox showLineIndividualValuesCheckBox;
        private CheckBox showBarLabelsCheckBox;
        private RadioButton allRadioButton;
        private RadioButton noneRadioButton;
        private NumericUpDown maxLabelsNumericUpDown;

        #endregion
    }

#pragma warning restore 1591
}
