/*
 * A Windows Forms control for picking columns of a data table, turning the picked list into a
 * ColumnExpressionList, optionally with an aggregation method on each entry. Columns are picked in
 * a SimpleColumnSelector on the left and appear as DataTableItem entries in a multi-select list
 * box on the right, which ListBoxHelper wraps. The buttons add, remove, remove all and reorder
 * entries, and a combo box sets the aggregation of the selected entries. Init must run first,
 * because it creates the helper that Expressions and every button handler use. When filtering is
 * on, the names of the selected columns are kept in hiddenColumns so the left list can exclude
 * them. Each change raises its specific event when that event has subscribers, and
 * ExpressionsChanged otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Transformations {
    /// <summary>
    /// Simple select column control for implementing simple column selection
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SimpleSelectColumnsControl : UserControl {
        /// <summary>
        /// Carries the positions of the entries an operation touched. For moves these are the
        /// positions before the move, not after.
        /// </summary>
        internal class IndexListEventArgs : EventArgs {
            private IList<int> indices;

            /// <summary>
            /// Keeps the given list reference as it is, without copying it.
            /// </summary>
            public IndexListEventArgs(IList<int> indices) {
                this.indices = indices;
            }

            public IList<int> Indices {
                get { return this.indices; }
            }
        }

        /// <summary>
        /// A class that encapsulates a list box and provides a simplified interface for accessing logic 
        /// connected with a list of <see cref="DataTableItem"/> items.
        /// </summary>
        private class ListBoxHelper {
            /// <summary>
            /// The wrapped list box. The constructor empties it, and InternalInit builds a new
            /// helper on every Init, so each Init starts from an empty selected list.
            /// </summary>
            private ListBox listBox;
            public ListBoxHelper(ListBox listBox) {
                this.listBox = listBox;
                this.listBox.Items.Clear();
            }

            /// <summary>
            /// Returns a new list built from the current items, so changing the result does not
            /// change the list box.
            /// </summary>
            public IList<DataTableItem> Items {
                get {
                    IList<DataTableItem> result = new List<DataTableItem>(this.listBox.Items.Count);
                    foreach (DataTableItem item in this.listBox.Items) {
                        result.Add(item);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Returns a new list of the selected items, so it stays usable after the list box
            /// changes.
            /// </summary>
            public IList<DataTableItem> SelectedItems {
                get {
                    IList<DataTableItem> result = new List<DataTableItem>(this.listBox.SelectedItems.Count);
                    foreach (DataTableItem item in this.listBox.SelectedItems) {
                        result.Add(item);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Copies the selected positions into a read-only list. RemoveFromSelected and the move
            /// methods depend on this copy staying fixed while the list box changes.
            /// </summary>
            public IList<int> SelectedIndices {
                get {
                    int[] indices = new int[this.listBox.SelectedIndices.Count];
                    this.listBox.SelectedIndices.CopyTo(indices, 0);
                    return new List<int>(indices).AsReadOnly();
                }
            }

            /// <summary>
            /// Builds one expression from each entry in display order. Reordering or changing an
            /// entry's aggregation therefore changes the result.
            /// </summary>
            public ColumnExpressionList Expressions {
                get {
                    List<ColumnExpressionParsed> expressions = new List<ColumnExpressionParsed>(this.listBox.Items.Count);
                    foreach (DataTableItem item in this.listBox.Items) {
                        expressions.Add(item.Expression);
                    }
                    return ColumnExpressionList.FromList(expressions);
                }
            }

            public bool HasSelection {
                get { return 0 < this.listBox.SelectedIndices.Count; }
            }

            public bool HasItems {
                get { return 0 < this.listBox.Items.Count; }
            }

            /// <summary>
            /// Moving up is refused when the first entry is selected, because that entry would have
            /// to go to position -1. An empty list has no selection, so GetSelected(0) is never
            /// reached on it.
            /// </summary>
            public bool CanMoveSelectionUp {
                get { return HasSelection && !this.listBox.GetSelected(0); }
            }

            /// <summary>
            /// Moving down is refused when the last entry is selected, because the block has no
            /// room to move down.
            /// </summary>
            public bool CanMoveSelectionDown {
                get { return HasSelection && !this.listBox.GetSelected(this.listBox.Items.Count - 1); }
            }

            /// <summary>
            /// Sets the currently selected indices. If no item on the supplied indices exist, the last item will be selected.
            /// </summary>
            /// <param name="selectedIndices">The list of indices to be selected</param>
            public void SetSelection(IList<int> selectedIndices) {
                // An empty list has nothing to select, and the fallback below would otherwise try
                // to select position -1.
                if (this.listBox.Items.Count == 0) {
                    return;
                }

                this.listBox.BeginUpdate();

                this.listBox.SelectedItems.Clear();

                // Positions past the end are skipped. Example: with 5 entries, removing positions
                // 3 and 4 leaves 3 entries, so max is 2; neither position is reselected and the
                // fallback selects position 2.
                int max = this.listBox.Items.Count - 1;
                foreach (int index in selectedIndices) {
                    if (index <= max) {
                        this.listBox.SetSelected(index, true);
                    }
                }

                this.listBox.EndUpdate();

                // When no requested position exists, the last entry is selected so the list keeps
                // a selection.
                if (this.listBox.SelectedItems.Count == 0) {
                    this.listBox.SelectedIndex = this.listBox.Items.Count - 1;
                }
            }

            /// <summary>
            /// Redraws the text of the selected entries after their aggregation changed. It removes
            /// each one and inserts it again at the same position. The handler is detached so the
            /// selection changes made here do not run the control's status updates while the list
            /// is being rebuilt.
            /// </summary>
            public void ForceRefreshOfSelection(EventHandler selectedIndexChangedHandler) {
                this.listBox.SelectedIndexChanged -= selectedIndexChangedHandler;
                this.listBox.BeginUpdate();
                //Nasty hack needed to refresh the listbox. Need to remove the item in one iteration and insert at the next
                int[] indices = new int[this.listBox.SelectedIndices.Count];
                this.listBox.SelectedIndices.CopyTo(indices, 0);
                for (int i = indices.Length - 1; 0 <= i; i--) {
                    int index = indices[i];
                    object dataTableItem = this.listBox.Items[index];
                    this.listBox.Items.RemoveAt(index);
                    this.listBox.Items.Insert(index, dataTableItem);
                }
                // Taking an entry out drops its selection, so each original position is selected
                // again.
                foreach (int index in indices) {
                    this.listBox.SetSelected(index, true);
                }
                this.listBox.EndUpdate();
                this.listBox.SelectedIndexChanged += selectedIndexChangedHandler;
            }

            /// <summary>
            /// Appends the entries and selects only the last one, which is the newest.
            /// </summary>
            public void Add(IList<DataTableItem> items) {
                this.listBox.BeginUpdate();
                foreach (DataTableItem dataTableItem in items) {
                    this.listBox.Items.Add(dataTableItem);
                }
                this.listBox.ClearSelected();
                this.listBox.SelectedIndex = this.listBox.Items.Count - 1;
                this.listBox.EndUpdate();
            }

            /// <summary>
            /// Loads entries from parsed expressions. A null table adds nothing. An expression with
            /// a column name adds an entry only when the table has that column, so unknown columns
            /// are skipped without error. An expression that has a method name, a simple method and
            /// a column name but is not simple throws InvalidOperationException.
            /// </summary>
            public void Add(IEnumerable<ColumnExpressionParsed> expressions, IDataTable dataTable) {
                using (Timing.BeginBlock("SelectColumnsControl.ListBoxHelper.Add")) {
                    this.listBox.BeginUpdate();
                    foreach (ColumnExpressionParsed expression in expressions) {
                        if (dataTable == null) break;

                        if (expression.IsSimple || string.IsNullOrEmpty(GetAggregationMethod(expression)) ||
                            string.IsNullOrEmpty(expression.SimpleMethod) || string.IsNullOrEmpty(expression.FirstColumnName))
                        {
                            if (!string.IsNullOrEmpty(expression.FirstColumnName)) {
                                if (dataTable.Contains(expression.FirstColumnName)) {
                                    IDataColumn column = dataTable[expression.FirstColumnName];
                                    // Builds a type-check context with a temporary table that
                                    // holds just this column. The expression can then be
                                    // type-checked to see whether its method really aggregates.
                                    DataTableItem dataTableItem = new DataTableItem(column, new QualifiedName(expression.FirstColumnName, dataTable.Name));
                                    //To be able to support expressions with references to columns we have fake the type check context.
                                    QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(dataTable.GlobalMethodRegistry, dataTable.PropertyRegistry, dataTable.CxxSession);
                                    context.AddFakeTableWithDefaults(dataTable.Name, expression.FirstColumnName, column.Properties.DataType, ColumnOrigin.Temporary, dataTable.MethodRegistry.TypeCheckMethodRegistry);
                                    // The aggregation name is kept only when the qualified,
                                    // type-checked expression contains an aggregation method;
                                    // otherwise the entry stays a plain column.
                                    if (expression.QualifyNames(dataTable.Name).CreateTypecheckedExpression(context, dataTable.Name).ContainsAggregationMethod()) {
                                        dataTableItem.AggregationMethod = GetAggregationMethod(expression);
                                    }
                                    this.listBox.Items.Add(dataTableItem);
                                }
                            } else {
                                // With no column name, the entry is only a method. Its first
                                // method name, which may be null, becomes both its constructor
                                // argument and its aggregation.
                                var item = new DataTableItem(GetAggregationMethod(expression));
                                item.AggregationMethod = GetAggregationMethod(expression);
                                this.listBox.Items.Add(item);
                            }
                        } else {
                            throw new InvalidOperationException("Invalid axis expression.");
                        }
                    }
                    // Selects the last entry when there is one.
                    this.listBox.ClearSelected();
                    if (0 < this.listBox.Items.Count) {
                        this.listBox.SelectedIndex = this.listBox.Items.Count - 1;
                    }
                    this.listBox.EndUpdate();
                }
            }

            /// <summary>
            /// Returns the first name the expression's MethodNames yields, or null when it yields
            /// none.
            /// </summary>
            private static string GetAggregationMethod(ColumnExpressionParsed expression) {
                foreach (var methodName in expression.MethodNames) {
                    return methodName;
                }
                return null;
            }

            /// <summary>
            /// Rebuilds the list from the unselected entries and reloads it with one AddRange
            /// instead of removing entries one at a time. The order of the kept entries is
            /// preserved. The selection is lost, so callers restore it with SetSelection.
            /// </summary>
            public void RemoveSelection() {
                this.listBox.BeginUpdate();
                using (Timing.BeginBlock("RemoveSelection")) {
                    // The slow part is to remove items from the listbox, otherwise fast
                    int selectionSize = this.listBox.SelectedIndices.Count;
                    int[] selectedIndices = new int[selectionSize];
                    this.listBox.SelectedIndices.CopyTo(selectedIndices, 0);
                    HashSet<int> selectedIndicesSet = new HashSet<int>(selectedIndices);
                    // The capacity is the number of entries that survive, which is never negative
                    // because the selection cannot exceed the item count.
                    List<object> alreadyNewItems = new List<object>(this.listBox.Items.Count - selectionSize);
                    for (int i = 0; i < this.listBox.Items.Count; ++i) {
                        if (!selectedIndicesSet.Contains(i)) {
                            // add the remaining items that are not deleted in a new list
                            alreadyNewItems.Add(this.listBox.Items[i]);
                        }
                    }
                    this.listBox.Items.Clear();
                    this.listBox.Items.AddRange(alreadyNewItems.ToArray());
                }
                this.listBox.EndUpdate();
            }

            public void RemoveAll() {
                this.listBox.BeginUpdate();
                this.listBox.Items.Clear();
                this.listBox.EndUpdate();
            }

            /// <summary>
            /// Shifts each selected entry up by one, working front to back. Example: with positions
            /// 1 and 2 selected, entry 1 goes to 0 and then entry 2 goes to 1, so the block keeps
            /// its order and the result is [0, 1]. The first position must not be selected, which
            /// CanMoveSelectionUp ensures for the button.
            /// </summary>
            public IList<int> MoveSelectionUp(EventHandler selectedIndexChangedHandler) {
                this.listBox.SelectedIndexChanged -= selectedIndexChangedHandler;
                this.listBox.BeginUpdate();
                int[] indices = new int[this.listBox.SelectedIndices.Count];
                this.listBox.SelectedIndices.CopyTo(indices, 0);
                IList<int> result = new List<int>(indices.Length);
                //Move up one step
                for (int i = 0; i < indices.Length; i++) {
                    int index = indices[i];
                    object dataTableItem = this.listBox.Items[index];
                    this.listBox.Items.RemoveAt(index);
                    this.listBox.Items.Insert(index - 1, dataTableItem);
                    result.Add(index - 1);
                }
                this.listBox.EndUpdate();
                this.listBox.SelectedIndexChanged += selectedIndexChangedHandler;
                return result;
            }

            /// <summary>
            /// Works back to front so that a lower entry is not jumped over by the one above it.
            /// Example: with 5 entries and positions 2 and 3 selected, entry 3 goes to 4 and then
            /// entry 2 goes to 3, giving [4, 3]. SetSelection does not depend on the order of that
            /// result.
            /// </summary>
            public IList<int> MoveSelectionDown(EventHandler selectedIndexChangedHandler) {
                this.listBox.SelectedIndexChanged -= selectedIndexChangedHandler;
                this.listBox.BeginUpdate();
                int[] indices = new int[this.listBox.SelectedIndices.Count];
                this.listBox.SelectedIndices.CopyTo(indices, 0);
                IList<int> result = new List<int>(indices.Length);
                //Move down one step
                for (int i = indices.Length - 1; 0 <= i; i--) {
                    int index = indices[i];
                    object dataTableItem = this.listBox.Items[index];
                    this.listBox.Items.RemoveAt(index);
                    this.listBox.Items.Insert(index + 1, dataTableItem);
                    result.Add(index + 1);
                }
                this.listBox.EndUpdate();
                this.listBox.SelectedIndexChanged += selectedIndexChangedHandler;
                return result;
            }
        }

        /// <summary>
        /// One entry of the selected list: a qualified column name and its data type, plus an
        /// optional aggregation name, with the expression built from them on demand. A method-only
        /// entry has an aggregation name but no column.
        /// </summary>
        private sealed class DataTableItem {
            private string aggregationName;
            private readonly QualifiedName qualifiedColumnName;
            private readonly DataType dataType;
            /// <summary>
            /// The cached expression. It is cleared whenever the aggregation changes and rebuilt on
            /// the next read.
            /// </summary>
            private ColumnExpressionParsed expression;

            public DataTableItem(IDataColumn column, QualifiedName qualifiedColumnName) {
                this.qualifiedColumnName = qualifiedColumnName;
                this.dataType = column.Properties.DataType;
            }

            /// <summary>
            /// The column name and data type keep their default values here, which marks the entry
            /// as a method without a column.
            /// </summary>
            public DataTableItem(string aggregationMethod) {
                this.AggregationMethod = aggregationMethod;
            }

            /// <summary>
            /// The cache is cleared only when the value actually changes, so setting the same name
            /// keeps the built expression.
            /// </summary>
            public string AggregationMethod {
                get { return this.aggregationName; }
                set {
                    if (this.aggregationName != value) {
                        this.aggregationName = value;
                        this.expression = null;
                    }
                }
            }

            public string ColumnName {
                get { return this.qualifiedColumnName.Name; }
            }

            public DataType DataType {
                get { return this.dataType; }
            }

            public ColumnExpressionParsed Expression {
                get { return GetAxisExpression(); }
            }

            /// <summary>
            /// Entries are equal when the qualified column name and the aggregation name match. The
            /// data type is not compared, so the same column under two aggregations counts as two
            /// entries.
            /// </summary>
            public override bool Equals(object obj) {
                DataTableItem other = obj as DataTableItem;
                return other != null && object.Equals(other.qualifiedColumnName, this.qualifiedColumnName) && object.Equals(this.aggregationName, other.aggregationName);
            }

            /// <summary>
            /// Starts at 23 and folds in each part with a factor of 37. A null aggregation adds
            /// nothing, which keeps equal entries at equal hash codes.
            /// </summary>
            public override int GetHashCode() {
                int result = 23;
                result = (result * 37) + this.qualifiedColumnName.GetHashCode();
                if (this.aggregationName != null) {
                    result = (result * 37) + this.aggregationName.GetHashCode();
                }
                return result;
            }

            public override string ToString() {
                // "none" in any letter case, as well as null or empty, shows just the column name.
                // The stored name is not changed, and GetAxisExpression also treats "none" as no
                // aggregation.
                if (this.aggregationName != null && this.aggregationName.Equals("none", StringComparison.OrdinalIgnoreCase)) {
                    return this.qualifiedColumnName.Name;
                } else if (string.IsNullOrEmpty(this.aggregationName)) {
                    return this.qualifiedColumnName.Name;
                } else {
                    // For example, aggregation "Sum" on column "Sales" is shown as "Sum(Sales)".
                    return Localization.FormatInvariant("{0}({1})", this.aggregationName, this.qualifiedColumnName.Name);
                }
            }

            /// <summary>
            /// Picks one of three forms. With no aggregation or "none", the entry is a plain
            /// column. With an aggregation but no column name, it is an argument-less method.
            /// Otherwise it is a method applied to the single column. The result is cached until
            /// AggregationMethod changes.
            /// </summary>
            private ColumnExpressionParsed GetAxisExpression() {
                if (this.expression == null) {
                    if (string.IsNullOrEmpty(this.aggregationName) || this.aggregationName.Equals("none", StringComparison.OrdinalIgnoreCase)) {
                        this.expression = ColumnExpressionParsed.Column(this.qualifiedColumnName);
                    } else if (string.IsNullOrEmpty(this.qualifiedColumnName.Name)) {
                        this.expression = ColumnExpressionParsed.ArgumentLessMethod(this.aggregationName);
                    }
                    else {
                        this.expression = ColumnExpressionParsed.SingleColumnMethod(this.aggregationName, this.qualifiedColumnName);
                    }
                }
                return this.expression;
            }
        }

        /// <summary>
        /// Set by InternalInit. GetAggregationMethods reads its method registry to list the
        /// aggregations allowed for a data type.
        /// </summary>
        private IDataTable dataTable;
        /// <summary>
        /// Null until Init runs. Expressions, the button handlers and the status updates all go
        /// through it.
        /// </summary>
        private ListBoxHelper selectedColumns;
        /// <summary>
        /// When false, the aggregation combo gets no entries and newly added columns get no default
        /// aggregation.
        /// </summary>
        private bool supportsAggregation;
        /// <summary>
        /// True from the constructor. While true, the selected column names are copied into
        /// hiddenColumns after each change.
        /// </summary>
        private bool useFilter;
        /// <summary>
        /// Called with a column's data type to choose the default aggregation for newly added
        /// columns when aggregation is supported. The two-argument Init passes one that always
        /// returns an empty string.
        /// </summary>
        private AggregationHeuristicsComputer aggregationHeuristicsComputer;
        /// <summary>
        /// InternalInit reads this to decide whether to remove the additional settings panel, so it
        /// has to be set before Init.
        /// </summary>
        private bool showAdditionalSettingsPanel;
        /// <summary>
        /// Names of the selected columns. Only the predicate installed through
        /// ColumnIncludePredicate consults it to keep those columns out of the available list.
        /// </summary>
        private readonly Set<string> hiddenColumns;

        private IContainer components;
        private Label availableColumnsLabel;
        private SimpleColumnSelector availableColumnsSelector;
        private ErrorProvider errorProvider;
        private Panel leftPanel;
        private TableLayoutPanel tableLayoutPanel;
        private Panel rightPanel;
        private Label selectedColumnsLabel;
        private ToolTipListBox selectedColumnsListBox;
        private Panel additionalSettingsPanel;
        private Label additionalSettingsLabel;
        private Panel aggregationAutoBinPanel;
        private ComboBox aggregationComboBox;
        private Label aggregationLabel;
        private Panel buttonPanel;
        private Button removeButton;
        private Button removeAllButton;
        private Button moveDownButton;
        private Button moveUpButton;
        private Button addButton;
        private Panel innerRightPanel;

        /// <summary>
        /// For each kind of change, the specific event is raised when it has subscribers and
        /// ExpressionsChanged is raised otherwise. An aggregation change always raises
        /// ExpressionsChanged.
        /// </summary>
        public event EventHandler ExpressionsChanged;
        public event EventHandler<IndexListEventArgs> ExpressionsMovedUp;
        public event EventHandler<IndexListEventArgs> ExpressionsMovedDown;
        public event EventHandler<IndexListEventArgs> ExpressionsRemoved;
        public event EventHandler ExpressionsAllRemoved;
        public event EventHandler<IndexListEventArgs> ExpressionsAdded;

        /// <summary>
        /// useFilter starts true, so selected columns are hidden from the available list by
        /// default.
        /// </summary>
        public SimpleSelectColumnsControl() {
            InitializeComponent();
            this.useFilter = true;
            this.hiddenColumns = new Set<string>();
        }

        /// <summary>
        /// Initializes the dialog with the specified expressions
        /// </summary>
        public void Init(IDataTable dataTable) {
            // Starts with no selected expressions and without aggregation support.
            Init(dataTable, ColumnExpressionList.Empty);
        }
        /// <summary>
        /// Initializes the dialog with the specified expressions
        /// </summary>
        public void Init(IDataTable dataTable, IEnumerable<ColumnExpressionParsed> expressions) {
            // Turns aggregation off and supplies a heuristic that yields an empty name for every
            // type.
            Init(dataTable, expressions, false, new AggregationHeuristicsComputer(t => string.Empty));
        }
        /// <summary>
        /// Initializes the dialog with the specified expressions
        /// </summary>
        public void Init(IDataTable dataTable, IEnumerable<ColumnExpressionParsed> expressions, bool supportsAggregation, AggregationHeuristicsComputer heuristicsComputer) {
            // The heuristic and the flag are stored before InternalInit, because its status
            // updates read supportsAggregation.
            this.aggregationHeuristicsComputer = heuristicsComputer;
            this.supportsAggregation = supportsAggregation;
            InternalInit(dataTable, expressions);
        }

        public bool ShowAdditionalSettingsPanel {
            get { return showAdditionalSettingsPanel; }
            set { showAdditionalSettingsPanel = value; }
        }

        /// <summary>
        /// The getter returns the wrapped predicate that was handed to the selector, not the value
        /// that was assigned.
        /// </summary>
        public Predicate<IDataColumn> ColumnIncludePredicate {
            get {
                return availableColumnsSelector.ColumnIncludePredicate;
            }
            set {
                // Assigning any value turns filtering on. A null value leaves only the
                // hidden-column test; otherwise a column must also pass the given predicate.
                useFilter = true;
                if (value == null) {
                    availableColumnsSelector.ColumnIncludePredicate = (IDataColumn c) => !this.hiddenColumns.Contains(c.Properties.Name);
                } else {
                    availableColumnsSelector.ColumnIncludePredicate = (IDataColumn c) => !this.hiddenColumns.Contains(c.Properties.Name) && value(c);
                }
            }
        }

        /// <summary>
        /// Rebuilt from the list entries on every read.
        /// </summary>
        public ColumnExpressionList Expressions {
            get { return this.selectedColumns.Expressions; }
        }

        public bool UseFilter {
            get { return this.useFilter; }
            set { this.useFilter = value; }
        }

        /// <summary>
        /// Reports true when either of the two move buttons is visible.
        /// </summary>
        public bool ShowMoveUpDown {
            get { return this.moveDownButton.Visible || this.moveUpButton.Visible; }
            set {
                this.moveDownButton.Visible = value;
                this.moveUpButton.Visible = value;
            }
        }

        public bool IncludeHierarchies {
            get { return this.availableColumnsSelector.IncludeHierarchies; }
            set { this.availableColumnsSelector.IncludeHierarchies = value; }
        }

        [Localizable(true)]
        public string AvailableColumnsHeader {
            get { return this.availableColumnsLabel.Text; }
            set { this.availableColumnsLabel.Text = value; }
        }

        [Localizable(true)]
        public string SelectedColumnsHeader {
            get { return this.selectedColumnsLabel.Text; }
            set { this.selectedColumnsLabel.Text = value; }
        }

        /// <summary>
        /// The error icon is placed next to the selected-columns header. An empty message clears
        /// it.
        /// </summary>
        public void SetErrorOnSelectedColumns(string errorMessage) {
            this.errorProvider.SetError(this.selectedColumnsLabel, errorMessage);
        }

        /// <summary>
        /// The order matters. The new helper empties the list box, the selector gets the table, and
        /// the entries are loaded and their names copied into hiddenColumns before the selector's
        /// EndUpdate. Only then are the panel layout and the enabled states updated.
        /// </summary>
        private void InternalInit(IDataTable dataTable, IEnumerable<ColumnExpressionParsed> expressions) {
            this.addButton.Visible = true;
            this.removeAllButton.Visible = true;
            this.removeButton.Visible = true;
            this.selectedColumns = new ListBoxHelper(this.selectedColumnsListBox);

            this.dataTable = dataTable;
            this.availableColumnsSelector.BeginUpdate();
            this.availableColumnsSelector.DataTable = dataTable;
            // Can throw InvalidOperationException for an expression that the helper's Add rejects.
            this.selectedColumns.Add(expressions, dataTable);

            if (this.useFilter) {
                this.hiddenColumns.Clear();
                foreach (DataTableItem dataTableItem in this.selectedColumns.Items) {
                    this.hiddenColumns.Add(dataTableItem.ColumnName);
                }
            }

            this.availableColumnsSelector.EndUpdate();
            // With the settings panel removed, the list box fills the space the panel used.
            if (!this.ShowAdditionalSettingsPanel) {
                this.innerRightPanel.Controls.Remove(this.additionalSettingsPanel);
                this.selectedColumnsListBox.Size = this.availableColumnsSelector.Size;
                this.selectedColumnsListBox.Dock = DockStyle.Fill;
            }
            UpdateControlStatus();
            UpdateAdditionalSettingsStatus();
        }

        private void FireExpressionsChanged() {
            if (this.ExpressionsChanged != null) {
                this.ExpressionsChanged(this, EventArgs.Empty);
            }
        }

        private void UpdateControlStatus() {
            UpdateButtonStatus();
            UpdateAdditionalSettingsStatus();
        }

        /// <summary>
        /// Add needs a selection on the left; Remove needs a selection on the right; Remove all
        /// needs at least one entry; the move buttons follow the edge rules of the helper.
        /// </summary>
        private void UpdateButtonStatus() {
            this.addButton.Enabled = this.availableColumnsSelector.HasSelection;
            this.removeButton.Enabled = this.selectedColumns.HasSelection;
            this.removeAllButton.Enabled = this.selectedColumns.HasItems;
            this.moveUpButton.Enabled = this.selectedColumns.CanMoveSelectionUp;
            this.moveDownButton.Enabled = this.selectedColumns.CanMoveSelectionDown;
        }

        /// <summary>
        /// Maps display text to method name for one entry. The map is empty when aggregation is
        /// off. A method-only entry gets a single pair whose key ends in "()", so "Count" becomes
        /// key "Count()" with value "Count". A column entry gets "None" followed by every
        /// aggregation the registry allows for its type.
        /// </summary>
        private IDictionary<string, string> GetAggregationMethods(DataTableItem item, bool supportsAggregation) {
            Dictionary<string, string> result = new Dictionary<string, string>();

            //don't do anything if aggregation is not supported and we should not use aggregation.
            if (!supportsAggregation) {
                return result;
            }
                        
            //if we are dealing with method, add it and return
            if (string.IsNullOrEmpty(item.ColumnName)) {
                result.Add(item.AggregationMethod.EndsWith("()", StringComparison.OrdinalIgnoreCase) ? item.AggregationMethod : item.AggregationMethod + "()", item.AggregationMethod);
                return result;
            }

            string noneString = Forms.Properties.Resources.NoneString;
            // The value "None" is what ToString and GetAxisExpression treat as no aggregation, in
            // any letter case.
            result.Add(noneString, "None");

            foreach (IPublicMethod aggregationMethod in this.dataTable.MethodRegistry.FindAggregationMethods(item.DataType)) {
                result.Add(aggregationMethod.DisplayName, aggregationMethod.Name);
                // The count aggregation gets a second pair whose name and display text end in
                // "()".
                if (aggregationMethod.GetType().Equals(typeof(Elteno.Dxp.Data.Computations.AggregationMethods.CountAggregation))) {
                    result.Add(aggregationMethod.DisplayName + "()", aggregationMethod.Name + "()");
                }
            }
            return result;
        }

        /// <summary>
        /// Offers only the aggregations that every selected entry supports, found by intersecting
        /// their maps by display text. An entry is preselected only when all selected entries share
        /// the same aggregation. Example: two numeric columns both at "Sum" get the common list
        /// with Sum chosen. If one is at "Sum" and the other at "Avg", nothing is preselected. An
        /// entry with a null aggregation never matches a value, so nothing is preselected for it
        /// either.
        /// </summary>
        private void UpdateAdditionalSettingsStatus() {
            if (this.ShowAdditionalSettingsPanel) {
                if (!this.selectedColumns.HasSelection) {
                    ShowAdditionalLabel(Forms.Properties.Resources.SelectColumnsSelectAColumn);
                    return;
                }

                IList<DataTableItem> selectedItems = this.selectedColumns.SelectedItems;
                bool shouldShowSettings = false;

                IDictionary<string, string> aggregationMethods = new Dictionary<string, string>();
                bool canShowCommonAggregationMethod = true;
                string commonAggregationMethod = null;
                bool isAggregationsSupported = true;

                foreach (DataTableItem selectedItem in selectedItems) {
                    IDictionary<string, string> currentAggregationMethods = GetAggregationMethods(selectedItem, this.supportsAggregation);
                    // The first entry seeds both the map and the candidate common aggregation;
                    // every later entry can only narrow them.
                    if (aggregationMethods.Count == 0) {
                        aggregationMethods = currentAggregationMethods;
                        commonAggregationMethod = selectedItem.AggregationMethod;
                    } else {
                        List<string> itemsToRemove = new List<string>();
                        foreach (string methodName in aggregationMethods.Keys) {
                            if (!currentAggregationMethods.ContainsKey(methodName)) {
                                itemsToRemove.Add(methodName);
                            }
                        }
                        foreach (string itemToRemove in itemsToRemove) {
                            aggregationMethods.Remove(itemToRemove);
                        }
                        if (commonAggregationMethod != selectedItem.AggregationMethod) {
                            commonAggregationMethod = null;
                            canShowCommonAggregationMethod = false;
                        }
                    }

                    // Once the intersection is empty, no later entry can add to it, so the loop
                    // stops.
                    if (aggregationMethods.Count == 0) {
                        break;
                    }
                }

                if (0 < aggregationMethods.Count && isAggregationsSupported) {
                    this.aggregationComboBox.BeginUpdate();
                    this.aggregationComboBox.Items.Clear();
                    this.aggregationComboBox.DisplayMember = "Key";
                    // The handler is detached while the combo is refilled, so selecting the common
                    // entry does not run ChangeAggregation and write back to the entries.
                    this.aggregationComboBox.SelectedIndexChanged -= aggregationComboBox_SelectedIndexChanged;
                    foreach (KeyValuePair<string, string> aggregationMethod in aggregationMethods) {
                        aggregationComboBox.Items.Add(aggregationMethod);
                        if (canShowCommonAggregationMethod && aggregationMethod.Value != null && aggregationMethod.Value == commonAggregationMethod) {
                            aggregationComboBox.SelectedIndex = aggregationComboBox.Items.Count - 1;
                        }
                    }
                    this.aggregationComboBox.EndUpdate();
                    this.aggregationComboBox.SelectedIndexChanged += aggregationComboBox_SelectedIndexChanged;
                    this.aggregationComboBox.Enabled = true;
                    shouldShowSettings = true;
                } else {
                    this.aggregationComboBox.Enabled = false;
                }

                if (shouldShowSettings) {
                    ShowControlInAdditionalSettingsPanel(this.aggregationAutoBinPanel);
                    return;
                }

                // Both branches show the message that the selected entries have no common
                // settings.
                if (1 < selectedItems.Count) {
                    ShowAdditionalLabel(Forms.Properties.Resources.SelectColumnsNoCommonSettings);
                } else {
                    ShowAdditionalLabel(Forms.Properties.Resources.SelectColumnsNoCommonSettings);
                }
            }
        }

        /// <summary>
        /// Makes only the given child visible and hides every other control in the panel.
        /// </summary>
        private void ShowControlInAdditionalSettingsPanel(Control controlToShow) {
            foreach (Control control in this.additionalSettingsPanel.Controls) {
                control.Visible = (control == controlToShow);
            }
        }

        private void ShowAdditionalLabel(string text) {
            this.additionalSettingsLabel.Text = text;
            ShowControlInAdditionalSettingsPanel(this.additionalSettingsLabel);
        }

        /// <summary>
        /// With filtering off, nothing is hidden or refreshed, so a column can be added more than
        /// once.
        /// </summary>
        private void UpdateFilter() {
            if (this.useFilter) {
                this.hiddenColumns.Clear();
                foreach (DataTableItem dataTableItem in this.selectedColumns.Items) {
                    this.hiddenColumns.Add(dataTableItem.ColumnName);
                }
                this.availableColumnsSelector.RefreshColumnList();
            }
        }

        /// <summary>
        /// New entries are appended to the end, so their positions follow the current count.
        /// Example: with 3 entries and 2 columns picked, the event reports [3, 4].
        /// </summary>
        private void AddToSelected() {
            List<DataTableItem> selectedItems = new List<DataTableItem>();
            foreach (SimpleColumnSelector.ColumnSelectorItem column in this.availableColumnsSelector.GetSelection()) {
                selectedItems.Add(new DataTableItem(column.Column, column.QualifiedColumnName));
            }
            IList<int> indices = new List<int>(selectedItems.Count);
            int offset = this.selectedColumns.Items.Count;
            for (int i = 0; i < selectedItems.Count; i++) {
                indices.Add(i + offset);
            }

            if (this.supportsAggregation) {
                foreach (DataTableItem selectedItem in selectedItems) {
                    // Each new entry gets the heuristic's default aggregation for its data type.
                    selectedItem.AggregationMethod = this.aggregationHeuristicsComputer(selectedItem.DataType);
                }
            }

            this.selectedColumns.Add(selectedItems);
            UpdateFilter();
            UpdateControlStatus();
            if (this.ExpressionsAdded != null) {
                this.ExpressionsAdded(this, new IndexListEventArgs(indices));
            } else {
                FireExpressionsChanged();
            }
        }

        /// <summary>
        /// Positions are captured before removal because RemoveSelection clears the selection.
        /// Afterwards the same positions are selected again, which now point at the entries that
        /// moved into them, or at the last entry when they are past the end.
        /// </summary>
        private void RemoveFromSelected() {
            IList<int> indices = this.selectedColumns.SelectedIndices;
            this.selectedColumns.RemoveSelection();
            UpdateFilter();
            UpdateControlStatus();
            if (this.ExpressionsRemoved != null) {
                this.ExpressionsRemoved(this, new IndexListEventArgs(indices));
            } else {
                FireExpressionsChanged();
            }

            this.selectedColumns.SetSelection(indices);
            UpdateButtonStatus();
        }

        private void RemoveAllFromSelected() {
            this.selectedColumns.RemoveAll();
            UpdateFilter();
            UpdateControlStatus();
            if (this.ExpressionsAllRemoved != null) {
                this.ExpressionsAllRemoved(this, EventArgs.Empty);
            } else {
                FireExpressionsChanged();
            }
        }

        /// <summary>
        /// The handler is passed down so the helper can detach it during the move. Subscribers get
        /// the positions before the move, and the selection then follows the moved entries.
        /// </summary>
        private void MoveSelectedUp() {
            IList<int> unMovedIndices = this.selectedColumns.SelectedIndices;
            IList<int> movedIndices = this.selectedColumns.MoveSelectionUp(this.selectedColumnsListBox_SelectedIndexChanged);
            if (this.ExpressionsMovedUp != null) {
                this.ExpressionsMovedUp(this, new IndexListEventArgs(unMovedIndices));
            } else {
                FireExpressionsChanged();
            }

            this.selectedColumns.SetSelection(movedIndices);
            UpdateButtonStatus();
        }

        /// <summary>
        /// Works like MoveSelectedUp in the other direction; subscribers get the positions before
        /// the move.
        /// </summary>
        private void MoveSelectedDown() {
            IList<int> unMovedIndices = this.selectedColumns.SelectedIndices;
            IList<int> movedIndices = this.selectedColumns.MoveSelectionDown(this.selectedColumnsListBox_SelectedIndexChanged);
            if (this.ExpressionsMovedDown != null) {
                this.ExpressionsMovedDown(this, new IndexListEventArgs(unMovedIndices));
            } else {
                FireExpressionsChanged();
            }
            this.selectedColumns.SetSelection(movedIndices);
            UpdateButtonStatus();
        }

        private void ChangeAggregation() {
            IList<DataTableItem> selectedItems = this.selectedColumns.SelectedItems;
            // The combo holds pairs of display text and method name, and the method name becomes
            // the new aggregation of every selected entry.
            string newMethod = ((KeyValuePair<string, string>)this.aggregationComboBox.SelectedItem).Value;
            foreach (DataTableItem selectedItem in selectedItems) {
                selectedItem.AggregationMethod = newMethod;
            }

            // The list box is forced to redraw the selected entries so their shown text picks up
            // the new aggregation.
            this.selectedColumns.ForceRefreshOfSelection(this.selectedColumnsListBox_SelectedIndexChanged);
            UpdateControlStatus();
            FireExpressionsChanged();
        }

        private void selectedColumnsListBox_SelectedIndexChanged(object sender, EventArgs e) {
            UpdateControlStatus();
        }

        /// <summary>
        /// Double-clicking in the selected list removes the selected entries, the same as the
        /// Remove button.
        /// </summary>
        private void selectedColumnsListBox_DoubleClick(object sender, EventArgs e) {
            RemoveFromSelected();
        }

        private void availableColumnsSelector_ColumnSelectionChanged(object sender, EventArgs e) {
            UpdateControlStatus();
        }

        /// <summary>
        /// Double-clicking a column in the available list adds it, the same as the Add button.
        /// </summary>
        private void availableColumnsSelector_ColumnSelectionDoubleClick(object sender, EventArgs e) {
            AddToSelected();
        }

        private void addButton_Click(object sender, EventArgs e) {
            AddToSelected();
        }

        private void removeButton_Click(object sender, EventArgs e) {
            RemoveFromSelected();
        }

        private void removeAllButton_Click(object sender, EventArgs e) {
            RemoveAllFromSelected();
        }

        private void moveUpButton_Click(object sender, EventArgs e) {
            MoveSelectedUp();
        }

        private void moveDownButton_Click(object sender, EventArgs e) {
            MoveSelectedDown();
        }

        private void aggregationComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            ChangeAggregation();
        }

        /// <summary>
        /// components owns the error provider and is disposed together with this control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout as a table of three columns: available columns on the left, the
        /// buttons in the middle and the selected list on the right, with the settings panel under
        /// that list. Texts, sizes and positions come from the resources. The list box, the combo,
        /// the selector and every button are wired to their handlers here.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SimpleSelectColumnsControl));
            this.availableColumnsLabel = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            this.leftPanel = new Panel();
            this.availableColumnsSelector = new SimpleColumnSelector();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.rightPanel = new Panel();
            this.innerRightPanel = new Panel();
            this.selectedColumnsListBox = new ToolTipListBox();
            this.additionalSettingsPanel = new Panel();
            this.additionalSettingsLabel = new Label();
            this.aggregationAutoBinPanel = new Panel();
            this.aggregationLabel = new Label();
            this.aggregationComboBox = new ComboBox();
            this.selectedColumnsLabel = new Label();
            this.buttonPanel = new Panel();
            this.removeButton = new Button();
            this.removeAllButton = new Button();
            this.moveDownButton = new Button();
            this.moveUpButton = new Button();
            this.addButton = new Button();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.leftPanel.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.innerRightPanel.SuspendLayout();
            this.additionalSettingsPanel.SuspendLayout();
            this.aggregationAutoBinPanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // availableColumnsLabel
            // 
            resources.ApplyResources(this.availableColumnsLabel, "availableColumnsLabel");
            this.availableColumnsLabel.Name = "availableColumnsLabel";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // leftPanel
            // 
            this.leftPanel.Controls.Add(this.availableColumnsLabel);
            this.leftPanel.Controls.Add(this.availableColumnsSelector);
            resources.ApplyResources(this.leftPanel, "leftPanel");
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.TabStop = true;
            // 
            // availableColumnsSelector
            // 
            this.availableColumnsSelector.AllowExpression = false;
            this.availableColumnsSelector.AllowNoneSelection = false;
            resources.ApplyResources(this.availableColumnsSelector, "availableColumnsSelector");
            this.availableColumnsSelector.ColumnIncludePredicate = null;
            this.availableColumnsSelector.DataTable = null;
            this.availableColumnsSelector.Expression = null;
            this.availableColumnsSelector.HideSelection = false;
            this.availableColumnsSelector.IncludeHierarchies = false;
            this.availableColumnsSelector.MultiSelection = true;
            this.availableColumnsSelector.Name = "availableColumnsSelector";
            this.availableColumnsSelector.SelectWithMouseOver = false;
            this.availableColumnsSelector.ShowDataType = false;
            this.availableColumnsSelector.SwitchTab = null;
            this.availableColumnsSelector.ColumnSelectionChanged += new EventHandler<EventArgs>(this.availableColumnsSelector_ColumnSelectionChanged);
            this.availableColumnsSelector.ColumnSelectionDoubleClick += new EventHandler<EventArgs>(this.availableColumnsSelector_ColumnSelectionDoubleClick);
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.rightPanel, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.buttonPanel, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.leftPanel, 0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.innerRightPanel);
            this.rightPanel.Controls.Add(this.selectedColumnsLabel);
            resources.ApplyResources(this.rightPanel, "rightPanel");
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.TabStop = true;
            // 
            // innerRightPanel
            // 
            resources.ApplyResources(this.innerRightPanel, "innerRightPanel");
            this.innerRightPanel.Controls.Add(this.selectedColumnsListBox);
            this.innerRightPanel.Controls.Add(this.additionalSettingsPanel);
            this.innerRightPanel.Name = "innerRightPanel";
            // 
            // selectedColumnsListBox
            // 
            resources.ApplyResources(this.selectedColumnsListBox, "selectedColumnsListBox");
            this.selectedColumnsListBox.BackColor = SystemColors.Window;
            this.selectedColumnsListBox.CausesValidation = false;
            this.selectedColumnsListBox.FormattingEnabled = true;
            this.selectedColumnsListBox.Name = "selectedColumnsListBox";
            this.selectedColumnsListBox.SelectionMode = SelectionMode.MultiExtended;
            this.selectedColumnsListBox.SelectedIndexChanged += new EventHandler(this.selectedColumnsListBox_SelectedIndexChanged);
            this.selectedColumnsListBox.DoubleClick += new EventHandler(this.selectedColumnsListBox_DoubleClick);
            // 
            // additionalSettingsPanel
            // 
            this.additionalSettingsPanel.Controls.Add(this.additionalSettingsLabel);
            this.additionalSettingsPanel.Controls.Add(this.aggregationAutoBinPanel);
            resources.ApplyResources(this.additionalSettingsPanel, "additionalSettingsPanel");
            this.additionalSettingsPanel.Name = "additionalSettingsPanel";
            // 
            // additionalSettingsLabel
            // 
            resources.ApplyResources(this.additionalSettingsLabel, "additionalSettingsLabel");
            this.additionalSettingsLabel.Name = "additionalSettingsLabel";
            // 
            // aggregationAutoBinPanel
            // 
            this.aggregationAutoBinPanel.Controls.Add(this.aggregationLabel);
            this.aggregationAutoBinPanel.Controls.Add(this.aggregationComboBox);
            resources.ApplyResources(this.aggregationAutoBinPanel, "aggregationAutoBinPanel");
            this.aggregationAutoBinPanel.Name = "aggregationAutoBinPanel";
            // 
            // aggregationLabel
            // 
            resources.ApplyResources(this.aggregationLabel, "aggregationLabel");
            this.aggregationLabel.Name = "aggregationLabel";
            // 
            // aggregationComboBox
            // 
            resources.ApplyResources(this.aggregationComboBox, "aggregationComboBox");
            this.aggregationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.aggregationComboBox.FormattingEnabled = true;
            this.aggregationComboBox.Name = "aggregationComboBox";
            this.aggregationComboBox.SelectedIndexChanged += new EventHandler(this.aggregationComboBox_SelectedIndexChanged);
            // 
            // selectedColumnsLabel
            // 
            resources.ApplyResources(this.selectedColumnsLabel, "selectedColumnsLabel");
            this.selectedColumnsLabel.Name = "selectedColumnsLabel";
            // 
            // buttonPanel
            // 
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Controls.Add(this.removeButton);
            this.buttonPanel.Controls.Add(this.removeAllButton);
            this.buttonPanel.Controls.Add(this.moveDownButton);
            this.buttonPanel.Controls.Add(this.moveUpButton);
            this.buttonPanel.Controls.Add(this.addButton);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.TabStop = true;
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.Click += new EventHandler(this.removeButton_Click);
            // 
            // removeAllButton
            // 
            resources.ApplyResources(this.removeAllButton, "removeAllButton");
            this.removeAllButton.Name = "removeAllButton";
            this.removeAllButton.Click += new EventHandler(this.removeAllButton_Click);
            // 
            // moveDownButton
            // 
            resources.ApplyResources(this.moveDownButton, "moveDownButton");
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.Click += new EventHandler(this.moveDownButton_Click);
            // 
            // moveUpButton
            // 
            resources.ApplyResources(this.moveUpButton, "moveUpButton");
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.Click += new EventHandler(this.moveUpButton_Click);
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.Click += new EventHandler(this.addButton_Click);
            // 
            // SimpleSelectColumnsControl
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.tableLayoutPanel);
            resources.ApplyResources(this, "$this");
            this.Name = "SimpleSelectColumnsControl";
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.leftPanel.ResumeLayout(false);
            this.leftPanel.PerformLayout();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.rightPanel.ResumeLayout(false);
            this.rightPanel.PerformLayout();
            this.innerRightPanel.ResumeLayout(false);
            this.additionalSettingsPanel.ResumeLayout(false);
            this.aggregationAutoBinPanel.ResumeLayout(false);
            this.aggregationAutoBinPanel.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
