/*
 * Shows a fixed-size login dialog with the data source name, any error message from the model, a
 * user name box and a masked password box. OK copies both boxes into the model and closes with
 * DialogResult.OK. Cancel writes nothing to the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// Dialog where the user logs in to a data source: user name (when the source takes one) and
	/// password, written to the model on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataSourceCredentialsDialog : Form
	{
		private readonly DataSourceCredentials model;
		private readonly TextBox userNameTextBox = new TextBox();
		private readonly TextBox passwordTextBox = new TextBox { UseSystemPasswordChar = true };

		/// <summary>
		/// Creates the dialog for the data source of the model.
		/// </summary>
		public DataSourceCredentialsDialog(DataSourceCredentials model)
		{
			this.model = model;
			Text = "Log In";
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 170);

			var sourceLabel = new Label { Text = "Log in to " + model.DataSourceName, Location = new Point(8, 8), AutoSize = true };
			// Shows the model's error message in red; a null message shows nothing.
			var errorLabel = new Label { Text = model.ErrorMessage ?? string.Empty, ForeColor = Color.Firebrick, Location = new Point(8, 28), Size = new Size(344, 30) };
			var userNameLabel = new Label { Text = "User name:", Location = new Point(8, 67), AutoSize = true };
			userNameTextBox.Location = new Point(100, 64);
			userNameTextBox.Size = new Size(252, 20);
			userNameTextBox.Text = model.InitialUserName ?? string.Empty;
			// When the source takes no user name, the box is disabled but still shows the initial
			// name, and OK still copies its text.
			userNameTextBox.Enabled = model.UserNameEnabled;
			var passwordLabel = new Label { Text = "Password:", Location = new Point(8, 95), AutoSize = true };
			passwordTextBox.Location = new Point(100, 92);
			passwordTextBox.Size = new Size(252, 20);
			var okButton = new Button { Text = "OK", Location = new Point(196, 134) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(277, 134) };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { sourceLabel, errorLabel, userNameLabel, userNameTextBox, passwordLabel, passwordTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			// Runs when the form is first shown. Focus goes to the user name box only when it is
			// enabled and empty; otherwise it goes to the password box, so a prefilled name lets
			// the user type the password at once.
			Shown += delegate { (model.UserNameEnabled && userNameTextBox.Text.Length == 0 ? userNameTextBox : passwordTextBox).Select(); };
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Both values are written without any check, so an empty password is passed on as is.
			model.UserName = userNameTextBox.Text;
			model.Password = passwordTextBox.Text;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
