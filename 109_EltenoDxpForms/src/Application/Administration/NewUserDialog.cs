/*
 * Collects a name and password for a new user, validates them and asks the administration handler
 * to create the account. Every check runs before any decision, so all problems are marked at once.
 * The dialog closes only when creation succeeds, after which the caller can read the trimmed name
 * through UserName. A user directory failure is shown in an error dialog and logged while the
 * dialog stays open.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	[DoNotUseOutsideAssembly]
	internal class NewUserDialog : TemplateDialog
	{
		private readonly AdministrationHandler handler;

		private IContainer components;

		private Label label3;

		private Label label2;

		private Label label1;

		private TextBox passwordConfirmationTextBox;

		private TextBox passwordTextBox;

		private TextBox nameTextBox;

		private NewUserDialog()
		{
			InitializeComponent();
		}

		public NewUserDialog(AdministrationHandler handler) : this()
		{
			this.handler = handler;
			nameTextBox.MaxLength = this.handler.MaxPrincipalNameLength;
			nameTextBox.Focus();
		}

		public string UserName => nameTextBox.Text;

		private void OkButtonClick(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			DialogResult = DialogResult.None;
			errorProvider.Clear();
			// Writing the trimmed name back means the value that is checked, sent to the handler
			// and returned by UserName is the same string.
			nameTextBox.Text = nameTextBox.Text.Trim();
			// The trimmed password is used only to detect a password made of whitespace alone. The
			// untrimmed text is what gets checked for length, colons and matching, and it is what
			// gets sent.
			string text = passwordTextBox.Text.Trim();
			bool isValid = true;
			if (nameTextBox.Text.Length == 0)
			{
				errorProvider.SetError(nameTextBox, Resources.AdminNameNeeded);
				isValid = false;
			}
			if (nameTextBox.Text.Length > handler.MaxPrincipalNameLength)
			{
				errorProvider.SetError(nameTextBox, Resources.AdminNameTooLong);
				isValid = false;
			}
			// When several checks fail on one box, the later SetError replaces the earlier
			// message, so a long name containing a colon shows only the colon error.
			if (nameTextBox.Text.Contains(":"))
			{
				errorProvider.SetError(nameTextBox, Resources.AdminNameIllegalChar.Format(":"));
				isValid = false;
			}
			if (passwordTextBox.Text.Length == 0)
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordNeeded);
				isValid = false;
			}
			else if (text.Length == 0)
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordOnlyWhitespace);
				isValid = false;
			}
			// Passwords over 50 characters are rejected, and this limit is fixed here rather than
			// taken from the handler.
			if (passwordTextBox.Text.Length > 50)
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordTooLong);
				isValid = false;
			}
			if (passwordTextBox.Text.Contains(":"))
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordIllegalChar.Format(":"));
				isValid = false;
			}
			if (passwordTextBox.Text != passwordConfirmationTextBox.Text)
			{
				errorProvider.SetError(passwordConfirmationTextBox, Resources.AdminPasswordDontMatch);
				isValid = false;
			}
			if (isValid)
			{
				try
				{
					handler.CreateUser(nameTextBox.Text, passwordTextBox.Text);
					DialogResult = DialogResult.OK;
				}
				catch (UserDirectoryServiceException ex)
				{
					string caption = Resources.AdminFailedActionCreateUser.Format(nameTextBox.Text);
					string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionCreateUser, nameTextBox.Text);
					ErrorDialog.ShowDialog(caption, message, ex);
					AdministrationHandler.Log.Error(message, ex);
				}
			}
			Cursor = Cursors.Default;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(NewUserDialog));
			label3 = new Label();
			label2 = new Label();
			label1 = new Label();
			passwordConfirmationTextBox = new TextBox();
			passwordTextBox = new TextBox();
			nameTextBox = new TextBox();
			((ISupportInitialize)errorProvider).BeginInit();
			SuspendLayout();
			componentResourceManager.ApplyResources(cancelButton, "cancelButton");
			componentResourceManager.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.None;
			okButton.Click += OkButtonClick;
			componentResourceManager.ApplyResources(label3, "label3");
			label3.Name = "label3";
			componentResourceManager.ApplyResources(label2, "label2");
			label2.Name = "label2";
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			componentResourceManager.ApplyResources(passwordConfirmationTextBox, "passwordConfirmationTextBox");
			passwordConfirmationTextBox.Name = "passwordConfirmationTextBox";
			passwordConfirmationTextBox.UseSystemPasswordChar = true;
			componentResourceManager.ApplyResources(passwordTextBox, "passwordTextBox");
			passwordTextBox.Name = "passwordTextBox";
			passwordTextBox.UseSystemPasswordChar = true;
			componentResourceManager.ApplyResources(nameTextBox, "nameTextBox");
			nameTextBox.Name = "nameTextBox";
			componentResourceManager.ApplyResources(this, "$this");
			base.Controls.Add(passwordConfirmationTextBox);
			base.Controls.Add(passwordTextBox);
			base.Controls.Add(nameTextBox);
			base.Controls.Add(label3);
			base.Controls.Add(label2);
			base.Controls.Add(label1);
			base.Name = "NewUserDialog";
			base.Controls.SetChildIndex(cancelButton, 0);
			base.Controls.SetChildIndex(okButton, 0);
			base.Controls.SetChildIndex(label1, 0);
			base.Controls.SetChildIndex(label2, 0);
			base.Controls.SetChildIndex(label3, 0);
			base.Controls.SetChildIndex(nameTextBox, 0);
			base.Controls.SetChildIndex(passwordTextBox, 0);
			base.Controls.SetChildIndex(passwordConfirmationTextBox, 0);
			((ISupportInitialize)errorProvider).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
