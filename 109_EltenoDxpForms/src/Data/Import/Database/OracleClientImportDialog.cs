using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import.Database {
	/// <summary>
	/// A dialog for importing Oracle data: the user gives server, user name and password, and the dialog
	/// builds the connection string from them.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class OracleClientImportDialog : Form {
		private readonly TextBox serverTextBox = new TextBox();
		private readonly TextBox usernameTextBox = new TextBox();
		private readonly TextBox passwordTextBox = new TextBox { UseSystemPasswordChar = true };
		private readonly CheckBox allowSavingCredentialsCheckBox = new CheckBox();
		private string connectionString;
		private bool allowSavingCredentials;

		public OracleClientImportDialog() {
			Text = "Oracle Connection";
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(380, 164);

			int y = 10;
			AddRow("Server:", serverTextBox, ref y);
			AddRow("User name:", usernameTextBox, ref y);
			AddRow("Password:", passwordTextBox, ref y);
			allowSavingCredentialsCheckBox.Text = "Allow saving credentials";
			allowSavingCredentialsCheckBox.AutoSize = true;
			allowSavingCredentialsCheckBox.Location = new Point(8, y + 2);
			Controls.Add(allowSavingCredentialsCheckBox);

			var okButton = new Button { Text = "OK", Location = new Point(212, ClientSize.Height - 32) };
			var cancelButton = new Button { Text = "Cancel", Location = new Point(293, ClientSize.Height - 32) };
			okButton.Click += OkButtonClick;
			cancelButton.Click += CancelButtonClick;
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		public OracleClientImportDialog(bool allowSavingCredentials, bool enableAllowSavingCredentials) : this() {
			// A disabled checkbox never reports true; the requested value counts only when the
			// user may change it.
			this.allowSavingCredentials = enableAllowSavingCredentials ? allowSavingCredentials : false;
			allowSavingCredentialsCheckBox.Enabled = enableAllowSavingCredentials;
			allowSavingCredentialsCheckBox.Checked = this.allowSavingCredentials;
		}

		public OracleClientImportDialog(string connectionString, bool allowSavingCredentials, bool enableAllowSavingCredentials) : this(allowSavingCredentials, enableAllowSavingCredentials) {
			var builder = new DbConnectionStringBuilder();
			// If the string cannot be parsed, the dialog keeps the state set by the other
			// constructors.
			try {
				builder.ConnectionString = connectionString;
				serverTextBox.Text = Read(builder, "Data Source");
				usernameTextBox.Text = Read(builder, "User ID");
				passwordTextBox.Text = Read(builder, "Password");
			} catch (ArgumentException) {
				// Ignore errors related to invalid connection string.
			}
		}

		/// <summary>
		/// The connection string that should be used to connect to the database.
		/// </summary>
		public string ConnectionString {
			get { return connectionString; }
		}

		/// <summary>
		/// Should credentials be saved.
		/// </summary>
		public bool AllowSavingCredentials {
			get { return allowSavingCredentials; }
		}

		private void AddRow(string label, TextBox textBox, ref int y) {
			Controls.Add(new Label { Text = label, Location = new Point(8, y + 3), AutoSize = true });
			textBox.Location = new Point(110, y);
			textBox.Size = new Size(262, 20);
			Controls.Add(textBox);
			y += 28;
		}

		private static string Read(DbConnectionStringBuilder builder, string key) {
			object value;
			return builder.TryGetValue(key, out value) ? Convert.ToString(value) : string.Empty;
		}

		private string GetCurrentConnectionString() {
			var builder = new DbConnectionStringBuilder();
			if (serverTextBox.Text.Length > 0)
				builder["Data Source"] = serverTextBox.Text;
			// Empty fields are left out rather than written as empty keys.
			if (usernameTextBox.Text.Length > 0)
				builder["User ID"] = usernameTextBox.Text;
			if (passwordTextBox.Text.Length > 0)
				builder["Password"] = passwordTextBox.Text;
			return builder.ConnectionString;
		}

		private void CancelButtonClick(object sender, EventArgs e) {
			connectionString = string.Empty;
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void OkButtonClick(object sender, EventArgs e) {
			connectionString = GetCurrentConnectionString();
			// The checkbox is read only on OK, so Cancel keeps the value set by the constructor.
			allowSavingCredentials = allowSavingCredentialsCheckBox.Checked;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
