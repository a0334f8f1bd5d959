using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Forms.Visuals.ValueRenderers
{
	/// <summary>
	/// Summary description for GeometryRendererSettingsDialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GeometryRendererSettingsDialog : Form
	{
		private readonly GeometryRendererSettings model;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private Label borderColorLabel;
		private Label shapeColorLabel;
		private Label borderWeightLabel;
		private ColorComboBox shapeColorComboBox;
		private ColorComboBox borderColorComboBox;
		private NumericUpDown borderWeightNumericUpDown;
		private Button helpButton;
		private Button cancelButton;
		private Button okButton;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="GeometryRendererSettingsDialog"/> class.
		/// </summary>
		/// <param name="model"></param>
		public GeometryRendererSettingsDialog(GeometryRendererSettings model)
			: this()
		{
			this.model = model;
			shapeColorComboBox.Palette = ColorPalette.PaletteColors;
			shapeColorComboBox.Color = model.ShapeColor;
			borderColorComboBox.Palette = ColorPalette.PaletteColors;
			borderColorComboBox.Color = model.BorderColor;
			borderWeightNumericUpDown.Value = model.BorderWidth;
		}

		private GeometryRendererSettingsDialog()
		{
			InitializeComponent();
		}

		private void HelpButton_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
		}

		private void BorderWeight_ValueChanged(object sender, System.EventArgs e)
		{
			model.BorderWidth = (int)borderWeightNumericUpDown.Value;
		}

		private void ShapeColorComboBox_ColorChanged(object sender, System.EventArgs e)
		{
			model.ShapeColor = shapeColorComboBox.Color;
		}

		private void BorderColorComboBox_ColorChanged(object sender, System.EventArgs e)
		{
			model.BorderColor = borderColorComboBox.Color;
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(GeometryRendererSettingsDialog));
			this.borderColorLabel = new Label();
			this.shapeColorLabel = new Label();
			this.borderWeightLabel = new Label();
			this.borderWeightNumericUpDown = new NumericUpDown();
			this.helpButton = new Button();
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.shapeColorComboBox = new ColorComboBox();
			this.borderColorComboBox = new ColorComboBox();
			this.helpProvider = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.borderWeightNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// borderColorLabel
			// 
			resources.ApplyResources(this.borderColorLabel, "borderColorLabel");
			this.borderColorLabel.Name = "borderColorLabel";
			// 
			// shapeColorLabel
			// 
			resources.ApplyResources(this.shapeColorLabel, "shapeColorLabel");
			this.shapeColorLabel.Name = "shapeColorLabel";
			// 
			// borderWeightLabel
			// 
			resources.ApplyResources(this.borderWeightLabel, "borderWeightLabel");
			this.borderWeightLabel.Name = "borderWeightLabel";
			// 
			// borderWeightNumericUpDown
			// 
			resources.ApplyResources(this.borderWeightNumericUpDown, "borderWeightNumericUpDown");
			this.borderWeightNumericUpDown.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.borderWeightNumericUpDown.Name = "borderWeightNumericUpDown";
			this.borderWeightNumericUpDown.ValueChanged += this.BorderWeight_ValueChanged;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += this.HelpButton_Click;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// shapeColorComboBox
			// 
			this.shapeColorComboBox.Color = Color.Empty;
			this.shapeColorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.shapeColorComboBox.DropDownHeight = 1;
			this.shapeColorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.shapeColorComboBox.DropDownWidth = 1;
			this.shapeColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.shapeColorComboBox, "shapeColorComboBox");
			this.shapeColorComboBox.Name = "shapeColorComboBox";
			this.shapeColorComboBox.ColorChanged += this.ShapeColorComboBox_ColorChanged;
			// 
			// borderColorComboBox
			// 
			this.borderColorComboBox.Color = Color.Empty;
			this.borderColorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.borderColorComboBox.DropDownHeight = 1;
			this.borderColorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.borderColorComboBox.DropDownWidth = 1;
			this.borderColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.borderColorComboBox, "borderColorComboBox");
			this.borderColorComboBox.Name = "borderColorComboBox";
			this.borderColorComboBox.ColorChanged += this.BorderColorComboBox_ColorChanged;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// GeometryRendererSettingsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.borderColorLabel);
			this.Controls.Add(this.shapeColorLabel);
			this.Controls.Add(this.borderWeightLabel);
			this.Controls.Add(this.shapeColorComboBox);
			this.Controls.Add(this.borderColorComboBox);
			this.Controls.Add(this.borderWeightNumericUpDown);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GeometryRendererSettingsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.borderWeightNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
