/*
 * Lets the user pick one column of a fixed data type from a document table, plus a row scope (all
 * rows, filtered rows or a marking), and exposes the choice through SelectedDataColumn and
 * SelectedRowMask. The constructor fills three things in order: the table combo, then the column
 * selector, then the row-scope controls. The column selector is fed a WrappedTable view that hides
 * columns of other types and hierarchy columns. Picking another table rebuilds that view. While
 * the document is performing a load, only imported, non-refreshing tables and source-backed
 * columns are offered, and the filtered and marked options are disabled. IsGetValuesEnabled
 * applies the same table rule, so callers can decide whether to open the dialog at all.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
    internal class GetColumnValuesDialog : Form {
        private readonly AnalysisApplication application;
        private System.ComponentModel.IContainer components;
        private Button cancelButton;
        private Button okButton;
        private ErrorProvider errorProvider;
        private Label columnLabel;
        private Button helpButton;
        private DxpHelpProvider helpProvider;
        private SimpleColumnSelector simpleColumnSelector;
        private ComboBox comboBoxTable;
        private Label label1;
        private Panel dataTablePanel;
        private ColorAndTextComboBox markedRowsComboBox;
        private RadioButton markedRowsRadioButton;
        private RadioButton filteredRowsRadioButton;
        private RadioButton allRowsRadioButton;
        private readonly DataType restrictToDataType;
        /// <summary>
        /// Taken once from PerformingLoad in the constructor; every later check uses this snapshot,
        /// not the live flag.
        /// </summary>
        private readonly bool onlyImportedColumns;
        private readonly string defaultColumnName;

        private GetColumnValuesDialog() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// The three fields must be assigned before PopulateTableSelector runs. Setting the table
        /// combo's SelectedIndex raises SelectedIndexChanged, which calls PopulateColumnSelector,
        /// and that method reads restrictToDataType, onlyImportedColumns and defaultColumnName.
        /// </summary>
        public GetColumnValuesDialog(AnalysisApplication application, DataType dataType, string defaultSelection) : this() {
            this.application = application;
            restrictToDataType = dataType;
            onlyImportedColumns = application.Document.Data.PerformingLoad;
            defaultColumnName = defaultSelection;

            PopulateTableSelector(application);
            PopulateColumnSelector();
            PopulateFilterSelectors(application);
        }

        /// <summary>
        /// Resets the row scope to all rows, then enables the marked option only when not loading
        /// and the document has at least one marking.
        /// </summary>
        private void PopulateFilterSelectors(AnalysisApplication application) {
            allRowsRadioButton.Checked = true;
            allRowsRadioButton.Enabled = true;
            filteredRowsRadioButton.Enabled = !onlyImportedColumns;
            markedRowsComboBox.Enabled = false;
            markedRowsRadioButton.Enabled = !onlyImportedColumns;

            if (!onlyImportedColumns) {
                // With no markings there is nothing to list, so both the marked radio button and
                // its combo stay disabled.
                if (application.Document.Data.Markings.Count == 0) {
                    markedRowsComboBox.Enabled = false;
                    markedRowsRadioButton.Enabled = false;
                } else {
                    markedRowsComboBox.Items.Clear();

                    int counter = 0;
                    int defaultItemIndex = 0;
                    // Finds the default marking's position while adding items. If the default is
                    // null or not found, defaultItemIndex stays 0 and the first marking is
                    // preselected.
                    DataMarkingSelection defaultMarking = application.Document.Data.Markings.DefaultMarkingReference;
                    foreach (DataMarkingSelection marking in application.Document.Data.Markings) {
                        if (defaultMarking != null && marking == defaultMarking) {
                            defaultItemIndex = counter;
                        }
                        // The marking object is kept as the item's Tag; SelectedRowMask reads it
                        // back from there.
                        markedRowsComboBox.Items.Add(new ColorAndTextItem(marking.Color, marking.Name, marking));
                        counter++;
                    }

                    markedRowsComboBox.SelectedIndex = defaultItemIndex;
                }
            }
        }

        /// <summary>
        /// Rebuilds the column list from the table currently selected in comboBoxTable, then
        /// refreshes the OK button state.
        /// </summary>
        private void PopulateColumnSelector() {
            IDataTable dataTable = new WrappedTable((DataTable)comboBoxTable.SelectedItem, restrictToDataType, onlyImportedColumns);

            simpleColumnSelector.DataTable = dataTable;
            // An empty view gets no selection call, so the selector has no selection and OK ends
            // up disabled.
            if (dataTable.ColumnCount > 0) {
                // Prefers the caller's default column when the filtered view contains it;
                // otherwise the first kept column is selected.
                if (dataTable.Contains(defaultColumnName))  {
                    simpleColumnSelector.Select(defaultColumnName);
                } else {
                    simpleColumnSelector.Select(0);
                }
            }

            ValidateOkButton();
        }

        /// <summary>
        /// Fills the table combo with GetValidTables and chooses the selection in this order: the
        /// active table, then the default table, then index 0. For example, with tables A, B and C,
        /// no active table among them and B as default, index 1 is selected.
        /// </summary>
        private void PopulateTableSelector(AnalysisApplication application) {
            DataTable activeTable = application.Document.ActiveDataTableReference;
            DataTable defaultTable = application.Document.Data.Tables.DefaultTableReference;
            int activeTableIndex = -1;
            int defaultTableIndex = -1;

            comboBoxTable.DisplayMember = "Name";
            comboBoxTable.Items.Clear();

            int index = 0;
            foreach (DataTable table in GetValidTables()) {
                if (activeTable != null && activeTable == table) {
                    activeTableIndex = index;
                }

                if (defaultTable != null && defaultTable == table) {
                    defaultTableIndex = index;
                }

                comboBoxTable.Items.Add(table);
                index++;
            }

            if (activeTableIndex != -1) {
                comboBoxTable.SelectedIndex = activeTableIndex;
            } else if (defaultTableIndex != -1) {
                comboBoxTable.SelectedIndex = defaultTableIndex;
            } else {
                comboBoxTable.SelectedIndex = 0;
            }
            // The combo is only enabled when there is more than one table to choose from.
            comboBoxTable.Enabled = (comboBoxTable.Items.Count > 1);
        }

        /// <summary>
        /// OK is enabled exactly when the column selector has a selection; the selection-change and
        /// double-click handlers both call this.
        /// </summary>
        private void ValidateOkButton() {
            okButton.Enabled = simpleColumnSelector.HasSelection;
        }

        /// <summary>
        /// A read-only IDataTable view over one table. It keeps only columns whose DataType equals
        /// the requested type and whose Source is not a HierarchyColumnImpl. When
        /// onlyImportedColumns is set, it also keeps only columns whose Source is a
        /// SourceColumnImpl. Only name, column lookup, count and search are implemented; the
        /// registry, session and name-validation members throw NotSupportedException.
        /// </summary>
        private class WrappedTable : IDataTable {
            private readonly string tableName;
            private readonly List<DataColumn> columns;
            private readonly Dictionary<string, IDataColumn> nameToColumn;

            public WrappedTable(DataTable dataTable, DataType restrictDataType, bool onlyImportedColumns) {
                tableName = dataTable.Name;
                columns = new List<DataColumn>();
                nameToColumn = new Dictionary<string, IDataColumn>();

                foreach (DataColumn column in dataTable.Columns) {
                    // Example: when restricting to one type during a load, a column of that type
                    // with a hierarchy source is dropped here. A column of that type whose source
                    // is not a SourceColumnImpl is dropped at the next check.
                    if ((column.DataType == restrictDataType) && (!(column.Source is HierarchyColumnImpl))) {
                        if (onlyImportedColumns && !(column.Source is SourceColumnImpl)) {
                            continue;
                        }

                        columns.Add(column);
                        nameToColumn.Add(column.Name, column);
                    }
                }
            }

            public bool SupportsUnaggregatedQueries {
                get { return true; }
            }

            Elteno.Dxp.Data.Transformations.PreviewTable IDataTable.CreatePreviewTable(int requestedRowCountHint) {
                throw ExceptionHelper.NotSupported("Not supported.");
            }

            public string Name {
                get { return tableName; }
            }

            public bool Contains(string name) {
                return nameToColumn.ContainsKey(name);
            }

            /// <summary>
            /// Throws KeyNotFoundException for a name outside the filtered set; use Contains or
            /// TryGetColumn when the name may be absent.
            /// </summary>
            public IDataColumn this[string name] {
                get { return nameToColumn[name]; }
            }

            public IDataColumn this[int index] {
                get { return columns[index]; }
            }

            public bool TryGetColumn(string name, out IDataColumn column) {
                return nameToColumn.TryGetValue(name, out column);
            }

            public int ColumnCount {
                get { return columns.Count; }
            }

            /// <summary>
            /// Searches only the kept columns, so hidden columns never appear in search results.
            /// </summary>
            public IEnumerable<IDataColumn> FindAll(string searchString) {
                foreach (DataColumn column in Elteno.Dxp.Data.Collections.SearchableCollection.FindAll(searchString, columns)) {
                    yield return column;
                }
            }

            public Elteno.Dxp.Data.Computations.IMethodRegistry MethodRegistry {
                get { throw new NotSupportedException(); }
            }

            public Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry PropertyRegistry {
                get { throw new NotSupportedException(); }
            }

            public Elteno.Dxp.Data.Cxx.CxxSession CxxSession {
                get { throw new NotSupportedException(); }
            }

            public Elteno.Dxp.Data.Computations.GlobalMethodRegistry GlobalMethodRegistry {
                get { throw new NotSupportedException(); }
            }

            public bool IsValidColumnName(string name) {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A new table means a new filtered column set, so the selector is rebuilt and the default
        /// column is tried again.
        /// </summary>
        private void comboBoxTable_SelectedIndexChanged(object sender, EventArgs e) {
            PopulateColumnSelector();
        }

        private void simpleColumnSelector_ColumnSelectionChanged(object sender, EventArgs e) {
            ValidateOkButton();
        }

        /// <summary>
        /// Double-clicking a column accepts the dialog, but only when OK would be enabled.
        /// </summary>
        private void simpleColumnSelector_ColumnSelectionDoubleClick(object sender, EventArgs e) {
            ValidateOkButton();
            if (okButton.Enabled) {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Keeps the marking combo usable only while the marked option is checked.
        /// </summary>
        private void markedRowsRadioButton_CheckedChanged(object sender, EventArgs e) {
            markedRowsComboBox.Enabled = markedRowsRadioButton.Checked;
        }

        private void helpButton_Click(object sender, EventArgs e) {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Takes the first name from the selector, which allows a single selection. It resolves
        /// that name against the real selected table's Columns rather than the wrapper, and returns
        /// null when the name is null or empty.
        /// </summary>
        public DataColumn SelectedDataColumn {
            get {
                string name = simpleColumnSelector.GetColumnSelection()[0];
                if (string.IsNullOrEmpty(name) != true) {
                    return ((DataTable)comboBoxTable.SelectedItem).Columns[name];
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps the checked radio button to a row Selection for the selected table. All rows gives
        /// a full selection, and a marking uses the DataMarkingSelection stored in the combo item's
        /// Tag. The filtered option uses the page manager's active filtering, falling back to the
        /// document's default filtering when that is null. Returns null if no option is checked.
        /// </summary>
        public Selection SelectedRowMask {
            get {
                Document document = application.Document;
                DataTable dataTable = (DataTable)comboBoxTable.SelectedItem;

                if (allRowsRadioButton.Checked) {
                    return Selection.CreateFull();
                } else if (markedRowsRadioButton.Checked) {
                    return ((DataMarkingSelection)((ColorAndTextItem)markedRowsComboBox.SelectedItem).Tag).GetSelection2(dataTable);
                } else if (filteredRowsRadioButton.Checked) {
                    DataSelection dataSelection = document.PageManager.ActiveFiltering;
                    if (dataSelection == null) {
                        dataSelection = document.Data.Filterings.DefaultFilteringReference;
                    }
                    return dataSelection.GetSelection2(dataTable);
                }
                return null;
            }
        }

        /// <summary>
        /// Throws when the application has no document. Outside a load it returns every table;
        /// during a load it returns only imported tables that are not refreshing.
        /// </summary>
        private IList<DataTable> GetValidTables() {
            List<DataTable> validTables  = new List<DataTable>();

            if (application.Document == null) {
                throw ExceptionHelper.InvalidOperation("This dialog should not be enabled when there is no document.");
            }


            if (!application.Document.Data.PerformingLoad) {
                validTables.AddRange(application.Document.Data.Tables);
                return validTables;
            } else {
                foreach (DataTable dataTable in application.Document.Data.Tables) {
                    if (dataTable.TableType == DataTableType.Imported && !dataTable.Refreshing) {
                        validTables.Add(dataTable);
                    }
                }
                return validTables;
            }

        }

        /// <summary>
        /// Is the ability to open get values dialog.
        /// </summary>
        public static bool IsGetValuesEnabled(AnalysisApplication application) {
            // If application doesn't have document or table there is nothing to do.
            if (application.Document == null || application.Document.Data.Tables.Count == 0) {
                return false;
            }

            // If you're performing a load you have to concider which tables are already
            // added to the document.
            if (application.Document.Data.PerformingLoad) {
                // Same rule as GetValidTables, so a true result here means the dialog's table list
                // will not be empty.
                foreach (DataTable dataTable in application.Document.Data.Tables) {
                    if (dataTable.TableType == DataTableType.Imported && !dataTable.Refreshing) {
                        return true;
                    }
                }
                return false; // No valid table, nothing to do.
            }

            return true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GetColumnValuesDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.columnLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.dataTablePanel = new System.Windows.Forms.Panel();
            this.markedRowsComboBox = new ColorAndTextComboBox();
            this.markedRowsRadioButton = new System.Windows.Forms.RadioButton();
            this.filteredRowsRadioButton = new System.Windows.Forms.RadioButton();
            this.allRowsRadioButton = new System.Windows.Forms.RadioButton();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxTable = new System.Windows.Forms.ComboBox();
            this.simpleColumnSelector = new Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector();
            this.dataTablePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // columnLabel
            // 
            resources.ApplyResources(this.columnLabel, "columnLabel");
            this.columnLabel.Name = "columnLabel";
            this.helpProvider.SetShowHelp(this.columnLabel, ((bool)(resources.GetObject("columnLabel.ShowHelp"))));
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpProvider.SetHelpKeyword(this.helpButton, Resources.EmptyCellText);
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // dataTablePanel
            // 
            this.dataTablePanel.Controls.Add(this.markedRowsComboBox);
            this.dataTablePanel.Controls.Add(this.markedRowsRadioButton);
            this.dataTablePanel.Controls.Add(this.filteredRowsRadioButton);
            this.dataTablePanel.Controls.Add(this.allRowsRadioButton);
            resources.ApplyResources(this.dataTablePanel, "dataTablePanel");
            this.dataTablePanel.Name = "dataTablePanel";
            this.helpProvider.SetShowHelp(this.dataTablePanel, ((bool)(resources.GetObject("dataTablePanel.ShowHelp"))));
            // 
            // markedRowsComboBox
            // 
            this.markedRowsComboBox.DisplayMember = "Name";
            this.markedRowsComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.markedRowsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.markedRowsComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.markedRowsComboBox, "markedRowsComboBox");
            this.markedRowsComboBox.Name = "markedRowsComboBox";
            this.helpProvider.SetShowHelp(this.markedRowsComboBox, ((bool)(resources.GetObject("markedRowsComboBox.ShowHelp"))));
            // 
            // markedRowsRadioButton
            // 
            resources.ApplyResources(this.markedRowsRadioButton, "markedRowsRadioButton");
            this.markedRowsRadioButton.Name = "markedRowsRadioButton";
            this.helpProvider.SetShowHelp(this.markedRowsRadioButton, ((bool)(resources.GetObject("markedRowsRadioButton.ShowHelp"))));
            this.markedRowsRadioButton.UseVisualStyleBackColor = true;
            this.markedRowsRadioButton.CheckedChanged += new System.EventHandler(this.markedRowsRadioButton_CheckedChanged);
            // 
            // filteredRowsRadioButton
            // 
            resources.ApplyResources(this.filteredRowsRadioButton, "filteredRowsRadioButton");
            this.filteredRowsRadioButton.Name = "filteredRowsRadioButton";
            this.helpProvider.SetShowHelp(this.filteredRowsRadioButton, ((bool)(resources.GetObject("filteredRowsRadioButton.ShowHelp"))));
            this.filteredRowsRadioButton.UseVisualStyleBackColor = true;
            // 
            // allRowsRadioButton
            // 
            resources.ApplyResources(this.allRowsRadioButton, "allRowsRadioButton");
            this.allRowsRadioButton.Checked = true;
            this.allRowsRadioButton.Name = "allRowsRadioButton";
            this.helpProvider.SetShowHelp(this.allRowsRadioButton, ((bool)(resources.GetObject("allRowsRadioButton.ShowHelp"))));
            this.allRowsRadioButton.TabStop = true;
            this.allRowsRadioButton.UseVisualStyleBackColor = true;
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboBoxTable
            // 
            this.comboBoxTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTable.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxTable, "comboBoxTable");
            this.comboBoxTable.Name = "comboBoxTable";
            this.comboBoxTable.SelectedIndexChanged += new System.EventHandler(this.comboBoxTable_SelectedIndexChanged);
            // 
            // simpleColumnSelector
            // 
            this.simpleColumnSelector.DataTable = null;
            this.simpleColumnSelector.IncludeHierarchies = false;
            resources.ApplyResources(this.simpleColumnSelector, "simpleColumnSelector");
            this.simpleColumnSelector.MinimumSize = new System.Drawing.Size(110, 97);
            this.simpleColumnSelector.MultiSelection = false;
            this.simpleColumnSelector.Name = "simpleColumnSelector";
            this.simpleColumnSelector.SelectWithMouseOver = false;
            this.simpleColumnSelector.ShowDataType = false;
            this.simpleColumnSelector.SwitchTab = null;
            this.simpleColumnSelector.ColumnSelectionChanged += new System.EventHandler<System.EventArgs>(this.simpleColumnSelector_ColumnSelectionChanged);
            this.simpleColumnSelector.ColumnSelectionDoubleClick += new System.EventHandler<System.EventArgs>(this.simpleColumnSelector_ColumnSelectionDoubleClick);
            // 
            // GetColumnValuesDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.dataTablePanel);
            this.Controls.Add(this.simpleColumnSelector);
            this.Controls.Add(this.comboBoxTable);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.columnLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GetColumnValuesDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.dataTablePanel.ResumeLayout(false);
            this.dataTablePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
