namespace Elteno.Dxp.ApplicationProfiler
{
    partial class ApplicationProfilerDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
        private System.Windows.Forms.Label tableOutputDirectoryLabel;
        private System.Windows.Forms.TextBox tableOutputDirectoryTextBox;
        private System.Windows.Forms.Label prefixLabel;
        private System.Windows.Forms.TextBox prefixTextBox;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button showAnalysisButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button tableOutputDirectoryButton;
        private System.Windows.Forms.Label inputPathsLabel;
        private System.Windows.Forms.Label timeoutLabel;
        private System.Windows.Forms.ListBox inputPathsListBox;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.GroupBox optionsGroupBox;
        private System.Windows.Forms.CheckBox optionsNewVisualizationsCheckBox;
        private System.Windows.Forms.CheckBox optionsRemoveRenameTablesCheckBox;
        private System.Windows.Forms.CheckBox optionsRemoveRenameColumnsCheckBox;
        private System.Windows.Forms.CheckBox optionsBookmarksCheckBox;
        private System.Windows.Forms.CheckBox optionsFilteringCheckBox;
        private System.Windows.Forms.CheckBox optionsInteractCheckBox;
        private System.Windows.Forms.CheckBox optionsSaveReloadCheckBox;
        private System.Windows.Forms.Label documentScriptLabel;
        private System.Windows.Forms.TextBox documentScriptTextBox;
        private System.Windows.Forms.Button documentScriptButton;
        private System.Windows.Forms.Label visualScriptLabel;
        private System.Windows.Forms.TextBox visualScriptTextBox;
        private System.Windows.Forms.Button visualScriptButton;
        private System.Windows.Forms.TextBox documentOutputColumnsScriptTextBox;
        private System.Windows.Forms.Button documentOutputColumnsScriptButton;
        private System.Windows.Forms.Label documentOutputColumnsScriptLabel;
        private System.Windows.Forms.Label visualOutputColumnsScriptLabel;
        private System.Windows.Forms.Button visualOutputColumnsScriptButton;
        private System.Windows.Forms.TextBox visualOutputColumnsScriptTextBox;
        private System.Windows.Forms.GroupBox scriptsGroupBox;
        private System.Windows.Forms.TabControl scriptsTabControl;
        private System.Windows.Forms.TabPage scriptsDocumentTabPage;
        private System.Windows.Forms.TabPage scriptsVisualTabPage;
        private System.Windows.Forms.TabPage scriptsDataTableTabPage;
        private System.Windows.Forms.Label dataTableScriptLabel;
        private System.Windows.Forms.TextBox dataTableScriptTextBox;
        private System.Windows.Forms.Button dataTableScriptButton;
        private System.Windows.Forms.Button dataTableOutputColumnsScriptButton;
        private System.Windows.Forms.Label dataTableOutputColumnsScriptLabel;
        private System.Windows.Forms.TextBox dataTableOutputColumnsScriptTextBox;
        private System.Windows.Forms.CheckBox optionRenderCheckBox;
        private System.Windows.Forms.NumericUpDown maxTestThreadsNumericUpDown;
        private System.Windows.Forms.Label maxTestThreadsLabel;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton loadConfigurationToolStripButton;
        private System.Windows.Forms.ToolStripButton saveConfigurationToolStripButton;
        private System.Windows.Forms.ToolStripButton resetConfigurationToolStripButton;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.ContextMenuStrip addContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem localFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem localFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem libraryFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem libraryFileToolStripMenuItem;
        private System.Windows.Forms.LinkLabel filteringEditLinkLabel;
        private System.Windows.Forms.LinkLabel tablesEditLinkLabel;
        private System.Windows.Forms.LinkLabel columnsEditLinkLabel;
        private System.Windows.Forms.LinkLabel bookmarksEditLinkLabel;
        private System.Windows.Forms.NumericUpDown timeoutNumericUpDown;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.CheckBox allowDataFunctionScriptsCheckBox;
        private System.Windows.Forms.CheckBox optionsRenderDeprecatedCheckbox;
        private System.Windows.Forms.ToolStripMenuItem librarySearchToolStripMenuItem;
        private System.Windows.Forms.CheckBox waitForDebuggerCheckbox;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationProfilerDialog));
            this.helpButton = new System.Windows.Forms.Button();
            this.tableOutputDirectoryTextBox = new System.Windows.Forms.TextBox();
            this.prefixTextBox = new System.Windows.Forms.TextBox();
            this.inputPathsListBox = new System.Windows.Forms.ListBox();
            this.scriptsGroupBox = new System.Windows.Forms.GroupBox();
            this.scriptsTabControl = new System.Windows.Forms.TabControl();
            this.scriptsDocumentTabPage = new System.Windows.Forms.TabPage();
            this.documentScriptLabel = new System.Windows.Forms.Label();
            this.documentScriptTextBox = new System.Windows.Forms.TextBox();
            this.documentScriptButton = new System.Windows.Forms.Button();
            this.documentOutputColumnsScriptButton = new System.Windows.Forms.Button();
            this.documentOutputColumnsScriptLabel = new System.Windows.Forms.Label();
            this.documentOutputColumnsScriptTextBox = new System.Windows.Forms.TextBox();
            this.scriptsDataTableTabPage = new System.Windows.Forms.TabPage();
            this.dataTableScriptLabel = new System.Windows.Forms.Label();
            this.dataTableScriptTextBox = new System.Windows.Forms.TextBox();
            this.dataTableScriptButton = new System.Windows.Forms.Button();
            this.dataTableOutputColumnsScriptButton = new System.Windows.Forms.Button();
            this.dataTableOutputColumnsScriptLabel = new System.Windows.Forms.Label();
            this.dataTableOutputColumnsScriptTextBox = new System.Windows.Forms.TextBox();
            this.scriptsVisualTabPage = new System.Windows.Forms.TabPage();
            this.visualScriptLabel = new System.Windows.Forms.Label();
            this.visualOutputColumnsScriptLabel = new System.Windows.Forms.Label();
            this.visualOutputColumnsScriptButton = new System.Windows.Forms.Button();
            this.visualScriptTextBox = new System.Windows.Forms.TextBox();
            this.visualOutputColumnsScriptTextBox = new System.Windows.Forms.TextBox();
            this.visualScriptButton = new System.Windows.Forms.Button();
            this.optionsRenderDeprecatedCheckbox = new System.Windows.Forms.CheckBox();
            this.tableOutputDirectoryLabel = new System.Windows.Forms.Label();
            this.prefixLabel = new System.Windows.Forms.Label();
            this.startButton = new System.Windows.Forms.Button();
            this.showAnalysisButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.tableOutputDirectoryButton = new System.Windows.Forms.Button();
            this.inputPathsLabel = new System.Windows.Forms.Label();
            this.timeoutLabel = new System.Windows.Forms.Label();
            this.removeButton = new System.Windows.Forms.Button();
            this.optionsGroupBox = new System.Windows.Forms.GroupBox();
            this.tablesEditLinkLabel = new System.Windows.Forms.LinkLabel();
            this.columnsEditLinkLabel = new System.Windows.Forms.LinkLabel();
            this.bookmarksEditLinkLabel = new System.Windows.Forms.LinkLabel();
            this.filteringEditLinkLabel = new System.Windows.Forms.LinkLabel();
            this.optionRenderCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsSaveReloadCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsNewVisualizationsCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsRemoveRenameTablesCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsRemoveRenameColumnsCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsBookmarksCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsFilteringCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsInteractCheckBox = new System.Windows.Forms.CheckBox();
            this.maxTestThreadsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxTestThreadsLabel = new System.Windows.Forms.Label();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.loadConfigurationToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.saveConfigurationToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.resetConfigurationToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.addButton = new System.Windows.Forms.Button();
            this.addContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.localFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.localFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.libraryFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.libraryFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.librarySearchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.allowDataFunctionScriptsCheckBox = new System.Windows.Forms.CheckBox();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.waitForDebuggerCheckbox = new System.Windows.Forms.CheckBox();
            this.scriptsGroupBox.SuspendLayout();
            this.scriptsTabControl.SuspendLayout();
            this.scriptsDocumentTabPage.SuspendLayout();
            this.scriptsDataTableTabPage.SuspendLayout();
            this.scriptsVisualTabPage.SuspendLayout();
            this.optionsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxTestThreadsNumericUpDown)).BeginInit();
            this.toolStrip.SuspendLayout();
            this.addContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // tableOutputDirectoryTextBox
            // 
            resources.ApplyResources(this.tableOutputDirectoryTextBox, "tableOutputDirectoryTextBox");
            this.tableOutputDirectoryTextBox.Name = "tableOutputDirectoryTextBox";
            this.tableOutputDirectoryTextBox.TextChanged += new System.EventHandler(this.TableOutputDirectoryChanged);
            // 
            // prefixTextBox
            // 
            resources.ApplyResources(this.prefixTextBox, "prefixTextBox");
            this.prefixTextBox.Name = "prefixTextBox";
            this.prefixTextBox.TextChanged += new System.EventHandler(this.PrefixChanged);
            // 
            // inputPathsListBox
            // 
            resources.ApplyResources(this.inputPathsListBox, "inputPathsListBox");
            this.inputPathsListBox.FormattingEnabled = true;
            this.inputPathsListBox.Name = "inputPathsListBox";
            this.inputPathsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.inputPathsListBox.SelectedIndexChanged += new System.EventHandler(this.InputPathsListBoxSelectedIndexChanged);
            // 
            // scriptsGroupBox
            // 
            resources.ApplyResources(this.scriptsGroupBox, "scriptsGroupBox");
            this.scriptsGroupBox.Controls.Add(this.scriptsTabControl);
            this.scriptsGroupBox.Name = "scriptsGroupBox";
            this.scriptsGroupBox.TabStop = false;
            // 
            // scriptsTabControl
            // 
            this.scriptsTabControl.Controls.Add(this.scriptsDocumentTabPage);
            this.scriptsTabControl.Controls.Add(this.scriptsDataTableTabPage);
            this.scriptsTabControl.Controls.Add(this.scriptsVisualTabPage);
            resources.ApplyResources(this.scriptsTabControl, "scriptsTabControl");
            this.scriptsTabControl.Name = "scriptsTabControl";
            this.scriptsTabControl.SelectedIndex = 0;
            // 
            // scriptsDocumentTabPage
            // 
            this.scriptsDocumentTabPage.Controls.Add(this.documentScriptLabel);
            this.scriptsDocumentTabPage.Controls.Add(this.documentScriptTextBox);
            this.scriptsDocumentTabPage.Controls.Add(this.documentScriptButton);
            this.scriptsDocumentTabPage.Controls.Add(this.documentOutputColumnsScriptButton);
            this.scriptsDocumentTabPage.Controls.Add(this.documentOutputColumnsScriptLabel);
            this.scriptsDocumentTabPage.Controls.Add(this.documentOutputColumnsScriptTextBox);
            resources.ApplyResources(this.scriptsDocumentTabPage, "scriptsDocumentTabPage");
            this.scriptsDocumentTabPage.Name = "scriptsDocumentTabPage";
            this.scriptsDocumentTabPage.UseVisualStyleBackColor = true;
            // 
            // documentScriptLabel
            // 
            resources.ApplyResources(this.documentScriptLabel, "documentScriptLabel");
            this.documentScriptLabel.Name = "documentScriptLabel";
            // 
            // documentScriptTextBox
            // 
            resources.ApplyResources(this.documentScriptTextBox, "documentScriptTextBox");
            this.documentScriptTextBox.Name = "documentScriptTextBox";
            this.documentScriptTextBox.TextChanged += new System.EventHandler(this.DocumentScriptTextBox_TextChanged);
            // 
            // documentScriptButton
            // 
            resources.ApplyResources(this.documentScriptButton, "documentScriptButton");
            this.documentScriptButton.Name = "documentScriptButton";
            this.documentScriptButton.UseVisualStyleBackColor = true;
            this.documentScriptButton.Click += new System.EventHandler(this.DocumentScriptButton_Click);
            // 
            // documentOutputColumnsScriptButton
            // 
            resources.ApplyResources(this.documentOutputColumnsScriptButton, "documentOutputColumnsScriptButton");
            this.documentOutputColumnsScriptButton.Name = "documentOutputColumnsScriptButton";
            this.documentOutputColumnsScriptButton.UseVisualStyleBackColor = true;
            this.documentOutputColumnsScriptButton.Click += new System.EventHandler(this.DocumentOutputColumnsScriptButton_Click);
            // 
            // documentOutputColumnsScriptLabel
            // 
            resources.ApplyResources(this.documentOutputColumnsScriptLabel, "documentOutputColumnsScriptLabel");
            this.documentOutputColumnsScriptLabel.Name = "documentOutputColumnsScriptLabel";
            // 
            // documentOutputColumnsScriptTextBox
            // 
            resources.ApplyResources(this.documentOutputColumnsScriptTextBox, "documentOutputColumnsScriptTextBox");
            this.documentOutputColumnsScriptTextBox.Name = "documentOutputColumnsScriptTextBox";
            this.documentOutputColumnsScriptTextBox.TextChanged += new System.EventHandler(this.DocumentOutputColumnsScriptTextBox_TextChanged);
            // 
            // scriptsDataTableTabPage
            // 
            this.scriptsDataTableTabPage.Controls.Add(this.dataTableScriptLabel);
            this.scriptsDataTableTabPage.Controls.Add(this.dataTableScriptTextBox);
            this.scriptsDataTableTabPage.Controls.Add(this.dataTableScriptButton);
            this.scriptsDataTableTabPage.Controls.Add(this.dataTableOutputColumnsScriptButton);
            this.scriptsDataTableTabPage.Controls.Add(this.dataTableOutputColumnsScriptLabel);
            this.scriptsDataTableTabPage.Controls.Add(this.dataTableOutputColumnsScriptTextBox);
            resources.ApplyResources(this.scriptsDataTableTabPage, "scriptsDataTableTabPage");
            this.scriptsDataTableTabPage.Name = "scriptsDataTableTabPage";
            this.scriptsDataTableTabPage.UseVisualStyleBackColor = true;
            // 
            // dataTableScriptLabel
            // 
            resources.ApplyResources(this.dataTableScriptLabel, "dataTableScriptLabel");
            this.dataTableScriptLabel.Name = "dataTableScriptLabel";
            // 
            // dataTableScriptTextBox
            // 
            resources.ApplyResources(this.dataTableScriptTextBox, "dataTableScriptTextBox");
            this.dataTableScriptTextBox.Name = "dataTableScriptTextBox";
            this.dataTableScriptTextBox.TextChanged += new System.EventHandler(this.DataTableScriptTextBox_TextChanged);
            // 
            // dataTableScriptButton
            // 
            resources.ApplyResources(this.dataTableScriptButton, "dataTableScriptButton");
            this.dataTableScriptButton.Name = "dataTableScriptButton";
            this.dataTableScriptButton.UseVisualStyleBackColor = true;
            this.dataTableScriptButton.Click += new System.EventHandler(this.DataTableScriptButton_Click);
            // 
            // dataTableOutputColumnsScriptButton
            // 
            resources.ApplyResources(this.dataTableOutputColumnsScriptButton, "dataTableOutputColumnsScriptButton");
            this.dataTableOutputColumnsScriptButton.Name = "dataTableOutputColumnsScriptButton";
            this.dataTableOutputColumnsScriptButton.UseVisualStyleBackColor = true;
            this.dataTableOutputColumnsScriptButton.Click += new System.EventHandler(this.DataTableOutputColumnsScriptButton_Click);
            // 
            // dataTableOutputColumnsScriptLabel
            // 
            resources.ApplyResources(this.dataTableOutputColumnsScriptLabel, "dataTableOutputColumnsScriptLabel");
            this.dataTableOutputColumnsScriptLabel.Name = "dataTableOutputColumnsScriptLabel";
            // 
            // dataTableOutputColumnsScriptTextBox
            // 
            resources.ApplyResources(this.dataTableOutputColumnsScriptTextBox, "dataTableOutputColumnsScriptTextBox");
            this.dataTableOutputColumnsScriptTextBox.Name = "dataTableOutputColumnsScriptTextBox";
            this.dataTableOutputColumnsScriptTextBox.TextChanged += new System.EventHandler(this.DataTableOutputColumnsScriptTextBox_TextChanged);
            // 
            // scriptsVisualTabPage
            // 
            this.scriptsVisualTabPage.Controls.Add(this.visualScriptLabel);
            this.scriptsVisualTabPage.Controls.Add(this.visualOutputColumnsScriptLabel);
            this.scriptsVisualTabPage.Controls.Add(this.visualOutputColumnsScriptButton);
            this.scriptsVisualTabPage.Controls.Add(this.visualScriptTextBox);
            this.scriptsVisualTabPage.Controls.Add(this.visualOutputColumnsScriptTextBox);
            this.scriptsVisualTabPage.Controls.Add(this.visualScriptButton);
            resources.ApplyResources(this.scriptsVisualTabPage, "scriptsVisualTabPage");
            this.scriptsVisualTabPage.Name = "scriptsVisualTabPage";
            this.scriptsVisualTabPage.UseVisualStyleBackColor = true;
            // 
            // visualScriptLabel
            // 
            resources.ApplyResources(this.visualScriptLabel, "visualScriptLabel");
            this.visualScriptLabel.Name = "visualScriptLabel";
            // 
            // visualOutputColumnsScriptLabel
            // 
            resources.ApplyResources(this.visualOutputColumnsScriptLabel, "visualOutputColumnsScriptLabel");
            this.visualOutputColumnsScriptLabel.Name = "visualOutputColumnsScriptLabel";
            // 
            // visualOutputColumnsScriptButton
            // 
            resources.ApplyResources(this.visualOutputColumnsScriptButton, "visualOutputColumnsScriptButton");
            this.visualOutputColumnsScriptButton.Name = "visualOutputColumnsScriptButton";
            this.visualOutputColumnsScriptButton.UseVisualStyleBackColor = true;
            this.visualOutputColumnsScriptButton.Click += new System.EventHandler(this.VisualOutputColumnsScriptButton_Click);
            // 
            // visualScriptTextBox
            // 
            resources.ApplyResources(this.visualScriptTextBox, "visualScriptTextBox");
            this.visualScriptTextBox.Name = "visualScriptTextBox";
            this.visualScriptTextBox.TextChanged += new System.EventHandler(this.VisualScriptTextBox_TextChanged);
            // 
            // visualOutputColumnsScriptTextBox
            // 
            resources.ApplyResources(this.visualOutputColumnsScriptTextBox, "visualOutputColumnsScriptTextBox");
            this.visualOutputColumnsScriptTextBox.Name = "visualOutputColumnsScriptTextBox";
            this.visualOutputColumnsScriptTextBox.TextChanged += new System.EventHandler(this.VisualOutputColumnsScriptTextBox_TextChanged);
            // 
            // visualScriptButton
            // 
            resources.ApplyResources(this.visualScriptButton, "visualScriptButton");
            this.visualScriptButton.Name = "visualScriptButton";
            this.visualScriptButton.UseVisualStyleBackColor = true;
            this.visualScriptButton.Click += new System.EventHandler(this.VisualScriptButton_Click);
            // 
            // optionsRenderDeprecatedCheckbox
            // 
            resources.ApplyResources(this.optionsRenderDeprecatedCheckbox, "optionsRenderDeprecatedCheckbox");
            this.optionsRenderDeprecatedCheckbox.Name = "optionsRenderDeprecatedCheckbox";
            this.optionsRenderDeprecatedCheckbox.UseVisualStyleBackColor = true;
            this.optionsRenderDeprecatedCheckbox.CheckedChanged += new System.EventHandler(this.OptionsRenderDeprecatedCheckbox_CheckedChanged);
            // 
            // tableOutputDirectoryLabel
            // 
            resources.ApplyResources(this.tableOutputDirectoryLabel, "tableOutputDirectoryLabel");
            this.tableOutputDirectoryLabel.Name = "tableOutputDirectoryLabel";
            // 
            // prefixLabel
            // 
            resources.ApplyResources(this.prefixLabel, "prefixLabel");
            this.prefixLabel.Name = "prefixLabel";
            // 
            // startButton
            // 
            resources.ApplyResources(this.startButton, "startButton");
            this.startButton.Name = "startButton";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.StartButtonClick);
            // 
            // showAnalysisButton
            // 
            resources.ApplyResources(this.showAnalysisButton, "showAnalysisButton");
            this.showAnalysisButton.Name = "showAnalysisButton";
            this.showAnalysisButton.UseVisualStyleBackColor = true;
            this.showAnalysisButton.Click += new System.EventHandler(this.ShowAnalysisButtonClick);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.CloseButtonClick);
            // 
            // tableOutputDirectoryButton
            // 
            resources.ApplyResources(this.tableOutputDirectoryButton, "tableOutputDirectoryButton");
            this.tableOutputDirectoryButton.Name = "tableOutputDirectoryButton";
            this.tableOutputDirectoryButton.UseVisualStyleBackColor = true;
            this.tableOutputDirectoryButton.Click += new System.EventHandler(this.TableOutputDirectoryButtonClick);
            // 
            // inputPathsLabel
            // 
            resources.ApplyResources(this.inputPathsLabel, "inputPathsLabel");
            this.inputPathsLabel.Name = "inputPathsLabel";
            // 
            // timeoutLabel
            // 
            resources.ApplyResources(this.timeoutLabel, "timeoutLabel");
            this.timeoutLabel.Name = "timeoutLabel";
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
            // 
            // optionsGroupBox
            // 
            resources.ApplyResources(this.optionsGroupBox, "optionsGroupBox");
            this.optionsGroupBox.Controls.Add(this.optionsRenderDeprecatedCheckbox);
            this.optionsGroupBox.Controls.Add(this.tablesEditLinkLabel);
            this.optionsGroupBox.Controls.Add(this.columnsEditLinkLabel);
            this.optionsGroupBox.Controls.Add(this.bookmarksEditLinkLabel);
            this.optionsGroupBox.Controls.Add(this.filteringEditLinkLabel);
            this.optionsGroupBox.Controls.Add(this.optionRenderCheckBox);
            this.optionsGroupBox.Controls.Add(this.optionsSaveReloadCheckBox);
            this.optionsGroupBox.Controls.Add(this.optionsNewVisualizationsCheckBox);
            this.optionsGroupBox.Controls.Add(this.optionsRemoveRenameTablesCheckBox);
            this.optionsGroupBox.Controls.Add(this.optionsRemoveRenameColumnsCheckBox);
            this.optionsGroupBox.Controls.Add(this.optionsBookmarksCheckBox);
            this.optionsGroupBox.Controls.Add(this.optionsFilteringCheckBox);
            this.optionsGroupBox.Controls.Add(this.optionsInteractCheckBox);
            this.optionsGroupBox.Name = "optionsGroupBox";
            this.optionsGroupBox.TabStop = false;
            // 
            // tablesEditLinkLabel
            // 
            resources.ApplyResources(this.tablesEditLinkLabel, "tablesEditLinkLabel");
            this.tablesEditLinkLabel.Name = "tablesEditLinkLabel";
            this.tablesEditLinkLabel.TabStop = true;
            this.tablesEditLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TablesEditLinkLabel_LinkClicked);
            // 
            // columnsEditLinkLabel
            // 
            resources.ApplyResources(this.columnsEditLinkLabel, "columnsEditLinkLabel");
            this.columnsEditLinkLabel.Name = "columnsEditLinkLabel";
            this.columnsEditLinkLabel.TabStop = true;
            this.columnsEditLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ColumnsEditLinkLabel_LinkClicked);
            // 
            // bookmarksEditLinkLabel
            // 
            resources.ApplyResources(this.bookmarksEditLinkLabel, "bookmarksEditLinkLabel");
            this.bookmarksEditLinkLabel.Name = "bookmarksEditLinkLabel";
            this.bookmarksEditLinkLabel.TabStop = true;
            this.bookmarksEditLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.BookmarksEditLinkLabel_LinkClicked);
            // 
            // filteringEditLinkLabel
            // 
            resources.ApplyResources(this.filteringEditLinkLabel, "filteringEditLinkLabel");
            this.filteringEditLinkLabel.Name = "filteringEditLinkLabel";
            this.filteringEditLinkLabel.TabStop = true;
            this.filteringEditLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.FilteringEditLinkLabel_LinkClicked);
            // 
            // optionRenderCheckBox
            // 
            resources.ApplyResources(this.optionRenderCheckBox, "optionRenderCheckBox");
            this.optionRenderCheckBox.Name = "optionRenderCheckBox";
            this.optionRenderCheckBox.UseVisualStyleBackColor = true;
            this.optionRenderCheckBox.CheckedChanged += new System.EventHandler(this.OptionRenderCheckBox_CheckedChanged);
            // 
            // optionsSaveReloadCheckBox
            // 
            resources.ApplyResources(this.optionsSaveReloadCheckBox, "optionsSaveReloadCheckBox");
            this.optionsSaveReloadCheckBox.Name = "optionsSaveReloadCheckBox";
            this.optionsSaveReloadCheckBox.UseVisualStyleBackColor = true;
            this.optionsSaveReloadCheckBox.CheckedChanged += new System.EventHandler(this.OptionsSaveReloadCheckBox_CheckedChanged);
            // 
            // optionsNewVisualizationsCheckBox
            // 
            resources.ApplyResources(this.optionsNewVisualizationsCheckBox, "optionsNewVisualizationsCheckBox");
            this.optionsNewVisualizationsCheckBox.Name = "optionsNewVisualizationsCheckBox";
            this.optionsNewVisualizationsCheckBox.UseVisualStyleBackColor = true;
            this.optionsNewVisualizationsCheckBox.CheckedChanged += new System.EventHandler(this.OptionsNewVisualizationsCheckBox_CheckedChanged);
            // 
            // optionsRemoveRenameTablesCheckBox
            // 
            resources.ApplyResources(this.optionsRemoveRenameTablesCheckBox, "optionsRemoveRenameTablesCheckBox");
            this.optionsRemoveRenameTablesCheckBox.Name = "optionsRemoveRenameTablesCheckBox";
            this.optionsRemoveRenameTablesCheckBox.UseVisualStyleBackColor = true;
            this.optionsRemoveRenameTablesCheckBox.CheckedChanged += new System.EventHandler(this.OptionsRemoveRenameTablesCheckBox_CheckedChanged);
            // 
            // optionsRemoveRenameColumnsCheckBox
            // 
            resources.ApplyResources(this.optionsRemoveRenameColumnsCheckBox, "optionsRemoveRenameColumnsCheckBox");
            this.optionsRemoveRenameColumnsCheckBox.Name = "optionsRemoveRenameColumnsCheckBox";
            this.optionsRemoveRenameColumnsCheckBox.UseVisualStyleBackColor = true;
            this.optionsRemoveRenameColumnsCheckBox.CheckedChanged += new System.EventHandler(this.OptionsRemoveRenameColumnsCheckBox_CheckedChanged);
            // 
            // optionsBookmarksCheckBox
            // 
            resources.ApplyResources(this.optionsBookmarksCheckBox, "optionsBookmarksCheckBox");
            this.optionsBookmarksCheckBox.Name = "optionsBookmarksCheckBox";
            this.optionsBookmarksCheckBox.UseVisualStyleBackColor = true;
            this.optionsBookmarksCheckBox.CheckedChanged += new System.EventHandler(this.OptionsBookmarksCheckBox_CheckedChanged);
            // 
            // optionsFilteringCheckBox
            // 
            resources.ApplyResources(this.optionsFilteringCheckBox, "optionsFilteringCheckBox");
            this.optionsFilteringCheckBox.Name = "optionsFilteringCheckBox";
            this.optionsFilteringCheckBox.UseVisualStyleBackColor = true;
            this.optionsFilteringCheckBox.CheckedChanged += new System.EventHandler(this.OptionsFilteringCheckBox_CheckedChanged);
            // 
            // optionsInteractCheckBox
            // 
            resources.ApplyResources(this.optionsInteractCheckBox, "optionsInteractCheckBox");
            this.optionsInteractCheckBox.Name = "optionsInteractCheckBox";
            this.optionsInteractCheckBox.UseVisualStyleBackColor = true;
            this.optionsInteractCheckBox.CheckedChanged += new System.EventHandler(this.OptionsInteractCheckBox_CheckedChanged);
            // 
            // maxTestThreadsNumericUpDown
            // 
            resources.ApplyResources(this.maxTestThreadsNumericUpDown, "maxTestThreadsNumericUpDown");
            this.maxTestThreadsNumericUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.maxTestThreadsNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.maxTestThreadsNumericUpDown.Name = "maxTestThreadsNumericUpDown";
            this.maxTestThreadsNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.maxTestThreadsNumericUpDown.ValueChanged += new System.EventHandler(this.MaxTestThreadsNumericUpDown_ValueChanged);
            // 
            // maxTestThreadsLabel
            // 
            resources.ApplyResources(this.maxTestThreadsLabel, "maxTestThreadsLabel");
            this.maxTestThreadsLabel.Name = "maxTestThreadsLabel";
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
            this.toolStrip.GripMargin = new System.Windows.Forms.Padding(6, 2, 2, 2);
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadConfigurationToolStripButton,
            this.saveConfigurationToolStripButton,
            this.resetConfigurationToolStripButton});
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.Name = "toolStrip";
            // 
            // loadConfigurationToolStripButton
            // 
            this.loadConfigurationToolStripButton.Image = global::Elteno.Dxp.ApplicationProfiler.Properties.Resources.Open;
            resources.ApplyResources(this.loadConfigurationToolStripButton, "loadConfigurationToolStripButton");
            this.loadConfigurationToolStripButton.Name = "loadConfigurationToolStripButton";
            this.loadConfigurationToolStripButton.Click += new System.EventHandler(this.LoadConfigurationToolStripButton_Click);
            // 
            // saveConfigurationToolStripButton
            // 
            this.saveConfigurationToolStripButton.Image = global::Elteno.Dxp.ApplicationProfiler.Properties.Resources.Save;
            resources.ApplyResources(this.saveConfigurationToolStripButton, "saveConfigurationToolStripButton");
            this.saveConfigurationToolStripButton.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.saveConfigurationToolStripButton.Name = "saveConfigurationToolStripButton";
            this.saveConfigurationToolStripButton.Click += new System.EventHandler(this.SaveConfigurationToolStripButton_Click);
            // 
            // resetConfigurationToolStripButton
            // 
            this.resetConfigurationToolStripButton.Image = global::Elteno.Dxp.ApplicationProfiler.Properties.Resources.Reset;
            resources.ApplyResources(this.resetConfigurationToolStripButton, "resetConfigurationToolStripButton");
            this.resetConfigurationToolStripButton.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.resetConfigurationToolStripButton.Name = "resetConfigurationToolStripButton";
            this.resetConfigurationToolStripButton.Click += new System.EventHandler(this.ResetConfigurationToolStripButton_Click);
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Image = global::Elteno.Dxp.ApplicationProfiler.Properties.Resources.ArrowDown;
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // addContextMenuStrip
            // 
            this.addContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.localFolderToolStripMenuItem,
            this.localFilesToolStripMenuItem,
            this.libraryFolderToolStripMenuItem,
            this.libraryFileToolStripMenuItem,
            this.librarySearchToolStripMenuItem});
            this.addContextMenuStrip.Name = "addContextMenuStrip";
            resources.ApplyResources(this.addContextMenuStrip, "addContextMenuStrip");
            // 
            // localFolderToolStripMenuItem
            // 
            this.localFolderToolStripMenuItem.Name = "localFolderToolStripMenuItem";
            resources.ApplyResources(this.localFolderToolStripMenuItem, "localFolderToolStripMenuItem");
            this.localFolderToolStripMenuItem.Click += new System.EventHandler(this.LocalFolderToolStripMenuItem_Click);
            // 
            // localFilesToolStripMenuItem
            // 
            this.localFilesToolStripMenuItem.Name = "localFilesToolStripMenuItem";
            resources.ApplyResources(this.localFilesToolStripMenuItem, "localFilesToolStripMenuItem");
            this.localFilesToolStripMenuItem.Click += new System.EventHandler(this.LocalFilesToolStripMenuItem_Click);
            // 
            // libraryFolderToolStripMenuItem
            // 
            this.libraryFolderToolStripMenuItem.Name = "libraryFolderToolStripMenuItem";
            resources.ApplyResources(this.libraryFolderToolStripMenuItem, "libraryFolderToolStripMenuItem");
            this.libraryFolderToolStripMenuItem.Click += new System.EventHandler(this.LibraryFolderToolStripMenuItem_Click);
            // 
            // libraryFileToolStripMenuItem
            // 
            this.libraryFileToolStripMenuItem.Name = "libraryFileToolStripMenuItem";
            resources.ApplyResources(this.libraryFileToolStripMenuItem, "libraryFileToolStripMenuItem");
            this.libraryFileToolStripMenuItem.Click += new System.EventHandler(this.LibraryFileToolStripMenuItem_Click);
            // 
            // librarySearchToolStripMenuItem
            // 
            this.librarySearchToolStripMenuItem.Name = "librarySearchToolStripMenuItem";
            resources.ApplyResources(this.librarySearchToolStripMenuItem, "librarySearchToolStripMenuItem");
            this.librarySearchToolStripMenuItem.Click += new System.EventHandler(this.LibrarySearchToolStripMenuItem_Click);
            // 
            // timeoutNumericUpDown
            // 
            resources.ApplyResources(this.timeoutNumericUpDown, "timeoutNumericUpDown");
            this.timeoutNumericUpDown.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Name = "timeoutNumericUpDown";
            this.timeoutNumericUpDown.Value = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.timeoutNumericUpDown.ValueChanged += new System.EventHandler(this.TimeoutNumericUpDown_ValueChanged);
            // 
            // allowDataFunctionScriptsCheckBox
            // 
            resources.ApplyResources(this.allowDataFunctionScriptsCheckBox, "allowDataFunctionScriptsCheckBox");
            this.allowDataFunctionScriptsCheckBox.Name = "allowDataFunctionScriptsCheckBox";
            this.allowDataFunctionScriptsCheckBox.UseVisualStyleBackColor = true;
            this.allowDataFunctionScriptsCheckBox.CheckedChanged += new System.EventHandler(this.AllowDataFunctionScriptsCheckBox_CheckedChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // waitForDebuggerCheckbox
            // 
            resources.ApplyResources(this.waitForDebuggerCheckbox, "waitForDebuggerCheckbox");
            this.waitForDebuggerCheckbox.Name = "waitForDebuggerCheckbox";
            this.waitForDebuggerCheckbox.TabStop = false;
            this.waitForDebuggerCheckbox.UseVisualStyleBackColor = true;
            this.waitForDebuggerCheckbox.CheckedChanged += new System.EventHandler(this.WaitForDebuggerCheckbox_CheckedChanged);
            // 
            // ApplicationProfilerDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.waitForDebuggerCheckbox);
            this.Controls.Add(this.allowDataFunctionScriptsCheckBox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.timeoutNumericUpDown);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.maxTestThreadsLabel);
            this.Controls.Add(this.maxTestThreadsNumericUpDown);
            this.Controls.Add(this.scriptsGroupBox);
            this.Controls.Add(this.optionsGroupBox);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.timeoutLabel);
            this.Controls.Add(this.inputPathsListBox);
            this.Controls.Add(this.inputPathsLabel);
            this.Controls.Add(this.tableOutputDirectoryButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.showAnalysisButton);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.prefixTextBox);
            this.Controls.Add(this.prefixLabel);
            this.Controls.Add(this.tableOutputDirectoryTextBox);
            this.Controls.Add(this.tableOutputDirectoryLabel);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplicationProfilerDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.scriptsGroupBox.ResumeLayout(false);
            this.scriptsTabControl.ResumeLayout(false);
            this.scriptsDocumentTabPage.ResumeLayout(false);
            this.scriptsDocumentTabPage.PerformLayout();
            this.scriptsDataTableTabPage.ResumeLayout(false);
            this.scriptsDataTableTabPage.PerformLayout();
            this.scriptsVisualTabPage.ResumeLayout(false);
            this.scriptsVisualTabPage.PerformLayout();
            this.optionsGroupBox.ResumeLayout(false);
            this.optionsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxTestThreadsNumericUpDown)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.addContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
