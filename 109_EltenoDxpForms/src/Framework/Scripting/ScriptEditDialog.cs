/*
 * Runs a modal Windows Forms dialog for writing, reviewing and trial-running a script with named
 * parameters. Each public constructor chains to the private one, which builds the controls,
 * creates empty collections and fills the version combo box. The public constructor then stores
 * the script manager before ApplyPreferences, loads the script fields, and adapts layout and
 * enabled controls to the language or to review mode. Parameters are kept in an ordered list that
 * the list view mirrors row for row, and their values are kept in a separate dictionary; the add,
 * edit and remove handlers update both, then redraw the list and the button states. Each Run
 * begins an aggregated transaction and pushes it on a stack; Undo rolls back the newest one, and
 * closing commits the rest. After the dialog closes, CreateNewScript and the two
 * CreateNewScriptDefinition methods turn the dialog state into a script definition and copy
 * parameter values out to the caller.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Framework.Scripting
{
    /// <summary>
    /// Dialog used to add or edit a script.
    /// </summary>
    [DoNotUseOutsideAssembly]

    internal class ScriptEditDialog : Form
    {
        #region Fields

        /// <summary>
        /// The scripting language.
        /// </summary>
        private ScriptLanguage scriptLanguage;

        /// <summary>
        /// The list of parameters.
        /// </summary>
        private List<ScriptParameter> parameters;

        /// <summary>
        /// Maps parameters to user-entered values. Only valid if the values are valid for the corresponding parameter.
        /// </summary>
        private Dictionary<ScriptParameter, object> scriptParameterToValue;

        /// <summary>
        /// Whether a new script should be created after OK has been clicked.
        /// </summary>
        private bool createNewScript;

        /// <summary>
        /// The script manager.
        /// </summary>
        private ScriptManager scriptManager;

        /// <summary>
        /// Stack of aggregated transactions corresponding to script debug runs.
        /// </summary>
        private Stack<AggregatedTransactionHandle> debugRunUndoStack;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Designer-created controls; InitializeComponent creates them, applies the localized
        /// layout from resources and wires their event handlers, so every public constructor can
        /// use them once the private constructor has run.
        /// </summary>
        private Button cancelButton;
        private Button okButton;
        private Button helpButton;
        private Label label1;
        private TextBox nameTextBox;
        private TextBox descriptionTextBox;
        private Label label2;
        /// <summary>
        /// Code editor; its Text is what Run executes and what the CreateNewScriptDefinition
        /// methods store, and its Bottom edge is the reference line for the layout shifts in the
        /// language and review setup methods.
        /// </summary>
        private ScintillaTextBox scriptCodeTextBox;
        private Label label3;
        private Button runButton;
        /// <summary>
        /// Rows are rebuilt from the parameters list in the same order, so a selected row index is
        /// also an index into that list.
        /// </summary>
        private ListView parameterListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Label label4;
        private Button addParameterButton;
        private Button editParameterButton;
        private Button removeParameterButton;
        private Label outputTextBoxLabel;
        private Button saveAsButton;
        private Button undoButton;
        private ColumnHeader columnHeader4;
        private DxpHelpProvider helpProvider;
        /// <summary>
        /// Hint overlay shown only while the code editor is completely empty.
        /// </summary>
        private TextBox seeHelpTextBox;
        private CheckBox wrapInTransactionCheckbox;
        /// <summary>
        /// Read-only; shows the output of a debug run, an error, or the notice that the script is
        /// not yet approved or trusted.
        /// </summary>
        private MultilineTextbox outputTextBox;
        /// <summary>
        /// Filled in the private constructor with the display version string of each IronPython
        /// version; ScriptVersionComboBoxSelectedIndexChanged maps its selection back onto
        /// scriptLanguage.
        /// </summary>
        private ComboBox scriptVersionComboBox;
        private Label scriptVersionLabel;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new <see cref="ScriptEditDialog"/> to edit an existing script.
        /// </summary>
        public ScriptEditDialog(ManagedScriptDefinition managedScriptDefinition, ScriptManager scriptManager, Dictionary<ScriptParameter, object> scriptParameterToValue)
            : this()
        {
            ScriptDefinition scriptDefinition = managedScriptDefinition.ScriptDefinition;
            // Must be assigned before ApplyPreferences, which reads the preferences through the
            // script manager's context.
            this.scriptManager = scriptManager;

            ApplyPreferences();

            // Assigned before UpdateScriptLanguageSpecificSettings below, which picks
            // highlighting, layout and version selection from it.
            this.scriptLanguage = scriptDefinition.Language;
            this.nameTextBox.Text = scriptDefinition.Name;
            this.descriptionTextBox.Text = scriptDefinition.Description;
            this.scriptCodeTextBox.Text = scriptDefinition.ScriptCode;
            // The order of the definition's parameters becomes the row order of the list view.
            this.parameters.AddRange(scriptDefinition.Parameters);
            this.wrapInTransactionCheckbox.Checked = scriptDefinition.WrapInTransaction;

            // Parameters returned from the scripting API have no values.
            foreach (ScriptParameter parameter in this.parameters)
            {
                object value;
                if (scriptParameterToValue.TryGetValue(parameter, out value))
                {
                    this.scriptParameterToValue.Add(parameter, value);
                }
            }

            // Order matters: the list view is built before UpdateButtons, whose Run check reads
            // the parameters and values, and SetSeeHelpVisibility reads the code loaded above.
            this.UpdateScriptLanguageSpecificSettings();
            this.UpdateParameterListView();
            this.UpdateButtons();
            this.SetSeeHelpVisibility();

            // Save As is offered only when editing an existing script; completing it marks the
            // result as a new script.
            this.Text = Resources.ScriptEditDialogTitleEdit;
            this.saveAsButton.Visible = true;

            // An unapproved script opens with a notice in the output box instead of empty output.
            if (!managedScriptDefinition.IsApprovedOrTrusted())
            {
                this.outputTextBox.Text = Resources.ReviewScriptToMakeItTrusted;
            }
        }

        /// <summary>
        /// Creates a new <see cref="ScriptEditDialog"/> to edit an existing script in review mode.
        /// </summary>
        public ScriptEditDialog(ManagedScriptDefinition managedScriptDefinition, ScriptManager scriptManager)
            : this()
        {
            // Review mode loads the same fields as editing, but copies no parameter values and
            // does not read the wrap-in-transaction flag.
            ScriptDefinition scriptDefinition = managedScriptDefinition.ScriptDefinition;
            this.scriptManager = scriptManager;

            ApplyPreferences();

            this.scriptLanguage = scriptDefinition.Language;
            this.nameTextBox.Text = scriptDefinition.Name;
            this.descriptionTextBox.Text = scriptDefinition.Description;
            this.scriptCodeTextBox.Text = scriptDefinition.ScriptCode;
            this.parameters.AddRange(scriptDefinition.Parameters);

            // Makes the text fields read-only, hides the editing and run controls and relabels OK
            // with the trust text.
            this.UpdateReviewSpecificSettings();
            this.UpdateParameterListView();

            this.Text = Resources.ScriptEditDialogTitleReview;
            this.helpProvider.SetHelpKeyword(this, "450004");
            this.saveAsButton.Visible = false;

            if (!managedScriptDefinition.IsApprovedOrTrusted())
            {
                this.outputTextBox.Text = Resources.ReviewScriptToMakeItTrusted;
            }
        }

        /// <summary>
        /// Creates a new <see cref="ScriptEditDialog"/> to add a script.
        /// </summary>
        public ScriptEditDialog(ScriptManager scriptManager, ScriptLanguage scriptLanguage)
            : this()
        {
            // A new script starts with no parameters and the language chosen by the caller;
            // ApplyPreferences again needs scriptManager to be set first.
            this.scriptManager = scriptManager;
            this.scriptLanguage = scriptLanguage;

            ApplyPreferences();

            this.Text = Resources.ScriptEditDialogTitleAdd;
            this.UpdateScriptLanguageSpecificSettings();
            this.UpdateParameterListView();
            this.UpdateButtons();
            this.SetSeeHelpVisibility();
        }

        /// <summary>
        /// Creates a new <see cref="ScriptEditDialog"/> without an associated script.
        /// </summary>
        private ScriptEditDialog()
        {
            // Controls must exist before anything else touches them; every public constructor
            // chains here first.
            this.InitializeComponent();

            this.parameters = new List<ScriptParameter>();
            this.scriptParameterToValue = new Dictionary<ScriptParameter, object>();
            this.debugRunUndoStack = new Stack<AggregatedTransactionHandle>();

            this.outputTextBoxLabel.Text = Resources.ScriptEditDialogOutputTextBoxLabel;

            // Default language until a public constructor overrides it; the combo box gets one
            // display string per IronPython version, which is what the selection handler compares
            // against.
            this.scriptLanguage = ScriptLanguage.DefaultIronPythonVersion;
            foreach (ScriptLanguage ironPythonVersion in ScriptLanguage.AllIronPythonVersions)
            {
                this.scriptVersionComboBox.Items.Add(ironPythonVersion.DisplayVersion);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether a new script should be created after OK has been clicked.
        /// </summary>
        /// <returns>Whether a new script should be created after OK has been clicked.</returns>
        public bool CreateNewScript
        {
            // Stays false unless the Save As dialog was confirmed.
            get { return this.createNewScript; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates a new <see cref="ScriptDefinition"/> using the current settings in the dialog.
        /// </summary>
        /// <param name="scriptParameterValues">The parameter values.</param>
        /// <returns>The created <see cref="ScriptDefinition"/>.</returns>
        public ScriptDefinition CreateNewScriptDefinition(Dictionary<ScriptParameter, object> scriptParameterValues)
        {
            // Copies the stored value of each parameter into the caller's dictionary, overwriting
            // any value already held under the same key; parameters without a stored value are
            // left untouched there.
            foreach (ScriptParameter parameter in this.parameters)
            {
                object value;
                if (this.scriptParameterToValue.TryGetValue(parameter, out value))
                {
                    scriptParameterValues[parameter] = value;
                }
            }

            // The parameter collection is built from the current list, in list order.
            return ScriptDefinition.Create(this.nameTextBox.Text, this.descriptionTextBox.Text, this.scriptCodeTextBox.Text, this.scriptLanguage, new ScriptParameterCollection(this.parameters), true, this.wrapInTransactionCheckbox.Checked);
        }

        /// <summary>
        /// Creates a new <see cref="ScriptDefinition"/> for an edited script using the current settings in the dialog.
        /// </summary>
        /// <param name="scriptDefitionBeforeEdit">The <see cref="ScriptDefinition"/> for the script before edit.</param>
        /// <param name="scriptParameterValues">The parameter values.</param>
        /// <returns>The created <see cref="ScriptDefinition"/>.</returns>
        public ScriptDefinition CreateNewScriptDefinitionForEditedScript(ScriptDefinition scriptDefitionBeforeEdit, Dictionary<ScriptParameter, object> scriptParameterValues)
        {
            // Same value copy as in CreateNewScriptDefinition.
            foreach (ScriptParameter parameter in this.parameters)
            {
                object value;
                if (this.scriptParameterToValue.TryGetValue(parameter, out value))
                {
                    scriptParameterValues[parameter] = value;
                }
            }

            // Unlike CreateNewScriptDefinition, the result is derived from the pre-edit definition
            // through CreateEditedScript, which receives the same dialog fields.
            return scriptDefitionBeforeEdit.CreateEditedScript(this.nameTextBox.Text, this.descriptionTextBox.Text, this.scriptCodeTextBox.Text, this.scriptLanguage, new ScriptParameterCollection(this.parameters), this.wrapInTransactionCheckbox.Checked);
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// This method overrides the base implementation of the method OnClosing.
        /// </summary>
        /// <param name="e">Supplies the event's arguments.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Every debug run still on the undo stack is committed, newest first, so the changes
            // of runs that were not undone persist after the dialog closes.
            while (this.debugRunUndoStack.Count > 0)
            {
                this.debugRunUndoStack.Pop().Commit();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Category
        /// <summary>
        /// Applies preferences for script editor from existing preference page.
        /// </summary>
        private void ApplyPreferences()
        {
            // The cast requires the script manager to be a DocumentNode at runtime, otherwise an
            // InvalidCastException is thrown. Only the code editor font is taken from the
            // expression preferences.
            ExpressionPreferences expressionPreferences = ((DocumentNode)this.scriptManager).Context.GetService<PreferenceManager>().GetPreference<ExpressionPreferences>();
            this.scriptCodeTextBox.Font = expressionPreferences.FontInfo.ToCachedFont().ConvertToSystemDrawing();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Update the dialog to reflect review specific settings.
        /// </summary>
        private void UpdateReviewSpecificSettings()
        {
            // Starts true and is cleared only for IronPython, whose version stays visible in
            // review, though disabled.
            bool hideScriptVersionComboBox = true;
            this.nameTextBox.ReadOnly = true;
            this.scriptCodeTextBox.IsReadOnly = true;
            this.descriptionTextBox.ReadOnly = true;
            this.scriptVersionComboBox.Enabled = false;
            this.runButton.Visible = false;
            this.undoButton.Visible = false;
            this.outputTextBox.Visible = false;
            this.outputTextBoxLabel.Visible = false;
            this.addParameterButton.Visible = false;
            this.editParameterButton.Visible = false;
            this.removeParameterButton.Visible = false;
            this.wrapInTransactionCheckbox.Visible = false;
            // The hidden checkbox is forced to checked.
            this.wrapInTransactionCheckbox.Checked = true;
            this.okButton.Text = Resources.ScriptEditDialogTrustButtonText;
            // Widens the parameter list to the code editor's width while the parameter buttons
            // beside it are hidden.
            this.parameterListView.Width = this.scriptCodeTextBox.Width;

            if (ScriptLanguage.JavaScript.Equals(this.scriptLanguage))
            {
                // Update the "See Help*" from its default values to match JavaScript samples.
                this.seeHelpTextBox.Text = Resources.ScriptEditDialogForExamplesOfJavaScriptsSeeHelp;
                this.scriptCodeTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.JavaScript;
            }
            else if (this.scriptLanguage.IsIronPython())
            {
                this.scriptCodeTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.Python;
                this.scriptVersionComboBox.SelectedItem = this.scriptLanguage.DisplayVersion;
                hideScriptVersionComboBox = false;
            }
            else
            {
                this.scriptCodeTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.None;
            }
            // When the version controls are hidden, the name box is stretched to end where the
            // combo box ended.
            if (hideScriptVersionComboBox)
            {
                this.scriptVersionLabel.Visible = false;
                this.scriptVersionComboBox.Visible = false;
                this.nameTextBox.Width = this.scriptVersionComboBox.Right - this.nameTextBox.Left;
            }

            // Example: if outputTextBox.Bottom is 420 and parameterListView.Bottom is 300,
            // deltaHeight is 120; each control lying strictly below the editor and above the help
            // button moves down 120, and the editor grows by 120, so the parameter list ends where
            // the hidden output box ended.
            int deltaHeight = this.outputTextBox.Bottom - this.parameterListView.Bottom;
            foreach (Control control in this.Controls)
            {
                if (control.Top > this.scriptCodeTextBox.Bottom && control.Bottom < this.helpButton.Top)
                {
                    control.Top += deltaHeight;
                }
            }

            // Grown only after the loop, because the loop compares against the editor's old
            // Bottom; growing it first would exclude the controls that should move.
            this.scriptCodeTextBox.Height += deltaHeight;
        }

        /// <summary>
        /// Updates the dialog to reflect script language-specific settings.
        /// </summary>
        private void UpdateScriptLanguageSpecificSettings()
        {
            // Same layout rules as UpdateReviewSpecificSettings, but the fields stay editable; for
            // JavaScript the run, undo and output controls are hidden and the freed height goes to
            // the editor.
            bool hideScriptVersionComboBox = true;
            if (ScriptLanguage.JavaScript.Equals(this.scriptLanguage))
            {
                this.runButton.Visible = false;
                this.undoButton.Visible = false;
                this.outputTextBox.Visible = false;
                this.outputTextBoxLabel.Visible = false;

                // Update the "See Help*" from its default values to match JavaScript samples.
                this.seeHelpTextBox.Text = Resources.ScriptEditDialogForExamplesOfJavaScriptsSeeHelp;
                this.scriptCodeTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.JavaScript;

                // The transaction option is forced on and hidden for JavaScript, as for any
                // language that is neither JavaScript nor IronPython.
                this.wrapInTransactionCheckbox.Visible = false;
                this.wrapInTransactionCheckbox.Checked = true;

                // Same shift as in review mode; it runs before the editor grows because the test
                // uses the editor's current Bottom.
                int deltaHeight = this.outputTextBox.Bottom - this.parameterListView.Bottom;
                foreach (Control control in this.Controls)
                {
                    if (control.Top > this.scriptCodeTextBox.Bottom && control.Bottom < this.helpButton.Top)
                    {
                        control.Top += deltaHeight;
                    }
                }

                this.scriptCodeTextBox.Height += deltaHeight;
            }
            else if (this.scriptLanguage.IsIronPython())
            {
                this.scriptCodeTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.Python;
                hideScriptVersionComboBox = false;
                // Setting SelectedItem raises the combo box's SelectedIndexChanged, whose handler
                // maps the string back onto scriptLanguage.
                this.scriptVersionComboBox.SelectedItem = this.scriptLanguage.DisplayVersion;
            }
            else
            {
                // Other languages keep run and output, but get no highlighting and no transaction
                // option.
                this.scriptCodeTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.None;
                this.wrapInTransactionCheckbox.Visible = false;
                this.wrapInTransactionCheckbox.Checked = true;
            }
            // Only IronPython shows the version controls.
            if (hideScriptVersionComboBox)
            {
                this.scriptVersionLabel.Visible = false;
                this.scriptVersionComboBox.Visible = false;
                this.nameTextBox.Width = this.scriptVersionComboBox.Right - this.nameTextBox.Left;
            }
        }

        /// <summary>
        /// Updates <see cref="parameterListView"/> to reflect the current state of <see cref="parameters"/>.
        /// </summary>
        private void UpdateParameterListView()
        {
            // Rebuilt from scratch on every change, which also drops the current selection.
            this.parameterListView.Items.Clear();

            foreach (ScriptParameter scriptParameter in this.parameters)
            {
                object value;
                string valueString;
                // A parameter with no stored value shows an empty value cell.
                if (this.scriptParameterToValue.TryGetValue(scriptParameter, out value))
                {
                    valueString = ScriptArgumentValueControl.GetDisplayString(scriptParameter.Type, value);
                }
                else
                {
                    valueString = string.Empty;
                }

                // Cells in column order: name, description, type display name, value.
                ListViewItem item = new ListViewItem(new[] { scriptParameter.Name, scriptParameter.Description, scriptParameter.Type.DisplayName, valueString });
                // Tag keeps the parameter object with its row.
                item.Tag = scriptParameter;
                this.parameterListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Updates the button enabled state.
        /// </summary>
        private void UpdateButtons()
        {
            // Edit and Remove need exactly one selected row; the list view is single-select, so
            // this means any selection.
            this.editParameterButton.Enabled = this.parameterListView.SelectedIndices.Count == 1;
            this.removeParameterButton.Enabled = this.editParameterButton.Enabled;

            // Undo is available while at least one debug run has been neither rolled back nor
            // committed.
            this.undoButton.Enabled = this.debugRunUndoStack.Count > 0;

            // OK needs a name with at least one non-whitespace character; forbidden characters are
            // checked only when OK is clicked.
            this.okButton.Enabled = !string.IsNullOrWhiteSpace(this.nameTextBox.Text);
            // Run is enabled only when every parameter holds a usable value; with no parameters it
            // is enabled.
            this.runButton.Enabled = this.AllParametersHaveValidValues();
        }

        /// <summary>
        /// Gets whether all parameters have valid values.
        /// </summary>
        /// <returns>Whether all parameters have valid values.</returns>
        private bool AllParametersHaveValidValues()
        {
            // A missing entry, a null entry and an error value all count as invalid; an empty
            // parameter list returns true.
            foreach (ScriptParameter parameter in this.parameters)
            {
                object value;
                // TryGetValue leaves value null when the key is missing, so one null check covers
                // both cases.
                this.scriptParameterToValue.TryGetValue(parameter, out value);

                if (value == null || value is ScriptArgumentErrorValue)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called when user clicks on <see cref="addParameterButton"/>.
        /// </summary>
        private void AddParameterButton_Click(object sender, EventArgs e)
        {
            // The trimmed selection is offered as the starting expression, and a selection that
            // still spans lines is dropped. For example, selecting "  x + 1 " passes "x + 1",
            // while "a\nb" passes an empty string.
            string expression = this.scriptCodeTextBox.SelectedText.Trim();
            if (expression.ContainsOrdinal("\n"))
            {
                expression = string.Empty;
            }

            using (ScriptParameterEditDialog dialog = new ScriptParameterEditDialog(this.scriptManager, this.scriptLanguage, expression))
            {
                // Nothing changes unless the parameter dialog is confirmed.
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    object value;
                    ScriptParameter parameter = dialog.CreateNewScriptParameter(out value);
                    this.parameters.Add(parameter);
                    // The indexer is used so that a parameter equal to an existing key replaces
                    // its value instead of throwing, as Add would.
                    this.scriptParameterToValue[parameter] = value;
                    this.UpdateParameterListView();
                    this.UpdateButtons();
                }
            }
        }

        /// <summary>
        /// Called when user clicks on <see cref="editParameterButton"/>.
        /// </summary>
        private void EditParameterButton_Click(object sender, EventArgs e)
        {
            // Guards against a click with no selection, although UpdateButtons disables the button
            // in that case.
            if (this.parameterListView.SelectedIndices.Count != 1)
            {
                return;
            }

            // The row index equals the list index because UpdateParameterListView adds rows in
            // list order.
            int selectedIndex = this.parameterListView.SelectedIndices[0];

            ScriptParameter oldParameter = this.parameters[selectedIndex];
            object oldValue = null;
            // oldValue stays null if no value was stored, and the parameter dialog receives that
            // null.
            this.scriptParameterToValue.TryGetValue(oldParameter, out oldValue);

            using (ScriptParameterEditDialog dialog = new ScriptParameterEditDialog(this.scriptManager, this.scriptLanguage, oldParameter, oldValue))
            {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    object newValue;
                    ScriptParameter newParameter = dialog.CreateNewScriptParameter(out newValue);
                    // The edited parameter replaces the old one at the same position, so the row
                    // order is kept.
                    this.parameters[selectedIndex] = newParameter;
                    this.scriptParameterToValue[newParameter] = newValue;
                    this.UpdateParameterListView();
                    this.UpdateButtons();
                }
            }
        }

        /// <summary>
        /// Called when user clicks on <see cref="removeParameterButton"/>.
        /// </summary>
        private void RemoveParameterButton_Click(object sender, EventArgs e)
        {
            if (this.parameterListView.SelectedIndices.Count != 1)
            {
                return;
            }

            int selectedIndex = this.parameterListView.SelectedIndices[0];
            // The list view is rebuilt next, which loses its selection.
            this.parameters.RemoveAt(selectedIndex);

            this.UpdateParameterListView();
            this.UpdateButtons();

            // Reselects the row now at the same position, or the new last row. Example: with three
            // parameters, removing index 2 leaves two and selects index 1; removing the only
            // parameter gives -1 and selects nothing.
            if (selectedIndex > this.parameters.Count - 1)
            {
                selectedIndex = this.parameters.Count - 1;
            }

            if (selectedIndex >= 0)
            {
                // Adding the index raises SelectedIndexChanged, which updates the buttons again
                // for the new selection.
                this.parameterListView.SelectedIndices.Clear();
                this.parameterListView.SelectedIndices.Add(selectedIndex);
            }
        }

        /// <summary>
        /// Called when user clicks on <see cref="runButton"/>.
        /// </summary>
        private void RunButton_Click(object sender, EventArgs e)
        {
            // Only parameters with a stored value are passed to the script, keyed by parameter
            // name.
            Dictionary<string, object> parameterNameToValue = new Dictionary<string, object>();

            foreach (ScriptParameter parameter in this.parameters)
            {
                object value;
                if (this.scriptParameterToValue.TryGetValue(parameter, out value))
                {
                    // Expression values are evaluated now, against their own data table or against
                    // the default table when none is set; a result without a valid value is passed
                    // as null.
                    ScriptArgumentExpressionValue scriptArgumentExpressionValue = value as ScriptArgumentExpressionValue;
                    if (scriptArgumentExpressionValue != null)
                    {
                        try
                        {
                            DataValue dataValue = ManagedExpression.Evaluate((scriptArgumentExpressionValue.DataTable ?? this.scriptManager.Context.GetService<DataManager>().Tables.DefaultTableReference), scriptArgumentExpressionValue.Expression);
                            value = (dataValue == null || !dataValue.HasValidValue) ? null : dataValue.ValidValue;
                        }
                        catch (Exception ex)
                        {
                            // An evaluation error stops the run before any transaction begins, and
                            // the output shows the parameter name together with the error message.
                            this.outputTextBox.Text = Localization.Format(Resources.scriptEditDialogOutputTextBoxLabelErrorDetail, parameter.Name, ExceptionHelper.GetUserMessageOrMessage(ex));
                            this.outputTextBoxLabel.Text = Resources.scriptEditDialogOutputTextBoxLabelError;
                            this.outputTextBoxLabel.ForeColor = Color.Red;
                            this.UpdateButtons();

                            return;
                        }
                    }

                    parameterNameToValue[parameter.Name] = value;
                }
            }

            // The transaction is begun and pushed before execution, so even a failed or throwing
            // run can be undone from the stack.
            AggregatedTransactionHandle transactionHandle = this.scriptManager.Transactions.BeginAggregatedTransaction();
            this.debugRunUndoStack.Push(transactionHandle);

            try
            {
                string output;
                // On success the label is reset to normal black text, which also clears a red
                // error label left by an earlier run.
                bool result = this.scriptManager.ExecuteScriptForDebugging(this.scriptCodeTextBox.Text, this.scriptLanguage, parameterNameToValue, this.wrapInTransactionCheckbox.Checked, out output);
                this.outputTextBox.Text = output;
                this.outputTextBoxLabel.Text = result ? Resources.ScriptEditDialogOutputTextBoxLabel : Resources.scriptEditDialogOutputTextBoxLabelError;
                this.outputTextBoxLabel.ForeColor = result ? Color.Black : Color.Red;
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the execution call show their full ToString text, including
                // the stack trace.
                this.outputTextBox.Text = ex.ToString();
                this.outputTextBoxLabel.Text = Resources.scriptEditDialogOutputTextBoxLabelError;
                this.outputTextBoxLabel.ForeColor = Color.Red;
            }

            // Refreshes Undo now that the stack has grown.
            this.UpdateButtons();
            this.SetSeeHelpVisibility();
        }

        /// <summary>
        /// Called when user clicks on <see cref="undoButton"/>.
        /// </summary>
        private void UndoButton_Click(object sender, EventArgs e)
        {
            // Rolls back only the most recent run; earlier runs stay on the stack, to be undone
            // later or committed on close.
            if (this.debugRunUndoStack.Count > 0)
            {
                this.debugRunUndoStack.Pop().Rollback();
                this.UpdateButtons();
            }
        }

        /// <summary>
        /// Called when the selection change in <see cref="parameterListView"/>.
        /// </summary>
        private void ParameterListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        /// <summary>
        /// Called when the text in <see cref="nameTextBox"/> has changed.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Keeps the OK button's enabled state in step with the name.
            this.UpdateButtons();
        }

        /// <summary>
        /// Called when user clicks on <see cref="saveAsButton"/>.
        /// </summary>
        private void SaveAsButton_Click(object sender, EventArgs e)
        {
            // The save-as dialog starts from the current name.
            using (ScriptSaveAsDialog saveAsDialog = new ScriptSaveAsDialog(this.nameTextBox.Text))
            {
                if (saveAsDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    this.nameTextBox.Text = saveAsDialog.ScriptName;
                    // The caller reads this flag through CreateNewScript; the dialog then closes
                    // with an OK result.
                    this.createNewScript = true;

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Called when a help button has been clicked.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Uses the namespace, navigator and keyword the help provider holds for this form; the
            // review constructor replaces the keyword.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void ScriptCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            bool isCodeEmpty = !String.IsNullOrWhiteSpace(this.scriptCodeTextBox.Text);
            // Scroll bars appear only while the code contains non-whitespace text.
            this.scriptCodeTextBox.ScrollBars = isCodeEmpty ? ScrollBars.Both : ScrollBars.None;
            this.SetSeeHelpVisibility();
        }

        private void SetSeeHelpVisibility()
        {
            // Uses IsNullOrEmpty, so whitespace-only code already hides the hint.
            this.seeHelpTextBox.Visible = string.IsNullOrEmpty(this.scriptCodeTextBox.Text);
        }

        private void ScriptCodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A selects the whole script in the editor.
            if (e.Control && e.KeyCode == Keys.A)
            {
                this.scriptCodeTextBox.SelectAll();
            }
        }

        #region Validation

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Any character from the library's forbidden title set in the name blocks closing: the
            // OK button's DialogResult is reset to None, so the form stays open after the error
            // message.
            if (this.nameTextBox.Text.LastIndexOfAny(LibraryEntry.Limitations.ForbiddenTitleCharacters.ToCharArray()) > -1)
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.InvalidScriptName, LibraryEntry.Limitations.ForbiddenTitleCharacters);
                this.DialogResult = DialogResult.None; // Hold!
                return;
            }
        }

        #endregion

        private void SeeHelpTextBoxMouseDown(object sender, MouseEventArgs e)
        {
            // Clicking the hint hides it and moves focus to the editor so typing goes there;
            // SetSeeHelpVisibility shows it again the next time the text changes to empty.
            this.seeHelpTextBox.Hide();
            this.scriptCodeTextBox.Focus();
        }

        private void ScriptVersionComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Compares the selected display string ordinally against each IronPython version; with
            // no match scriptLanguage is left unchanged, and the loop does not stop at the first
            // match.
            foreach (ScriptLanguage ironPythonVersion in ScriptLanguage.AllIronPythonVersions)
            {
                if (ironPythonVersion.DisplayVersion.EqualsOrdinal((string) this.scriptVersionComboBox.SelectedItem))
                {
                    this.scriptLanguage = ironPythonVersion;
                }
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScriptEditDialog));
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.helpButton = new Button();
            this.label1 = new Label();
            this.nameTextBox = new TextBox();
            this.descriptionTextBox = new TextBox();
            this.label2 = new Label();
            this.scriptCodeTextBox = new ScintillaTextBox();
            this.label3 = new Label();
            this.runButton = new Button();
            this.parameterListView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.label4 = new Label();
            this.addParameterButton = new Button();
            this.editParameterButton = new Button();
            this.removeParameterButton = new Button();
            this.outputTextBox = new MultilineTextbox();
            this.outputTextBoxLabel = new Label();
            this.saveAsButton = new Button();
            this.undoButton = new Button();
            this.helpProvider = new DxpHelpProvider();
            this.wrapInTransactionCheckbox = new CheckBox();
            this.scriptVersionLabel = new Label();
            this.seeHelpTextBox = new TextBox();
            this.scriptVersionComboBox = new ComboBox();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.HelpButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // nameTextBox
            // 
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.TextChanged += new EventHandler(this.NameTextBox_TextChanged);
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // scriptCodeTextBox
            // 
            this.scriptCodeTextBox.AcceptsReturn = true;
            this.scriptCodeTextBox.AcceptsTab = true;
            resources.ApplyResources(this.scriptCodeTextBox, "scriptCodeTextBox");
            this.scriptCodeTextBox.BorderStyle = BorderStyle.None;
            this.scriptCodeTextBox.CurrentPos = 0;
            this.scriptCodeTextBox.HideSelection = false;
            this.scriptCodeTextBox.Name = "scriptCodeTextBox";
            this.scriptCodeTextBox.ScrollBars = ScrollBars.None;
            this.scriptCodeTextBox.SelectionStart = 0;
            this.scriptCodeTextBox.ShowFoldMargin = false;
            this.scriptCodeTextBox.ShowLineNumbers = true;
            this.scriptCodeTextBox.ShowMarkerMargin = false;
            this.scriptCodeTextBox.KeyDown += new KeyEventHandler(this.ScriptCodeTextBox_KeyDown);
            this.scriptCodeTextBox.TextChanged += new EventHandler(this.ScriptCodeTextBox_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // runButton
            // 
            resources.ApplyResources(this.runButton, "runButton");
            this.runButton.Name = "runButton";
            this.runButton.UseVisualStyleBackColor = true;
            this.runButton.Click += new EventHandler(this.RunButton_Click);
            // 
            // parameterListView
            // 
            resources.ApplyResources(this.parameterListView, "parameterListView");
            this.parameterListView.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2, this.columnHeader3, this.columnHeader4 });
            this.parameterListView.FullRowSelect = true;
            this.parameterListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.parameterListView.HideSelection = false;
            this.parameterListView.MultiSelect = false;
            this.parameterListView.Name = "parameterListView";
            this.parameterListView.UseCompatibleStateImageBehavior = false;
            this.parameterListView.View = View.Details;
            this.parameterListView.SelectedIndexChanged += new EventHandler(this.ParameterListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // addParameterButton
            // 
            resources.ApplyResources(this.addParameterButton, "addParameterButton");
            this.addParameterButton.Name = "addParameterButton";
            this.addParameterButton.UseVisualStyleBackColor = true;
            this.addParameterButton.Click += new EventHandler(this.AddParameterButton_Click);
            // 
            // editParameterButton
            // 
            resources.ApplyResources(this.editParameterButton, "editParameterButton");
            this.editParameterButton.Name = "editParameterButton";
            this.editParameterButton.UseVisualStyleBackColor = true;
            this.editParameterButton.Click += new EventHandler(this.EditParameterButton_Click);
            // 
            // removeParameterButton
            // 
            resources.ApplyResources(this.removeParameterButton, "removeParameterButton");
            this.removeParameterButton.Name = "removeParameterButton";
            this.removeParameterButton.UseVisualStyleBackColor = true;
            this.removeParameterButton.Click += new EventHandler(this.RemoveParameterButton_Click);
            // 
            // outputTextBox
            // 
            this.outputTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.outputTextBox, "outputTextBox");
            this.outputTextBox.Name = "outputTextBox";
            this.outputTextBox.ReadOnly = true;
            this.outputTextBox.TabStop = false;
            // 
            // outputTextBoxLabel
            // 
            resources.ApplyResources(this.outputTextBoxLabel, "outputTextBoxLabel");
            this.outputTextBoxLabel.Name = "outputTextBoxLabel";
            // 
            // saveAsButton
            // 
            resources.ApplyResources(this.saveAsButton, "saveAsButton");
            this.saveAsButton.Name = "saveAsButton";
            this.saveAsButton.UseVisualStyleBackColor = true;
            this.saveAsButton.Click += new EventHandler(this.SaveAsButton_Click);
            // 
            // undoButton
            // 
            resources.ApplyResources(this.undoButton, "undoButton");
            this.undoButton.Name = "undoButton";
            this.undoButton.UseVisualStyleBackColor = true;
            this.undoButton.Click += new EventHandler(this.UndoButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // wrapInTransactionCheckbox
            // 
            resources.ApplyResources(this.wrapInTransactionCheckbox, "wrapInTransactionCheckbox");
            this.wrapInTransactionCheckbox.Checked = true;
            this.wrapInTransactionCheckbox.CheckState = CheckState.Checked;
            this.wrapInTransactionCheckbox.Name = "wrapInTransactionCheckbox";
            this.helpProvider.SetShowHelp(this.wrapInTransactionCheckbox, (bool)resources.GetObject("wrapInTransactionCheckbox.ShowHelp"));
            this.wrapInTransactionCheckbox.UseVisualStyleBackColor = true;
            // 
            // scriptVersionLabel
            // 
            resources.ApplyResources(this.scriptVersionLabel, "scriptVersionLabel");
            this.scriptVersionLabel.Name = "scriptVersionLabel";
            this.helpProvider.SetShowHelp(this.scriptVersionLabel, (bool)resources.GetObject("scriptVersionLabel.ShowHelp"));
            // 
            // seeHelpTextBox
            // 
            resources.ApplyResources(this.seeHelpTextBox, "seeHelpTextBox");
            this.seeHelpTextBox.BackColor = SystemColors.Window;
            this.seeHelpTextBox.BorderStyle = BorderStyle.None;
            this.seeHelpTextBox.ForeColor = SystemColors.WindowFrame;
            this.seeHelpTextBox.Name = "seeHelpTextBox";
            this.seeHelpTextBox.ReadOnly = true;
            this.seeHelpTextBox.TabStop = false;
            this.seeHelpTextBox.MouseDown += new MouseEventHandler(this.SeeHelpTextBoxMouseDown);
            // 
            // scriptVersionComboBox
            // 
            resources.ApplyResources(this.scriptVersionComboBox, "scriptVersionComboBox");
            this.scriptVersionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.scriptVersionComboBox.FormattingEnabled = true;
            this.scriptVersionComboBox.Name = "scriptVersionComboBox";
            this.scriptVersionComboBox.SelectedIndexChanged += new EventHandler(this.ScriptVersionComboBoxSelectedIndexChanged);
            // 
            // ScriptEditDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.scriptVersionLabel);
            this.Controls.Add(this.scriptVersionComboBox);
            this.Controls.Add(this.wrapInTransactionCheckbox);
            this.Controls.Add(this.seeHelpTextBox);
            this.Controls.Add(this.undoButton);
            this.Controls.Add(this.saveAsButton);
            this.Controls.Add(this.outputTextBoxLabel);
            this.Controls.Add(this.outputTextBox);
            this.Controls.Add(this.removeParameterButton);
            this.Controls.Add(this.editParameterButton);
            this.Controls.Add(this.addParameterButton);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.parameterListView);
            this.Controls.Add(this.runButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.scriptCodeTextBox);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MinimizeBox = false;
            this.Name = "ScriptEditDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
