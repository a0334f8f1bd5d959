using System;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Data.Transformations.Common;


namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	internal sealed partial class LibraryOpenByKeywordDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryOpenByKeywordDialog));
			this.availableItemsLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.AvailableFunctionsListView = new System.Windows.Forms.ListView();
			this.NameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.DescriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.pathColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.SearchLibraryTextBox = new System.Windows.Forms.TextBox();
			this.SearchTimer = new System.Windows.Forms.Timer(this.components);
			this.MessageTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.KeywordsListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.keywordsLabel = new System.Windows.Forms.Label();
			this.availableFunctionsToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// availableItemsLabel
			// 
			resources.ApplyResources(this.availableItemsLabel, "availableItemsLabel");
			this.availableItemsLabel.Name = "availableItemsLabel";
			this.helpProvider.SetShowHelp(this.availableItemsLabel, ((bool)(resources.GetObject("availableItemsLabel.ShowHelp"))));
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// AvailableFunctionsListView
			// 
			resources.ApplyResources(this.AvailableFunctionsListView, "AvailableFunctionsListView");
			this.AvailableFunctionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameColumnHeader,
            this.DescriptionColumnHeader,
            this.pathColumnHeader});
			this.AvailableFunctionsListView.FullRowSelect = true;
			this.AvailableFunctionsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.AvailableFunctionsListView.HideSelection = false;
			this.AvailableFunctionsListView.MultiSelect = false;
			this.AvailableFunctionsListView.Name = "AvailableFunctionsListView";
			this.AvailableFunctionsListView.ShowGroups = false;
			this.helpProvider.SetShowHelp(this.AvailableFunctionsListView, ((bool)(resources.GetObject("AvailableFunctionsListView.ShowHelp"))));
			this.AvailableFunctionsListView.ShowItemToolTips = true;
			this.AvailableFunctionsListView.UseCompatibleStateImageBehavior = false;
			this.AvailableFunctionsListView.View = System.Windows.Forms.View.Details;
			this.AvailableFunctionsListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.AvailableFunctionsListView_MouseDoubleClick);
			this.AvailableFunctionsListView.SelectedIndexChanged += new System.EventHandler(this.AvailableFunctionsListView_SelectedIndexChanged);
			this.AvailableFunctionsListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.AvailableFunctionsListView_MouseMove);
			// 
			// NameColumnHeader
			// 
			resources.ApplyResources(this.NameColumnHeader, "NameColumnHeader");
			// 
			// DescriptionColumnHeader
			// 
			resources.ApplyResources(this.DescriptionColumnHeader, "DescriptionColumnHeader");
			// 
			// pathColumnHeader
			// 
			resources.ApplyResources(this.pathColumnHeader, "pathColumnHeader");
			// 
			// SearchLibraryTextBox
			// 
			resources.ApplyResources(this.SearchLibraryTextBox, "SearchLibraryTextBox");
			this.SearchLibraryTextBox.Name = "SearchLibraryTextBox";
			this.helpProvider.SetShowHelp(this.SearchLibraryTextBox, ((bool)(resources.GetObject("SearchLibraryTextBox.ShowHelp"))));
			this.SearchLibraryTextBox.TextChanged += new System.EventHandler(this.SearchLibraryTextBox_TextChanged);
			this.SearchLibraryTextBox.Leave += new System.EventHandler(this.SearchLibraryTextBox_Leave);
			this.SearchLibraryTextBox.Enter += new System.EventHandler(this.SearchLibraryTextBox_Enter);
			// 
			// SearchTimer
			// 
			this.SearchTimer.Interval = 400;
			this.SearchTimer.Tick += new System.EventHandler(this.SearchTimer_Tick);
			// 
			// MessageTextBox
			// 
			resources.ApplyResources(this.MessageTextBox, "MessageTextBox");
			this.MessageTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.MessageTextBox.Name = "MessageTextBox";
			this.helpProvider.SetShowHelp(this.MessageTextBox, ((bool)(resources.GetObject("MessageTextBox.ShowHelp"))));
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// KeywordsListBox
			// 
			resources.ApplyResources(this.KeywordsListBox, "KeywordsListBox");
			this.KeywordsListBox.FormattingEnabled = true;
			this.KeywordsListBox.Name = "KeywordsListBox";
			this.helpProvider.SetShowHelp(this.KeywordsListBox, ((bool)(resources.GetObject("KeywordsListBox.ShowHelp"))));
			// 
			// keywordsLabel
			// 
			resources.ApplyResources(this.keywordsLabel, "keywordsLabel");
			this.keywordsLabel.Name = "keywordsLabel";
			this.helpProvider.SetShowHelp(this.keywordsLabel, ((bool)(resources.GetObject("keywordsLabel.ShowHelp"))));
			// 
			// LibraryOpenByKeywordDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.keywordsLabel);
			this.Controls.Add(this.KeywordsListBox);
			this.Controls.Add(this.MessageTextBox);
			this.Controls.Add(this.SearchLibraryTextBox);
			this.Controls.Add(this.AvailableFunctionsListView);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.availableItemsLabel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.helpProvider.SetHelpString(this, global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LibraryOpenByKeywordDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Label availableItemsLabel;
		private Button helpButton;
		private Button cancelButton;
		private Button okButton;
		private DxpHelpProvider helpProvider;
		private ListView AvailableFunctionsListView;
		private ColumnHeader NameColumnHeader;
		private ColumnHeader DescriptionColumnHeader;
		private TextBox SearchLibraryTextBox;
		private Timer SearchTimer;
		private TextBox MessageTextBox;

        private ToolTipListBox KeywordsListBox;
        private Label keywordsLabel;
        private ColumnHeader pathColumnHeader;
        private ToolTip availableFunctionsToolTip;
    }
}
