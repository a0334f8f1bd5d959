using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Adapters.Oracle
{
	/// <summary>
	/// Lets the user edit an Oracle connect descriptor (the text of a TNS entry, such as
	/// (DESCRIPTION=(ADDRESS=...)(CONNECT_DATA=...))) in a multi-line box. OK keeps the edited
	/// text; Cancel keeps the old one.
	/// </summary>
	internal sealed class EditConnectDescriptorDialog : Form
	{
		private readonly TextBox descriptorTextBox;

		public EditConnectDescriptorDialog(string connectDescriptor)
		{
			Text = "Connect Descriptor";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(480, 260);

			descriptorTextBox = new TextBox
			{
				Multiline = true,
				AcceptsReturn = true,
				ScrollBars = ScrollBars.Vertical,
				Text = connectDescriptor ?? string.Empty,
				Location = new Point(12, 12),
				Size = new Size(456, 200),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
			};

			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(312, 224), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(393, 224), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Controls.Add(descriptorTextBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = null;
			CancelButton = cancelButton;
		}

		/// <summary>Gets the connect descriptor as edited, without surrounding white space.</summary>
		public string ConnectDescriptor => descriptorTextBox.Text.Trim();
	}
}
