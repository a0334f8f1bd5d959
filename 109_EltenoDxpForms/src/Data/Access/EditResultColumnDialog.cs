/*
 * Lets a user rename a result column and pick its value type, writing each change straight into
 * the passed column schema. Unlike the parameter dialog, the OK button has no preset dialog
 * result, so its click handler decides whether the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// Dialog for editing a result column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class EditResultColumnDialog : Form
    {
        private readonly MutableDataColumnSchema columnSchema;
        private readonly HashSet<string> alreadyUsedNames;

        /// <summary>
        /// Design-time support for the dialog editor.
        /// </summary>
        private EditResultColumnDialog()
        {
            InitializeComponent();
            // Every value type is listed, Binary included, in the private constructor so the list
            // exists before the public constructor selects from it.
            foreach (DataValueType t in DataValueType.AllTypes)
            {
                DataTypeComboBox.Items.Add(t);
            }
        }

        /// <summary>
        /// Creates a new EditResultColumnDialog.
        /// </summary>
        /// <param name="columnSchema"></param>
        /// <param name="alreadyUsedNames"></param>
        public EditResultColumnDialog(MutableDataColumnSchema columnSchema, HashSet<string> alreadyUsedNames)
            : this()
        {
            // Assigned before the controls are set, because setting the text and type raises
            // handlers that write into columnSchema.
            this.columnSchema = columnSchema;
            this.alreadyUsedNames = alreadyUsedNames;
            NameTextBox.Text = columnSchema.Name;
            DataTypeComboBox.SelectedItem = columnSchema.ValueType;
        }

        /// <summary>
        /// In effect gettor the backing store column schema.
        /// </summary>
        public MutableDataColumnSchema ColumnSchema
        {
            get { return columnSchema; }
        }

        private void ButtonHelp_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            // Only duplicate names are rejected; on a duplicate the dialog stays open, otherwise
            // it closes with OK.
            if (alreadyUsedNames.Contains(NameTextBox.Text))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.EditResultColumnDialog_ResultColumnNameAlreadyUsed);
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Closing here leaves the edits already written into columnSchema in place.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void DataTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            columnSchema.ValueType = (DataValueType)DataTypeComboBox.SelectedItem;
            UpdateButtonState();
        }

        private void NameTextBox_TextChanged(object sender, EventArgs e)
        {
            columnSchema.Name = NameTextBox.Text;
            UpdateButtonState();
        }

        private void UpdateButtonState()
        {
            // Whitespace-only names disable OK; this runs after each name or type change.
            ButtonOk.Enabled = !string.IsNullOrWhiteSpace(NameTextBox.Text);
        }
    }
}
