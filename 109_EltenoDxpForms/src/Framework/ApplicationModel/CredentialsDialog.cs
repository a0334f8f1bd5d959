/*
 * A modal prompt for a user name and password for a named, read-only data source. Its properties
 * map straight onto the controls, so callers and subclasses set them after construction to adjust
 * the prompt. Turning the password off swaps the box's content for an unmasked integrated-login
 * message. The help button and F1 help depend on HelpKeyword being non-empty, and ClearPassword
 * lets subclasses reset the fields after a rejected login.
 */
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.ApplicationModel
{
	/// <summary>
	/// Prompts for username/password.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class CredentialsDialog : Form
	{
		#region Constructors

		public CredentialsDialog()
		{
			this.InitializeComponent();
		}

		#endregion

		public string Username
		{
			get
			{
				return this.inputUserName.Text;
			}
			set
			{
				this.inputUserName.Text = value;
			}
		}

		public string Password
		{
			get { return this.inputPassword.Text; }
		}

		public bool PasswordEnabled
		{
			get
			{
				return this.inputPassword.Enabled;
			}
			set
			{
				this.inputPassword.Enabled = value;
				// Only false changes the label, text and masking; setting true afterwards
				// re-enables the box but leaves the message shown and the label hidden.
				if (!value)
				{
					this.labelPassword.Visible = false;
					this.inputPassword.Text = global::Elteno.Dxp.Application.Properties.Resources.Reconnect_IntegratedLoginPasswordMessage;
					this.inputPassword.UseSystemPasswordChar = false;
					this.inputPassword.PasswordChar = '\0';
				}
			}
		}

		public bool UsernameEnabled
		{
			get
			{
				return this.inputUserName.Enabled;
			}
			set
			{
				this.inputUserName.Enabled = value;
			}
		}

		public string DataSourceName
		{
			get
			{
				return this.dataSourceNameTextBox.Text;
			}
			set
			{
				this.dataSourceNameTextBox.Text = value;
			}
		}

		public string HelpKeyword
		{
			get
			{
				return this.helpProvider.GetHelpKeyword(this);
			}
			set
			{
				this.helpProvider.SetHelpKeyword(this, value);
				// A null or empty keyword turns off F1 help and hides the help button together.
				this.helpProvider.SetShowHelp(this, !string.IsNullOrEmpty(value));
				this.helpButton.Visible = !string.IsNullOrEmpty(value);
			}
		}

		/// <summary>
		/// Empties the password and selects the whole user name so the user can retype either.
		/// </summary>
		protected void ClearPassword()
		{
			this.inputPassword.Clear();

			this.inputUserName.SelectAll();
			this.inputUserName.Focus();
		}

		#region Event handelers

		private void HelpButton_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		private void CredentialsDialog_Shown(object sender, System.EventArgs e)
		{
			// When the user name is locked, focus goes straight to the password box.
			if (this.UsernameEnabled)
			{
				this.inputUserName.Focus();
			}
			else
			{
				this.inputPassword.Focus();
			}
		}

		private void InputPassword_Enter(object sender, System.EventArgs e)
		{
			// Selecting everything on entry means typing replaces the existing password instead of
			// appending to it.
			inputPassword.SelectAll();
		}

		#endregion
	}
}
