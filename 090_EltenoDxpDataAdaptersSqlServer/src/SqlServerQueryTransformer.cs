/*
 * Copies a query tree and replaces every column whose ExternalDataType is GEOGRAPHY or GEOMETRY
 * with a Binary-typed STAsBinary call on that column. The SQL Server formatter's STASBINARY case
 * writes this call as col.STAsBinary(). All other nodes are copied by the base visitor.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.SqlServer {
    internal class SqlServerQueryTransformer : CopyVisitor {
        private SqlServerQueryTransformer() {
        }

        /// <summary>
        /// The visitor is single-use: its Result holds the rebuilt root, which is cast back to
        /// SqlQuery.
        /// </summary>
        public static SqlQuery Transform(SqlQuery query) {
            var visitor = new SqlServerQueryTransformer();
            query.Accept(visitor);
            return (SqlQuery)visitor.Result;
        }


        public override void Visit(SqlColumnName columnName) {
            string dataType;
            if (columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out dataType) == false) {
                base.Visit(columnName);
                return;
            }

            // Columns with any other external type are pushed as the original node rather than
            // being copied by the base.
            switch (dataType.ToUpperInvariant()) {
                case "GEOGRAPHY":
                case "GEOMETRY": {
                        var function = SqlQueryFactory.CreateFunctionCall("STAsBinary", new[] { columnName }, DataValueType.Binary);
                        Stack.Push(function);
                        break;
                    }
                default:
                    this.Stack.Push(columnName);
                    break;
            }
        }
    }
}
