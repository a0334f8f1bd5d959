namespace Elteno.Dxp.Forms.Visuals.Plots
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Visuals.FittingModels;
	using Elteno.Dxp.Forms.Visuals.FittingModels;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Dialog that edits a reference curve: its display name and, when a settings control is
	/// given, the settings of its fitting model. OK applies both; Cancel changes nothing.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RenameReferenceCurveDialog : Form
	{
		private readonly ReferenceCurve curve;
		private readonly Control settingsControl;
		private readonly TextBox nameTextBox;
		private readonly Button okButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameReferenceCurveDialog"/> class.
		/// </summary>
		/// <param name="curve">The curve to edit.</param>
		/// <param name="settingsControl">The control with the fitting model settings, or null.</param>
		/// <param name="allowRename">Whether the name box is shown; a model with several curves names them itself.</param>
		public RenameReferenceCurveDialog(ReferenceCurve curve, Control settingsControl, bool allowRename)
		{
			Robustness.ValidateArgumentNotNull("curve", curve);
			this.curve = curve;
			this.settingsControl = settingsControl;

			this.Text = curve.DisplayName;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
			var nameLabel = new Label { Text = "Name:", AutoSize = true, Visible = allowRename };
			this.nameTextBox = new TextBox { Text = curve.DisplayName, Width = 300, Visible = allowRename };
			layout.Controls.Add(nameLabel);
			layout.Controls.Add(this.nameTextBox);
			if (settingsControl != null)
			{
				layout.Controls.Add(settingsControl);
			}

			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Anchor = AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			this.okButton = new Button { Text = "OK" };
			this.okButton.Click += this.OkButtonClick;
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(this.okButton);
			layout.Controls.Add(buttons);
			this.Controls.Add(layout);
			this.AcceptButton = this.okButton;
			this.CancelButton = cancelButton;

			ISettingsControl settings = settingsControl as ISettingsControl;
			if (settings != null)
			{
				this.okButton.Enabled = settings.SettingsValid;
				settings.SettingsValidChanged += (sender, e) => this.okButton.Enabled = settings.SettingsValid;
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			(this.settingsControl as ISettingsControl)?.ApplyChanges();
			// Only a changed name becomes the custom name, so an untouched generated name keeps
			// following the model.
			if (this.nameTextBox.Visible && this.nameTextBox.Text != this.curve.DisplayName)
			{
				this.curve.CustomDisplayName = this.nameTextBox.Text;
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
