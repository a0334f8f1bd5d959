/*
 * Collects a name for a new group and asks the administration handler to create it, either at top
 * level or under the group passed to the constructor. The constructor decides which placement
 * options are offered, based on that parent. The OK handler validates the trimmed name, creates
 * the group and closes the dialog only on success. A failure from the user directory is shown in a
 * message box and logged, and the dialog stays open for another attempt.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	[DoNotUseOutsideAssembly]
	internal class NewGroupDialog : TemplateDialog
	{
		private readonly AdministrationHandler handler;

		private readonly Group parent;

		private IContainer components;

		private Label label1;

		private TextBox nameTextBox;

		private RadioButton groupTopLevelRadioButton;

		private RadioButton groupMemberRadioButton;

		private Button helpButton;

		private DxpHelpProvider helpProvider;

		private NewGroupDialog()
		{
			InitializeComponent();
		}

		public NewGroupDialog(AdministrationHandler handler, Group parent) : this()
		{
			this.handler = handler;
			nameTextBox.MaxLength = this.handler.MaxPrincipalNameLength;
			this.parent = parent;
			// With no parent the member option cannot apply, so only top-level placement is
			// offered. The everyone group is handled the same way, though its name is still
			// appended to the option text.
			if (this.parent == null)
			{
				groupMemberRadioButton.Enabled = false;
				groupTopLevelRadioButton.Checked = true;
			}
			else if (this.handler.IsEveryoneGroup(this.parent))
			{
				groupMemberRadioButton.Text += this.parent.UserAndDisplayName;
				groupMemberRadioButton.Enabled = false;
				groupTopLevelRadioButton.Checked = true;
			}
			else
			{
				groupMemberRadioButton.Text += this.parent.UserAndDisplayName;
				groupMemberRadioButton.Checked = true;
			}
			nameTextBox.Focus();
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Resetting the result keeps the dialog open after a validation error or a failed
			// creation; only a successful create sets OK.
			DialogResult = DialogResult.None;
			errorProvider.Clear();
			nameTextBox.Text = nameTextBox.Text.Trim();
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
			if (!isValid)
			{
				return;
			}

			// A null parent asks the handler for a top-level group. This also happens when a
			// parent exists but the top-level option is the one checked.
			Group parentGroup = null;
			if (groupMemberRadioButton.Checked)
			{
				parentGroup = parent;
			}
			try
			{
				Cursor = Cursors.WaitCursor;
				handler.CreateGroup(nameTextBox.Text, parentGroup);
				DialogResult = DialogResult.OK;
			}
			catch (UserDirectoryServiceException ex)
			{
				string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionCreateGroup, nameTextBox.Text);
				MessageBoxUtilities.ShowLocalizedError(this, message, Array.Empty<object>());
				AdministrationHandler.Log.Error(message, ex);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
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
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(NewGroupDialog));
			label1 = new Label();
			nameTextBox = new TextBox();
			groupTopLevelRadioButton = new RadioButton();
			groupMemberRadioButton = new RadioButton();
			helpButton = new Button();
			helpProvider = new DxpHelpProvider();
			((ISupportInitialize)errorProvider).BeginInit();
			SuspendLayout();
			componentResourceManager.ApplyResources(cancelButton, "cancelButton");
			componentResourceManager.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.None;
			okButton.Click += OkButtonClick;
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			componentResourceManager.ApplyResources(nameTextBox, "nameTextBox");
			nameTextBox.Name = "nameTextBox";
			componentResourceManager.ApplyResources(groupTopLevelRadioButton, "groupTopLevelRadioButton");
			groupTopLevelRadioButton.Name = "groupTopLevelRadioButton";
			groupTopLevelRadioButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(groupMemberRadioButton, "groupMemberRadioButton");
			groupMemberRadioButton.Name = "groupMemberRadioButton";
			groupMemberRadioButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += HelpButtonClick;
			componentResourceManager.ApplyResources(helpProvider, "helpProvider");
			componentResourceManager.ApplyResources(this, "$this");
			base.Controls.Add(nameTextBox);
			base.Controls.Add(helpButton);
			base.Controls.Add(groupMemberRadioButton);
			base.Controls.Add(groupTopLevelRadioButton);
			base.Controls.Add(label1);
			helpProvider.SetHelpKeyword(this, componentResourceManager.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)componentResourceManager.GetObject("$this.HelpNavigator"));
			base.Name = "NewGroupDialog";
			helpProvider.SetShowHelp(this, (bool)componentResourceManager.GetObject("$this.ShowHelp"));
			base.Controls.SetChildIndex(cancelButton, 0);
			base.Controls.SetChildIndex(okButton, 0);
			base.Controls.SetChildIndex(label1, 0);
			base.Controls.SetChildIndex(groupTopLevelRadioButton, 0);
			base.Controls.SetChildIndex(groupMemberRadioButton, 0);
			base.Controls.SetChildIndex(helpButton, 0);
			base.Controls.SetChildIndex(nameTextBox, 0);
			((ISupportInitialize)errorProvider).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
