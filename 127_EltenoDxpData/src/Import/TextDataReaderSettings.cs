using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Settings that describes a text files content. This class is serializable to make it possible to persist settings
    /// between execution of user scripts.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public sealed class TextDataReaderSettings
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="TextDataReaderSettings"/> class
        /// </summary>
        [ApiVersion("2.0")]
        public TextDataReaderSettings()
        {
        }

        #endregion

        #region Private fields

        private static readonly string[] columnNameConcatenations = new string[] { "{0}, {1}", "{0}, {1}, {2}" };
        
        //Strings
        private string separator = ";";
        private char quoteChar = '"';
        private string quoteCharEscape = "\"\"";
        private string columnNameConcatenation = "";
        private string commentPrefix = "";
        private string culture;
        private string defaultColumnName = Resources.DefaultColumnName;
        private string nullValueDescriptor = "";
        private string columnNameNullValueReplacementString = "";


        //Numbers
        private int minimumFieldCount = 0;
        /// <summary>
        /// The value -1 means there is no fixed field count.
        /// </summary>
        private int constantFieldCount = -1;
        private int codePage = -1;
        private int startReadingRow = 1;
        private int typesRow = -1;

        //Bools
        private bool hasQuoteChar = true;
        private bool allowNewlinesInQuotedFields = true;
        private bool hasTrailingSeparator;
        /// <summary>
        /// Not serialized, so a deserialized copy always starts writable.
        /// </summary>
        [NonSerialized]
        private bool isReadOnly;
        
        //Collections
        private Dictionary<int, string> columnNames;
        private Dictionary<int, DataType> dataTypes;
        private Dictionary<int, IDataFormatter> columnFormatters;
        private Dictionary<int, NumberStyles> columnParsers;        
        private Dictionary<int, string> invariantCurrencySymbols;

        private List<int> columnNameRows = new List<int>();
        private List<int> ignoreRows = new List<int>();
        private List<int> ignoreColumns = new List<int>();

        //Enums
        private ColumnNameNullValueReplacementType columnNameNullValueReplacement = ColumnNameNullValueReplacementType.None;

        #endregion

        #region Serialization


        private Dictionary<string, DataType> dataTypesGivenName = new Dictionary<string, DataType>();
        private Dictionary<int, string> columnNamesNormalized = new Dictionary<int, string>();
        private Dictionary<int, string> columnNamesNormalizedNotIncluded = new Dictionary<int, string>();
        private List<int> percentColumns = new List<int>();
        private List<int> persistedDataTypes = new List<int>();
        private List<int> persistedColumnNames = new List<int>();
        private Dictionary<int, string> columnNamesPersistent = new Dictionary<int, string>();
        #endregion

        #region Public Properties

        /// <summary>
        /// Specifies the number of fields each line in the text file must have (-1 is unlimited).
        /// </summary>
        /// <returns>The constant number of fields per line.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public int ConstantFieldCount
        {
            [ApiVersion("2.0")]
            get { return constantFieldCount; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                constantFieldCount = value;
            }
        }

        /// <summary>
        /// Specifies the minimum number of fields each line in the text file must have.
        /// </summary>
        /// <returns>The minimum number of fields per line.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public int MinimumFieldCount
        {
            [ApiVersion("2.0")]
            get { return minimumFieldCount; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                minimumFieldCount = value;
            }
        }

        /// <summary>
        /// Specifies if the text file contains quotes around certain fields.
        /// Setting it to false will increase to performance of the reader.
        /// </summary>
        /// <remarks>Newlines can also be part of a set of strings surrounded by quotes. 
        /// To get newlines in strings without this setting enabled you should use special characters like \n.
        /// If HasQuoteChar and AllowNewlinesInQuotedFields is true, strange combinations of ', " will have undefined behaviour. E.g using ' as replacefrom character and quote character.
        /// </remarks><returns>True if quotes are present in the text file, false otherwise.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public bool HasQuoteChar
        {
            [ApiVersion("2.0")]
            get { return hasQuoteChar; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                hasQuoteChar = value;
            }
        }


        /// <summary>
        /// Specifies if the text file contains newlines in strings that are wrapped in quotes.        
        /// </summary>
        /// <remarks>Newlines will only be taken into account if HasQuoteChar is true. <br></br>
        /// Also character combinations of the QuoteChar and the QuoteCharEscape will make the reader throw Exceptions.<br></br>
        /// You should not use these type of combinations!<br></br>
        /// </remarks><returns>True if newlines are allowed in quoted fields, false otherwise.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public bool AllowNewlinesInQuotedFields
        {
            [ApiVersion("2.0")]
            get { return allowNewlinesInQuotedFields; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                allowNewlinesInQuotedFields = value;
            }
        }

        /// <summary>
        /// Specifies the culture used when parsing the text file.
        /// </summary>
        /// <returns>Culture name for current culture.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public string CultureName
        {
            [ApiVersion("2.0")]
            get { return this.culture; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.culture = value;
                // Listeners are notified after the new value is stored. The event is raised even
                // when the value does not change.
                this.OnCultureChanged();
            }
        }

        /// <summary>
        /// Specifies the character string used to separate the fields of the text file.
        /// </summary>
        /// <returns>The characters that separates fields in a line.</returns>
        /// <example><c>";;"</c> to use a two-character field separator.</example>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public string Separator
        {
            [ApiVersion("2.0")]
            get { return this.separator; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                // An empty separator would never split a line, so it is rejected together with
                // null.
                if (string.IsNullOrEmpty(value))
                {
                    throw new FormatException("Separator cannot be null or empty.");
                }

                this.separator = value;
            }
        }

        /// <summary>
        /// Specifies the character used for surrounding quotes of the field in the text file.
        /// </summary>
        /// <returns>The character used as quote character, if any, in a field.</returns>
        /// <remarks>Setting this value will not update the QuoteCharEscape to maintain a consitent setting.</remarks>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public char QuoteChar
        {
            [ApiVersion("2.0")]
            get { return this.quoteChar; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.quoteChar = value;
            }
        }

        /// <summary>
        /// Specifies the escape characters for the quote character in the text file.
        /// To avoid ambiguity the file contents should be enclosed in quotes.
        /// </summary>
        /// <returns>The characters used for escaping the quote character in a quoted field.</returns>
        /// <example>Use <c>\"</c> to use the backslash character to escape quotes in the raw data,
        /// or <c>""</c> to use two quotes to escape quotes in the raw data from Microsoft Excel.</example>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public string QuoteCharEscape
        {
            [ApiVersion("2.0")]
            get { return this.quoteCharEscape; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.quoteCharEscape = value;
            }
        }

        /// <summary>
        /// Specifies the row that declares the data type of each field. The row index is zero-based.
        /// </summary>
        /// <returns>The index of the data type declaration row.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public int TypesRow
        {
            [ApiVersion("2.0")]
            get { return this.typesRow; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.typesRow = value;
            }
        }

        /// <summary>
        /// Specifies if the text file has a trailing separator at the end of each line. This will result in
        /// an empty field at the end of each line.
        /// </summary>
        /// <returns>True if lines are ended with characters matching <see cref="Separator"/>, false otherwise.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public bool HasTrailingSeparator
        {
            [ApiVersion("2.0")]
            get { return hasTrailingSeparator; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.hasTrailingSeparator = value;
            }
        }

        /// <summary>
        /// Specifies the naming pattern to be used for fields in the text file which is missing a name.
        /// </summary>
        /// <returns>The default column name with place holders for the column index and column concatenation.</returns>
        /// <example>"Column{0}" to name the fields Column1, Column2 etc.</example>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        /// <exception cref="FormatException">Thrown if the passed value is empty or null</exception>
        [ApiVersion("2.0")]
        public string DefaultColumnName
        {
            [ApiVersion("2.0")]
            get { return defaultColumnName; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new FormatException();
                }
                // The same placeholder rules as the public static check, where only {0} is
                // allowed.
                if (!VerifyDefaultColumnName(value))
                {
                    throw new FormatException();
                }
                // Guarantees a {0} slot for the column index. For example, "Col" becomes "Col{0}",
                // which gives Col1, Col2 and so on.
                if (!value.ContainsOrdinal("{0}"))
                {
                    value += "{0}";
                }

                defaultColumnName = value;
            }
        }


        /// <summary>
        /// Gets or sets format string of how to concatenate values in column name rows.
        /// This format string controls what happens when there are two lines that are specified
        /// to identify which column each field belongs to.
        /// </summary>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public string ColumnNameConcatenation
        {
            [ApiVersion("2.0")]
            get
            {
                // When no format is set explicitly, the default depends on how many column name
                // rows exist. Two rows give "{0}, {1}" and three give "{0}, {1}, {2}"; any other
                // count returns an empty string.
                if (string.IsNullOrEmpty(columnNameConcatenation))
                {
                    if (columnNameRows.Count == 2)
                        return columnNameConcatenations[0];
                    else if (columnNameRows.Count == 3)
                        return columnNameConcatenations[1];
                    return string.Empty;
                }
                return columnNameConcatenation;
            }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }
                // Only checked once more than one column name row exists. With two rows only {0}
                // and {1} are valid; with three, {2} is also allowed. Setting the format before
                // the rows are added skips this check.
                if (this.columnNameRows.Count > 1)
                {
                    string allowed = "01";
                    if (this.columnNameRows.Count == 3)
                        allowed += "2";
                    if (!VerifyDefaultColumnName(value, allowed))
                        throw new FormatException();
                }
                this.columnNameConcatenation = value;
            }
        }

        /// <summary>
        /// Specifies the one or more characters that indicates the line is a comment. All other lines in the file
        /// will be considered a data line (or used as Column filename).
        /// </summary>
        /// <returns>The string used as a line begining to determine if a line will be treated as comment.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public string CommentPrefix
        {
            [ApiVersion("2.0")]
            get { return commentPrefix; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.commentPrefix = value;
            }
        }

        /// <summary>
        /// Specifies the action that will be performed if the name of a column is null or empty.
        /// </summary>
        /// <returns>The action taken to replace null or empty column names.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public ColumnNameNullValueReplacementType ColumnNameNullValueReplacement
        {
            [ApiVersion("2.0")]
            get
            {
                return columnNameNullValueReplacement;
            }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.columnNameNullValueReplacement = value;
            }
        }

        /// <summary>
        /// Specifies the characters or string that will replace null values within csv columns.
        /// </summary>
        /// <returns>The string used as replacement if a column name is null or empty</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public string ColumnNameNullValueReplacementString
        {
            [ApiVersion("2.0")]
            get
            {
                return columnNameNullValueReplacementString;
            }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.columnNameNullValueReplacementString = value;
            }
        }

        /// <summary>
        /// Specifies the text that depicts a null value for numerical values. Empty fields are also considered null in numerical columns.
        /// </summary>
        /// <returns>The string that is interpreted as a null/empty for numerical columns.</returns>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public string NullValueDescriptor
        {
            [ApiVersion("2.0")]
            get
            {
                return this.nullValueDescriptor;
            }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }

                this.nullValueDescriptor = value;
            }
        }

        /// <summary>
        /// Gets whether the settings object is read only <c>(Visual Basic: ReadOnly)</c>
        /// </summary>
        /// <remarks>To make an object read only, set this property to true. To make a modifiable copy of the object, use the <see cref="Clone"/> method.</remarks>
        /// <returns><c>true</c> if the settings object is read only, <c>false</c> otherwise.</returns>
        [ApiVersion("2.0")]
        public bool ReadOnly
        {
            [ApiVersion("2.0")]
            get { return this.isReadOnly; }
            // This is the only setter without a read-only check, so locking can be undone by
            // setting it to false.
            [ApiVersion("2.0")]
            set { this.isReadOnly = value; }
        }


        /// <summary>
        /// Gets a read-only collection of the index of columns from the csv file that will not be imported/parsed
        /// </summary>        
        [ApiVersion("2.0")]
        public ReadOnlyCollection<int> IgnoreColumns
        {
            [ApiVersion("2.0")]
            get
            {
                return this.ignoreColumns.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets a read-only collection of the rows from the text file that will not be imported/parsed
        /// </summary>        
        [ApiVersion("2.0")]
        public ReadOnlyCollection<int> IgnoreRows
        {
            [ApiVersion("2.0")]
            get
            {
                return this.ignoreRows.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets a read-only collection of the index of the rows that can be used for concatenation of their values to form a column name.
        /// </summary>        
        /// <remarks>
        /// The values within and outside of these rows are also treated as column names. If the row is empty that values will not be included in the column names. <br>
        /// If no row for column names are specified, translational column names will be created. <br> If only one column name row is specifed, that column names will be used for the concatenation.<br>
        /// Two or three rows can be specified together with an formatting option for how to concatenate the column names.<br>
        /// Rows should not overlap.</br></remarks>
        [ApiVersion("2.0")]
        public ReadOnlyCollection<int> ColumnNameRows
        {
            [ApiVersion("2.0")]
            get
            {
                return this.columnNameRows.AsReadOnly();
            }
        }


        /// <summary>
        /// Gets or sets the decimal integer code page of the text stream.
        /// </summary>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public int CodePage
        {
            [ApiVersion("2.0")]
            get { return codePage; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }
                codePage = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the first row where values parsing from the content of the file will start. Row indexing starts at <c>0</c>.
        /// </summary>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public int StartReadingRow
        {
            [ApiVersion("2.0")]
            get { return startReadingRow; }
            [ApiVersion("2.0")]
            set
            {
                if (isReadOnly)
                {
                    throw new InvalidOperationException("Could not change setting. Object is read only.");
                }
                startReadingRow = value;
            }
        }


        /// <summary>
        /// Gets a dictionary of column names and data types, where the data type has been given a column name
        /// </summary>
        [ApiVersion("2.0")]
        public Dictionary<string, DataType> DataTypesGivenName
        {
            [ApiVersion("2.0")]
            get
            {
                return dataTypesGivenName;
            }
        }
            
        #endregion

        #region Public events

        /// <summary>
        /// Occurs when the culture property is changed.
        /// </summary>
        [field: NonSerialized]
        [ApiVersion("2.0")]
        public event EventHandler CultureChanged;

        #endregion

        #region Public methods


        /// <summary>
        /// Sets the column name to use for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero base).</param>
        /// <param name="name">The column name.</param>
        /// <example>
        /// source.SetColumnName(1, "Temperature") will set indicate that column index 1 will be named Temperature.</example>
        [ApiVersion("2.0")]
        public void SetColumnName(int column, string name)
        {
            SetColumnName(column, name, true);
        }

        /// <summary>
        /// Gets the column name for the set column
        /// </summary>
        /// <param name="column">The column index (zero base).</param>
        /// <returns>The column name</returns>
        [ApiVersion("2.0")]
        public string GetColumnName(int column)
        {
            // Persistent names are only consulted once columnNames exists. Any SetColumnName call
            // creates that map, so the two are filled together.
            if (columnNames == null)
                return null;
            if (columnNames.ContainsKey(column))
            {
                return columnNames[column];
            }
            if (columnNamesPersistent.ContainsKey(column))
            {
                return columnNamesPersistent[column];
            }
            return null;
        }
        
        [DoNotUseOutsideAssembly]
        internal void RemoveColumnName(int column, bool removePersistent)
        {
            if (this.columnNames == null)
            {
                return;
            }
            this.columnNames.Remove(column);
            this.columnNamesNormalized.Remove(column);
            this.columnNamesNormalizedNotIncluded.Remove(column);
            
            if(removePersistent)
            {
                persistedColumnNames.Remove(column);
                this.columnNamesPersistent.Remove(column);
            }
        }



        /// <summary>
        /// Removes the column name for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero base).</param>
        [ApiVersion("2.0")]
        public void RemoveColumnName(int column)
        {
            RemoveColumnName(column, true);
        }

        /// <summary>
        /// Clears all column names set for the columns of the text file in the DataReaderSettings
        /// </summary>
        /// <param name="clearPersisted">Indicate if column names that also are set from the header rows should also be cleared.</param>
        [ApiVersion("2.0")]
        public void ClearColumnNames(bool clearPersisted)
        {
            if (clearPersisted)
            {
                if (this.columnNames != null)
                {
                    this.columnNames.Clear();
                    this.columnNamesNormalized.Clear();
                    this.columnNamesNormalizedNotIncluded.Clear();
                }

                this.persistedColumnNames.Clear();
                if (this.columnNamesPersistent != null)
                    this.columnNamesPersistent.Clear();
            }
            else
            {
                // Rebuilds the three name maps from the persisted indices only, which drops every
                // name that was set without persistence. This assumes each persisted index is
                // present in columnNames and in one of the two normalized maps; otherwise the
                // indexer throws KeyNotFoundException.
                Dictionary<int, string> temp = new Dictionary<int, string>();
                Dictionary<int, string> temp2 = new Dictionary<int, string>();
                Dictionary<int, string> temp3 = new Dictionary<int, string>();

                foreach (int i in this.persistedColumnNames)
                {
                    temp.Add(i, this.columnNames[i]);
                    if (this.columnNamesNormalized.ContainsKey(i))
                        temp2.Add(i, this.columnNamesNormalized[i]);
                    else
                        temp3.Add(i, this.columnNamesNormalizedNotIncluded[i]);
                }

                this.columnNames = temp;
                this.columnNamesNormalized = temp2;
                this.columnNamesNormalizedNotIncluded = temp3;
            }
        }

        /// <summary>
        /// Sets the data type to use for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero base).</param>
        /// <param name="type">The data type.</param>
        [ApiVersion("2.0")]
        public void SetDataType(int column, DataType type)
        {
            SetColumnType(column, type, true);
        }

        /// <summary>
        /// Gets the data type set for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero base).</param>
        /// <returns>The column data type.</returns>
        [ApiVersion("2.0")]
        public DataType GetDataType(int column)
        {
            DataType type = null;
            if (this.dataTypes == null || !this.dataTypes.TryGetValue(column, out type))
            {
                return DataType.Undefined;
            }
            return type;
        }

        /// <summary>
        /// Gets bool if type is from the file
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <returns>bool</returns>
        [DoNotUseOutsideAssembly]
        internal bool IsPersistentDataType(int column)
        {
            return persistedDataTypes.Contains(column);
        }


        /// <summary>
        /// Gets the data type name set for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero base).</param>
        /// <returns>The column data type name.</returns>
        [ApiVersion("2.0")]
        public string GetDataTypeName(int column)
        {
            return GetDataType(column).Name;
        }

        /// <summary>
        /// Removes the data type for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero base).</param>
        [ApiVersion("2.0")]
        public void RemoveDataType(int column)
        {
            if (this.dataTypes == null)
            {
                return;
            }
            this.dataTypes.Remove(column);
            persistedDataTypes.Remove(column);
        }

        /// <summary>
        /// Clears all data types set for the columns of the text file in the DataReaderSettings
        /// </summary>
        /// <param name="clearPersisted">Indicate if column types that also are set from the types row should also be cleared.</param>
        [ApiVersion("2.0")]
        public void ClearDataTypes(bool clearPersisted)
        {
            if (clearPersisted)
            {
                if (this.dataTypes != null)
                    this.dataTypes.Clear();
                this.persistedDataTypes.Clear();
            }
            else
            {
                // Keeps only persisted types, then runs formatter validation again for the columns
                // that remain. The indexer on dataTypes assumes it exists whenever
                // persistedDataTypes is not empty.
                Dictionary<int, DataType> temp = new Dictionary<int, DataType>();               

                foreach (int i in this.persistedDataTypes)
                {
                    temp.Add(i, this.dataTypes[i]);
                }
                this.dataTypes = temp;
                foreach (int column in this.dataTypes.Keys)
                {
                    ValidateFormatter(column);
                }
            }
        }



        /// <summary>
        /// Clears the list of rows that will not be included when parsing the text file into a data table.
        /// </summary>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public void ClearIgnoreRows()
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            this.ignoreRows.Clear();
        }

        /// <summary>
        /// Adds multiple rows that will not be included when parsing the text file into a data table.
        /// </summary>
        /// <param name="rows">Zero-pased indicies of rows to ignore.</param>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public void AddIgnoreRows(int[] rows)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            // Duplicate rows are skipped. Unlike the ignored columns, this list is not sorted.
            for (int i = 0; i < rows.Length; i++)
            {
                if (!ignoreRows.Contains(rows[i]))
                {
                    ignoreRows.Add(rows[i]);
                }
            }
        }

        /// <summary>
        /// Add a row that will not be included when parsing the text file into a data table.
        /// </summary>
        /// <param name="row">Zero-based index of row to ignore.</param>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public void AddIgnoreRow(int row)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            if (!ignoreRows.Contains(row))
            {
                ignoreRows.Add(row);
            }
        }

        /// <summary>
        /// Removes row(s) that were added so they will be included when parsing the text file into a data table.
        /// </summary>
        /// <param name="rows">Zero-based indicies of rows to remove from ignore list.</param>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public void RemoveIgnoreRows(int[] rows)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            for (int i = 0; i < rows.Length; i++)
            {
                ignoreRows.Remove(rows[i]);
            }
        }

        /// <summary>
        /// Clears the list of columns that will not be included when parsing the text file into a data table.
        /// </summary>
        [ApiVersion("2.0")]
        public void ClearIgnoreColumns()
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            ignoreColumns.Clear();
        }

        /// <summary>
        /// Add multiple columns that will not be included when parsing the text file into a data table.
        /// </summary>
        /// <param name="columns">Zero-based indicies of columns to ignore</param>
        [ApiVersion("2.0")]
        public void AddIgnoreColumns(int[] columns)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            for (int i = 0; i < columns.Length; i++)
            {
                if (!ignoreColumns.Contains(columns[i]))
                    ignoreColumns.Add(columns[i]);
            }
            // GetColumnOffset depends on this list being in ascending order.
            ignoreColumns.Sort();

        }

        /// <summary>
        /// Add a column that will not be included when parsing the text file into a data table.
        /// </summary>
        /// <param name="column">Zero-based indicies of columns to ignore.</param>
        [ApiVersion("2.0")]
        public void AddIgnoreColumn(int column)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            if (!ignoreColumns.Contains(column))
                ignoreColumns.Add(column);
            ignoreColumns.Sort();
        }

        /// <summary>
        /// Removes a list of columns that has been added so they won't be ignored during parsing.
        /// </summary>
        /// <param name="columns">Zero-based indicies of columns to remove from ignore list.</param>
        [ApiVersion("2.0")]
        public void RemoveIgnoreColumns(int[] columns)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            for (int i = 0; i < columns.Length; i++)
            {
                ignoreColumns.Remove(columns[i]);
            }
        }

        /// <summary>
        /// Gets the number of columns a column has to be moved when ignored columns are present.
        /// </summary>
        /// <param name="column">Zero-based column to calculate an offset for.</param>
        /// <returns>Offset that should be used on index</returns>
        [ApiVersion("2.0")]
        public int GetColumnOffset(int column)
        {
            if (ignoreColumns.Count == 0)
                return 0;
            for (int i = 0; i < ignoreColumns.Count; i++)
            {
                // The search relies on ignoreColumns being sorted ascending, which the add methods
                // keep by calling Sort. It returns the index of the first ignored column that
                // column + i has not yet reached. When no such column is found, every ignored
                // column lies before it. Example: with ignored [1, 3], column 0 gives 0, column 1
                // gives 1 (1 + 1 is less than 3), and column 2 gives 2.
                if (column <= i + ignoreColumns[i] ||
                    column >= ignoreColumns[i] + (i == 0 ? 0 : i - 1))
                {
                    if (column + i < ignoreColumns[i])
                        return i;
                }
            }
            // The column lies at or past every ignored column, so it is shifted by all of them.
            return ignoreColumns.Count;
        }

        /// <summary>
        /// Clears the list of rows that will be used as custom header rows in the parsing of the text file into a data table.
        /// </summary>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public void ClearColumnNameRows()
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            this.columnNameRows.Clear();
        }

        /// <summary>
        /// Sets a row that will be used as a header row in the parsing of the text file into a data table.
        /// </summary>
        /// <remarks>
        /// Specifying a custom header replaces the column names specified by <see cref="TextDataReaderSettings.SetColumnName(int, string)"/>.<br>
        /// Two or three header rows can be specified together with an formatting option for how to concatenate the column name headers.<br>
        /// Rows should not overlap.</br></remarks>
        /// <param name="row">The row index (zero based).</param>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        [ApiVersion("2.0")]
        public void AddColumnNameRow(int row)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            if (!this.columnNameRows.Contains(row))
            {

                // Checked only for rows not yet in the list. A row already added is skipped
                // silently, even when three rows are already present.
                if (row < 0)
                {
                    throw new FormatException();
                }
                // At most three column name rows are allowed, matching the three placeholders the
                // concatenation format can use.
                if (columnNameRows.Count == 3)
                {
                    throw new FormatException();
                }
                this.columnNameRows.Add(row);
            }
        }

        /// <summary>
        /// Sets multiple rows that will be used as a header row in the parsing of the text file into a data table.
        /// </summary>
        /// <remarks>Throws <see cref="InvalidOperationException"/> if <see cref="ReadOnly"/> is true.</remarks>
        /// <param name="rows">The rows</param>
        [ApiVersion("2.0")]
        public void AddColumnNameRows(int[] rows)
        {
            // Null is rejected before the read-only check.
            Robustness.ValidateArgumentNotNull("rows", rows);
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            for (int i = 0; i < rows.Length; i++)
            {
                // Each row is added in turn. If a later row fails, the rows added before it stay
                // in the list.
                AddColumnNameRow(rows[i]);
            }
        }

        /// <summary>
        /// Removes rows that was added as custom header rows to parse the text file into a data table.
        /// </summary>
        /// <param name="rows">Zero-based indicies of rows to remove from use as column names</param>
        [ApiVersion("2.0")]
        public void RemoveColumnNameRows(int[] rows)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Could not change setting. Object is read only.");
            }
            for (int i = 0; i < rows.Length; i++)
            {
                this.columnNameRows.Remove(rows[i]);
            }
        }

        /// <summary>
        /// Gets the data formatter for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <returns>The data formatter for the column. Can be null to indicate there is no column formatter for the specified column.</returns>
        [ApiVersion("2.0")]
        public IDataFormatter GetFormatter(int column)
        {
            if (this.columnFormatters == null || !this.columnFormatters.ContainsKey(column))
            {
                return null;
            }
            return this.columnFormatters[column];
        }

        /// <summary>
        /// Sets the data formatter for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <param name="formatter">The data formatter for the column.</param>
        /// <example>
        /// source.SetFormatter(2, TimeFormatter.Create(TimeFormatOptions.Use24HourClock));</example>
        [ApiVersion("2.0")]
        public void SetFormatter(int column, IDataFormatter formatter)
        {
            // Formatter, parser, currency and percent changes do not check ReadOnly, so they still
            // apply after the object is locked.
            if (this.columnFormatters == null)
            {
                this.columnFormatters = new Dictionary<int, IDataFormatter>();
            }

            if (this.columnFormatters.ContainsKey(column))
            {
                this.columnFormatters[column] = formatter;
            }
            else
            {
                this.columnFormatters.Add(column, formatter);
            }
        }

        /// <summary>
        /// Removes the data formatter for the specified column.
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <example>
        /// source.RemoveFormatter(2);</example>
        [ApiVersion("2.0")]
        public void RemoveFormatter(int column)
        {
            if (this.columnFormatters == null)
            {
                return;
            }
            this.columnFormatters.Remove(column);
        }

        /// <summary>
        /// Clears all data formatters set for the columns of the text file in the DataReaderSettings
        /// </summary>
        /// <param name="clearPersisted">Indicate if column formatters that also are set from the types row should also be cleared.</param>
        [ApiVersion("2.0")]
        public void ClearFormatters(bool clearPersisted)
        {
            if (this.columnFormatters == null)
            {
                return;
            }

            if (clearPersisted)
            {
                this.columnFormatters.Clear();
            }
            else
            {
                Dictionary<int, IDataFormatter> temp = new Dictionary<int, IDataFormatter>();
                // Formatters are kept if their column has a persisted data type, since formatters
                // have no separate persisted list.
                foreach (KeyValuePair<int, IDataFormatter> i in this.columnFormatters)
                {
                    if (persistedDataTypes.Contains(i.Key))
                        temp.Add(i.Key, i.Value);
                }
                this.columnFormatters = temp;
            }
        }

        /// <summary>
        /// Gets the number style(s) to use when parsing, mathematical operations, the values of the specified column.
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <returns>The number style(s) to use when parsing the values of the column. <c>NumberStyles.None</c> indicates that the column doesn't have a custom parser.</returns>
        [ApiVersion("2.0")]
        public NumberStyles GetParser(int column)
        {
            if (columnParsers == null)
            {
                return NumberStyles.None;
            }
            NumberStyles style;
            // When the column has no entry, TryGetValue leaves style at its default value, which
            // is NumberStyles.None.
            columnParsers.TryGetValue(column, out style);
            return style;
        }

        /// <summary>
        /// Sets the number style(s) to use when parsing, mathematical operations, the values of the specified column.
        /// </summary>
        /// <remarks>
        /// Please note that changing the number style for a column also will change the behaviour of mathematical operations
        /// such as rounding, comparison of values and other numeric funcitons.
        /// </remarks>
        /// <param name="column">The column index (zero based)</param>
        /// <param name="parser">The number style(s) to use when parsing the values of the column. Use multiple styles to enable multiple styles.</param>
        /// <example>
        /// To indicate that the source should treat the values in the first column (index 1) having whitespace offset at 
        /// the beginning and containing a decimal point or a comma (depending on the <see cref="CultureInfo">culture</see>):
        /// <code>
        /// source.SetParser(1, NumberStyles.AllowLeadingWhite | NumberStyles.AllowDecimalPoint);
        /// </code></example>
        [ApiVersion("2.0")]
        public void SetParser(int column, NumberStyles parser)
        {
            if (columnParsers == null)
            {
                columnParsers = new Dictionary<int, NumberStyles>();
            }
            if (columnParsers.ContainsKey(column))
            {
                this.columnParsers[column] = parser;
            }
            else
            {
                this.columnParsers.Add(column, parser);
            }
        }

        /// <summary>
        /// Gets the invariant currency of the specified column.
        /// </summary>
        /// <remarks>
        /// Only numeric columns are supported for this setting.
        /// </remarks>
        /// <param name="column">The column index (zero based)</param>
        /// <returns>An invariant currency which is saved in the column. If the column isn't numeric 
        /// or doesn't have a invariant currency it returns null.</returns>
        [ApiVersion("2.0")]
        public string GetInvariantCurrencySymbol(int column)
        {
            if (invariantCurrencySymbols == null)
            {
                return null;
            }
            string currency;
            // When the column has no entry, currency stays null.
            invariantCurrencySymbols.TryGetValue(column, out currency);
            return currency;
        }

        /// <summary>
        /// Sets the invariant currency of the specified column.
        /// </summary>
        /// <remarks>
        /// Only numeric columns are supported for this setting.
        /// </remarks>
        /// <param name="column">The column index (zero based)</param>
        /// <param name="symbol">The invariant currency which should be used with column index</param>
        /// <example>
        /// To indicate that the source should use the currency now instead of the currency from the <see cref="CultureInfo">culture</see> in the second column (index 2):
        /// <code>
        /// source.SetInvariantCurrencySymbol(2, "SEK");
        /// </code></example>
        [ApiVersion("2.0")]
        public void SetInvariantCurrencySymbol(int column, string symbol)
        {
            if (invariantCurrencySymbols == null)
            {
                invariantCurrencySymbols = new Dictionary<int, string>();
            }
            if (invariantCurrencySymbols.ContainsKey(column))
            {
                this.invariantCurrencySymbols[column] = symbol;
            }
            else
            {
                this.invariantCurrencySymbols.Add(column, symbol);
            }
        }

        /// <summary>
        /// Removes the parser or/and invariant currency for the specified column.
        /// </summary>
        /// <remarks>
        /// Please note that removing the custom parser and/or invariant currency for the column also will change the behaviour of mathematical operations
        /// such as rounding, comparison of values and other numeric funcitons.
        /// </remarks>
        /// <param name="column">The column index (zero based)</param>
        /// <example>
        /// To indicate that the source should use all parsers and all invariant currencies the values in column (index 1) uses when parsing
        /// the text file instead of using the values of the <see cref="CultureInfo">culture</see>: 
        /// <code>
        /// source.RemoveParser(1);</code></example>
        [ApiVersion("2.0")]
        public void RemoveParser(int column)
        {
            if (columnParsers != null)
            {
                columnParsers.Remove(column);
            }
            if (invariantCurrencySymbols != null)
            {
                invariantCurrencySymbols.Remove(column);
            }
        }

        /// <summary>
        /// Clears all parsers and invariant currencies set for the columns of the text file in the DataReaderSettings
        /// </summary>
        [ApiVersion("2.0")]
        public void ClearParsers()
        {
            if (columnParsers != null)
                columnParsers.Clear();
            if (invariantCurrencySymbols != null)
                invariantCurrencySymbols.Clear();
        }

        /// <summary>
        /// Checks if the specified column is specified to parse values as percentage numbers.
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <returns><c>true</c> if the column is a percent column, otherwise <c>false</c>.</returns>
        [ApiVersion("2.0")]
        public bool IsPercentColumn(int column)
        {
            return percentColumns.Contains(column);
        }

        /// <summary>
        /// Indicates that the specified column's values should be parsed as a percentage number.
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <example>
        /// source.AddPercentColumn(3);</example>
        [ApiVersion("2.0")]
        public void AddPercentColumn(int column)
        {
            // This does not check for duplicates. Adding the same column twice needs two removals
            // before IsPercentColumn returns false.
            percentColumns.Add(column);
        }

        /// <summary>
        /// Indicates that the specified column's values shouldn't be parsed as a percentage number.
        /// </summary>
        /// <param name="column">The column index (zero based)</param>
        /// <example>
        /// source.RemovePercentColumn(3);</example>
        [ApiVersion("2.0")]
        public void RemovePercentColumn(int column)
        {
            percentColumns.Remove(column);
        }

        /// <summary>
        /// Clears all columns that will be parsed as percentage number.
        /// </summary>
        [ApiVersion("2.0")]
        public void ClearPercentColumns()
        {
            percentColumns.Clear();
        }

        /// <summary>
        /// Creates a copy of all TextDataReaderSettings including columns for dataformatters,
        /// datatypes, parsers and column names.
        /// </summary>
        /// <returns>An editable, deep copy of the settings object.</returns>
        [ApiVersion("2.0")]
        public TextDataReaderSettings Clone()
        {
            // Copying goes through the public setters on a fresh, writable instance, so the copy
            // is never read-only whatever the source's state.
            TextDataReaderSettings settings = new TextDataReaderSettings();
            settings.CultureName = this.culture;
            // The backing field is copied, not the getter, so an empty format stays empty and the
            // copy keeps deriving its default from the row count. It is set before the rows are
            // added, so format validation does not run on the copy.
            settings.ColumnNameConcatenation = this.columnNameConcatenation;
            settings.AddColumnNameRows(this.columnNameRows.ToArray());
            settings.CommentPrefix = this.commentPrefix;
            settings.ConstantFieldCount = this.constantFieldCount;
            // The stored value already holds {0}, so the setter passes it through unchanged.
            settings.DefaultColumnName = this.defaultColumnName;
            settings.HasQuoteChar = this.hasQuoteChar;
            settings.AllowNewlinesInQuotedFields = this.allowNewlinesInQuotedFields;
            settings.HasTrailingSeparator = this.hasTrailingSeparator;
            settings.AddIgnoreRows(this.ignoreRows.ToArray());
            settings.AddIgnoreColumns(this.ignoreColumns.ToArray());
            settings.MinimumFieldCount = this.minimumFieldCount;
            settings.ColumnNameNullValueReplacement = this.columnNameNullValueReplacement;
            settings.ColumnNameNullValueReplacementString = this.columnNameNullValueReplacementString;
            settings.QuoteChar = this.quoteChar;
            settings.QuoteCharEscape = this.quoteCharEscape;
            settings.Separator = this.separator;
            settings.TypesRow = this.typesRow;
            settings.NullValueDescriptor = this.nullValueDescriptor;
            settings.CodePage = this.codePage;
            settings.StartReadingRow = this.startReadingRow;

            foreach (int column in this.percentColumns)
            {
                settings.AddPercentColumn(column);
            }
            if (this.columnNames != null && this.columnNames.Count > 0)
            {

                // Names are copied with their persistent flag so the copy clears them the same way
                // the source would.
                foreach (KeyValuePair<int, string> i in this.columnNames)
                {
                    bool persist = (this.persistedColumnNames != null && this.persistedColumnNames.Contains(i.Key));
                    settings.SetColumnName(i.Key, i.Value, persist);
                }
            }
            if (this.columnNamesPersistent != null && this.columnNamesPersistent.Count > 0)
            {
                foreach (KeyValuePair<int, string> i in this.columnNamesPersistent)
                {
                    // Adds persistent names whose index is no longer in columnNames, for example
                    // after a non-persistent removal of that index.
                    if (!settings.ColumnNameIsPersistent(i.Key)) //if false then it hasn't been persisted earlier therefore just add it as known.
                        settings.SetColumnName(i.Key, i.Value, true);
                }


            }


            if (this.dataTypes != null && this.dataTypes.Count > 0)
            {
                foreach (KeyValuePair<int, DataType> i in this.dataTypes)
                {
                    bool persist = (this.persistedDataTypes != null && this.persistedDataTypes.Contains(i.Key));
                    settings.SetColumnType(i.Key, i.Value, persist);
                }
            }
            // Clears the Date and Time formatters that SetColumnType added just above. The copy
            // then holds exactly the source's formatters.
            settings.ClearFormatters(true);
            if (this.columnFormatters != null && this.columnFormatters.Count > 0)
            {

                foreach (KeyValuePair<int, IDataFormatter> i in this.columnFormatters)
                {
                    settings.SetFormatter(i.Key, i.Value);
                }
            }
            if (this.columnParsers != null && this.columnParsers.Count > 0)
            {
                foreach (KeyValuePair<int, NumberStyles> i in this.columnParsers)
                {
                    settings.SetParser(i.Key, i.Value);
                }
            }
            if (this.invariantCurrencySymbols != null && this.invariantCurrencySymbols.Count > 0)
            {
                foreach (KeyValuePair<int, string> i in this.invariantCurrencySymbols)
                {
                    settings.SetInvariantCurrencySymbol(i.Key, i.Value);
                }
            }
            return settings;
        }

        /// <summary>
        /// Returns true if all settings are unique or if there are duplicated lines, if the duplicates are separated by at least one row.
        /// </summary>
        /// <exception cref="FormatException">Thrown when there are duplicated settings for a line.</exception>
        [ApiVersion("2.0")]
        public bool ValidateUniqueLines()
        {
            // A row may not serve as both an ignored row and a column name row. The types row also
            // may not be either of them. Any overlap throws, so the method never returns false.
            if (ignoreRows.Count > 0 && columnNameRows.Count > 0)
            {
                for (int i = 0; i < ignoreRows.Count; i++)
                {
                    if (columnNameRows.Contains(ignoreRows[i]))
                        throw new FormatException();
                }
            }
            if (typesRow > -1)
            {
                if (columnNameRows.Contains(typesRow) || ignoreRows.Contains(typesRow))
                    throw new FormatException();
            }
            return true;
        }
        /// <summary>
        /// Checks if the text file contains more header rows specified until the given row, to be used to get headernames.
        /// </summary>
        /// <param name="row">The zero-based index of the row to check.</param>
        /// <remarks>This function will return true if the row exists before the Typesrow or a columnnamerow.</remarks>
        [ApiVersion("2.0")]
        public bool HasMoreHeaders(int row)
        {
            //No typesrow
            if (typesRow < 0)
            {
                // With no types row, this is true while the row has not passed the last column
                // name row added. That is the last one added, not the largest, because the list is
                // not sorted.
                return columnNameRows.Count > 0 && columnNameRows[columnNameRows.Count - 1] >= row;
            }
            //No columnnamerows
            if (columnNameRows == null || columnNameRows.Count == 0)
            {
                // Rows up to and including the types row count as header rows. For example, with
                // TypesRow 2, rows 0 through 2 return true.
                return TypesRow + 1 > row;
            }
            return columnNameRows[columnNameRows.Count - 1] >= row ||
                typesRow + 1 > row;

        }

        /// <summary>
        /// Validates that the string provided can be interpreted as a data type. Returns the <see cref="DataType"/>
        /// of the column.
        /// </summary>
        /// <param name="type">The string to validate.</param>
        /// <returns>The <see cref="DataType"/> that this type string corresponds to. Can be DataType.Undefined.</returns>
        /// <remarks>
        /// This method accepts the following strings:<br></br><br></br>
        /// 	•	"String", "SFString", "Text", "Str"<br></br>
        /// 	•	"Integer", "Int", "MapString", "SFInt"<br></br>
        /// 	•	"Boolean", "Bool"<br></br>
        /// 	•	"SFDate", "Date"<br></br>
        /// 	•	"DateTime", "TimeDate", "Timestamp", "SFTimestamp"<br></br>
        /// 	•	"SFTime", "Time"<br></br>
        /// 	•	"SFReal", "Double", "DFloat", "Dbl", "Num", "Real",<br></br>
        /// 		"Decimal", "SFDecimal", "Real1", "Real2", "Real3",<br></br>
        /// 		"Real4", "Real5", "DReal"<br></br>
        /// 	•	"Single", "Float", "SingleReal"<br></br>
        /// 	•	"LongInt", "Long", "LongInteger"<br></br>
        /// 	•	"Timespan"<br></br>
        /// 	•	"Currency"<br></br>
        /// If the string is null or empty the column will get <see cref="DataType.String"/>. Any other string
        /// gives <see cref="DataType.Undefined"/>.<br></br>
        /// All matches are case insensitive.
        /// </remarks>
        [ApiVersion("2.0")]
        public static DataType ValidateColumnType(string type)
        {
            if (type == null || type.Length == 0)
            {
                return DataType.String;
            }
            // Matching is done on the upper-case, trimmed text, so " int " and "Int" both map to
            // Integer. Text that is only whitespace is not empty, so it becomes Undefined rather
            // than String.
            switch (type.ToUpperInvariant().Trim())
            {
                case "STRING":
                case "STR":
                case "SFSTRING":
                case "TEXT": return DataType.String;
                case "INT":
                case "INTEGER":
                case "MAPSTRING":
                case "SFINT": return DataType.Integer;
                case "SFDATE":
                case "DATE": return DataType.Date;
                case "DATETIME":
                case "TIMEDATE":
                case "TIMESTAMP":
                case "SFTIMESTAMP": return DataType.DateTime;
                case "SFTIME":
                case "TIME": return DataType.Time;
                case "CURRENCY": return DataType.Currency;
                case "SFREAL":
                case "DOUBLE":
                case "DFLOAT":
                case "DBL":
                case "NUM":
                case "REAL":
                case "DECIMAL":
                case "SFDECIMAL":
                case "REAL1":
                case "REAL2":
                case "REAL3":
                case "REAL4":
                case "REAL5":
                case "DREAL": return DataType.Real;
                case "SINGLE":
                case "FLOAT":
                case "SINGLEREAL": return DataType.SingleReal;
                case "LONG":
                case "LONGINT":
                case "LONGINTEGER": return DataType.LongInteger;
                case "BOOL":
                case "BOOLEAN": return DataType.Boolean;
                case "TIMESPAN": return DataType.TimeSpan;
            }
            return DataType.Undefined;
        }



        /// <summary>
        /// Verifies whether a column naming source is valid or not.
        /// </summary>        
        /// <param name="name">The given column naming string.</param>
        /// <returns><c>true</c> if the column naming string is valid <c>false</c> otherwise</returns>
        [ApiVersion("2.0")]
        public static bool VerifyDefaultColumnName(string name)
        {
            return VerifyDefaultColumnName(name, "0");
        }

        /// <summary>
        /// Verifies whether a column naming source is valid when using multiple placeholder values.
        /// </summary>        
        /// <param name="name">The given column naming string.</param>
        /// <param name="allowed">The possible allowed values {number} e.g 01 for 0 and 1</param>
        /// <returns><c>true</c> if the column naming string is valid <c>false</c> otherwise</returns>
        [ApiVersion("2.0")]
        public static bool VerifyDefaultColumnName(string name, string allowed)
        {
            Robustness.ValidateArgumentNotNull("name", name);
            Robustness.ValidateArgumentNotNull("allowed", allowed);

            // Rejects any placeholder whose single character is not in allowed, any placeholder of
            // two or more characters, and empty braces. With allowed "01", "{0} - {1}" passes
            // while "{2}" and "{10}" both fail.
            Regex r = new Regex(@"(\{[^" + allowed + @"]\}|\{[^\}]{2,}\}|\{\})");
            if (r.IsMatch(name))
            {
                return false;
            }
            // Placeholders must be well formed. A brace may not be left open at the end, and no
            // closing brace may come before the first opening one. "a}b{" and "x}" both fail here.
            if (name.LastIndexOf("{") > name.LastIndexOf("}") ||
               name.IndexOf("}") < name.IndexOf("{") ||
               (name.IndexOf("{") == -1 && name.IndexOf("}") > -1))
            {
                return false;
            }
            // Counts every opening and closing brace. A string with ordered ends but unequal
            // counts, such as "{0}{", still returns false below.
            int cbracketopen = 0;
            int cbracketclosed = 0;
            int i = name.IndexOf("{");
            while (i > -1)
            {
                cbracketopen++;
                i = name.IndexOf("{", i + 1);
            }
            i = name.IndexOf("}");
            while (i > -1)
            {
                cbracketclosed++;
                i = name.IndexOf("}", i + 1);
            }
            if (cbracketclosed != cbracketopen)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Private methods

        private void OnCultureChanged()
        {
            // The event field is not serialized, so listeners do not survive persistence.
            if (CultureChanged != null)
            {
                CultureChanged(this, EventArgs.Empty);
            }
        }

        [DoNotUseOutsideAssembly]
        internal bool ColumnNameExists(string name)
        {
            // Compares the same trimmed, invariant lower-case form that SetColumnName stores.
            name = name.Trim();
            string temp = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);

            return columnNamesNormalized.ContainsValue(temp);
        }

        [DoNotUseOutsideAssembly]
        internal bool ColumnNameIsPersistent(int i)
        {
            // A persisted index counts only while the persistent name map is non-empty.
            return persistedColumnNames.Contains(i) && columnNamesPersistent != null && columnNamesPersistent.Count > 0;
        }

        [DoNotUseOutsideAssembly]
        internal string PersistentColumnName(int i)
        {
            // Throws KeyNotFoundException when the column has no persistent name.
            return columnNamesPersistent[i];
        }

        [DoNotUseOutsideAssembly]
        internal void UpdateColumnTypesGivenName(string[] names)
        {
            if (names == null)
            {
                return;
            }

            // The map is replaced, not merged, so names from an earlier call disappear. A column
            // with no stored type defaults to String. When a name repeats, the first column keeps
            // it.
            dataTypesGivenName = new Dictionary<string, DataType>();
            for (int column = 0; column < names.Length; column++)
            {
                DataType type = DataType.String;
                if(dataTypes != null && dataTypes.ContainsKey(column))
                {
                    type = dataTypes[column];
                }
                if (!dataTypesGivenName.ContainsKey(names[column]))
                {
                    dataTypesGivenName.Add(names[column], type);
                }
            }
        }

        [DoNotUseOutsideAssembly]
        internal void SetColumnType(int columnIndex, DataType dataType, bool persist)
        {
            // A type that was stored as persistent is never overwritten by a call with persist
            // false. Only another persistent call, or removing the type, can replace it.
            if(!persist && persistedDataTypes.Contains(columnIndex))
            {
                return;
            }    

            if (this.dataTypes == null)
                this.dataTypes = new Dictionary<int, DataType>();

            this.dataTypes[columnIndex] = dataType;
            // Persistent types are appended only once. Setting the same column persistently again
            // keeps a single entry.
            if (persist && !persistedDataTypes.Contains(columnIndex))
                persistedDataTypes.Add(columnIndex);

            // Date and Time columns always receive their type's own formatter. This replaces any
            // formatter already set for that column.
            if (dataType == DataType.Date)
            {
                SetFormatter(columnIndex, DataType.Date.Formatter);
            }
            else if (dataType == DataType.Time)
            {
                SetFormatter(columnIndex, DataType.Time.Formatter);
            }
            // Runs after any formatter change so that a formatter the new type does not accept is
            // dropped.
            ValidateFormatter(columnIndex);
        }

        [DoNotUseOutsideAssembly]
        internal void SetColumnName(int column, string name, bool persist)
        {
            if (String.IsNullOrEmpty(name))
                throw new FormatException("The column name cannot be empty.");
            if (String.IsNullOrEmpty(name.Trim()))
                throw new FormatException("The column name cannot be only spaces.");

            if (columnNames == null)
            {
                columnNames = new Dictionary<int, string>();
            }
            string temp = name.Trim();
            string temp2 = temp.ToLower(System.Globalization.CultureInfo.InvariantCulture);

            if (columnNames.ContainsKey(column))
            {
                // The stored display name keeps its original spacing. Only the normalized and
                // persistent copies are trimmed.
                columnNames[column] = name;
            }
            else
            {
                columnNames.Add(column, name);
            }

            // The lowercased trimmed name goes into one of two maps, depending on whether the
            // column is ignored. ColumnNameExists only searches the included map, so ignored
            // columns cannot collide with other names. This split is decided at the time of the
            // call and is not updated when ignoreColumns changes later.
            if (this.ignoreColumns.Contains(column))
            {
                if (this.columnNamesNormalizedNotIncluded.ContainsKey(column))
                    this.columnNamesNormalizedNotIncluded[column] = temp2;
                else
                    this.columnNamesNormalizedNotIncluded.Add(column, temp2);
            }
            else
            {
                if (this.columnNamesNormalized.ContainsKey(column))
                    this.columnNamesNormalized[column] = temp2;
                else
                    this.columnNamesNormalized.Add(column, temp2);
            }

            if(persist)
            {
                // persistedColumnNames only gains an index the first time that column is
                // persisted. A repeat call only updates the stored text.
                if (this.columnNamesPersistent.ContainsKey(column))
                    this.columnNamesPersistent[column] = temp;
                else
                {
                    persistedColumnNames.Add(column);
                    this.columnNamesPersistent.Add(column, temp);
                }
            }
        }

        /// <summary>
        /// Validates that the formatter is supported by the data type of the column.
        /// If the formatter isn't supported it gets removed.
        /// </summary>
        /// <param name="columnIndex">The column index (zero based)</param>
        internal void ValidateFormatter(int columnIndex)
        {
            DataType columnType;
            if (this.dataTypes == null || !this.dataTypes.TryGetValue(columnIndex, out columnType))
            {
                return;
            }
            IDataFormatter formatter;
            if (this.columnFormatters == null || !this.columnFormatters.TryGetValue(columnIndex, out formatter))
            {
                return;
            }
            // The column's data type decides whether it accepts this formatter. A rejected
            // formatter is removed and not replaced.
            if (!columnType.ValidateFormatter(formatter))
            {
                this.columnFormatters.Remove(columnIndex);
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// The action to perform when empty or null column names are encountered.
        /// </summary>
        [Serializable]
        [ApiVersion("2.0")]
        [PersistenceVersion(2, 0)]
        public enum ColumnNameNullValueReplacementType
        {
            /// <summary> Replace value from left with the null replacement string + the counter. </summary>
            /// <example>
            /// Source:        Replaced: 
            /// ,id           -> Unnamed1,id
            /// example,,id   -> Unnamed1,,id
            /// ,,id          -> Unnamed1,,id
            /// </example>
            [ApiVersion("2.0")]
            FromLeft,
            /// <summary> Don't do any changes. </summary>
            /// <example>
            /// Source:        Replaced: 
            /// ,id providing -> ,id providing
            /// </example>
            [ApiVersion("2.0")]
            None,
            /// <summary> Replace every instance of that value with the null replacement string + the counter. </summary>
            /// <example>
            /// Source:        Replaced: 
            /// example,,id   -> example,Unnamed1,id
            /// ,,id          -> Unnamed1,Unnamed2,id
            /// </example>
            [ApiVersion("2.0")]
            ReplacementString
        }

        #endregion
    }
}
