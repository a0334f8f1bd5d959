/*
 * Lets a user edit one data table named parameter, writing each change into the passed parameter
 * object as the controls change rather than on OK. The constructor seeds the controls from the
 * parameter, and those assignments raise the same change handlers the user would, so selecting the
 * data type also fills the external type list. With a type mapping the dialog offers the mapping's
 * value types and their external types; without one it offers the built-in types minus Binary and
 * hides the external type panel.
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
    /// Dialog for editing a data table named parameter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class EditParameterDialog : Form
    {
        /// <summary>
        /// Edited in place by the change handlers; Parameter returns this same object.
        /// </summary>
        private readonly MutableDataTableNamedParameter parameter;
        private readonly DataTypeMapping typeMapping;
        /// <summary>
        /// Names the entered name must not match, checked only when OK is clicked.
        /// </summary>
        private readonly HashSet<string> alreadyUsedNames;

        /// <summary>
        /// Design-time support for the dialog editor.
        /// </summary>
        private EditParameterDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new EditParameterDialog.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="typeMapping"></param>
        /// <param name="alreadyUsedNames"></param>
        public EditParameterDialog(MutableDataTableNamedParameter parameter, DataTypeMapping typeMapping, HashSet<string> alreadyUsedNames) : this()
        {
            // The fields are assigned before any control is set, because setting the controls
            // below raises handlers that write into parameter and read typeMapping.
            this.parameter = parameter;
            this.typeMapping = typeMapping;
            this.alreadyUsedNames = alreadyUsedNames;
            NameTextBox.Text = parameter.Name;
            if (parameter.AllowsMultipleValues)
            {
                ArrayRadioButton.Checked = true;
            }
            else
            {
                SingleValueRadioButton.Checked = true;
            }
            if (this.typeMapping == null)
            {
                DataTypeComboBox.Items.AddRange(DataValueType.AllTypes.Except(new[] { DataValueType.Binary }).Cast<object>().ToArray());

                // Hide the external data type part of the dialog
                Height -= ExternalDataTypePanel.Height;
                ExternalDataTypePanel.Visible = false;
            }
            else
            {
                DataTypeComboBox.Items.AddRange(this.typeMapping.DataValueTypes.OrderBy(dt => dt.TypeName).Cast<object>().ToArray());
                ExternalTypeComboBox.SelectedItem = parameter.ExternalType;
            }
            // Selecting the type raises DataTypeComboBoxSelectedIndexChanged, which fills the
            // external type list for this type and picks the parameter's current external type
            // when it is among them.
            DataTypeComboBox.SelectedItem = parameter.ValueType;
            UpdateButtonState();
        }

        /// <summary>
        /// In effect gettor the backing store parameter.
        /// </summary>
        public MutableDataTableNamedParameter Parameter
        {
            get { return parameter; }
        }

        private void ButtonHelpClick(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void ButtonOkClick(object sender, EventArgs e)
        {
            // OK already carries DialogResult.OK from the designer, so each failed check sets
            // DialogResult to None to keep the dialog open; the checks run duplicate name, then
            // invalid name, then reserved name, and only the first failure is reported.
            if (alreadyUsedNames.Contains(NameTextBox.Text))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.EditParameterDialog_ParameterNameAlreadyUsed);
                DialogResult = DialogResult.None;
            }
            else if (!DataTableNamedParameter.IsValidParameterName(NameTextBox.Text))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.EditParameterDialog_ParameterNameIsNotValid);
                DialogResult = DialogResult.None;
            }
            else if (DataTableNamedParameter.IsReservedParameterName(NameTextBox.Text))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.EditParameterDialog_ParameterNameReserved);
                DialogResult = DialogResult.None;
            }
        }

        private void SingleValueRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this logic; reading ArrayRadioButton gives the right value
            // whichever button raised the event.
            parameter.AllowsMultipleValues = ArrayRadioButton.Checked;
            UpdateButtonState();
        }

        private void ArrayRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            parameter.AllowsMultipleValues = ArrayRadioButton.Checked;
            UpdateButtonState();
        }

        private void DataTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            parameter.ValueType = (DataValueType)DataTypeComboBox.SelectedItem;
            UpdateButtonState();
            if (typeMapping == null)
            {
                return;
            }
            var types = typeMapping.GetExternalTypes(parameter.ValueType);
            ExternalTypeComboBox.Items.Clear();
            // With no external types a single placeholder string is listed and selected; it is not
            // an ExternalTypeInfo, so ExternalTypeComboBoxSelectedIndexChanged then sets
            // parameter.ExternalType to null.
            if (!types.Any())
            {
                ExternalTypeComboBox.Items.Add(Resources.DefaultExternalTypeName);
                ExternalTypeComboBox.SelectedIndex = 0;
            }
            else
            {
                ExternalTypeComboBox.Items.AddRange(types.Cast<object>().ToArray());
                Elteno.Dxp.Data.Access.Query.ExternalTypeInfo selectedExternalType = null;

                // Is the current external type in this set?
                if (parameter.ExternalType != null)
                {
                    // Matching is structural, not by reference, so an equivalent external type in
                    // a freshly built list is still found.
                    var externalType = types.FirstOrDefault(t => t.StructuralCompareTo(parameter.ExternalType) == 0);
                    if (externalType != null)
                    {
                        selectedExternalType = externalType;
                    }
                }

                if (selectedExternalType == null)
                {
                    // With exactly one type, or no default, the first is taken; otherwise the
                    // default. For example, with types A and B, default B and no match, B is
                    // selected.
                    selectedExternalType = types.Count() == 1 || types.DefaultExternalType == null ? types.FirstOrDefault() : types.DefaultExternalType;
                }
                ExternalTypeComboBox.SelectedItem = selectedExternalType;
            }

            // Enabled only when there is a real choice, that is two or more items.
            ExternalTypeComboBox.Enabled = ExternalTypeComboBox.Items.Count > 1;
        }

        private void ExternalTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            parameter.ExternalType = ExternalTypeComboBox.SelectedItem as Elteno.Dxp.Data.Access.Query.ExternalTypeInfo;
        }

        private void NameTextBoxTextChanged(object sender, EventArgs e)
        {
            parameter.Name = NameTextBox.Text;
            UpdateButtonState();
        }

        private void UpdateButtonState()
        {
            // Only the name gates OK here; uniqueness and validity wait for ButtonOkClick.
            ButtonOk.Enabled = !string.IsNullOrWhiteSpace(NameTextBox.Text);
        }
    }
}
