/*
 * A code-built modal dialog that edits one map-chart feature layer preference. It has a title, a
 * library path, and a choice between the default color and a fixed color. The constructor copies
 * the layer's values into the controls. Every change to the title or the checkbox re-evaluates
 * which controls are enabled. The layer object itself is changed only by the OK button's Click
 * handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Edits a default feature layer of the map chart: its title, made unique among the other
	/// layers on OK, the library path of its data and its color. The layer is written only on
	/// OK, as the other layer dialogs do. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FeatureLayerPreferenceDialog : Form
	{
		private readonly FeatureLayerPreference layer;
		/// <summary>
		/// These are the other layers' titles, used only when OK is pressed to keep the new title
		/// from clashing with them.
		/// </summary>
		private readonly IEnumerable<string> takenTitles;

		private Label titleLabel;
		private TextBox titleTextBox;
		private Label libraryPathLabel;
		private TextBox libraryPathTextBox;
		private CheckBox useDefaultColorCheckBox;
		private Label colorLabel;
		private ColorComboBox colorComboBox;
		private Button okButton;
		private Button cancelButton;

		/// <param name="layer">The layer to edit.</param>
		/// <param name="takenTitles">The titles of the other layers.</param>
		public FeatureLayerPreferenceDialog(FeatureLayerPreference layer, IEnumerable<string> takenTitles)
		{
			// A null layer fails here, before any of its properties are read.
			Robustness.ValidateArgumentNotNull("layer", layer);
			this.layer = layer;
			this.takenTitles = takenTitles;
			InitializeComponent();

			titleTextBox.Text = layer.Title;
			libraryPathTextBox.Text = layer.LibraryPath;
			useDefaultColorCheckBox.Checked = layer.UseDefaultFixedColor;
			// The palette is assigned before the color so the combo box can show the stored color
			// among its choices.
			colorComboBox.Palette = Elteno.Dxp.Framework.Drawing.ColorPalette.PaletteColors;
			colorComboBox.Color = layer.FixedColor;
			// The change handlers are already attached, but setting a value equal to the control's
			// default raises no event. This call makes the enabled state right in every case.
			UpdateControls();
		}

		private void UpdateControls()
		{
			// OK is enabled only when the title has a non-blank character. For example, "  " trims
			// to length 0 and disables OK.
			okButton.Enabled = titleTextBox.Text.Trim().Length > 0;
			// The color label and picker are disabled while the default color is chosen. The fixed
			// color is still kept and written on OK.
			colorLabel.Enabled = colorComboBox.Enabled = !useDefaultColorCheckBox.Checked;
		}

		private void OnControlChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		/// <summary>
		/// The OK button's handler writes all four values into the layer. Cancel and closing the
		/// window write nothing.
		/// </summary>
		private void OkButtonClick(object sender, EventArgs e)
		{
			layer.Title = Elteno.Dxp.Data.NameString.CreateUniqueName(titleTextBox.Text, takenTitles);
			layer.LibraryPath = libraryPathTextBox.Text;
			layer.UseDefaultFixedColor = useDefaultColorCheckBox.Checked;
			layer.FixedColor = colorComboBox.Color;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FeatureLayerPreferenceDialog));
			this.titleLabel = new Label();
			this.titleTextBox = new TextBox();
			this.libraryPathLabel = new Label();
			this.libraryPathTextBox = new TextBox();
			this.useDefaultColorCheckBox = new CheckBox();
			this.colorLabel = new Label();
			this.colorComboBox = new ColorComboBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			this.titleLabel.Name = "titleLabel";
			// 
			// titleTextBox
			// 
			resources.ApplyResources(this.titleTextBox, "titleTextBox");
			this.titleTextBox.Name = "titleTextBox";
			this.titleTextBox.TextChanged += new EventHandler(this.OnControlChanged);
			// 
			// libraryPathLabel
			// 
			resources.ApplyResources(this.libraryPathLabel, "libraryPathLabel");
			this.libraryPathLabel.Name = "libraryPathLabel";
			// 
			// libraryPathTextBox
			// 
			resources.ApplyResources(this.libraryPathTextBox, "libraryPathTextBox");
			this.libraryPathTextBox.Name = "libraryPathTextBox";
			// 
			// useDefaultColorCheckBox
			// 
			resources.ApplyResources(this.useDefaultColorCheckBox, "useDefaultColorCheckBox");
			this.useDefaultColorCheckBox.Name = "useDefaultColorCheckBox";
			this.useDefaultColorCheckBox.UseVisualStyleBackColor = true;
			this.useDefaultColorCheckBox.CheckedChanged += new EventHandler(this.OnControlChanged);
			// 
			// colorLabel
			// 
			resources.ApplyResources(this.colorLabel, "colorLabel");
			this.colorLabel.Name = "colorLabel";
			// 
			// colorComboBox
			// 
			this.colorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.colorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.colorComboBox, "colorComboBox");
			this.colorComboBox.Name = "colorComboBox";
			this.colorComboBox.ShowResetButton = false;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// FeatureLayerPreferenceDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.titleTextBox);
			this.Controls.Add(this.libraryPathLabel);
			this.Controls.Add(this.libraryPathTextBox);
			this.Controls.Add(this.useDefaultColorCheckBox);
			this.Controls.Add(this.colorLabel);
			this.Controls.Add(this.colorComboBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FeatureLayerPreferenceDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
