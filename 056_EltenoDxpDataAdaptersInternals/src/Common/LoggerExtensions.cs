/*
 * Builds indented, bracketed text dumps of data-access schema objects and writes them, along with
 * plain messages, to a log4net logger at the Trace level. Each public overload does nothing when
 * its argument is null or IsTraceEnabled is false, so no text is built unless it will be logged.
 * Otherwise it fills a fresh StringBuilder through the private Trace overloads and hands the
 * finished string to Trace(logger, message) as a single log entry. The private overloads nest: a
 * DataSchema writes its tables and relations, and a table writes its columns, hierarchies and
 * constraints. Each level indents its children four spaces further through the two AppendLine
 * helpers. Enabled checks and writes go through an ILoggerWrapper cast, so any logger that reaches
 * them must implement that interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
    /// <summary>
    /// Extension methods for <see cref="ILog"/>.
    /// </summary>
    internal static class LoggerExtensions {
        /// <summary>
        /// Checks if <see cref="Level.Trace"/> is enabled.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <returns><c>true</c> if trace is enabled; otherwise <c>false</c>.</returns>
        public static bool IsTraceEnabled(this ILog logger) {
            // Casts to ILoggerWrapper to reach the underlying log4net logger, because ILog has no
            // Trace-level check of its own; a logger that does not implement ILoggerWrapper throws
            // InvalidCastException here.
            return ((ILoggerWrapper)logger).Logger.IsEnabledFor(Level.Trace);
        }

        /// <summary>
        /// Traces a message. 
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="message">The text message.</param>
        public static void Trace(this ILog logger, [Localizable(false)] string message) {
            // Delegates with a null exception, so the entry carries only the message.
            Trace(logger, message, null);
        }

        /// <summary>
        /// Traces a message with exception information. 
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="message">The text message.</param>
        /// <param name="exception">Exception information.</param>
        public static void Trace(this ILog logger, [Localizable(false)] string message, Exception exception) {
            ((ILoggerWrapper)logger).Logger.Log(null, Level.Trace, message, exception);
        }

        #region Trace Data Structures

        /// <summary>
        /// Formatting happens only after IsTraceEnabled returns true, so a disabled Trace level
        /// skips the formatting call entirely; the attribute lets annotation-aware tooling check
        /// format against args.
        /// </summary>
        [StringFormatMethod("format")]
        public static void TraceFormat(this ILog logger, string format, params object[] args) {
            if (IsTraceEnabled(logger)) {
                string message = Localization.FormatInvariant(format, args);
                Trace(logger, message);
            }
        }

        /// <summary>
        /// Traces the specified <see cref="DataSchema"/> using the specified logger.
        /// Provides information about logical entities, such as tables, columns, constraints, hierarchies, and data types.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="dataSchema">The schema.</param>
        public static void Trace(this ILog logger, DataSchema dataSchema) {
            // A null schema or a disabled level logs nothing; otherwise the whole schema is built
            // into one string, starting at indent 0, and written as one entry.
            if (dataSchema != null && logger.IsTraceEnabled()) {
                var stringBuilder = new System.Text.StringBuilder();
                Trace(dataSchema, stringBuilder);
                Trace(logger, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Traces the specified <see cref="List{DataTableSchema}"/> using the specified logger.
        /// Provides information about logical entities, such as tables, columns, constraints, hierarchies, and data types.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="dataTableSchemas">The data table schemas.</param>
        public static void Trace(this ILog logger, IReadOnlyList<DataTableSchema> dataTableSchemas) {
            if (dataTableSchemas != null && logger.IsTraceEnabled()) {
                var stringBuilder = new System.Text.StringBuilder();
                // Each DataTableSchema block is passed indent 4 so it sits one step inside this
                // list's brackets; an empty list yields only the opening and closing lines.
                stringBuilder.AppendLine("DataTableSchemas [");
                foreach (DataTableSchema dataTableSchema in dataTableSchemas) {
                    Trace(dataTableSchema, stringBuilder, 4);
                }
                stringBuilder.AppendLine("]");

                // The whole list goes out as one log entry rather than one entry per table.
                Trace(logger, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Traces the specified <see cref="DataTableSchema"/> using the specified logger.
        /// Provides information about logical entities, such as tables, columns, constraints, hierarchies, and data types.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="dataTableSchema">The data table schema.</param>
        public static void Trace(this ILog logger, DataTableSchema dataTableSchema) {
            if (dataTableSchema != null && logger.IsTraceEnabled()) {
                var stringBuilder = new System.Text.StringBuilder();
                // Indent 0 puts the table header at the left margin, its fields at 4 spaces and
                // its column blocks at 8.
                Trace(dataTableSchema, stringBuilder, 0);
                Trace(logger, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Traces the specified <see cref="List{TableIdentifier}"/> using the specified logger.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="tableIdentifiers">The table identifiers.</param>
        public static void Trace(this ILog logger, IReadOnlyList<TableIdentifier> tableIdentifiers) {
            // Same layout as the table list: each identifier block is indented 4 inside the
            // brackets.
            if (tableIdentifiers != null && logger.IsTraceEnabled()) {
                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine("TableIdentifiers [");
                foreach (TableIdentifier tableIdentifier in tableIdentifiers) {
                    Trace(tableIdentifier, stringBuilder, 4);
                }
                stringBuilder.AppendLine("]");

                Trace(logger, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Traces the specified <see cref="TableIdentifier"/> using the specified logger.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="tableIdentifier">The table identifier.</param>
        public static void Trace(this ILog logger, TableIdentifier tableIdentifier) {
            if (tableIdentifier != null && logger.IsTraceEnabled()) {
                var stringBuilder = new System.Text.StringBuilder();
                Trace(tableIdentifier, stringBuilder);
                Trace(logger, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Traces the specified <see cref="List{DataRelationSchema}"/> using the specified logger.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="relationSchemas">The data relation schemas.</param>
        public static void Trace(this ILog logger, IReadOnlyList<DataRelationSchema> relationSchemas) {
            if (relationSchemas != null && logger.IsTraceEnabled()) {
                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine("DataRelationSchemas [");
                foreach (DataRelationSchema relationSchema in relationSchemas) {
                    Trace(relationSchema, stringBuilder, 4);
                }
                stringBuilder.AppendLine("]");

                Trace(logger, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Traces the specified <see cref="AdapterSchemaInfo"/> using the specified logger.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="adapterSchemaInfo">The adapter schema info.</param>
        public static void Trace(this ILog logger, AdapterSchemaInfo adapterSchemaInfo) {
            if (adapterSchemaInfo != null && logger.IsTraceEnabled()) {
                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine("AdapterSchemaInfo [");
                // The text from WriteToString is appended as is, without the indentation the other
                // dumps use, and the closing bracket gets no trailing newline.
                stringBuilder.Append(adapterSchemaInfo.WriteToString());
                stringBuilder.AppendLine();
                stringBuilder.Append(']');

                Trace(logger, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Traces the specified <see cref="System.Data.DataTable"/> using the specified logger.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="dataTable">The data table.</param>
        public static void Trace(this ILog logger, System.Data.DataTable dataTable) {
            // Uses the table's own name as the title; when dataTable is null the title is null
            // too, and the overload below then logs nothing.
            Trace(logger, dataTable, dataTable != null ? dataTable.TableName : null);
        }

        /// <summary>
        /// Traces the specified <see cref="System.Data.DataTable" /> using the specified logger.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="dataTable">The data table.</param>
        /// <param name="title">The title</param>
        public static void Trace(this ILog logger, System.Data.DataTable dataTable, string title) {
            if (dataTable != null && logger.IsTraceEnabled()) {
                // The table content is formatted by DebugData.FormatDataTable only when it will
                // actually be logged.
                string message = DebugData.FormatDataTable(dataTable, title);
                Trace(logger, message);
            }
        }

        private static void Trace(TableIdentifier tableIdentifier, System.Text.StringBuilder stringBuilder, int indentLevel = 0) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);

            stringBuilder.AppendLine(indent, "TableIdentifier [");

            stringBuilder.AppendLine(nextIndent, "Name", tableIdentifier.Name);
            stringBuilder.AppendLine(nextIndent, "Display name", tableIdentifier.DisplayName);
            stringBuilder.AppendLine(nextIndent, "Display group", tableIdentifier.DisplayGroup);

            TraceAttributes(tableIdentifier.Attributes, stringBuilder, indentLevel + 4);

            stringBuilder.AppendLine(indent, "]");
        }

        /// <summary>
        /// Tables and relations are passed a fixed indent of 8 rather than indentLevel + 8; this
        /// lines them up under the DataTables and DataRelations headers for indentLevel 0, the
        /// value the public DataSchema overload uses.
        /// </summary>
        private static void Trace(DataSchema dataSchema, System.Text.StringBuilder stringBuilder, int indentLevel = 0) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);

            stringBuilder.AppendLine(indent, "DataSchema [");

            stringBuilder.AppendLine(nextIndent, "DataTables [");
            foreach (DataTableSchema dataTableSchema in dataSchema.Tables) {
                Trace(dataTableSchema, stringBuilder, 8);
            }
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(nextIndent, "DataRelations [");
            foreach (DataRelationSchema dataRelationSchema in dataSchema.Relations) {
                Trace(dataRelationSchema, stringBuilder, 8);
            }
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(indent, "]");
        }

        /// <summary>
        /// Writes name, display name, group and attributes, then three child blocks in a fixed
        /// order: columns, hierarchies, constraints. Each block keeps its header and closing
        /// bracket even when its collection is empty, so an empty table still shows all three.
        /// Children get indentLevel + 8, one step inside their block header at indentLevel + 4.
        /// </summary>
        private static void Trace(DataTableSchema dataTableSchema, System.Text.StringBuilder stringBuilder, int indentLevel) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);

            stringBuilder.AppendLine(indent, "DataTableSchema [");

            stringBuilder.AppendLine(nextIndent, "Name", dataTableSchema.Name);
            stringBuilder.AppendLine(nextIndent, "Display name", dataTableSchema.DisplayName);
            stringBuilder.AppendLine(nextIndent, "Group", dataTableSchema.Group);

            TraceAttributes(dataTableSchema.Attributes, stringBuilder, indentLevel + 4);

            stringBuilder.AppendLine(nextIndent, "DataColumns [");
            foreach (DataColumnSchema dataColumnSchema in dataTableSchema.Columns) {
                Trace(dataColumnSchema, stringBuilder, indentLevel + 8);
            }
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(nextIndent, "DataHierarchies [");
            foreach (DataHierarchySchema dataHierarchySchema in dataTableSchema.Hierarchies) {
                Trace(dataHierarchySchema, stringBuilder, indentLevel + 8);
            }
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(nextIndent, "DataTableConstraints [");
            foreach (DataTableConstraintSchema constraintSchema in dataTableSchema.Constraints) {
                Trace(constraintSchema, stringBuilder, indentLevel + 8);
            }
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(indent, "]");
        }

        private static void Trace(DataColumnSchema dataColumnSchema, System.Text.StringBuilder stringBuilder, int indentLevel) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);

            stringBuilder.AppendLine(indent, "DataColumnSchema [");

            stringBuilder.AppendLine(nextIndent, "Name", dataColumnSchema.Name);
            stringBuilder.AppendLine(nextIndent, "Display name", dataColumnSchema.DisplayName);
            stringBuilder.AppendLine(nextIndent, "Caption", dataColumnSchema.Caption);
            // Only the value type's TypeName is written, not the whole type object.
            stringBuilder.AppendLine(nextIndent, "ValueType", dataColumnSchema.ValueType.TypeName);

            TraceAttributes(dataColumnSchema.Attributes, stringBuilder, indentLevel + 4);

            stringBuilder.AppendLine(indent, "]");
        }

        private static void Trace(DataTableConstraintSchema dataTableConstraintSchema, System.Text.StringBuilder stringBuilder, int indentLevel) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);
            string nextNextIndent = new string(' ', indentLevel + 8);

            stringBuilder.AppendLine(indent, "DataTableConstraintSchema [");

            stringBuilder.AppendLine(nextIndent, "Name", dataTableConstraintSchema.Name);
            stringBuilder.AppendLine(nextIndent, "ConstraintType", dataTableConstraintSchema.ConstraintType.ToString());

            stringBuilder.AppendLine(nextIndent, "Columns [");
            foreach (var column in dataTableConstraintSchema.Columns) {
                // Each constraint column becomes its own Name line at indentLevel + 8, and only
                // the column's name is recorded.
                stringBuilder.AppendLine(nextNextIndent, "Name", column.Name);
            }
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(indent, "]");
        }

        private static void Trace(DataHierarchySchema dataHierarchySchema, System.Text.StringBuilder stringBuilder, int indentLevel) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);
            string nextNextIndent = new string(' ', indentLevel + 8);

            stringBuilder.AppendLine(indent, "DataHierarchySchema [");

            stringBuilder.AppendLine(nextIndent, "Name", dataHierarchySchema.Name);
            stringBuilder.AppendLine(nextIndent, "DisplayName", dataHierarchySchema.DisplayName);
            stringBuilder.AppendLine(nextIndent, "UniqueDisplayName", dataHierarchySchema.UniqueDisplayName);

            TraceAttributes(dataHierarchySchema.Attributes, stringBuilder, indentLevel + 4);

            stringBuilder.AppendLine(nextIndent, "Columns [");
            foreach (DataColumnSchema column in dataHierarchySchema.Columns) {
                // The lookup searches this same Columns collection by ordinal name, so it resolves
                // to the first column carrying this name. The level is that column's LevelNumber
                // attribute value; with no such attribute, FirstOrDefault gives a default pair
                // whose Value is null, which string.Format writes as empty. A column Year with
                // LevelNumber 0 prints Name = 'Year', Level = '0', and one without the attribute
                // prints Level = ''.
                DataColumnSchema level = dataHierarchySchema.Columns.FirstOrDefault(x => column.Name.Equals(x.Name, StringComparison.Ordinal));
                string info = level != null
                    ? string.Format(CultureInfo.InvariantCulture, "Name = '{0}', Level = '{1}'", level.Name, level.Attributes.FirstOrDefault(key => "LevelNumber".Equals(key.Key, StringComparison.Ordinal)).Value)
                    : string.Format(CultureInfo.InvariantCulture, "Name = '{0}', Level = 'Unknown'", column.Name);
                // Uses the two-argument AppendLine, so info follows the indent directly without a
                // key = '...' wrapper.
                stringBuilder.AppendLine(nextNextIndent, info);
            }
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(indent, "]");
        }

        private static void Trace(DataRelationSchema dataRelationSchema, System.Text.StringBuilder stringBuilder, int indentLevel) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);
            string nextNextIndent = new string(' ', indentLevel + 8);

            stringBuilder.AppendLine(indent, "DataRelationSchema [");

            stringBuilder.AppendLine(nextIndent, "Name", dataRelationSchema.Name);
            stringBuilder.AppendLine(nextIndent, "Join type", dataRelationSchema.JoinType.ToString());

            TraceAttributes(dataRelationSchema.Attributes, stringBuilder, indentLevel + 4);

            // LeftTable is labelled as the primary key table and RightTable as the foreign key
            // table.
            stringBuilder.AppendLine(nextIndent, "Primary key table", dataRelationSchema.LeftTable.Name);
            stringBuilder.AppendLine(nextIndent, "Foreign key table", dataRelationSchema.RightTable.Name);
            stringBuilder.AppendLine(nextIndent, "Column pairs [");
            // All pairs go on one line: the left names (Item1) in pair order, an arrow, then the
            // right names (Item2) in the same order, so positions correspond. For pairs (Id,
            // OrderId) and (Region, RegionCode) between Orders and OrderLines this gives
            // Orders(Id, Region) <- OrderLines(OrderId, RegionCode).
            var s = string.Format(CultureInfo.InvariantCulture, "{0}({1}) <- {2}({3})",
                dataRelationSchema.LeftTable.Name, string.Join(", ", dataRelationSchema.ColumnPairs.Select(c => c.Item1.Name)),
                dataRelationSchema.RightTable.Name, string.Join(", ", dataRelationSchema.ColumnPairs.Select(c => c.Item2.Name)));
            stringBuilder.AppendLine(nextNextIndent, s);
            stringBuilder.AppendLine(nextIndent, "]");

            stringBuilder.AppendLine(indent, "]");
        }

        /// <summary>
        /// Attributes are copied to a list once, so the Any check and the formatting do not
        /// enumerate the source twice. All pairs go on a single line at indentLevel + 4, and with
        /// no attributes only the header and closing bracket are written.
        /// </summary>
        private static void TraceAttributes(IEnumerable<KeyValuePair<string, string>> attributes, System.Text.StringBuilder stringBuilder, int indentLevel) {
            string indent = new string(' ', indentLevel);
            string nextIndent = new string(' ', indentLevel + 4);

            stringBuilder.AppendLine(indent, "Attributes [");
            var list = attributes.ToList();
            if (list.Any()) {
                stringBuilder.AppendLine(nextIndent, FormatAttributes(list));
            }
            stringBuilder.AppendLine(indent, "]");
        }

        private static string FormatAttributes(IEnumerable<KeyValuePair<string, string>> attributes) {
            // Joins the pairs in enumeration order with a comma and space, for example Format =
            // 'N2', Visible = 'true'.
            return string.Join(", ", attributes.Select(kv => string.Format(CultureInfo.InvariantCulture, "{0} = '{1}'", kv.Key, kv.Value)));
        }

        /// <summary>
        /// Writes the indent, then the value, then a newline; no StringBuilder instance method
        /// takes two strings, so calls with an indent and a value bind here.
        /// </summary>
        private static void AppendLine(
            this System.Text.StringBuilder stringBuilder, 
            string indent, 
            string value) {
            stringBuilder.AppendFormatInvariant("{0}{1}", indent, value).AppendLine();
        }

        /// <summary>
        /// Writes the indent, the key, an equals sign and the value in single quotes; an indent of
        /// four spaces with Name and Orders gives four spaces then Name = 'Orders'.
        /// </summary>
        private static void AppendLine(
            this System.Text.StringBuilder stringBuilder, 
            string indent, 
            string key, 
            string value) {
            stringBuilder.AppendFormatInvariant("{0}{1} = '{2}'", indent, key, value).AppendLine();
        }
        #endregion
    }
}
