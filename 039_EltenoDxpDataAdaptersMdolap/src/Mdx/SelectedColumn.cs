using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
    /// <summary>
    /// The selected column.
    /// </summary>
    internal sealed class SelectedColumn
    {
        /// <summary>
        /// Creates a new column with the specified name format and data type.
        /// </summary>
        /// <param name="sqlQueryAlias">The SQL query alias.</param>
        /// <param name="columnName">The column name.</param>
        /// <param name="mdxResultsColumnFormat">The MDX results column format.</param>
        /// <param name="dataType">The data type.</param>
        /// <param name="constantValue">The constant value.</param>
        public SelectedColumn(string sqlQueryAlias, string columnName, MdxResultsColumnFormat mdxResultsColumnFormat, DataValueType dataType, object constantValue)
        {
            // A null, empty or whitespace-only alias falls back to the column name, so
            // SqlQueryAlias is only null or empty when the column name is too.
            SqlQueryAlias = string.IsNullOrWhiteSpace(sqlQueryAlias) ? columnName : sqlQueryAlias;
            ColumnName = columnName;
            // The only property with a public setter; the format can be changed after construction
            // while the other values stay fixed.
            MdxResultsColumnFormat = mdxResultsColumnFormat;
            DataType = dataType;
            ConstantValue = constantValue;
        }

        /// <summary>
        /// Gets the SQL query alias.
        /// </summary>
        /// <value>The SQL query alias.</value>
        public string SqlQueryAlias { get; private set; }

        /// <summary>
        /// Gets the column name.
        /// </summary>
        /// <value>The column name.</value>
        public string ColumnName { get; private set; }

        /// <summary>
        /// Gets or sets the MDX results column format.
        /// </summary>
        /// <value>The MDX results column format.</value>
        public MdxResultsColumnFormat MdxResultsColumnFormat { get; set; }

        /// <summary>
        /// Gets the data type.
        /// </summary>
        /// <value>The data type.</value>
        public DataValueType DataType { get; private set; }

        /// <summary>
        /// Gets the constant value.
        /// </summary>
        /// <value>The constant value.</value>
        public object ConstantValue { get; private set; }
    }
}
