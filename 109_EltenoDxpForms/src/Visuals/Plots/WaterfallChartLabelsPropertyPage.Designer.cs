namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class WaterfallChartLabelsPropertyPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaterfallChartLabelsPropertyPage));
			this.groupBoxLabelOrientation = new System.Windows.Forms.GroupBox();
			this.radioButtonHorizontal = new System.Windows.Forms.RadioButton();
			this.radioButtonVertical = new System.Windows.Forms.RadioButton();
			this.groupBoxShowLabels = new System.Windows.Forms.GroupBox();
			this.radioButtonAll = new System.Windows.Forms.RadioButton();
			this.radioButtonNone = new System.Windows.Forms.RadioButton();
			this.radioButtonMarked = new System.Windows.Forms.RadioButton();
			this.numericUpDownMaxLabels = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBoxLabelTypes = new System.Windows.Forms.GroupBox();
			this.checkBoxBlocks = new System.Windows.Forms.CheckBox();
			this.checkBoxRunningTotals = new System.Windows.Forms.CheckBox();
			this.panelLabelProperties = new System.Windows.Forms.Panel();
			this.groupBoxLabelOrientation.SuspendLayout();
			this.groupBoxShowLabels.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).BeginInit();
			this.groupBoxLabelTypes.SuspendLayout();
			this.panelLabelProperties.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxLabelOrientation
			// 
			this.groupBoxLabelOrientation.Controls.Add(this.radioButtonHorizontal);
			this.groupBoxLabelOrientation.Controls.Add(this.radioButtonVertical);
			resources.ApplyResources(this.groupBoxLabelOrientation, "groupBoxLabelOrientation");
			this.groupBoxLabelOrientation.Name = "groupBoxLabelOrientation";
			this.groupBoxLabelOrientation.TabStop = false;
			// 
			// radioButtonHorizontal
			// 
			resources.ApplyResources(this.radioButtonHorizontal, "radioButtonHorizontal");
			this.radioButtonHorizontal.Name = "radioButtonHorizontal";
			this.radioButtonHorizontal.UseVisualStyleBackColor = true;
			this.radioButtonHorizontal.CheckedChanged += new System.EventHandler(this.RadioButtonHorizontalCheckedChanged);
			// 
			// radioButtonVertical
			// 
			resources.ApplyResources(this.radioButtonVertical, "radioButtonVertical");
			this.radioButtonVertical.Name = "radioButtonVertical";
			this.radioButtonVertical.UseVisualStyleBackColor = true;
			this.radioButtonVertical.CheckedChanged += new System.EventHandler(this.RadioButtonVerticalCheckedChanged);
			// 
			// groupBoxShowLabels
			// 
			this.groupBoxShowLabels.Controls.Add(this.radioButtonAll);
			this.groupBoxShowLabels.Controls.Add(this.radioButtonNone);
			this.groupBoxShowLabels.Controls.Add(this.radioButtonMarked);
			resources.ApplyResources(this.groupBoxShowLabels, "groupBoxShowLabels");
			this.groupBoxShowLabels.Name = "groupBoxShowLabels";
			this.groupBoxShowLabels.TabStop = false;
			// 
			// radioButtonAll
			// 
			resources.ApplyResources(this.radioButtonAll, "radioButtonAll");
			this.radioButtonAll.Name = "radioButtonAll";
			this.radioButtonAll.UseVisualStyleBackColor = true;
			this.radioButtonAll.CheckedChanged += new System.EventHandler(this.RadioButtonAllCheckedChanged);
			// 
			// radioButtonNone
			// 
			resources.ApplyResources(this.radioButtonNone, "radioButtonNone");
			this.radioButtonNone.Name = "radioButtonNone";
			this.radioButtonNone.UseVisualStyleBackColor = true;
			this.radioButtonNone.CheckedChanged += new System.EventHandler(this.RadioButtonNoneCheckedChanged);
			// 
			// radioButtonMarked
			// 
			resources.ApplyResources(this.radioButtonMarked, "radioButtonMarked");
			this.radioButtonMarked.Name = "radioButtonMarked";
			this.radioButtonMarked.UseVisualStyleBackColor = true;
			this.radioButtonMarked.CheckedChanged += new System.EventHandler(this.RadioButtonMarkedCheckedChanged);
			// 
			// numericUpDownMaxLabels
			// 
			resources.ApplyResources(this.numericUpDownMaxLabels, "numericUpDownMaxLabels");
			this.numericUpDownMaxLabels.Maximum = new decimal(new int[] {
			200,
			0,
			0,
			0});
			this.numericUpDownMaxLabels.Name = "numericUpDownMaxLabels";
			this.numericUpDownMaxLabels.Value = new decimal(new int[] {
			100,
			0,
			0,
			0});
			this.numericUpDownMaxLabels.ValueChanged += new System.EventHandler(this.NumericUpDownMaxLabelsValueChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// groupBoxLabelTypes
			// 
			this.groupBoxLabelTypes.Controls.Add(this.checkBoxBlocks);
			this.groupBoxLabelTypes.Controls.Add(this.checkBoxRunningTotals);
			resources.ApplyResources(this.groupBoxLabelTypes, "groupBoxLabelTypes");
			this.groupBoxLabelTypes.Name = "groupBoxLabelTypes";
			this.groupBoxLabelTypes.TabStop = false;
			// 
			// checkBoxBlocks
			// 
			resources.ApplyResources(this.checkBoxBlocks, "checkBoxBlocks");
			this.checkBoxBlocks.Name = "checkBoxBlocks";
			this.checkBoxBlocks.UseVisualStyleBackColor = true;
			this.checkBoxBlocks.CheckedChanged += new System.EventHandler(this.CheckBoxBlocksCheckedChanged);
			// 
			// checkBoxRunningTotals
			// 
			resources.ApplyResources(this.checkBoxRunningTotals, "checkBoxRunningTotals");
			this.checkBoxRunningTotals.Name = "checkBoxRunningTotals";
			this.checkBoxRunningTotals.UseVisualStyleBackColor = true;
			this.checkBoxRunningTotals.CheckedChanged += new System.EventHandler(this.CheckBoxRunningTotalsCheckedChanged);
			// 
			// panelLabelProperties
			// 
			this.panelLabelProperties.Controls.Add(this.label1);
			this.panelLabelProperties.Controls.Add(this.numericUpDownMaxLabels);
			resources.ApplyResources(this.panelLabelProperties, "panelLabelProperties");
			this.panelLabelProperties.Name = "panelLabelProperties";
			// 
			// WaterfallChartLabelsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelLabelProperties);
			this.Controls.Add(this.groupBoxLabelTypes);
			this.Controls.Add(this.groupBoxLabelOrientation);
			this.Controls.Add(this.groupBoxShowLabels);
			this.Name = "WaterfallChartLabelsPropertyPage";
			this.groupBoxLabelOrientation.ResumeLayout(false);
			this.groupBoxLabelOrientation.PerformLayout();
			this.groupBoxShowLabels.ResumeLayout(false);
			this.groupBoxShowLabels.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).EndInit();
			this.groupBoxLabelTypes.ResumeLayout(false);
			this.groupBoxLabelTypes.PerformLayout();
			this.panelLabelProperties.ResumeLayout(false);
			this.panelLabelProperties.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox groupBoxLabelOrientation;
		private System.Windows.Forms.RadioButton radioButtonHorizontal;
		private System.Windows.Forms.RadioButton radioButtonVertical;
		private System.Windows.Forms.GroupBox groupBoxShowLabels;
		private System.Windows.Forms.RadioButton radioButtonAll;
		private System.Windows.Forms.RadioButton radioButtonNone;
		private System.Windows.Forms.RadioButton radioButtonMarked;
		private System.Windows.Forms.NumericUpDown numericUpDownMaxLabels;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBoxLabelTypes;
		private System.Windows.Forms.CheckBox checkBoxBlocks;
		private System.Windows.Forms.CheckBox checkBoxRunningTotals;
		private System.Windows.Forms.Panel panelLabelProperties;
	}
}
