/*
 * Edits an ImportLibraryTask: a file name, a library folder, a permissions flag, an
 * ignore-empty-folders flag and which kind of items to import. UpdateControlsCore copies the task
 * into the controls, and each control's change handler writes its one value back through
 * SaveChangesAndNotify. The task keeps the item kind as a string, and a pair of methods maps it to
 * and from a combo box index. That mapping must stay in step with the five resource entries added
 * to the combo box. Browsing the library folder needs the application to be online.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Views
{
    [DoNotUseOutsideAssembly]
    internal class ImportLibraryControl : BaseTasksControl
    {
        private ImportLibraryTask model;

        private IContainer components;
        private TextBox libraryFolderTextBox;
        private Label libraryFolderLabel;
        private ComboBox itemTypeComboBox;
        private Label exportItemsLabel;
        private CheckBox permissionsCheckBox;
        private TextBox fileNameTextBox;
        private Label fileNameLabel;
        private CheckBox ignoreEmptyDirsCheckBox;
        private Button libraryFolderBrowseButton;
        private OpenFileDialog openImportFileDialog;
        private InformationErrorProvider errorProvider;

        public ImportLibraryControl()
        {
            InitializeComponent();
        }

        public ImportLibraryControl(ImportLibraryTask model)
            : this()
        {
            this.model = model;
        }

        protected override void UpdateControlsCore()
        {
            base.UpdateControlsCore();
            fileNameTextBox.Text = model.FileName;
            libraryFolderTextBox.Text = model.LibraryFolder;
            permissionsCheckBox.Checked = model.IncludePermissions;
            ignoreEmptyDirsCheckBox.Checked = model.IgnoreEmptyFolders;

            SetItemTypesToImport();

            // The folder picker browses the library, so the button is usable only when the
            // application reports online; typing a folder path stays possible either way.
            var isOnline = CommonView.IsOnline(this.EditingContext.Application);
            libraryFolderBrowseButton.Enabled = isOnline;

            // Runs last so it checks the file name just loaded from the task.
            IndicateFileNameState();
        }

        /// <summary>
        /// Indexes 0 to 3 map to their own strings; any other index, including 4 and the -1 of an
        /// empty selection, yields colorschemes.
        /// </summary>
        private string GetItemTypesToImport()
        {
            if (itemTypeComboBox.SelectedIndex == 0)
                return "all";
            if (itemTypeComboBox.SelectedIndex == 1)
                return "analysisfiles";
            if (itemTypeComboBox.SelectedIndex == 2)
                return "im";
            if (itemTypeComboBox.SelectedIndex == 3)
                return "datafunctions";
            return "colorschemes";
        }
		
        private void SetItemTypesToImport()
        {
            switch (model.TypeOfItems)
            {
                case "all":
                    itemTypeComboBox.SelectedIndex = 0;
                    break;
                case "analysisfiles":
                    itemTypeComboBox.SelectedIndex = 1;
                    break;
                case "im":
                    itemTypeComboBox.SelectedIndex = 2;
                    break;
                case "datafunctions":
                    itemTypeComboBox.SelectedIndex = 3;
                    break;
                case "colorschemes":
                    itemTypeComboBox.SelectedIndex = 4;
                    break;
                // An unknown or null value selects the first entry and rewrites the task's value
                // to all directly, not through SaveChangesAndNotify. The SelectedIndex assignment
                // itself still raises SelectedIndexChanged when the index differs.
                default:
                    itemTypeComboBox.SelectedIndex = 0;
                    model.TypeOfItems = "all";
                    break;
            }
        }

        /// <summary>
        /// Sets the missing-file-name message only when no error is shown yet, and clears it with
        /// an empty string only when one is, so repeated calls with the same text leave the
        /// provider untouched. Example: text "" shows MissingImportFileName; typing "a" clears it.
        /// </summary>
        private void IndicateFileNameState()
        {
            if (string.IsNullOrEmpty(fileNameTextBox.Text))
            {
                if (String.IsNullOrEmpty(errorProvider.GetError(this.fileNameLabel)))
                    errorProvider.SetError(this.fileNameLabel, Resources.MissingImportFileName);
            }
            else
            {
                if (!String.IsNullOrEmpty(errorProvider.GetError(this.fileNameLabel)))
                    errorProvider.SetError(this.fileNameLabel, String.Empty);
            }
        }

        private void FileNameTextBoxTextChanged(object sender, EventArgs e)
        {
            this.SaveChangesAndNotify(model, m => m.FileName = fileNameTextBox.Text);
            IndicateFileNameState();
        }

        private void LibraryPathTextBoxTextChanged(object sender, EventArgs e)
        {
            this.SaveChangesAndNotify(model, m => m.LibraryFolder = libraryFolderTextBox.Text);
        }

        private void PermissionsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.SaveChangesAndNotify(model, m => m.IncludePermissions = permissionsCheckBox.Checked);
        }

        private void IgnoreEmptyDirCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.SaveChangesAndNotify(model, m => m.IgnoreEmptyFolders = ignoreEmptyDirsCheckBox.Checked);
        }

        private void ItemTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            this.SaveChangesAndNotify(model, m => m.TypeOfItems = GetItemTypesToImport());
        }

        private void LibraryFolderBrowseButtonClick(object sender, EventArgs e)
        {
            var initialFolderPath = this.libraryFolderTextBox.Text;
            // The current text is resolved to a library folder item, which is passed to the picker
            // as its starting folder.
            var initialFolder = Common.GetLibraryItemFromPath(EditingContext.Application, initialFolderPath, LibraryItemType.Folder);
            var libraryItem = CommonView.BrowseForLibraryItem(this, LibraryItemType.Folder, initialFolder, EditingContext.Application);
            // A null result leaves the text as it was. Otherwise the trimmed path is assigned, and
            // the resulting TextChanged saves it to the task.
            if (libraryItem != null)
                libraryFolderTextBox.Text = libraryItem.Path.Trim();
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
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(ImportLibraryControl));
            this.libraryFolderTextBox = new TextBox();
            this.libraryFolderLabel = new Label();
            this.itemTypeComboBox = new ComboBox();
            this.exportItemsLabel = new Label();
            this.permissionsCheckBox = new CheckBox();
            this.fileNameTextBox = new TextBox();
            this.fileNameLabel = new Label();
            this.ignoreEmptyDirsCheckBox = new CheckBox();
            this.libraryFolderBrowseButton = new Button();
            this.openImportFileDialog = new OpenFileDialog();
            this.errorProvider = new InformationErrorProvider(this.components);
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // libraryFolderTextBox
            // 
            resources.ApplyResources(this.libraryFolderTextBox, "libraryFolderTextBox");
            this.libraryFolderTextBox.Name = "libraryFolderTextBox";
            this.libraryFolderTextBox.TextChanged += new EventHandler(this.LibraryPathTextBoxTextChanged);
            // 
            // libraryFolderLabel
            // 
            resources.ApplyResources(this.libraryFolderLabel, "libraryFolderLabel");
            this.libraryFolderLabel.Name = "libraryFolderLabel";
            // 
            // itemTypeComboBox
            // 
            resources.ApplyResources(this.itemTypeComboBox, "itemTypeComboBox");
            this.itemTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.itemTypeComboBox.FormattingEnabled = true;
            this.itemTypeComboBox.Items.AddRange(new object[]
            {
                resources.GetString("itemTypeComboBox.Items"),
                resources.GetString("itemTypeComboBox.Items1"),
                resources.GetString("itemTypeComboBox.Items2"),
                resources.GetString("itemTypeComboBox.Items3"),
                resources.GetString("itemTypeComboBox.Items4")
            });
            this.itemTypeComboBox.Name = "itemTypeComboBox";
            this.itemTypeComboBox.SelectedIndexChanged += new EventHandler(this.ItemTypeComboBoxSelectedIndexChanged);
            // 
            // exportItemsLabel
            // 
            resources.ApplyResources(this.exportItemsLabel, "exportItemsLabel");
            this.exportItemsLabel.Name = "exportItemsLabel";
            // 
            // permissionsCheckBox
            // 
            resources.ApplyResources(this.permissionsCheckBox, "permissionsCheckBox");
            this.permissionsCheckBox.Name = "permissionsCheckBox";
            this.permissionsCheckBox.UseVisualStyleBackColor = true;
            this.permissionsCheckBox.CheckedChanged += new EventHandler(this.PermissionsCheckBoxCheckedChanged);
            // 
            // fileNameTextBox
            // 
            resources.ApplyResources(this.fileNameTextBox, "fileNameTextBox");
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.TextChanged += new EventHandler(this.FileNameTextBoxTextChanged);
            // 
            // fileNameLabel
            // 
            resources.ApplyResources(this.fileNameLabel, "fileNameLabel");
            this.fileNameLabel.Name = "fileNameLabel";
            // 
            // ignoreEmptyDirsCheckBox
            // 
            resources.ApplyResources(this.ignoreEmptyDirsCheckBox, "ignoreEmptyDirsCheckBox");
            this.ignoreEmptyDirsCheckBox.Name = "ignoreEmptyDirsCheckBox";
            this.ignoreEmptyDirsCheckBox.UseVisualStyleBackColor = true;
            this.ignoreEmptyDirsCheckBox.CheckedChanged += new EventHandler(this.IgnoreEmptyDirCheckBoxCheckedChanged);
            // 
            // libraryFolderBrowseButton
            // 
            resources.ApplyResources(this.libraryFolderBrowseButton, "libraryFolderBrowseButton");
            this.libraryFolderBrowseButton.Name = "libraryFolderBrowseButton";
            this.libraryFolderBrowseButton.UseVisualStyleBackColor = true;
            this.libraryFolderBrowseButton.Click += new EventHandler(this.LibraryFolderBrowseButtonClick);
            // 
            // openImportFileDialog
            // 
            resources.ApplyResources(this.openImportFileDialog, "openImportFileDialog");
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // ImportLibraryControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.libraryFolderBrowseButton);
            this.Controls.Add(this.ignoreEmptyDirsCheckBox);
            this.Controls.Add(this.libraryFolderTextBox);
            this.Controls.Add(this.libraryFolderLabel);
            this.Controls.Add(this.itemTypeComboBox);
            this.Controls.Add(this.exportItemsLabel);
            this.Controls.Add(this.permissionsCheckBox);
            this.Controls.Add(this.fileNameTextBox);
            this.Controls.Add(this.fileNameLabel);
            this.Name = "ImportLibraryControl";
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
