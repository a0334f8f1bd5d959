/*
 * Samples up to 100 values of a string column and infers how to split them into several columns: a
 * delimiter, a column count and how many wrapping characters to trim from each end. The
 * constructor runs all detection eagerly. A first pass over the sample scores every delimiter
 * candidate and measures bracket-like wrapping. A second pass over the same rows narrows the trim
 * where the wrapping characters also appear inside the split parts. The results are exposed as
 * read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    class SplitHeuristics
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SplitHeuristics));

        /// <summary>
        /// Order matters: the first candidate that produces more than one part wins, so "; " is
        /// preferred over ";" and a plain space is tried last.
        /// </summary>
        private static readonly string[] delimCandidates = new[] { "; ", ";", ", ", ",", " | ", "|", "/", "\\", ":", "-", "@", ". ", ".", "#", "&", " " };
        /// <summary>
        /// Each entry is an opening character followed by its matching closing character.
        /// </summary>
        private static readonly string[] trimCandidates = new[] { "()", "[]", "{}", "<>", "\"\"", "''" };

        private readonly int ltrim;
        private readonly int rtrim;
        private readonly string separator = string.Empty;
        private readonly int numColumns = 1;

        public SplitHeuristics(DataColumn column)
        {
            // Trimming is only measured when the table can evaluate substrings.
            bool checkTrimming = column.Context.GetAncestor<DataTable>().Capabilites.SupportsSubstring;

            // The row cursor is disposed before the collection, which may hold the external view
            // handle the cursor reads from.
            using (var toDispose = new DisposableCollection())
            using (var rowCursor = GetSampleColumnValues(column, toDispose))
            {
                // The external query failed, so the defaults stand: no separator, one column and
                // no trim.
                if (rowCursor == null)
                    return;

                var cursor = (IDataRowCompatibleCursor<string>)rowCursor.Cursors[0];

                var enumerable = GetRowCursorEnumerable(rowCursor, cursor);

                var candFirstTrim = GetDelimiterAndFirstPassTrim(enumerable, checkTrimming);
                var candidate = candFirstTrim.Item1;
                int trim = candFirstTrim.Item2;

                if (candidate != null)
                {
                    separator = candidate.Delim;
                    // MaxCount is the largest part count seen in any single sample value, capped
                    // here at 100 columns.
                    numColumns = Math.Min(100, candidate.MaxCount);
                    // The trim stays int.MaxValue when trimming was not checked or no valid value
                    // was sampled; in that case both trims stay 0.
                    if (trim < int.MaxValue)
                    {
                        if (trim > 0)
                        {
                            // The enumerable reads the same cursor, so it must be rewound before
                            // the second pass can see the rows again.
                            rowCursor.Reset();
                            // LeftTrim and RightTrim always receive the same value.
                            trim = GetSecondPassTrim(enumerable, separator, trim);
                        }
                        ltrim = trim;
                        rtrim = trim;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a detected separator char for splitting into multiple columns, if any.
        /// </summary>
        public string Separator { get { return separator; } }

        /// <summary>
        /// The number of columns to split the data into.
        /// </summary>
        public int NumberOfColumns { get { return numColumns; } }

        /// <summary>
        /// The number of characters to trim from the left de latest.
        /// </summary>
        public int LeftTrim
        {
            get { return ltrim; }
        }

        /// <summary>
        /// The number of characters to trim from the right de latest.
        /// </summary>
        public int RightTrim
        {
            get { return rtrim; }
        }

        private static Tuple<Candidate, int> GetDelimiterAndFirstPassTrim(IEnumerable<string> values, bool checkTrimming)
        {
            var candidates = delimCandidates.Select(d => new Candidate(d)).ToList();
            int prefixLength = int.MaxValue;
            foreach (var value in values)
            {
                foreach (var candidate in candidates)
                {
                    // Trailing empty parts are dropped before counting, so "a;b;" split on ";"
                    // counts as 2.
                    int trimmedNCols = value.Split(new[] { candidate.Delim }, StringSplitOptions.None).AsEnumerable()
                        .Reverse().SkipWhile(s => s.Length == 0).Count();
                    candidate.Accumulate(trimmedNCols);
                }

                if (checkTrimming)
                {
                    int length = 0;
                    // Counts the matching open/close pairs from the outside inward and stops at
                    // the first mismatch, for example 2 for "[(x)]"; the result is the minimum
                    // over all values.
                    for (int i = 0; i < value.Length / 2; ++i)
                    {
                        if (!trimCandidates.Any(t => value[i] == t[0] && value[value.Length - i - 1] == t[1]))
                            break;
                        ++length;
                    }
                    prefixLength = Math.Min(prefixLength, length);
                }
            }

            // Returns null as the candidate when no delimiter split any value into more than one
            // part.
            return Tuple.Create(candidates.FirstOrDefault(c=>c.MaxCount > 1), prefixLength);
        }

        /// <summary>
        /// Lowers the trim for each wrapping level whose characters also begin or end a split part,
        /// since trimming them could cut real content.
        /// </summary>
        private static int GetSecondPassTrim(IEnumerable<string> values, string delimiter, int initialTrim)
        {
            int prefixLength = initialTrim;
            foreach (var value in values)
            {
                // Safe on length because the first pass capped each value's trim at half its
                // length.
                var trimmed = value.Substring(initialTrim, value.Length - 2 * initialTrim).
                    Split(new[] { delimiter }, StringSplitOptions.None).AsEnumerable().Reverse().SkipWhile(s => s.Length == 0).
                    ToList();

                int length = initialTrim;
                for (int i = initialTrim; i > 0; --i)
                {
                    // Example: "[a, b]" with ", " and trim 1 leaves parts "a" and "b"; none ends
                    // with "]" or starts with "[", so the trim stays 1.
                    if (trimmed.Any(v => v.EndsWith(value.Substring(value.Length - i, 1), StringComparison.Ordinal) || v.StartsWith(value.Substring(i - 1, 1), StringComparison.Ordinal)))
                    {
                        --length;
                    }
                }
                prefixLength = Math.Min(prefixLength, length);

                // No smaller trim is possible, so the remaining values are skipped.
                if (prefixLength == 0)
                    break;
            }

            return prefixLength;
        }

        /// <summary>
        /// Lazily yields only valid values, so nulls are skipped, and it advances the shared cursor
        /// as it goes.
        /// </summary>
        private static IEnumerable<T> GetRowCursorEnumerable<T>(DataRowCursor2 rowCursor, IDataRowCompatibleCursor<T> cursor)
        {
            while (rowCursor.MoveNext())
            {
                if (cursor.IsCurrentValueValid)
                    yield return cursor.CurrentValue;
            }
        }

        private static DataRowCursor2 GetSampleColumnValues(DataColumn column, DisposableCollection toDispose)
        {
            var table = column.Context.GetAncestor<DataTable>();

            if (table.IsExternal)
            {
                var dataManager = table.Context.GetAncestor<DataManager>();

                var createView = new StringBuilder();
                // Pushes a view of the first 100 rows down to the external source instead of
                // reading the table locally.
                createView.Append("CREATE VIEW temp AS SELECT NOTAGGREGATED TOP(100) ");
                createView.AppendIdentifier(column.QualifiedName).AppendAlias(column.Name);
                createView.Append(" FROM ").AppendIdentifier(table.Name);

                var expression = CreateViewExpressionParsed.Create(createView.ToString());
                var tcc = new QualifiedTypeCheckContext(table, null);
                var checkedExpression = expression.CreateTypecheckedExpression(tcc, table.Name);

                var viewHandle = ExternalQueryExecutionUtilities.ExecuteQuery(dataManager, checkedExpression, new Dictionary<string, string>(), null);
                // Registered before the error check so the handle is disposed by the caller even
                // when the query fails.
                toDispose.Add(viewHandle);
                if (viewHandle.Error != null)
                {
                    if (log.IsDebugEnabled)
                        log.DebugFormat("Failed to execute external query: {0}", viewHandle.Error.GetDetailedError());
 
                    return null;
                }
                var builder = new DataRowCursorBuilder(viewHandle.ViewResult, new ResultProperties(), tcc.PropertyRegistry, tcc.GlobalMethodRegistry, tcc.Session);
                builder.Create<string>(viewHandle.ViewResult.CreateColumns(tcc.Session, tcc.GlobalMethodRegistry)[0]);
                return builder.Build();
            }
            else
            {
                var cursorBuilder = new DataRowCursorBuilder(table);
                cursorBuilder.Create<string>(column);
                // Limits local sampling to rows 0 through 99, matching the external TOP(100).
                cursorBuilder.WhereWindow(0, 100);
                return cursorBuilder.Build();
            }
        }

        private class Candidate
        {
            public Candidate(string delim)
            {
                Delim = delim;
            }
            public string Delim { get; private set; }
            public int MaxCount { get; private set; }
            public int TotalCount { get; private set; }
            /// <summary>
            /// Keeps the largest part count across values along with a running total.
            /// </summary>
            public void Accumulate(int newCount)
            {
                MaxCount = Math.Max(MaxCount, newCount);
                TotalCount += newCount;
            }
        }
    }
}
