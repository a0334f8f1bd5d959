using System.ComponentModel;
using System.Windows.Forms;
using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
	partial class SparklineAppearancePropertyPage
	{
		private IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SparklineAppearancePropertyPage));
			this.showBoundaryValuesLabel = new System.Windows.Forms.Label();
			this.showFirstValueCheckBox = new System.Windows.Forms.CheckBox();
			this.showLastValueCheckBox = new System.Windows.Forms.CheckBox();
			this.widthNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.widthLabel = new System.Windows.Forms.Label();
			this.lineWidthLabel = new System.Windows.Forms.Label();
			this.lineWidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.lineColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.lineColorLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.widthNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lineWidthNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// showBoundaryValuesLabel
			// 
			resources.ApplyResources(this.showBoundaryValuesLabel, "showBoundaryValuesLabel");
			this.showBoundaryValuesLabel.Name = "showBoundaryValuesLabel";
			// 
			// showFirstValueCheckBox
			// 
			resources.ApplyResources(this.showFirstValueCheckBox, "showFirstValueCheckBox");
			this.showFirstValueCheckBox.Name = "showFirstValueCheckBox";
			this.showFirstValueCheckBox.UseVisualStyleBackColor = true;
			this.showFirstValueCheckBox.CheckedChanged += new System.EventHandler(this.ShowFirstValueCheckBoxCheckedChanged);
			// 
			// showLastValueCheckBox
			// 
			resources.ApplyResources(this.showLastValueCheckBox, "showLastValueCheckBox");
			this.showLastValueCheckBox.Name = "showLastValueCheckBox";
			this.showLastValueCheckBox.UseVisualStyleBackColor = true;
			this.showLastValueCheckBox.CheckedChanged += new System.EventHandler(this.ShowLastValueCheckBoxCheckedChanged);
			// 
			// widthNumericUpDown
			// 
			resources.ApplyResources(this.widthNumericUpDown, "widthNumericUpDown");
			this.widthNumericUpDown.Name = "widthNumericUpDown";
			this.widthNumericUpDown.ValueChanged += new System.EventHandler(this.WidthNumericUpDownValueChanged);
			// 
			// widthLabel
			// 
			resources.ApplyResources(this.widthLabel, "widthLabel");
			this.widthLabel.Name = "widthLabel";
			// 
			// lineWidthLabel
			// 
			resources.ApplyResources(this.lineWidthLabel, "lineWidthLabel");
			this.lineWidthLabel.Name = "lineWidthLabel";
			// 
			// lineWidthNumericUpDown
			// 
			resources.ApplyResources(this.lineWidthNumericUpDown, "lineWidthNumericUpDown");
			this.lineWidthNumericUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.lineWidthNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.lineWidthNumericUpDown.Name = "lineWidthNumericUpDown";
			this.lineWidthNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.lineWidthNumericUpDown.ValueChanged += new System.EventHandler(this.LineWidthNumericUpDownValueChanged);
			// 
			// lineColorComboBox
			// 
			this.lineColorComboBox.Color = System.Drawing.Color.Empty;
			this.lineColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lineColorComboBox.DropDownHeight = 1;
			this.lineColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lineColorComboBox.DropDownWidth = 1;
			this.lineColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.lineColorComboBox, "lineColorComboBox");
			this.lineColorComboBox.Name = "lineColorComboBox";
			// 
			// lineColorLabel
			// 
			resources.ApplyResources(this.lineColorLabel, "lineColorLabel");
			this.lineColorLabel.Name = "lineColorLabel";
			// 
			// SparklineAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lineColorLabel);
			this.Controls.Add(this.lineColorComboBox);
			this.Controls.Add(this.lineWidthLabel);
			this.Controls.Add(this.lineWidthNumericUpDown);
			this.Controls.Add(this.widthLabel);
			this.Controls.Add(this.widthNumericUpDown);
			this.Controls.Add(this.showLastValueCheckBox);
			this.Controls.Add(this.showFirstValueCheckBox);
			this.Controls.Add(this.showBoundaryValuesLabel);
			this.Name = "SparklineAppearancePropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.widthNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lineWidthNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private Label showBoundaryValuesLabel;
		private CheckBox showFirstValueCheckBox;
		private CheckBox showLastValueCheckBox;
		private NumericUpDown widthNumericUpDown;
		private Label widthLabel;
		private Label lineWidthLabel;
		private NumericUpDown lineWidthNumericUpDown;
		private ColorComboBox lineColorComboBox;
		private Label lineColorLabel;
	}
}
