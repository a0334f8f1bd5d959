/*
 * Lets the user create or edit a coloring by choosing which table categories it applies to, using
 * two bound grids: available categories on one side and selected categories on the other.
 * CreateGrouping or EditGrouping must be called before the form is shown; each fills the shared
 * lists from the category-to-rule-type dictionary and then calls InitGridViews to bind the grids
 * and attach the sort and double-click handlers. The add, remove and double-click handlers move
 * DisplayItem objects between the two lists, and UpdateButtonStates is called after each change.
 * On OK the name and the rule types are validated, and then the coloring and its category mappings
 * are written inside one transaction of the ColoringCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

    /// <summary>
    /// The GroupingsDialog
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class GroupingsDialog : Form
    {
        #region Fields

        /// <summary>
        /// Collection that the dialog reads category mappings from and writes them to on OK.
        /// </summary>
        private ColoringCollection colorings;
        /// <summary>
        /// Stays null when the dialog is opened through CreateGrouping; OkButton_Click and
        /// ValidateSelectedCategories use null to tell creation from editing.
        /// </summary>
        private Coloring coloring;

        //Available table columns, not in the grouping
        private readonly BindingList<DisplayItem> avaliableColumns;
        //Selected columns, belonging in the grouping
        private readonly BindingList<DisplayItem> selectedColumns;

        //Available table columns with rule types
        IDictionary<CategoryKey, ColorRuleType> categoryToRuleTypeDictionary;
        //Available table columns with translated display names
        CrossTableMasterDetailsControl.CategoryToDisplayName categoryToDisplayName;

        /// <summary>
        /// Owns the error provider, so disposing it in Dispose also disposes the error provider.
        /// </summary>
        private IContainer components;
        private Button addButton;
        private Button removeButton;
        private Button removeAllButton;
        private Button helpButton;
        private Button cancelButton;
        private Button okButton;
        private Label availableLabel;
        private Label selectedLabel;
        private Label label3;
        private TextBox groupNameTextBox;
        private ErrorProvider errorProvider;
        private DxpHelpProvider helpProvider;
        private Panel panel1;
        private DataGridView avaliableColumnsDataGridView;
        private DataGridViewTextBoxColumn nameColumn;
        private Panel panel2;
        private DataGridView selectedColumnsDataGridView;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupingsDialog"/> class.
        /// </summary>
        public GroupingsDialog()
        {
            InitializeComponent();

            // Both lists start empty and are filled only by CreateGrouping or EditGrouping.
            avaliableColumns = new BindingList<DisplayItem>();
            selectedColumns = new BindingList<DisplayItem>();
        }

        #endregion

        #region Exposed methods

        /// <summary>
        /// Called to create a new Grouping
        /// </summary>
        internal void CreateGrouping(ColoringCollection colorings, IDictionary<CategoryKey, ColorRuleType> categoryToRuleTypeDictionary,
                                   CrossTableMasterDetailsControl.CategoryToDisplayName categoryToDisplayName)
        {
            // Leaves coloring null, so OK creates a new coloring instead of editing one.
            this.categoryToRuleTypeDictionary = categoryToRuleTypeDictionary;
            this.categoryToDisplayName = categoryToDisplayName;
            Text = Properties.Resources.MasterDetailsDialogAddScheme;

            this.colorings = colorings;
            groupNameTextBox.Text = Properties.Resources.ColorDefaultTitle;

            // Every category whose rule type is not NotDefined becomes available, in the
            // dictionary's enumeration order; nothing is selected yet.
            foreach (var item in categoryToRuleTypeDictionary)
            {
                if (item.Value != ColorRuleType.NotDefined)
                    avaliableColumns.Add(new DisplayItem(item.Key, item.Value, this.categoryToDisplayName.GetDisplayName(item.Key)));
            }

            InitGridViews();
        }

        /// <summary>
        /// Called to edit an existing Grouping from the grouping settings dialog
        /// </summary>
        internal void EditGrouping(ColoringCollection colorings, IDictionary<CategoryKey, ColorRuleType> categoryToRuleTypeDictionary,
                                   CrossTableMasterDetailsControl.CategoryToDisplayName categoryToDisplayName, Coloring coloring)
        {
            this.categoryToRuleTypeDictionary = categoryToRuleTypeDictionary;
            this.categoryToDisplayName = categoryToDisplayName;
            Text = Properties.Resources.MasterDetailsDialogEditScheme;

            this.colorings = colorings;
            this.coloring = coloring;
            groupNameTextBox.Text = this.coloring.DisplayName;

            // Each category already mapped to the coloring is preselected and given the coloring's
            // own RuleType rather than the dictionary entry; if that rule type is NotDefined, no
            // category is preselected.
            foreach (CategoryKey  category in this.colorings.GetCategoriesForColoring(coloring))
            {
                ColorRuleType ruleType = coloring.RuleType;

                if (ruleType == ColorRuleType.NotDefined)
                    continue;

                selectedColumns.Add(new DisplayItem(category, ruleType, this.categoryToDisplayName.GetDisplayName(category)));
            }
            // Runs after the selected list is filled, so categories already in the grouping are
            // left out of the available list.
            UpdateAvailableColumns();
            InitGridViews();
        }

        /// <summary>
        /// Linear scan using Equals on the keys, so its cost grows with the number of selected
        /// items.
        /// </summary>
        private bool IsCategorySelected(CategoryKey key)
        {
            foreach (var item in selectedColumns)
            {
                if (item.Key.Equals(key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the whole available list from the dictionary instead of adjusting it, so any
        /// sort order the user applied to the available grid is lost.
        /// </summary>
        private void UpdateAvailableColumns()
        {
            avaliableColumns.Clear();
            foreach (var item in categoryToRuleTypeDictionary)
            {
                if (item.Value != ColorRuleType.NotDefined && !IsCategorySelected(item.Key))
                    avaliableColumns.Add(new DisplayItem(item.Key, item.Value, categoryToDisplayName.GetDisplayName(item.Key)));
            }
        }

        /// <summary>
        /// Clearing the designer columns lets the binding generate one column per public
        /// DisplayItem property; the indexes 0 and 1 used below are the display name and rule type
        /// columns.
        /// </summary>
        private void InitGridViews()
        {
            avaliableColumnsDataGridView.Columns.Clear();
            avaliableColumnsDataGridView.ColumnHeadersVisible = true;
            avaliableColumnsDataGridView.DataSource = avaliableColumns;
            avaliableColumnsDataGridView.Columns[0].HeaderText = Properties.Resources.GroupingsDialogName;
            avaliableColumnsDataGridView.Columns[0].SortMode = DataGridViewColumnSortMode.Programmatic;
            avaliableColumnsDataGridView.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.None;
            avaliableColumnsDataGridView.Columns[1].HeaderText = Properties.Resources.GroupingsDialogDataType;
            avaliableColumnsDataGridView.Columns[1].SortMode = DataGridViewColumnSortMode.Programmatic;
            avaliableColumnsDataGridView.Columns[1].HeaderCell.SortGlyphDirection = SortOrder.None;
            avaliableColumnsDataGridView.ColumnHeaderMouseClick += ColumnHeaderMouseClick;
            avaliableColumnsDataGridView.CellDoubleClick += AvaliableColumnsDataGridView_CellDoubleClick;

            selectedColumnsDataGridView.Columns.Clear();
            selectedColumnsDataGridView.ColumnHeadersVisible = true;
            selectedColumnsDataGridView.DataSource = selectedColumns;
            selectedColumnsDataGridView.Columns[0].HeaderText = Properties.Resources.GroupingsDialogName;
            selectedColumnsDataGridView.Columns[0].SortMode = DataGridViewColumnSortMode.Programmatic;
            selectedColumnsDataGridView.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.None;
            selectedColumnsDataGridView.Columns[1].HeaderText = Properties.Resources.GroupingsDialogDataType;
            selectedColumnsDataGridView.Columns[1].SortMode = DataGridViewColumnSortMode.Programmatic;
            selectedColumnsDataGridView.Columns[1].HeaderCell.SortGlyphDirection = SortOrder.None;
            selectedColumnsDataGridView.ColumnHeaderMouseClick += ColumnHeaderMouseClick;
            selectedColumnsDataGridView.CellDoubleClick += SelectedColumnsDataGridView_CellDoubleClick;

            UpdateButtonStates();
            // The designer label texts are kept only when the owning visualization is a TablePlot;
            // every other visualization gets the GroupingsDialog label resources.
            if (!(colorings.Context.GetAncestor<Visualization>() is TablePlot))
            {
                availableLabel.Text = Properties.Resources.GroupingsDialogAvailableLabel;
                selectedLabel.Text = Properties.Resources.GroupingsDialogSelectedLabel;
            }
        }

        /// <summary>
        /// Sorts the bound list itself rather than the grid, because both grids use programmatic
        /// sort mode.
        /// </summary>
        private void ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridView senderGrid = sender as DataGridView;
            if (senderGrid == null)
                return;

            List<DisplayItem> sortedItems = new List<DisplayItem>();

            // Both grids are bound to a BindingList<DisplayItem> in InitGridViews, which makes
            // this cast valid.
            BindingList<DisplayItem> list = (BindingList<DisplayItem>) senderGrid.DataSource;
            foreach (DisplayItem item in list)
            {
                sortedItems.Add(item);
            }

            SortOrder sortOrder = senderGrid.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection;
            // The order toggles: no glyph or descending goes to ascending, and ascending goes to
            // descending.
            if (sortOrder == SortOrder.None || sortOrder == SortOrder.Descending)
            {
                // Column 0 converts to false, so sortByKey becomes true and the rows sort by
                // CategoryKey; column 1 converts to true and the rows sort by rule type.
                sortedItems.Sort(new DisplayItemComparer(SortOrder.Ascending, !Convert.ToBoolean(e.ColumnIndex)));
                sortOrder = SortOrder.Ascending;
            }
            else
            {
                sortedItems.Sort(new DisplayItemComparer(SortOrder.Descending, !Convert.ToBoolean(e.ColumnIndex)));
                sortOrder = SortOrder.Descending;
            }

            // Refilling the same BindingList raises list-change events, so the grid redraws in the
            // new order without being rebound.
            list.Clear();
            foreach (var sortedItem in sortedItems)
            {
                list.Add(sortedItem);
            }

            // The glyph is stored on the header cell and read back on the next click to decide the
            // direction.
            senderGrid.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = sortOrder;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow selectedRow in avaliableColumnsDataGridView.SelectedRows)
            {
                // The grid is bound to this list, so a row index is the item's position in the
                // list.
                var selectedColumn = avaliableColumns[selectedRow.Index];
                avaliableColumns.Remove(selectedColumn);
                // Moved items are added to the end of the selected list.
                selectedColumns.Add(selectedColumn);
            }
            UpdateButtonStates();
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in selectedColumnsDataGridView.SelectedRows)
            {
                var selectedColumn = selectedColumns[row.Index];
                selectedColumns.Remove(selectedColumn);
            }
            // Removed items return to the available side through a rebuild from the dictionary, so
            // they appear in dictionary order and not at the end of the list.
            UpdateAvailableColumns();
            UpdateButtonStates();
        }

        private void RemoveAllButton_Click(object sender, EventArgs e)
        {
            // Clears the selection without looking at which rows are highlighted.
            selectedColumns.Clear();
            UpdateAvailableColumns();
            UpdateButtonStates();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Both checks run before the test, so the error icon on the name box is updated even
            // when the rule types also fail.
            bool isColorGroupNameValid = ValidateGroupName();
            bool isSelectionSame = ValidateSelectedCategories();
            if (isColorGroupNameValid && isSelectionSame)
            {
                // Runs all model changes as one transaction on the collection.
                colorings.Transactions.ExecuteTransaction(() =>
                {
                    bool isNewColoring = coloring == null;
                    Coloring currentColoring;
                    if (!isNewColoring)
                    {
                        currentColoring = coloring;
                        // Remove colorings first
                        foreach (CategoryKey colKey in colorings.GetCategoriesForColoring(currentColoring))
                        {
                            colorings.RemoveMapping(colKey);
                        }
                    }
                    else
                    {
                        // A new coloring is named with the trimmed text; for example "  Sales "
                        // becomes "Sales".
                        currentColoring = colorings.AddNew(groupNameTextBox.Text.Trim());
                        ColoringAdapter coloringAdapter = new ColoringAdapter(currentColoring);
                        // A new coloring hosted in a table inside a TablePlot gets white as its
                        // empty color.
                        if (coloringAdapter.HasTableHost && coloringAdapter.TableHost.Context.GetAncestor<TablePlot>() != null)
                            currentColoring.EmptyColor = Color.White;
                    }

                    // The name is assigned only when it differs from the trimmed text.
                    if (currentColoring.DisplayName != groupNameTextBox.Text.Trim())
                        currentColoring.DisplayName = groupNameTextBox.Text.Trim();

                    foreach (DisplayItem item in selectedColumns)
                    {
                        // Removing first detaches a category from any other coloring it was mapped
                        // to before it is mapped to this one.
                        colorings.RemoveMapping(item.Key);
                        colorings.AddMapping(item.Key, currentColoring);
                    }

                    ColoringAdapter currentColoringAdapter = new ColoringAdapter(currentColoring);

                    // A default continuous rule is added only to a new coloring in a TablePlot
                    // table whose rule type is none of SingleColor, None, ConditionalColoring and
                    // NotDefined.
                    if (isNewColoring && currentColoringAdapter.HasTableHost && currentColoringAdapter.TableHost.Context.GetAncestor<TablePlot>() != null && currentColoring.RuleType != ColorRuleType.SingleColor &&
                        currentColoring.RuleType != ColorRuleType.None && currentColoring.RuleType != ColorRuleType.ConditionalColoring && currentColoring.RuleType != ColorRuleType.NotDefined)
                    {
                        currentColoring.AddDefaultContinuousColorRule();
                    }

                    DialogResult = DialogResult.OK;
                });
            }
            else
            {
                // A name error takes priority; the rule-type message is shown only when the name
                // is valid.
                MessageBox.Show(!isColorGroupNameValid ? Properties.Resources.ColorMasterDetailsDialogErrorInvalidName : Properties.Resources.ColorGroupingDialogError,
                                Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1,
                                MessageBoxUtilities.GetMessageBoxOptions(this));
                // The OK button's own DialogResult is applied before this handler runs, so
                // resetting it to None keeps the dialog open after the error.
                DialogResult = DialogResult.None;
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Only updates the error icon and never cancels, so focus can always leave the name box.
        /// </summary>
        private void GroupNameTextBox_Validating(object sender, CancelEventArgs e)
        {
            ValidateGroupName();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // The help namespace, navigator and keyword all come from the help provider settings
            // made in InitializeComponent.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void AvaliableColumnsDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        private void SelectedColumnsDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        private void AvaliableColumnsDataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row index -1 is the header row, so a double-click on a header does not move rows and
            // only sorts them.
            if (e.RowIndex == -1)
                return;

            foreach (DataGridViewRow row in avaliableColumnsDataGridView.SelectedRows)
            {
                var selectedColumn = avaliableColumns[row.Index];
                avaliableColumns.Remove(selectedColumn);
                selectedColumns.Add(selectedColumn);
            }
            UpdateButtonStates();
        }

        private void SelectedColumnsDataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;

            // Unlike the remove button, this adds the items straight to the end of the available
            // list without a rebuild.
            foreach (DataGridViewRow row in selectedColumnsDataGridView.SelectedRows)
            {
                var selectedColumn = selectedColumns[row.Index];
                selectedColumns.Remove(selectedColumn);
                avaliableColumns.Add(selectedColumn);
            }
            UpdateButtonStates();
        }

        #endregion

        #region Static, internal methods

        /// <summary>
        /// Builds a display-name map that uses each key's ToString text; the source is a
        /// dictionary, so its keys are unique and Add cannot fail on a duplicate.
        /// </summary>
        internal static CrossTableMasterDetailsControl.CategoryToDisplayName GenerateCategoryToDisplayName(IDictionary<CategoryKey, ColorRuleType> categoryToRuleTypeDictionary)
        {
            Dictionary<CategoryKey, string> categoryToDisplayName = new Dictionary<CategoryKey, string>(categoryToRuleTypeDictionary.Count);
            foreach (var item in categoryToRuleTypeDictionary)
            {
                categoryToDisplayName.Add(item.Key, item.Key.ToString());
            }
            return new CrossTableMasterDetailsControl.CategoryToDisplayName(categoryToDisplayName);
        }

        #endregion

        #region Private methods

        private void UpdateButtonStates()
        {
            // Remove and remove-all both depend on highlighted rows in the selected grid, not on
            // how many items it holds.
            removeButton.Enabled = selectedColumnsDataGridView.SelectedRows.Count > 0;
            removeAllButton.Enabled = selectedColumnsDataGridView.SelectedRows.Count > 0;
            addButton.Enabled = avaliableColumnsDataGridView.SelectedRows.Count > 0;
        }

        private bool ValidateGroupName()
        {
            bool valid;
            // Trimming first means a name made only of spaces counts as empty and is rejected.
            if (string.IsNullOrEmpty(groupNameTextBox.Text.Trim()))
            {
                errorProvider.SetError(groupNameTextBox, Properties.Resources.ColorMasterDetailsDialogErrorInvalidName);
                valid = false;
            }
            else
            {
                errorProvider.SetError(groupNameTextBox, string.Empty);
                valid = true;
            }
            return valid;
        }

        private bool ValidateSelectedCategories()
        {
            // An existing coloring with a color-by-other expression passes this check whatever
            // rule types are selected.
            if (coloring != null && coloring.HasColorByOtherExpression)
                return true; // The coloring with Color By Other will allow to use the existing configuration from Color By Other item
            if (selectedColumns.Count > 0)
            {
                // The first item's rule type is the reference value; any selected item with
                // another rule type fails the whole check.
                ColorRuleType uniqueRuleType = selectedColumns[0].RuleType;
                foreach (var item in selectedColumns)
                {
                    if (item.RuleType != uniqueRuleType)
                        return false;
                }
            }

            // An empty selection passes this check.
            return true;
        }

        #endregion

        #region Designer

        /// <summary>
        /// Disposes the designer container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: both grids are read-only, select full rows and run in virtual mode, and
        /// their single designer column is replaced when InitGridViews binds them; OK and Cancel
        /// serve as the form's accept and cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GroupingsDialog));
            addButton = new Button();
            removeButton = new Button();
            removeAllButton = new Button();
            helpButton = new Button();
            cancelButton = new Button();
            okButton = new Button();
            availableLabel = new Label();
            selectedLabel = new Label();
            label3 = new Label();
            groupNameTextBox = new TextBox();
            errorProvider = new ErrorProvider(components);
            helpProvider = new DxpHelpProvider();
            selectedColumnsDataGridView = new DataGridView();
            dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            panel1 = new Panel();
            avaliableColumnsDataGridView = new DataGridView();
            nameColumn = new DataGridViewTextBoxColumn();
            panel2 = new Panel();
            ((ISupportInitialize)errorProvider).BeginInit();
            ((ISupportInitialize)selectedColumnsDataGridView).BeginInit();
            panel1.SuspendLayout();
            ((ISupportInitialize)avaliableColumnsDataGridView).BeginInit();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // addButton
            // 
            resources.ApplyResources(addButton, "addButton");
            addButton.Name = "addButton";
            addButton.UseVisualStyleBackColor = true;
            addButton.Click += AddButton_Click;
            // 
            // removeButton
            // 
            resources.ApplyResources(removeButton, "removeButton");
            removeButton.Name = "removeButton";
            removeButton.UseVisualStyleBackColor = true;
            removeButton.Click += RemoveButton_Click;
            // 
            // removeAllButton
            // 
            resources.ApplyResources(removeAllButton, "removeAllButton");
            removeAllButton.Name = "removeAllButton";
            removeAllButton.UseVisualStyleBackColor = true;
            removeAllButton.Click += RemoveAllButton_Click;
            // 
            // helpButton
            // 
            helpProvider.SetHelpKeyword(helpButton, resources.GetString("helpButton.HelpKeyword"));
            helpProvider.SetHelpNavigator(helpButton, (HelpNavigator)resources.GetObject("helpButton.HelpNavigator"));
            resources.ApplyResources(helpButton, "helpButton");
            helpButton.Name = "helpButton";
            helpProvider.SetShowHelp(helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += HelpButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += CancelButton_Click;
            // 
            // okButton
            // 
            okButton.DialogResult = DialogResult.OK;
            resources.ApplyResources(okButton, "okButton");
            okButton.Name = "okButton";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OkButton_Click;
            // 
            // availableLabel
            // 
            resources.ApplyResources(availableLabel, "availableLabel");
            availableLabel.Name = "availableLabel";
            // 
            // selectedLabel
            // 
            resources.ApplyResources(selectedLabel, "selectedLabel");
            selectedLabel.Name = "selectedLabel";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // groupNameTextBox
            // 
            groupNameTextBox.CausesValidation = false;
            resources.ApplyResources(groupNameTextBox, "groupNameTextBox");
            groupNameTextBox.Name = "groupNameTextBox";
            groupNameTextBox.Validating += GroupNameTextBox_Validating;
            // 
            // errorProvider
            // 
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // 
            // helpProvider
            // 
            resources.ApplyResources(helpProvider, "helpProvider");
            // 
            // selectedColumnsDataGridView
            // 
            selectedColumnsDataGridView.AllowUserToAddRows = false;
            selectedColumnsDataGridView.AllowUserToDeleteRows = false;
            selectedColumnsDataGridView.AllowUserToResizeRows = false;
            selectedColumnsDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            selectedColumnsDataGridView.BackgroundColor = SystemColors.Window;
            selectedColumnsDataGridView.BorderStyle = BorderStyle.Fixed3D;
            selectedColumnsDataGridView.CausesValidation = false;
            selectedColumnsDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
            selectedColumnsDataGridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            selectedColumnsDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            selectedColumnsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            selectedColumnsDataGridView.ColumnHeadersVisible = false;
            selectedColumnsDataGridView.Columns.AddRange(new DataGridViewColumn[] { dataGridViewTextBoxColumn1 });
            resources.ApplyResources(selectedColumnsDataGridView, "selectedColumnsDataGridView");
            selectedColumnsDataGridView.Name = "selectedColumnsDataGridView";
            selectedColumnsDataGridView.ReadOnly = true;
            selectedColumnsDataGridView.RowHeadersVisible = false;
            selectedColumnsDataGridView.RowTemplate.Height = 16;
            selectedColumnsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            selectedColumnsDataGridView.StandardTab = true;
            selectedColumnsDataGridView.VirtualMode = true;
            selectedColumnsDataGridView.SelectionChanged += SelectedColumnsDataGridView_SelectionChanged;
            // 
            // dataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // panel1
            // 
            panel1.Controls.Add(avaliableColumnsDataGridView);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // avaliableColumnsDataGridView
            // 
            avaliableColumnsDataGridView.AllowUserToAddRows = false;
            avaliableColumnsDataGridView.AllowUserToDeleteRows = false;
            avaliableColumnsDataGridView.AllowUserToResizeRows = false;
            avaliableColumnsDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            avaliableColumnsDataGridView.BackgroundColor = SystemColors.Window;
            avaliableColumnsDataGridView.BorderStyle = BorderStyle.Fixed3D;
            avaliableColumnsDataGridView.CausesValidation = false;
            avaliableColumnsDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
            avaliableColumnsDataGridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            avaliableColumnsDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            avaliableColumnsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            avaliableColumnsDataGridView.ColumnHeadersVisible = false;
            avaliableColumnsDataGridView.Columns.AddRange(new DataGridViewColumn[] { nameColumn });
            resources.ApplyResources(avaliableColumnsDataGridView, "avaliableColumnsDataGridView");
            avaliableColumnsDataGridView.Name = "avaliableColumnsDataGridView";
            avaliableColumnsDataGridView.ReadOnly = true;
            avaliableColumnsDataGridView.RowHeadersVisible = false;
            avaliableColumnsDataGridView.RowTemplate.Height = 16;
            avaliableColumnsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            avaliableColumnsDataGridView.StandardTab = true;
            avaliableColumnsDataGridView.VirtualMode = true;
            avaliableColumnsDataGridView.SelectionChanged += AvaliableColumnsDataGridView_SelectionChanged;
            // 
            // nameColumn
            // 
            resources.ApplyResources(nameColumn, "nameColumn");
            nameColumn.Name = "nameColumn";
            nameColumn.ReadOnly = true;
            // 
            // panel2
            // 
            panel2.Controls.Add(selectedColumnsDataGridView);
            resources.ApplyResources(panel2, "panel2");
            panel2.Name = "panel2";
            // 
            // GroupingsDialog
            // 
            AcceptButton = okButton;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            Controls.Add(panel2);
            Controls.Add(panel1);
            Controls.Add(groupNameTextBox);
            Controls.Add(label3);
            Controls.Add(selectedLabel);
            Controls.Add(availableLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(helpButton);
            Controls.Add(removeAllButton);
            Controls.Add(removeButton);
            Controls.Add(addButton);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "GroupingsDialog";
            helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)errorProvider).EndInit();
            ((ISupportInitialize)selectedColumnsDataGridView).EndInit();
            panel1.ResumeLayout(false);
            ((ISupportInitialize)avaliableColumnsDataGridView).EndInit();
            panel2.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        /// <summary>
        /// Display item listet in the grouping dialog
        /// </summary>
        private class DisplayItem
        {
            /// <summary>
            /// DisplayName and RuleType are public, so data binding turns them into the grid's two
            /// columns.
            /// </summary>
            public string DisplayName { get; }

            public ColorRuleType RuleType { get; }

            /// <summary>
            /// The key is internal, so binding does not make it a visible column; it links the row
            /// back to its category.
            /// </summary>
            internal CategoryKey Key { get; }

            public DisplayItem(CategoryKey key, ColorRuleType ruleType, string displayName)
            {
                Key = key;
                DisplayName = displayName;
                RuleType = ruleType;
            }
        }

        /// <summary>
        /// Compares items by key or by rule type, in the direction chosen when the comparer is
        /// created.
        /// </summary>
        private class DisplayItemComparer : IComparer<DisplayItem>
        {
            private readonly SortOrder sortOrder;
            private readonly bool sortByKey;

            public DisplayItemComparer(SortOrder sortOrder, bool sortByKey)
            {
                this.sortOrder = sortOrder;
                this.sortByKey = sortByKey;
            }

            /// <summary>
            /// Equal items return 0; List.Sort is not stable, so such items may change places
            /// between sorts.
            /// </summary>
            public int Compare(DisplayItem first, DisplayItem second)
            {
                if (sortOrder == SortOrder.Ascending)
                {
                    if (sortByKey)
                    {
                        return first.Key.CompareTo(second.Key);
                    }

                    // Rule types are compared by their enum values, so ascending order follows the
                    // order in which the enum declares its members.
                    if (first.RuleType > second.RuleType)
                        return 1;
                    if (first.RuleType < second.RuleType)
                        return -1;
                    return 0;
                }

                // Descending order swaps the operands of the key comparison and reverses the signs
                // of the rule type comparison.
                if (sortByKey)
                {
                    return second.Key.CompareTo(first.Key);
                }

                if (first.RuleType > second.RuleType)
                    return -1;
                if (first.RuleType < second.RuleType)
                    return 1;
                return 0;
            }
        }
    }
}
