using Elteno.Dxp.Forms.SharedComponents;
namespace Elteno.Dxp.Forms.Application.Library
{
	partial class EditLibraryPropertiesDialog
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
            System.Windows.Forms.ColumnHeader valueColumn;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditLibraryPropertiesDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.previewBrowseButton = new System.Windows.Forms.Button();
            this.previewPictureBox = new System.Windows.Forms.PictureBox();
            this.previewLabel = new System.Windows.Forms.Label();
            this.allowBookmarksCheckBox = new System.Windows.Forms.CheckBox();
            this.bookmarkPermissionsComboBox = new System.Windows.Forms.ComboBox();
            this.allowResumeCheckBox = new System.Windows.Forms.CheckBox();
            this.previewModeComboBox = new System.Windows.Forms.ComboBox();
            this.entryPropertiesControl1 = new Elteno.Dxp.Forms.Application.Library.EntryPropertiesControl();
            this.currentPreviewImageLabel = new System.Windows.Forms.Label();
            this.previewImageStatusLabel = new System.Windows.Forms.Label();
            this.isGeocodingTableEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.geocodingHierarchyNameLabel = new System.Windows.Forms.Label();
            this.geocodingHierarchyAutoloadCheckBox = new System.Windows.Forms.CheckBox();
            this.geocodingTableColumnsLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.geocodingHierarchyVersionTextBox = new System.Windows.Forms.TextBox();
            this.allowCommentsCheckBox = new System.Windows.Forms.CheckBox();
            this.propertiesTabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.documentTabPage = new System.Windows.Forms.TabPage();
            this.geocodingTabPage = new System.Windows.Forms.TabPage();
            this.geocodingTableColumnsTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.geocodingHierarchyNameTextBox = new System.Windows.Forms.TextBox();
            this.geocodingHierarchyPriorityLabel = new System.Windows.Forms.Label();
            this.geocodingHierarchyPriorityNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.propertiesTabPage = new System.Windows.Forms.TabPage();
            this.propertiesListView = new System.Windows.Forms.ListView();
            this.keyColumn = new System.Windows.Forms.ColumnHeader();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            valueColumn = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).BeginInit();
            this.propertiesTabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            this.documentTabPage.SuspendLayout();
            this.geocodingTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.geocodingHierarchyPriorityNumericUpDown)).BeginInit();
            this.propertiesTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // valueColumn
            // 
            resources.ApplyResources(valueColumn, "valueColumn");
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // previewBrowseButton
            // 
            resources.ApplyResources(this.previewBrowseButton, "previewBrowseButton");
            this.previewBrowseButton.Name = "previewBrowseButton";
            this.helpProvider.SetShowHelp(this.previewBrowseButton, ((bool)(resources.GetObject("previewBrowseButton.ShowHelp"))));
            this.previewBrowseButton.UseVisualStyleBackColor = true;
            this.previewBrowseButton.Click += new System.EventHandler(this.PreviewBrowseButton_Click);
            // 
            // previewPictureBox
            // 
            resources.ApplyResources(this.previewPictureBox, "previewPictureBox");
            this.previewPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.previewPictureBox.Name = "previewPictureBox";
            this.helpProvider.SetShowHelp(this.previewPictureBox, ((bool)(resources.GetObject("previewPictureBox.ShowHelp"))));
            this.previewPictureBox.TabStop = false;
            // 
            // previewLabel
            // 
            resources.ApplyResources(this.previewLabel, "previewLabel");
            this.previewLabel.Name = "previewLabel";
            this.helpProvider.SetShowHelp(this.previewLabel, ((bool)(resources.GetObject("previewLabel.ShowHelp"))));
            // 
            // allowBookmarksCheckBox
            // 
            resources.ApplyResources(this.allowBookmarksCheckBox, "allowBookmarksCheckBox");
            this.allowBookmarksCheckBox.Name = "allowBookmarksCheckBox";
            this.helpProvider.SetShowHelp(this.allowBookmarksCheckBox, ((bool)(resources.GetObject("allowBookmarksCheckBox.ShowHelp"))));
            this.allowBookmarksCheckBox.UseVisualStyleBackColor = true;
            this.allowBookmarksCheckBox.CheckedChanged += new System.EventHandler(this.AllowBookmarksCheckBoxCheckedChanged);
            // 
            // bookmarkPermissionsComboBox
            // 
            resources.ApplyResources(this.bookmarkPermissionsComboBox, "bookmarkPermissionsComboBox");
            this.bookmarkPermissionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.bookmarkPermissionsComboBox.Items.AddRange(new object[] {
            resources.GetString("bookmarkPermissionsComboBox.Items"),
            resources.GetString("bookmarkPermissionsComboBox.Items1"),
            resources.GetString("bookmarkPermissionsComboBox.Items2"),
            resources.GetString("bookmarkPermissionsComboBox.Items3")});
            this.bookmarkPermissionsComboBox.Name = "bookmarkPermissionsComboBox";
            this.helpProvider.SetShowHelp(this.bookmarkPermissionsComboBox, ((bool)(resources.GetObject("bookmarkPermissionsComboBox.ShowHelp"))));
            // 
            // allowResumeCheckBox
            // 
            resources.ApplyResources(this.allowResumeCheckBox, "allowResumeCheckBox");
            this.allowResumeCheckBox.Name = "allowResumeCheckBox";
            this.helpProvider.SetShowHelp(this.allowResumeCheckBox, ((bool)(resources.GetObject("allowResumeCheckBox.ShowHelp"))));
            this.allowResumeCheckBox.UseVisualStyleBackColor = true;
            // 
            // previewModeComboBox
            // 
            this.previewModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.previewModeComboBox.FormattingEnabled = true;
            this.previewModeComboBox.Items.AddRange(new object[] {
            resources.GetString("previewModeComboBox.Items"),
            resources.GetString("previewModeComboBox.Items1"),
            resources.GetString("previewModeComboBox.Items2")});
            resources.ApplyResources(this.previewModeComboBox, "previewModeComboBox");
            this.previewModeComboBox.Name = "previewModeComboBox";
            this.helpProvider.SetShowHelp(this.previewModeComboBox, ((bool)(resources.GetObject("previewModeComboBox.ShowHelp"))));
            this.previewModeComboBox.SelectedIndexChanged += new System.EventHandler(this.PreviewModeComboBox_SelectedIndexChanged);
            // 
            // entryPropertiesControl1
            // 
            resources.ApplyResources(this.entryPropertiesControl1, "entryPropertiesControl1");
            this.entryPropertiesControl1.Name = "entryPropertiesControl1";
            this.helpProvider.SetShowHelp(this.entryPropertiesControl1, ((bool)(resources.GetObject("entryPropertiesControl1.ShowHelp"))));
            this.entryPropertiesControl1.TextFieldChanged += new System.EventHandler<System.EventArgs>(this.EntryPropertiesControl1_TextFieldChanged);
            // 
            // currentPreviewImageLabel
            // 
            resources.ApplyResources(this.currentPreviewImageLabel, "currentPreviewImageLabel");
            this.currentPreviewImageLabel.Name = "currentPreviewImageLabel";
            this.helpProvider.SetShowHelp(this.currentPreviewImageLabel, ((bool)(resources.GetObject("currentPreviewImageLabel.ShowHelp"))));
            // 
            // previewImageStatusLabel
            // 
            resources.ApplyResources(this.previewImageStatusLabel, "previewImageStatusLabel");
            this.previewImageStatusLabel.Name = "previewImageStatusLabel";
            this.helpProvider.SetShowHelp(this.previewImageStatusLabel, ((bool)(resources.GetObject("previewImageStatusLabel.ShowHelp"))));
            // 
            // isGeocodingTableEnabledCheckBox
            // 
            resources.ApplyResources(this.isGeocodingTableEnabledCheckBox, "isGeocodingTableEnabledCheckBox");
            this.isGeocodingTableEnabledCheckBox.Name = "isGeocodingTableEnabledCheckBox";
            this.helpProvider.SetShowHelp(this.isGeocodingTableEnabledCheckBox, ((bool)(resources.GetObject("isGeocodingTableEnabledCheckBox.ShowHelp"))));
            this.isGeocodingTableEnabledCheckBox.UseVisualStyleBackColor = true;
            // 
            // geocodingHierarchyNameLabel
            // 
            resources.ApplyResources(this.geocodingHierarchyNameLabel, "geocodingHierarchyNameLabel");
            this.geocodingHierarchyNameLabel.Name = "geocodingHierarchyNameLabel";
            this.helpProvider.SetShowHelp(this.geocodingHierarchyNameLabel, ((bool)(resources.GetObject("geocodingHierarchyNameLabel.ShowHelp"))));
            // 
            // geocodingHierarchyAutoloadCheckBox
            // 
            resources.ApplyResources(this.geocodingHierarchyAutoloadCheckBox, "geocodingHierarchyAutoloadCheckBox");
            this.geocodingHierarchyAutoloadCheckBox.Name = "geocodingHierarchyAutoloadCheckBox";
            this.helpProvider.SetShowHelp(this.geocodingHierarchyAutoloadCheckBox, ((bool)(resources.GetObject("geocodingHierarchyAutoloadCheckBox.ShowHelp"))));
            this.geocodingHierarchyAutoloadCheckBox.UseVisualStyleBackColor = true;
            // 
            // geocodingTableColumnsLabel
            // 
            resources.ApplyResources(this.geocodingTableColumnsLabel, "geocodingTableColumnsLabel");
            this.geocodingTableColumnsLabel.Name = "geocodingTableColumnsLabel";
            this.helpProvider.SetShowHelp(this.geocodingTableColumnsLabel, ((bool)(resources.GetObject("geocodingTableColumnsLabel.ShowHelp"))));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // geocodingHierarchyVersionTextBox
            // 
            resources.ApplyResources(this.geocodingHierarchyVersionTextBox, "geocodingHierarchyVersionTextBox");
            this.geocodingHierarchyVersionTextBox.Name = "geocodingHierarchyVersionTextBox";
            this.helpProvider.SetShowHelp(this.geocodingHierarchyVersionTextBox, ((bool)(resources.GetObject("geocodingHierarchyVersionTextBox.ShowHelp"))));
            // 
            // allowCommentsCheckBox
            // 
            resources.ApplyResources(this.allowCommentsCheckBox, "allowCommentsCheckBox");
            this.allowCommentsCheckBox.Name = "allowCommentsCheckBox";
            this.helpProvider.SetShowHelp(this.allowCommentsCheckBox, ((bool)(resources.GetObject("allowCommentsCheckBox.ShowHelp"))));
            this.allowCommentsCheckBox.UseVisualStyleBackColor = true;
            // 
            // propertiesTabControl
            // 
            resources.ApplyResources(this.propertiesTabControl, "propertiesTabControl");
            this.propertiesTabControl.Controls.Add(this.generalTabPage);
            this.propertiesTabControl.Controls.Add(this.documentTabPage);
            this.propertiesTabControl.Controls.Add(this.geocodingTabPage);
            this.propertiesTabControl.Controls.Add(this.propertiesTabPage);
            this.propertiesTabControl.Name = "propertiesTabControl";
            this.propertiesTabControl.SelectedIndex = 0;
            this.propertiesTabControl.SelectedIndexChanged += new System.EventHandler(this.PropertiesTabControl_SelectedIndexChanged);
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.entryPropertiesControl1);
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // documentTabPage
            // 
            this.documentTabPage.Controls.Add(this.allowCommentsCheckBox);
            this.documentTabPage.Controls.Add(this.previewImageStatusLabel);
            this.documentTabPage.Controls.Add(this.currentPreviewImageLabel);
            this.documentTabPage.Controls.Add(this.previewModeComboBox);
            this.documentTabPage.Controls.Add(this.previewBrowseButton);
            this.documentTabPage.Controls.Add(this.previewPictureBox);
            this.documentTabPage.Controls.Add(this.previewLabel);
            this.documentTabPage.Controls.Add(this.allowBookmarksCheckBox);
            this.documentTabPage.Controls.Add(this.bookmarkPermissionsComboBox);
            this.documentTabPage.Controls.Add(this.allowResumeCheckBox);
            resources.ApplyResources(this.documentTabPage, "documentTabPage");
            this.documentTabPage.Name = "documentTabPage";
            this.documentTabPage.UseVisualStyleBackColor = true;
            // 
            // geocodingTabPage
            // 
            this.geocodingTabPage.Controls.Add(this.geocodingHierarchyVersionTextBox);
            this.geocodingTabPage.Controls.Add(this.label1);
            this.geocodingTabPage.Controls.Add(this.geocodingTableColumnsLabel);
            this.geocodingTabPage.Controls.Add(this.geocodingTableColumnsTextBox);
            this.geocodingTabPage.Controls.Add(this.geocodingHierarchyAutoloadCheckBox);
            this.geocodingTabPage.Controls.Add(this.geocodingHierarchyNameTextBox);
            this.geocodingTabPage.Controls.Add(this.geocodingHierarchyNameLabel);
            this.geocodingTabPage.Controls.Add(this.geocodingHierarchyPriorityLabel);
            this.geocodingTabPage.Controls.Add(this.geocodingHierarchyPriorityNumericUpDown);
            this.geocodingTabPage.Controls.Add(this.isGeocodingTableEnabledCheckBox);
            resources.ApplyResources(this.geocodingTabPage, "geocodingTabPage");
            this.geocodingTabPage.Name = "geocodingTabPage";
            this.geocodingTabPage.UseVisualStyleBackColor = true;
            // 
            // geocodingTableColumnsTextBox
            // 
            this.geocodingTableColumnsTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.geocodingTableColumnsTextBox, "geocodingTableColumnsTextBox");
            this.geocodingTableColumnsTextBox.Name = "geocodingTableColumnsTextBox";
            // 
            // geocodingHierarchyNameTextBox
            // 
            resources.ApplyResources(this.geocodingHierarchyNameTextBox, "geocodingHierarchyNameTextBox");
            this.geocodingHierarchyNameTextBox.Name = "geocodingHierarchyNameTextBox";
            // 
            // geocodingHierarchyPriorityLabel
            // 
            resources.ApplyResources(this.geocodingHierarchyPriorityLabel, "geocodingHierarchyPriorityLabel");
            this.geocodingHierarchyPriorityLabel.Name = "geocodingHierarchyPriorityLabel";
            // 
            // geocodingHierarchyPriorityNumericUpDown
            // 
            resources.ApplyResources(this.geocodingHierarchyPriorityNumericUpDown, "geocodingHierarchyPriorityNumericUpDown");
            this.geocodingHierarchyPriorityNumericUpDown.Name = "geocodingHierarchyPriorityNumericUpDown";
            // 
            // propertiesTabPage
            // 
            this.propertiesTabPage.Controls.Add(this.propertiesListView);
            resources.ApplyResources(this.propertiesTabPage, "propertiesTabPage");
            this.propertiesTabPage.Name = "propertiesTabPage";
            this.propertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // propertiesListView
            // 
            resources.ApplyResources(this.propertiesListView, "propertiesListView");
            this.propertiesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.keyColumn,
            valueColumn});
            this.propertiesListView.FullRowSelect = true;
            this.propertiesListView.Name = "propertiesListView";
            this.propertiesListView.UseCompatibleStateImageBehavior = false;
            this.propertiesListView.View = System.Windows.Forms.View.Details;
            this.propertiesListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PropertiesListView_KeyDown);
            // 
            // keyColumn
            // 
            resources.ApplyResources(this.keyColumn, "keyColumn");
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // EditLibraryPropertiesDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.propertiesTabControl);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditLibraryPropertiesDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).EndInit();
            this.propertiesTabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.documentTabPage.ResumeLayout(false);
            this.documentTabPage.PerformLayout();
            this.geocodingTabPage.ResumeLayout(false);
            this.geocodingTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.geocodingHierarchyPriorityNumericUpDown)).EndInit();
            this.propertiesTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.TabControl propertiesTabControl;
		private System.Windows.Forms.TabPage documentTabPage;
		private System.Windows.Forms.Button previewBrowseButton;
		private System.Windows.Forms.PictureBox previewPictureBox;
		private System.Windows.Forms.Label previewLabel;
		private System.Windows.Forms.CheckBox allowBookmarksCheckBox;
		private System.Windows.Forms.ComboBox bookmarkPermissionsComboBox;
		private System.Windows.Forms.CheckBox allowResumeCheckBox;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.Label currentPreviewImageLabel;
		private System.Windows.Forms.ComboBox previewModeComboBox;
		private EntryPropertiesControl entryPropertiesControl1;
		private System.Windows.Forms.Label previewImageStatusLabel;
		private System.Windows.Forms.TabPage geocodingTabPage;
		private System.Windows.Forms.CheckBox isGeocodingTableEnabledCheckBox;
		private System.Windows.Forms.TextBox geocodingHierarchyNameTextBox;
		private System.Windows.Forms.Label geocodingHierarchyNameLabel;
		private System.Windows.Forms.Label geocodingHierarchyPriorityLabel;
		private System.Windows.Forms.NumericUpDown geocodingHierarchyPriorityNumericUpDown;
		private System.Windows.Forms.CheckBox geocodingHierarchyAutoloadCheckBox;
		private System.Windows.Forms.Label geocodingTableColumnsLabel;
		private MultilineTextbox geocodingTableColumnsTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox geocodingHierarchyVersionTextBox;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.TabPage propertiesTabPage;
		private System.Windows.Forms.ListView propertiesListView;
		private System.Windows.Forms.ColumnHeader keyColumn;
        private System.Windows.Forms.CheckBox allowCommentsCheckBox;
    }
}
