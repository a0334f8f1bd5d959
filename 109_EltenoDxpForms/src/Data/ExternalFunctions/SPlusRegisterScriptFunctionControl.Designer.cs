namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    using Elteno.Dxp.Forms.Application;
    using Elteno.Dxp.Forms.Properties;
    using Elteno.Dxp.Forms.Scintilla;
    partial class SPlusRegisterScriptFunctionControl
    {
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPlusRegisterScriptFunctionControl));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.ScriptPage = new System.Windows.Forms.TabPage();
            this.ScintillaScriptTextBox = new Elteno.Dxp.Forms.Scintilla.ScintillaTextBox();
            this.InputArgumentsPage = new System.Windows.Forms.TabPage();
            this.label2 = new System.Windows.Forms.Label();
            this.InputArgMoveDown = new System.Windows.Forms.Button();
            this.InputArgMoveUpButton = new System.Windows.Forms.Button();
            this.EditInputArgumentButton = new System.Windows.Forms.Button();
            this.RemoveInputArgumentButton = new System.Windows.Forms.Button();
            this.AddInputArgumentButton = new System.Windows.Forms.Button();
            this.InputArgumentsListView = new System.Windows.Forms.ListView();
            this.InputArgName = new System.Windows.Forms.ColumnHeader();
            this.InputDisplayName = new System.Windows.Forms.ColumnHeader();
            this.InputArgEltenoType = new System.Windows.Forms.ColumnHeader();
            this.InputArgAllowedDataTypes = new System.Windows.Forms.ColumnHeader();
            this.InputArgDescription = new System.Windows.Forms.ColumnHeader();
            this.InputArgRequired = new System.Windows.Forms.ColumnHeader();
            this.OutputResultsPage = new System.Windows.Forms.TabPage();
            this.OutputArgMoveDown = new System.Windows.Forms.Button();
            this.OutputArgMoveUpButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.OutputResultEditButton = new System.Windows.Forms.Button();
            this.OutputResultRemoveButton = new System.Windows.Forms.Button();
            this.OutputResultAddButton = new System.Windows.Forms.Button();
            this.OutputResultListView = new System.Windows.Forms.ListView();
            this.OutputResultName = new System.Windows.Forms.ColumnHeader();
            this.OutputResultDisplayName = new System.Windows.Forms.ColumnHeader();
            this.OutputResultEltenoType = new System.Windows.Forms.ColumnHeader();
            this.OutputResultDescription = new System.Windows.Forms.ColumnHeader();
            this.ScriptContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.allowCachingCheckBox = new System.Windows.Forms.CheckBox();
            this.topOuterPanel = new System.Windows.Forms.Panel();
            this.descriptionPanel = new System.Windows.Forms.Panel();
            this.FunctionDescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.label3 = new System.Windows.Forms.Label();
            this.topPanel = new System.Windows.Forms.Panel();
            this.PackageTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.ScriptPage.SuspendLayout();
            this.InputArgumentsPage.SuspendLayout();
            this.OutputResultsPage.SuspendLayout();
            this.topOuterPanel.SuspendLayout();
            this.descriptionPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.ScriptPage);
            this.tabControl1.Controls.Add(this.InputArgumentsPage);
            this.tabControl1.Controls.Add(this.OutputResultsPage);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // ScriptPage
            // 
            this.ScriptPage.BackColor = System.Drawing.Color.Transparent;
            this.ScriptPage.Controls.Add(this.ScintillaScriptTextBox);
            resources.ApplyResources(this.ScriptPage, "ScriptPage");
            this.ScriptPage.Name = "ScriptPage";
            this.ScriptPage.UseVisualStyleBackColor = true;
            // 
            // ScintillaScriptTextBox
            // 
            this.ScintillaScriptTextBox.AcceptsReturn = true;
            this.ScintillaScriptTextBox.AcceptsTab = true;
            resources.ApplyResources(this.ScintillaScriptTextBox, "ScintillaScriptTextBox");
            this.ScintillaScriptTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.ScintillaScriptTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ScintillaScriptTextBox.CurrentPos = 0;
            this.ScintillaScriptTextBox.HideSelection = false;
            this.ScintillaScriptTextBox.Name = "ScintillaScriptTextBox";
            this.ScintillaScriptTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.ScintillaScriptTextBox.SelectionBackColor = System.Drawing.Color.Empty;
            this.ScintillaScriptTextBox.SelectionForeColor = System.Drawing.Color.Empty;
            this.ScintillaScriptTextBox.SelectionLength = 0;
            this.ScintillaScriptTextBox.SelectionStart = 0;
            this.ScintillaScriptTextBox.ShowFoldMargin = false;
            this.ScintillaScriptTextBox.ShowLineNumbers = false;
            this.ScintillaScriptTextBox.ShowMarkerMargin = false;
            this.ScintillaScriptTextBox.SyntaxHighlightLanguage = Elteno.Dxp.Forms.Scintilla.ScintillaTextBox.Language.None;
            this.ScintillaScriptTextBox.WordWrap = false;
            this.ScintillaScriptTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScriptTextBox_KeyDown);
            this.ScintillaScriptTextBox.TextChanged += new System.EventHandler(this.ScriptTextBox_TextChanged);
            // 
            // InputArgumentsPage
            // 
            this.InputArgumentsPage.Controls.Add(this.label2);
            this.InputArgumentsPage.Controls.Add(this.InputArgMoveDown);
            this.InputArgumentsPage.Controls.Add(this.InputArgMoveUpButton);
            this.InputArgumentsPage.Controls.Add(this.EditInputArgumentButton);
            this.InputArgumentsPage.Controls.Add(this.RemoveInputArgumentButton);
            this.InputArgumentsPage.Controls.Add(this.AddInputArgumentButton);
            this.InputArgumentsPage.Controls.Add(this.InputArgumentsListView);
            resources.ApplyResources(this.InputArgumentsPage, "InputArgumentsPage");
            this.InputArgumentsPage.Name = "InputArgumentsPage";
            this.InputArgumentsPage.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // InputArgMoveDown
            // 
            resources.ApplyResources(this.InputArgMoveDown, "InputArgMoveDown");
            this.InputArgMoveDown.Name = "InputArgMoveDown";
            this.InputArgMoveDown.UseVisualStyleBackColor = true;
            this.InputArgMoveDown.Click += new System.EventHandler(this.InputArgMoveDown_Click);
            // 
            // InputArgMoveUpButton
            // 
            resources.ApplyResources(this.InputArgMoveUpButton, "InputArgMoveUpButton");
            this.InputArgMoveUpButton.Name = "InputArgMoveUpButton";
            this.InputArgMoveUpButton.UseVisualStyleBackColor = true;
            this.InputArgMoveUpButton.Click += new System.EventHandler(this.InputArgMoveUpButton_Click);
            // 
            // EditInputArgumentButton
            // 
            resources.ApplyResources(this.EditInputArgumentButton, "EditInputArgumentButton");
            this.EditInputArgumentButton.Name = "EditInputArgumentButton";
            this.EditInputArgumentButton.UseVisualStyleBackColor = true;
            this.EditInputArgumentButton.Click += new System.EventHandler(this.EditInputArgumentButton_Click);
            // 
            // RemoveInputArgumentButton
            // 
            resources.ApplyResources(this.RemoveInputArgumentButton, "RemoveInputArgumentButton");
            this.RemoveInputArgumentButton.Name = "RemoveInputArgumentButton";
            this.RemoveInputArgumentButton.UseVisualStyleBackColor = true;
            this.RemoveInputArgumentButton.Click += new System.EventHandler(this.RemoveInputArgumentButton_Click);
            // 
            // AddInputArgumentButton
            // 
            resources.ApplyResources(this.AddInputArgumentButton, "AddInputArgumentButton");
            this.AddInputArgumentButton.Name = "AddInputArgumentButton";
            this.AddInputArgumentButton.UseVisualStyleBackColor = true;
            this.AddInputArgumentButton.Click += new System.EventHandler(this.AddInputArgumentButton_Click);
            // 
            // InputArgumentsListView
            // 
            resources.ApplyResources(this.InputArgumentsListView, "InputArgumentsListView");
            this.InputArgumentsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.InputArgName,
            this.InputDisplayName,
            this.InputArgEltenoType,
            this.InputArgAllowedDataTypes,
            this.InputArgDescription,
            this.InputArgRequired});
            this.InputArgumentsListView.FullRowSelect = true;
            this.InputArgumentsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.InputArgumentsListView.HideSelection = false;
            this.InputArgumentsListView.MultiSelect = false;
            this.InputArgumentsListView.Name = "InputArgumentsListView";
            this.InputArgumentsListView.ShowItemToolTips = true;
            this.InputArgumentsListView.UseCompatibleStateImageBehavior = false;
            this.InputArgumentsListView.View = System.Windows.Forms.View.Details;
            this.InputArgumentsListView.SelectedIndexChanged += new System.EventHandler(this.InputArgumentsListView_SelectedIndexChanged);
            this.InputArgumentsListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.InputArgumentsListView_MouseDoubleClick);
            // 
            // InputArgName
            // 
            resources.ApplyResources(this.InputArgName, "InputArgName");
            // 
            // InputDisplayName
            // 
            resources.ApplyResources(this.InputDisplayName, "InputDisplayName");
            // 
            // InputArgEltenoType
            // 
            resources.ApplyResources(this.InputArgEltenoType, "InputArgEltenoType");
            // 
            // InputArgAllowedDataTypes
            // 
            resources.ApplyResources(this.InputArgAllowedDataTypes, "InputArgAllowedDataTypes");
            // 
            // InputArgDescription
            // 
            resources.ApplyResources(this.InputArgDescription, "InputArgDescription");
            // 
            // InputArgRequired
            // 
            resources.ApplyResources(this.InputArgRequired, "InputArgRequired");
            // 
            // OutputResultsPage
            // 
            this.OutputResultsPage.Controls.Add(this.OutputArgMoveDown);
            this.OutputResultsPage.Controls.Add(this.OutputArgMoveUpButton);
            this.OutputResultsPage.Controls.Add(this.label4);
            this.OutputResultsPage.Controls.Add(this.OutputResultEditButton);
            this.OutputResultsPage.Controls.Add(this.OutputResultRemoveButton);
            this.OutputResultsPage.Controls.Add(this.OutputResultAddButton);
            this.OutputResultsPage.Controls.Add(this.OutputResultListView);
            resources.ApplyResources(this.OutputResultsPage, "OutputResultsPage");
            this.OutputResultsPage.Name = "OutputResultsPage";
            this.OutputResultsPage.UseVisualStyleBackColor = true;
            // 
            // OutputArgMoveDown
            // 
            resources.ApplyResources(this.OutputArgMoveDown, "OutputArgMoveDown");
            this.OutputArgMoveDown.Name = "OutputArgMoveDown";
            this.OutputArgMoveDown.UseVisualStyleBackColor = true;
            this.OutputArgMoveDown.Click += new System.EventHandler(this.OutputArgMoveDown_Click);
            // 
            // OutputArgMoveUpButton
            // 
            resources.ApplyResources(this.OutputArgMoveUpButton, "OutputArgMoveUpButton");
            this.OutputArgMoveUpButton.Name = "OutputArgMoveUpButton";
            this.OutputArgMoveUpButton.UseVisualStyleBackColor = true;
            this.OutputArgMoveUpButton.Click += new System.EventHandler(this.OutputArgMoveUpButton_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // OutputResultEditButton
            // 
            resources.ApplyResources(this.OutputResultEditButton, "OutputResultEditButton");
            this.OutputResultEditButton.Name = "OutputResultEditButton";
            this.OutputResultEditButton.UseVisualStyleBackColor = true;
            this.OutputResultEditButton.Click += new System.EventHandler(this.OutputResultEditButton_Click);
            // 
            // OutputResultRemoveButton
            // 
            resources.ApplyResources(this.OutputResultRemoveButton, "OutputResultRemoveButton");
            this.OutputResultRemoveButton.Name = "OutputResultRemoveButton";
            this.OutputResultRemoveButton.UseVisualStyleBackColor = true;
            this.OutputResultRemoveButton.Click += new System.EventHandler(this.OutputResultRemoveButton_Click);
            // 
            // OutputResultAddButton
            // 
            resources.ApplyResources(this.OutputResultAddButton, "OutputResultAddButton");
            this.OutputResultAddButton.Name = "OutputResultAddButton";
            this.OutputResultAddButton.UseVisualStyleBackColor = true;
            this.OutputResultAddButton.Click += new System.EventHandler(this.OutputResultAddButton_Click);
            // 
            // OutputResultListView
            // 
            resources.ApplyResources(this.OutputResultListView, "OutputResultListView");
            this.OutputResultListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.OutputResultName,
            this.OutputResultDisplayName,
            this.OutputResultEltenoType,
            this.OutputResultDescription});
            this.OutputResultListView.FullRowSelect = true;
            this.OutputResultListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.OutputResultListView.HideSelection = false;
            this.OutputResultListView.MultiSelect = false;
            this.OutputResultListView.Name = "OutputResultListView";
            this.OutputResultListView.ShowItemToolTips = true;
            this.OutputResultListView.UseCompatibleStateImageBehavior = false;
            this.OutputResultListView.View = System.Windows.Forms.View.Details;
            this.OutputResultListView.SelectedIndexChanged += new System.EventHandler(this.OutputResultListView_SelectedIndexChanged);
            this.OutputResultListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OutputResultListView_MouseDoubleClick);
            // 
            // OutputResultName
            // 
            resources.ApplyResources(this.OutputResultName, "OutputResultName");
            // 
            // OutputResultDisplayName
            // 
            resources.ApplyResources(this.OutputResultDisplayName, "OutputResultDisplayName");
            // 
            // OutputResultEltenoType
            // 
            resources.ApplyResources(this.OutputResultEltenoType, "OutputResultEltenoType");
            // 
            // OutputResultDescription
            // 
            resources.ApplyResources(this.OutputResultDescription, "OutputResultDescription");
            // 
            // ScriptContextMenuStrip
            // 
            this.ScriptContextMenuStrip.Name = "ScriptContextMenuStrip";
            resources.ApplyResources(this.ScriptContextMenuStrip, "ScriptContextMenuStrip");
            // 
            // allowCachingCheckBox
            // 
            resources.ApplyResources(this.allowCachingCheckBox, "allowCachingCheckBox");
            this.allowCachingCheckBox.Checked = true;
            this.allowCachingCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allowCachingCheckBox.Name = "allowCachingCheckBox";
            this.allowCachingCheckBox.UseVisualStyleBackColor = true;
            this.allowCachingCheckBox.CheckedChanged += new System.EventHandler(this.AllowCachingCheckBox_CheckedChanged);
            // 
            // topOuterPanel
            // 
            resources.ApplyResources(this.topOuterPanel, "topOuterPanel");
            this.topOuterPanel.Controls.Add(this.descriptionPanel);
            this.topOuterPanel.Controls.Add(this.topPanel);
            this.topOuterPanel.Name = "topOuterPanel";
            // 
            // descriptionPanel
            // 
            this.descriptionPanel.Controls.Add(this.FunctionDescriptionTextBox);
            this.descriptionPanel.Controls.Add(this.label3);
            resources.ApplyResources(this.descriptionPanel, "descriptionPanel");
            this.descriptionPanel.Name = "descriptionPanel";
            // 
            // FunctionDescriptionTextBox
            // 
            this.FunctionDescriptionTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.FunctionDescriptionTextBox, "FunctionDescriptionTextBox");
            this.FunctionDescriptionTextBox.Name = "FunctionDescriptionTextBox";
            this.FunctionDescriptionTextBox.TextChanged += new System.EventHandler(this.FunctionDescriptionTextBox_TextChanged);
            this.FunctionDescriptionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FunctionDescriptionTextBox_KeyDown);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // topPanel
            // 
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Controls.Add(this.PackageTextBox);
            this.topPanel.Controls.Add(this.label5);
            this.topPanel.Name = "topPanel";
            // 
            // PackageTextBox
            // 
            resources.ApplyResources(this.PackageTextBox, "PackageTextBox");
            this.PackageTextBox.Name = "PackageTextBox";
            this.PackageTextBox.TextChanged += new System.EventHandler(this.PackageTextBox_TextChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // SPlusRegisterScriptFunctionControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.topOuterPanel);
            this.Controls.Add(this.allowCachingCheckBox);
            this.Controls.Add(this.tabControl1);
            this.Name = "SPlusRegisterScriptFunctionControl";
            this.tabControl1.ResumeLayout(false);
            this.ScriptPage.ResumeLayout(false);
            this.InputArgumentsPage.ResumeLayout(false);
            this.InputArgumentsPage.PerformLayout();
            this.OutputResultsPage.ResumeLayout(false);
            this.OutputResultsPage.PerformLayout();
            this.topOuterPanel.ResumeLayout(false);
            this.topOuterPanel.PerformLayout();
            this.descriptionPanel.ResumeLayout(false);
            this.descriptionPanel.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage InputArgumentsPage;
        private System.Windows.Forms.TabPage OutputResultsPage;
        private System.Windows.Forms.ListView InputArgumentsListView;
        private System.Windows.Forms.ColumnHeader InputArgName;
        private System.Windows.Forms.ColumnHeader InputArgEltenoType;
        private System.Windows.Forms.ColumnHeader InputArgRequired;
        private System.Windows.Forms.Button AddInputArgumentButton;
        private System.Windows.Forms.Button RemoveInputArgumentButton;
        private System.Windows.Forms.Button EditInputArgumentButton;
        private System.Windows.Forms.Button OutputResultEditButton;
        private System.Windows.Forms.Button OutputResultRemoveButton;
        private System.Windows.Forms.Button OutputResultAddButton;
        private System.Windows.Forms.ListView OutputResultListView;
        private System.Windows.Forms.ColumnHeader OutputResultName;
        private System.Windows.Forms.ColumnHeader OutputResultEltenoType;
        private System.Windows.Forms.ColumnHeader InputArgDescription;
        private System.Windows.Forms.ColumnHeader OutputResultDescription;
        private System.Windows.Forms.Button InputArgMoveDown;
        private System.Windows.Forms.Button InputArgMoveUpButton;
        private System.Windows.Forms.ColumnHeader InputArgAllowedDataTypes;
        private System.Windows.Forms.ColumnHeader InputDisplayName;
        private System.Windows.Forms.ColumnHeader OutputResultDisplayName;
        private System.Windows.Forms.TabPage ScriptPage;
        private ScintillaTextBox ScintillaScriptTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox allowCachingCheckBox;
        private System.Windows.Forms.ContextMenuStrip ScriptContextMenuStrip;
        private System.Windows.Forms.Button OutputArgMoveDown;
        private System.Windows.Forms.Button OutputArgMoveUpButton;
        private System.Windows.Forms.Panel topOuterPanel;
        private System.Windows.Forms.Panel descriptionPanel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.TextBox PackageTextBox;
        private System.Windows.Forms.Label label5;
        private MultilineTextbox FunctionDescriptionTextBox;
    }
}
