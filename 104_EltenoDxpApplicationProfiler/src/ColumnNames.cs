/*
 * Holds the fixed header texts for the profiler's tabular output, grouped into nested static
 * classes by kind of record: shared run fields, files, data columns, data relations, column
 * matches, visualizations and data tables. Each value is a static readonly string rather than a
 * const, so callers read it at runtime and it cannot serve as a switch case label or attribute
 * argument. Texts are plain words separated by spaces, and the same text can appear in more than
 * one group.
 */
namespace Elteno.Dxp.ApplicationProfiler
{
    /// <summary>
    /// No access modifier on a top-level class means internal, so these names are visible only
    /// inside this assembly.
    /// </summary>
    static class ColumnNames
    {
        /// <summary>
        /// Run key, start times and version headers; none of these texts recur in the other groups.
        /// </summary>
        internal static class Shared
        {
            internal static readonly string Key = "Key";
            internal static readonly string StartTime = "Start Time";
            internal static readonly string ProductVersion = "Product Version";
            internal static readonly string AnalysisPath = "Analysis Path";
            internal static readonly string AnalysisStartTime = "Analysis Start Time";
            internal static readonly string AnalysisVersion = "Analysis Version";
        }

        /// <summary>
        /// Per-file outcome headers: load and test each get their own exception and elapsed-time
        /// header, so a failure or duration can be reported for each phase separately.
        /// </summary>
        internal static class Files
        {
            internal static readonly string Resaved = "Resaved";
            internal static readonly string ExceptionDuringLoad = "Exception During Load";
            internal static readonly string ExceptionDuringTest = "Exception During Test";
            internal static readonly string ElapsedLoadTime = "Elapsed Load Time";
            internal static readonly string ElapsedTestTime = "Elapsed Test Time";
            internal static readonly string Actions = "Actions";
        }

        internal static class DataColumns
        {
            internal static readonly string Table = "Table";
            internal static readonly string Name = "Name";
            internal static readonly string Valid = "Valid";
            internal static readonly string ColumnType = "Column Type";
            internal static readonly string DataType = "Data Type";
            internal static readonly string ExternalId = "External Id";
            internal static readonly string ExternalName = "External Name";
            internal static readonly string Expression = "Expression";
            internal static readonly string Formatter = "Formatter";
            internal static readonly string Comparer = "Comparer";
            internal static readonly string HashValue = "Hash Value";
        }

        /// <summary>
        /// Valid and Expression carry the same text as in DataColumns; the enclosing class keeps
        /// the field names apart, while the header text itself stays identical.
        /// </summary>
        internal static class DataRelations
        {
            internal static readonly string Number = "Number";
            internal static readonly string Valid = "Valid";
            internal static readonly string LeftTable = "Left Table";
            internal static readonly string RightTable = "Right Table";
            internal static readonly string Expression = "Expression";
        }

        /// <summary>
        /// Left and right sides each get a table and an expression header, mirroring each other in
        /// pairs.
        /// </summary>
        internal static class ColumnMatches
        {
            internal static readonly string Number = "Number";
            internal static readonly string LeftTable = "Left Table";
            internal static readonly string LeftExpression = "Left Expression";
            internal static readonly string RightTable = "Right Table";
            internal static readonly string RightExpression = "Right Expression";
        }

        /// <summary>
        /// Pages and visualizations each have both a title header and a number header.
        /// </summary>
        internal static class Visualizations
        {
            internal static readonly string PageTitle = "Page Title";
            internal static readonly string PageNumber = "Page Number";
            internal static readonly string VisualizationTitle = "Visualization Title";
            internal static readonly string VisualizationNumber = "Visualization Number";
            internal static readonly string VisualizationType = "Visualization Type";
            internal static readonly string ConfigurationValid = "Configuration Valid";
            internal static readonly string Errors = "Errors";
            internal static readonly string Issues = "Issues";
            internal static readonly string RenderingTime = "Rendering Time";
            internal static readonly string Image = "Image";
        }

        /// <summary>
        /// Besides names and type, most headers here are counts: rows, columns, invalid columns and
        /// primary keys.
        /// </summary>
        internal static class DataTables
        {
            internal static readonly string Name = "Name";
            internal static readonly string Type = "Type";
            internal static readonly string Linked = "Linked";
            internal static readonly string RowCount = "Row Count";
            internal static readonly string ColumnCount = "Column Count";
            internal static readonly string InvalidColumnCount = "Invalid Column Count";
            internal static readonly string PrimaryKeyCount = "Primary Key Count";
            internal static readonly string SourceInformation = "Source Information";
        }
    }
}
