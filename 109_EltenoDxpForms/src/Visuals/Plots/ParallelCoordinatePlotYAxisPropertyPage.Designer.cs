using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	partial class ParallelCoordinatePlotYAxisPropertyPage {

		private System.ComponentModel.IContainer components = null;
		private CheckBox displayGridlinesLeft;
		private Label labelMaximumNumberOfTicksLeft;
		private RadioButton labelOrientationVerticalLeft;
		private RadioButton labelOrientationHorizontalLeft;
		private CheckBox displayLabelsLeft;
		private RadioButton labelOrientationVerticalRight;
		private RadioButton labelOrientationHorizontalRight;
		private CheckBox displayLabelsRight;
		private Panel rightScalePanel;
		private Panel leftScalePanel;
		private LabelWithDivider leftScaleDivider;
		private NumericUpDown maxLabelsNumericUpDownLeft;
		private NumericUpDown maxLabelsNumericUpDownRight;
		private LabelWithDivider rightScaleDivider;
		private LabelWithDivider columnsDivider;
		private Panel columnsPanel;
		private NumericUpDown maxLabelsNumericUpDownBottom;
		private Label labelMaximumNumberOfTicksBottom;
		private RadioButton labelOrientationVerticalBottom;
		private RadioButton labelOrientationHorizontalBottom;
		private CheckBox displayLabelsBottom;
		private CheckBox displayGridLinesBottom;
		private CheckBox maximumNumberOfTicksCheckBoxRight;

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ParallelCoordinatePlotYAxisPropertyPage));
            this.displayGridlinesLeft = new CheckBox();
            this.labelMaximumNumberOfTicksLeft = new Label();
            this.labelOrientationVerticalLeft = new RadioButton();
            this.labelOrientationHorizontalLeft = new RadioButton();
            this.displayLabelsLeft = new CheckBox();
            this.labelOrientationVerticalRight = new RadioButton();
            this.labelOrientationHorizontalRight = new RadioButton();
            this.displayLabelsRight = new CheckBox();
            this.rightScalePanel = new Panel();
            this.maximumNumberOfTicksCheckBoxRight = new CheckBox();
            this.maxLabelsNumericUpDownRight = new NumericUpDown();
            this.leftScalePanel = new Panel();
            this.maxLabelsNumericUpDownLeft = new NumericUpDown();
            this.leftScaleDivider = new LabelWithDivider();
            this.rightScaleDivider = new LabelWithDivider();
            this.columnsDivider = new LabelWithDivider();
            this.columnsPanel = new Panel();
            this.displayGridLinesBottom = new CheckBox();
            this.maxLabelsNumericUpDownBottom = new NumericUpDown();
            this.labelMaximumNumberOfTicksBottom = new Label();
            this.labelOrientationVerticalBottom = new RadioButton();
            this.labelOrientationHorizontalBottom = new RadioButton();
            this.displayLabelsBottom = new CheckBox();
            this.rightScalePanel.SuspendLayout();
            ((ISupportInitialize) (this.maxLabelsNumericUpDownRight)).BeginInit();
            this.leftScalePanel.SuspendLayout();
            ((ISupportInitialize) (this.maxLabelsNumericUpDownLeft)).BeginInit();
            this.columnsPanel.SuspendLayout();
            ((ISupportInitialize) (this.maxLabelsNumericUpDownBottom)).BeginInit();
            this.SuspendLayout();
            // 
            // displayGridlinesLeft
            // 
            resources.ApplyResources(this.displayGridlinesLeft, "displayGridlinesLeft");
            this.displayGridlinesLeft.Name = "displayGridlinesLeft";
            this.displayGridlinesLeft.UseVisualStyleBackColor = true;
            this.displayGridlinesLeft.CheckedChanged += new System.EventHandler(this.displayGridlinesLeft_CheckedChanged);
            // 
            // labelMaximumNumberOfTicksLeft
            // 
            resources.ApplyResources(this.labelMaximumNumberOfTicksLeft, "labelMaximumNumberOfTicksLeft");
            this.labelMaximumNumberOfTicksLeft.Name = "labelMaximumNumberOfTicksLeft";
            // 
            // labelOrientationVerticalLeft
            // 
            resources.ApplyResources(this.labelOrientationVerticalLeft, "labelOrientationVerticalLeft");
            this.labelOrientationVerticalLeft.Name = "labelOrientationVerticalLeft";
            this.labelOrientationVerticalLeft.UseVisualStyleBackColor = true;
            this.labelOrientationVerticalLeft.CheckedChanged += new System.EventHandler(this.labelOrientationVerticalLeft_CheckedChanged);
            // 
            // labelOrientationHorizontalLeft
            // 
            resources.ApplyResources(this.labelOrientationHorizontalLeft, "labelOrientationHorizontalLeft");
            this.labelOrientationHorizontalLeft.Checked = true;
            this.labelOrientationHorizontalLeft.Name = "labelOrientationHorizontalLeft";
            this.labelOrientationHorizontalLeft.TabStop = true;
            this.labelOrientationHorizontalLeft.UseVisualStyleBackColor = true;
            this.labelOrientationHorizontalLeft.CheckedChanged += new System.EventHandler(this.labelOrientationHorizontalLeft_CheckedChanged);
            // 
            // displayLabelsLeft
            // 
            resources.ApplyResources(this.displayLabelsLeft, "displayLabelsLeft");
            this.displayLabelsLeft.Name = "displayLabelsLeft";
            this.displayLabelsLeft.UseVisualStyleBackColor = true;
            this.displayLabelsLeft.CheckedChanged += new System.EventHandler(this.displayLabelsLeft_CheckedChanged);
            // 
            // labelOrientationVerticalRight
            // 
            resources.ApplyResources(this.labelOrientationVerticalRight, "labelOrientationVerticalRight");
            this.labelOrientationVerticalRight.Name = "labelOrientationVerticalRight";
            this.labelOrientationVerticalRight.UseVisualStyleBackColor = true;
            this.labelOrientationVerticalRight.CheckedChanged += new System.EventHandler(this.labelOrientationVerticalRight_CheckedChanged);
            // 
            // labelOrientationHorizontalRight
            // 
            resources.ApplyResources(this.labelOrientationHorizontalRight, "labelOrientationHorizontalRight");
            this.labelOrientationHorizontalRight.Checked = true;
            this.labelOrientationHorizontalRight.Name = "labelOrientationHorizontalRight";
            this.labelOrientationHorizontalRight.TabStop = true;
            this.labelOrientationHorizontalRight.UseVisualStyleBackColor = true;
            this.labelOrientationHorizontalRight.CheckedChanged += new System.EventHandler(this.labelOrientationHorizontalRight_CheckedChanged);
            // 
            // displayLabelsRight
            // 
            resources.ApplyResources(this.displayLabelsRight, "displayLabelsRight");
            this.displayLabelsRight.Name = "displayLabelsRight";
            this.displayLabelsRight.UseVisualStyleBackColor = true;
            this.displayLabelsRight.CheckedChanged += new System.EventHandler(this.displayLabelsRight_CheckedChanged);
            // 
            // rightScalePanel
            // 
            resources.ApplyResources(this.rightScalePanel, "rightScalePanel");
            this.rightScalePanel.Controls.Add(this.maximumNumberOfTicksCheckBoxRight);
            this.rightScalePanel.Controls.Add(this.maxLabelsNumericUpDownRight);
            this.rightScalePanel.Controls.Add(this.labelOrientationVerticalRight);
            this.rightScalePanel.Controls.Add(this.displayLabelsRight);
            this.rightScalePanel.Controls.Add(this.labelOrientationHorizontalRight);
            this.rightScalePanel.Name = "rightScalePanel";
            // 
            // maximumNumberOfTicksCheckBoxRight
            // 
            resources.ApplyResources(this.maximumNumberOfTicksCheckBoxRight, "maximumNumberOfTicksCheckBoxRight");
            this.maximumNumberOfTicksCheckBoxRight.Name = "maximumNumberOfTicksCheckBoxRight";
            this.maximumNumberOfTicksCheckBoxRight.UseVisualStyleBackColor = true;
            this.maximumNumberOfTicksCheckBoxRight.CheckedChanged += new System.EventHandler(this.maximumNumberOfTicksCheckBoxRight_CheckedChanged);
            // 
            // maxLabelsNumericUpDownRight
            // 
            resources.ApplyResources(this.maxLabelsNumericUpDownRight, "maxLabelsNumericUpDownRight");
            this.maxLabelsNumericUpDownRight.Maximum = new decimal(new int[] {1000,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownRight.Minimum = new decimal(new int[] {2,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownRight.Name = "maxLabelsNumericUpDownRight";
            this.maxLabelsNumericUpDownRight.Value = new decimal(new int[] {2,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownRight.ValueChanged += new System.EventHandler(this.maxLabelsNumericUpDownRight_ValueChanged);
            // 
            // leftScalePanel
            // 
            resources.ApplyResources(this.leftScalePanel, "leftScalePanel");
            this.leftScalePanel.Controls.Add(this.maxLabelsNumericUpDownLeft);
            this.leftScalePanel.Controls.Add(this.displayGridlinesLeft);
            this.leftScalePanel.Controls.Add(this.labelOrientationVerticalLeft);
            this.leftScalePanel.Controls.Add(this.labelMaximumNumberOfTicksLeft);
            this.leftScalePanel.Controls.Add(this.labelOrientationHorizontalLeft);
            this.leftScalePanel.Controls.Add(this.displayLabelsLeft);
            this.leftScalePanel.Name = "leftScalePanel";
            // 
            // maxLabelsNumericUpDownLeft
            // 
            resources.ApplyResources(this.maxLabelsNumericUpDownLeft, "maxLabelsNumericUpDownLeft");
            this.maxLabelsNumericUpDownLeft.Maximum = new decimal(new int[] {1000,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownLeft.Minimum = new decimal(new int[] {2,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownLeft.Name = "maxLabelsNumericUpDownLeft";
            this.maxLabelsNumericUpDownLeft.Value = new decimal(new int[] {2,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownLeft.ValueChanged += new System.EventHandler(this.maxLabelsNumericUpDownLeft_ValueChanged);
            // 
            // leftScaleDivider
            // 
            resources.ApplyResources(this.leftScaleDivider, "leftScaleDivider");
            this.leftScaleDivider.Name = "leftScaleDivider";
            // 
            // rightScaleDivider
            // 
            resources.ApplyResources(this.rightScaleDivider, "rightScaleDivider");
            this.rightScaleDivider.Name = "rightScaleDivider";
            // 
            // columnsDivider
            // 
            resources.ApplyResources(this.columnsDivider, "columnsDivider");
            this.columnsDivider.Name = "columnsDivider";
            // 
            // columnsPanel
            // 
            resources.ApplyResources(this.columnsPanel, "columnsPanel");
            this.columnsPanel.Controls.Add(this.displayGridLinesBottom);
            this.columnsPanel.Controls.Add(this.maxLabelsNumericUpDownBottom);
            this.columnsPanel.Controls.Add(this.labelMaximumNumberOfTicksBottom);
            this.columnsPanel.Controls.Add(this.labelOrientationVerticalBottom);
            this.columnsPanel.Controls.Add(this.labelOrientationHorizontalBottom);
            this.columnsPanel.Controls.Add(this.displayLabelsBottom);
            this.columnsPanel.Name = "columnsPanel";
            // 
            // displayGridLinesBottom
            // 
            resources.ApplyResources(this.displayGridLinesBottom, "displayGridLinesBottom");
            this.displayGridLinesBottom.Name = "displayGridLinesBottom";
            this.displayGridLinesBottom.UseVisualStyleBackColor = true;
            this.displayGridLinesBottom.CheckedChanged += new System.EventHandler(this.displayGridLinesBottom_CheckedChanged);
            // 
            // maxLabelsNumericUpDownBottom
            // 
            resources.ApplyResources(this.maxLabelsNumericUpDownBottom, "maxLabelsNumericUpDownBottom");
            this.maxLabelsNumericUpDownBottom.Maximum = new decimal(new int[] {1000,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownBottom.Minimum = new decimal(new int[] {2,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownBottom.Name = "maxLabelsNumericUpDownBottom";
            this.maxLabelsNumericUpDownBottom.Value = new decimal(new int[] {2,
            0,
            0,
            0});
            this.maxLabelsNumericUpDownBottom.ValueChanged += new System.EventHandler(this.maxLabelsNumericUpDownBottom_ValueChanged);
            // 
            // labelMaximumNumberOfTicksBottom
            // 
            resources.ApplyResources(this.labelMaximumNumberOfTicksBottom, "labelMaximumNumberOfTicksBottom");
            this.labelMaximumNumberOfTicksBottom.Name = "labelMaximumNumberOfTicksBottom";
            // 
            // labelOrientationVerticalBottom
            // 
            resources.ApplyResources(this.labelOrientationVerticalBottom, "labelOrientationVerticalBottom");
            this.labelOrientationVerticalBottom.Name = "labelOrientationVerticalBottom";
            this.labelOrientationVerticalBottom.UseVisualStyleBackColor = true;
            this.labelOrientationVerticalBottom.CheckedChanged += new System.EventHandler(this.labelOrientationVerticalBottom_CheckedChanged);
            // 
            // labelOrientationHorizontalBottom
            // 
            resources.ApplyResources(this.labelOrientationHorizontalBottom, "labelOrientationHorizontalBottom");
            this.labelOrientationHorizontalBottom.Checked = true;
            this.labelOrientationHorizontalBottom.Name = "labelOrientationHorizontalBottom";
            this.labelOrientationHorizontalBottom.TabStop = true;
            this.labelOrientationHorizontalBottom.UseVisualStyleBackColor = true;
            this.labelOrientationHorizontalBottom.CheckedChanged += new System.EventHandler(this.labelOrientationHorizontalBottom_CheckedChanged);
            // 
            // displayLabelsBottom
            // 
            resources.ApplyResources(this.displayLabelsBottom, "displayLabelsBottom");
            this.displayLabelsBottom.Name = "displayLabelsBottom";
            this.displayLabelsBottom.UseVisualStyleBackColor = true;
            this.displayLabelsBottom.CheckedChanged += new System.EventHandler(this.displayLabelsBottom_CheckedChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.columnsPanel);
            this.Controls.Add(this.columnsDivider);
            this.Controls.Add(this.rightScaleDivider);
            this.Controls.Add(this.leftScaleDivider);
            this.Controls.Add(this.leftScalePanel);
            this.Controls.Add(this.rightScalePanel);
            this.Name = "ParallelCoordinatePlotYAxisPropertyPage";
            this.rightScalePanel.ResumeLayout(false);
            this.rightScalePanel.PerformLayout();
            ((ISupportInitialize) (this.maxLabelsNumericUpDownRight)).EndInit();
            this.leftScalePanel.ResumeLayout(false);
            this.leftScalePanel.PerformLayout();
            ((ISupportInitialize) (this.maxLabelsNumericUpDownLeft)).EndInit();
            this.columnsPanel.ResumeLayout(false);
            this.columnsPanel.PerformLayout();
            ((ISupportInitialize) (this.maxLabelsNumericUpDownBottom)).EndInit();
            this.ResumeLayout(false);
        }
		
		#endregion
	}
}
