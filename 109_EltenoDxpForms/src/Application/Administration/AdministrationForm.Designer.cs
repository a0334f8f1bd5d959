namespace Elteno.Dxp.Forms.Application.Administration
{
    internal partial class AdministrationForm
    {
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>Required method for Designer support.</summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdministrationForm));
            this.usersSplitContainer = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.paginationControl = new PaginationControl();
            this.userTree = new PrincipalTreeView();
            this.searchUserButton = new System.Windows.Forms.Button();
            this.deleteUserButton = new System.Windows.Forms.Button();
            this.searchUserTextBox = new System.Windows.Forms.TextBox();
            this.newUserButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupsSplitContainer = new System.Windows.Forms.SplitContainer();
            this.panel2 = new System.Windows.Forms.Panel();
            this.radioButtonGroupBox = new System.Windows.Forms.GroupBox();
            this.alphabeticalRadioButton = new System.Windows.Forms.RadioButton();
            this.hierarchicalRadioButton = new System.Windows.Forms.RadioButton();
            this.groupTree = new PrincipalTreeView();
            this.newGroupButton = new System.Windows.Forms.Button();
            this.deleteGroupButton = new System.Windows.Forms.Button();
            this.selectLabel = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.preferencesSplitContainer = new System.Windows.Forms.SplitContainer();
            this.panel3 = new System.Windows.Forms.Panel();
            this.preferencesGroupTree = new PrincipalTreeView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.prefAlphabeticalRadioButton = new System.Windows.Forms.RadioButton();
            this.prefHierarchicalRadioButton = new System.Windows.Forms.RadioButton();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.usersTabPage = new System.Windows.Forms.TabPage();
            this.groupsTabPage = new System.Windows.Forms.TabPage();
            this.preferencesTabPage = new System.Windows.Forms.TabPage();
            this.importTabPage = new System.Windows.Forms.TabPage();
            this.importUsersFileTextBox = new System.Windows.Forms.TextBox();
            this.importGroupsButton = new System.Windows.Forms.Button();
            this.importUserFileLabel = new System.Windows.Forms.Label();
            this.importUsersButton = new System.Windows.Forms.Button();
            this.importGroupsLabelWithDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.importUsersUnhashedRadioButton = new System.Windows.Forms.RadioButton();
            this.importGroupsFileTextBox = new System.Windows.Forms.TextBox();
            this.importUsersHashedRadioButton = new System.Windows.Forms.RadioButton();
            this.importUsersLabelWithDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.importUsersIncludePasswordsCheckBox = new System.Windows.Forms.CheckBox();
            this.importGroupsFileLabel = new System.Windows.Forms.Label();
            this.importUsersBrowseButton = new System.Windows.Forms.Button();
            this.importGroupsIncludeMemberUsers = new System.Windows.Forms.CheckBox();
            this.importGroupsIncludeMemberGroups = new System.Windows.Forms.CheckBox();
            this.importGroupsBrowseButton = new System.Windows.Forms.Button();
            this.exportTabPage = new System.Windows.Forms.TabPage();
            this.exportGroupsIncludeUsersCheckBox = new System.Windows.Forms.CheckBox();
            this.exportUsersButton = new System.Windows.Forms.Button();
            this.exportGroupsButton = new System.Windows.Forms.Button();
            this.exportGroupsLabelWithDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.exportGroupsIncludeGroupsCheckBox = new System.Windows.Forms.CheckBox();
            this.exportUsersIncludePasswordHashesCheckBox = new System.Windows.Forms.CheckBox();
            this.exportUsersLabelWithDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.closeButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.usersSplitContainer.Panel1.SuspendLayout();
            this.usersSplitContainer.Panel2.SuspendLayout();
            this.usersSplitContainer.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupsSplitContainer.Panel1.SuspendLayout();
            this.groupsSplitContainer.Panel2.SuspendLayout();
            this.groupsSplitContainer.SuspendLayout();
            this.panel2.SuspendLayout();
            this.radioButtonGroupBox.SuspendLayout();
            this.preferencesSplitContainer.Panel1.SuspendLayout();
            this.preferencesSplitContainer.Panel2.SuspendLayout();
            this.preferencesSplitContainer.SuspendLayout();
            this.panel3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.usersTabPage.SuspendLayout();
            this.groupsTabPage.SuspendLayout();
            this.preferencesTabPage.SuspendLayout();
            this.importTabPage.SuspendLayout();
            this.exportTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // usersSplitContainer
            // 
            resources.ApplyResources(this.usersSplitContainer, "usersSplitContainer");
            this.usersSplitContainer.Name = "usersSplitContainer";
            this.usersSplitContainer.Panel1.Controls.Add(this.panel1);
            this.usersSplitContainer.Panel2.Controls.Add(this.label2);
            this.usersSplitContainer.Panel2.Controls.Add(this.label1);
            this.usersSplitContainer.Panel2.Controls.Add(this.label4);
            this.usersSplitContainer.Panel2.Controls.Add(this.label3);
            this.usersSplitContainer.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.paginationControl);
            this.panel1.Controls.Add(this.userTree);
            this.panel1.Controls.Add(this.searchUserButton);
            this.panel1.Controls.Add(this.deleteUserButton);
            this.panel1.Controls.Add(this.searchUserTextBox);
            this.panel1.Controls.Add(this.newUserButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.MinimumSize = new System.Drawing.Size(260, 244);
            this.panel1.Name = "panel1";
            // 
            // paginationControl
            // 
            resources.ApplyResources(this.paginationControl, "paginationControl");
            this.paginationControl.MinimumSize = new System.Drawing.Size(169, 24);
            this.paginationControl.Name = "paginationControl";
            // 
            // userTree
            // 
            resources.ApplyResources(this.userTree, "userTree");
            this.userTree.FullRowSelect = true;
            this.userTree.HideSelection = false;
            this.userTree.Name = "userTree";
            this.userTree.ShowPlusMinus = false;
            this.userTree.ShowRootLines = false;
            this.userTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.userTree_AfterSelect);
            // 
            // searchUserButton
            // 
            resources.ApplyResources(this.searchUserButton, "searchUserButton");
            this.searchUserButton.Name = "searchUserButton";
            this.searchUserButton.UseVisualStyleBackColor = true;
            this.searchUserButton.Click += new System.EventHandler(this.searchButton_Click);
            // 
            // deleteUserButton
            // 
            resources.ApplyResources(this.deleteUserButton, "deleteUserButton");
            this.deleteUserButton.Name = "deleteUserButton";
            this.deleteUserButton.UseVisualStyleBackColor = true;
            this.deleteUserButton.Click += new System.EventHandler(this.deleteUserButton_Click);
            // 
            // searchUserTextBox
            // 
            resources.ApplyResources(this.searchUserTextBox, "searchUserTextBox");
            this.searchUserTextBox.Name = "searchUserTextBox";
            this.searchUserTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.searchUserTextBox_KeyDown);
            // 
            // newUserButton
            // 
            resources.ApplyResources(this.newUserButton, "newUserButton");
            this.newUserButton.Name = "newUserButton";
            this.newUserButton.UseVisualStyleBackColor = true;
            this.newUserButton.Click += new System.EventHandler(this.newUserButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupsSplitContainer
            // 
            resources.ApplyResources(this.groupsSplitContainer, "groupsSplitContainer");
            this.groupsSplitContainer.Name = "groupsSplitContainer";
            this.groupsSplitContainer.Panel1.Controls.Add(this.panel2);
            this.groupsSplitContainer.Panel2.Controls.Add(this.label10);
            this.groupsSplitContainer.Panel2.Controls.Add(this.label9);
            this.groupsSplitContainer.Panel2.Controls.Add(this.label8);
            this.groupsSplitContainer.Panel2.Controls.Add(this.label7);
            this.groupsSplitContainer.Panel2.Controls.Add(this.label6);
            this.groupsSplitContainer.Panel2.Controls.Add(this.label5);
            this.groupsSplitContainer.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.radioButtonGroupBox);
            this.panel2.Controls.Add(this.groupTree);
            this.panel2.Controls.Add(this.newGroupButton);
            this.panel2.Controls.Add(this.deleteGroupButton);
            this.panel2.Controls.Add(this.selectLabel);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // radioButtonGroupBox
            // 
            resources.ApplyResources(this.radioButtonGroupBox, "radioButtonGroupBox");
            this.radioButtonGroupBox.Controls.Add(this.alphabeticalRadioButton);
            this.radioButtonGroupBox.Controls.Add(this.hierarchicalRadioButton);
            this.radioButtonGroupBox.Name = "radioButtonGroupBox";
            this.radioButtonGroupBox.TabStop = false;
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
            // groupTree
            // 
            resources.ApplyResources(this.groupTree, "groupTree");
            this.groupTree.HideSelection = false;
            this.groupTree.Name = "groupTree";
            this.groupTree.ShowPlusMinus = false;
            this.groupTree.ShowRootLines = false;
            this.groupTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.groupTree_AfterSelect);
            // 
            // newGroupButton
            // 
            resources.ApplyResources(this.newGroupButton, "newGroupButton");
            this.newGroupButton.Name = "newGroupButton";
            this.newGroupButton.UseVisualStyleBackColor = true;
            this.newGroupButton.Click += new System.EventHandler(this.newGroupButton_Click);
            // 
            // deleteGroupButton
            // 
            resources.ApplyResources(this.deleteGroupButton, "deleteGroupButton");
            this.deleteGroupButton.Name = "deleteGroupButton";
            this.deleteGroupButton.UseVisualStyleBackColor = true;
            this.deleteGroupButton.Click += new System.EventHandler(this.deleteGroupButton_Click);
            // 
            // selectLabel
            // 
            resources.ApplyResources(this.selectLabel, "selectLabel");
            this.selectLabel.Name = "selectLabel";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // preferencesSplitContainer
            // 
            resources.ApplyResources(this.preferencesSplitContainer, "preferencesSplitContainer");
            this.preferencesSplitContainer.Name = "preferencesSplitContainer";
            this.preferencesSplitContainer.Panel1.Controls.Add(this.panel3);
            this.preferencesSplitContainer.Panel2.Controls.Add(this.label12);
            this.preferencesSplitContainer.Panel2.Controls.Add(this.label13);
            this.preferencesSplitContainer.Panel2.Controls.Add(this.label14);
            this.preferencesSplitContainer.Panel2.Controls.Add(this.label15);
            this.preferencesSplitContainer.Panel2.Controls.Add(this.label16);
            this.preferencesSplitContainer.Panel2.Controls.Add(this.label17);
            this.preferencesSplitContainer.TabStop = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.preferencesGroupTree);
            this.panel3.Controls.Add(this.groupBox1);
            this.panel3.Controls.Add(this.label11);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // preferencesGroupTree
            // 
            resources.ApplyResources(this.preferencesGroupTree, "preferencesGroupTree");
            this.preferencesGroupTree.Name = "preferencesGroupTree";
            this.preferencesGroupTree.ShowPlusMinus = false;
            this.preferencesGroupTree.ShowRootLines = false;
            this.preferencesGroupTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.preferencesGroupTree_AfterSelect);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.prefAlphabeticalRadioButton);
            this.groupBox1.Controls.Add(this.prefHierarchicalRadioButton);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // prefAlphabeticalRadioButton
            // 
            resources.ApplyResources(this.prefAlphabeticalRadioButton, "prefAlphabeticalRadioButton");
            this.prefAlphabeticalRadioButton.Name = "prefAlphabeticalRadioButton";
            this.prefAlphabeticalRadioButton.UseVisualStyleBackColor = true;
            this.prefAlphabeticalRadioButton.CheckedChanged += new System.EventHandler(this.alphabeticalRadioButton_CheckedChanged);
            // 
            // prefHierarchicalRadioButton
            // 
            resources.ApplyResources(this.prefHierarchicalRadioButton, "prefHierarchicalRadioButton");
            this.prefHierarchicalRadioButton.Checked = true;
            this.prefHierarchicalRadioButton.Name = "prefHierarchicalRadioButton";
            this.prefHierarchicalRadioButton.TabStop = true;
            this.prefHierarchicalRadioButton.UseVisualStyleBackColor = true;
            this.prefHierarchicalRadioButton.CheckedChanged += new System.EventHandler(this.hierarchicalRadioButton_CheckedChanged);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.usersTabPage);
            this.tabControl.Controls.Add(this.groupsTabPage);
            this.tabControl.Controls.Add(this.preferencesTabPage);
            this.tabControl.Controls.Add(this.importTabPage);
            this.tabControl.Controls.Add(this.exportTabPage);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_Selecting);
            // 
            // usersTabPage
            // 
            this.usersTabPage.Controls.Add(this.usersSplitContainer);
            resources.ApplyResources(this.usersTabPage, "usersTabPage");
            this.usersTabPage.Name = "usersTabPage";
            this.usersTabPage.UseVisualStyleBackColor = true;
            // 
            // groupsTabPage
            // 
            this.groupsTabPage.Controls.Add(this.groupsSplitContainer);
            resources.ApplyResources(this.groupsTabPage, "groupsTabPage");
            this.groupsTabPage.Name = "groupsTabPage";
            this.groupsTabPage.UseVisualStyleBackColor = true;
            // 
            // preferencesTabPage
            // 
            this.preferencesTabPage.Controls.Add(this.preferencesSplitContainer);
            resources.ApplyResources(this.preferencesTabPage, "preferencesTabPage");
            this.preferencesTabPage.Name = "preferencesTabPage";
            this.preferencesTabPage.UseVisualStyleBackColor = true;
            // 
            // importTabPage
            // 
            this.importTabPage.Controls.Add(this.importUsersFileTextBox);
            this.importTabPage.Controls.Add(this.importGroupsButton);
            this.importTabPage.Controls.Add(this.importUserFileLabel);
            this.importTabPage.Controls.Add(this.importUsersButton);
            this.importTabPage.Controls.Add(this.importGroupsLabelWithDivider);
            this.importTabPage.Controls.Add(this.importUsersUnhashedRadioButton);
            this.importTabPage.Controls.Add(this.importGroupsFileTextBox);
            this.importTabPage.Controls.Add(this.importUsersHashedRadioButton);
            this.importTabPage.Controls.Add(this.importUsersLabelWithDivider);
            this.importTabPage.Controls.Add(this.importUsersIncludePasswordsCheckBox);
            this.importTabPage.Controls.Add(this.importGroupsFileLabel);
            this.importTabPage.Controls.Add(this.importUsersBrowseButton);
            this.importTabPage.Controls.Add(this.importGroupsIncludeMemberUsers);
            this.importTabPage.Controls.Add(this.importGroupsIncludeMemberGroups);
            this.importTabPage.Controls.Add(this.importGroupsBrowseButton);
            resources.ApplyResources(this.importTabPage, "importTabPage");
            this.importTabPage.Name = "importTabPage";
            this.importTabPage.UseVisualStyleBackColor = true;
            // 
            // importUsersFileTextBox
            // 
            resources.ApplyResources(this.importUsersFileTextBox, "importUsersFileTextBox");
            this.importUsersFileTextBox.Name = "importUsersFileTextBox";
            this.importUsersFileTextBox.ReadOnly = true;
            // 
            // importGroupsButton
            // 
            resources.ApplyResources(this.importGroupsButton, "importGroupsButton");
            this.importGroupsButton.Name = "importGroupsButton";
            this.importGroupsButton.UseVisualStyleBackColor = true;
            this.importGroupsButton.Click += new System.EventHandler(this.importGroupsButton_Click);
            // 
            // importUserFileLabel
            // 
            resources.ApplyResources(this.importUserFileLabel, "importUserFileLabel");
            this.importUserFileLabel.Name = "importUserFileLabel";
            // 
            // importUsersButton
            // 
            resources.ApplyResources(this.importUsersButton, "importUsersButton");
            this.importUsersButton.Name = "importUsersButton";
            this.importUsersButton.UseVisualStyleBackColor = true;
            this.importUsersButton.Click += new System.EventHandler(this.importUsersButton_Click);
            // 
            // importGroupsLabelWithDivider
            // 
            resources.ApplyResources(this.importGroupsLabelWithDivider, "importGroupsLabelWithDivider");
            this.importGroupsLabelWithDivider.Name = "importGroupsLabelWithDivider";
            // 
            // importUsersUnhashedRadioButton
            // 
            resources.ApplyResources(this.importUsersUnhashedRadioButton, "importUsersUnhashedRadioButton");
            this.importUsersUnhashedRadioButton.Name = "importUsersUnhashedRadioButton";
            this.importUsersUnhashedRadioButton.TabStop = true;
            this.importUsersUnhashedRadioButton.UseVisualStyleBackColor = true;
            // 
            // importGroupsFileTextBox
            // 
            resources.ApplyResources(this.importGroupsFileTextBox, "importGroupsFileTextBox");
            this.importGroupsFileTextBox.Name = "importGroupsFileTextBox";
            this.importGroupsFileTextBox.ReadOnly = true;
            // 
            // importUsersHashedRadioButton
            // 
            resources.ApplyResources(this.importUsersHashedRadioButton, "importUsersHashedRadioButton");
            this.importUsersHashedRadioButton.Checked = true;
            this.importUsersHashedRadioButton.Name = "importUsersHashedRadioButton";
            this.importUsersHashedRadioButton.TabStop = true;
            this.importUsersHashedRadioButton.UseVisualStyleBackColor = true;
            // 
            // importUsersLabelWithDivider
            // 
            resources.ApplyResources(this.importUsersLabelWithDivider, "importUsersLabelWithDivider");
            this.importUsersLabelWithDivider.Name = "importUsersLabelWithDivider";
            // 
            // importUsersIncludePasswordsCheckBox
            // 
            resources.ApplyResources(this.importUsersIncludePasswordsCheckBox, "importUsersIncludePasswordsCheckBox");
            this.importUsersIncludePasswordsCheckBox.Name = "importUsersIncludePasswordsCheckBox";
            this.importUsersIncludePasswordsCheckBox.UseVisualStyleBackColor = true;
            this.importUsersIncludePasswordsCheckBox.CheckedChanged += new System.EventHandler(this.importUsersIncludePasswordsCheckBox_CheckedChanged);
            // 
            // importGroupsFileLabel
            // 
            resources.ApplyResources(this.importGroupsFileLabel, "importGroupsFileLabel");
            this.importGroupsFileLabel.Name = "importGroupsFileLabel";
            // 
            // importUsersBrowseButton
            // 
            resources.ApplyResources(this.importUsersBrowseButton, "importUsersBrowseButton");
            this.importUsersBrowseButton.Name = "importUsersBrowseButton";
            this.importUsersBrowseButton.UseVisualStyleBackColor = true;
            this.importUsersBrowseButton.Click += new System.EventHandler(this.importUsersBrowseButton_Click);
            // 
            // importGroupsIncludeMemberUsers
            // 
            resources.ApplyResources(this.importGroupsIncludeMemberUsers, "importGroupsIncludeMemberUsers");
            this.importGroupsIncludeMemberUsers.Name = "importGroupsIncludeMemberUsers";
            this.importGroupsIncludeMemberUsers.UseVisualStyleBackColor = true;
            // 
            // importGroupsIncludeMemberGroups
            // 
            resources.ApplyResources(this.importGroupsIncludeMemberGroups, "importGroupsIncludeMemberGroups");
            this.importGroupsIncludeMemberGroups.Name = "importGroupsIncludeMemberGroups";
            this.importGroupsIncludeMemberGroups.UseVisualStyleBackColor = true;
            // 
            // importGroupsBrowseButton
            // 
            resources.ApplyResources(this.importGroupsBrowseButton, "importGroupsBrowseButton");
            this.importGroupsBrowseButton.Name = "importGroupsBrowseButton";
            this.importGroupsBrowseButton.UseVisualStyleBackColor = true;
            this.importGroupsBrowseButton.Click += new System.EventHandler(this.importGroupsBrowseButton_Click);
            // 
            // exportTabPage
            // 
            this.exportTabPage.Controls.Add(this.exportGroupsIncludeUsersCheckBox);
            this.exportTabPage.Controls.Add(this.exportUsersButton);
            this.exportTabPage.Controls.Add(this.exportGroupsButton);
            this.exportTabPage.Controls.Add(this.exportGroupsLabelWithDivider);
            this.exportTabPage.Controls.Add(this.exportGroupsIncludeGroupsCheckBox);
            this.exportTabPage.Controls.Add(this.exportUsersIncludePasswordHashesCheckBox);
            this.exportTabPage.Controls.Add(this.exportUsersLabelWithDivider);
            resources.ApplyResources(this.exportTabPage, "exportTabPage");
            this.exportTabPage.Name = "exportTabPage";
            this.exportTabPage.UseVisualStyleBackColor = true;
            // 
            // exportGroupsIncludeUsersCheckBox
            // 
            resources.ApplyResources(this.exportGroupsIncludeUsersCheckBox, "exportGroupsIncludeUsersCheckBox");
            this.exportGroupsIncludeUsersCheckBox.Name = "exportGroupsIncludeUsersCheckBox";
            this.exportGroupsIncludeUsersCheckBox.UseVisualStyleBackColor = true;
            // 
            // exportUsersButton
            // 
            resources.ApplyResources(this.exportUsersButton, "exportUsersButton");
            this.exportUsersButton.Name = "exportUsersButton";
            this.exportUsersButton.UseVisualStyleBackColor = true;
            this.exportUsersButton.Click += new System.EventHandler(this.exportUsersButton_Click);
            // 
            // exportGroupsButton
            // 
            resources.ApplyResources(this.exportGroupsButton, "exportGroupsButton");
            this.exportGroupsButton.Name = "exportGroupsButton";
            this.exportGroupsButton.UseVisualStyleBackColor = true;
            this.exportGroupsButton.Click += new System.EventHandler(this.exportGroupsButton_Click);
            // 
            // exportGroupsLabelWithDivider
            // 
            resources.ApplyResources(this.exportGroupsLabelWithDivider, "exportGroupsLabelWithDivider");
            this.exportGroupsLabelWithDivider.Name = "exportGroupsLabelWithDivider";
            // 
            // exportGroupsIncludeGroupsCheckBox
            // 
            resources.ApplyResources(this.exportGroupsIncludeGroupsCheckBox, "exportGroupsIncludeGroupsCheckBox");
            this.exportGroupsIncludeGroupsCheckBox.Name = "exportGroupsIncludeGroupsCheckBox";
            this.exportGroupsIncludeGroupsCheckBox.UseVisualStyleBackColor = true;
            // 
            // exportUsersIncludePasswordHashesCheckBox
            // 
            resources.ApplyResources(this.exportUsersIncludePasswordHashesCheckBox, "exportUsersIncludePasswordHashesCheckBox");
            this.exportUsersIncludePasswordHashesCheckBox.Name = "exportUsersIncludePasswordHashesCheckBox";
            this.exportUsersIncludePasswordHashesCheckBox.UseVisualStyleBackColor = true;
            // 
            // exportUsersLabelWithDivider
            // 
            resources.ApplyResources(this.exportUsersLabelWithDivider, "exportUsersLabelWithDivider");
            this.exportUsersLabelWithDivider.Name = "exportUsersLabelWithDivider";
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // AdministrationForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.closeButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MinimizeBox = false;
            this.Name = "AdministrationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.usersSplitContainer.Panel1.ResumeLayout(false);
            this.usersSplitContainer.Panel2.ResumeLayout(false);
            this.usersSplitContainer.Panel2.PerformLayout();
            this.usersSplitContainer.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupsSplitContainer.Panel1.ResumeLayout(false);
            this.groupsSplitContainer.Panel2.ResumeLayout(false);
            this.groupsSplitContainer.Panel2.PerformLayout();
            this.groupsSplitContainer.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.radioButtonGroupBox.ResumeLayout(false);
            this.radioButtonGroupBox.PerformLayout();
            this.preferencesSplitContainer.Panel1.ResumeLayout(false);
            this.preferencesSplitContainer.Panel2.ResumeLayout(false);
            this.preferencesSplitContainer.Panel2.PerformLayout();
            this.preferencesSplitContainer.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.usersTabPage.ResumeLayout(false);
            this.groupsTabPage.ResumeLayout(false);
            this.preferencesTabPage.ResumeLayout(false);
            this.importTabPage.ResumeLayout(false);
            this.importTabPage.PerformLayout();
            this.exportTabPage.ResumeLayout(false);
            this.exportTabPage.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage usersTabPage;
        private System.Windows.Forms.TabPage groupsTabPage;
        private System.Windows.Forms.SplitContainer usersSplitContainer;
        private System.Windows.Forms.TextBox searchUserTextBox;
        private System.Windows.Forms.Button searchUserButton;
        private System.Windows.Forms.Button newUserButton;
        private System.Windows.Forms.Button deleteUserButton;
        private System.Windows.Forms.SplitContainer groupsSplitContainer;
        private System.Windows.Forms.Label selectLabel;
        private System.Windows.Forms.Button newGroupButton;
        private System.Windows.Forms.Button deleteGroupButton;
        private PrincipalTreeView userTree;
        private PrincipalTreeView groupTree;
        private System.Windows.Forms.RadioButton alphabeticalRadioButton;
        private System.Windows.Forms.RadioButton hierarchicalRadioButton;
        private System.Windows.Forms.GroupBox radioButtonGroupBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TabPage preferencesTabPage;
        private System.Windows.Forms.SplitContainer preferencesSplitContainer;
        private System.Windows.Forms.Panel panel3;
        private PrincipalTreeView preferencesGroupTree;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton prefAlphabeticalRadioButton;
        private System.Windows.Forms.RadioButton prefHierarchicalRadioButton;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button closeButton;
        private PaginationControl paginationControl;
        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.TabPage importTabPage;
        private System.Windows.Forms.CheckBox importGroupsIncludeMemberUsers;
        private System.Windows.Forms.CheckBox importGroupsIncludeMemberGroups;
        private System.Windows.Forms.Button importGroupsBrowseButton;
        private System.Windows.Forms.RadioButton importUsersUnhashedRadioButton;
        private System.Windows.Forms.RadioButton importUsersHashedRadioButton;
        private System.Windows.Forms.CheckBox importUsersIncludePasswordsCheckBox;
        private System.Windows.Forms.Button importUsersBrowseButton;
        private System.Windows.Forms.Button importGroupsButton;
        private System.Windows.Forms.TextBox importGroupsFileTextBox;
        private System.Windows.Forms.Label importGroupsFileLabel;
        private System.Windows.Forms.TextBox importUsersFileTextBox;
        private System.Windows.Forms.Label importUserFileLabel;
        private System.Windows.Forms.Button importUsersButton;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider importGroupsLabelWithDivider;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider importUsersLabelWithDivider;
        private System.Windows.Forms.TabPage exportTabPage;
        private System.Windows.Forms.CheckBox exportGroupsIncludeUsersCheckBox;
        private System.Windows.Forms.Button exportUsersButton;
        private System.Windows.Forms.Button exportGroupsButton;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider exportGroupsLabelWithDivider;
        private System.Windows.Forms.CheckBox exportGroupsIncludeGroupsCheckBox;
        private System.Windows.Forms.CheckBox exportUsersIncludePasswordHashesCheckBox;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider exportUsersLabelWithDivider;
    }
}
