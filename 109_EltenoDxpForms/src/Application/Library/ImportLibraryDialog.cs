/*
 * Collects the options for importing into the library: a source path, which item types to import,
 * how to handle name conflicts, and two flags. The path box is read-only and is filled only by the
 * browse sub-dialog, which is built with the same library manager. OK stays disabled until that
 * path is non-blank. Callers read the choices through the public properties after the dialog
 * closes. ItemImportTypes turns the combo box position into a LibraryImportType.
 * ConflictResolvingMethod maps the three radio buttons, grouped in one panel so only one can be
 * checked, to and from a conflict resolution value.
 */
using Elteno.Dxp.Forms;
using Elteno.Dxp.Framework.Library;
using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Application.Library
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class ImportLibraryDialog : Form
    {
        /// <summary>
        /// The order of these members does not match the combo box items. ItemImportTypes does the
        /// mapping, so keep the two in step when adding an item type.
        /// </summary>
        public enum LibraryImportType
        {
            All,
            InformationModel,
            DataAccess,
            AnalysisFiles,
            DataFiles,
            DataFunctions,
            ColorSchemes,
            Mods,
            AutomationJob,
        }
        /// <summary>
        /// Passed to the file selection dialog. It is null when the parameterless constructor is
        /// used.
        /// </summary>
        private readonly InternalLibraryManager libraryManager;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox fileNameTextBox;
        private Button browseButton;
        private CheckBox includePermissionsCheckBox;
        private Label label2;
        private RadioButton renameRadioButton;
        private RadioButton replaceRadioButton;
        private Panel panel1;
        private RadioButton mergeRadioButton;
        private Button cancelButton;
        private Button OKbutton;
        private Button helpButton;
        private DxpHelpProvider helpProvider;
        private ComboBox itemTypeComboBox;
        private Label label3;
        private CheckBox pruneEmptyDirectoriesCheckBox;

        public ImportLibraryDialog()
        {
            InitializeComponent();
            // Defaults: rename on conflict, permissions included, all item types, OK disabled
            // until a path is chosen.
            this.renameRadioButton.Checked = true;
            this.OKbutton.Enabled = false;
            this.includePermissionsCheckBox.Checked = true;
            this.itemTypeComboBox.SelectedIndex = 0;
        }
        public ImportLibraryDialog(InternalLibraryManager libraryManager)
            : this()
        {
            this.libraryManager = libraryManager;
        }
        public bool IncludePermissons
        {
            get
            {
                return this.includePermissionsCheckBox.Checked;
            }
            set
            {
                this.includePermissionsCheckBox.Checked = value;
            }
        }
        /// <summary>
        /// Read-only; the flag can only be set by the user.
        /// </summary>
        public bool PruneEmptyDirectories
        {
            get { return pruneEmptyDirectoriesCheckBox.Checked; }
        }
        /// <summary>
        /// Maps combo box positions 0 to 8, whose items come from resources in the same order, to
        /// enum values. For example, index 1 gives AnalysisFiles and index 2 gives
        /// InformationModel. Index 0 and any other index, including -1 with nothing selected, give
        /// All.
        /// </summary>
        public LibraryImportType ItemImportTypes
        {
            get
            {
                switch (this.itemTypeComboBox.SelectedIndex)
                {
                    default:
                        return LibraryImportType.All;
                    case 1:
                        return LibraryImportType.AnalysisFiles;
                    case 2:
                        return LibraryImportType.InformationModel;
                    case 3:
                        return LibraryImportType.DataAccess;
                    case 4:
                        return LibraryImportType.DataFunctions;
                    case 5:
                        return LibraryImportType.DataFiles;
                    case 6:
                        return LibraryImportType.ColorSchemes;
                    case 7:
                        return LibraryImportType.Mods;
                    case 8:
                        return LibraryImportType.AutomationJob;
                }
            }
        }
        public LibraryImportExportManager.ConflictResolution ConflictResolvingMethod
        {
            // Rename is tested first, then merge, and anything else counts as Replace.
            get
            {
                if (this.renameRadioButton.Checked)
                {
                    return LibraryImportExportManager.ConflictResolution.Rename;
                }
                if (this.mergeRadioButton.Checked)
                {
                    return LibraryImportExportManager.ConflictResolution.Merge;
                }
                return LibraryImportExportManager.ConflictResolution.Replace;
            }
            // A value other than the three handled here leaves the current radio selection
            // unchanged.
            set
            {
                switch (value)
                {
                    case LibraryImportExportManager.ConflictResolution.Replace:
                        this.replaceRadioButton.Checked = true;
                        return;
                    default:
                        return;
                    case LibraryImportExportManager.ConflictResolution.Rename:
                        this.renameRadioButton.Checked = true;
                        return;
                    case LibraryImportExportManager.ConflictResolution.Merge:
                        this.mergeRadioButton.Checked = true;
                        return;
                }
            }
        }
        public string FileName
        {
            get { return this.fileNameTextBox.Text; }
        }

        /// <summary>
        /// The button's DialogResult of OK becomes the dialog's result. Close then ends the dialog.
        /// </summary>
        private void OKbutton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void helpButton_Click(object sender, EventArgs e)
        {
            // Opens help using the namespace, navigator and keyword that InitializeComponent
            // assigns to this form from resources.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void fileNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Trimming keeps a whitespace-only path from enabling OK.
            this.OKbutton.Enabled = !string.IsNullOrEmpty(this.FileName.Trim());
        }
        private void browseButton_Click(object sender, EventArgs e)
        {
            // Owned by the main form rather than this dialog. The path box changes only when the
            // user confirms, which in turn re-runs the OK enabling check.
            SelectImportFileDialog sdlg = new SelectImportFileDialog(this.libraryManager);
            if (sdlg.ShowDialog(MainForm.Current) == DialogResult.OK)
            {
                this.fileNameTextBox.Text = sdlg.SelectedPath;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each control's ShowHelp flag, and the form's help keyword and navigator, are read from
        /// resources along with the layout.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportLibraryDialog));
            this.label1 = new Label();
            this.fileNameTextBox = new TextBox();
            this.browseButton = new Button();
            this.includePermissionsCheckBox = new CheckBox();
            this.label2 = new Label();
            this.renameRadioButton = new RadioButton();
            this.replaceRadioButton = new RadioButton();
            this.panel1 = new Panel();
            this.mergeRadioButton = new RadioButton();
            this.cancelButton = new Button();
            this.OKbutton = new Button();
            this.helpButton = new Button();
            this.itemTypeComboBox = new ComboBox();
            this.label3 = new Label();
            this.pruneEmptyDirectoriesCheckBox = new CheckBox();
            this.helpProvider = new DxpHelpProvider();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, (bool)resources.GetObject("label1.ShowHelp"));
            // 
            // fileNameTextBox
            // 
            resources.ApplyResources(this.fileNameTextBox, "fileNameTextBox");
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.ReadOnly = true;
            this.helpProvider.SetShowHelp(this.fileNameTextBox, (bool)resources.GetObject("fileNameTextBox.ShowHelp"));
            this.fileNameTextBox.TabStop = false;
            this.fileNameTextBox.TextChanged += new EventHandler(this.fileNameTextBox_TextChanged);
            // 
            // browseButton
            // 
            resources.ApplyResources(this.browseButton, "browseButton");
            this.browseButton.Name = "browseButton";
            this.helpProvider.SetShowHelp(this.browseButton, (bool)resources.GetObject("browseButton.ShowHelp"));
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new EventHandler(this.browseButton_Click);
            // 
            // includePermissionsCheckBox
            // 
            resources.ApplyResources(this.includePermissionsCheckBox, "includePermissionsCheckBox");
            this.includePermissionsCheckBox.Name = "includePermissionsCheckBox";
            this.helpProvider.SetShowHelp(this.includePermissionsCheckBox, (bool)resources.GetObject("includePermissionsCheckBox.ShowHelp"));
            this.includePermissionsCheckBox.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, (bool)resources.GetObject("label2.ShowHelp"));
            // 
            // renameRadioButton
            // 
            resources.ApplyResources(this.renameRadioButton, "renameRadioButton");
            this.renameRadioButton.Name = "renameRadioButton";
            this.helpProvider.SetShowHelp(this.renameRadioButton, (bool)resources.GetObject("renameRadioButton.ShowHelp"));
            this.renameRadioButton.TabStop = true;
            this.renameRadioButton.UseVisualStyleBackColor = true;
            // 
            // replaceRadioButton
            // 
            resources.ApplyResources(this.replaceRadioButton, "replaceRadioButton");
            this.replaceRadioButton.Name = "replaceRadioButton";
            this.helpProvider.SetShowHelp(this.replaceRadioButton, (bool)resources.GetObject("replaceRadioButton.ShowHelp"));
            this.replaceRadioButton.TabStop = true;
            this.replaceRadioButton.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.mergeRadioButton);
            this.panel1.Controls.Add(this.renameRadioButton);
            this.panel1.Controls.Add(this.replaceRadioButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.helpProvider.SetShowHelp(this.panel1, (bool)resources.GetObject("panel1.ShowHelp"));
            // 
            // mergeRadioButton
            // 
            resources.ApplyResources(this.mergeRadioButton, "mergeRadioButton");
            this.mergeRadioButton.Name = "mergeRadioButton";
            this.helpProvider.SetShowHelp(this.mergeRadioButton, (bool)resources.GetObject("mergeRadioButton.ShowHelp"));
            this.mergeRadioButton.TabStop = true;
            this.mergeRadioButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // OKbutton
            // 
            resources.ApplyResources(this.OKbutton, "OKbutton");
            this.OKbutton.DialogResult = DialogResult.OK;
            this.OKbutton.Name = "OKbutton";
            this.helpProvider.SetShowHelp(this.OKbutton, (bool)resources.GetObject("OKbutton.ShowHelp"));
            this.OKbutton.UseVisualStyleBackColor = true;
            this.OKbutton.Click += new EventHandler(this.OKbutton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.helpButton_Click);
            // 
            // itemTypeComboBox
            // 
            this.itemTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.itemTypeComboBox.FormattingEnabled = true;
            this.itemTypeComboBox.Items.AddRange(new object[] {
                resources.GetString("itemTypeComboBox.Items"),
                resources.GetString("itemTypeComboBox.Items1"),
                resources.GetString("itemTypeComboBox.Items2"),
                resources.GetString("itemTypeComboBox.Items3"),
                resources.GetString("itemTypeComboBox.Items4"),
                resources.GetString("itemTypeComboBox.Items5"),
                resources.GetString("itemTypeComboBox.Items6"),
                resources.GetString("itemTypeComboBox.Items7"),
                resources.GetString("itemTypeComboBox.Items8")});
            resources.ApplyResources(this.itemTypeComboBox, "itemTypeComboBox");
            this.itemTypeComboBox.Name = "itemTypeComboBox";
            this.helpProvider.SetShowHelp(this.itemTypeComboBox, (bool)resources.GetObject("itemTypeComboBox.ShowHelp"));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.helpProvider.SetShowHelp(this.label3, (bool)resources.GetObject("label3.ShowHelp"));
            // 
            // pruneEmptyDirectoriesCheckBox
            // 
            resources.ApplyResources(this.pruneEmptyDirectoriesCheckBox, "pruneEmptyDirectoriesCheckBox");
            this.pruneEmptyDirectoriesCheckBox.Name = "pruneEmptyDirectoriesCheckBox";
            this.helpProvider.SetShowHelp(this.pruneEmptyDirectoriesCheckBox, (bool)resources.GetObject("pruneEmptyDirectoriesCheckBox.ShowHelp"));
            this.pruneEmptyDirectoriesCheckBox.UseVisualStyleBackColor = true;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // ImportLibraryDialog
            // 
            this.AcceptButton = this.OKbutton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.pruneEmptyDirectoriesCheckBox);
            this.Controls.Add(this.itemTypeComboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.OKbutton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.includePermissionsCheckBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.fileNameTextBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportLibraryDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
