using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Contains methods to get type information about an SQL query.
    /// </summary>
    [DataAccessApi]
    public static class TypeInformation
    {

        /// <summary>
        /// Gets the expected types of the columns of an SQL query.
        /// </summary>
        /// <param name="query"> the query</param>
        /// <returns>Returns the expected data type of each column in the sql query</returns>
        public static IDictionary<string, DataValueType> GetExpectedTypesForColumnsOf(SqlQuery query)
        {
            // A column can add up to two entries: one under its source column name and one under
            // its alias, both with the same type.
            var expectedTypes = new Dictionary<string, DataValueType>();
            foreach (SqlColumnReference columnReference in query.SelectClause.Columns)
            {
                DataValueType expectedType = columnReference.Expression.ExpectedType;

                // Computed expressions without an alias get no entry, since only plain column
                // names provide a key.
                if (columnReference.Expression is SqlColumnName columnName)
                {
                    expectedTypes[columnName.ColumnName] = expectedType;
                }
                // The alias is written after the column name, so if an alias equals another
                // column's name, the later write wins.
                if (string.IsNullOrWhiteSpace(columnReference.Alias) == false)
                {
                    expectedTypes[columnReference.Alias] = expectedType;
                }
            }

            return expectedTypes;
        }

        /// <summary>
        /// Gets the Sbdf table metadata from the given data query
        /// </summary>
        /// <param name="query">the data query to get the Sbdf table metadata from</param>
        /// <param name="types">the types from the data query</param>
        public static StdfTableMetadata GetSbdfTableMetadata(this SqlQuery query, IList<System.Type> types)
        {
            // The types list is filled in step with the metadata columns, so index i in types
            // matches column i.
            var metadataBuilder = new StdfTableMetadataBuilder();
            foreach (SqlColumnReference columnReference in query.SelectClause.Columns)
            {
                DataValueType expectedType = columnReference.Expression.ExpectedType;
                // The source column name is used only when there is no usable alias; otherwise the
                // alias is used even if the expression is a column name.
                string columnName = columnReference.Expression is SqlColumnName columnReferenceName && string.IsNullOrWhiteSpace(columnReference.Alias)
                    ? columnReferenceName.ColumnName
                    : columnReference.Alias;

                // All backends need to produce its marking values as booleans.
                if (string.Equals(columnName, "__marking__", System.StringComparison.OrdinalIgnoreCase))
                {
                    // A "__marking__" column is forced to Bool in any letter case, whatever type
                    // the expression reports.
                    expectedType = DataValueType.Bool;
                }

                var columnMetadata = new StdfColumnMetadata(columnName, DataValueTypeConverter.ToSbdfValueType(expectedType));

                metadataBuilder.AddColumn(columnMetadata);
                // The runtime type is appended to the caller's list, so passing a non-empty list
                // leaves earlier entries ahead of these.
                types.Add(DataValueTypeConverter.ToRuntimeType(expectedType));
            }

            return metadataBuilder.Build();
        }
    }
}
