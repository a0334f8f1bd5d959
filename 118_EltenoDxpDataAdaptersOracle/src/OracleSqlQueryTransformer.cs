/*
 * Copies a query tree after first extracting null comparisons from row values. While copying, it
 * wraps each column whose ExternalDataType attribute is SDO_GEOMETRY (in any case) in
 * SDO_UTIL.TO_WKBGEOMETRY, typed as binary. Transform is the only entry point, and it reads Result
 * after the walk.
 */
namespace Elteno.Dxp.Data.Adapters.Oracle
{
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Access.Query.Visitors;

    internal class OracleSqlQueryTransformer : CopyVisitor
    {
        private OracleSqlQueryTransformer()
        {
        }

        public static SqlQuery Transform(SqlQuery query)
        {
            query = RowValuesTransformation.ExtractNullComparisons<SqlQuery>(query);

            OracleSqlQueryTransformer transformer = new OracleSqlQueryTransformer();
            query.Accept(transformer);

            return (SqlQuery)transformer.Result;
        }

        public override void Visit(SqlColumnName columnName)
        {
            string value;
            // A column without the attribute is copied by the base visitor. A column with some
            // other external type is pushed as the same instance, without that copy.
            if (columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out value))
            {
                if (value.ToUpperInvariant() == "SDO_GEOMETRY")
                {
                    Stack.Push(SqlQueryFactory.CreateFunctionCall("SDO_UTIL.TO_WKBGEOMETRY", new SqlExpression[] { columnName }, DataValueType.Binary));

                    return;
                }
            }
            else
            {
                base.Visit(columnName);
                return;
            }

            Stack.Push(columnName);
        }
    }
}
