/*
 * Builds the control's child layout: a tab control with a properties page (name, display name and
 * password boxes, their edit buttons and the group tree) and a licenses page that holds the
 * license grid. The button clicks and the tab change are wired to the editing methods of the other
 * half of this class.
 */
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Application.Administration
{
	internal partial class UserPropertiesControl
	{
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent here never assigns components, so it stays null and only the
			// base disposal runs.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    var resources = new System.ComponentModel.ComponentResourceManager(typeof(UserPropertiesControl));
            this.groupTree = new PrincipalTreeView();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.propertiesTabPage = new System.Windows.Forms.TabPage();
            this.groupEditButton = new System.Windows.Forms.Button();
            this.memberLabel = new System.Windows.Forms.Label();
            this.passwordEditButton = new System.Windows.Forms.Button();
            this.userNameEditButton = new System.Windows.Forms.Button();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.nameLabel = new System.Windows.Forms.Label();
            this.licensesTabPage = new System.Windows.Forms.TabPage();
            this.licenseGridView = new LicenseGridView();
            this.displayNameLabel = new System.Windows.Forms.Label();
            this.displayNameTextBox = new System.Windows.Forms.TextBox();
            this.displayNameEditButton = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.propertiesTabPage.SuspendLayout();
            this.licensesTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupTree
            // 
            resources.ApplyResources(this.groupTree, "groupTree");
            this.groupTree.Name = "groupTree";
            this.groupTree.ShowPlusMinus = false;
            this.groupTree.ShowRootLines = false;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.propertiesTabPage);
            this.tabControl.Controls.Add(this.licensesTabPage);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.TabControlSelectedIndexChanged);
            // 
            // propertiesTabPage
            // 
            this.propertiesTabPage.Controls.Add(this.groupTree);
            this.propertiesTabPage.Controls.Add(this.groupEditButton);
            this.propertiesTabPage.Controls.Add(this.memberLabel);
            this.propertiesTabPage.Controls.Add(this.passwordEditButton);
            this.propertiesTabPage.Controls.Add(this.displayNameEditButton);
            this.propertiesTabPage.Controls.Add(this.userNameEditButton);
            this.propertiesTabPage.Controls.Add(this.displayNameTextBox);
            this.propertiesTabPage.Controls.Add(this.passwordTextBox);
            this.propertiesTabPage.Controls.Add(this.userNameTextBox);
            this.propertiesTabPage.Controls.Add(this.displayNameLabel);
            this.propertiesTabPage.Controls.Add(this.passwordLabel);
            this.propertiesTabPage.Controls.Add(this.nameLabel);
            resources.ApplyResources(this.propertiesTabPage, "propertiesTabPage");
            this.propertiesTabPage.Name = "propertiesTabPage";
            this.propertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // groupEditButton
            // 
            resources.ApplyResources(this.groupEditButton, "groupEditButton");
            this.groupEditButton.Name = "groupEditButton";
            this.groupEditButton.UseVisualStyleBackColor = true;
            this.groupEditButton.Click += new System.EventHandler(this.GroupEditButtonClick);
            // 
            // memberLabel
            // 
            resources.ApplyResources(this.memberLabel, "memberLabel");
            this.memberLabel.Name = "memberLabel";
            // 
            // passwordEditButton
            // 
            resources.ApplyResources(this.passwordEditButton, "passwordEditButton");
            this.passwordEditButton.Name = "passwordEditButton";
            this.passwordEditButton.UseVisualStyleBackColor = true;
            this.passwordEditButton.Click += new System.EventHandler(this.PasswordEditButtonClick);
            // 
            // userNameEditButton
            // 
            resources.ApplyResources(this.userNameEditButton, "userNameEditButton");
            this.userNameEditButton.Name = "userNameEditButton";
            this.userNameEditButton.UseVisualStyleBackColor = true;
            this.userNameEditButton.Click += new System.EventHandler(this.UserNameEditButtonClick);
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.ReadOnly = true;
            this.passwordTextBox.TabStop = false;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // userNameTextBox
            // 
            resources.ApplyResources(this.userNameTextBox, "userNameTextBox");
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.ReadOnly = true;
            this.userNameTextBox.TabStop = false;
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // nameLabel
            // 
            resources.ApplyResources(this.nameLabel, "nameLabel");
            this.nameLabel.Name = "nameLabel";
            // 
            // licensesTabPage
            // 
            this.licensesTabPage.Controls.Add(this.licenseGridView);
            resources.ApplyResources(this.licensesTabPage, "licensesTabPage");
            this.licensesTabPage.Name = "licensesTabPage";
            this.licensesTabPage.UseVisualStyleBackColor = true;
            // 
            // licenseGridView
            // 
            resources.ApplyResources(this.licenseGridView, "licenseGridView");
            this.licenseGridView.Name = "licenseGridView";
            // 
            // displayNameLabel
            // 
            resources.ApplyResources(this.displayNameLabel, "displayNameLabel");
            this.displayNameLabel.Name = "displayNameLabel";
            // 
            // displayNameTextBox
            // 
            resources.ApplyResources(this.displayNameTextBox, "displayNameTextBox");
            this.displayNameTextBox.Name = "displayNameTextBox";
            this.displayNameTextBox.ReadOnly = true;
            this.displayNameTextBox.TabStop = false;
            // 
            // displayNameEditButton
            // 
            resources.ApplyResources(this.displayNameEditButton, "displayNameEditButton");
            this.displayNameEditButton.Name = "displayNameEditButton";
            this.displayNameEditButton.UseVisualStyleBackColor = true;
            this.displayNameEditButton.Click += new System.EventHandler(this.DisplayNameEditButtonClick);
            // 
            // UserPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "UserPropertiesControl";
            this.tabControl.ResumeLayout(false);
            this.propertiesTabPage.ResumeLayout(false);
            this.propertiesTabPage.PerformLayout();
            this.licensesTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
		}

		#endregion

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage propertiesTabPage;
        private System.Windows.Forms.TabPage licensesTabPage;
        private System.Windows.Forms.Button passwordEditButton;
        private System.Windows.Forms.Button userNameEditButton;
        /// <summary>
        /// Read-only with masked characters; only its edit button acts on the password.
        /// </summary>
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.TextBox userNameTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.Button groupEditButton;
        private System.Windows.Forms.Label memberLabel;
        private PrincipalTreeView groupTree;
        private LicenseGridView licenseGridView;
        private System.Windows.Forms.Button displayNameEditButton;
        private System.Windows.Forms.TextBox displayNameTextBox;
        private System.Windows.Forms.Label displayNameLabel;
	}
}
