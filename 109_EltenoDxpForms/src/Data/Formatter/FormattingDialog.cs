using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Formatter
{
    /// <summary>
    /// Used to display the formatting properties from a data table, 
    /// data column, or result column. Ensure to set the number format 
    /// properties, or date time format properties on the returned Formatter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FormattingDialog : Form
    {
        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Ctrl for formatting, used to format short text, date time and numbers.
        /// </summary>
        private FormattingControl formattingCtrl;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;

        /// <summary>
        /// Used only by the Designer
        /// </summary>
        private FormattingDialog()
        {
            // Every public constructor chains here, so the child controls exist before any of them
            // is touched.
            InitializeComponent();
        }

        /// <summary>
        /// Create a FormattingDialog with formatting from a result column.
        /// </summary>
        /// <param name="dataTable"> The data table. </param>
        /// <param name="resultName"> The result column name. </param>
        public FormattingDialog(IDataTable dataTable, string resultName)
            : this(dataTable, dataTable[resultName].Properties.DataType, dataTable[resultName].Properties.Formatter)
        {
        }

        /// <summary>
        /// Create a FormattingDialog with formatting from a data column.
        /// </summary>
        /// <param name="column"> The data column. </param>
        public FormattingDialog(DataColumn column)
            : this(column.Context.GetAncestor<DataTable>(), column.Properties.DataType, column.Properties.Formatter)
        {
            // Only the data column constructor turns on date-part formatting. It runs after the
            // chained constructor, so formattingCtrl already exists here. The other constructors
            // keep the control's default.
            DatePartFormattingEnabled = true;
        }

        /// <summary>
        /// Create a FormattingDialog from a data type and a formatter.
        /// </summary>
        /// <param name="dataTable">The data table for the data type and formatter</param>
        /// <param name="dataType">The data type to present the dialog for</param>
        /// <param name="formatter">The formatter to initialize the settings from</param>
        public FormattingDialog(IDataTable dataTable, DataType dataType, IDataFormatter formatter)
            : this()
        {
            // The table is registered and made current before UpdateControl loads the formatter,
            // so the settings are initialized against this table.
            formattingCtrl.DataTables.Add(dataTable);
            formattingCtrl.DataTable = dataTable;
            formattingCtrl.UpdateControl(formatter, dataType);
        }

        /// <summary>
        /// Retrieves the current formatter (may be null)
        /// </summary>
        public IDataFormatter Formatter
        {
            // Null is possible, so callers must check before applying the result after an OK
            // close.
            get { return formattingCtrl.Formatter; }
        }

        /// <summary>
        /// Enable or disable Date-time part formatting. The default value is False.
        /// </summary>
        public bool DatePartFormattingEnabled
        {
            get { return formattingCtrl.DatePartFormattingEnabled; }
            set { formattingCtrl.DatePartFormattingEnabled = value; }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // The help namespace, navigator and keyword are registered on the form itself in
            // InitializeComponent, not on the button, so lookups pass the form.
            Help.ShowHelp(this,
                helpProvider.HelpNamespace,
                helpProvider.GetHelpNavigator(this),
                helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormattingDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.formattingCtrl = new FormattingControl();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.AccessibleDescription = null;
            this.cancelButton.AccessibleName = null;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.BackgroundImage = null;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Font = null;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.AccessibleDescription = null;
            this.okButton.AccessibleName = null;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.BackgroundImage = null;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Font = null;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // helpButton
            // 
            this.helpButton.AccessibleDescription = null;
            this.helpButton.AccessibleName = null;
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.BackgroundImage = null;
            this.helpButton.Font = null;
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // formattingCtrl
            // 
            this.formattingCtrl.AccessibleDescription = null;
            this.formattingCtrl.AccessibleName = null;
            resources.ApplyResources(this.formattingCtrl, "formattingCtrl");
            this.formattingCtrl.BackgroundImage = null;
            this.formattingCtrl.Font = null;
            this.formattingCtrl.MinimumSize = new System.Drawing.Size(485, 295);
            this.formattingCtrl.Name = "formattingCtrl";
            this.formattingCtrl.ShowApplyFormattingFromColumn = true;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // FormattingDialog
            // 
            this.AcceptButton = this.okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.formattingCtrl);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, null);
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormattingDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }

}
