/*
 * Shows a modal preview of delimited text so the user can choose the separator, culture, encoding
 * and how each row and column is read, and hands back the chosen TextDataReaderSettings through
 * Tag once OK succeeds. The constructor binds the shared reader to the stream, clones its settings
 * and fills the grid. Grid column 0 holds a row-type selector, grid rows 0 to 2 hold editable
 * names, types and include checkboxes, and the rows after them preview the file. GetSettings
 * copies the controls and grid into the working clone. ReApplyHeuristics hands that clone to the
 * reader, reruns its guessing and clones the reader's settings back. Retry and OK both take that
 * path, and only Retry then rebuilds the grid with SetupUI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Import
{
    /// <summary>
    /// This class is used to import tables file.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ImportText : Form
    {
        /// <summary>
        /// Upper bound on the non-empty file rows AddData places below the three header rows; empty
        /// rows read from the file don't count toward it.
        /// </summary>
        private const int PreviewRowCount = 500;

        // Becomes result of Tag editor if pressed OK.
        private TextDataReaderSettings settings;
        /// <summary>
        /// Reader that parses the stream; its Settings are the baseline ReApplyHeuristics compares
        /// against to pick a reset level, and the working settings are cloned back from it after
        /// each rerun.
        /// </summary>
        private readonly TextDataReader reader;
        /// <summary>
        /// Stream shared by the reader and LoadEncodings; LoadEncodings reads a sample and rewinds
        /// by setting Position, so the stream has to be seekable.
        /// </summary>
        private readonly Stream fs;

        /// <summary>
        /// Type names offered in every column's type combo; AddHeaderRows falls back to the first
        /// entry, String, for any reader type not found here.
        /// </summary>
        private static readonly object[] dataTypes = new object[]{"String","Integer","Real","Currency","Date","Time","DateTime","TimeSpan","LongInteger","SingleReal","Boolean"};
        /// <summary>
        /// Per-column type names copied from the reader by SetCalculatedColumnTypes.
        /// </summary>
        private string[] columnTypes;

        /// <summary>
        /// Selected index of the last grid combo editor; while it is -1,
        /// DataViewer_EditingControlShowing attaches the SelectionChangeCommitted handler.
        /// </summary>
        private int comboEditorIndex = -1;
        /// <summary>
        /// Passed to the reader's ReiterateHeuristics; starts true, ReApplyHeuristics turns it
        /// false once the chosen culture differs from the reader's, and only a separator change
        /// sets it true again.
        /// </summary>
        private bool guessCulture = true;

        /// <summary>
        /// Container disposed with the form; AddData creates its row context menu in it.
        /// </summary>
        IContainer components;

        private Button cancelButton;
        private Button OKButton;
        private GroupBox SeparatorGroup;
        private RadioButton SeparatorTab;
        private RadioButton SeparatorSemicolon;
        private RadioButton SeparatorSpace;
        private RadioButton SeparatorComma;
        private RadioButton SeparatorOther;
        private TextBox CustomSeparator;
        private Label TableLabel;
        private Button helpButton;
        private DataGridView DataViewer;
        private ComboBox CultureSelect;
        private Label CultureLabel;
        private Button AdvancedSettings;
        private Button RetryGuess;
        private ComboBox EncodingSelect;
        private Label EncodingLabel;
        private GroupBox FormatGroup;
        private HelpProvider helpProvider;
        private Label statusLabel;

        /// <summary>
        /// Constructor.
        /// </summary>
        private ImportText()
        {
            InitializeComponent();
            // InitializeComponent never assigns components, so the container is created here;
            // AddData needs it for the context menu, and Dispose releases it.
            if (components == null)
                components = new Container();
        }

        /// <summary>
        /// Creates a new import dialog from DataSource settings.
        /// </summary>
        /// <param name="textDataSourceUIHelper">Text data source UI helper object</param>
        public ImportText(TextDataSourceUIHelper textDataSourceUIHelper)
            : this(textDataSourceUIHelper.Reader, textDataSourceUIHelper.Stream)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportText"/>
        /// class.
        /// </summary>
        /// <param name="providedReader">The reader to be used.</param>
        /// <param name="providedFileStream">The provided stream to retrieve data.</param>
        ImportText(TextDataReader providedReader, Stream providedFileStream)
            : this()
        {
            Robustness.ValidateArgumentNotNull("providedReader", providedReader);

            this.reader = providedReader;
            // The stream is given to the reader before its Settings are cloned and FieldCount is
            // read, so the clone and the column types are taken once the reader has this stream.
            this.reader.SetStream(providedFileStream);
            // The form edits a clone, so changes reach the reader only through SetSettings in
            // ReApplyHeuristics or Reiterate, and the reader's own Settings stay available for
            // comparison.
            this.settings = reader.Settings.Clone();
            SetCalculatedColumnTypes();

            this.fs = providedFileStream;
            FileStream fileStream = (fs as FileStream);
            // The title names the file only for a real FileStream whose name isn't an internal
            // temp file; otherwise the designer title stays.
            if (fileStream != null && !InternalIOUtilities.IsEltenoTempFile(fileStream.Name))
            {
                this.Text = Localization.Format(Resources.ImportText_TitleFileNameFormat, Path.GetFileName(fileStream.Name));
            }

            // Both combos are filled before SetupUI, which selects the reader's culture and
            // encoding from their items; LoadEncodings reads from fs, so fs must be assigned
            // first.
            this.LoadCultures();
            this.LoadEncodings();

            this.SetupUI();
        }

        /// <inheritdoc />
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
        }

        /// <summary>
        /// Updates the used column types to the calculated column types
        /// </summary>
        private void SetCalculatedColumnTypes()
        {
            // A FieldCount of -1 leaves the previous columnTypes array untouched; a count of 0
            // gives an empty array.
            if (this.reader.FieldCount > -1)
            {
                this.columnTypes = new string[this.reader.FieldCount];

                for (int i = 0; i < this.reader.FieldCount; ++i)
                {
                    this.columnTypes[i] = this.reader.GetDataTypeName(i);
                }
            }
        }

        private void LoadCultures()
        {
            // Load cultures
            CultureSelect.Sorted = true;
            // Only installed Win32 cultures are offered; Sorted is set before adding so the list
            // shows in order.
            foreach (CultureInfo cultureInfo in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures))
            {
                CultureSelect.Items.Add(cultureInfo);
            }
        }

        private void LoadEncodings()
        {
            // Load encoding
            byte[] buffer = new byte[1024];
            // Samples at most the first 1024 bytes; read is smaller for short files and 0 for an
            // empty one, in which case every encoding decodes the empty sample and is listed.
            int read = this.fs.Read(buffer, 0, buffer.Length);
            // Rewinds the shared stream so that later reads start again from byte 0.
            this.fs.Position = 0;

            this.EncodingSelect.Sorted = true;
            foreach (EncodingInfo encodingInfo in Encoding.GetEncodings())
            {
                Encoding encoding = encodingInfo.GetEncoding();
                // An encoding is listed only if decoding the sample raises no SystemException; any
                // encoding whose decoder throws on these bytes is skipped.
                try
                {
                    encoding.GetString(buffer, 0, read);
                }
                catch (SystemException)
                {
                    continue;
                }
                this.EncodingSelect.Items.Add(encoding);
            }
        }

        /// <summary>
        /// Sets the selected data types, column names, and row ignore status.
        /// </summary>
        /// <returns>False if errors were detected.</returns>
        private bool GetSettings()
        {
            // The radio buttons are tested in a fixed order; if none of the four fixed ones is
            // checked, the Other text becomes the separator as typed, including multi-character or
            // whitespace text.
            if (this.SeparatorTab.Checked)
            {
                this.settings.Separator = "\t";
            }
            else if (this.SeparatorSemicolon.Checked)
            {
                this.settings.Separator = ";";
            }
            else if (this.SeparatorComma.Checked)
            {
                this.settings.Separator = ",";
            }
            else if (this.SeparatorSpace.Checked)
            {
                this.settings.Separator = " ";
            }
            else
            {
                // Other...
                if (string.IsNullOrEmpty(this.CustomSeparator.Text))
                {
                    // An empty custom separator stops the read before culture, encoding, rows or
                    // columns are touched, and moves focus to the box.
                    this.ShowMessage(Resources.EmptyCustomSeparator);
                    this.CustomSeparator.Focus();
                    return false;
                }
                this.settings.Separator = this.CustomSeparator.Text;
            }

            // The culture is always copied from the combo; the cast relies on a selection, which
            // SetupUI makes whenever the list isn't empty.
            this.settings.CultureName = ((CultureInfo)this.CultureSelect.SelectedItem).Name;
            // CodePage is written only when the chosen encoding differs from the reader's current
            // one, so an unchanged encoding keeps the cloned value; ReApplyHeuristics tests that
            // value against -1.
            if (this.reader.Encoding.CodePage != ((Encoding)this.EncodingSelect.SelectedItem).CodePage)
            {
                this.settings.CodePage = ((Encoding)this.EncodingSelect.SelectedItem).CodePage;
            }

            // Rows are applied before columns are validated, so a failure in GetColumnSettings
            // returns false with the row changes from this call already written to settings.
            if (!GetRowSettings())
            {
                return false;
            }

            return GetColumnSettings();
        }

        /// <summary>
        /// validates the names in the names row.
        /// </summary>
        /// <param name="showDialogMessage">True to show dialog error messages.</param>
        /// <returns>False if errors were detected.</returns>
        private bool ValidatColumnNames(bool showDialogMessage)
        {
            // Only included columns are checked, that is, those whose checkbox in grid row 2 is
            // set. The first problem found sets that cell's ErrorText and returns false, so later
            // columns keep their earlier error text. Excluded columns may repeat names.
            Dictionary<int, string> columnNames = new Dictionary<int, string>(this.DataViewer.Columns.Count - 1);
            for (int columnNumber = 1; columnNumber < this.DataViewer.Columns.Count; columnNumber++)
            {
                if ((bool)(this.DataViewer.Rows[2].Cells[columnNumber].Value))
                {
                    // An empty cell value fails before trimming; a value made only of whitespace
                    // fails after trimming.
                    string value = (string)this.DataViewer.Rows[0].Cells[columnNumber].Value;
                    if (string.IsNullOrEmpty(value))
                    {
                        if (showDialogMessage)
                        {
                            this.ShowMessage(Localization.Format(Resources.EmptyColumnName, columnNumber));
                        }

                        this.DataViewer.Rows[0].Cells[columnNumber].ErrorText = Localization.Format(Resources.EmptyColumnName, columnNumber);
                        return false;
                    }

                    string fixedEmptyName = value.Trim();
                    if (string.IsNullOrEmpty(fixedEmptyName))
                    {
                        if (showDialogMessage)
                        {
                            this.ShowMessage(Localization.Format(Resources.SpaceOnlyColumnName, columnNumber));
                        }

                        this.DataViewer.Rows[0].Cells[columnNumber].ErrorText = Localization.Format(Resources.SpaceOnlyColumnName, columnNumber);
                        return false;
                    }

                    // Lowercasing with the invariant culture makes the duplicate test
                    // case-insensitive, so "Price" and " price" clash, while messages show the
                    // trimmed text as typed.
                    string fixedName = fixedEmptyName.Trim().ToLower(CultureInfo.InvariantCulture);
                    if (columnNames.ContainsValue(fixedName))
                    {
                        if (showDialogMessage)
                        {
                            this.ShowMessage(Localization.Format(Resources.DuplicateColumnName, fixedEmptyName, columnNumber));
                        }

                        this.DataViewer.Rows[0].Cells[columnNumber].ErrorText = Localization.Format(Resources.DuplicateColumnName, fixedEmptyName, columnNumber);
                        return false;
                    }

                    // Keys are zero-based field indexes; duplicates are found by searching the
                    // values with ContainsValue.
                    columnNames.Add(columnNumber - 1, fixedName);
                    // A valid name clears any earlier error left on that cell.
                    this.DataViewer.Rows[0].Cells[columnNumber].ErrorText = string.Empty;
                }
            }

            return true;
        }

        /// <summary>
        /// derives column names and types from the column settings.
        /// </summary>
        /// <returns>False if errors were detected.</returns>
        private bool GetColumnSettings()
        {
            // Messages are shown here because this path runs on OK, Retry and Advanced, unlike the
            // silent check after an edit.
            if (!ValidatColumnNames(true))
            {
                return false;
            }

            // Clear empty names.
            for (int index = 0; index < this.reader.FieldCount; index++)
            {
                // Names are reset on the reader for every field first, so the comparison below is
                // against the reset names rather than those set by an earlier pass.
                this.reader.ResetColumnName(index);
            }

            DataGridViewRow namesRow = DataViewer.Rows[0];
            DataGridViewRow typesRow = DataViewer.Rows[1];
            DataGridViewRow includedRow = DataViewer.Rows[2];
            int length = DataViewer.Columns.Count;
            // Grid column col maps to field col - 1 because column 0 is the row-type selector;
            // grid column 3, for example, holds field 2.
            for (int col = 1; col < length; col++)
            {
                string name = (string)namesRow.Cells[col].Value;

                // A grid name that differs from the reader's is written both to the reader and to
                // the settings.
                if (!this.reader.GetName(col - 1).Equals(name))
                {
                    this.reader.SetColumnName(name, col - 1, false);
                    this.settings.SetColumnName(col - 1, name);
                }

                string typeName = (string)typesRow.Cells[col].Value;

                // A type is rewritten when settings has none yet or the grid type differs from the
                // reader's; the column's formatter and parser are removed first so they don't
                // outlive the type change.
                if (this.settings.GetDataType(col - 1) == null || !this.reader.GetDataTypeName(col - 1).Equals(typeName))
                {
                    this.settings.RemoveFormatter(col - 1);
                    this.settings.RemoveParser(col - 1);
                    this.settings.SetDataType(col - 1, TextDataReaderSettings.ValidateColumnType(typeName));
                }

                // An unchecked include box adds the field to the ignored columns, and a checked
                // one removes it, so toggling back includes the column again.
                if (!(bool)includedRow.Cells[col].Value)
                {
                    this.settings.AddIgnoreColumn(col - 1);
                }
                else
                {
                    this.settings.RemoveIgnoreColumns(new[] { col - 1 });
                }
            }

            return true;
        }

        /// <summary>
        /// derives ignore, comment, data, name and type rows.
        /// </summary>
        /// <returns>False if errors were detected.</returns>
        private bool GetRowSettings()
        {

            // Ignored, name and types rows are collected as file row indexes, read from the
            // captions in grid column 0.
            List<int> ignored = new List<int>();
            List<int> names = new List<int>();

            int type = -1;

            // Captions are read only while the start row in the working settings still equals the
            // reader's, because the index mapping below uses the reader's start row; otherwise the
            // lists stay empty, so ignore rows and name rows are cleared and TypesRow becomes -1.
            if (this.settings.StartReadingRow.Equals(this.reader.Settings.StartReadingRow))
            {
                bool dataRowFound = false;
                // Grid rows 0 to 2 are the header rows, so preview rows start at index 3.
                for (int index = 3; index < this.DataViewer.Rows.Count; index++)
                {
                    string rowType = (string)this.DataViewer.Rows[index].Cells[0].Value;

                    if (rowType.Equals(Resources.IgnoredRowCaption))
                    {
                        // File row = (grid index - 3) + StartReadingRow - 1; with StartReadingRow
                        // 1, grid row 3 maps to 0 and grid row 5 maps to 2.
                        ignored.Add((index - 3) + this.reader.Settings.StartReadingRow - 1);
                    }
                    else
                    {
                        if (rowType.Equals(Resources.NameRowCaption))
                        {
                            // At most three name rows are accepted; choosing a fourth returns
                            // false with a message.
                            if (names.Count == 3)
                            {
                                this.ShowMessage(Localization.Format(Resources.TooManyNameRows));
                                return false;
                            }
                            else if (dataRowFound)
                            {
                                // Name and type rows must come before the first data row in grid
                                // order.
                                this.ShowMessage(Localization.Format(Resources.DataBeforeHeaders));
                                return false;
                            }

                            names.Add((index - 3) + this.reader.Settings.StartReadingRow - 1);
                        }
                        else
                        {
                            if (rowType.Equals(Resources.TypeRowCaption))
                            {
                                // Only one types row is allowed; type stays -1 when none is
                                // chosen, and ReApplyHeuristics reads a negative TypesRow as
                                // having no types row.
                                if (type > -1)
                                {
                                    this.ShowMessage(Localization.Format(Resources.TooManyTypeRows));
                                    return false;
                                }
                                else if (dataRowFound)
                                {
                                    this.ShowMessage(Localization.Format(Resources.DataBeforeHeaders));
                                    return false;
                                }

                                type = (index - 3) + this.reader.Settings.StartReadingRow - 1;
                            }
                            else
                            {
                                // Comment rows match none of these captions, so they are left out
                                // of all three lists.
                                if (rowType.Equals(Resources.DataRowCaption))
                                {
                                    dataRowFound = true;
                                }
                            }
                        }
                    }
                }
            }

            // The lists replace the earlier ones rather than merging, so rows switched back to
            // data drop out.
            this.settings.ClearIgnoreRows();
            this.settings.AddIgnoreRows(ignored.ToArray());
            this.settings.ClearColumnNameRows();
            this.settings.AddColumnNameRows(names.ToArray());
            this.settings.TypesRow = type;
            return true;
        }

        private void ShowMessage(string message)
        {
            // The box uses the form's title as its caption and takes its options from
            // MessageBoxUtilities for this form.
            MessageBox.Show(message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
        }

        /// <summary>
        /// Checks to see what settings have changed since the parser was last used.  Depending on what has changed, the new settings are applied
        /// </summary>
        /// <param name="allRowsAndCols">true to indicate an attempt to read all rows and columns to determine the columns types</param>
        /// <returns>Boolean indicating success or failure</returns>
        private bool ReApplyHeuristics(bool allRowsAndCols)
        {
            // Grid contents are collected before the grid is cleared; if collection fails, the
            // grid is left as it is so the user can correct it.
            if (!GetSettings())
            {
                return false;
            }


            // The grid is emptied here and is rebuilt only when the caller runs SetupUI, as Retry
            // does.
            DataViewer.Rows.Clear();
            DataViewer.Columns.Clear();

            // The first matching change picks the reset level, in the order encoding, separator,
            // start row, then the rest; changing both encoding and separator in one pass, for
            // example, runs only the Encoding branch, with both changes in the settings.
            if (this.settings.CodePage > -1 && !this.reader.Encoding.Equals(Encoding.GetEncoding(this.settings.CodePage)))
            {
                if (this.guessCulture)
                {
                    // guessCulture stays true only while the chosen culture matches the reader's
                    // settings; once false, this branch never sets it back.
                    this.guessCulture = this.settings.CultureName == this.reader.Settings.CultureName;
                }

                Reiterate(allRowsAndCols, ResetLevel.Encoding);
            }
            else if (!this.reader.Settings.Separator.Equals(settings.Separator))
            {
                // A new separator sets guessCulture back to true, so the rerun asks for culture
                // guessing again.
                this.guessCulture = true;
                Reiterate(allRowsAndCols, ResetLevel.Separator);
            }
            else if (!this.reader.Settings.StartReadingRow.Equals(settings.StartReadingRow))
            {
                if (this.guessCulture)
                {
                    this.guessCulture = this.settings.CultureName == this.reader.Settings.CultureName;
                }

                Reiterate(allRowsAndCols, ResetLevel.StartRow);
            }
            else
            {
                if (this.guessCulture)
                {
                    // This branch compares against the reader's active Culture rather than its
                    // Settings.CultureName.
                    this.guessCulture = this.settings.CultureName.Equals(this.reader.Culture.Name);
                }

                // A changed types row clears all parsers and formatters before the settings are
                // handed to the reader.
                if (this.reader.Settings.TypesRow != this.settings.TypesRow)
                {
                    this.settings.ClearParsers();
                    this.settings.ClearFormatters(false);
                }

                this.reader.SetSettings(this.settings);
                // With no types row, types are guessed again at ResetLevel.Type and columnTypes is
                // refreshed; with a types row, ResetLevel.None is used and columnTypes is left as
                // it was.
                if (this.settings.TypesRow < 0)
                {
                    this.reader.ReiterateHeuristics(this.fs, ResetLevel.Type, this.guessCulture, allRowsAndCols);
                    this.SetCalculatedColumnTypes();
                }
                else
                {
                    this.reader.ReiterateHeuristics(this.fs, ResetLevel.None, this.guessCulture, allRowsAndCols);
                }

                // Re-cloned so that the next comparison starts from what the reader now holds.
                this.settings = this.reader.Settings.Clone();
            }


            return true;
        }

        /// <summary>
        /// Re-apply settings
        /// </summary>
        /// <param name="allRowsAndCols">true to indicate an attempt to read all rows and columns to determine the columns types</param>
        /// <param name="level">The level to which re-apply settings</param>
        private void Reiterate(bool allRowsAndCols, ResetLevel level)
        {
            // Same apply, rerun and clone sequence as the final branch of ReApplyHeuristics,
            // except that the column types are always refreshed.
            this.reader.SetSettings(this.settings);
            this.reader.ReiterateHeuristics(this.fs, level, this.guessCulture, allRowsAndCols);
            this.SetCalculatedColumnTypes();
            this.settings = this.reader.Settings.Clone();
        }

        /// <summary>
        /// Initializing UI.
        /// </summary>
        private void SetupUI()
        {
            // Rebuilds the separator choice, the grid and both combos from the reader and the
            // working settings; it runs from the constructor and after each Retry whose rerun
            // succeeded.
            DataViewer.SuspendLayout();

            // A separator matching none of the four fixed cases checks Other and fills the custom
            // box, which SeparatorOther_CheckedChanged then makes editable.
            switch (this.settings.Separator)
            {
                case "\t":
                    this.SeparatorTab.Checked = true;
                    break;
                case ";":
                    this.SeparatorSemicolon.Checked = true;
                    break;
                case ",":
                    this.SeparatorComma.Checked = true;
                    break;
                case " ":
                    this.SeparatorSpace.Checked = true;
                    break;
                default:
                    this.SeparatorOther.Checked = true;
                    this.CustomSeparator.Text = this.settings.Separator;
                    break;
            }

            DataViewer.Rows.Clear();
            DataViewer.Columns.Clear();
            int columns = this.reader.FieldCount;


            // Caps the data columns at 65534 (0xfffe), so the grid has at most 65535 columns
            // including the selector.
            if (columns > 0xfffe)
            {
                columns = 0xfffe;
            }

            // Columns must exist before the header rows are built, and AddData appends preview
            // rows after those, at grid index 3 and up.
            this.CreateColumns(columns);
            this.AddHeaderRows(columns);
            this.AddData(columns);

            // Setup culture select
            CultureSelect.SelectedItem = this.reader.Culture;
            // If the reader's culture isn't among the listed cultures, SelectedItem stays null and
            // the first item is chosen, so GetSettings' cast has a value.
            if (CultureSelect.SelectedItem == null && CultureSelect.Items.Count > 0)
            {
                CultureSelect.SelectedIndex = 0;
            }

            // Setup encoding select
            EncodingSelect.SelectedItem = this.reader.Encoding;
            DataViewer.ResumeLayout();
        }

        /// <summary>
        /// Creates columns depending on the reader's column count.
        /// 
        /// Datagridview contains two kinds of columns, the first one is the row type selector column, 
        /// the other columns contains the data; the number of data columns may vary depending on
        /// choosen settings.
        /// </summary>
        ///<param name="columns">Number of columns.</param>
        private void CreateColumns(int columns)
        {
            // Row type selector column
            DataGridViewComboBoxColumn firstColumn = new DataGridViewComboBoxColumn();
            // Column 0 is a combo column, so rows added later with rows.Add() get a combo cell
            // there; AddData's cast and SetSelectedRows' type test rely on this.
            firstColumn.FillWeight = 1;

            DataViewer.Columns.Add(firstColumn);

            // Data columns are numbered 1 to columns and named Col1, Col2 and so on; with
            // FillWeight 1 on every column, the 65535-column cap keeps the total fill weight
            // within the DataGridView limit of 65535.
            for (int i = 1; i < columns + 1; i++)
            {
                // Column for the data
                DataGridViewColumn column = new DataGridViewColumn();
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
                column.FillWeight = 1;
                column.Name = "Col" + i.ToString();
                DataViewer.Columns.Add(column);
            }
        }

        /// <summary>
        /// Adds three rows, one for each editable name, type, ignore row.
        /// </summary>
        ///<param name="columns">Number of columns.</param>
        private void AddHeaderRows(int columns)
        {
            // Add names
            DataGridViewRow namesRow = new DataGridViewRow();
            // Grid row 0 shows the reader's current name for each field; its caption cell is made
            // read-only after the row is added.
            namesRow.DefaultCellStyle.BackColor = Color.LightGray;
            DataGridViewCell[] nameCells = new DataGridViewCell[columns + 1];
            nameCells[0] = new DataGridViewTextBoxCell();
            nameCells[0].Value = Resources.NameRow;
            for (int i = 1; i < nameCells.Length; i++)
            {
                nameCells[i] = new DataGridViewTextBoxCell();
                nameCells[i].Value = this.reader.GetName(i - 1);
            }
            namesRow.Cells.AddRange(nameCells);
            DataViewer.Rows.Add(namesRow);
            nameCells[0].ReadOnly = true;

            // Add types
            DataGridViewRow typesRow = new DataGridViewRow();
            typesRow.DefaultCellStyle.BackColor = Color.LightGray;
            DataGridViewCell[] typesCells = new DataGridViewCell[columns + 1];
            typesCells[0] = new DataGridViewTextBoxCell();

            // Every type combo is given the full dataTypes list. The reader's type is shown when
            // it is in that list, and String otherwise, so a type missing from dataTypes displays
            // as String.
            Object[] valuestypesCells = new Object[columns + 1];
            valuestypesCells[0] = Resources.TypeRow;
            for (int i = 1; i < typesCells.Length; i++)
            {
                typesCells[i] = new DataGridViewComboBoxCell();

                DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)typesCells[i];
                cell.Items.AddRange(dataTypes);

                if (ValidateTypeName(this.reader.GetDataTypeName(i - 1)))
                {
                    valuestypesCells[i] = this.reader.GetDataTypeName(i - 1);
                }
                else
                {
                    valuestypesCells[i] = dataTypes[0];
                }
            }

            typesRow.Cells.AddRange(typesCells);
            typesRow.SetValues(valuestypesCells);

            DataViewer.Rows.Add(typesRow);
            typesCells[0].ReadOnly = true;

            // Add included
            DataGridViewRow includedRow = new DataGridViewRow();
            includedRow.DefaultCellStyle.BackColor = Color.LightGray;
            DataGridViewCell[] includedCells = new DataGridViewCell[columns + 1];
            includedCells[0] = new DataGridViewTextBoxCell();

            // Set the cell template on the columns so we have a default checkbox cell
            for (int i = 1; i < includedCells.Length; i++)
            {
                // The included row gets explicit checkbox cells that hold true for fields the
                // reader doesn't ignore; the column templates become checkboxes only while this
                // row is built.
                DataViewer.Columns[i].CellTemplate = new DataGridViewCheckBoxCell();

                includedCells[i] = new DataGridViewCheckBoxCell();
                includedCells[i].ValueType = typeof(bool);
                includedCells[i].Value = !this.reader.IsIgnoredColumn(i - 1);
                includedCells[i].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            includedCells[0].Value = Resources.IncludedRow;

            includedRow.Cells.AddRange(includedCells);

            DataViewer.Rows.Add(includedRow);

            // Reset the cell template to the default
            for (int i = 1; i < includedCells.Length; i++)
            {
                // The templates go back to text boxes so the preview rows AddData adds later get
                // text cells.
                DataViewer.Columns[i].CellTemplate = new DataGridViewTextBoxCell();
            }

            includedCells[0].ReadOnly = true;
        }

        /// <summary>
        /// Exact, case-sensitive match of a type name against dataTypes.
        /// </summary>
        private static bool ValidateTypeName(string p)
        {
            for (int i = 0; i < dataTypes.Length; i++)
            {
                if (dataTypes[i].ToString().Equals(p))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the file and adds a maximum of PreviewRowCount rows to Datagridview.
        /// </summary>
        ///<param name="columns">Number of columns.</param>
        private void AddData(int columns)
        {
            // Builds the right-click menu: Ignore and Data retag the selected rows, and opening is
            // cancelled when none of them can be retagged.
            ToolStripMenuItem ignoreTool = new ToolStripMenuItem(Resources.IgnoreContextMenuItem);
            ignoreTool.Click += new EventHandler(ignoreToolStripMenuItem_Click);
            ToolStripMenuItem dataTool = new ToolStripMenuItem(Resources.DataContextMenuItem);
            dataTool.Click += new EventHandler(dataToolStripMenuItem_Click);

            // Created inside components, so the strip is disposed along with the form.
            ContextMenuStrip rowContextMenuStrip = new ContextMenuStrip(this.components);
            rowContextMenuStrip.Items.Add(ignoreTool);
            rowContextMenuStrip.Items.Add(dataTool);
            rowContextMenuStrip.Opening += new CancelEventHandler(rowContextMenyStrip_Opening);
            this.DataViewer.ContextMenuStrip = rowContextMenuStrip;

            // Fetched once and used to turn valid Time, Date and TimeSpan values into display
            // strings.
            IDataFormatter timeFormat = DataType.Time.Formatter;
            IDataFormatter dateFormat = DataType.Date.Formatter;
            IDataFormatter timespanFormat = DataType.TimeSpan.Formatter;

            object[] commentRowCaptions ={ 
                                        Resources.IgnoredRowCaption,
                                        Resources.NameRowCaption,
                                        Resources.TypeRowCaption,
                                        Resources.DataRowCaption
                                    };
            int count = 0;
            DataGridViewRowCollection rows = DataViewer.Rows;

            // count is incremented before the comparison: the 500th non-empty row gives 500 < 501
            // and is added, the next one gives 501 and stops the loop, so at most PreviewRowCount
            // rows are shown.
            while (reader.Read() && ++count < PreviewRowCount + 1)
            {
                RowType rowType = reader.RowType;
                // An empty row gets no grid row and takes its count back.
                if (rowType == RowType.EmptyRow)
                {
                    count--;
                    continue;
                }

                // rows.Add() builds the row from the column templates, so cell 0 is a combo cell
                // and the other cells are text cells.
                int loc = rows.Add();
                DataGridViewRow row = rows[loc];
                Object[] values = new object[columns + 1];

                // First Datagridview cell in comment row shows which type the row has.
                if (rowType == RowType.IgnoredRow)
                {
                    // Ignored and comment rows show the raw line in field column 1 and are shaded
                    // silver.
                    values[0] = Resources.IgnoredRowCaption;
                    values[1] = reader.RawLine;
                    row.DefaultCellStyle.BackColor = Color.Silver;
                }
                // This is a separate if, so an ignored row also passes through the else-if chain
                // below; it matches none of those types and keeps the values set above.
                if (rowType == RowType.CommentRow)
                {
                    values[0] = Resources.CommentRowCaption;
                    values[1] = reader.RawLine;
                    row.DefaultCellStyle.BackColor = Color.Silver;
                }
                else if (rowType == RowType.NameRow || rowType == RowType.TypesRow)
                {
                    // Name and types rows show each field's text without parsing it.
                    for (int i = 0; i < columns; i++)
                    {
                        values[i + 1] = reader.GetString(i);
                    }

                    if (rowType == RowType.TypesRow)
                    {
                        row.DefaultCellStyle.BackColor = Color.Bisque;
                        values[0] = Resources.TypeRowCaption;
                    }
                    else
                    {
                        row.DefaultCellStyle.BackColor = Color.Beige;
                        values[0] = Resources.NameRowCaption;
                    }
                }
                else if (rowType == RowType.DataRow)
                {
                    // Data values are built in values2 at field indexes and then shifted one place
                    // right into values, so column 0 keeps the caption.
                    object[] values2 = new object[columns];
                    values[0] = Resources.DataRowCaption;
                    for (int i = 0; i < columns; i++)
                    {
                        string typeName = reader.GetDataTypeName(i);
                        object value = reader.GetValue(i);

                        // A null value shows the reader's error text, if there is any, in italics
                        // with a cannot-parse message; with no error text, the cell stays empty.
                        if (value == null)
                        {
                            values2[i] = null;
                            string error = reader.GetError(i);
                            if (!string.IsNullOrEmpty(error))
                            {
                                values2[i] = error;
                                row.Cells[i + 1].Style = GetErrorStyle();
                                row.Cells[i + 1].ErrorText = Localization.Format(Resources.CouldNotParseValue, typeName);
                            }
                        }
                        else
                        {
                            string errorDescription;
                            // Valid values are shown as they are, except Time, Date and TimeSpan,
                            // which become formatted strings; an invalid value shows its
                            // description as an error, or leaves the cell empty when the
                            // description is empty.
                            if (DataType.FromName(typeName).Validate(value, out errorDescription))
                            {
                                // Post standard editor behaviour editting time, date and timespan to string.
                                if (typeName == "Time")
                                {
                                    values2[i] = timeFormat.Format(value);
                                }
                                else if (typeName == "Date")
                                {
                                    values2[i] = dateFormat.Format(value);
                                }
                                else if (typeName == "TimeSpan")
                                {
                                    values2[i] = timespanFormat.Format(value);
                                }
                                else
                                {
                                    values2[i] = value;
                                }
                            }
                            else if (!string.IsNullOrEmpty(errorDescription))
                            {
                                values2[i] = errorDescription;
                                row.Cells[i + 1].Style = GetErrorStyle();
                                row.Cells[i + 1].ErrorText = Localization.Format(Resources.CouldNotParseValue, typeName);
                            }
                        }

                        // The tooltip is the field's text, cut to 800 characters plus "..." when
                        // it is longer.
                        string tooltiptstr = reader.GetString(i);
                        if (tooltiptstr != null && tooltiptstr.Length > 800)
                        {
                            tooltiptstr = tooltiptstr.Substring(0, 800) + "...";
                        }
                        row.Cells[i + 1].ToolTipText = tooltiptstr;

                    }

                    values2.CopyTo(values, 1);
                }

                // The whole row is read-only except the row-type selector in cell 0.
                row.ReadOnly = true;
                row.Cells[0].ReadOnly = false;
                DataGridViewComboBoxCell combo = (DataGridViewComboBoxCell)row.Cells[0];

                combo.Items.Clear();
                // Comment rows can only stay comment rows; other rows may be set to ignored, name,
                // type or data.
                if (rowType == RowType.CommentRow)
                {
                    combo.Items.AddRange(new object[] { Resources.CommentRowCaption });
                }
                else
                {
                    combo.Items.AddRange(commentRowCaptions);
                }
                row.SetValues(values);
            }
        }

        private DataGridViewCellStyle GetErrorStyle()
        {
            // A new italic style in the grid's font each time, marking cells whose value couldn't
            // be parsed.
            return new DataGridViewCellStyle() { Font = new Font(DataViewer.Font, FontStyle.Italic) };
        }

        private void ignoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetSelectedRows(Resources.IgnoredRowCaption, Color.Silver);
        }

        private void dataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Rows retagged as data go back to a white background.
            SetSelectedRows(Resources.DataRowCaption, Color.White);
        }

        private void SetSelectedRows(string caption, Color backColor)
        {
            foreach (DataGridViewRow row in this.DataViewer.SelectedRows)
            {
                // Only rows whose cell 0 is a combo cell change, which leaves out the three header
                // rows (text cells there) and comment rows.
                if (row.Cells[0] is DataGridViewComboBoxCell && !row.Cells[0].Value.Equals(Resources.CommentRowCaption))
                {
                    row.Cells[0].Value = caption;
                    row.DefaultCellStyle.BackColor = backColor;
                }
            }
        }

        private void rowContextMenyStrip_Opening(object sender, CancelEventArgs e)
        {
            bool disable = true;
            foreach (DataGridViewRow row in this.DataViewer.SelectedRows)
            {
                if (row.Cells[0] is DataGridViewComboBoxCell && !row.Cells[0].Value.Equals(Resources.CommentRowCaption))
                {
                    disable = false;
                    break;
                }
            }

            // The menu stays closed when no selected row could be retagged.
            e.Cancel = disable;
        }

        // Setting color and commentrow of edited row.
        private void DoSelectionChangeCommited(object sender, EventArgs e)
        {
            // The sender is the grid's combo editing control, which got this handler in
            // DataViewer_EditingControlShowing.
            DataGridViewComboBoxEditingControl editingControl = (DataGridViewComboBoxEditingControl)sender;

            string valueString = editingControl.EditingControlFormattedValue.ToString();
            int row = editingControl.EditingControlRowIndex;
            // The colours match those AddData gives each row type; data falls back to the grid's
            // default background.
            if (valueString.Equals(Resources.TypeRowCaption))
            {
                DataViewer.Rows[row].DefaultCellStyle.BackColor = Color.Bisque;
            }
            else if (valueString.Equals(Resources.NameRowCaption))
            {
                DataViewer.Rows[row].DefaultCellStyle.BackColor = Color.Beige;
            }
            else if (valueString == Resources.CommentRowCaption || valueString == Resources.IgnoredRowCaption)
            {
                DataViewer.Rows[row].DefaultCellStyle.BackColor = Color.Silver;
            }
            else
            {
                DataViewer.Rows[row].DefaultCellStyle.BackColor = DataViewer.DefaultCellStyle.BackColor;
            }

            comboEditorIndex = editingControl.SelectedIndex;
        }

        private void RetryGuess_Click(object sender, EventArgs e)
        {
            // Above 100 columns, a status text is painted first with Refresh, since the rerun and
            // the rebuild run on the UI thread.
            if (DataViewer.Columns.Count > 100)
            {
                statusLabel.Text = Resources.ImportText_Refreshing;
                this.Refresh();
            }

            // Retry passes true, asking the reader to use all rows and columns when guessing
            // types; the grid is rebuilt only if the settings were collected.
            if (ReApplyHeuristics(true))
            {
                SetupUI();
            }

            statusLabel.Text = string.Empty;
            this.Refresh();
        }

        private void AdvancedSettings_Click(object sender, EventArgs e)
        {
            if (!GetSettings())
            {
                return;
            }

            // The grid state is collected first so the advanced dialog edits current settings; a
            // cancelled dialog leaves settings unchanged.
            ImportTextAdvanced dialog = new ImportTextAdvanced(settings);

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // The result comes back through the dialog's Tag and is cloned.
                settings = ((TextDataReaderSettings)dialog.Tag).Clone();
            }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Disabled so that a second click can't start again while the settings are verified.
            OKButton.Enabled = false;
            if (DataViewer.Columns.Count > 100)
            {
                statusLabel.Text = Resources.ImportText_VerifyingSettings;
                this.Refresh();
            }

            // OK passes false for allRowsAndCols, unlike Retry.
            if (ReApplyHeuristics(false))
            {
                DialogResult = DialogResult.OK;
                // Callers read the accepted settings from Tag.
                Tag = settings;
                Close();
            }
            else
            {
                // The designer gives the button DialogResult OK, so resetting the form's result to
                // None keeps the dialog open after a failed check.
                DialogResult = DialogResult.None;
                OKButton.Enabled = true;
                statusLabel.Text = string.Empty;
                this.Refresh();
            }
        }

        // Attaching comboboxchange listener once to all comboboxes.
        private void DataViewer_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is ComboBox)
            {
                // The handler is attached only while comboEditorIndex is -1, and the index is then
                // updated from the editor's current selection.
                if (comboEditorIndex == -1)
                {
                    ((ComboBox)e.Control).SelectionChangeCommitted += new EventHandler(DoSelectionChangeCommited);
                }

                comboEditorIndex = ((ComboBox)e.Control).SelectedIndex;
            }

            // The editor shows a white background whatever shade its row has.
            e.CellStyle.BackColor = Color.White;
            e.CellStyle.ForeColor = Color.Empty;
        }

        // Enabling the custom separator box only when the other separator is chosen.
        private void SeparatorOther_CheckedChanged(object sender, EventArgs e)
        {
            // CustomSeparator is editable and reachable by Tab only while Other is checked.
            if (SeparatorOther.Checked)
            {
                CustomSeparator.ReadOnly = false;
                CustomSeparator.TabStop = true;
                CustomSeparator.Focus();
            }
            else
            {
                CustomSeparator.ReadOnly = true;
                CustomSeparator.TabStop = false;
            }
        }

        // Selecting row if click is on it.
        private void DataViewer_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dataViewer = sender as DataGridView;
            if (dataViewer == null)
            {
                return;
            }

            // A single click on a combo cell enters edit mode and opens its list; for those cells
            // EditingControl is a ComboBox.
            DataGridViewComboBoxCell cell = dataViewer.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;

            if (cell != null && !cell.IsInEditMode)
            {
                dataViewer.BeginEdit(false);
                ((ComboBox)dataViewer.EditingControl).DroppedDown = true;
            }
        }

        // Click help button. Searching correct page in Help file
        private void helpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        // Changing select row if right click is over unselected row.
        private void DataViewer_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridView dataViewer = sender as DataGridView;
            // Right-clicking a row that isn't selected makes it the only selected row, so the
            // context menu acts on it.
            if (dataViewer != null && e.Button == MouseButtons.Right)
            {
                if (!dataViewer.Rows[e.RowIndex].Selected)
                {
                    dataViewer.ClearSelection();
                    dataViewer.Rows[e.RowIndex].Selected = true;
                }
            }
        }

        // Validate columnnames if user modifies any of them.
        private void DataViewer_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Only edits in the names row, grid row 0, are checked, silently, which updates
            // ErrorText without message boxes.
            if (e.RowIndex == 0)
            {
                ValidatColumnNames(false);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // components holds the context menu strips created by AddData.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImportText));
            this.cancelButton = new Button();
            this.OKButton = new Button();
            this.SeparatorGroup = new GroupBox();
            this.CustomSeparator = new TextBox();
            this.SeparatorOther = new RadioButton();
            this.SeparatorSpace = new RadioButton();
            this.SeparatorComma = new RadioButton();
            this.SeparatorSemicolon = new RadioButton();
            this.SeparatorTab = new RadioButton();
            this.TableLabel = new Label();
            this.helpButton = new Button();
            this.DataViewer = new DataGridView();
            this.CultureSelect = new ComboBox();
            this.CultureLabel = new Label();
            this.AdvancedSettings = new Button();
            this.RetryGuess = new Button();
            this.EncodingSelect = new System.Windows.Forms.ComboBox();
            this.EncodingLabel = new Label();
            this.FormatGroup = new GroupBox();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.statusLabel = new Label();
            
            SeparatorGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataViewer)).BeginInit();
            FormatGroup.SuspendLayout();
            SuspendLayout();

            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";

            // 
            // OKButton
            // 
            resources.ApplyResources(this.OKButton, "OKButton");
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Name = "OKButton";
            this.OKButton.Click += new EventHandler(this.OKButton_Click);

            // 
            // SeparatorGroup
            // 
            this.SeparatorGroup.Controls.Add(this.CustomSeparator);
            this.SeparatorGroup.Controls.Add(this.SeparatorOther);
            this.SeparatorGroup.Controls.Add(this.SeparatorSpace);
            this.SeparatorGroup.Controls.Add(this.SeparatorComma);
            this.SeparatorGroup.Controls.Add(this.SeparatorSemicolon);
            this.SeparatorGroup.Controls.Add(this.SeparatorTab);
            resources.ApplyResources(this.SeparatorGroup, "SeparatorGroup");
            this.SeparatorGroup.Name = "SeparatorGroup";
            this.SeparatorGroup.TabStop = false;

            // 
            // CustomSeparator
            // 
            resources.ApplyResources(this.CustomSeparator, "CustomSeparator");
            this.CustomSeparator.Name = "CustomSeparator";
            this.CustomSeparator.ReadOnly = true;
            this.CustomSeparator.TabStop = false;

            // 
            // SeparatorOther
            // 
            resources.ApplyResources(this.SeparatorOther, "SeparatorOther");
            this.SeparatorOther.Name = "SeparatorOther";
            this.SeparatorOther.CheckedChanged +=
                new EventHandler(this.SeparatorOther_CheckedChanged);

            // 
            // SeparatorSpace
            // 
            resources.ApplyResources(this.SeparatorSpace, "SeparatorSpace");
            this.SeparatorSpace.Name = "SeparatorSpace";

            // 
            // SeparatorComma
            // 
            resources.ApplyResources(this.SeparatorComma, "SeparatorComma");
            this.SeparatorComma.Name = "SeparatorComma";

            // 
            // SeparatorSemicolon
            // 
            resources.ApplyResources(this.SeparatorSemicolon, "SeparatorSemicolon");
            this.SeparatorSemicolon.Name = "SeparatorSemicolon";

            // 
            // SeparatorTab
            // 
            resources.ApplyResources(this.SeparatorTab, "SeparatorTab");
            this.SeparatorTab.Checked = true;
            this.SeparatorTab.Name = "SeparatorTab";
            this.SeparatorTab.TabStop = true;

            // 
            // TableLabel
            // 
            resources.ApplyResources(this.TableLabel, "TableLabel");
            this.TableLabel.Name = "TableLabel";

            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.Click += new EventHandler(this.helpButton_Click);

            // 
            // DataViewer
            // 
            this.DataViewer.AllowUserToAddRows = false;
            this.DataViewer.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.DataViewer, "DataViewer");
            this.DataViewer.BorderStyle = BorderStyle.Fixed3D;
            this.DataViewer.ColumnHeadersHeightSizeMode =
                DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataViewer.ColumnHeadersVisible = false;
            this.DataViewer.Name = "DataViewer";
            this.DataViewer.RowHeadersVisible = false;
            this.DataViewer.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DataViewer.StandardTab = true;
            this.DataViewer.CellMouseDown +=
                new DataGridViewCellMouseEventHandler(this.DataViewer_CellMouseDown);
            this.DataViewer.CellClick +=
                new DataGridViewCellEventHandler(this.DataViewer_CellClick);
            this.DataViewer.CellEndEdit +=
                new DataGridViewCellEventHandler(this.DataViewer_CellEndEdit);
            this.DataViewer.EditingControlShowing +=
                new DataGridViewEditingControlShowingEventHandler(this.DataViewer_EditingControlShowing);

            // 
            // CultureSelect
            // 
            resources.ApplyResources(this.CultureSelect, "CultureSelect");
            this.CultureSelect.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CultureSelect.FormattingEnabled = true;
            this.CultureSelect.Name = "CultureSelect";

            // 
            // CultureLabel
            // 
            resources.ApplyResources(this.CultureLabel, "CultureLabel");
            this.CultureLabel.Name = "CultureLabel";

            // 
            // AdvancedSettings
            // 
            resources.ApplyResources(this.AdvancedSettings, "AdvancedSettings");
            this.AdvancedSettings.Name = "AdvancedSettings";
            this.AdvancedSettings.Click += new EventHandler(AdvancedSettings_Click);

            // 
            // RetryGuess
            // 
            resources.ApplyResources(this.RetryGuess, "RetryGuess");
            this.RetryGuess.Name = "RetryGuess";
            this.RetryGuess.Click += new EventHandler(RetryGuess_Click);

            // 
            // EncodingSelect
            // 
            resources.ApplyResources(this.EncodingSelect, "EncodingSelect");
            this.EncodingSelect.DisplayMember = "EncodingName";
            this.EncodingSelect.DropDownStyle = ComboBoxStyle.DropDownList;
            this.EncodingSelect.FormattingEnabled = true;
            this.EncodingSelect.Name = "EncodingSelect";
            this.EncodingSelect.ValueMember = "EncodingName";

            // 
            // EncodingLabel
            // 
            resources.ApplyResources(this.EncodingLabel, "EncodingLabel");
            this.EncodingLabel.Name = "EncodingLabel";

            // 
            // FormatGroup
            //
            resources.ApplyResources(this.FormatGroup, "FormatGroup");
            this.FormatGroup.Controls.Add(this.CultureSelect);
            this.FormatGroup.Controls.Add(this.EncodingSelect);
            this.FormatGroup.Controls.Add(this.EncodingLabel);
            this.FormatGroup.Controls.Add(this.CultureLabel);
            this.FormatGroup.Name = "FormatGroup";
            this.FormatGroup.TabStop = false;

            // 
            // helpProvider
            //
            resources.ApplyResources(helpProvider, "helpProvider");

            // 
            // statusLabel
            //
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";

            // 
            // ImportText
            // 
            this.AcceptButton = this.OKButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.FormatGroup);
            this.Controls.Add(this.RetryGuess);
            this.Controls.Add(this.AdvancedSettings);
            this.Controls.Add(this.DataViewer);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.TableLabel);
            this.Controls.Add(this.SeparatorGroup);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.cancelButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportText";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.SeparatorGroup.ResumeLayout(false);
            this.SeparatorGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataViewer)).EndInit();
            this.FormatGroup.ResumeLayout(false);
            this.FormatGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }

}
