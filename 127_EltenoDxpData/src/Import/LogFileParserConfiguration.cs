using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Used for passing a LogFileParser configuration from the data source configuration dialog to the LogFileDataRowReader.
    /// </summary>
    // Do not make this one public. We can't support change settings for this type yet.
    [DoNotUseOutsideAssembly]
    internal class LogFileParserConfiguration
    {
        /// <summary>
        /// NameFromCamelCase inserts a space before each uppercase letter that follows a
        /// non-uppercase one. For example, "LogLevel" becomes "Log Level" and "threadId" becomes
        /// "thread Id". Runs of capitals stay joined, so "HTTPStatus" is unchanged.
        /// </summary>
        private readonly bool multilineMessage;
        private readonly string log4jPattern;
        private readonly Regex messageRegex;
        private readonly Dictionary<string, string> parseFormats;
        private readonly Dictionary<string, DataType> dataTypes;
        private readonly int multilineColumnIndex;
        private readonly List<string> columnNames; 

        private static string NameFromCamelCase(string name)
        {
            StringBuilder builder = new StringBuilder ();
            var chars = name.ToCharArray();
            // Starting as true keeps a leading capital from getting a space in front of it.
            bool prevWasUpper = true;
            foreach (var c in chars)
            {
                 if(char.IsUpper(c))
                 {
                     if(!prevWasUpper)
                     {
                         builder.Append(' ');
                     }
                     prevWasUpper = true;
                     builder.Append(c);
                 }
                 else
                 {
                     prevWasUpper = false;
                     builder.Append(c);
                 }
            }
            return builder.ToString();
        }
       
        /// <summary>
        /// Initializes a new instance of the LogFileParserConfiguration class.
        /// </summary>
        /// <param name="log4jPattern">The log4j pattern of the log file.</param>
        /// <param name="messageRegex">The regular expression whose groups define the columns.</param>
        /// <param name="multilineMessageColumn">The column that may span several lines, or null or empty if none.</param>
        /// <param name="parseFormats">Key is column name, Value is format string. Eg. yyyy-MM-dd hh:mm:ss</param>
        /// <param name="dataTypes">Key is columnName, Value is the DataType that we want to change to read the column as.</param>
        public LogFileParserConfiguration(string log4jPattern, string messageRegex, string multilineMessageColumn, IEnumerable<Pair<string, string>> parseFormats, IEnumerable<Pair<string, DataType>> dataTypes)
        {
            this.log4jPattern = log4jPattern;
            this.messageRegex = new Regex(messageRegex, RegexOptions.Compiled);
            
            // Index 0 is the whole match, so the loop starts at 1. Unnamed groups are named by
            // their own number and are skipped. Only named groups become columns, in the order
            // GetGroupNames returns them.
            string[] groups = this.messageRegex.GetGroupNames();
            columnNames = new List<string>();
            for (int i = 1; i < groups.Length; i++)
            {
                int groupNumber;
                if(!int.TryParse(groups[i], out groupNumber) || groupNumber != i)
                {
                    columnNames.Add(NameFromCamelCase(groups[i]));
                }
            }
            if(!string.IsNullOrEmpty(multilineMessageColumn))
            {
                multilineMessage = true;
                // The index is looked up among the converted names, so the column must be given
                // with its spaces, e.g. "Log Level". If it is not found, the index is -1 while
                // HasMultiLineColumn stays true.
                multilineColumnIndex = columnNames.IndexOf(multilineMessageColumn);
            }
            this.parseFormats = new Dictionary<string, string>();
            foreach(Pair<string, string> f in parseFormats)
            {
                // Dictionary.Add throws on a duplicate column name, so each name may appear only
                // once in parseFormats and once in dataTypes.
                this.parseFormats.Add(f.First, f.Second);
            }
            this.dataTypes = new Dictionary<string, DataType>();
            foreach (Pair<string, DataType> p in dataTypes)
            {
                this.dataTypes.Add(p.First, p.Second);
            }
        }

        /// <summary>
        /// Gets the value of ColumnNames
        /// </summary>
        public IList<string> ColumnNames
        {
            get
            {
                return columnNames;
            }
        }

        public DataType GetDataType(string columnName)
        {
            DataType dt;
            if(!dataTypes.TryGetValue(columnName, out dt))
            {
                // Columns with no explicit type are read as strings.
                return DataType.String;
            }
            return dt;
        }

        public bool HasMultiLineColumn
        {
            get
            {
                return multilineMessage;
            }
        }

        public int MultiLineColumnIndex
        {
            get { return multilineColumnIndex; }
        }

        public string GetParseFormat(string columnName)
        {
            string format;
            if(!parseFormats.TryGetValue(columnName, out format))
            {
                // An empty string means the column has no parse format.
                return string.Empty;
            }
            return format;
        }

        public string Log4JPattern
        {
            get { return log4jPattern; }
        }

        public Regex MessageRegex
        {
            get { return messageRegex; }
        }
    }
}
