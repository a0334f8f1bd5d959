namespace Elteno.Dxp.Forms.Data.Adapters.SapBw.Configurations
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;

	using Elteno.Dxp.Data.Adapters.Mdolap;
	using Elteno.Dxp.Data.Adapters.SapBw;
	using Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties;

	/// <summary>
	/// Edits a custom value display format of a characteristic: the format string, with the member
	/// properties that can go into it listed below. OK is offered only while the format parses
	/// without errors; the errors are shown under the text.
	/// </summary>
	internal sealed class CustomDisplayValueFormatDialog : Form
	{
		private readonly SapBwMetadata metadata;
		private readonly TextBox formatTextBox;
		private readonly Label errorsLabel;
		private readonly Button okButton;

		public CustomDisplayValueFormatDialog(CustomValueDisplayFormat displayFormat, IEnumerable<MdolapMemberPropertyMetadata> memberProperties, SapBwMetadata metadata)
		{
			this.metadata = metadata;
			this.DisplayFormat = displayFormat;

			this.Text = Resources.CustomDisplayValueFormatDialogTitle;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(420, 300);

			this.formatTextBox = new TextBox { Dock = DockStyle.Top, Text = displayFormat?.FormatString ?? string.Empty };
			this.errorsLabel = new Label { Dock = DockStyle.Top, Height = 48, ForeColor = System.Drawing.Color.DarkRed };
			var propertiesListBox = new ListBox { Dock = DockStyle.Fill };
			propertiesListBox.Items.AddRange((memberProperties ?? Enumerable.Empty<MdolapMemberPropertyMetadata>())
				.Select(p => (object)(string.IsNullOrWhiteSpace(p.Caption) ? p.UniqueIdentifier : p.Caption)).ToArray());

			this.okButton = new Button { Text = Resources.OkButtonText, DialogResult = DialogResult.OK, Dock = DockStyle.Right };
			var cancelButton = new Button { Text = Resources.CancelButtonText, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
			var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			buttons.Controls.Add(this.okButton);
			buttons.Controls.Add(cancelButton);

			this.Controls.Add(propertiesListBox);
			this.Controls.Add(this.errorsLabel);
			this.Controls.Add(this.formatTextBox);
			this.Controls.Add(buttons);
			this.AcceptButton = this.okButton;
			this.CancelButton = cancelButton;

			this.formatTextBox.TextChanged += (sender, e) => this.Validate(this.formatTextBox.Text);
			this.Validate(this.formatTextBox.Text);
		}

		/// <summary>
		/// Gets the format as last validated: the one passed in until a valid one is typed.
		/// </summary>
		public CustomValueDisplayFormat DisplayFormat { get; private set; }

		private void Validate(string formatString)
		{
			IList<string> errors;
			var format = CustomValueDisplayFormat.Make(formatString, this.metadata, out errors);
			this.errorsLabel.Text = string.Join(Environment.NewLine, errors);
			this.okButton.Enabled = errors.Count == 0 && format != null;
			if (this.okButton.Enabled)
			{
				this.DisplayFormat = format;
			}
		}
	}
}
