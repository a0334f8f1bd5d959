/*
 * Writes an indented, time-stamped trace of nested actions. Constructing a TraceContext logs one
 * line to the console and to a shared buffer, then deepens the indentation by one level; Dispose
 * lowers it again, so wrapping work in using blocks nests the log lines. TraceString returns
 * everything recorded so far. Buffer and depth are static, so every instance shares them.
 */
using System;
using System.Text;

namespace Elteno.Dxp.ApplicationProfiler
{
    internal class TraceContext : IDisposable
    {
        /// <summary>
        /// Nothing in this class clears it, so it accumulates every line for the life of the
        /// process.
        /// </summary>
        private static readonly StringBuilder _traceBuilder = new StringBuilder();
        /// <summary>
        /// Raised by each constructor and lowered by each Dispose, so it equals the number of
        /// contexts not yet disposed.
        /// </summary>
        private static int _spaceIndentation = 0;

        /// <summary>
        /// Ready-made labels for the key or action argument of the constructors.
        /// </summary>
        public const string ContextPageTitle = "Page";
        public const string ContextVisualizationTitle = "Visualization";
        public const string ContextDataTable = "Data table";
        public const string ContextActionDetails = "Name";
        public const string ContextFilteringScheme = "Filtering scheme";
        public const string ContextFilter = "Filter";
        public const string ActionOpenFile = "Open file";
        public const string ActionSaveFile = "Save file";
        public const string ActionWritingOutput = "Writing to output";
        public const string ActionExecuteScript = "Execute script";
        public const string ActionCreateVisualization = "Create visualization";
        public const string ActionApplyingBookmarks = "Applying Bookmarks";
        public const string ActionPickAndHighlight = "Pick and highlight";
        public const string ActionMark = "Mark";
        public const string ActionHighlight = "Highlight";
        public const string ActionRemoveColumn = "Remove column";
        public const string ActionRenameColumn = "Rename column";
        public const string ActionRemoveRecords = "Remove records";
        public const string ActionRemoveTable = "Remove table";
        public const string ActionRenameTable = "Rename table";

        /// <summary>
        /// Example: at depth 2 with key "Page" and value "Summary" at 14:03:07, the line is
        /// "14:03:07: " plus four spaces plus "Page: Summary".
        /// </summary>
        public TraceContext(string key, string value)
        {
            string space = string.Empty;
            for (int i = 0; i < _spaceIndentation; i++)
            {
                space += "  ";
            }

            // Colons must be escaped in a TimeSpan custom format; TimeOfDay is under one day, so
            // hh stays within 00 to 23.
            var traceMessage = DateTime.Now.TimeOfDay.ToString(@"hh\:mm\:ss") + ": " + space + key + ": " + value;
            _traceBuilder.AppendLine(traceMessage);
            System.Console.WriteLine(traceMessage);
            // Incremented after writing, so this line sits at the parent's depth and lines logged
            // inside it sit one level deeper.
            _spaceIndentation++;
        }

        /// <summary>
        /// Same as the key/value overload, but the line ends with the action text alone.
        /// </summary>
        public TraceContext(string action)
        {
            string space = string.Empty;
            for (int i = 0; i < _spaceIndentation; i++)
            {
                space += "  ";
            }

            var traceMessage = DateTime.Now.TimeOfDay.ToString(@"hh\:mm\:ss") + ": " + space + action;
            _traceBuilder.AppendLine(traceMessage);
            System.Console.WriteLine(traceMessage);
            _spaceIndentation++;
        }

        public static string TraceString
        {
            // Returns a string copy of the buffer at the moment it is read.
            get { return _traceBuilder.ToString(); }
        }

        /// <summary>
        /// Only restores the depth; it writes no closing line.
        /// </summary>
        public void Dispose()
        {
            _spaceIndentation--;
        }
    }
}
