/*
 * A dialog that shows and edits who holds access, browse, modify and full control rights on one
 * folder, plus whether the folder inherits its parent's permissions. The constructor loads the
 * given groups into four principal list views and sets which controls are enabled from the root
 * flag, the inherit flag and the caller's modify rights. Adding takes principals selected in the
 * search control, and removing takes rows selected in a list; both build a new Group, store it in
 * the matching field and reload that list. After the dialog closes, the caller reads the result
 * through the read-only properties. OK asks for confirmation when inheritance is off and no one
 * has full control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Dialog for the client to set/modify permissions for a folder
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SetFolderPermissionsDialog : Form
	{
		private const string everyoneGroupName = "Everyone";

		#region Constructors and internal state

		/// <summary>
		/// Current group per right, returned by the public properties. Add and remove swap in a
		/// fresh Group rather than editing this one, so after any edit these no longer refer to the
		/// instances passed to the constructor.
		/// </summary>
		private Group currentAccessMembers;
		private Group currentBrowseMembers;
		private Group currentFullMembers;
		private Group currentModifyMembers;
		/// <summary>
		/// When false, the editing controls and the inherit checkbox are disabled, and OK returns
		/// Cancel without closing normally.
		/// </summary>
		private readonly bool hasModifyRights;
		/// <summary>
		/// Set only by the constructor when the folder is the root. It turns on the check in
		/// PossibleToRemovePrincipal that keeps Everyone in at least one list.
		/// </summary>
		private readonly bool isRootFolder;
		/// <summary>
		/// Needed later to look up the Everyone group id when deciding whether a removal is
		/// allowed.
		/// </summary>
		private readonly IUserDirectoryHandler adminHandler;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label permissionsForFolderLabel;
		private System.Windows.Forms.CheckBox inheritPermissionsCheckbox;
		private Administration.SearchPrincipalControl searchPrincipalControl;
		private Administration.PrincipalListView accessListView;
		private System.Windows.Forms.Button addAccessButton;
		private System.Windows.Forms.Button removeAccessButton;
		private System.Windows.Forms.Button removeBrowseButton;
		private System.Windows.Forms.Button addBrowseButton;
		private Administration.PrincipalListView browseListView;
		private System.Windows.Forms.Button removeModifyButton;
		private System.Windows.Forms.Button addModifyButton;
		private Administration.PrincipalListView modifyListView;
		private System.Windows.Forms.Button removeFullButton;
		private System.Windows.Forms.Button addFullButton;
		private Administration.PrincipalListView fullControlListView;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button helpButton;
		private Elteno.Dxp.Forms.DxpHelpProvider dxpHelpProvider;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel5;

		/// <summary>
		/// Constructor
		/// </summary>
		public SetFolderPermissionsDialog()
		{
			// Must run first, because every following line sets properties on controls that
			// InitializeComponent creates.
			this.InitializeComponent();
			this.accessListView.HeaderText = Forms.Properties.Resources.AccessPermissionsHeader;
			this.browseListView.HeaderText = Forms.Properties.Resources.BrowsePermissionsHeader;
			this.modifyListView.HeaderText = Forms.Properties.Resources.ModifyPermissionsHeader;
			this.fullControlListView.HeaderText = Forms.Properties.Resources.FullPermissionsHeader;
			this.searchPrincipalControl.SetGroupSearch();
			// Overrides the designer's UseContextMenu = false for all four lists.
			this.accessListView.UseContextMenu = true;
			this.browseListView.UseContextMenu = true;
			this.modifyListView.UseContextMenu = true;
			this.fullControlListView.UseContextMenu = true;
		}

		/// <summary>
		/// Constructor for dialog setting folder permissions
		/// </summary>
		/// <param name="folderTitle">Title of folder for which we want to view/set permissions</param>
		/// <param name="root">True if the folder is the root folder of the title, false otherwise</param>
		/// <param name="inheritPermissions">True if this folder should inherit permissions from its parent folders. False otherwise</param>
		/// <param name="accessMembers">Permissions currently set for this folder - for access group, usually member of the childrens browse group</param>
		/// <param name="browseMembers">Permissions currently set for this folder - for browse group</param>
		/// <param name="modifyMembers">Permissions currently set for this folder - for modify group</param>
		/// <param name="fullMembers">Permissions currently set for this folder - for full control group</param>
		/// <param name="adminHandler">The administration handler used to set/get user, group and library information</param>
		/// <param name="hasModifyRights">If the user has modify permission on the item</param>
		public SetFolderPermissionsDialog(string folderTitle, bool root, bool inheritPermissions, Group accessMembers, Group browseMembers, Group modifyMembers, Group fullMembers, IUserDirectoryHandler adminHandler, bool hasModifyRights) : this()
		{
			// The parameterless constructor has already run through this(), so all controls exist
			// here.
			this.adminHandler = adminHandler;

			this.accessListView.AdministrationHandler = adminHandler;
			this.browseListView.AdministrationHandler = adminHandler;
			this.modifyListView.AdministrationHandler = adminHandler;
			this.fullControlListView.AdministrationHandler = adminHandler;
			this.hasModifyRights = hasModifyRights;
			this.searchPrincipalControl.Init(adminHandler);

			this.permissionsForFolderLabel.Text = Elteno.Dxp.Internal.Utilities.Localization.Format(Forms.Properties.Resources.PermissionsDialogLabelText, folderTitle);
			// A root folder has no parent to inherit from, so the checkbox is forced off and
			// locked.
			if (root)
			{
				this.inheritPermissionsCheckbox.Checked = false;
				this.inheritPermissionsCheckbox.Enabled = false;
				this.isRootFolder = true;
			}

			// A null group is replaced by an empty group with a fresh GUID name, so the list loads
			// and the add/remove loops never see null.
			this.currentAccessMembers = accessMembers ?? new Group(Guid.NewGuid().ToString());
			this.currentBrowseMembers = browseMembers ?? new Group(Guid.NewGuid().ToString());
			this.currentModifyMembers = modifyMembers ?? new Group(Guid.NewGuid().ToString());
			this.currentFullMembers = fullMembers ?? new Group(Guid.NewGuid().ToString());

			// Checking the box can raise CheckedChanged, which enables or disables the lists and
			// search control. For example, inheritPermissions true with root false checks the box,
			// which disables the lists.
			this.inheritPermissionsCheckbox.Checked = inheritPermissions && !root;

			this.browseListView.Load(this.currentBrowseMembers);
			this.accessListView.Load(this.currentAccessMembers);
			this.fullControlListView.Load(this.currentFullMembers);
			this.modifyListView.Load(this.currentModifyMembers);

			// The add/remove buttons always start disabled, even when editing is allowed.
			// Selection events turn them on later.
			this.ToggleEnableDisableAddRemoveButtons(false);

			// This runs after the checkbox handler, so a caller without rights ends up fully
			// read-only whatever the inherit setting enabled.
			if (!hasModifyRights)
			{
				this.ToggleEnableDisable(false);
				this.inheritPermissionsCheckbox.Enabled = false;
			}

			// Must follow the list loads, because it counts the loaded items.
			this.ValidateOkButton();
			// To handle setting the focus correctly.
			Load += SetFolderPermissionsDialog_Load;
		}

		/// <summary>
		/// Runs when the form loads. If the checkbox is usable and unchecked, it queues a Tab
		/// keystroke so focus moves to the next control.
		/// </summary>
		void SetFolderPermissionsDialog_Load(object sender, EventArgs e)
		{
			if (inheritPermissionsCheckbox.Enabled && !inheritPermissionsCheckbox.Checked)
			{
				SendKeys.Send("\t");
			}
		}

		/// <summary>
		/// True if this folder should inherit its permissions from its parent folders, false otherwise
		/// </summary>
		public bool InheritPermissions
		{
			get
			{
				return this.inheritPermissionsCheckbox.Checked;
			}
		}

		/// <summary>
		/// Principals with access permissions.
		/// In the case of reffered modules, this group is used to control who
		/// can access the module asset. For the conctainer, this should 
		/// not be used.
		/// </summary>
		public Group AccessMembers
		{
			// After an add or remove, this is a different instance from the accessMembers
			// argument.
			get
			{
				return this.currentAccessMembers;
			}
		}

		/// <summary>
		/// Principals with browse permissions
		/// </summary>
		public Group BrowseMembers
		{
			get
			{
				return this.currentBrowseMembers;
			}
		}

		/// <summary>
		/// Principals with modify permissions
		/// </summary>
		public Group ModifyMembers
		{
			get
			{
				return this.currentModifyMembers;
			}
		}

		/// <summary>
		/// Principals with full control permissions
		/// </summary>
		public Group FullMembers
		{
			get
			{
				return this.currentFullMembers;
			}
		}

		#endregion Constructors and internal state

		#region Event handlers

		/// <summary>
		/// Unchecking enables the lists and search control. ToggleEnableDisable also turns the
		/// add/remove buttons on, but the next line turns them off again until something is
		/// selected.
		/// </summary>
		private void inheritPermissionsCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			this.ToggleEnableDisable(!this.inheritPermissionsCheckbox.Checked);
			this.ToggleEnableDisableAddRemoveButtons(false);
			this.ValidateOkButton();
		}

		private void ToggleEnableDisableAddRemoveButtons(bool enable)
		{
			this.addAccessButton.Enabled = enable;
			this.addBrowseButton.Enabled = enable;
			this.addFullButton.Enabled = enable;
			this.addModifyButton.Enabled = enable;

			this.removeAccessButton.Enabled = enable;
			this.removeBrowseButton.Enabled = enable;
			this.removeFullButton.Enabled = enable;
			this.removeModifyButton.Enabled = enable;
		}

		/// <summary>
		/// Buttons first, then the four lists and the search control, all set to the same state.
		/// </summary>
		private void ToggleEnableDisable(bool enable)
		{
			this.ToggleEnableDisableAddRemoveButtons(enable);

			this.fullControlListView.Enabled = enable;
			this.modifyListView.Enabled = enable;
			this.browseListView.Enabled = enable;
			this.accessListView.Enabled = enable;

			this.searchPrincipalControl.Enabled = enable;
		}

		/// <summary>
		/// The Cancel button already carries DialogResult.Cancel from the designer, so closing here
		/// returns Cancel.
		/// </summary>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The OK button sets the form's DialogResult to OK before this handler runs. Each branch
		/// below overrides that value as needed.
		/// </summary>
		private void OK_Click(object sender, EventArgs e)
		{
			// Without modify rights, OK is treated as Cancel so the caller applies nothing.
			if (!hasModifyRights)
			{
				this.DialogResult = DialogResult.Cancel;
				return;
			}

			// Only when inheritance is off and the full control list is empty does the user get a
			// Yes/No question. Any answer other than Yes sets DialogResult.None, which keeps the
			// dialog open.
			if (!this.inheritPermissionsCheckbox.Checked && this.fullControlListView.Items.Count == 0 &&
					DialogResult.Yes != this.ShowMessage(this.Text, Forms.Properties.Resources.LibraryAdminNoFullControlPermissionQuestion))
			{
				this.DialogResult = DialogResult.None;
			}
			else
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}

		}

		/// <summary>
		/// Yes/No box with Yes as the default. The owner-specific options come from
		/// MessageBoxUtilities.
		/// </summary>
		private DialogResult ShowMessage(string title, string message)
		{
			return MessageBox.Show(
					message,
					title,
					MessageBoxButtons.YesNo,
					MessageBoxIcon.None,
					MessageBoxDefaultButton.Button1,
					MessageBoxUtilities.GetMessageBoxOptions(this));
		}

		/// <summary>
		/// The four add buttons are enabled only when the search has at least one selected
		/// principal. A null or empty selection disables them.
		/// </summary>
		private void searchPrincipalControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			Root result = this.searchPrincipalControl.SelectedPrincipals;
			bool enable = result != null && result.Count > 0;

			this.addAccessButton.Enabled = enable;
			this.addBrowseButton.Enabled = enable;
			this.addFullButton.Enabled = enable;
			this.addModifyButton.Enabled = enable;
		}

		private void addAccessButton_Click(object sender, EventArgs e)
		{
			this.AddPrincpials(ref this.currentAccessMembers, this.accessListView);
		}

		private void addBrowseButton_Click(object sender, EventArgs e)
		{
			this.AddPrincpials(ref this.currentBrowseMembers, this.browseListView);
		}

		private void addModifyButton_Click(object sender, EventArgs e)
		{
			this.AddPrincpials(ref this.currentModifyMembers, this.modifyListView);
		}

		private void addFullButton_Click(object sender, EventArgs e)
		{
			this.AddPrincpials(ref this.currentFullMembers, this.fullControlListView);
		}

		/// <summary>
		/// Copies the existing members into a new Group with a GUID name, then appends each
		/// selected principal whose id is not already there. For example, members {A,B} and
		/// selection {B,C} give {A,B,C}. The ref parameter swaps the caller's field, and the OK
		/// button is then re-checked.
		/// </summary>
		private void AddPrincpials(ref Group group, PrincipalListView principalListView)
		{
			Root selectedPrincipals = this.searchPrincipalControl.SelectedPrincipals;
			Group newGroup = new Group(Guid.NewGuid().ToString());
			newGroup.AddRange(group);
			foreach (IPrincipal principal in selectedPrincipals)
			{
				if (!newGroup.ContainsById(principal))
					newGroup.Add(principal);
			}

			group = newGroup;
			principalListView.Load(group);
			this.ValidateOkButton();
		}

		/// <summary>
		/// Keeps every member whose id is not among the list's selected principals, in their
		/// original order. For example, {A,B,C} with B selected gives {A,C}. The result replaces
		/// the field through ref.
		/// </summary>
		private void RemovePrincpials(ref Group group, PrincipalListView principalListView)
		{
			Group principalsToBeRemoved = principalListView.SelectedPrincipals;
			Group newGroup = new Group(Guid.NewGuid().ToString());

			foreach (IPrincipal principal in group)
			{
				if (!principalsToBeRemoved.ContainsById(principal))
					newGroup.Add(principal);
			}

			group = newGroup;
			principalListView.Load(group);
			this.ValidateOkButton();
		}

		/// <summary>
		/// Access removal skips PossibleToRemovePrincipal, and the access list is not counted by
		/// that check.
		/// </summary>
		private void removeAccessButton_Click(object sender, EventArgs e)
		{
			this.RemovePrincpials(ref this.currentAccessMembers, this.accessListView);
			// The selected rows are gone, so the button stays off until the list's selection
			// changes again.
			this.removeAccessButton.Enabled = false;
		}

		/// <summary>
		/// If the check refuses, nothing is removed and the button stays enabled.
		/// </summary>
		private void removeBrowseButton_Click(object sender, EventArgs e)
		{
			if (this.PossibleToRemovePrincipal(this.browseListView))
			{
				this.RemovePrincpials(ref this.currentBrowseMembers, this.browseListView);
				this.removeBrowseButton.Enabled = false;
			}
		}

		private void removeModifyButton_Click(object sender, EventArgs e)
		{
			if (this.PossibleToRemovePrincipal(this.modifyListView))
			{
				this.RemovePrincpials(ref this.currentModifyMembers, this.modifyListView);
				this.removeModifyButton.Enabled = false;
			}
		}

		private void removeFullButton_Click(object sender, EventArgs e)
		{
			if (this.PossibleToRemovePrincipal(this.fullControlListView))
			{
				this.RemovePrincpials(ref this.currentFullMembers, this.fullControlListView);
				this.removeFullButton.Enabled = false;
			}
		}

		/// <summary>
		/// On a non-root folder, every removal is allowed.
		/// </summary>
		private bool PossibleToRemovePrincipal(PrincipalListView principalListView)
		{
			if (!this.isRootFolder)
				return true; // We only need to check this for root folder

			// Counts how many of the browse, modify and full control lists contain Everyone by id.
			// For example, with Everyone in browse and full (count 2), removing it from full is
			// allowed. Then the count is 1, and removing it from browse shows the message and
			// returns false.
			int nrOfPlacesWithEveryone = 0;
			if (this.browseListView.PrincipalItems.ContainsById(this.adminHandler.EveryoneGroupId))
				nrOfPlacesWithEveryone++;
			if (this.modifyListView.PrincipalItems.ContainsById(this.adminHandler.EveryoneGroupId))
				nrOfPlacesWithEveryone++;
			if (this.fullControlListView.PrincipalItems.ContainsById(this.adminHandler.EveryoneGroupId))
				nrOfPlacesWithEveryone++;

			// If the group you are trying to remove only has the group everyone (and this group is about to be removed)
			if (nrOfPlacesWithEveryone == 1 && principalListView.SelectedPrincipals.ContainsById(this.adminHandler.EveryoneGroupId))
			{
				MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, Forms.Properties.Resources.LibraryRemoveEveryone);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each list's remove button tracks whether that list has any selected rows.
		/// </summary>
		private void accessListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.removeAccessButton.Enabled = this.accessListView.SelectedItems.Count > 0;
		}

		private void browseListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.removeBrowseButton.Enabled = this.browseListView.SelectedItems.Count > 0;
		}

		private void modifyListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.removeModifyButton.Enabled = this.modifyListView.SelectedItems.Count > 0;
		}

		private void fullControlListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.removeFullButton.Enabled = this.fullControlListView.SelectedItems.Count > 0;
		}

		/// <summary>
		/// Sums the items in all four lists. For example, with inheritance off and every list empty
		/// the sum is 0, so OK is disabled. With one browse member and no full control members, OK
		/// is enabled, and OK_Click then asks for confirmation.
		/// </summary>
		private void ValidateOkButton()
		{
			int nrOfPrincipals = this.accessListView.Items.Count + this.browseListView.Items.Count + this.modifyListView.Items.Count +
								 this.fullControlListView.Items.Count;

			this.OK.Enabled = inheritPermissionsCheckbox.Checked || nrOfPrincipals > 0;
		}

		/// <summary>
		/// Opens help using the namespace, navigator and keyword that InitializeComponent set on
		/// the help provider for this form.
		/// </summary>
		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.dxpHelpProvider.HelpNamespace, this.dxpHelpProvider.GetHelpNavigator(this),
				this.dxpHelpProvider.GetHelpKeyword(this));
		}

		#endregion Event handlers

		#region Dispose and Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer's component container before the base form cleans up.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This method is required by the Windows designer.
		/// Do not regenerate this method in the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetFolderPermissionsDialog));
			this.permissionsForFolderLabel = new System.Windows.Forms.Label();
			this.inheritPermissionsCheckbox = new System.Windows.Forms.CheckBox();
			this.addAccessButton = new System.Windows.Forms.Button();
			this.removeAccessButton = new System.Windows.Forms.Button();
			this.removeBrowseButton = new System.Windows.Forms.Button();
			this.addBrowseButton = new System.Windows.Forms.Button();
			this.removeModifyButton = new System.Windows.Forms.Button();
			this.addModifyButton = new System.Windows.Forms.Button();
			this.removeFullButton = new System.Windows.Forms.Button();
			this.addFullButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.OK = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.fullControlListView = new Administration.PrincipalListView();
			this.modifyListView = new Administration.PrincipalListView();
			this.browseListView = new Administration.PrincipalListView();
			this.accessListView = new Administration.PrincipalListView();
			this.searchPrincipalControl = new Administration.SearchPrincipalControl();
			this.dxpHelpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel5.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// permissionsForFolderLabel
			// 
			resources.ApplyResources(this.permissionsForFolderLabel, "permissionsForFolderLabel");
			this.permissionsForFolderLabel.Name = "permissionsForFolderLabel";
			// 
			// inheritPermissionsCheckbox
			// 
			resources.ApplyResources(this.inheritPermissionsCheckbox, "inheritPermissionsCheckbox");
			this.inheritPermissionsCheckbox.Name = "inheritPermissionsCheckbox";
			this.inheritPermissionsCheckbox.UseVisualStyleBackColor = true;
			this.inheritPermissionsCheckbox.CheckedChanged += new System.EventHandler(this.inheritPermissionsCheckbox_CheckedChanged);
			// 
			// addAccessButton
			// 
			resources.ApplyResources(this.addAccessButton, "addAccessButton");
			this.addAccessButton.Name = "addAccessButton";
			this.addAccessButton.UseVisualStyleBackColor = true;
			this.addAccessButton.Click += new System.EventHandler(this.addAccessButton_Click);
			// 
			// removeAccessButton
			// 
			resources.ApplyResources(this.removeAccessButton, "removeAccessButton");
			this.removeAccessButton.Name = "removeAccessButton";
			this.removeAccessButton.UseVisualStyleBackColor = true;
			this.removeAccessButton.Click += new System.EventHandler(this.removeAccessButton_Click);
			// 
			// removeBrowseButton
			// 
			resources.ApplyResources(this.removeBrowseButton, "removeBrowseButton");
			this.removeBrowseButton.Name = "removeBrowseButton";
			this.removeBrowseButton.UseVisualStyleBackColor = true;
			this.removeBrowseButton.Click += new System.EventHandler(this.removeBrowseButton_Click);
			// 
			// addBrowseButton
			// 
			resources.ApplyResources(this.addBrowseButton, "addBrowseButton");
			this.addBrowseButton.Name = "addBrowseButton";
			this.addBrowseButton.UseVisualStyleBackColor = true;
			this.addBrowseButton.Click += new System.EventHandler(this.addBrowseButton_Click);
			// 
			// removeModifyButton
			// 
			resources.ApplyResources(this.removeModifyButton, "removeModifyButton");
			this.removeModifyButton.Name = "removeModifyButton";
			this.removeModifyButton.UseVisualStyleBackColor = true;
			this.removeModifyButton.Click += new System.EventHandler(this.removeModifyButton_Click);
			// 
			// addModifyButton
			// 
			resources.ApplyResources(this.addModifyButton, "addModifyButton");
			this.addModifyButton.Name = "addModifyButton";
			this.addModifyButton.UseVisualStyleBackColor = true;
			this.addModifyButton.Click += new System.EventHandler(this.addModifyButton_Click);
			// 
			// removeFullButton
			// 
			resources.ApplyResources(this.removeFullButton, "removeFullButton");
			this.removeFullButton.Name = "removeFullButton";
			this.removeFullButton.UseVisualStyleBackColor = true;
			this.removeFullButton.Click += new System.EventHandler(this.removeFullButton_Click);
			// 
			// addFullButton
			// 
			resources.ApplyResources(this.addFullButton, "addFullButton");
			this.addFullButton.Name = "addFullButton";
			this.addFullButton.UseVisualStyleBackColor = true;
			this.addFullButton.Click += new System.EventHandler(this.addFullButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// OK
			// 
			resources.ApplyResources(this.OK, "OK");
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Name = "OK";
			this.OK.UseVisualStyleBackColor = true;
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.searchPrincipalControl, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.panel2, 0, 1);
			this.tableLayoutPanel3.Controls.Add(this.panel3, 0, 2);
			this.tableLayoutPanel3.Controls.Add(this.panel4, 0, 3);
			this.tableLayoutPanel3.Controls.Add(this.panel5, 0, 4);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.removeAccessButton);
			this.panel2.Controls.Add(this.addAccessButton);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.removeBrowseButton);
			this.panel3.Controls.Add(this.addBrowseButton);
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.addModifyButton);
			this.panel4.Controls.Add(this.removeModifyButton);
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Name = "panel4";
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.removeFullButton);
			this.panel5.Controls.Add(this.addFullButton);
			resources.ApplyResources(this.panel5, "panel5");
			this.panel5.Name = "panel5";
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.fullControlListView, 0, 4);
			this.tableLayoutPanel2.Controls.Add(this.modifyListView, 0, 3);
			this.tableLayoutPanel2.Controls.Add(this.browseListView, 0, 2);
			this.tableLayoutPanel2.Controls.Add(this.accessListView, 0, 1);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// fullControlListView
			// 
			this.fullControlListView.AdministrationHandler = null;
			resources.ApplyResources(this.fullControlListView, "fullControlListView");
			this.fullControlListView.FullRowSelect = true;
			this.fullControlListView.HideSelection = false;
			this.fullControlListView.Name = "fullControlListView";
			this.fullControlListView.UseCompatibleStateImageBehavior = false;
			this.fullControlListView.UseContextMenu = false;
			this.fullControlListView.View = System.Windows.Forms.View.Details;
			this.fullControlListView.SelectedIndexChanged += new System.EventHandler(this.fullControlListView_SelectedIndexChanged);
			// 
			// modifyListView
			// 
			this.modifyListView.AdministrationHandler = null;
			resources.ApplyResources(this.modifyListView, "modifyListView");
			this.modifyListView.FullRowSelect = true;
			this.modifyListView.HideSelection = false;
			this.modifyListView.Name = "modifyListView";
			this.modifyListView.UseCompatibleStateImageBehavior = false;
			this.modifyListView.UseContextMenu = false;
			this.modifyListView.View = System.Windows.Forms.View.Details;
			this.modifyListView.SelectedIndexChanged += new System.EventHandler(this.modifyListView_SelectedIndexChanged);
			// 
			// browseListView
			// 
			this.browseListView.AdministrationHandler = null;
			resources.ApplyResources(this.browseListView, "browseListView");
			this.browseListView.FullRowSelect = true;
			this.browseListView.HideSelection = false;
			this.browseListView.Name = "browseListView";
			this.browseListView.UseCompatibleStateImageBehavior = false;
			this.browseListView.UseContextMenu = false;
			this.browseListView.View = System.Windows.Forms.View.Details;
			this.browseListView.SelectedIndexChanged += new System.EventHandler(this.browseListView_SelectedIndexChanged);
			// 
			// accessListView
			// 
			this.accessListView.AdministrationHandler = null;
			resources.ApplyResources(this.accessListView, "accessListView");
			this.accessListView.FullRowSelect = true;
			this.accessListView.HideSelection = false;
			this.accessListView.Name = "accessListView";
			this.accessListView.UseCompatibleStateImageBehavior = false;
			this.accessListView.UseContextMenu = false;
			this.accessListView.View = System.Windows.Forms.View.Details;
			this.accessListView.SelectedIndexChanged += new System.EventHandler(this.accessListView_SelectedIndexChanged);
			// 
			// searchPrincipalControl
			// 
			resources.ApplyResources(this.searchPrincipalControl, "searchPrincipalControl");
			this.searchPrincipalControl.MinimumSize = new System.Drawing.Size(262, 331);
			this.searchPrincipalControl.Name = "searchPrincipalControl";
			this.searchPrincipalControl.SelectedIndexChanged += new System.EventHandler<System.EventArgs>(this.searchPrincipalControl_SelectedIndexChanged);
			// 
			// dxpHelpProvider
			// 
			resources.ApplyResources(this.dxpHelpProvider, "dxpHelpProvider");
			// 
			// SetFolderPermissionsDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.inheritPermissionsCheckbox);
			this.Controls.Add(this.permissionsForFolderLabel);
			this.dxpHelpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.dxpHelpProvider.SetHelpNavigator(this, (System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator")));
			this.MinimizeBox = false;
			this.Name = "SetFolderPermissionsDialog";
			this.dxpHelpProvider.SetShowHelp(this, (bool)(resources.GetObject("$this.ShowHelp")));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Dispose and Designer generated code

	}
}
