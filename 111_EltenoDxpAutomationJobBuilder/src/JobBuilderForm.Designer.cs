namespace Elteno.Dxp.Automation.JobBuilder
{
	partial class JobBuilderForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JobBuilderForm));
            this.AddButton = new System.Windows.Forms.Button();
            this.MoveUpButton = new System.Windows.Forms.Button();
            this.MoveDownButton = new System.Windows.Forms.Button();
            this.DeleteButton = new System.Windows.Forms.Button();
            this.addButtonContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.jobBuilderMainMenu = new System.Windows.Forms.MenuStrip();
            this.tsmiFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiNew = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenLibraryItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiSave = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSaveAsFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSaveAsLibraryItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sepBeforeClose = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiInsert = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxFieldCodes = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiToolsCopyPath = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiToolsCopyLibraryId = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiRunLocal = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRunRemote = new System.Windows.Forms.ToolStripMenuItem();
            this.jobSchedulerSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiManageJobSchedule = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiViewJobActivity = new System.Windows.Forms.ToolStripMenuItem();
            this.runningJobsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeAllJobsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugSetWorkerUrlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TasksList = new System.Windows.Forms.ListBox();
            this.lblNoTasks = new System.Windows.Forms.Label();
            this.SettingsPanel = new System.Windows.Forms.Panel();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.SettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.duplicateButton = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.jobBuilderMainMenu.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.SettingsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // AddButton
            // 
            this.AddButton.Image = global::Elteno.Dxp.Automation.JobBuilder.Properties.Resources.ArrowDown;
            resources.ApplyResources(this.AddButton, "AddButton");
            this.AddButton.Name = "AddButton";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButtonClick);
            // 
            // MoveUpButton
            // 
            resources.ApplyResources(this.MoveUpButton, "MoveUpButton");
            this.MoveUpButton.Name = "MoveUpButton";
            this.MoveUpButton.UseVisualStyleBackColor = true;
            this.MoveUpButton.Click += new System.EventHandler(this.MoveUpButtonClick);
            // 
            // MoveDownButton
            // 
            resources.ApplyResources(this.MoveDownButton, "MoveDownButton");
            this.MoveDownButton.Name = "MoveDownButton";
            this.MoveDownButton.UseVisualStyleBackColor = true;
            this.MoveDownButton.Click += new System.EventHandler(this.MoveDownButtonClick);
            // 
            // DeleteButton
            // 
            resources.ApplyResources(this.DeleteButton, "DeleteButton");
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButtonClick);
            // 
            // addButtonContextMenu
            // 
            this.addButtonContextMenu.Name = "addButtonContextMenu";
            resources.ApplyResources(this.addButtonContextMenu, "addButtonContextMenu");
            // 
            // jobBuilderMainMenu
            // 
            this.jobBuilderMainMenu.BackColor = System.Drawing.SystemColors.MenuBar;
            this.jobBuilderMainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFile,
            this.toolsToolStripMenuItem,
            this.runningJobsToolStripMenuItem,
            this.debugToolStripMenuItem});
            resources.ApplyResources(this.jobBuilderMainMenu, "jobBuilderMainMenu");
            this.jobBuilderMainMenu.Name = "jobBuilderMainMenu";
            this.jobBuilderMainMenu.ShowItemToolTips = true;
            // 
            // tsmiFile
            // 
            this.tsmiFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiNew,
            this.tsmiOpenFile,
            this.tsmiOpenLibraryItem,
            this.toolStripMenuItem1,
            this.tsmiSave,
            this.tsmiSaveAsFile,
            this.tsmiSaveAsLibraryItem,
            this.sepBeforeClose,
            this.tsmiClose});
            this.tsmiFile.Name = "tsmiFile";
            resources.ApplyResources(this.tsmiFile, "tsmiFile");
            this.tsmiFile.DropDownOpening += new System.EventHandler(this.FileMenuOpening);
            // 
            // tsmiNew
            // 
            this.tsmiNew.Name = "tsmiNew";
            resources.ApplyResources(this.tsmiNew, "tsmiNew");
            this.tsmiNew.Click += new System.EventHandler(this.FileNewClick);
            // 
            // tsmiOpenFile
            // 
            this.tsmiOpenFile.Name = "tsmiOpenFile";
            resources.ApplyResources(this.tsmiOpenFile, "tsmiOpenFile");
            this.tsmiOpenFile.Click += new System.EventHandler(this.FileOpenClick);
            // 
            // tsmiOpenLibraryItem
            // 
            this.tsmiOpenLibraryItem.Name = "tsmiOpenLibraryItem";
            resources.ApplyResources(this.tsmiOpenLibraryItem, "tsmiOpenLibraryItem");
            this.tsmiOpenLibraryItem.Click += new System.EventHandler(this.FileOpenLibraryClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // tsmiSave
            // 
            this.tsmiSave.Name = "tsmiSave";
            resources.ApplyResources(this.tsmiSave, "tsmiSave");
            this.tsmiSave.Click += new System.EventHandler(this.FileSaveClick);
            // 
            // tsmiSaveAsFile
            // 
            this.tsmiSaveAsFile.Name = "tsmiSaveAsFile";
            resources.ApplyResources(this.tsmiSaveAsFile, "tsmiSaveAsFile");
            this.tsmiSaveAsFile.Click += new System.EventHandler(this.SaveAsButtonClick);
            // 
            // tsmiSaveAsLibraryItem
            // 
            this.tsmiSaveAsLibraryItem.Name = "tsmiSaveAsLibraryItem";
            resources.ApplyResources(this.tsmiSaveAsLibraryItem, "tsmiSaveAsLibraryItem");
            this.tsmiSaveAsLibraryItem.Click += new System.EventHandler(this.FileSaveAsLibraryItemClick);
            // 
            // sepBeforeClose
            // 
            this.sepBeforeClose.Name = "sepBeforeClose";
            resources.ApplyResources(this.sepBeforeClose, "sepBeforeClose");
            // 
            // tsmiClose
            // 
            this.tsmiClose.Name = "tsmiClose";
            resources.ApplyResources(this.tsmiClose, "tsmiClose");
            this.tsmiClose.Click += new System.EventHandler(this.FileCloseClick);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiInsert,
            this.toolStripSeparator3,
            this.tsmiToolsCopyPath,
            this.tsmiToolsCopyLibraryId,
            this.toolStripSeparator1,
            this.tsmiRunLocal,
            this.tsmiRunRemote,
            this.jobSchedulerSeparator,
            this.tsmiManageJobSchedule,
            this.tsmiViewJobActivity});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            resources.ApplyResources(this.toolsToolStripMenuItem, "toolsToolStripMenuItem");
            this.toolsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.ToolsMenuOpening);
            // 
            // tsmiInsert
            // 
            this.tsmiInsert.DropDown = this.ctxFieldCodes;
            this.tsmiInsert.Name = "tsmiInsert";
            resources.ApplyResources(this.tsmiInsert, "tsmiInsert");
            // 
            // ctxFieldCodes
            // 
            this.ctxFieldCodes.Name = "ctxFieldCodes";
            this.ctxFieldCodes.OwnerItem = this.tsmiInsert;
            resources.ApplyResources(this.ctxFieldCodes, "ctxFieldCodes");
            this.ctxFieldCodes.Opening += new System.ComponentModel.CancelEventHandler(this.FieldCodesMenuOpening);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // tsmiToolsCopyPath
            // 
            this.tsmiToolsCopyPath.Name = "tsmiToolsCopyPath";
            resources.ApplyResources(this.tsmiToolsCopyPath, "tsmiToolsCopyPath");
            this.tsmiToolsCopyPath.Click += new System.EventHandler(this.ToolsCopyPathClick);
            // 
            // tsmiToolsCopyLibraryId
            // 
            this.tsmiToolsCopyLibraryId.Name = "tsmiToolsCopyLibraryId";
            resources.ApplyResources(this.tsmiToolsCopyLibraryId, "tsmiToolsCopyLibraryId");
            this.tsmiToolsCopyLibraryId.Click += new System.EventHandler(this.ToolsCopyLibraryIdClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // tsmiRunLocal
            // 
            this.tsmiRunLocal.Name = "tsmiRunLocal";
            resources.ApplyResources(this.tsmiRunLocal, "tsmiRunLocal");
            this.tsmiRunLocal.Click += new System.EventHandler(this.ToolsRunLocalClick);
            // 
            // tsmiRunRemote
            // 
            this.tsmiRunRemote.Name = "tsmiRunRemote";
            resources.ApplyResources(this.tsmiRunRemote, "tsmiRunRemote");
            this.tsmiRunRemote.Click += new System.EventHandler(this.ToolsRunRemoteClick);
            // 
            // jobSchedulerSeparator
            // 
            this.jobSchedulerSeparator.Name = "jobSchedulerSeparator";
            resources.ApplyResources(this.jobSchedulerSeparator, "jobSchedulerSeparator");
            // 
            // tsmiManageJobSchedule
            // 
            this.tsmiManageJobSchedule.Name = "tsmiManageJobSchedule";
            resources.ApplyResources(this.tsmiManageJobSchedule, "tsmiManageJobSchedule");
            this.tsmiManageJobSchedule.Click += new System.EventHandler(this.ToolsManageJobScheduleClick);
            // 
            // tsmiViewJobActivity
            // 
            this.tsmiViewJobActivity.Name = "tsmiViewJobActivity";
            resources.ApplyResources(this.tsmiViewJobActivity, "tsmiViewJobActivity");
            this.tsmiViewJobActivity.Click += new System.EventHandler(this.ToolsViewJobActivityClick);
            // 
            // runningJobsToolStripMenuItem
            // 
            this.runningJobsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeAllJobsToolStripMenuItem});
            this.runningJobsToolStripMenuItem.Name = "runningJobsToolStripMenuItem";
            resources.ApplyResources(this.runningJobsToolStripMenuItem, "runningJobsToolStripMenuItem");
            // 
            // closeAllJobsToolStripMenuItem
            // 
            this.closeAllJobsToolStripMenuItem.Name = "closeAllJobsToolStripMenuItem";
            resources.ApplyResources(this.closeAllJobsToolStripMenuItem, "closeAllJobsToolStripMenuItem");
            this.closeAllJobsToolStripMenuItem.Click += new System.EventHandler(this.RunningServerJobsCloseAllJobsClick);
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.debugSetWorkerUrlToolStripMenuItem});
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            resources.ApplyResources(this.debugToolStripMenuItem, "debugToolStripMenuItem");
            // 
            // debugSetWorkerUrlToolStripMenuItem
            // 
            this.debugSetWorkerUrlToolStripMenuItem.Name = "debugSetWorkerUrlToolStripMenuItem";
            resources.ApplyResources(this.debugSetWorkerUrlToolStripMenuItem, "debugSetWorkerUrlToolStripMenuItem");
            this.debugSetWorkerUrlToolStripMenuItem.Click += new System.EventHandler(this.DebugSetWorkerUrlToolStripMenuItemClick);
            // 
            // TasksList
            // 
            resources.ApplyResources(this.TasksList, "TasksList");
            this.TasksList.DisplayMember = "Title";
            this.TasksList.FormattingEnabled = true;
            this.TasksList.Name = "TasksList";
            this.TasksList.SelectedValueChanged += new System.EventHandler(this.TasksListSelectedValueChanged);
            this.TasksList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TasksListMouseMove);
            // 
            // lblNoTasks
            // 
            this.lblNoTasks.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.lblNoTasks, "lblNoTasks");
            this.lblNoTasks.Name = "lblNoTasks";
            // 
            // SettingsPanel
            // 
            resources.ApplyResources(this.SettingsPanel, "SettingsPanel");
            this.SettingsPanel.BackColor = System.Drawing.SystemColors.Control;
            this.SettingsPanel.ForeColor = System.Drawing.SystemColors.InfoText;
            this.SettingsPanel.Name = "SettingsPanel";
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.SettingsGroupBox);
            this.mainPanel.Controls.Add(this.lblNoTasks);
            this.mainPanel.Controls.Add(this.TasksList);
            this.mainPanel.Controls.Add(this.MoveDownButton);
            this.mainPanel.Controls.Add(this.duplicateButton);
            this.mainPanel.Controls.Add(this.DeleteButton);
            this.mainPanel.Controls.Add(this.MoveUpButton);
            this.mainPanel.Controls.Add(this.AddButton);
            resources.ApplyResources(this.mainPanel, "mainPanel");
            this.mainPanel.Name = "mainPanel";
            // 
            // SettingsGroupBox
            // 
            resources.ApplyResources(this.SettingsGroupBox, "SettingsGroupBox");
            this.SettingsGroupBox.Controls.Add(this.SettingsPanel);
            this.SettingsGroupBox.Name = "SettingsGroupBox";
            this.SettingsGroupBox.TabStop = false;
            // 
            // duplicateButton
            // 
            resources.ApplyResources(this.duplicateButton, "duplicateButton");
            this.duplicateButton.Name = "duplicateButton";
            this.duplicateButton.UseVisualStyleBackColor = true;
            this.duplicateButton.Click += new System.EventHandler(this.DuplicateButtonClick);
            // 
            // JobBuilderForm
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.jobBuilderMainMenu);
            this.Controls.Add(this.mainPanel);
            this.DoubleBuffered = true;
            this.MainMenuStrip = this.jobBuilderMainMenu;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JobBuilderForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.JobBuilderFormFormClosing);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.JobBuilderFormDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.JobBuilderFormDragEnter);
            this.jobBuilderMainMenu.ResumeLayout(false);
            this.jobBuilderMainMenu.PerformLayout();
            this.mainPanel.ResumeLayout(false);
            this.SettingsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.Button AddButton;
        private System.Windows.Forms.Button MoveUpButton;
        private System.Windows.Forms.Button MoveDownButton;
        private System.Windows.Forms.Button DeleteButton;
        private System.Windows.Forms.ContextMenuStrip addButtonContextMenu;
        private System.Windows.Forms.MenuStrip jobBuilderMainMenu;
        private System.Windows.Forms.ToolStripMenuItem tsmiFile;
        private System.Windows.Forms.ToolStripMenuItem tsmiOpenFile;
        private System.Windows.Forms.ToolStripMenuItem tsmiClose;
        private System.Windows.Forms.ToolStripMenuItem tsmiSave;
        private System.Windows.Forms.ToolStripMenuItem tsmiSaveAsFile;
        private System.Windows.Forms.ToolStripMenuItem tsmiNew;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator sepBeforeClose;
        private System.Windows.Forms.ContextMenuStrip ctxFieldCodes;
        private System.Windows.Forms.ToolStripMenuItem tsmiInsert;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmiRunLocal;
        private System.Windows.Forms.ToolStripMenuItem tsmiRunRemote;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ListBox TasksList;
        private System.Windows.Forms.Panel SettingsPanel;
        private System.Windows.Forms.Label lblNoTasks;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.GroupBox SettingsGroupBox;
        private System.Windows.Forms.ToolStripMenuItem runningJobsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeAllJobsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugSetWorkerUrlToolStripMenuItem;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolStripMenuItem tsmiOpenLibraryItem;
        private System.Windows.Forms.ToolStripMenuItem tsmiSaveAsLibraryItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem tsmiToolsCopyPath;
        private System.Windows.Forms.ToolStripMenuItem tsmiToolsCopyLibraryId;
        private System.Windows.Forms.Button duplicateButton;
        private System.Windows.Forms.ToolStripSeparator jobSchedulerSeparator;
        private System.Windows.Forms.ToolStripMenuItem tsmiManageJobSchedule;
        private System.Windows.Forms.ToolStripMenuItem tsmiViewJobActivity;
    }
}
