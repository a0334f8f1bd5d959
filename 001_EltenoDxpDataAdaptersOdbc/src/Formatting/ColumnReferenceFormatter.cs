/*
 * Writes a column reference into a StringBuilder, either as table name, separator and column name
 * or as the bare column name, with each name passed through the shared IdentifierFormatter. Create
 * picks the form once from the driver's schema usage flags, and callers then call Format for each
 * column.
 */
using System.Text;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
    internal abstract class ColumnReferenceFormatter
    {
        private readonly IdentifierFormatter identifierFormatter;

        internal static ColumnReferenceFormatter Create(IdentifierFormatter identifierFormatter,
            SqlSchemaUsage schemaUsage, string separator)
        {
            // Only the DmlStatements flag is tested; without it the separator is not kept and the
            // table name is never written.
            if (schemaUsage.HasFlag(SqlSchemaUsage.DmlStatements))
            {
                return new SchemaColumnImpl(identifierFormatter, separator);
            }
            return new ColumnImpl(identifierFormatter);
        }

        protected ColumnReferenceFormatter(IdentifierFormatter identifierFormatter)
        {
            this.identifierFormatter = identifierFormatter;
        }
        internal abstract void Format(StringBuilder builder, string tableName, string columnName);

        private class SchemaColumnImpl : ColumnReferenceFormatter
        {
            private readonly string catalogSeparator;

            public SchemaColumnImpl(IdentifierFormatter identifierFormatter, string catalogSeparator) : base(identifierFormatter)
            {
                this.catalogSeparator = catalogSeparator;
            }

            internal override void Format(StringBuilder builder, string tableName, string columnName)
            {
                // For table t, column c and separator "." this gives the formatted t, then ".",
                // then the formatted c; the separator itself is appended without formatting.
                identifierFormatter.Format(builder, tableName);
                builder.Append(catalogSeparator);
                identifierFormatter.Format(builder, columnName);
            }
        }

        private class ColumnImpl : ColumnReferenceFormatter
        {
            public ColumnImpl(IdentifierFormatter identifierFormatter) : base(identifierFormatter)
            {
            }

            internal override void Format(StringBuilder builder, string tableName, string columnName)
            {
                identifierFormatter.Format(builder, columnName);
            }
        }
    }
}
