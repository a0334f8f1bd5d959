/*
 * Asks for the name and value of a property on a column or an information link, either a new
 * property or an existing one being edited. The constructor copies the existing names into a set
 * that ignores case. It fills the boxes when editing, picks the title and help keyword by element
 * type, and attaches the OK handler. On OK, ValidatePropertyName checks the name against the
 * default column property registry, the custom name rules and the existing names. A failure shows
 * a message and keeps the dialog open. Only the name is checked; the value is returned as typed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Any element type other than Column or InformationLink makes the constructor throw.
    /// </summary>
    class ElementPropertyDialog : Form
    {
        /// <summary>
        /// These names are refused even when the registry lists them as user-editable string
        /// properties.
        /// </summary>
        private static IList<string> defaultProperties = new[] { "DataType", "ExternalId", "ExternalName", "Description", "Origin" };
        /// <summary>
        /// Name of the property being edited, or null when adding. OK compares it with the name box
        /// to decide whether to validate.
        /// </summary>
        string propertyForEdit;
        /// <summary>
        /// When editing, this usually holds the edited name too, so renaming "foo" to "Foo" is
        /// validated and then refused as a duplicate.
        /// </summary>
        ICollection<string> existingProperties;

        IContainer components;
        Button cancelButton;
        Button okButton;
        Button helpButton;
        ErrorProvider errorProvider;
        TextBox propertyValueTextBox;
        Label label2;
        TextBox propertyNameTextBox;
        Label label1;
        DxpHelpProvider helpProvider;

        /// <summary>
        /// Only the public constructors call this, to build the controls first.
        /// </summary>
        ElementPropertyDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add mode: with a null name and value, both boxes start as InitializeComponent left them.
        /// </summary>
        public ElementPropertyDialog(ElementType elementType, ICollection<string> existingProperties)
            : this(elementType, existingProperties, null, null)
        {
        }

        public ElementPropertyDialog(ElementType elementType, ICollection<string> existingProperties, string columnPropertyName, string columnPropertyValue)
            : this()
        {
            // The set ignores case, so "Foo" and "foo" count as the same existing property.
            this.existingProperties = new Set<string>(StringComparer.OrdinalIgnoreCase);
            ((Set<string>)this.existingProperties).AddRange(existingProperties);

            // A default title; it is overwritten below for both supported element types.
            Text = Resources.ColumnPropertyEditDialog_EditTitle;
            propertyForEdit = columnPropertyName;
            // A null name means a property is being added. A given name means it is being edited,
            // and both boxes start with its name and value.
            if (columnPropertyName != null)
            {
                propertyNameTextBox.Text = columnPropertyName;
                propertyValueTextBox.Text = columnPropertyValue;
            }
            if (elementType == ElementType.Column)
            {
                if (propertyForEdit != null)
                {
                    Text = Resources.ColumnPropertyEditDialog_EditTitle;
                } else
                {
                    Text = Resources.ColumnPropertyEditDialog_AddTitle;
                }
                // Replaces the help keyword that InitializeComponent read from resources.
                helpProvider.SetHelpKeyword(this, "401006");
            }
            else if (elementType == ElementType.InformationLink)
            {
                if (propertyForEdit != null)
                {
                    Text = Resources.InformationLinkPropertyEditDialog_EditTitle;
                }
                else
                {
                    Text = Resources.InformationLinkPropertyEditDialog_AddTitle;
                }
                helpProvider.SetHelpKeyword(this, "401015");
            }
            else
            {
                // Only columns and information links can carry properties.
                throw ExceptionHelper.Argument("Properties not supported for element of type: '{0}'.", elementType);
            }
            // Attached after InitializeComponent, so validation runs before the dialog closes with
            // OK.
            okButton.Click += okButton_Click;
        }

        public string ColumnPropertyName
        {
            get
            {
                // The text is returned as typed, without trimming, and it is the same text that
                // was validated.
                return propertyNameTextBox.Text;
            }
        }
        public string ColumnPropertyValue
        {
            get
            {
                return propertyValueTextBox.Text;
            }
        }

        void okButton_Click(object sender, EventArgs e)
        {
            // A name left unchanged while editing skips validation, so changing only the value is
            // not refused as a duplicate. The comparison is case-sensitive, so a rename that
            // changes only case is still validated.
            if (ColumnPropertyName == propertyForEdit || ValidatePropertyName(ColumnPropertyName))
            {
                DialogResult = DialogResult.OK;
                // Setting DialogResult alone would close a modal dialog; Close also ends it when
                // the form is shown modeless.
                Close();
            }
            else
            {
                propertyNameTextBox.Focus();
                // The button's DialogResult of OK reaches the form before Click runs. Setting None
                // keeps the dialog open for correction.
                DialogResult = DialogResult.None;       
            }
        }

        void helpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        void ShowMessage(string message)
        {
            // Shown with no icon, and owned by this dialog.
            MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, message);
        }

        /// <summary>
        /// Shows one message and returns false at the first rule that fails. Registered names are
        /// looked up ignoring case.
        /// </summary>
        bool ValidatePropertyName(string propertyName)
        {
			// Rebuilt from the registry on each OK press that reaches validation.
			Dictionary<string, DataProperty> defaultColumnProperties = new Dictionary<string, DataProperty>(StringComparer.OrdinalIgnoreCase);
			
            foreach (DataProperty defaultColumnProperty in DataPropertyRegistry.ListDefaultColumnProperties())
            {
                // Registry names must differ ignoring case, or Add throws.
                defaultColumnProperties.Add(defaultColumnProperty.Name, defaultColumnProperty);
            }

            DataProperty definedDataProperty;
            if (defaultColumnProperties.TryGetValue(propertyName, out definedDataProperty))
            {
                // A registered name fails if it is not user-editable, is not a string or is one of
                // defaultProperties. For example, "description" is refused because it matches
                // "Description" when case is ignored.
                if (!definedDataProperty.IsUserEditable || definedDataProperty.ValueType != typeof(string) || defaultProperties.Contains(propertyName, StringComparer.OrdinalIgnoreCase))
                {
                    ShowMessage(Localization.Format(Resources.ColumnPropertyEditDialog_ErrorMessage2, propertyName));
                    return false;
                }
            }
            else
            {
                // A name not in the registry must pass the custom property name rules. The
                // exception's user message is shown.
                try
                {
                    NameString.ValidateCustomPropertyName(propertyName);
                }
                catch (NameArgumentException e)
                {
                    ShowMessage(ExceptionHelper.GetUserMessageOrMessage(e));
                    return false;
                }
            }
            // Registered and custom names alike must not be among the existing properties.
            if (existingProperties.Contains(propertyName))
            {
                // This runs only after the name has passed the registry or custom-name checks.
                ShowMessage(Resources.ColumnPropertyEditDialog_ErrorMessage3);
                return false;
            }
            return true;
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
        /// Builds the controls, taking their text, layout and ShowHelp flags from the form's
        /// resources. The fixed border and hidden maximize and minimize boxes keep the dialog at
        /// its designed size.
        /// </summary>
        void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ElementPropertyDialog));
            cancelButton = new Button();
            okButton = new Button();
            helpButton = new Button();
            helpProvider = new DxpHelpProvider();
            propertyValueTextBox = new TextBox();
            label2 = new Label();
            propertyNameTextBox = new TextBox();
            label1 = new Label();
            errorProvider = new ErrorProvider(components);
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // cancelButton
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            // okButton
            resources.ApplyResources(okButton, "okButton");
            okButton.DialogResult = DialogResult.OK;
            okButton.Name = "okButton";
            okButton.UseVisualStyleBackColor = true;
            // helpButton
            resources.ApplyResources(helpButton, "helpButton");
            helpButton.Name = "helpButton";
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += helpButton_Click;
            // helpProvider
            resources.ApplyResources(helpProvider, "helpProvider");
            // propertyValueTextBox
            resources.ApplyResources(propertyValueTextBox, "propertyValueTextBox");
            propertyValueTextBox.Name = "propertyValueTextBox";
            helpProvider.SetShowHelp(propertyValueTextBox, (bool)resources.GetObject("propertyValueTextBox.ShowHelp"));
            // label2
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            helpProvider.SetShowHelp(label2, (bool)resources.GetObject("label2.ShowHelp"));
            // propertyNameTextBox
            resources.ApplyResources(propertyNameTextBox, "propertyNameTextBox");
            propertyNameTextBox.Name = "propertyNameTextBox";
            helpProvider.SetShowHelp(propertyNameTextBox, (bool)resources.GetObject("propertyNameTextBox.ShowHelp"));
            // label1
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            helpProvider.SetShowHelp(label1, (bool)resources.GetObject("label1.ShowHelp"));
            // errorProvider
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // ElementPropertyDialog
            AcceptButton = okButton;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            Controls.Add(propertyValueTextBox);
            Controls.Add(label2);
            Controls.Add(propertyNameTextBox);
            Controls.Add(label1);
            Controls.Add(helpButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ElementPropertyDialog";
            helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            ShowIcon = false;
            ShowInTaskbar = false;
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
