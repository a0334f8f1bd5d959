/*
 * Rewrites a query tree into a copy that Netezza accepts, and currently changes only MIN and MAX
 * over boolean values. Such an aggregate becomes MIN or MAX of a CASE that maps true to 1 and
 * otherwise 0, and the result is compared with 1 so the expression stays boolean. A walker decides
 * whether the argument already contains a relational comparison that can serve as the CASE
 * condition. Every other node is copied by the base CopyVisitor, and Transform returns the rebuilt
 * root.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Netezza {
    /// <summary>
    /// Implementation of a visitor for the Netezza SQL dialect query tree.
    /// </summary>
    internal sealed class NetezzaQueryTransformer : CopyVisitor {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetezzaQueryTransformer"/> class.
        /// </summary>
        private NetezzaQueryTransformer() {
        }
        /// <summary>
        /// Transforms the specified query to a netezza supported format
        /// </summary>
        /// <param name="query">The SQL query to be transformed.</param>
        /// <returns>The transformed SQL query.</returns>
        public static SqlQuery Transform(SqlQuery query) {
            NetezzaQueryTransformer transformer = new NetezzaQueryTransformer();
            query.Accept(transformer);
            // Result is the root that the copy visitor rebuilt; the cast yields null if that root
            // is not an SqlQuery.
            return transformer.Result as SqlQuery;
        }

        public override void Visit(SqlSetFunctionCall setFunctionCall) {
            if (setFunctionCall.Parameter is null) {
                base.Visit(setFunctionCall);
                return;
            }
            // Only set functions whose parameter is expected to be boolean are rewritten;
            // COUNT(*)-style calls with no parameter were already sent to the base above.
            if (DataValueType.Bool.Equals(setFunctionCall.Parameter.ExpectedType)) {
                var functionName = setFunctionCall.Name.ToUpperInvariant();


                if (functionName == "MIN" || functionName == "MAX") {
                    var finder = new BinaryExpressionFinder();
                    setFunctionCall.Parameter.Accept(finder);
                    SqlExpression parameter;
                    // A parameter containing any relational comparison, even deeply nested, is
                    // used directly as the WHEN condition; otherwise it is compared with TRUE
                    // first.
                    if (finder.FoundRelationalBinaryExpression) {
                        parameter = setFunctionCall.Parameter;
                    } else {
                        parameter = SqlQueryFactory.CreateEqualsExpression(setFunctionCall.Parameter, SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool), DataValueType.Bool);
                    }
                    var theCaseExpression = SqlQueryFactory.CreateCaseExpression(
                        new List<SqlWhenClause> {
                            SqlQueryFactory.CreateWhenClause(parameter, SqlQueryFactory.CreateValue(1, DataValueType.Int))
                        },
                        SqlQueryFactory.CreateValue(0, DataValueType.Int)
                    );

                    // Example: MAX(x > 5) becomes MAX(CASE WHEN x > 5 THEN 1 ELSE 0 END) = 1,
                    // which is true when at least one row has x > 5; the Distinct flag is carried
                    // over.
                    var theFinalExpression = SqlQueryFactory.CreateEqualsExpression(SqlQueryFactory.CreateSetFunctionCall(functionName, theCaseExpression, setFunctionCall.Distinct, DataValueType.Int), SqlQueryFactory.CreateValue(1, DataValueType.Int), DataValueType.Bool);

                    // Pushing the new expression takes the place of the base visit, so the parent
                    // node picks up the rewritten expression from the stack.
                    Stack.Push(theFinalExpression);
                }
                else {
                    base.Visit(setFunctionCall);
                }

                

                return;
            }
            base.Visit(setFunctionCall);
        }


        /// <summary>
        /// Walks the whole expression subtree and sets the flag when any relational binary
        /// expression is found; the flag is never reset.
        /// </summary>
        private class BinaryExpressionFinder : SqlQueryWalker {

            public bool FoundRelationalBinaryExpression { get; private set; }

            public override void Visit(SqlBinaryExpression binaryOperatorExpression) {
                if (binaryOperatorExpression.IsRelational) {
                    FoundRelationalBinaryExpression = true;
                }
                base.Visit(binaryOperatorExpression);
            }
        }
    }
}
