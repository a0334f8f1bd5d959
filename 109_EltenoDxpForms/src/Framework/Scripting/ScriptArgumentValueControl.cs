/*
 * Edits one script argument value and reports each change to its owner. When the parameter type
 * has a DataType, a panel offers three modes: a literal typed and parsed in a text box, a property
 * picked from a dialog, or an expression built in a dialog. Otherwise a drop-down lists the
 * document's visuals, pages or data tables. UpdateValuePanels pushes the stored argumentValue into
 * the widgets, and the event handlers send user edits back through UpdateArgumentValue, which
 * stores the value and display string and raises ConfigurationChanged.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Framework.Scripting
{
    /// <summary>
    /// Displays ScriptArgumentValueControl
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ScriptArgumentValueControl : UserControl
    {
        private readonly ScriptManager scriptManager;
        private readonly ScriptLanguage scriptLanguage;
        /// <summary>
        /// Holds a parsed literal, null, a ScriptArgumentErrorValue for unparsable text, a
        /// ScriptArgumentExpressionValue, or a Visual, Page or DataTable picked from the drop-down.
        /// </summary>
        private object argumentValue;
        /// <summary>
        /// Written only by UpdateArgumentValue. The ArgumentValue setter and SetTypeAndValue never
        /// assign it directly, but the text box and combo box events they trigger do.
        /// </summary>
        private string argumentValueDisplayString;
        private ScriptParameterType scriptParameterType;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private Button selectPropertyButton;
        private TextBox propertyValueTextBox;
        private TextBox valueTextBox;
        private RadioButton propertyRadioButton;
        private RadioButton valueRadioButton;
        private Panel defaultValuePanel;
        private Panel selectValuePanel;
        private Label selectValueLabel;
        private ComboBox selectValueComboBox;
        private Button editExpressionButton;
        private TextBox expressionTextBox;
        private RadioButton expressionRadioButton;
        /// <summary>
        /// Shows an icon beside valueTextBox while its text fails to parse; SetValueError narrows
        /// the box so the icon fits.
        /// </summary>
        private ErrorProvider valueErrorProvider;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Event triggered when the configuration of the ScriptArgumentControl changed.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// Creates an instance of ScriptArgumentValueControl.
        /// </summary>
        public ScriptArgumentValueControl(ScriptManager scriptManager, ScriptLanguage scriptLanguage, ScriptParameterType scriptParameterType, object argumentValue) :
            this()
        {
            // All four fields are set before UpdateValuePanels runs, because that method and the
            // handlers its text and selection changes fire read them. No owner can have subscribed
            // to ConfigurationChanged yet, so changes made during construction are not reported.
            this.scriptParameterType = scriptParameterType;
            this.scriptManager = scriptManager;
            this.scriptLanguage = scriptLanguage;
            this.argumentValue = argumentValue;

            // For JavaScript only literal values can be chosen. UpdateValuePanels also never
            // enters property or expression mode for this language.
            if (this.scriptLanguage.Equals(ScriptLanguage.JavaScript))
            {
                this.propertyRadioButton.Enabled = false;
                this.expressionRadioButton.Enabled = false;
            }

            UpdateValuePanels();
        }

        /// <summary>
        /// Runs the designer setup; the public constructor chains here first so every child control
        /// exists before the fields are used.
        /// </summary>
        private ScriptArgumentValueControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Script argument value.
        /// </summary>
        public object ArgumentValue
        {
            get { return this.argumentValue; }
            set
            {
                this.argumentValue = value;
                // Rebuilding the panels can fire TextChanged or SelectedIndexChanged, which may
                // replace the value just set. For example, a literal is formatted into the text
                // box and then reparsed, and a Visual not in the drop-down gives way to the first
                // entry.
                UpdateValuePanels();
            }
        }

        /// <summary>
        /// Returns the value of ArgumentValue, in human readable form.
        /// </summary>
        public string ArgumentValueDisplayString
        {
            get { return this.argumentValueDisplayString; }
        }

        /// <summary>
        /// Script Parameter type
        /// </summary>
        public ScriptParameterType ScriptParameterType
        {
            get { return this.scriptParameterType; }
            set
            {
                this.scriptParameterType = value;

                // In literal mode the current text is reparsed against the new type first, so the
                // stored value and error icon match it before the panels are rebuilt. If the new
                // type has no DataType the handler returns at once.
                if (this.valueRadioButton.Checked)
                {
                    ValueTextBox_TextChanged(this, EventArgs.Empty);
                }

                UpdateValuePanels();
            }
        }

        /// <summary>
        /// Sets the value type and value of the current control.
        /// </summary>
        public void SetTypeAndValue(ScriptParameterType scriptParameterType, object value)
        {
            // Both fields are set before one rebuild. Setting ScriptParameterType and then
            // ArgumentValue instead would reparse the old text against the new type in between.
            this.scriptParameterType = scriptParameterType;
            this.argumentValue = value;
            UpdateValuePanels();
        }

        /// <summary>
        /// Checks run in order. Null and detached document nodes give an empty string. A page,
        /// visual, expression, error value or data table gives its own text. Anything else is
        /// formatted through the DataType's formatter, or through ToString when there is no
        /// DataType or the formatter throws a FormatException or InvalidCastException.
        /// </summary>
        internal static string GetDisplayString(ScriptParameterType scriptParameterType, object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            DocumentNode documentNode = value as DocumentNode;

            // A node that is no longer attached shows as blank instead of its title.
            if (documentNode != null && !documentNode.IsAttached)
            {
                return string.Empty;
            }

            Page page = value as Page;
            Visual visual = value as Visual;
            ScriptArgumentExpressionValue expressionValue = value as ScriptArgumentExpressionValue;
            ScriptArgumentErrorValue errorValue = value as ScriptArgumentErrorValue;
            DataTable dataTable = value as DataTable;

            if (page != null)
            {
                return page.Title;
            }
            if (visual != null)
            {
                return ScriptArgumentValueControl.GetDisplayString(visual);
            }
            if (expressionValue != null)
            {
                return expressionValue.Expression;
            }
            // An error value returns the raw text the user typed, so rebuilding the panel puts
            // that same text back in the box.
            if (errorValue != null)
            {
                return errorValue.TextValue;
            }
            if (dataTable != null)
            {
                return dataTable.Name;
            }

            string s;

            if (scriptParameterType.DataType != null)
            {
                try
                {
                    // A value whose type does not match the DataType can make the formatter throw;
                    // only the two caught exception types fall back to ToString, and others
                    // propagate.
                    IDataFormatter formatter = PropertiesFormatterFactory.CreateFormatter(scriptParameterType.DataType);
                    s = formatter.Format(value);
                }
                catch (FormatException)
                {
                    s = value.ToString();
                }
                catch (InvalidCastException)
                {
                    s = value.ToString();
                }
            }
            else
            {
                return value.ToString();
            }

            return s;
        }

        /// <summary>
        /// Builds "page title &gt; visual title" from the nearest Page ancestor. The visual
        /// drop-down and the visual branch of the public overload both use it, so the two texts
        /// match.
        /// </summary>
        private static string GetDisplayString(Visual visual)
        {
            Page page = visual.Context.GetAncestor<Page>();
            return Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("{0} > {1}", page.Title, visual.Title);
        }

        private void OnConfigurationChanged()
        {
            this.ConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Decides whether an existing expression is shown in property mode or expression mode.
        /// </summary>
        private bool IsSimplePropertyExpression(string expression)
        {
            DataManager dataManager = scriptManager.Context.GetService<DataManager>();
            return ExpressionUtilities.IsSimplePropertyExpression(expression, dataManager);
        }

        private void UpdateValuePanels()
        {
            this.defaultValuePanel.Visible = false;
            this.selectValuePanel.Visible = false;

            // A DataType means a literal, property or expression can be used. Without one, the
            // value must be chosen from the document.
            if (this.scriptParameterType != null && this.scriptParameterType.DataType != null)
            {
                this.defaultValuePanel.Visible = true;

                ScriptArgumentExpressionValue expressionValue = this.argumentValue as ScriptArgumentExpressionValue;

                if (expressionValue != null && !this.scriptLanguage.Equals(ScriptLanguage.JavaScript))
                {
                    // ValueTextBox_TextChanged is detached while the text is cleared, so the
                    // expression value is kept; the error icon is cleared directly.
                    this.valueTextBox.TextChanged -= this.ValueTextBox_TextChanged;
                    this.valueTextBox.Text = string.Empty;
                    this.valueTextBox.TextChanged += this.ValueTextBox_TextChanged;
                    SetValueError(null);

                    // A simple property expression goes to property mode and anything else to
                    // expression mode. Setting Checked fires RadioButton_CheckedChanged, which
                    // enables the matching button.
                    if (IsSimplePropertyExpression(expressionValue.Expression))
                    {
                        this.propertyRadioButton.Checked = true;
                        this.propertyValueTextBox.Text = expressionValue.Expression;
                        this.expressionTextBox.Text = string.Empty;
                    }
                    else
                    {
                        this.expressionRadioButton.Checked = true;
                        this.propertyValueTextBox.Text = string.Empty;
                        this.expressionTextBox.Text = expressionValue.Expression;
                    }
                }
                else
                {
                    // Also reached for JavaScript when the value is an expression, so its text is
                    // shown as a literal and reparsed by TextChanged.
                    this.valueRadioButton.Checked = true;

                    if (this.argumentValue is DocumentNode)
                    {
                        // Document nodes cannot be typed as literals. Clearing the box fires
                        // TextChanged if the text changes, which replaces the node with whatever
                        // parsing the empty text gives, or with null when parsing fails.
                        this.valueTextBox.Text = string.Empty;
                    }
                    else
                    {
                        this.valueTextBox.Text = GetDisplayString(this.scriptParameterType, this.argumentValue);
                    }

                    this.propertyValueTextBox.Text = string.Empty;
                    this.expressionTextBox.Text = string.Empty;
                }
            }
            else
            {
                this.selectValuePanel.Visible = true;
                // Items are cleared and Tag is reset first, so SelectedIndexChanged does not read
                // a visual list left from an earlier build.
                this.selectValueComboBox.Items.Clear();
                this.selectValueComboBox.Tag = null;

                if (ScriptParameterType.Visualization.Equals(this.scriptParameterType))
                {
                    this.selectValueLabel.Text = Resources.ScriptArgumentControl_SelectVisualization;

                    // Visuals are shown as strings, so the Visual objects are kept in a parallel
                    // list in Tag. Combo index i matches list index i, and SelectedIndexChanged
                    // relies on this.
                    var visuals = new List<Visual>();
                    // Tag is set before any item is added. Setting SelectedIndex below fires the
                    // handler, which needs the list, with that visual already added.
                    this.selectValueComboBox.Tag = visuals;

                    this.selectValueComboBox.DisplayMember = string.Empty;

                    Document document = this.scriptManager.Context.GetService<Document>();
                    //Visuals in active page before visuals in the rest of the pages
                    List<Page> pageOrder = new List<Page>(document.Pages);
                    // Moves the active page to the front. For example, pages A, B, C with B active
                    // give B, A, C, so B's visuals are listed first.
                    if (document.ActivePageReference != null)
                    {
                        pageOrder.Remove(document.ActivePageReference);
                        pageOrder.Insert(0, document.ActivePageReference);
                    }
                    foreach (Page page in pageOrder)
                    {
                        foreach (Visual visual in page.Visuals)
                        {
                            visuals.Add(visual);
                            string displayString = ScriptArgumentValueControl.GetDisplayString(visual);
                            int index = this.selectValueComboBox.Items.Add(displayString);

                            if (visual == this.argumentValue)
                            {
                                this.selectValueComboBox.SelectedIndex = index;
                            }
                        }
                    }
                }
                else if (ScriptParameterType.Page.Equals(this.scriptParameterType))
                {
                    this.selectValueLabel.Text = Resources.ScriptArgumentControl_SelectPage;
                    // Pages are added as objects and DisplayMember shows their Title. SelectedItem
                    // then returns the Page itself, and with Tag null the handler takes its
                    // non-visual branch.
                    this.selectValueComboBox.DisplayMember = "Title";

                    Document document = this.scriptManager.Context.GetService<Document>();

                    foreach (Page page in document.Pages)
                    {
                        int index = this.selectValueComboBox.Items.Add(page);

                        if (page == this.argumentValue)
                        {
                            this.selectValueComboBox.SelectedIndex = index;
                        }
                    }
                }
                else if (ScriptParameterType.DataTable.Equals(this.scriptParameterType))
                {
                    this.selectValueLabel.Text = Resources.ScriptArgumentControl_SelectDataTable;
                    this.selectValueComboBox.DisplayMember = "Name";

                    Document document = this.scriptManager.Context.GetService<Document>();

                    foreach (DataTable dataTable in document.Data.Tables)
                    {
                        int index = this.selectValueComboBox.Items.Add(dataTable);

                        if (dataTable == this.argumentValue)
                        {
                            this.selectValueComboBox.SelectedIndex = index;
                        }
                    }
                }

                // When the current value is not in the list, the first entry is selected. This
                // fires SelectedIndexChanged, which overwrites argumentValue and raises
                // ConfigurationChanged. An empty list leaves the index at -1 and the value
                // unchanged.
                if (this.selectValueComboBox.SelectedIndex == -1 && this.selectValueComboBox.Items.Count > 0)
                {
                    this.selectValueComboBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// The outcome depends on the text. Text the formatter parses becomes the value and clears
        /// the error. Empty text that fails to parse becomes null with no error. Other text becomes
        /// a ScriptArgumentErrorValue that holds the parse message and the raw text, and the icon
        /// is shown. For example, if "abc" fails to parse, the error value keeps "abc", so it can
        /// be shown again later. The display string is always the raw text.
        /// </summary>
        private void ValueTextBox_TextChanged(object sender, EventArgs e)
        {
            DataType dataType = this.scriptParameterType.DataType;

            if (dataType == null)
            {
                return;
            }

            object newScriptArgumentValue;

            if (dataType.Formatter.TryParse(this.valueTextBox.Text, out newScriptArgumentValue))
            {
                SetValueError(null);
            }
            else
            {
                if (String.IsNullOrEmpty(this.valueTextBox.Text))
                {
                    newScriptArgumentValue = null;
                    SetValueError(null);
                }
                else
                {
                    string parseErrorMessage = dataType.GetParseErrorMessage();
                    newScriptArgumentValue = new ScriptArgumentErrorValue(parseErrorMessage, this.valueTextBox.Text);
                    SetValueError(parseErrorMessage);
                }
            }

            UpdateArgumentValue(this.valueTextBox.Text, newScriptArgumentValue);
        }

        private void SetValueError(string errorMessage)
        {
            // The box is stretched to the control's right edge minus its margin. For example, a
            // width of 400, X of 100 and right margin of 3 give 297, or 281 with an icon 16 pixels
            // wide.
            int maximumWidth = this.Width - valueTextBox.Location.X - valueTextBox.Margin.Right;

            if (String.IsNullOrEmpty(errorMessage))
            {
                valueErrorProvider.Clear();
                valueTextBox.Width = maximumWidth;
            }
            else
            {
                valueErrorProvider.SetError(valueTextBox, errorMessage);
                valueTextBox.Width = maximumWidth - valueErrorProvider.Icon.Width;
            }
        }

        private void SelectValueComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Visual mode is recognised by the list in Tag, and the visual is read by index. Other
            // modes read SelectedItem directly.
            var visuals = this.selectValueComboBox.Tag as List<Visual>;

            if (visuals != null)
            {
                int index = this.selectValueComboBox.SelectedIndex;

                // The bounds check skips index -1, which occurs while the list is being cleared or
                // when nothing is selected.
                if (index >= 0 && index < visuals.Count)
                {
                    Visual visual = visuals[index];
                    UpdateArgumentValue(GetDisplayString(visual), visual);
                }
            }
            else
            {
                object value = this.selectValueComboBox.SelectedItem;
                // A null SelectedItem stores null with an empty display string.
                UpdateArgumentValue(GetDisplayString(this.scriptParameterType, value), value);
            }
        }

        /// <summary>
        /// Every user change reaches the owner through this method. The display string is stored
        /// alongside the value so the owner can show it without formatting it again.
        /// </summary>
        private void UpdateArgumentValue(string text, object value)
        {
            this.argumentValue = value;
            this.argumentValueDisplayString = text;
            OnConfigurationChanged();
        }

        /// <summary>
        /// This fires for both the radio button that becomes unchecked and the one that becomes
        /// checked. Only the input belonging to the checked mode is enabled. The stored
        /// argumentValue is not changed here.
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this.valueTextBox.Enabled = this.valueRadioButton.Checked;
            this.selectPropertyButton.Enabled = this.propertyRadioButton.Checked;
            this.editExpressionButton.Enabled = this.expressionRadioButton.Checked;

            var expressionValue = this.argumentValue as ScriptArgumentExpressionValue;

            if (expressionValue != null)
            {
                if (editExpressionButton.Enabled)
                {
                    this.propertyValueTextBox.Text = string.Empty;
                    this.expressionTextBox.Text = expressionValue.Expression;
                }
                else
                {
                    // When leaving expression mode, the expression moves to the property box only
                    // if it is a simple property. Otherwise both boxes keep their text.
                    if (IsSimplePropertyExpression(expressionValue.Expression))
                    {
                        this.propertyValueTextBox.Text = expressionValue.Expression;
                        this.expressionTextBox.Text = string.Empty;
                    }
                }
            }
        }

        private void SelectPropertyButton_Click(object sender, EventArgs e)
        {
            DataManager dataManager = scriptManager.Context.GetService<DataManager>();

            // Commit is called only when the dialog returns OK. Otherwise the handle is disposed
            // without being committed.
            using (AggregatedTransactionHandle handle = dataManager.Transactions.BeginAggregatedTransaction())
            using (SelectPropertyDialog selectDialog = new SelectPropertyDialog(dataManager))
            {
                // The dialog offers only properties of the parameter's DataType.
                selectDialog.DataTypeFilter = new[] { this.scriptParameterType.DataType };

                if (selectDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    string expression = selectDialog.Expression;

                    if (this.scriptParameterType.DataType == DataType.String)
                    {
                        // For string parameters the picked property is wrapped in double quotes.
                        // For example, Name becomes "Name".
                        expression = "\"" + expression + "\"";
                    }

                    // Property picks are always bound to the default table.
                    ScriptArgumentExpressionValue expressionValue =
                        new ScriptArgumentExpressionValue(expression, dataManager.Tables.DefaultTableReference);

                    UpdateArgumentValue(expressionValue.Expression, expressionValue);
                    // The value is stored and reported before the read-only box is updated,
                    // because that box raises no handler.
                    this.propertyValueTextBox.Text = expressionValue.Expression;

                    handle.Commit();
                }
            }
        }

        private void EditExpressionButton_Click(object sender, EventArgs e)
        {
            DataManager dataManager = scriptManager.Context.GetService<DataManager>();
            DataTable dataTable;
            ScriptArgumentExpressionValue expressionValue = this.argumentValue as ScriptArgumentExpressionValue;

            // An existing expression keeps its own table. New expressions, or those without a
            // table, use the default table.
            if (expressionValue != null && expressionValue.DataTable != null)
            {
                dataTable = expressionValue.DataTable;
            }
            else
            {
                dataTable = dataManager.Tables.DefaultTableReference;
            }

            ExecuteParametersExpression expression = new ExecuteParametersExpression(dataTable);
            // The dialog starts from the expression currently shown, which is empty when switching
            // from a literal or a property that was not simple.
            expression.Expression = this.expressionTextBox.Text;
            expression.AllowColumnName = false;
            expression.SetDataTypeFilter(new[] { this.scriptParameterType.DataType });

            using (ExpressionDialog expressionDialog = new ExpressionDialog(Properties.Resources.EditExpressionDialogTitle, expression, dataManager))
            {
                if (expressionDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    ScriptArgumentExpressionValue newExpressionValue =
                        new ScriptArgumentExpressionValue(expression.Expression, expression.SourceTable as DataTable);

                    UpdateArgumentValue(newExpressionValue.Expression, newExpressionValue);
                    this.expressionTextBox.Text = newExpressionValue.Expression;
                }
            }
        }

        /// <summary>
        /// The expression and property boxes are read-only, so only the two dialogs change them.
        /// The value radio button starts checked, all three radio buttons share one CheckedChanged
        /// handler, and the error icon never blinks.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptArgumentValueControl));
            this.defaultValuePanel = new System.Windows.Forms.Panel();
            this.editExpressionButton = new System.Windows.Forms.Button();
            this.expressionTextBox = new System.Windows.Forms.TextBox();
            this.expressionRadioButton = new System.Windows.Forms.RadioButton();
            this.valueRadioButton = new System.Windows.Forms.RadioButton();
            this.propertyRadioButton = new System.Windows.Forms.RadioButton();
            this.valueTextBox = new System.Windows.Forms.TextBox();
            this.propertyValueTextBox = new System.Windows.Forms.TextBox();
            this.selectPropertyButton = new System.Windows.Forms.Button();
            this.selectValuePanel = new System.Windows.Forms.Panel();
            this.selectValueLabel = new System.Windows.Forms.Label();
            this.selectValueComboBox = new System.Windows.Forms.ComboBox();
            this.valueErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.defaultValuePanel.SuspendLayout();
            this.selectValuePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.valueErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // defaultValuePanel
            // 
            this.defaultValuePanel.Controls.Add(this.editExpressionButton);
            this.defaultValuePanel.Controls.Add(this.expressionTextBox);
            this.defaultValuePanel.Controls.Add(this.expressionRadioButton);
            this.defaultValuePanel.Controls.Add(this.valueRadioButton);
            this.defaultValuePanel.Controls.Add(this.propertyRadioButton);
            this.defaultValuePanel.Controls.Add(this.valueTextBox);
            this.defaultValuePanel.Controls.Add(this.propertyValueTextBox);
            this.defaultValuePanel.Controls.Add(this.selectPropertyButton);
            resources.ApplyResources(this.defaultValuePanel, "defaultValuePanel");
            this.defaultValuePanel.Name = "defaultValuePanel";
            // 
            // editExpressionButton
            // 
            resources.ApplyResources(this.editExpressionButton, "editExpressionButton");
            this.editExpressionButton.Name = "editExpressionButton";
            this.editExpressionButton.UseVisualStyleBackColor = true;
            this.editExpressionButton.Click += new System.EventHandler(this.EditExpressionButton_Click);
            // 
            // expressionTextBox
            // 
            resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
            this.expressionTextBox.Name = "expressionTextBox";
            this.expressionTextBox.ReadOnly = true;
            // 
            // expressionRadioButton
            // 
            resources.ApplyResources(this.expressionRadioButton, "expressionRadioButton");
            this.expressionRadioButton.Name = "expressionRadioButton";
            this.expressionRadioButton.UseVisualStyleBackColor = true;
            this.expressionRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // valueRadioButton
            // 
            resources.ApplyResources(this.valueRadioButton, "valueRadioButton");
            this.valueRadioButton.Checked = true;
            this.valueRadioButton.Name = "valueRadioButton";
            this.valueRadioButton.TabStop = true;
            this.valueRadioButton.UseVisualStyleBackColor = true;
            this.valueRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // propertyRadioButton
            // 
            resources.ApplyResources(this.propertyRadioButton, "propertyRadioButton");
            this.propertyRadioButton.Name = "propertyRadioButton";
            this.propertyRadioButton.UseVisualStyleBackColor = true;
            this.propertyRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // valueTextBox
            // 
            resources.ApplyResources(this.valueTextBox, "valueTextBox");
            this.valueTextBox.Name = "valueTextBox";
            this.valueTextBox.TextChanged += new System.EventHandler(this.ValueTextBox_TextChanged);
            // 
            // propertyValueTextBox
            // 
            resources.ApplyResources(this.propertyValueTextBox, "propertyValueTextBox");
            this.propertyValueTextBox.Name = "propertyValueTextBox";
            this.propertyValueTextBox.ReadOnly = true;
            // 
            // selectPropertyButton
            // 
            resources.ApplyResources(this.selectPropertyButton, "selectPropertyButton");
            this.selectPropertyButton.Name = "selectPropertyButton";
            this.selectPropertyButton.UseVisualStyleBackColor = true;
            this.selectPropertyButton.Click += new System.EventHandler(this.SelectPropertyButton_Click);
            // 
            // selectValuePanel
            // 
            this.selectValuePanel.Controls.Add(this.selectValueLabel);
            this.selectValuePanel.Controls.Add(this.selectValueComboBox);
            resources.ApplyResources(this.selectValuePanel, "selectValuePanel");
            this.selectValuePanel.Name = "selectValuePanel";
            // 
            // selectValueLabel
            // 
            resources.ApplyResources(this.selectValueLabel, "selectValueLabel");
            this.selectValueLabel.Name = "selectValueLabel";
            // 
            // selectValueComboBox
            // 
            resources.ApplyResources(this.selectValueComboBox, "selectValueComboBox");
            this.selectValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.selectValueComboBox.FormattingEnabled = true;
            this.selectValueComboBox.Name = "selectValueComboBox";
            this.selectValueComboBox.SelectedIndexChanged += new System.EventHandler(this.SelectValueComboBox_SelectedIndexChanged);
            // 
            // valueErrorProvider
            // 
            this.valueErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.valueErrorProvider.ContainerControl = this;
            // 
            // dataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // ScriptArgumentValueControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.defaultValuePanel);
            this.Controls.Add(this.selectValuePanel);
            this.MinimumSize = new System.Drawing.Size(400, 135);
            this.Name = "ScriptArgumentValueControl";
            this.defaultValuePanel.ResumeLayout(false);
            this.defaultValuePanel.PerformLayout();
            this.selectValuePanel.ResumeLayout(false);
            this.selectValuePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.valueErrorProvider)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
