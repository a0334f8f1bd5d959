using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Reads DXP log output, one row a log entry. Each named group of the message regular
    /// expression becomes a string column; lines that do not start a new entry are appended to
    /// the Message column of the entry before them.
    /// </summary>
    internal sealed class LogFileDataRowReader : DataRowReader
    {
        /// <summary>
        /// Matches one line of the support diagnostics log layout
        /// "%date %utcdate %identity [%thread] %-5level %logger [%ndc] - %message".
        /// </summary>
        private const string DefaultMessageRegex =
            @"^(?<Date>\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2},\d{3}\S*) (?<UtcDate>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2},\d{3}) (?<Identity>.*?) \[(?<Thread>[^\]]*)\] (?<Level>\S+)\s+(?<Logger>\S+) \[(?<Ndc>[^\]]*)\] - (?<Message>.*)$";

        private const string MultilineColumn = "Message";

        private static readonly Regex DefaultRegex = new Regex(DefaultMessageRegex, RegexOptions.Compiled);

        private readonly Stream stream;
        private readonly LogFileParserConfiguration configuration;
        private readonly List<DataRowReaderColumn> columns = new List<DataRowReaderColumn>();
        private readonly List<MutableValueCursor<string>> cursors = new List<MutableValueCursor<string>>();
        private StreamReader reader;
        private Match pendingMatch;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFileDataRowReader"/> class.
        /// </summary>
        /// <param name="stream">The log text; the reader owns and disposes it.</param>
        /// <param name="messageRegex">The regular expression whose named groups define the columns, or empty for the DXP support log layout.</param>
        /// <param name="dataOrigin">The origin given to every column.</param>
        public LogFileDataRowReader(Stream stream, string messageRegex, DataOrigin dataOrigin)
        {
            this.stream = stream;
            this.configuration = new LogFileParserConfiguration(
                string.Empty,
                string.IsNullOrEmpty(messageRegex) ? DefaultMessageRegex : messageRegex,
                MultilineColumn,
                Array.Empty<Pair<string, string>>(),
                Array.Empty<Pair<string, DataType>>());

            foreach (string name in this.configuration.ColumnNames)
            {
                DataType dataType = this.configuration.GetDataType(name);
                var cursor = new MutableValueCursor<string>(dataType);
                this.cursors.Add(cursor);
                this.columns.Add(new DataRowReaderColumn(name, dataType, new DataColumnProperties(), cursor, ColumnOrigin.SourceColumn(name, null, dataOrigin)));
            }

            this.reader = new StreamReader(stream, Encoding.UTF8, true);
        }

        /// <summary>
        /// Matches a line against the DXP support log layout; one match means the line starts a
        /// log entry.
        /// </summary>
        public static MatchCollection Match(string line)
        {
            return DefaultRegex.Matches(line ?? string.Empty);
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return this.columns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        protected override bool MoveNextCore()
        {
            Match entry = this.pendingMatch;
            this.pendingMatch = null;

            // Lines before the first entry belong to no entry and are skipped.
            string line;
            while (entry == null && (line = this.reader.ReadLine()) != null)
            {
                Match m = this.configuration.MessageRegex.Match(line);
                if (m.Success)
                {
                    entry = m;
                }
            }

            if (entry == null)
            {
                return false;
            }

            var values = new List<string>();
            foreach (string groupName in this.configuration.MessageRegex.GetGroupNames())
            {
                int groupNumber;
                if (!int.TryParse(groupName, out groupNumber))
                {
                    values.Add(entry.Groups[groupName].Value);
                }
            }

            // Following lines that start no new entry continue the multi-line column.
            StringBuilder continuation = null;
            while ((line = this.reader.ReadLine()) != null)
            {
                Match m = this.configuration.MessageRegex.Match(line);
                if (m.Success)
                {
                    this.pendingMatch = m;
                    break;
                }

                if (continuation == null)
                {
                    continuation = new StringBuilder();
                }

                continuation.Append(Environment.NewLine).Append(line);
            }

            int multilineIndex = this.configuration.MultiLineColumnIndex;
            if (continuation != null && multilineIndex >= 0 && multilineIndex < values.Count)
            {
                values[multilineIndex] += continuation.ToString();
            }

            for (int i = 0; i < this.cursors.Count; i++)
            {
                this.cursors[i].MutableDataValue.ValidValue = i < values.Count ? values[i] : string.Empty;
            }

            return true;
        }

        protected override void ResetCore()
        {
            // Starts over from the beginning of the stream, which must be seekable.
            this.stream.Seek(0, SeekOrigin.Begin);
            this.reader = new StreamReader(this.stream, Encoding.UTF8, true);
            this.pendingMatch = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.reader.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
