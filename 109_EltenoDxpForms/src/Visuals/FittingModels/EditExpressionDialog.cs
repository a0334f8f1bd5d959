/*
 * Edits an expression in a modal form: the user picks variables (visible table columns plus a
 * fixed "x") and functions (the table's column and aggregation methods), and each pick is inserted
 * at the caret of the expression box. Construction fills the expression first, then the variables,
 * then the function sections. Every change to the expression text runs CurveExpressionValidator,
 * which sets the status line and enables OK only for a valid expression. The function list is
 * rebuilt from the selected category and the applied search text, which typing updates through a
 * restartable timer.
 */
namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    using Elteno.Dxp.Application.Visuals.FittingModels;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Forms.Application;
    using Elteno.Dxp.Forms.Data.Ncfe;
    using Elteno.Dxp.Forms.Data.Transformations.Common;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Search;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;

    /// <summary>
    /// A dialog for building an expression.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EditExpressionDialog : Form
    {
        #region Private fields

        /// <summary>
        /// Trimmed search text last applied to the function list; null or empty means unfiltered,
        /// and it is compared with the box text to skip needless refreshes.
        /// </summary>
        private string searchExpression;

        /// <summary>
        /// Supplies the variable columns, the method registry for the function list, and the
        /// context for validation.
        /// </summary>
        private readonly DataTable dataTable;

        /// <summary>
        /// Passed only to the validator; unlike the data table it is not null-checked.
        /// </summary>
        private readonly GlobalMethodRegistry globalMethodRegistry;

        /// <summary>
        /// Section names in display order, kept parallel to the keys of sectionsDictionary and
        /// copied into the category box.
        /// </summary>
        private readonly List<string> sections = new List<string>();

        /// <summary>
        /// Methods per section; every method is held both in its own section's list and in the
        /// all-methods list.
        /// </summary>
        private readonly Dictionary<string, List<IPublicMethod>> sectionsDictionary = new Dictionary<string, List<IPublicMethod>>();

        #endregion

        #region Designer fields

        private System.ComponentModel.IContainer components;

        private Button helpButton;

        private Button cancelButton;

        private Button okButton;

        private GroupBox variablesGroupBox;

        private GroupBox functionsGroupBox;

        private Label functionCategoryLabel;

        private ComboBox categoryComboBox;

        private ToolTipListBox functionsListBox;

        private TextBox searchTextBox;

        private Label functionLabel;

        private Label functionDescriptionLabel;

        private TextBox descriptionTextBox;

        private Button insertFunctionButton;

        private Button insertVariableButton;

        private ToolTipListBox availableVariablesListBox;

        private Label availableVariablesLabel;

        private TableLayoutPanel tableLayoutPanel;

        private Label curveExpressionLabel;

        private TextBox statusTextBox;

        private Label statusLabel;

        private TextBox expressionTextBox;

        private DxpHelpProvider helpProvider;

        /// <summary>
        /// Delays searching until typing pauses; no Interval is set here, so the Timer default
        /// applies.
        /// </summary>
        private System.Windows.Forms.Timer searchTimer;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the expression that the user has specified.
        /// </summary>
        /// <value>The expression that the user has specified.</value>
        public string Expression => this.expressionTextBox.Text;

        #endregion

        #region Construction and disposal

        /// <summary>
        /// Only builds the controls; the public constructor chains here so that the controls exist
        /// before Populate fills them.
        /// </summary>
        private EditExpressionDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of <see cref="EditExpressionDialog"/>.
        /// </summary>
        /// <param name="dataTable">The data table to operate on.</param>
        /// <param name="expression">The expression to edit.</param>
        /// <param name="globalMethodRegistry">The registry of global methods used for validation.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataTable"/> is <c>null</c>.</exception>
        public EditExpressionDialog(DataTable dataTable, string expression, GlobalMethodRegistry globalMethodRegistry)
            : this()
        {
            // Populate must run after both fields are set, because filling the expression box runs
            // validation against them.
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);

            this.dataTable = dataTable;
            this.globalMethodRegistry = globalMethodRegistry;

            this.Populate(expression);
        }

        /// <summary>
        /// Releases the resources used by the dialog.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the search timer, so disposing it also releases the timer.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: text, sizes and positions come from the resource file, and the event
        /// wiring here is what connects each handler below.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EditExpressionDialog));
            this.helpButton = new Button();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.variablesGroupBox = new GroupBox();
            this.insertVariableButton = new Button();
            this.availableVariablesListBox = new ToolTipListBox();
            this.availableVariablesLabel = new Label();
            this.functionsGroupBox = new GroupBox();
            this.insertFunctionButton = new Button();
            this.functionDescriptionLabel = new Label();
            this.descriptionTextBox = new MultilineTextbox();
            this.categoryComboBox = new ComboBox();
            this.functionsListBox = new ToolTipListBox();
            this.searchTextBox = new TextBox();
            this.functionLabel = new Label();
            this.functionCategoryLabel = new Label();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.curveExpressionLabel = new Label();
            this.statusTextBox = new TextBox();
            this.statusLabel = new Label();
            this.expressionTextBox = new MultilineTextbox();
            this.searchTimer = new System.Windows.Forms.Timer(this.components);
            this.helpProvider = new DxpHelpProvider();
            this.variablesGroupBox.SuspendLayout();
            this.functionsGroupBox.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();

            // helpButton
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.helpButton_Click);

            // cancelButton
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;

            // okButton
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;

            // variablesGroupBox
            resources.ApplyResources(this.variablesGroupBox, "variablesGroupBox");
            this.variablesGroupBox.Controls.Add(this.insertVariableButton);
            this.variablesGroupBox.Controls.Add(this.availableVariablesListBox);
            this.variablesGroupBox.Controls.Add(this.availableVariablesLabel);
            this.variablesGroupBox.Name = "variablesGroupBox";
            this.variablesGroupBox.TabStop = false;

            // insertVariableButton
            resources.ApplyResources(this.insertVariableButton, "insertVariableButton");
            this.insertVariableButton.Name = "insertVariableButton";
            this.insertVariableButton.UseVisualStyleBackColor = true;
            this.insertVariableButton.Click += new EventHandler(this.insertColumnButton_Click);

            // availableVariablesListBox
            resources.ApplyResources(this.availableVariablesListBox, "availableVariablesListBox");
            this.availableVariablesListBox.FormattingEnabled = true;
            this.availableVariablesListBox.Name = "availableVariablesListBox";
            this.availableVariablesListBox.DoubleClick += new EventHandler(this.availableColumnsListBox_DoubleClick);

            // availableVariablesLabel
            resources.ApplyResources(this.availableVariablesLabel, "availableVariablesLabel");
            this.availableVariablesLabel.Name = "availableVariablesLabel";

            // functionsGroupBox
            resources.ApplyResources(this.functionsGroupBox, "functionsGroupBox");
            this.functionsGroupBox.Controls.Add(this.insertFunctionButton);
            this.functionsGroupBox.Controls.Add(this.functionDescriptionLabel);
            this.functionsGroupBox.Controls.Add(this.descriptionTextBox);
            this.functionsGroupBox.Controls.Add(this.categoryComboBox);
            this.functionsGroupBox.Controls.Add(this.functionsListBox);
            this.functionsGroupBox.Controls.Add(this.searchTextBox);
            this.functionsGroupBox.Controls.Add(this.functionLabel);
            this.functionsGroupBox.Controls.Add(this.functionCategoryLabel);
            this.functionsGroupBox.Name = "functionsGroupBox";
            this.functionsGroupBox.TabStop = false;

            // insertFunctionButton
            resources.ApplyResources(this.insertFunctionButton, "insertFunctionButton");
            this.insertFunctionButton.MaximumSize = new System.Drawing.Size(150, 23);
            this.insertFunctionButton.MinimumSize = new System.Drawing.Size(150, 23);
            this.insertFunctionButton.Name = "insertFunctionButton";
            this.insertFunctionButton.UseVisualStyleBackColor = true;
            this.insertFunctionButton.Click += new EventHandler(this.insertFunctionButton_Click);

            // functionDescriptionLabel
            resources.ApplyResources(this.functionDescriptionLabel, "functionDescriptionLabel");
            this.functionDescriptionLabel.Name = "functionDescriptionLabel";

            // descriptionTextBox
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.ReadOnly = true;
            this.descriptionTextBox.TabStop = false;

            // categoryComboBox
            resources.ApplyResources(this.categoryComboBox, "categoryComboBox");
            this.categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.categoryComboBox.Name = "categoryComboBox";
            this.categoryComboBox.SelectedIndexChanged += new EventHandler(this.categoryComboBox_SelectedIndexChanged);

            // functionsListBox
            resources.ApplyResources(this.functionsListBox, "functionsListBox");
            this.functionsListBox.DisplayMember = "Name";
            this.functionsListBox.Name = "functionsListBox";
            this.functionsListBox.MouseDoubleClick += new MouseEventHandler(this.functionsListBox_MouseDoubleClick);
            this.functionsListBox.SelectedIndexChanged += new EventHandler(this.functionsListBox_SelectedIndexChanged);

            // searchTextBox
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.TextChanged += new EventHandler(this.searchTextBox_TextChanged);
            this.searchTextBox.Leave += new EventHandler(this.searchTextBox_Leave);
            this.searchTextBox.Enter += new EventHandler(this.searchTextBox_Enter);

            // functionLabel
            resources.ApplyResources(this.functionLabel, "functionLabel");
            this.functionLabel.Name = "functionLabel";

            // functionCategoryLabel
            resources.ApplyResources(this.functionCategoryLabel, "functionCategoryLabel");
            this.functionCategoryLabel.Name = "functionCategoryLabel";

            // tableLayoutPanel
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.variablesGroupBox, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.functionsGroupBox, 1, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";

            // curveExpressionLabel
            resources.ApplyResources(this.curveExpressionLabel, "curveExpressionLabel");
            this.curveExpressionLabel.Name = "curveExpressionLabel";

            // statusTextBox
            resources.ApplyResources(this.statusTextBox, "statusTextBox");
            this.statusTextBox.Name = "statusTextBox";
            this.statusTextBox.ReadOnly = true;
            this.statusTextBox.TabStop = false;

            // statusLabel
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";

            // expressionTextBox
            this.expressionTextBox.AcceptsReturn = true;
            this.expressionTextBox.AcceptsTab = true;
            resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
            this.expressionTextBox.Name = "expressionTextBox";
            this.expressionTextBox.TextChanged += new EventHandler(this.expressionTextBox_TextChanged);

            // searchTimer
            this.searchTimer.Tick += new EventHandler(this.searchTimer_Tick);

            // helpProvider
            resources.ApplyResources(this.helpProvider, "helpProvider");

            // EditExpressionDialog
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.statusTextBox);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.expressionTextBox);
            this.Controls.Add(this.curveExpressionLabel);
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditExpressionDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.HelpRequested += new HelpEventHandler(this.EditExpressionDialog_HelpRequested);
            this.variablesGroupBox.ResumeLayout(false);
            this.variablesGroupBox.PerformLayout();
            this.functionsGroupBox.ResumeLayout(false);
            this.functionsGroupBox.PerformLayout();
            this.tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The expression is filled first so that the status and OK button reflect the starting
        /// text before the lists are built.
        /// </summary>
        private void Populate(string expression)
        {
            this.PopulateExpression(expression);
            this.PopulateAvailableColumns();
            this.PopulateFunctions();
        }

        /// <summary>
        /// A column named "x" in any letter case is left out, so the only list item with that name
        /// is the fixed x item added at the end.
        /// </summary>
        private void PopulateAvailableColumns()
        {
            foreach (DataColumn dataColumn in this.dataTable.Columns)
            {
                if (dataColumn.Visible == false)
                {
                    continue;
                }

                if (dataColumn.Name.Equals("x", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                this.availableVariablesListBox.Items.Add(new DataColumnListBoxItem(dataColumn));
            }

            this.availableVariablesListBox.Items.Add(new XAxisListBoxItem());
        }

        private void PopulateFunctions()
        {
            // Only column and aggregation methods are offered; the list is materialised once for
            // duplicate removal.
            var columnMethods = this.dataTable.Capabilites.MethodRegistry.GetPublicMethods(
                    DataMethodCategory.ColumnMethod, 
                    DataMethodCategory.AggregationMethod)
                .ToList();

            // Selecting the first section inside PopulateSections already fills the function list
            // while searchExpression is still null, which UpdateFunctionsList treats like empty.
            this.PopulateSections(columnMethods);

            this.searchExpression = string.Empty;
            // Puts the placeholder text in the frame colour into the search box; the timer this
            // starts does nothing unless the box has focus.
            this.SetSearchText(true);
        }

        private void PopulateSections(List<IPublicMethod> methods)
        {
            // Methods are first reduced to one per name, so for two methods named "Sum" in
            // different sections only the later one is kept and shown, in its own section only.
            foreach (IPublicMethod method in this.RemoveDuplicates(methods).Values)
            {
                this.AddMethod(method.Section, method);
            }

            this.SortMethods();

            foreach (string s in this.sections)
            {
                this.categoryComboBox.Items.Add(s);
            }

            // Setting index 0 raises SelectedIndexChanged, which fills the function list; with no
            // methods the combo box and list stay empty.
            if (this.categoryComboBox.Items.Count > 0)
            {
                this.categoryComboBox.SelectedIndex = 0;
            }
        }

        private void PopulateExpression(string expression)
        {
            this.expressionTextBox.Text = expression;
            // Called explicitly because assigning a text equal to the current one raises no
            // TextChanged, so an empty starting expression would otherwise never be validated.
            this.expressionTextBox_TextChanged(this.expressionTextBox, EventArgs.Empty);
            // Places the caret after the text so that insertions append by default.
            this.expressionTextBox.SelectionStart = this.expressionTextBox.Text.Length;
        }

        /// <summary>
        /// Later entries overwrite earlier ones under the same Name, so the last method of each
        /// name wins.
        /// </summary>
        private Dictionary<string, IPublicMethod> RemoveDuplicates(List<IPublicMethod> allPublicMethods)
        {
            Dictionary<string, IPublicMethod> addedMethods = new Dictionary<string, IPublicMethod>(allPublicMethods.Count);
            foreach (IPublicMethod method in allPublicMethods)
            {
                addedMethods[method.Name] = method;
            }

            return addedMethods;
        }

        private void SortMethods()
        {
            // Sections are compared with the all-methods display name as the comparer's fixed
            // list.
            IComparer<string> sectionsComparer =
                new OrderedListComparer<string>(new[] { Properties.Resources.AllMethods_DisplayName });

            this.sections.Sort(sectionsComparer);

            // Methods are compared by Name, with the operator symbols given as the fixed list; the
            // same comparer sorts every section, including the all-methods one.
            IComparer<IPublicMethod> publicMethodComparer =
                new ConvertingOrderedListComparer<IPublicMethod, string>(
                    new OrderedListComparer<string>(new[] { "+", "-", "*", "/", "&", "%" }), 
                    method => method.Name);

            foreach (List<IPublicMethod> methods in this.sectionsDictionary.Values)
            {
                methods.Sort(publicMethodComparer);    
            }
        }

        /// <summary>
        /// The all-methods section is created on the first call, so with a first method in
        /// "Statistics" the sections become all-methods, then "Statistics".
        /// </summary>
        private void AddMethod(string sectionName, IPublicMethod method)
        {
            string allSectionName = Properties.Resources.AllMethods_DisplayName;

            if (this.sectionsDictionary.ContainsKey(allSectionName) == false)
            {
                this.sections.Add(allSectionName);
                this.sectionsDictionary.Add(allSectionName, new List<IPublicMethod>());
            }

            if (this.sectionsDictionary.ContainsKey(sectionName) == false)
            {
                this.sections.Add(sectionName);
                this.sectionsDictionary.Add(sectionName, new List<IPublicMethod>());
            }

            this.sectionsDictionary[allSectionName].Add(method);
            this.sectionsDictionary[sectionName].Add(method);
        }

        #endregion

        #region Variables

        private void InsertColumn()
        {
            string columnString = this.GetSelectedColumnsString();

            // Paste replaces any selected text and leaves the caret after the inserted text.
            this.expressionTextBox.Paste(columnString);

            // The caret is read before Focus and written back afterwards, so giving the box focus
            // cannot move it away from the insertion point.
            int selectionStart = this.expressionTextBox.SelectionStart;

            this.expressionTextBox.Focus();
            this.expressionTextBox.DeselectAll();
            this.expressionTextBox.SelectionStart = selectionStart;
        }

        /// <summary>
        /// Joins the expression text of all selected variables with commas, so picking x and then a
        /// column gives "x," followed by the escaped column name; with nothing selected it returns
        /// an empty string.
        /// </summary>
        private string GetSelectedColumnsString()
        {
            bool firstColumn = true;

            var stringBuilder = new StringBuilder();

            var selectedVariables = new List<ListBoxItem>();

            foreach (var item in this.availableVariablesListBox.SelectedItems)
            {
                // Items that are not ListBoxItem are skipped, though only ListBoxItem subclasses
                // are ever added.
                var listBoxItem = item as ListBoxItem;
                if (listBoxItem != null)
                {
                    selectedVariables.Add(listBoxItem);
                }
            }

            foreach (ListBoxItem listBoxItem in selectedVariables)
            {
                if (firstColumn)
                {
                    firstColumn = false;
                }
                else
                {
                    stringBuilder.Append(',');
                }

                stringBuilder.Append(listBoxItem.ExpressionText);
            }

            return stringBuilder.ToString();
        }

        #endregion

        #region Functions

        private void InsertFunction()
        {
            var functionMethod = this.functionsListBox.SelectedItem as IPublicMethod;

            if (functionMethod == null || string.IsNullOrEmpty(functionMethod.Name))
            {
                return;
            }

            string functionString;
            int positionOffset;

            // A method implementing IInsertExpression supplies its own text and caret offset
            // instead of the plain call form.
            var insertExpression = functionMethod as IInsertExpression;
            if (insertExpression != null)
            {
                functionString = insertExpression.ExpressionString;
                positionOffset = insertExpression.InsertionPoint;
            }
            else
            {
                functionString = functionMethod.Name + "()";
                // For "Sum", "Sum()" is pasted and the caret, which lands after ")", is moved back
                // one place to sit between the parentheses.
                positionOffset = -1;
            }

            this.expressionTextBox.Paste(functionString);

            this.expressionTextBox.DeselectAll();
            // The offset counts from the end of the pasted text.
            this.expressionTextBox.SelectionStart += positionOffset;

            // Same capture and restore as in InsertColumn, keeping the caret where the offset put
            // it after focusing.
            int selection = this.expressionTextBox.SelectionStart;
            this.expressionTextBox.Focus();
            this.expressionTextBox.DeselectAll();
            this.expressionTextBox.SelectionStart = selection;
        }

        private void UpdateFunctionsList()
        {
            // The list is cleared first, so an unknown section leaves it empty.
            this.functionsListBox.Items.Clear();

            string sectionName = (string)this.categoryComboBox.SelectedItem;

            if (!this.sectionsDictionary.ContainsKey(sectionName))
            {
                return;
            }

            // Null or empty search text is replaced by "*" before it reaches SetMethods.
            var searchExpression = "*";
            if (!string.IsNullOrEmpty(this.searchExpression))
            {
                searchExpression = this.searchExpression;
            }

            this.SetMethods(sectionName, searchExpression);

            // Selecting the first entry raises SelectedIndexChanged, which shows that method's
            // description.
            if (this.functionsListBox.Items.Count > 0)
            {
                this.functionsListBox.SelectedIndex = 0;
            }
        }

        private void SetMethods(string sectionName, string searchExpression)
        {
            // The text is normalised before parsing; if parsing throws an ExpressionException, se
            // stays null and the whole section is listed unfiltered.
            var seExpr = ExpressionParser.FixColumnSearchExpression(searchExpression);

            SearchExpression se = null;
            try
            {
                se = ExpressionParser.ParseColumnSearchExpression(seExpr);
            }
            catch (ExpressionException)
            {
                /* Just continue with all methods */
            }

            // Add the search results of the names first

            var searchableMethods = new List<ExpressionBase.SearchableMethod>();

            foreach (var method in this.sectionsDictionary[sectionName])
            {
                // With no usable search the section is listed in its sorted order and
                // searchableMethods is never used.
                if (string.IsNullOrEmpty(searchExpression) || se == null)
                {
                    this.functionsListBox.Items.Add(method);
                }
                else
                {
                    searchableMethods.Add(new ExpressionBase.SearchableMethod(method, false));
                }
            }

            if (string.IsNullOrEmpty(searchExpression) || se == null)
            {
                return;
            }

            // Names are unique after duplicate removal, so recording names is enough to keep a
            // method from being listed twice.
            var set = new Set<string>();
            foreach (var result in SearchableCollection.FindAll(se, searchableMethods))
            {
                this.functionsListBox.Items.Add(result.Method);
                set.Add(result.Method.Name);
            }

            // Then add the search results of the description, but only those that have not matched the name

            searchableMethods = new List<ExpressionBase.SearchableMethod>();

            // For the search "sum", Sum is listed in the name pass, and a method that only
            // mentions sum in its description follows it here.
            foreach (var method in this.sectionsDictionary[sectionName])
            {
                if (set.Contains(method.Name) == false)
                {
                    searchableMethods.Add(new ExpressionBase.SearchableMethod(method, true));
                }
            }

            foreach (var result in SearchableCollection.FindAll(se, searchableMethods))
            {
                this.functionsListBox.Items.Add(result.Method);
            }
        }

        /// <summary>
        /// True writes the placeholder; false removes the text only when it equals the placeholder
        /// exactly, so user text is kept, and turns it black.
        /// </summary>
        private void SetSearchText(bool hasFocus)
        {
            if (hasFocus)
            {
                this.searchTextBox.Text = Properties.Resources.TypeToSearch;
                this.searchTextBox.ForeColor = Elteno.Dxp.Framework.Utilities.GlobalColors.Frame.ToColor();
            }
            else
            {
                if (this.searchTextBox.Text == Properties.Resources.TypeToSearch)
                {
                    this.searchTextBox.Clear();
                }

                this.searchTextBox.ForeColor = System.Drawing.Color.Black;
            }
        }

        #endregion

        #region Control event handlers

        /// <summary>
        /// Each keystroke restarts the timer, so the search runs once typing has paused for one
        /// interval.
        /// </summary>
        private void searchTextBox_TextChanged(object sender, EventArgs e)
        {
            this.searchTimer.Stop();
            this.searchTimer.Start();
            this.searchTimer.Enabled = true;
        }

        /// <summary>
        /// Clears the placeholder as the user enters the box so that typing starts from empty.
        /// </summary>
        private void searchTextBox_Enter(object sender, EventArgs e)
        {
            this.SetSearchText(false);
        }

        private void searchTextBox_Leave(object sender, EventArgs e)
        {
            // The trimmed text is stored without refreshing the list; an empty result puts the
            // placeholder back.
            this.searchExpression = this.searchTextBox.Text.Trim();
            if (string.IsNullOrEmpty(this.searchExpression) == true)
            {
                this.SetSearchText(true);
            }
        }

        private void searchTimer_Tick(object sender, EventArgs e)
        {
            // The timer is one-shot: it stops on every tick until the next text change starts it
            // again.
            this.searchTimer.Stop();
            this.searchTimer.Enabled = false;

            // The focus check keeps the placeholder, which is written while the box is unfocused,
            // from being applied as a search.
            if (this.searchTextBox.ContainsFocus)
            {
                if (this.searchExpression != this.searchTextBox.Text.Trim())
                {
                    this.searchExpression = this.searchTextBox.Text.Trim();
                    this.UpdateFunctionsList();
                }
            }
        }

        private void categoryComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateFunctionsList();
        }

        private void insertFunctionButton_Click(object sender, EventArgs e)
        {
            this.InsertFunction();
        }

        private void functionsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only an IPublicMethod selection changes the description; otherwise the previous text
            // stays.
            var functionMethod = this.functionsListBox.SelectedItem as IPublicMethod;
            if (functionMethod != null)
            {
                this.descriptionTextBox.Text = functionMethod.Description;
            }
        }

        private void functionsListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.InsertFunction();
        }

        private void expressionTextBox_TextChanged(object sender, EventArgs e)
        {
            string errorMessage;
            // Runs on every edit, including programmatic pastes from the insert actions, so the
            // status always matches the current text.
            var isValid = CurveExpressionValidator.IsExpressionValid(this.dataTable, this.globalMethodRegistry, this.expressionTextBox.Text, out errorMessage);

            if (isValid)
            {
                this.statusTextBox.Text = Properties.Resources.EditCurveDialogStatusOK;
            }
            else
            {
                this.statusTextBox.Text = errorMessage;
            }

            // OK is the AcceptButton as well, and it is enabled only while the expression is
            // valid.
            this.okButton.Enabled = isValid;
        }

        /// <summary>
        /// The insert button and a double-click on the variable list both insert the current
        /// selection.
        /// </summary>
        private void insertColumnButton_Click(object sender, EventArgs e)
        {
            this.InsertColumn();
        }

        private void availableColumnsListBox_DoubleClick(object sender, EventArgs e)
        {
            this.InsertColumn();
        }

        #endregion

        #region Help

        private void helpButton_Click(object sender, EventArgs e)
        {
            this.ShowHelp();
        }

        private void EditExpressionDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            this.ShowHelp();
        }

        /// <summary>
        /// Uses the help namespace, navigator and keyword that InitializeComponent loaded from
        /// resources, so the button and F1 open the same topic.
        /// </summary>
        private void ShowHelp()
        {
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        #endregion

        #region Private helper classes

        /// <summary>
        /// The list box shows ToString, which returns DisplayName, while insertion uses
        /// ExpressionText, so what is shown and what is inserted may differ.
        /// </summary>
        private abstract class ListBoxItem
        {
            public abstract string DisplayName { get; }

            public abstract string ExpressionText { get; }

            public override string ToString()
            {
                return this.DisplayName;
            }
        }

        private class DataColumnListBoxItem : ListBoxItem
        {
            private readonly IDataColumn column;

            public DataColumnListBoxItem(IDataColumn column)
            {
                this.column = column;
            }

            public override string DisplayName => this.column.Properties.Name;

            /// <summary>
            /// The plain column name is shown, but the escaped form is inserted so that names the
            /// parser cannot read as-is stay valid identifiers.
            /// </summary>
            public override string ExpressionText => ExpressionUtilities.EscapeIdentifier(this.column.Properties.Name);
        }

        /// <summary>
        /// The x variable has no backing column, and it stands in for any column named "x" that
        /// PopulateAvailableColumns left out.
        /// </summary>
        private class XAxisListBoxItem : ListBoxItem
        {
            public override string DisplayName => "x";

            public override string ExpressionText => "x";
        }

        #endregion
    }
}
