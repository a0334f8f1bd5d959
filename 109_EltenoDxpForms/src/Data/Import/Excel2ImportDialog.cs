/*
 * Lets the user preview an Excel worksheet in a grid and mark how its rows and columns are to be
 * read before import, editing the shared Excel2PromptModel directly. The constructor picks a
 * worksheet (the requested one, or else the first that loads), builds an Excel2PreviewDataTable
 * from it, and SetUpDataViewer turns that preview into a grid. The grid has three header rows
 * (names, types, included) above one row per sheet row, and each of those rows leads with an
 * editable caption combo. Grid edits stay in the grid until Refresh or OK runs RefreshAndValidate,
 * which copies the settings into the preview table, validates them, refreshes the preview and
 * rebuilds the grid. Choosing another worksheet clears the user's per-sheet choices in the model
 * and rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Import
{
    /// <summary>
    /// Construct only through the public constructor. It may throw ImportException when no
    /// worksheet loads, and when the workbook has no sheets it sets DialogResult to Cancel and
    /// builds no grid, so callers need to check before showing it.
    /// </summary>
    internal sealed class Excel2ImportDialog : Form
    {
        /// <summary>
        /// Upper bound on the grid's data columns. SetUpDataViewer uses the smaller of this and the
        /// sheet's column count, and the grid gets one more column for captions.
        /// </summary>
        const int MaxColumns = 65534;
        /// <summary>
        /// Number of fixed rows (name, type, included) at the top of the grid. Grid row i &gt;= 3
        /// shows preview row i - 3, so grid row 5 is preview row 2.
        /// </summary>
        const int HeaderRows = 3;

        /// <summary>
        /// Type names offered in each type-row combo. The entry at index 0, String, is the fallback
        /// when a column's type name isn't in this list.
        /// </summary>
        static readonly object[] dataTypes = new object[] { "String", "Integer", "Real", "Currency", "Date", "Time", "DateTime", "TimeSpan", "LongInteger", "SingleReal", "Boolean" };
        /// <summary>
        /// Background for ignored and comment rows. typeRowColor and nameRowCaptionColor mark rows
        /// captioned as types or names, both on load and when the caption changes.
        /// </summary>
        static readonly Color ignoredRowColor = Color.FromArgb(223, 223, 223);
        static readonly Color typeRowColor = Color.Bisque;
        static readonly Color nameRowCaptionColor = Color.FromArgb(217, 241, 255);

        /// <summary>
        /// Shared with the caller through the wrapper. The dialog writes WorksheetName and
        /// IgnoreEmptyRows into it and clears its per-sheet lists when the worksheet changes.
        /// </summary>
        readonly Excel2PromptModel excelSettings;
        /// <summary>
        /// Same order as the worksheetComboBox items, so a combo index maps straight to a sheet
        /// name.
        /// </summary>
        readonly List<string> originalWorksheetNames = new List<string>();
        /// <summary>
        /// Preview of the current sheet. Each replacement, whether for a sheet change or a changed
        /// empty-row option, is followed by SetUpDataViewer.
        /// </summary>
        Excel2PreviewDataTable previewDataTable;
        /// <summary>
        /// Starts at -1, the value at which dataViewer_EditingControlShowing attaches
        /// DoSelectionChangeCommited. After that it holds the selected index of the combo being
        /// edited.
        /// </summary>
        int comboEditorIndex = -1;
        /// <summary>
        /// Combo index of the sheet now loaded into previewDataTable.
        /// worksheetComboBox_SelectedIndexChanged compares against it to skip reloading the same
        /// sheet.
        /// </summary>
        int workingWorksheetComboBoxIndex;

        /// <summary>
        /// Runs only the designer setup; the public constructor chains to it before loading any
        /// data.
        /// </summary>
        private Excel2ImportDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Create a file dialog form with initial settings given by the wrapper.
        /// </summary>
        public Excel2ImportDialog(RichExcel2PromptModelWrapper initialSettingsWrapper)
            : this()
        {
            // AddData registers its context menus in this container so that Dispose frees them.
            if (components == null)
                components = new Container();
            
            excelSettings = initialSettingsWrapper.Excel2PromptModel;
            ignoreEmptyRowsCheckbox.Checked = excelSettings.IgnoreEmptyRows;
            // Fills the combo and originalWorksheetNames together; an empty list means the
            // workbook has no sheets.
            InitWorksheetsComboBox();
            if (this.worksheetComboBox.Items.Count > 0)
                worksheetComboBox.SelectedIndex = 0;
            else
            {
                // With no sheets there is nothing to preview. The user is told, the dialog is
                // marked cancelled, and the constructor returns before previewDataTable or the
                // grid are built.
                MessageBox.Show(
                    Resources.ImportExcel_WorkbookEmpty,
                    Text, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.None, 
                    MessageBoxDefaultButton.Button1, 
                    MessageBoxUtilities.GetMessageBoxOptions(this));
                DialogResult = DialogResult.Cancel;
                return;
            }

            // Holds the last load failure; it is rethrown only if no worksheet at all can be
            // loaded.
            ImportException initException = null;
            if (excelSettings.WorksheetName != null)
            {
                try
                {
                    // Try to open the proposed worksheet
                    workingWorksheetComboBoxIndex = originalWorksheetNames.IndexOf(excelSettings.WorksheetName);
                    // A requested name that is not in the workbook is cleared, so the fallback
                    // loop below picks a sheet.
                    if (workingWorksheetComboBoxIndex == -1) excelSettings.WorksheetName = null;
                    else
                    {
                        // The SelectedIndexChanged handler isn't attached yet, so this selection
                        // does not reload the sheet; the preview is built directly on the next
                        // line.
                        worksheetComboBox.SelectedIndex = workingWorksheetComboBoxIndex;
                        previewDataTable = new Excel2PreviewDataTable(excelSettings);
                    }
                }
                catch (ImportException e)
                {
                    // Clearing the name sends control into the fallback loop. The exception is
                    // kept in case that loop also fails.
                    initException = e;
                    excelSettings.WorksheetName = null;
                }
                catch (ArgumentOutOfRangeException)
                {
                    // It is possible to get a "ArgumentOutOfRangeException" when clicking the 'Cancel' button. 
                    // "ArgumentOutOfRangeException" can be thrown by the 'excelSettings.WorksheetName'-property-getter 
                    // if the connection to Excel has been dropped.
                }
            }
            // Tries each sheet in workbook order and keeps the first that yields a preview. For
            // sheets A, B and C where A throws, B is loaded, the combo shows B and the error from
            // A is dropped.
            if (excelSettings.WorksheetName == null || initException != null)
            {
                for (int i = 0; i < originalWorksheetNames.Count; i++)
                {
                    try
                    {
                        excelSettings.WorksheetName = originalWorksheetNames[i];
                        previewDataTable = new Excel2PreviewDataTable(excelSettings);
                        workingWorksheetComboBoxIndex = i;
                        worksheetComboBox.SelectedIndex = workingWorksheetComboBoxIndex;
                        initException = null;
                        break;
                    }
                    catch (ImportException e)
                    {
                        // A failing sheet leaves no name set. If every sheet fails, the error from
                        // the last one remains and is thrown below.
                        excelSettings.WorksheetName = null;
                        initException = e;
                    }
                }
            }
            if (initException != null)
            {
                throw initException;
            }

            // Temporary files keep the default title; other files show their file name in it.
            if (!InternalIOUtilities.IsEltenoTempFile(excelSettings.FilePath))
            {
                Text = Localization.Format(Resources.ImportExcel_TitleFileNameFormat, System.IO.Path.GetFileName(excelSettings.FilePath));
            }

            // Attached only now so that the selections made above do not run the reload-and-reset
            // handler.
            this.worksheetComboBox.SelectedIndexChanged += worksheetComboBox_SelectedIndexChanged;

            // Builds the grid from the preview chosen above.
            SetUpDataViewer();
        }

        /// <summary>
        /// True when p exactly matches one of dataTypes. string.Equals is ordinal and
        /// case-sensitive, so "integer" fails where "Integer" passes.
        /// </summary>
        private static bool ValidateTypeName(string p)
        {
            return dataTypes.Any(t => t.ToString().Equals(p));
        }

        /// <summary>
        /// Rebuilds the whole grid from previewDataTable and discards any grid edits not yet
        /// copied, so callers copy them into the preview first, as RefreshAndValidate does. Columns
        /// must exist before rows. AddHeaderRows must run before AddData because it leaves the text
        /// box cell templates that AddData's new rows take their cells from.
        /// </summary>
        private void SetUpDataViewer()
        {
            dataViewer.Rows.Clear();
            dataViewer.Columns.Clear();

            // For a sheet of 10 columns this gives 10, and the grid gets 11 columns counting the
            // caption column.
            int maxNumColumns = Math.Min(MaxColumns, previewDataTable.ColumnCount);

            CreateColumns(maxNumColumns);
            AddHeaderRows(maxNumColumns);
            AddData(maxNumColumns);
        }

        private void CreateColumns(int columns)
        {
            // Column 0 is a combo column, so every row AddData adds gets a combo cell there for
            // its caption. The header rows supply their own text cells instead.
            DataGridViewComboBoxColumn comboBoxColumn = new DataGridViewComboBoxColumn();
            dataViewer.Columns.Add(comboBoxColumn);

            for (int i = 1; i < columns + 1; i++)
            {
                // A column built this way has no cell template; AddHeaderRows supplies one before
                // any row is added through Rows.Add.
                DataGridViewColumn column = new DataGridViewColumn();
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
                column.FillWeight = 1;
                // Names run Col1..ColN, matching grid index i, which shows preview column i - 1.
                column.Name = "Col" + i.ToString();
                dataViewer.Columns.Add(column);
            }
        }

        /// <summary>
        /// Adds grid rows 0, 1 and 2, holding column names, column types and included flags, each
        /// led by a read-only caption cell. GetColumnSettings and ValidateColumnNames read these
        /// rows back by those fixed indexes.
        /// </summary>
        private void AddHeaderRows(int columns)
        {
            DataGridViewRow columnNameRow = new DataGridViewRow();
            columnNameRow.DefaultCellStyle.BackColor = Color.LightGray;

            DataGridViewCell[] nameCells = new DataGridViewCell[columns + 1];
            nameCells[0] = new DataGridViewTextBoxCell();
            nameCells[0].Value = Resources.NameRow;
            for (int i = 1; i < nameCells.Length; i++)
            {
                nameCells[i] = new DataGridViewTextBoxCell();
                // Grid column i shows preview column i - 1, so cell 1 holds the first sheet
                // column's name.
                nameCells[i].Value = previewDataTable.GetColumnName(i - 1);
            }
            columnNameRow.Cells.AddRange(nameCells);
            dataViewer.Rows.Add(columnNameRow);
            nameCells[0].ReadOnly = true;

            DataGridViewRow columnTypeRow = new DataGridViewRow();
            columnTypeRow.DefaultCellStyle.BackColor = Color.LightGray;

            DataGridViewCell[] typeCells = new DataGridViewCell[columns + 1];
            typeCells[0] = new DataGridViewTextBoxCell();
            object[] typeValues = new object[columns + 1];
            typeValues[0] = Resources.TypeRow;
            for (int i = 1; i < typeCells.Length; i++)
            {
                typeCells[i] = new DataGridViewComboBoxCell();
                ((DataGridViewComboBoxCell)typeCells[i]).Items.AddRange(dataTypes);
                // A type name outside dataTypes is shown as String, the first entry, so the
                // combo's value is always one of its items.
                if (ValidateTypeName(previewDataTable.GetColumnType(i - 1).Name))
                    typeValues[i] = previewDataTable.GetColumnType(i - 1).Name;
                else
                    typeValues[i] = dataTypes[0];
            }
            columnTypeRow.Cells.AddRange(typeCells);
            // Values go in through SetValues after the cells join the row; SetValues fills cells
            // in order from index 0, so typeValues[0] lands on the caption cell.
            columnTypeRow.SetValues(typeValues);
            dataViewer.Rows.Add(columnTypeRow);
            typeCells[0].ReadOnly = true;

            DataGridViewRow columnIncludedRow = new DataGridViewRow();
            columnIncludedRow.DefaultCellStyle.BackColor = Color.LightGray;

            DataGridViewCell[] includedCells = new DataGridViewCell[columns + 1];
            includedCells[0] = new DataGridViewTextBoxCell();

            for (int i = 1; i < includedCells.Length; i++)
            {
                //Setting the column CellTemplate before setting the value to avoid InvalidCastException when run on a machine with a non-english localization
                dataViewer.Columns[i].CellTemplate = new DataGridViewCheckBoxCell();

                includedCells[i] = new DataGridViewCheckBoxCell();
                includedCells[i].ValueType = typeof(Boolean);
                // Checked means the preview does not ignore this column; GetColumnSettings reads
                // the box back when settings are applied.
                includedCells[i].Value = !previewDataTable.IsIgnoredColumn(i - 1);
                includedCells[i].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            includedCells[0].Value = Resources.IncludedRow;
            columnIncludedRow.Cells.AddRange(includedCells);
            dataViewer.Rows.Add(columnIncludedRow);

            // Restores text box templates once the checkbox row is in place, so the rows AddData
            // adds get text cells in columns 1..N.
            for (int i = 1; i < includedCells.Length; i++)
                dataViewer.Columns[i].CellTemplate = new DataGridViewTextBoxCell();

            includedCells[0].ReadOnly = true;
        }

        /// <summary>
        /// Adds one grid row per preview row, at grid index i + 3, with a caption combo in column 0
        /// and read-only values in the rest. The preview's row type picks the caption, the
        /// background colour and the caption choices offered.
        /// </summary>
        private void AddData(int columns)
        {
            ToolStripMenuItem ignoreMenuItem = new ToolStripMenuItem(Resources.IgnoreContextMenuItem);
            ignoreMenuItem.Click += ignoreMenuItem_Click;
            ToolStripMenuItem dataMenuItem = new ToolStripMenuItem(Resources.DataContextMenuItem);
            dataMenuItem.Click += dataMenuItem_Click;
            // One menu, with Ignore and Data items, is shared by every data row and owned by
            // components. Each rebuild creates another menu, and all of them stay until the form
            // is disposed.
            ContextMenuStrip menuStrip = new ContextMenuStrip(components);
            menuStrip.Items.Add(ignoreMenuItem);
            menuStrip.Items.Add(dataMenuItem);

            // Caption choices for rows that are not comments. GetRowSettings and ChangeRowColor
            // compare captions against these same resource strings.
            object[] rowCaptions = new object[] { Resources.IgnoredRowCaption, Resources.NameRowCaption, Resources.TypeRowCaption, Resources.DataRowCaption };

            for (int i = 0; i < previewDataTable.RowCount; i++)
            {
                RowType rowType = previewDataTable.GetRowType(i);

                // Rows.Add() builds the row from the column templates, giving a combo cell in
                // column 0 and text cells after it.
                int rowIndex = dataViewer.Rows.Add();
                DataGridViewRow dataRow = dataViewer.Rows[rowIndex];
                dataRow.ContextMenuStrip = menuStrip;

                object[] cellValues = new object[columns + 1];
                if (rowType == RowType.IgnoredRow)
                {
                    cellValues[0] = Resources.IgnoredRowCaption;
                    for (int j = 0; j < columns; j++)
                        cellValues[j + 1] = previewDataTable.GetStringRepresentation(i, j);
                    
                    dataRow.DefaultCellStyle.BackColor = ignoredRowColor;
                }
                if (rowType == RowType.CommentRow)
                {
                    cellValues[0] = Resources.CommentRowCaption;
                    for (int j = 0; j < columns; j++)
                        cellValues[j + 1] = previewDataTable.GetStringRepresentation(i, j);

                    dataRow.DefaultCellStyle.BackColor = ignoredRowColor;
                }
                else if (rowType == RowType.TypesRow || rowType == RowType.NameRow)
                {
                    for (int j = 0; j < columns; j++)
                        cellValues[j + 1] = previewDataTable.GetStringRepresentation(i, j);

                    if (rowType == RowType.TypesRow)
                    {
                        dataRow.DefaultCellStyle.BackColor = typeRowColor;
                        cellValues[0] = Resources.TypeRowCaption;
                    }
                    else
                    {
                        dataRow.DefaultCellStyle.BackColor = nameRowCaptionColor;
                        cellValues[0] = Resources.NameRowCaption;
                    }
                }
                else if (rowType == RowType.DataRow)
                {
                    // Collected apart from cellValues and copied in at offset 1 after the loop,
                    // behind the caption.
                    object[] cells = new object[columns];
                    cellValues[0] = Resources.DataRowCaption;
                    for (int j = 0; j < columns; j++)
                    {
                        DataValue cellValue = previewDataTable.GetValue(i, j);

                        // Null values show as empty cells with no tool tip.
                        if (cellValue.IsNullValue)
                        {
                            cells[j] = null;
                            dataRow.Cells[j + 1].ToolTipText = string.Empty;
                        }
                        else
                        {
                            //Where the data type is Date, Time or TimeSpan, set the tool tip text and view value to show
                            //just the date, time or time span in a short string format with out any time zone info.
                            DataType columnDataType = previewDataTable.GetColumnType(j);
                            if (columnDataType == DataType.Date)
                            {
                                cells[j] = ((DateTime)cellValue.ValidValue).ToShortDateString();
                            }
                            else if (columnDataType == DataType.Time)
                            {
                                // Shows only the time of day, for example 14:30:00 for a value at
                                // 2:30 pm.
                                cells[j] = ((DateTime)cellValue.ValidValue).TimeOfDay.ToString();
                            }
                            else if (columnDataType == DataType.TimeSpan)
                            {
                                cells[j] = DataType.TimeSpan.Formatter.Format(cellValue.ValidValue);
                            }
                            else
                            {
                                cells[j] = cellValue.ValidValue;
                            }


                            // set tool tip text constraints - no more than 497 char + elipsis to avoid potential or real DOS attack in tool tip text
                            string toolTipText = cells[j].ToString();
                            // For a 600-character value this keeps the first 497 characters plus
                            // three dots, 500 in all. A value of exactly 500 characters is left
                            // whole.
                            if (toolTipText.Length > 500)
                            {
                                toolTipText = toolTipText.Substring(0, 497) + "...";
                            }

                            dataRow.Cells[j + 1].ToolTipText = toolTipText;
                        }
                    }
                    cells.CopyTo(cellValues, 1);
                }

                // The row is locked as a whole and only its caption cell is reopened, so users can
                // reclassify a row but cannot edit sheet values.
                dataRow.ReadOnly = true;
                dataRow.Cells[0].ReadOnly = false;

                DataGridViewComboBoxCell comboBoxCellValue = (DataGridViewComboBoxCell)dataRow.Cells[0];
                comboBoxCellValue.Items.Clear();
                // A comment row can only be captioned as a comment, which also makes
                // SetSelectedRowsCaption skip it.
                if (rowType == RowType.CommentRow)
                {
                    comboBoxCellValue.Items.AddRange(
                        new object[] { Resources.CommentRowCaption });
                }
                else
                {
                    comboBoxCellValue.Items.AddRange(
                        rowCaptions);
                }

                // Set last, after the caption items exist, so the caption value is one of the
                // combo's items.
                dataRow.SetValues(cellValues);
            }
        }

        /// <summary>
        /// Clears and refills the combo from WorksheetNames, with BeginUpdate/EndUpdate batching
        /// the repaint, and mirrors each name into originalWorksheetNames. The constructor calls
        /// it, and originalWorksheetNames is only ever appended to.
        /// </summary>
        private void InitWorksheetsComboBox()
        {
            worksheetComboBox.BeginUpdate();
            worksheetComboBox.Items.Clear();
            foreach (string sheetName in this.excelSettings.WorksheetNames)
            {
                this.worksheetComboBox.Items.Add(sheetName);
                this.originalWorksheetNames.Add(sheetName);
            }
            worksheetComboBox.EndUpdate();
        }

        /// <summary>
        /// Copies grid edits into the preview, validates them, reloads the preview and rebuilds the
        /// grid. When a check fails it returns false with a message shown and the grid left as
        /// edited. Column settings are written before the name checks run, so a failed name check
        /// still leaves them in the preview.
        /// </summary>
        private bool RefreshAndValidate()
        {
            if (!GetSettings() || !ValidateColumnNames())
            {
                return false;
            }

            previewDataTable.Refresh();

            // When the empty-row option changed, a new preview is built from excelSettings for the
            // sheet selected in the combo, replacing the one just refreshed.
            if (this.excelSettings.IgnoreEmptyRows != ignoreEmptyRowsCheckbox.Checked)
            {
                this.excelSettings.IgnoreEmptyRows = ignoreEmptyRowsCheckbox.Checked;
                this.excelSettings.WorksheetName = this.originalWorksheetNames[worksheetComboBox.SelectedIndex];
                this.previewDataTable = new Excel2PreviewDataTable(this.excelSettings);
            }

            SetUpDataViewer();

            return true;
        }

        /// <summary>
        /// Writes grid rows 0 to 2 into the preview: names only where they differ, every type, and
        /// the ignored set rebuilt from scratch so that re-checked columns become included again.
        /// Returns true in every case.
        /// </summary>
        private bool GetColumnSettings()
        {
            DataGridViewRow nameRow = dataViewer.Rows[0];
            DataGridViewRow typeRow = dataViewer.Rows[1];
            DataGridViewRow includedRow = dataViewer.Rows[2];
            int columns = dataViewer.Columns.Count;
            previewDataTable.ClearIgnoreColumnIndexes();

            for (int i = 1; i < columns; i++)
            {
                string columnName = (string)nameRow.Cells[i].Value;

                if (!previewDataTable.GetColumnName(i - 1).Equals(columnName))
                    previewDataTable.SetColumnName(i - 1, columnName);

                DataType type;
                // Only the out value is used here; the type text comes from the combo, whose items
                // are dataTypes.
                Excel2Helper.IsValidTypeName(((string)typeRow.Cells[i].Value), out type);
                previewDataTable.SetColumnType(i - 1, type);

                // Grid column i stands for preview column i - 1.
                if (!(bool)includedRow.Cells[i].Value)
                    previewDataTable.AddIgnoreColumnIndex(i - 1);
            }

            return true;
        }

        /// <summary>
        /// Reads each data row's caption and checks the header layout: at most three name rows, at
        /// most one type row, no name or type row after the first data row, and a type row whose
        /// cells are all valid type names. The preview's name, ignore and type-row settings are
        /// cleared and replaced only after the whole scan passes, so a failure shows one message
        /// and leaves them as they were. Comment rows add nothing here.
        /// </summary>
        private bool GetRowSettings()
        {
            var ignoredRows = new List<Int32>();
            var nameRows = new List<Int32>();
            // -1 means no type row, and it is stored as -1 into TypeRowIndex.
            Int32 typeRowIndex = -1;
            bool dataWasFound = false;

            for (int i = HeaderRows; i < dataViewer.Rows.Count; i++)
            {
                // Indexes are stored relative to the preview: grid row 3 is preview row 0.
                string value = (string)dataViewer.Rows[i].Cells[0].Value;
                if (value.Equals(Resources.IgnoredRowCaption))
                    ignoredRows.Add(i - HeaderRows);
                else if (value.Equals(Resources.NameRowCaption))
                {
                    // Three name rows are already recorded, so a fourth is refused.
                    if (nameRows.Count == 3)
                    {
                        ShowMessage(Resources.TooManyNameRows);
                        return false;
                    }

                    // Captions Data then Name, from top to bottom, fail here, while Name then Data
                    // pass.
                    if (dataWasFound)
                    {
                        ShowMessage(Resources.DataBeforeHeaders);
                        return false;
                    }

                    nameRows.Add(i - HeaderRows);
                }
                else if (value.Equals(Resources.TypeRowCaption))
                {
                    if (typeRowIndex != -1)
                    {
                        ShowMessage(Resources.TooManyTypeRows);
                        return false;
                    }
                    if (dataWasFound)
                    {
                        ShowMessage(Resources.DataBeforeHeaders);
                        return false;
                    }

                    for (int j = 0; j < previewDataTable.ColumnCount; j++)
                    {
                        // Empty cells are checked as an empty string. The first invalid cell stops
                        // the scan, and the message names its column from grid row 0.
                        string cellValue = (dataViewer.Rows[i].Cells[j + 1].Value ?? string.Empty).ToString();
                        if (!Excel2Helper.IsValidTypeName(cellValue))
                        {
                            string column = (string)dataViewer.Rows[0].Cells[j + 1].Value;
                            ShowMessage(Localization.Format(Resources.ImportExcel_InvalidType, (object)cellValue, column));

                            return false;
                        }
                    }
                    typeRowIndex = i - HeaderRows;
                }
                else if (value.Equals(Resources.DataRowCaption))
                    dataWasFound = true;
            }

            previewDataTable.ClearNameRowIndexes();
            previewDataTable.ClearIgnoreRowIndexes();
            
            /*
             * Setting row types in this order to assume old-style row types
             */
            foreach (var ignoredRow in ignoredRows)
                previewDataTable.AddIgnoreRowIndex(ignoredRow);

            foreach (var nameRow in nameRows)
                previewDataTable.AddNameRowIndex(nameRow);

            previewDataTable.TypeRowIndex = typeRowIndex;
            
            return true;
        }

        /// <summary>
        /// Checks the names of included columns only. A name must not be empty or spaces only, and
        /// must be unique after trimming and lowercasing with the invariant culture, so "Price "
        /// and "price" clash. Messages give grid column index i, the column's 1-based position in
        /// the sheet preview.
        /// </summary>
        private bool ValidateColumnNames()
        {
            Dictionary<int, string> columnNames = new Dictionary<int, string>(dataViewer.Columns.Count - 1);
            for (int i = 1; i < dataViewer.Columns.Count; i++)
            {
                if ((bool)dataViewer.Rows[2].Cells[i].Value)
                {
                    string columnName = (string)dataViewer.Rows[0].Cells[i].Value;

                    // validate that the column name is not null
                    if (string.IsNullOrEmpty(columnName))
                    {
                        ShowMessage(Localization.Format(Resources.EmptyColumnName,
                            i));
                        return false;
                    }

                    // validate that the column name is not space(s) only
                    string columnNameWithSpace = columnName.Trim();
                    if (string.IsNullOrEmpty(columnNameWithSpace))
                    {
                        ShowMessage(Localization.Format(Resources.SpaceOnlyColumnName, i));
                        return false;
                    }

                    // validate that columns are unique after trim space(s) around column name
                    columnName = columnNameWithSpace.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    // ContainsValue scans every stored name, and the first clash stops validation.
                    if (columnNames.ContainsValue(columnName))
                    {
                        ShowMessage(Localization.Format(Resources.DuplicateColumnName,
                                    columnNameWithSpace, i));

                        return false;
                    }
                    columnNames.Add(i - 1, columnName);
                }
            }
            return true;
        }

        /// <summary>
        /// Modal OK box titled with the dialog's caption, used for the validation messages.
        /// </summary>
        private void ShowMessage(string message)
        {
            MessageBox.Show(message,
                Text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1,
                MessageBoxUtilities.GetMessageBoxOptions(this));
        }

        /// <summary>
        /// Column settings first, then row settings; the first failure stops the chain.
        /// </summary>
        private bool GetSettings()
        {
            if (!GetColumnSettings())
            {
                return false;
            }
            if (!GetRowSettings())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens help with the keyword and navigator set on this form in InitializeComponent.
        /// </summary>
        private void helpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// The grid edits on F2 only, so clicking a combo cell (a row caption or a type cell)
        /// starts editing and drops the list straight away, making one click enough.
        /// </summary>
        private void dataViewer_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (sender is DataGridView)
            {
                DataGridViewComboBoxCell cell = ((DataGridView)sender).Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
                if (cell != null)
                {
                    if (!cell.IsInEditMode)
                    {
                        ((DataGridView)sender).BeginEdit(false);
                        ((ComboBox)((DataGridView)sender).EditingControl).DroppedDown = true;
                    }
                }
            }
        }

        private void ignoreMenuItem_Click(object sender, EventArgs e)
        {
            SetSelectedRowsCaption(Resources.IgnoredRowCaption);
        }

        private void dataMenuItem_Click(object sender, EventArgs e)
        {
            SetSelectedRowsCaption(Resources.DataRowCaption);
        }

        /// <summary>
        /// Applies a context-menu caption to each selected row, but only to data rows below the
        /// three header rows whose combo offers that caption. Comment rows offer only their own
        /// caption and are left alone. The row colour is updated to match.
        /// </summary>
        private void SetSelectedRowsCaption(string caption)
        {
            foreach (DataGridViewRow row in this.dataViewer.SelectedRows)
            {
                if (row.Index >= HeaderRows && ((DataGridViewComboBoxCell)row.Cells[0]).Items.Contains(caption))
                {
                    row.Cells[0].Value = caption;
                    ChangeRowColor(row.Index, caption);
                }
            }
        }

        /// <summary>
        /// Maps a caption to its background: types, names, and comment or ignored each have a
        /// colour, and anything else (a data row) takes the grid's default colour. Captions are
        /// compared by string value.
        /// </summary>
        private void ChangeRowColor(int row, String selectedValue)
        {
            if (selectedValue == Resources.TypeRowCaption)
            {
                this.dataViewer.Rows[row].DefaultCellStyle.BackColor = typeRowColor;
            }
            else if (selectedValue == Resources.NameRowCaption)
            {
                this.dataViewer.Rows[row].DefaultCellStyle.BackColor = nameRowCaptionColor;
            }
            else if (selectedValue == Resources.CommentRowCaption ||
                     selectedValue == Resources.IgnoredRowCaption)
            {
                this.dataViewer.Rows[row].DefaultCellStyle.BackColor = ignoredRowColor;
            }
            else
            {
                this.dataViewer.Rows[row].DefaultCellStyle.BackColor = dataViewer.DefaultCellStyle.BackColor;
            }
        }

        /// <summary>
        /// Runs when the user picks from a combo. It recolours the row from the picked text before
        /// the cell commits its new value, and records the picked index.
        /// </summary>
        private void DoSelectionChangeCommited(object sender, EventArgs e)
        {
            DataGridViewComboBoxEditingControl editingControl = (DataGridViewComboBoxEditingControl)sender;
            String formattedValue = editingControl.EditingControlFormattedValue.ToString();
            Int32 row = editingControl.EditingControlRowIndex;
            this.ChangeRowColor(row, formattedValue);
            this.comboEditorIndex = editingControl.SelectedIndex;
        }

        /// <summary>
        /// While comboEditorIndex still holds -1, the commit handler is attached to the combo
        /// editor. The index is then set from the editor, so later showings with an index of 0 or
        /// more skip the attachment.
        /// </summary>
        private void dataViewer_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is ComboBox)
            {
                if (this.comboEditorIndex == -1)
                    ((ComboBox)e.Control).SelectionChangeCommitted += DoSelectionChangeCommited;

                this.comboEditorIndex = ((ComboBox)e.Control).SelectedIndex;
            }

            // The edited cell is drawn white with default text rather than in its row's colour.
            e.CellStyle.BackColor = Color.White;
            e.CellStyle.ForeColor = Color.Empty;
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            // The result is not needed here because failures have already shown their message.
            RefreshAndValidate();
        }

        /// <summary>
        /// okButton carries DialogResult.OK from the designer, so on failure DialogResult is reset
        /// to None to keep the dialog open.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!RefreshAndValidate())
            {
                DialogResult = DialogResult.None;
                return;
            }

            // Refused when every column is ignored, for example 5 ignored out of 5.
            if (previewDataTable.IgnoredColumnsCount == previewDataTable.ColumnCount)
            {
                ShowMessage(Resources.ImportExcel_NoIncludedColumns);
                DialogResult = DialogResult.None;
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Loads the chosen sheet and resets the per-sheet choices in excelSettings (excluded
        /// columns and rows, name rows, user column types and names) so the previous sheet's
        /// choices do not carry over. On ImportException an error dialog shows and
        /// workingWorksheetComboBoxIndex keeps the last loaded sheet, so picking that sheet again
        /// returns early.
        /// </summary>
        private void worksheetComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.worksheetComboBox.SelectedIndex == workingWorksheetComboBoxIndex) return;

            try
            {
                Cursor = Cursors.WaitCursor;
                excelSettings.WorksheetName = this.originalWorksheetNames[this.worksheetComboBox.SelectedIndex];
                excelSettings.ExcludedColumnIndices.Clear();
                excelSettings.ExcludedRowIndexes.Clear();
                excelSettings.NameRows.Clear();
                excelSettings.UserDefinedColumnDataTypes.Clear();
                excelSettings.UserDefinedColumnNames.Clear();
                previewDataTable = new Excel2PreviewDataTable(excelSettings);
                SetUpDataViewer();
                // Updated only after a successful rebuild.
                workingWorksheetComboBoxIndex = this.worksheetComboBox.SelectedIndex;
            }
            catch (ImportException exception)
            {
                ErrorDialog.ShowDialog(this, Text, Resources.CouldNotLoadWorksheet, exception);
            }

            // Reset after both outcomes.
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Also frees the context menus that AddData registered in components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls from the form's resources. The code above relies on
        /// these settings: okButton returns OK and cancelButton Cancel, and the grid hides its row
        /// and column headers, selects whole rows, edits only on F2 and lets users neither add nor
        /// delete rows.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Excel2ImportDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.dataViewer = new System.Windows.Forms.DataGridView();
            this.refreshButton = new System.Windows.Forms.Button();
            this.dataPreviewLabel = new System.Windows.Forms.Label();
            this.worksheetLabel = new System.Windows.Forms.Label();
            this.worksheetComboBox = new System.Windows.Forms.ComboBox();
            this.ignoreEmptyRowsCheckbox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataViewer)).BeginInit();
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
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // dataViewer
            // 
            this.dataViewer.AllowUserToAddRows = false;
            this.dataViewer.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.dataViewer, "dataViewer");
            this.dataViewer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataViewer.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataViewer.ColumnHeadersVisible = false;
            this.dataViewer.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnF2;
            this.dataViewer.Name = "dataViewer";
            this.dataViewer.RowHeadersVisible = false;
            this.dataViewer.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataViewer.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataViewer.StandardTab = true;
            this.dataViewer.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataViewer_CellClick);
            this.dataViewer.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dataViewer_EditingControlShowing);
            // 
            // refreshButton
            // 
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // dataPreviewLabel
            // 
            resources.ApplyResources(this.dataPreviewLabel, "dataPreviewLabel");
            this.dataPreviewLabel.Name = "dataPreviewLabel";
            // 
            // worksheetLabel
            // 
            resources.ApplyResources(this.worksheetLabel, "worksheetLabel");
            this.worksheetLabel.Name = "worksheetLabel";
            // 
            // worksheetComboBox
            // 
            resources.ApplyResources(this.worksheetComboBox, "worksheetComboBox");
            this.worksheetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.worksheetComboBox.FormattingEnabled = true;
            this.worksheetComboBox.Name = "worksheetComboBox";
            // 
            // ignoreEmptyRowsCheckbox
            // 
            resources.ApplyResources(this.ignoreEmptyRowsCheckbox, "ignoreEmptyRowsCheckbox");
            this.ignoreEmptyRowsCheckbox.Name = "ignoreEmptyRowsCheckbox";
            this.ignoreEmptyRowsCheckbox.UseVisualStyleBackColor = true;
            // 
            // Excel2ImportDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.ignoreEmptyRowsCheckbox);
            this.Controls.Add(this.dataViewer);
            this.Controls.Add(this.worksheetComboBox);
            this.Controls.Add(this.worksheetLabel);
            this.Controls.Add(this.dataPreviewLabel);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Excel2ImportDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataViewer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Owns the error provider and the context menus from AddData, and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.ComboBox worksheetComboBox;
        private System.Windows.Forms.Label worksheetLabel;
        private System.Windows.Forms.Label dataPreviewLabel;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.DataGridView dataViewer;
        private System.Windows.Forms.CheckBox ignoreEmptyRowsCheckbox;
        private DxpHelpProvider helpProvider;
    }
}
