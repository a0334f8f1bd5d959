/*
 * Lets the user edit one line of text and insert document property references into it. It can also
 * save that text as a visualization's default title. The full constructor chains to the
 * parameterless one, fills the text box and sets up the property selector. It then checks whether
 * the visualization's preferences offer a default title. Inserting turns each selected property
 * into an expression string and pastes it at the caret, and text changes keep the OK and
 * set-as-default buttons up to date. Callers read the result from TitleText.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;

namespace Elteno.Dxp.Forms.Data
{
    internal sealed partial class TextWithPropertiesDialog : Form
    {
        /// <summary>
        /// Both fields are set only when a visualization is passed in. defaultTitlePreference is
        /// the same object as preference, seen through the interface, and is null when the
        /// preferences have no default title.
        /// </summary>
        private readonly Elteno.Dxp.Framework.Preferences.PreferenceBase preference;
        private readonly IHasDefaultTitlePreference defaultTitlePreference;

        public TextWithPropertiesDialog()
        {
            InitializeComponent();
            // The text box is still empty here, so OK starts disabled. When the full constructor
            // later sets the text, TextChanged fires and recomputes this.
            okButton.Enabled = !string.IsNullOrWhiteSpace(titleTextBox.Text);
            propertySelectorControl.Options.ShowColumnProperties = false;
            propertySelectorControl.Options.ShowTableProperties = false;
            // The button stays hidden until a default-title preference is found.
            // TitleTextBox_TextChanged checks this visibility to decide whether
            // defaultTitlePreference may be read.
            setAsDefaultTitleButton.Visible = false;
        }

        public TextWithPropertiesDialog(string text, string title, DocumentNode context, Visualization visualization = null) : this(text, title, null, null, context, IsUninterestingProperty, null, visualization) { }

        public TextWithPropertiesDialog(string inputText, string title, string availablePropertiesTitle, string inputDescriptor, DocumentNode context, Func<IDataProperty, bool> excludePredicate, string helpKeyword = null,
            Visualization visualization = null)
            : this()
        {
            titleTextBox.Text = inputText;
            // inputText must not be null because its Length is read. The caret goes after the
            // existing text.
            titleTextBox.SelectionStart = inputText.Length;
            Text = title;
            propertySelectorControl.Options.AllowPropertyEditing = true;
            propertySelectorControl.Options.ShowOnlyUserEditable = false;
            propertySelectorControl.Options.ExcludePredicate = excludePredicate;
            propertySelectorControl.Init(context, DataPropertyClass.Document);
            propertySelectorControl.Focus();
            propertySelectorControl.propertySelector.Focus();
            propertySelectorControl.PropertySelectDoubleClick += InsertPropertyButton_Click;
            // This sets the starting state, and PropertySelectorControl_SelectionChanged keeps it
            // current afterwards.
            insertPropertyButton.Enabled = propertySelectorControl.SelectedProperty != null;
            if (helpKeyword != null) dxpHelpProvider1.SetHelpKeyword(this, helpKeyword);
            if (availablePropertiesTitle != null) availablePropertiesLabel.Text = availablePropertiesTitle;
            if (inputDescriptor != null) titleLabel.Text = inputDescriptor;

            if (visualization != null)
            {
                preference = visualization.GetPreferences();
                defaultTitlePreference = preference as IHasDefaultTitlePreference;
                if (defaultTitlePreference != null)
                {
                    // The button becomes visible only after defaultTitlePreference is assigned, so
                    // the TextChanged handler never reads the field while it is null.
                    setAsDefaultTitleButton.Visible = true;
                    UpdateSetAsDefaultTitleButtonState();
                }
            }
            

        }

        public string TitleText { get { return titleTextBox.Text; } }

        /// <summary>
        /// Returns true for properties that should be hidden. An axis-defined implicit property is
        /// hidden when its value, cast to string, is blank or its name ends in ".Expression". Any
        /// other property is hidden when its data type is not simple or its name is exactly
        /// MaxMissingTimeParts or FiscalYearOffset; the ordinal comparison makes case matter.
        /// </summary>
        public static bool IsUninterestingProperty(IDataProperty property)
        {
            if (property is ImplicitlyDefinedDataProperty implicitProperty && implicitProperty.DefiningNode is Axis)
            {
                return string.IsNullOrWhiteSpace((string)property.Value) || property.Name.EndsWith(".Expression", StringComparison.Ordinal); 
            }
            return !property.DataType.IsSimple //Only simple properties are relevant
                   || property.Name.Equals("MaxMissingTimeParts", StringComparison.Ordinal) 
                   || property.Name.Equals("FiscalYearOffset", StringComparison.Ordinal);
        }

        private void InsertPropertyButton_Click(object sender, EventArgs e)
        {
            List<string> props = new List<string>();
            // Each selected property becomes one expression string. With two properties selected,
            // the two strings are joined by ", " and pasted as one block; with none selected,
            // nothing is pasted.
            foreach (PropertySelector.PropertyDisplayItem selected in propertySelectorControl.propertySelector.SelectedProperties)
            {
                string inputProperty = Preprocessor.CreateExpression(selected.DataProperty, selected.DataPropertyClass, string.Empty, string.Empty, "$map(\"{0}\", \",\")");
                props.Add(inputProperty);
            }
            if (props.Count > 0)
            {
                InsertText(string.Join(", ", props.ToArray()));
            }
        }

        private void UpdateSetAsDefaultTitleButtonState()
        {
            // The comparison is ordinal. With a default of "Sales", the text "Sales" disables the
            // button and "sales" enables it.
            setAsDefaultTitleButton.Enabled = !defaultTitlePreference.DefaultTitle.Equals(titleTextBox.Text, StringComparison.Ordinal);
        }

        private void InsertText(string text)
        {
            titleTextBox.Paste(text);

            //Move cursor back a bit for convenience
            int i = titleTextBox.SelectionStart;
            // Paste leaves the caret after the inserted text. The position is captured first
            // because focusing and deselecting can move the caret, and it is restored afterwards.
            titleTextBox.Focus();
            titleTextBox.DeselectAll();
            titleTextBox.SelectionStart = i;
        }

        private void PropertySelectorControl_SelectionChanged(object sender, EventArgs e)
        {
            insertPropertyButton.Enabled = propertySelectorControl.SelectedProperty != null;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, dxpHelpProvider1.HelpNamespace, dxpHelpProvider1.GetHelpNavigator(this),dxpHelpProvider1.GetHelpKeyword(this));
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void TitleTextBox_TextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = !string.IsNullOrWhiteSpace(titleTextBox.Text);
            if(setAsDefaultTitleButton.Visible)
                UpdateSetAsDefaultTitleButtonState();
        }

        private void SetAsDefaultTitleButtonClick(object sender, EventArgs e)
        {
            if (defaultTitlePreference != null)
            {
                // The new title is written through the interface and persisted through the base
                // preference object, which is the same instance.
                defaultTitlePreference.DefaultTitle = titleTextBox.Text;
                preference.Save();
                // The text now equals DefaultTitle, so this disables the button until the text
                // changes again.
                UpdateSetAsDefaultTitleButtonState();
            }
        }
    }
}
