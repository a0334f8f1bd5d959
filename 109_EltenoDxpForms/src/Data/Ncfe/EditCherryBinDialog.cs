/*
 * Shows a two-list dialog for building a bin by hand: values available on the left, values in the
 * bin on the right, and the bin's name in a text box. The constructor splits the incoming values
 * between the two lists, and each list sits behind its own SearchProvider that holds the full
 * contents. The Add, Remove and Remove All handlers rebuild both providers from allOriginalValues,
 * refresh the visible lists and then reselect the first rows. The handlers also keep the
 * includesNull and nullCategory flags in step with whether the null entry is in the bin. OK
 * publishes the trimmed name as Bin and the non-null bin members as BinValues, and IncludeNull
 * reports whether the null entry was chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
    /// <summary>
    /// Dialog for creating or editing a bin made up of a hand-picked set of values.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class EditCherryBinDialog : Form
    {
        /// <summary>
        /// Names already used by other bins; UpdateButtons rejects a bin name found here, comparing
        /// with the set's default case-sensitive string comparer.
        /// </summary>
        private readonly HashSet<string> otherBins;
        /// <summary>
        /// Master list of selectable items, non-null values plus possibly one null item, that the
        /// Add and Remove handlers rebuild the left list from.
        /// </summary>
        private readonly List<ValueItem> allOriginalValues;
        private readonly SearchProvider<ValueItem> searchProvider;
        private readonly SearchProvider<ValueItem> searchProvider2;
        /// <summary>
        /// The left list as currently filtered by its search box; valuesListBox indices index into
        /// this list, not into allOriginalValues.
        /// </summary>
        private List<ValueItem> filteredValues;
        /// <summary>
        /// The right list as currently filtered by its search box; binnedValuesListBox indices
        /// index into this view, while searchProvider2.GetAllValues holds the full bin.
        /// </summary>
        private List<ValueItem> usedValues;
        private bool hasNull;
        private string nullCategory;
        private bool includesNull;

        private IContainer components;
        private Label availableValuesLabel;
        private TextBox searchTextBox;
        private Button cancelButton;
        private Button helpButton;
        private Button okButton;
        private VirtualListBox valuesListBox;
        private Button addButton;
        private Button removeButton;
        private VirtualListBox binnedValuesListBox;
        private TextBox binnedValuesSearchTextBox;
        private Label binnedValuesLabel;
        private TextBox newValueTextBox;
        private Label newValuesLabel;
        private Button removeAllButton;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Panel panel2;
        private ErrorProvider errorProvider1;
        private DxpHelpProvider helpProvider;

        /// <summary>
        /// Wraps one value for display and search. It does not override Equals, so the HashSets in
        /// this dialog match items by reference, and the constructor reuses the same instances so
        /// that lookups succeed.
        /// </summary>
        private class ValueItem : INamable
        {
            private readonly object value;

            public ValueItem(object value)
            {
                this.value = value;
            }

            string INamable.Name { get { return ToString(); } }

            public bool IsNull { get { return value == null; } }

            public override string ToString()
            {
                // A null value shows a resource text instead, so the null entry can be listed and
                // picked like any other value.
                if (value == null)
                {
                    return Resources.GroupMarkedNullValueText;
                }

                return value.ToString();
            }
        }

        public EditCherryBinDialog(IEnumerable values, string bin, IEnumerable<string> binValues, IEnumerable<string> otherBins, bool hasNull, string nullCategory)
            : this()
        {
            this.hasNull = hasNull;
            this.nullCategory = nullCategory;
            // The bin being edited is itself the null category only when its name equals
            // nullCategory under an ordinal comparison.
            includesNull = nullCategory != null && bin != null && bin.EqualsOrdinal(nullCategory);
            this.otherBins = new HashSet<string>(otherBins);

            allOriginalValues = new List<ValueItem>();
            usedValues = new List<ValueItem>();
            foreach (var value in values)
            {
                if (value != null)
                {
                    var item = new ValueItem(value);
                    allOriginalValues.Add(item);
                }
            }

            var nullItem = new ValueItem(null);
            // The null entry is offered only when the data has nulls and either no bin owns them
            // yet or this bin is that owner.
            if (this.hasNull)
            {
                if (this.nullCategory == null || IncludeNull)
                {
                    allOriginalValues.Add(nullItem);
                }
            }

            if (bin != null)
            {
                // A null binValues is treated as an empty bin.
                var @binValuesList = (binValues != null ? binValues.ToList() : null) ?? new List<string>();
                var @binSet = new HashSet<string>(@binValuesList);
                Text = Resources.EditCherryBinDialog_EditTitle;
                newValuesLabel.Text = Resources.EditCherryBinDialog_EditBinLabel;
                newValueTextBox.Text = bin;

                // Bin members are matched to the current values by display text, because binValues
                // holds strings.
                var @usedValuesList = allOriginalValues.FindAll(v => @binSet.Contains(v.ToString()));
                // Example: bin {"A","B","Z"} with values A, B and C matches A and B, so 3 > 2 and
                // "Z" is kept as a new item. Z then shows only on the right, and it vanishes once
                // removed because it is not in allOriginalValues.
                if (@binValuesList.Count > @usedValuesList.Count)
                {
                    // Add all values present in the set, but not among the current values, 
                    // to provide a smooth transition between updates.
                    var valueSet = new HashSet<string>(allOriginalValues.Select(v => v.ToString()));
                    @usedValuesList.AddRange(@binValuesList.Where(v => !valueSet.Contains(v)).Select(v => new ValueItem(v)).ToList());
                }

                usedValues = @usedValuesList;

                if (includesNull)
                {
                    // Reuses the same nullItem instance so the reference-based set below keeps it
                    // out of the left list.
                    usedValues.Add(nullItem);
                }
            }

            var usedSet = new HashSet<ValueItem>(usedValues);
            var filteredValuesList = allOriginalValues.FindAll(v => !usedSet.Contains(v));

            var colorSet = new ControlColorSet()
            {
                BackgroundColor = SystemColors.Window,
                HeaderBackgroundColor = SystemColors.Window,
                DisabledTextColor = SystemColors.GrayText,
                FrameColor = SystemColors.Window,
                HeaderColor = SystemColors.WindowFrame,
                LineColor = SystemColors.GrayText,
                MarkingBorderColor = SystemColors.Highlight,
                SelectedBackgroundColor = SystemColors.Highlight,
                SelectedTextColor = SystemColors.HighlightText,
                TextColor = SystemColors.WindowText,
            };
            // The constructor runs after InitializeComponent through this(), so these settings
            // override the designer's single selection and mouse-move marking.
            valuesListBox.SetColors(colorSet);
            valuesListBox.AllowMultiSelection = true;
            valuesListBox.ProvideVirtualItem += ValuesListBox_ProvideVirtualItem;
            valuesListBox.SelectedIndicesChanged += (sender, args) => UpdateButtons();
            valuesListBox.MarkAtMouseMove = false;

            binnedValuesListBox.SetColors(colorSet);
            binnedValuesListBox.AllowMultiSelection = true;
            binnedValuesListBox.ProvideVirtualItem += BinnedValuesListBox_ProvideVirtualItem;
            binnedValuesListBox.SelectedIndicesChanged += (sender, args) => UpdateButtons();
            binnedValuesListBox.MarkAtMouseMove = false;

            filteredValues = filteredValuesList;
            // The providers get the two lists, and their SearchChanged handlers rebuild
            // filteredValues and usedValues from the providers' filtered output.
            searchProvider = new SearchProvider<ValueItem>(searchTextBox, filteredValuesList);
            searchProvider2 = new SearchProvider<ValueItem>(binnedValuesSearchTextBox, usedValues);

            components.Add(searchProvider);
            components.Add(searchProvider2);
            searchProvider.SearchChanged += (sender, e) => UpdateValueListWithSearch();
            searchProvider2.SearchChanged += (sender, e) => UpdateBinnedValueListWithSearch();

            valuesListBox.VirtualListSize = filteredValues.Count;
            valuesListBox.SelectedIndex = -1;

            binnedValuesListBox.VirtualListSize = usedValues.Count;
            binnedValuesListBox.SelectedIndex = -1;

            newValueTextBox.TextChanged += (sender, args) => UpdateButtons();

            // Preselects the first row of each non-empty list.
            UpdateSelected();
        }

        private EditCherryBinDialog()
        {
            InitializeComponent();
            if (components == null)
            {
                components = new Container();
                components.Add(helpProvider);
            }
        }

        public string Bin { get; set; }

        public List<string> BinValues { get; private set; }

        public bool IncludeNull { get { return includesNull; } }

        private void UpdateValueListWithSearch()
        {
            // The finally block restores the form's own cursor even if filtering throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Clearing the selection after resizing keeps old indices from pointing past the
                // new, possibly shorter list.
                filteredValues = new List<ValueItem>(searchProvider.GetFilteredValues());
                valuesListBox.VirtualListSize = filteredValues.Count;
                valuesListBox.SelectedIndex = -1;
            }
            finally
            {
                Cursor.Current = Cursor;
            }
        }

        private void UpdateBinnedValueListWithSearch()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                usedValues = new List<ValueItem>(searchProvider2.GetFilteredValues());
                binnedValuesListBox.VirtualListSize = usedValues.Count;
                binnedValuesListBox.SelectedIndex = -1;
            }
            finally
            {
                Cursor.Current = Cursor;
            }
        }

        private void ValuesListBox_ProvideVirtualItem(object sender, VirtualListBoxProviderVirtualItemEventArgs e)
        {
            e.Text = filteredValues[e.Index].ToString();
        }

        private void BinnedValuesListBox_ProvideVirtualItem(object sender, VirtualListBoxProviderVirtualItemEventArgs e)
        {
            e.Text = usedValues[e.Index].ToString();
        }

        private void UpdateSelected()
        {
            // Index 0 when the list has items, otherwise -1 for no selection.
            valuesListBox.SelectedIndex = filteredValues.Count > 0 ? 0 : -1;
            binnedValuesListBox.SelectedIndex = usedValues.Count > 0 ? 0 : -1;
        }

        private void UpdateButtons()
        {
            // Example: "  North " trims to "North"; if otherBins contains "North", OK is disabled
            // and the error icon appears beside the label.
            var name = newValueTextBox.Text.Trim();
            var duplicateName = otherBins.Contains(name);
            // A bin may be accepted with no values as long as it holds the null entry.
            okButton.Enabled = (includesNull || usedValues.Count > 0) && !string.IsNullOrEmpty(name) && !duplicateName;
            addButton.Enabled = valuesListBox.SelectedIndices.Count > 0;
            removeButton.Enabled = binnedValuesListBox.SelectedIndices.Count > 0;
            removeAllButton.Enabled = usedValues.Count > 0;
            errorProvider1.Clear();
            if (includesNull)
            {
                // While this bin owns the null entry, the null category name follows the bin name
                // as it is typed.
                nullCategory = newValueTextBox.Text.Trim();
            }

            if (duplicateName)
            {
                errorProvider1.SetIconAlignment(newValuesLabel, ErrorIconAlignment.MiddleRight);
                errorProvider1.SetError(newValuesLabel, Resources.EditCherryBinDialog_duplicateBinError);
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Bin = newValueTextBox.Text.Trim();
            // GetAllValues ignores the right-hand search, so members hidden by a filter are still
            // saved; the null entry is left out and reported through IncludeNull instead.
            BinValues = searchProvider2.GetAllValues().Where(v => !v.IsNull).Select(v => v.ToString()).ToList();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // Starts from the whole bin, not the filtered usedValues, so members hidden by the
            // right-hand search are kept.
            var usedValueItems = searchProvider2.GetAllValues().ToList();
            var selectedIndices = valuesListBox.SelectedIndices;
            if (selectedIndices.Count > 0)
            {
                var nullItem = -1;
                // AddRange enumerates the Select at once, so nullItem is set before the check
                // below reads it; the indices refer to the filtered left view.
                usedValueItems.AddRange(selectedIndices.Select(index =>
                {
                    var item = filteredValues[index];
                    if (item.IsNull)
                    {
                        nullItem = index;
                    }
                    return item;
                }));

                // Picking the null entry while no bin owns nulls makes this bin the owner, named
                // after the current text.
                if (hasNull && nullCategory == null && nullItem >= 0)
                {
                    // Assume that choosing an empty value while unmapped values aren't allowed
                    // should assign the currently choosen text as the null category.
                    includesNull = true;
                    nullCategory = newValueTextBox.Text.Trim();
                }

                var valueItems = new HashSet<ValueItem>(usedValueItems);
                // Left list = every original item not now in the bin, compared by reference.
                var nonSelectedItems = new List<ValueItem>(allOriginalValues.Where(i => !valueItems.Contains(i)));

                searchProvider.SetValues(nonSelectedItems);
                searchProvider2.SetValues(usedValueItems);

                // SetValues alone does not change the visible lists; these calls rebuild
                // filteredValues and usedValues from the providers and reset selection.
                UpdateValueListWithSearch();
                UpdateBinnedValueListWithSearch();
                UpdateSelected();
            }
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            var selectedIndices = binnedValuesListBox.SelectedIndices;
            if (selectedIndices.Count > 0)
            {
                var nullItem = -1;
                // The HashSet constructor runs the Select at once, so nullItem is set by the time
                // it is tested.
                var removedValues = new HashSet<ValueItem>(selectedIndices.Select(index =>
                {
                    var item = usedValues[index];
                    if (item.IsNull)
                    {
                        nullItem = index;
                    }
                    return item;
                }));
                var nonSelectedItems = searchProvider2.GetAllValues().Where(item => !removedValues.Contains(item)).ToList();

                var valueItems = new HashSet<ValueItem>(nonSelectedItems);

                // Items created in the constructor for unmatched bin strings are not in
                // allOriginalValues, so removing them drops them from both lists.
                var nonOriginalItems = allOriginalValues.Where(i => !valueItems.Contains(i));
                // Removing the null entry hands nulls back: the bin no longer owns the null
                // category.
                if (includesNull && nullItem >= 0)
                {
                    includesNull = false;
                    nullCategory = null;
                }
                searchProvider.SetValues(nonOriginalItems);
                searchProvider2.SetValues(nonSelectedItems);

                UpdateValueListWithSearch();
                UpdateBinnedValueListWithSearch();
                UpdateSelected();
            }
        }

        private void RemoveAllButton_Click(object sender, EventArgs e)
        {
            // Copies the master list so the provider does not share allOriginalValues itself.
            var allValues = new List<ValueItem>(allOriginalValues);
            var emptyList = new List<ValueItem>();
            searchProvider.SetValues(allValues);
            searchProvider2.SetValues(emptyList);
            if (includesNull)
            {
                includesNull = false;
                nullCategory = null;
            }
            UpdateValueListWithSearch();
            UpdateBinnedValueListWithSearch();
            UpdateSelected();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the search providers added in the constructor and the error
            // provider, so disposing it releases them with the form.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, with text and layout from the form's resources. The grid puts the
        /// available list in column 0 across two rows, the add and remove buttons in column 1, the
        /// bin list in column 2 and the name panel below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(EditCherryBinDialog));
            this.cancelButton = new Button();
            this.helpButton = new Button();
            this.okButton = new Button();
            this.availableValuesLabel = new Label();
            this.searchTextBox = new TextBox();
            this.removeButton = new Button();
            this.binnedValuesSearchTextBox = new TextBox();
            this.binnedValuesLabel = new Label();
            this.newValuesLabel = new Label();
            this.removeAllButton = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel2 = new Panel();
            this.newValueTextBox = new TextBox();
            this.panel1 = new Panel();
            this.addButton = new Button();
            this.binnedValuesListBox = new VirtualListBox();
            this.valuesListBox = new VirtualListBox();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.helpProvider = new DxpHelpProvider();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)this.errorProvider1).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.HelpButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.helpProvider.SetShowHelp(this.okButton, (bool)resources.GetObject("okButton.ShowHelp"));
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // availableValuesLabel
            // 
            resources.ApplyResources(this.availableValuesLabel, "availableValuesLabel");
            this.availableValuesLabel.Name = "availableValuesLabel";
            this.helpProvider.SetShowHelp(this.availableValuesLabel, (bool)resources.GetObject("availableValuesLabel.ShowHelp"));
            // 
            // searchTextBox
            // 
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
            this.searchTextBox.Name = "searchTextBox";
            this.helpProvider.SetShowHelp(this.searchTextBox, (bool)resources.GetObject("searchTextBox.ShowHelp"));
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.helpProvider.SetShowHelp(this.removeButton, (bool)resources.GetObject("removeButton.ShowHelp"));
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new EventHandler(this.RemoveButton_Click);
            // 
            // binnedValuesSearchTextBox
            // 
            resources.ApplyResources(this.binnedValuesSearchTextBox, "binnedValuesSearchTextBox");
            this.binnedValuesSearchTextBox.Name = "binnedValuesSearchTextBox";
            this.helpProvider.SetShowHelp(this.binnedValuesSearchTextBox, (bool)resources.GetObject("binnedValuesSearchTextBox.ShowHelp"));
            // 
            // binnedValuesLabel
            // 
            resources.ApplyResources(this.binnedValuesLabel, "binnedValuesLabel");
            this.binnedValuesLabel.Name = "binnedValuesLabel";
            this.helpProvider.SetShowHelp(this.binnedValuesLabel, (bool)resources.GetObject("binnedValuesLabel.ShowHelp"));
            // 
            // newValuesLabel
            // 
            resources.ApplyResources(this.newValuesLabel, "newValuesLabel");
            this.newValuesLabel.Name = "newValuesLabel";
            this.helpProvider.SetShowHelp(this.newValuesLabel, (bool)resources.GetObject("newValuesLabel.ShowHelp"));
            // 
            // removeAllButton
            // 
            resources.ApplyResources(this.removeAllButton, "removeAllButton");
            this.removeAllButton.Name = "removeAllButton";
            this.helpProvider.SetShowHelp(this.removeAllButton, (bool)resources.GetObject("removeAllButton.ShowHelp"));
            this.removeAllButton.UseVisualStyleBackColor = true;
            this.removeAllButton.Click += new EventHandler(this.RemoveAllButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel2, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.searchTextBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.binnedValuesSearchTextBox, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.binnedValuesListBox, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.valuesListBox, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.availableValuesLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.binnedValuesLabel, 2, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.helpProvider.SetShowHelp(this.tableLayoutPanel1, (bool)resources.GetObject("tableLayoutPanel1.ShowHelp"));
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.newValuesLabel);
            this.panel2.Controls.Add(this.newValueTextBox);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            this.helpProvider.SetShowHelp(this.panel2, (bool)resources.GetObject("panel2.ShowHelp"));
            // 
            // newValueTextBox
            // 
            resources.ApplyResources(this.newValueTextBox, "newValueTextBox");
            this.newValueTextBox.Name = "newValueTextBox";
            this.helpProvider.SetShowHelp(this.newValueTextBox, (bool)resources.GetObject("newValueTextBox.ShowHelp"));
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.addButton);
            this.panel1.Controls.Add(this.removeButton);
            this.panel1.Controls.Add(this.removeAllButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.helpProvider.SetShowHelp(this.panel1, (bool)resources.GetObject("panel1.ShowHelp"));
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.helpProvider.SetShowHelp(this.addButton, (bool)resources.GetObject("addButton.ShowHelp"));
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new EventHandler(this.AddButton_Click);
            // 
            // binnedValuesListBox
            // 
            this.binnedValuesListBox.AccessibleRole = AccessibleRole.ListItem;
            this.binnedValuesListBox.AllowMultiSelection = false;
            this.binnedValuesListBox.BackColor = SystemColors.Window;
            this.binnedValuesListBox.BorderStyle = BorderStyle.FixedSingle;
            this.binnedValuesListBox.BottomMargin = 0;
            resources.ApplyResources(this.binnedValuesListBox, "binnedValuesListBox");
            this.binnedValuesListBox.DrawMarkingBorder = false;
            this.binnedValuesListBox.DrawMarkingOnlyWhenFocused = false;
            this.binnedValuesListBox.DrawMarkingOnTextOnly = false;
            this.binnedValuesListBox.DrawTopLine = false;
            this.binnedValuesListBox.ForeColor = SystemColors.WindowText;
            this.binnedValuesListBox.LeftMargin = 2;
            this.binnedValuesListBox.MarkAtMouseMove = true;
            this.binnedValuesListBox.MarkAtRightMouseButtonDown = false;
            this.binnedValuesListBox.MultiSelectMode = false;
            this.binnedValuesListBox.Name = "binnedValuesListBox";
            this.binnedValuesListBox.RightMargin = 2;
            this.binnedValuesListBox.ScrollBarEnabled = true;
            this.binnedValuesListBox.SelectedIndex = -1;
            this.binnedValuesListBox.SelectedIndices = (IndexSet)resources.GetObject("binnedValuesListBox.SelectedIndices");
            this.helpProvider.SetShowHelp(this.binnedValuesListBox, (bool)resources.GetObject("binnedValuesListBox.ShowHelp"));
            this.binnedValuesListBox.TopIndex = 0;
            this.binnedValuesListBox.TopMargin = 2;
            this.binnedValuesListBox.VirtualListSize = 0;
            // 
            // valuesListBox
            // 
            this.valuesListBox.AccessibleRole = AccessibleRole.ListItem;
            this.valuesListBox.AllowMultiSelection = false;
            this.valuesListBox.BackColor = SystemColors.Window;
            this.valuesListBox.BorderStyle = BorderStyle.FixedSingle;
            this.valuesListBox.BottomMargin = 0;
            resources.ApplyResources(this.valuesListBox, "valuesListBox");
            this.valuesListBox.DrawMarkingBorder = false;
            this.valuesListBox.DrawMarkingOnlyWhenFocused = false;
            this.valuesListBox.DrawMarkingOnTextOnly = false;
            this.valuesListBox.DrawTopLine = false;
            this.valuesListBox.ForeColor = SystemColors.WindowText;
            this.valuesListBox.LeftMargin = 2;
            this.valuesListBox.MarkAtMouseMove = true;
            this.valuesListBox.MarkAtRightMouseButtonDown = false;
            this.valuesListBox.MultiSelectMode = false;
            this.valuesListBox.Name = "valuesListBox";
            this.valuesListBox.RightMargin = 2;
            this.tableLayoutPanel1.SetRowSpan(this.valuesListBox, 2);
            this.valuesListBox.ScrollBarEnabled = true;
            this.valuesListBox.SelectedIndex = -1;
            this.valuesListBox.SelectedIndices = (IndexSet)resources.GetObject("valuesListBox.SelectedIndices");
            this.helpProvider.SetShowHelp(this.valuesListBox, (bool)resources.GetObject("valuesListBox.ShowHelp"));
            this.valuesListBox.TopIndex = 0;
            this.valuesListBox.TopMargin = 2;
            this.valuesListBox.VirtualListSize = 0;
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // EditCherryBinDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditCherryBinDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((ISupportInitialize)this.errorProvider1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
