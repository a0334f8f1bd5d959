/*
 * Lets an administrator choose the groups that one user belongs to, with the available groups on
 * one side as a hierarchical or alphabetical tree and the user's current groups on the other. The
 * constructor fetches three Root objects from the AdministrationHandler. Add and Remove change
 * both the hierarchical tree and includedList, then UpdateIncludedView refilters the tree and
 * reloads the included view. On OK, role groups added in this session must be confirmed, and the
 * list is sent back through SetOwnerList only when its checksum differs from the one taken at
 * load. Dispose detaches the handlers and clears the three trees.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Forms.Application.Administration
{
	[DoNotUseOutsideAssembly]
	internal class EditOwnersDialog : Form
	{
		#region Enclosed

		/// <summary>
		/// Supplies the three lists, the immutability and administrator checks, and the final
		/// SetOwnerList save.
		/// </summary>
		AdministrationHandler handler;
		readonly User underEditing;
		Root availableHierarchical;
		Root availableAlphabetical;
		Root includedList;
		/// <summary>
		/// Group names at load time; okButton_Click checks against this set so that role
		/// confirmations only appear for groups added while the dialog was open.
		/// </summary>
		HashSet<string> originalIncludedGroupNames;
		/// <summary>
		/// Checksum of includedList taken before any edit. Because the checksum is an XOR, adding
		/// group G and then removing it returns the same value, so OK saves nothing.
		/// </summary>
		readonly int checksumOfIncluded;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Label includedLabel;
		private System.Windows.Forms.Label availableLabel;
		private PrincipalTreeView availableView;
		private PrincipalTreeView includedView;
		private System.Windows.Forms.RadioButton alphabeticalRadioButton;
		private System.Windows.Forms.RadioButton hierarchicalRadioButton;
		private System.Windows.Forms.GroupBox radioButtonGroupBox;
		private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Only builds the designer controls; the public constructor chains here so the controls
		/// exist before it configures them.
		/// </summary>
		EditOwnersDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EditOwnersDialog(AdministrationHandler handler, User underEditing) : this()
		{
			Robustness.ValidateArgumentNotNull("handler", handler);
			Robustness.ValidateArgumentNotNull("underEditing", underEditing);

			this.handler = handler;
			this.underEditing = underEditing;
			this.Text = Localization.Format(Elteno.Dxp.Forms.Properties.Resources.AdminEditOwnersTitle, this.underEditing.UserAndDisplayName);

			// Both views hide user nodes so only groups are listed; only the included view sets
			// HideFiltered, and it is loaded from the tree that FilterTree marks.
			availableView.HideUsers = true;
			availableView.MarkSamePrincipals = true;
			includedView.HideFiltered = true;
			includedView.HideUsers = true;
			includedView.MarkSamePrincipals = true;

			// These handlers are attached in code rather than in InitializeComponent;
			// DetachEventListeners removes the same four.
			this.availableView.AfterSelect += new TreeViewEventHandler(this.availableView_AfterSelect);
			this.includedView.AfterSelect += new TreeViewEventHandler(this.includedView_AfterSelect);
			this.availableView.DoubleClick += new EventHandler(this.availableView_DoubleClick);
			this.includedView.DoubleClick += new EventHandler(this.includedView_DoubleClick);

			// If any of the three fetches fails, the error is shown and logged, DialogResult
			// becomes Retry and the constructor returns before either view is loaded.
			try
			{
				availableHierarchical = handler.GetGroupTree(this.underEditing);
				availableAlphabetical = handler.GetPrincipalList(PrincipalType.Groups);
				includedList = handler.GetOwnerList(this.underEditing);
				originalIncludedGroupNames = new HashSet<string>();
				foreach (IPrincipal user in includedList)
				{
					originalIncludedGroupNames.Add(user.Name);
				}
			}
			catch (UserDirectoryServiceException ex)
			{
				string text = UserDirectoryServiceExceptionHelper.GetMessage(ex, Elteno.Dxp.Forms.Properties.Resources.AdminFailedActionGetGroups, this.underEditing.UserAndDisplayName);
				MessageBoxUtilities.ShowLocalizedError(this, text);
				AdministrationHandler.Log.Error(text, ex);
				this.DialogResult = DialogResult.Retry;
				return;
			}

			this.checksumOfIncluded = includedList.Checksum;

			// The available view starts with the hierarchical tree, matching the hierarchical
			// radio button that the designer code checks by default.
			availableView.Load(availableHierarchical);
			this.UpdateIncludedView();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Called from Dispose. Removing with new delegate instances works because delegate
		/// equality compares the target and the method. Clearing each Root empties nested groups
		/// recursively, and the null checks skip trees that were never loaded.
		/// </summary>
		private void DetachEventListeners()
		{
			this.availableView.AfterSelect -= new TreeViewEventHandler(this.availableView_AfterSelect);
			this.includedView.AfterSelect -= new TreeViewEventHandler(this.includedView_AfterSelect);
			this.availableView.DoubleClick -= new EventHandler(this.availableView_DoubleClick);
			this.includedView.DoubleClick -= new EventHandler(this.includedView_DoubleClick);

			if (this.availableHierarchical != null)
			{
				this.availableHierarchical.Clear();
				this.availableHierarchical = null;
			}

			if (this.availableAlphabetical != null)
			{
				this.availableAlphabetical.Clear();
				this.availableAlphabetical = null;
			}

			if (this.includedList != null)
			{
				this.includedList.Clear();
				this.includedList = null;
			}
		}

		/// <summary>
		/// Enables Add only for a principal that is not yet included and not immutable; a node
		/// whose Tag is not a principal passes null on.
		/// </summary>
		private void availableView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			IPrincipal principal = e.Node.Tag as IPrincipal;
			addButton.Enabled = IsAddAllowed(principal);
		}

		private void includedView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			IPrincipal principal = e.Node.Tag as IPrincipal;
			removeButton.Enabled = IsRemoveAllowed(principal);
		}

		/// <summary>
		/// Relies on the button being enabled only for an allowed selection, so it checks just that
		/// a group is selected.
		/// </summary>
		private void addButton_Click(object sender, System.EventArgs e)
		{
			Group ownerToInclude = availableView.GetSelectedPrincipal<Group>();

			if (ownerToInclude != null)
			{
				Add(ownerToInclude);
			}
		}

		private void removeButton_Click(object sender, System.EventArgs e)
		{
			Group owner = includedView.GetSelectedPrincipal<Group>();

			if (owner != null)
			{
				Remove(owner);
			}
		}

		/// <summary>
		/// A double-click bypasses the button's enabled state, so the IsAddAllowed check is
		/// repeated here.
		/// </summary>
		private void availableView_DoubleClick(object sender, System.EventArgs e)
		{
			Group ownerToInclude = availableView.GetSelectedPrincipal<Group>();

			if (ownerToInclude != null && IsAddAllowed(ownerToInclude))
			{
				Add(ownerToInclude);
			}
		}

		private void includedView_DoubleClick(object sender, System.EventArgs e)
		{
			Group owner = includedView.GetSelectedPrincipal<Group>();

			if (owner != null && IsRemoveAllowed(owner))
			{
				Remove(owner);
			}
		}

		/// <summary>
		/// Switching fires CheckedChanged on both radio buttons, so only the newly checked one
		/// reloads. The previous selection is found again by principal in the new layout.
		/// </summary>
		private void hierarchicalRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if ((sender as RadioButton).Checked)
			{
				Group currentSelection = availableView.GetSelectedPrincipal<Group>();

				this.availableView.Load(this.availableHierarchical);

				if (currentSelection != null)
				{
					availableView.SelectPrincipal(currentSelection, null);
				}

				availableView.Focus();
			}
		}

		private void alphabeticalRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if ((sender as RadioButton).Checked)
			{
				Group currentSelection = availableView.GetSelectedPrincipal<Group>();

				availableView.Load(this.availableAlphabetical);

				if (currentSelection != null)
				{
					availableView.SelectPrincipal(currentSelection, null);
				}

				availableView.Focus();
			}
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Collects the current group names, asks for confirmation of sensitive role groups, then
		/// saves only if the checksum changed.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			HashSet<string> newGroupNames = new HashSet<string>();
			foreach (IPrincipal principal in includedList)
			{
				newGroupNames.Add(principal.Name);
			}

			// Asks only when the role group is present now but absent at load. Any answer other
			// than Yes cancels the whole dialog without saving.
			if (newGroupNames.Contains(Role.ScriptAuthorAdministrator.Value) && !this.originalIncludedGroupNames.Contains(Role.ScriptAuthorAdministrator.Value)
				&& MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Localization.Format(Elteno.Dxp.Forms.Properties.Resources.EditOwnersDialogScriptAuthorConfirmation, Role.ScriptAuthorAdministrator, this.underEditing.Name)) != DialogResult.Yes)
			{
				this.DialogResult = DialogResult.Cancel;
				return;
			}

			if (newGroupNames.Contains(Role.CustomQueryAuthor.Value) && !this.originalIncludedGroupNames.Contains(Role.CustomQueryAuthor.Value)
				&& MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Localization.Format(Elteno.Dxp.Forms.Properties.Resources.EditOwnersDialogCustomQueryConfirmation, Role.CustomQueryAuthor, this.underEditing.Name)) != DialogResult.Yes)
			{
				this.DialogResult = DialogResult.Cancel;
				return;
			}

			// Example: a user who started in A and B is moved from B to C. The checksum changes
			// from hash(A)^hash(B) to hash(A)^hash(C), so SetOwnerList runs.
			int checksum = includedList.Checksum;

			if (this.checksumOfIncluded != checksum)
			{
				try
				{
					// The finally block restores the cursor even on failure. A failed save leaves
					// DialogResult as Retry instead of OK.
					this.Cursor = Cursors.WaitCursor;
					handler.SetOwnerList(this.underEditing, includedList);
					this.DialogResult = DialogResult.OK;
				}
				catch(UserDirectoryServiceException ex)
				{
                    string text = UserDirectoryServiceExceptionHelper.GetMessage(ex, Elteno.Dxp.Forms.Properties.Resources.AdminFailedActionSetOwners);
					MessageBoxUtilities.ShowLocalizedError(this, text);
					AdministrationHandler.Log.Error(text, ex);
					this.DialogResult = DialogResult.Retry;
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
			else
			{
				this.DialogResult = DialogResult.Cancel;
			}
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Both structures change: the hierarchical tree, so that FilterTree sees the new
		/// membership, and includedList, which is checksummed and saved.
		/// </summary>
		void Add(Group group)
		{
			availableHierarchical.AddPrincipalToGroup(underEditing, group);
			includedList.Add(group);
			UpdateIncludedView();
		}

		void Remove(Group group)
		{
			availableHierarchical.RemovePrincipalFromGroup(underEditing, group);
			includedList.RemoveById(group);
			UpdateIncludedView();
		}

		/// <summary>
		/// The buttons are disabled because the reload drops the selection; the next AfterSelect
		/// enables them again. Refiltering hides every group that does not contain the edited user.
		/// </summary>
		void UpdateIncludedView()
		{
			addButton.Enabled = false;
			removeButton.Enabled = false;

			availableHierarchical.FilterTree(underEditing);
			includedView.LoadDimmed(availableHierarchical, includedList);
		}

		bool IsAddAllowed(IPrincipal principal)
		{
			return !includedList.ContainsById(principal) && !handler.IsImmutable(principal as Group);
		}

		/// <summary>
		/// Removal is refused for immutable groups, and for an administrator group when the edited
		/// user is the current user.
		/// </summary>
		bool IsRemoveAllowed(IPrincipal principal)
		{
			Group owner = principal as Group;

			return includedList.ContainsById(principal) && !handler.IsImmutable(owner) && !(handler.IsAdministratorGroup(owner) && handler.IsCurrentUser(underEditing));
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				this.DetachEventListeners();
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditOwnersDialog));
			this.availableView = new Elteno.Dxp.Forms.Application.Administration.PrincipalTreeView();
			this.includedView = new Elteno.Dxp.Forms.Application.Administration.PrincipalTreeView();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.includedLabel = new System.Windows.Forms.Label();
			this.availableLabel = new System.Windows.Forms.Label();
			this.alphabeticalRadioButton = new System.Windows.Forms.RadioButton();
			this.hierarchicalRadioButton = new System.Windows.Forms.RadioButton();
			this.radioButtonGroupBox = new System.Windows.Forms.GroupBox();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.radioButtonGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// availableView
			// 
			resources.ApplyResources(this.availableView, "availableView");
			this.availableView.Name = "availableView";
			this.availableView.ShowPlusMinus = false;
			this.availableView.ShowRootLines = false;
			// 
			// includedView
			// 
			resources.ApplyResources(this.includedView, "includedView");
			this.includedView.Name = "includedView";
			this.includedView.ShowPlusMinus = false;
			this.includedView.ShowRootLines = false;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// includedLabel
			// 
			resources.ApplyResources(this.includedLabel, "includedLabel");
			this.includedLabel.Name = "includedLabel";
			// 
			// availableLabel
			// 
			resources.ApplyResources(this.availableLabel, "availableLabel");
			this.availableLabel.Name = "availableLabel";
			// 
			// alphabeticalRadioButton
			// 
			resources.ApplyResources(this.alphabeticalRadioButton, "alphabeticalRadioButton");
			this.alphabeticalRadioButton.Name = "alphabeticalRadioButton";
			this.alphabeticalRadioButton.UseVisualStyleBackColor = true;
			this.alphabeticalRadioButton.CheckedChanged += new System.EventHandler(this.alphabeticalRadioButton_CheckedChanged);
			// 
			// hierarchicalRadioButton
			// 
			resources.ApplyResources(this.hierarchicalRadioButton, "hierarchicalRadioButton");
			this.hierarchicalRadioButton.Checked = true;
			this.hierarchicalRadioButton.Name = "hierarchicalRadioButton";
			this.hierarchicalRadioButton.TabStop = true;
			this.hierarchicalRadioButton.UseVisualStyleBackColor = true;
			this.hierarchicalRadioButton.CheckedChanged += new System.EventHandler(this.hierarchicalRadioButton_CheckedChanged);
			// 
			// radioButtonGroupBox
			// 
			resources.ApplyResources(this.radioButtonGroupBox, "radioButtonGroupBox");
			this.radioButtonGroupBox.Controls.Add(this.hierarchicalRadioButton);
			this.radioButtonGroupBox.Controls.Add(this.alphabeticalRadioButton);
			this.radioButtonGroupBox.Name = "radioButtonGroupBox";
			this.radioButtonGroupBox.TabStop = false;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// EditOwnersDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.availableLabel);
			this.Controls.Add(this.availableView);
			this.Controls.Add(this.includedLabel);
			this.Controls.Add(this.includedView);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.radioButtonGroupBox);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditOwnersDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowInTaskbar = false;
			this.radioButtonGroupBox.ResumeLayout(false);
			this.radioButtonGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
