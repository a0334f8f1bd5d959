/*
 * Adapts a tabular SQL query tree for a composite target. The transformer supplies a named series
 * of query-to-query rewrites that ends in a nested copy visitor, and it hands validity checks to
 * CompositeQueryValidator. The visitor rebuilds the tree node by node on its Stack. Columns whose
 * ExternalDataType is an interval, XML or CLOB are replaced by casts or computed dates. Date-part
 * functions such as HOUR, QUARTER and MILLISECOND become EXTRACT-based arithmetic, and boolean
 * MIN/MAX and boolean binary select items become CASE expressions. Nodes it does not recognise
 * fall through to the CopyVisitor base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    internal sealed class CompositeQueryTransformer : TabularQueryTransformer
    {
        /// <summary>
        /// Target type for columns whose external type is any other INTERVAL form with a TimeSpan
        /// value; only the default branch of Visit(SqlColumnName) uses it.
        /// </summary>
        private const string IntervalDayToSecondType = "INTERVAL DAY(8) TO SECOND(3)";

        /// <summary>
        /// Each entry pairs a step name with a function from query to query; the iterator yields
        /// them in the order written, so the composite-specific visitor is last in the sequence.
        /// </summary>
        protected override IEnumerable<(string, Func<SqlQuery, SqlQuery>)> GetQueryTransformations()
        {
            yield return ("UnnestSqlQueryTransformation", UnnestSqlQueryTransformation.Unnest);
            yield return ("ConstantFoldingAndPropagation", ConstantFoldingAndPropagation.Execute);
            yield return ("SqlQuerySimplifier", SqlQuerySimplifier.Simplify);
            yield return ("ExternalTypePropagation", ExternalTypePropagation.Execute);
            // Identifiers are capped at 128 characters, and the out value that Transform reports
            // is discarded.
            yield return ("LimitIdentifierNameLengths", q => LimitIdentifierNameLengths.Transform(q, 128, out _));
            yield return ("RowValuesTransformation", RowValuesTransformation.ExtractNullComparisons);
            // Runs a fresh visitor over the whole query and casts its Result back to SqlQuery, the
            // same steps as the nested class's static Transform.
            yield return ("CompositeQueryTransformerVisitor", q =>
            {
                var visitor = new CompositeQueryTransformerVisitor();
                q.Accept(visitor);
                return (SqlQuery)visitor.Result;
            });
        }

        /// <summary>
        /// The out message comes straight from CompositeQueryValidator.
        /// </summary>
        protected override bool IsQueryValid(SqlQuery query, out string localizedErrorMessage)
        {
            return CompositeQueryValidator.IsQueryValid(query, out localizedErrorMessage);
        }

        /// <summary>
        /// Copy visitor that builds a rewritten tree: each override pushes a replacement expression
        /// or defers to the base, and Result holds the finished node.
        /// </summary>
        private sealed class CompositeQueryTransformerVisitor : CopyVisitor
        {
            /// <summary>
            /// Runs a fresh instance of this visitor over a whole query and casts its Result to
            /// SqlQuery; declared new, so it hides an inherited member of the same name.
            /// </summary>
            public new static SqlQuery Transform(SqlQuery sqlQuery)
            {
                var visitor = new CompositeQueryTransformerVisitor();
                sqlQuery.Accept(visitor);
                return (SqlQuery)visitor.Result;
            }

            /// <summary>
            /// Picks a replacement from the column's ExternalDataType metadata attribute, compared
            /// upper-cased; columns without metadata or without that attribute go to the base
            /// visitor.
            /// </summary>
            public override void Visit(SqlColumnName columnName)
            {
                string externalType;

                if (columnName.Metadata != null && columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out externalType))
                {
                    // The exact names are matched before the default prefix test, so INTERVAL YEAR
                    // and INTERVAL YEAR TO MONTH never reach the TimeSpan cast below.
                    switch (externalType.ToUpperInvariant())
                    {
                        case "INTERVAL YEAR":
                            // Year-only intervals become plain integers typed Int.
                            Stack.Push(SqlExpressionBuilder.Cast(columnName, SqlQueryFactory.CreateIntegerType(), DataValueType.Int));
                            return;
                        case "INTERVAL YEAR TO MONTH":
                            Stack.Push(TransformIntervalYearToMonthToDate(columnName));
                            return;
                        case "XML":
                            Stack.Push(SqlExpressionBuilder.Cast(columnName, SqlQueryFactory.CreateVarcharType(), DataValueType.String));
                            return;
                        case "CLOB":
                            // CLOB columns get an explicit CLOB cast, the same cast that
                            // Visit(SqlStringValue) applies to CLOB-typed string literals.
                            Stack.Push(SqlExpressionBuilder.Cast(columnName, "CLOB"));
                            return;
                        default:
                            // Any other INTERVAL type, e.g. INTERVAL DAY TO SECOND, is cast to
                            // DAY(8) TO SECOND(3), but only when the column's value type is
                            // TimeSpan; otherwise it falls through to the base copy.
                            if (columnName.Metadata.ValueType == DataValueType.TimeSpan && externalType.StartsWith("INTERVAL", StringComparison.OrdinalIgnoreCase))
                            {
                                Stack.Push(SqlExpressionBuilder.Cast(columnName, IntervalDayToSecondType,
                                    DataValueType.TimeSpan));
                                return;
                            }

                            break;
                    }
                }

                base.Visit(columnName);
            }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                // Names are matched by upper-casing. The rewritten calls reuse the original
                // argument as is without visiting it, so column casts from Visit(SqlColumnName)
                // are not applied inside those arguments.
                var functionName = sqlFunctionCall.Name.ToUpperInvariant();
                switch (functionName)
                {
                    case "HOUR":
                    case "MINUTE":
                    case "SECOND":
                        // HOUR, MINUTE and SECOND keep their upper-cased name as the EXTRACT field
                        // and keep the call's ExpectedType; each case reads Parameters[0] and so
                        // needs at least one argument.
                        Stack.Push(ExtractFunction(functionName, sqlFunctionCall.ExpectedType, sqlFunctionCall.Parameters[0]));
                        return;
                    case "DAYOFMONTH":
                        Stack.Push(ExtractFunction("DAY", sqlFunctionCall.ExpectedType, sqlFunctionCall.Parameters[0]));
                        return;
                    case "DAYNAME":
                        // The format is passed as a literal that includes its own quotes.
                        var parameters = new List<SqlExpression> {sqlFunctionCall.Parameters[0], SqlQueryFactory.CreateLiteralValue("'Dy'")};
                        Stack.Push(SqlQueryFactory.CreateFunctionCall("FORMAT_DATE", parameters, sqlFunctionCall.ExpectedType));
                        return;
                    case "MILLISECOND":
                        Stack.Push(TransformMilliSecondFunctionCall(sqlFunctionCall));
                        return;
                    case "DAYS_BETWEEN":
                        // Rewritten only when either argument is a TimeSpan; otherwise the
                        // original DAYS_BETWEEN call goes to the base visitor.
                        if (sqlFunctionCall.Parameters[0].ExpectedType == DataValueType.TimeSpan ||
                            sqlFunctionCall.Parameters[1].ExpectedType == DataValueType.TimeSpan)
                        {
                            Stack.Push(TransformDaysBetweenFunctionCall(sqlFunctionCall));
                            return;
                        }
                        break;
                    case "QUARTER":
                        Stack.Push(TransformQuarterFunctionCall(sqlFunctionCall));
                        return;
                    default:
                        break;
                }

                base.Visit(sqlFunctionCall);
            }

            public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
            {
                var functionName = sqlSetFunctionCall.Name.ToUpperInvariant();
                SqlExpression transformedParameter;
                // Only MIN and MAX get special handling; other aggregates go to the base.
                if (functionName == "MIN" || functionName == "MAX")
                {
                    transformedParameter = Transform(sqlSetFunctionCall.Parameter);
                    // Boolean aggregates run over 1/0: a CASE maps true to 1, false to 0 and NULL
                    // to NULL, MIN or MAX runs on that Int, and the result is compared with 1 and
                    // turned back into a three-valued boolean. For values true, false and NULL,
                    // MAX gives 1 and so true, while MIN gives 0 and so false; if every value is
                    // NULL, neither WHEN matches and the result is NULL.
                    if (DataValueType.Bool == transformedParameter.ExpectedType)
                    {
                        List<SqlWhenClause> whenClauses = new List<SqlWhenClause>();
                        // The CASE is built from the original Parameter, not transformedParameter;
                        // Distinct is carried over to the new aggregate.
                        whenClauses.Add(SqlQueryFactory.CreateWhenClause(sqlSetFunctionCall.Parameter, SqlQueryFactory.CreateValue(1L, DataValueType.Int)));
                        whenClauses.Add(SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateNotExpression(sqlSetFunctionCall.Parameter, DataValueType.Bool), SqlQueryFactory.CreateValue(0L, DataValueType.Int)));
                        SqlNull elseExpr = SqlQueryFactory.CreateNull(DataValueType.Int);
                        SqlSearchedCaseExpression caseExpr =
                                 SqlQueryFactory.CreateCaseExpression(whenClauses, elseExpr);
                        SqlExpression equalsExpr = SqlQueryFactory.CreateEqualsExpression(
                               SqlQueryFactory.CreateSetFunctionCall(sqlSetFunctionCall.Name.ToUpperInvariant(),
                               caseExpr, sqlSetFunctionCall.Distinct, DataValueType.Int),
                               SqlQueryFactory.CreateValue(1L, DataValueType.Int), DataValueType.Bool);

                        List<SqlWhenClause> whenClauses2 = new List<SqlWhenClause>();
                        whenClauses2.Add(SqlQueryFactory.CreateWhenClause(equalsExpr, SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool)));
                        whenClauses2.Add(SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateNotExpression(equalsExpr, DataValueType.Bool), SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool)));
                        elseExpr = SqlQueryFactory.CreateNull(DataValueType.Bool);
                        caseExpr =
                                 SqlQueryFactory.CreateCaseExpression(whenClauses2, elseExpr);
                        
                        Stack.Push(caseExpr);
                        return;
                    }

                    // Non-boolean MIN/MAX keep their name and Distinct but take the transformed
                    // argument, and its ExpectedType becomes the result type.
                    Stack.Push(SqlQueryFactory.CreateSetFunctionCall(sqlSetFunctionCall.Name, transformedParameter, sqlSetFunctionCall.Distinct, transformedParameter.ExpectedType));
                    return;
                }

                base.Visit(sqlSetFunctionCall);
            }

            public override void Visit(SqlStringValue value)
            {
                // String literals whose expected external type is CLOB, compared
                // case-insensitively, are wrapped in a CLOB cast; all others are copied by the
                // base.
                if (value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.TypeName.ToUpperInvariant() == "CLOB")
                {
                    Stack.Push(SqlExpressionBuilder.Cast(value, "CLOB"));
                }
                else
                {
                    base.Visit(value);
                }
            }

            public override void Visit(SqlLikeExpression likeExpression)
            {
                // The match expression is wrapped in a one-argument COALESCE, and this visitor
                // does not visit it or the pattern; CreateLikeExpression always gets null as its
                // third argument, and Negated and ExpectedType are kept.
                var paramExpression = SqlQueryFactory.CreateCoalesceFunction(new List<SqlExpression> { likeExpression.MatchExpression }, likeExpression.ExpectedType);
                Stack.Push(SqlQueryFactory.CreateLikeExpression(paramExpression, likeExpression.Pattern, null, likeExpression.Negated, likeExpression.ExpectedType));
            }

            public override void Visit(SqlColumnReference columnReference)
            {
                // A boolean select item becomes CASE WHEN e THEN true WHEN NOT e THEN false ELSE
                // NULL, keeping the alias, when its rewritten expression's runtime type name is
                // exactly SqlBinaryExpression, so subclasses do not match. When the check fails,
                // the transformed expression is discarded and the base handles the original
                // reference.
                if (DataValueType.Bool == columnReference.Expression.ExpectedType)
                {
                    var expression = Transform(columnReference.Expression);
                    if (DataValueType.Bool == expression.ExpectedType && expression.GetType().Name == "SqlBinaryExpression")
                    {
                        List<SqlWhenClause> whenClauses = new List<SqlWhenClause>();
                        whenClauses.Add(SqlQueryFactory.CreateWhenClause(expression, SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool)));
                        whenClauses.Add(SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateNotExpression(expression, DataValueType.Bool), SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool)));
                        SqlNull elseExpr = SqlQueryFactory.CreateNull(DataValueType.Bool);
                        SqlSearchedCaseExpression caseExpr =
                                 SqlQueryFactory.CreateCaseExpression(whenClauses, elseExpr);

                        Stack.Push(SqlQueryFactory.CreateAliasColumnReference(caseExpr, columnReference.Alias));
                        return;
                    }
                }

                base.Visit(columnReference);
            }

            private static SqlExpression TransformMilliSecondFunctionCall(SqlFunctionCall functionCall)
            {
                // Takes the fractional part of the seconds field and scales it. For 12.345
                // seconds, the integer cast gives 12 when it truncates, and (12.345 - 12) * 1000
                // yields 345.
                var secondsExpression = ExtractFunction("SECOND", DataValueType.Int, functionCall.Parameters[0]);
                var intPartExt = SqlExpressionBuilder.Cast(secondsExpression, SqlQueryFactory.CreateIntegerType(), DataValueType.Int);
                return SqlExpressionBuilder.Mul(SqlExpressionBuilder.Sub(secondsExpression, intPartExt), SqlExpressionBuilder.Const(1000));
            }

            /// <summary>
            /// Returns the absolute difference of the DAY fields of the first and second parameters.
            /// Because of ABS, the order of the arguments does not change the result.
            /// </summary>
            private static SqlExpression TransformDaysBetweenFunctionCall(SqlFunctionCall functionCall)
            {
                // For DAY fields 3 and 10 this gives ABS(3 - 10) = 7; no other field of the values
                // is compared.
                var leftDay = ExtractFunction("DAY", DataValueType.Int, functionCall.Parameters[0]);
                var rightDay = ExtractFunction("DAY", DataValueType.Int, functionCall.Parameters[1]);
                var sub = SqlExpressionBuilder.Sub(leftDay, rightDay);
                return SqlExpressionBuilder.Function("ABS", DataValueType.Int, sub);
            }

            private static SqlExpression TransformQuarterFunctionCall(SqlFunctionCall functionCall)
            {
                // Maps months 1 to 12 onto quarters as (MONTH - 1) / 3 + 1; month 5 gives 4 / 3 +
                // 1, which is 2 when the division truncates.
                var exp1 = ExtractFunction("MONTH", DataValueType.Int, functionCall.Parameters[0]);
                var exp2 = SqlExpressionBuilder.Sub(exp1, SqlExpressionBuilder.Const(1));
                var exp3 = SqlExpressionBuilder.Div(exp2, SqlExpressionBuilder.Const(3));
                return SqlExpressionBuilder.Add(exp3, SqlExpressionBuilder.Const(1));
            }

            private static SqlExpression TransformIntervalYearToMonthToDate(SqlExpression intervalExpression)
            {
                // Builds a date from the interval's year and month fields: year is left-padded
                // with zeros to 8 characters, month is shifted and padded to 2, and the parts are
                // joined with a dash; 3 years 4 months becomes 00000003-05.
                var yearExp = SqlExpressionBuilder.Function("YEAR", DataValueType.Int, intervalExpression);
                yearExp = LeftPad(yearExp, 8, "0");
                var monthExp = SqlExpressionBuilder.Function("MONTH", DataValueType.Int, intervalExpression);
                // Adding 1 turns a month field of 0 into 01, a valid month for TO_DATE, and 11
                // into 12.
                monthExp = SqlExpressionBuilder.Add(monthExp, SqlExpressionBuilder.Const(1));
                monthExp = LeftPad(monthExp, 2, "0");

                // The eight y's in the format match the 8-character year from LeftPad.
                var expr = Concat(yearExp, SqlExpressionBuilder.Const("-"), monthExp);
                return ToDate(expr, "yyyyyyyy-mm");
            }

            private static SqlExpression ExtractFunction(string extractType, DataValueType expectedType, SqlExpression parameter)
            {
                // The field name goes in as a constant first argument, giving EXTRACT(field,
                // parameter) with the supplied result type.
                var extractionType = SqlExpressionBuilder.Const(extractType);
                var extractParameters = new SqlExpression[] {extractionType, parameter};
                return SqlExpressionBuilder.Function("EXTRACT", expectedType, extractParameters);
            }

            private static SqlExpression LeftPad(SqlExpression expression, int paddingLength, string padding)
            {
                // The LPAD result is typed String whatever the input type.
                return SqlExpressionBuilder.Function("LPAD", DataValueType.String, expression,
                    SqlExpressionBuilder.Const(paddingLength), SqlExpressionBuilder.Const(padding));
            }

            private static SqlExpression ToDate(SqlExpression expression, string format)
            {
                return SqlExpressionBuilder.Function("TO_DATE", DataValueType.Date, expression,
                    SqlExpressionBuilder.Const(format));
            }

            private static SqlExpression Concat(params SqlExpression[] expressions)
            {
                // Folds left into nested two-argument CONCAT calls: a, b, c become
                // CONCAT(CONCAT(a, b), c). A single expression is returned as is, and an empty
                // array fails on expressions[0].
                SqlExpression expression = expressions[0];
                for (int i = 1; i < expressions.Length; i++)
                {
                    expression = SqlExpressionBuilder.Function("CONCAT", DataValueType.String, expression,
                        expressions[i]);
                }

                return expression;
            }
        }
    }
}
