/*
 * Rewrites a query tree for Redshift by replacing calls to a fixed set of function and aggregate
 * names with equivalent expressions built from other SQL functions and operators. Transform runs a
 * fresh copy visitor over the query and returns the copy. The two Visit overloads pick a rewrite
 * method by the upper-cased call name, and any other call is copied unchanged by the base visitor.
 * Each rewrite builds a new expression around the original arguments with the static helpers and
 * accepts it with this same visitor, so the arguments, including nested custom calls, are
 * transformed as well. Epoch, NaN and infinity values are casts of text constants to TIMESTAMP or
 * REAL.
 */
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Redshift.Transformers
{
    /// <summary>
    /// Built on CopyVisitor, whose Stack holds copied nodes: a rewrite method either accepts its
    /// new expression, which leaves the copy on Stack, or pops copies it has accepted and pushes
    /// its own result, as the COVAR_SAMP rewrite does.
    /// </summary>
    internal class CustomFunctionQueryTransformer : CopyVisitor
    {
        /// <summary>
        /// FROM clause of the query being visited; it is null before the first query is entered and
        /// is swapped in and out by Visit(SqlQuery).
        /// </summary>
        private SqlFromClause currentFromClause;

        /// <summary>
        /// Epoch as a TIMESTAMP; every DATEADD or DATEDIFF rewrite counts from it. Being an
        /// expression-bodied property, each read builds a new node, so no node instance is shared
        /// between places in a tree.
        /// </summary>
        private static SqlExpression UnixStartTime
            => SqlExpressionBuilder.Cast(SqlExpressionBuilder.Const("1970-01-01"), "TIMESTAMP", null);

        /// <summary>
        /// NaN and the two infinities are REAL casts of text literals, so they can be compared with
        /// and returned from numeric expressions in the IS_NAN, IS_INF and IEEE_DIVIDE rewrites.
        /// </summary>
        private static SqlExpression NaN
            => SqlExpressionBuilder.Cast(SqlExpressionBuilder.Const("NaN"), "REAL", null);
        private static SqlExpression PositiveInfinity
            => SqlExpressionBuilder.Cast(SqlExpressionBuilder.Const("inf"), "REAL", null);
        private static SqlExpression NegativeInfinity
            => SqlExpressionBuilder.Cast(SqlExpressionBuilder.Const("-inf"), "REAL", null);

        public override void Visit(SqlQuery query)
        {
            // The FROM clause is kept before the children are visited. A nested query replaces
            // it while it is visited, and it is restored afterwards.
            var enclosingFromClause = currentFromClause;
            currentFromClause = query.FromClause;
            base.Visit(query);
            currentFromClause = enclosingFromClause;
        }

        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            // Names are compared upper-cased, so "acosh" and "ACOSH" take the same branch. No
            // rewrite produces a call whose name is in this switch, so accepting a rewritten tree
            // cannot come back to the same branch without end.
            switch (sqlFunctionCall.Name.ToUpperInvariant())
            {
                case "ACOSH":
                    VisitACosHFunction(sqlFunctionCall);
                    break;
                case "ASINH":
                    VisitASinHFunction(sqlFunctionCall);
                    break;
                case "ATANH":
                    VisitATanHFunction(sqlFunctionCall);
                    break;
                case "COSH":
                    VisitCosHFunction(sqlFunctionCall);
                    break;
                case "SINH":
                    VisitSinHFunction(sqlFunctionCall);
                    break;
                case "TANH":
                    VisitTanHFunction(sqlFunctionCall);
                    break;
                case "IS_NAN":
                    VisitIsNaNFunction(sqlFunctionCall);
                    break;
                case "DATE":
                    VisitDateFunction(sqlFunctionCall);
                    break;
                case "IS_INF":
                    VisitIsInfFunction(sqlFunctionCall);
                    break;
                case "DIV":
                    VisitDivFunction(sqlFunctionCall);
                    break;
                case "SAFE_DIVIDE":
                    VisitSafeDivideFunction(sqlFunctionCall);
                    break;
                case "IEEE_DIVIDE":
                    VisitIeeeDivideFunction(sqlFunctionCall);
                    break;
                case "BIT_COUNT":
                    VisitBitCountFunction(sqlFunctionCall);
                    break;
                case "WIDTH_BUCKET":
                    VisitWidthBucketFunction(sqlFunctionCall);
                    break;
                case "BINBYSUBSTRING":
                    VisitBinBySubstringFunction(sqlFunctionCall);
                    break;
                case "DATE_FROM_UNIX_DATE":
                    VisitDateFromUnixDateFunction(sqlFunctionCall);
                    break;
                case "ENDS_WITH":
                    VisitEndsWithFunction(sqlFunctionCall);
                    break;
                case "STARTS_WITH":
                    VisitStartsWithFunction(sqlFunctionCall);
                    break;
                case "FROM_HEX":
                    VisitFromHexFunction(sqlFunctionCall);
                    break;
                case "REGEXP_CONTAINS":
                    VisitRegexpContainsFunction(sqlFunctionCall);
                    break;
                case "TIMESTAMP_MICROS":
                    VisitTimestampMicrosFunction(sqlFunctionCall);
                    break;
                case "TIMESTAMP_MILLIS":
                    VisitTimestampMillisFunction(sqlFunctionCall);
                    break;
                case "TIMESTAMP_SECONDS":
                    VisitTimestampSecondsFunction(sqlFunctionCall);
                    break;
                case "TIMESTAMP_TRUNC":
                    VisitTimestampTruncFunction(sqlFunctionCall);
                    break;
                case "UNIX_DATE":
                    VisitUnixDateFunction(sqlFunctionCall);
                    break;
                case "UNIX_MICROS":
                    VisitUnixMicrosFunction(sqlFunctionCall);
                    break;
                case "UNIX_MILLIS":
                    VisitUnixMillisFunction(sqlFunctionCall);
                    break;
                case "UNIX_SECONDS":
                    VisitUnixSecondsFunction(sqlFunctionCall);
                    break;
                // Any other function, including the LN, EXP, DATEADD and other calls the rewrites
                // build, is copied as it stands.
                default:
                    base.Visit(sqlFunctionCall);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch for aggregate calls; COVAR_SAMP builds a COVAR_POP aggregate and accepts
        /// it, so that name goes through this switch and gets its own rewrite.
        /// </summary>
        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            switch (sqlSetFunctionCall.Name.ToUpperInvariant())
            {
                case "COVAR_POP":
                    VisitCovarPopFunction(sqlSetFunctionCall);
                    break;
                case "COVAR_SAMP":
                    VisitCovarSampFunction(sqlSetFunctionCall);
                    break;
                case "CORR":
                    VisitCorrFunction(sqlSetFunctionCall);
                    break;
                case "COUNTIF":
                    VisitCountIfFunction(sqlSetFunctionCall);
                    break;
                default:
                    base.Visit(sqlSetFunctionCall);
                    break;
            }
        }

        /// <summary>
        /// A new transformer is made per call because the visitor keeps state (its copy stack and
        /// the current FROM clause); the rewritten copy is read from Result after the whole tree
        /// has been accepted.
        /// </summary>
        internal static SqlQuery Transform(SqlQuery query)
        {
            var transformer = new CustomFunctionQueryTransformer();
            query.Accept(transformer);
            return (SqlQuery)transformer.Result;
        }

        /// <summary>
        /// DATEADD(units, number, date) with the unit given as an expression, as in
        /// DATEADD('seconds', 90, epoch), which is 90 seconds after the epoch.
        /// </summary>
        private static SqlExpression DateAdd(SqlExpression units, SqlExpression number, SqlExpression date)
        {
            return SqlQueryFactory.CreateFunctionCall("DATEADD",
                new List<SqlExpression> { units, number, date }, DataValueType.DateTime);
        }

        /// <summary>
        /// DATEDIFF(units, date1, date2) counts unit boundaries from date1 to date2; the rewrites
        /// always pass the epoch as date1.
        /// </summary>
        private static SqlExpression DateDiff(SqlExpression units, SqlExpression date1, SqlExpression date2)
        {
            return SqlQueryFactory.CreateFunctionCall("DATEDIFF", new List<SqlExpression> { units, date1, date2 },
                DataValueType.DateTime);
        }

        /// <summary>
        /// AVG and STDDEV_POP are built without DISTINCT and take the type of their argument.
        /// </summary>
        private static SqlSetFunctionCall Avg(SqlExpression x)
        {
            return SqlQueryFactory.CreateSetFunctionCall("AVG", x, false, x.ExpectedType);
        }

        private static SqlSetFunctionCall StddevPop(SqlExpression x)
        {
            return SqlQueryFactory.CreateSetFunctionCall("STDDEV_POP", x, false, x.ExpectedType);
        }

        /// <summary>
        /// LN, EXP and SQRT keep the argument's expected type; the hyperbolic rewrites are built
        /// from them.
        /// </summary>
        private static SqlFunctionCall Ln(SqlExpression x)
        {
            return SqlQueryFactory.CreateFunctionCall("LN", new List<SqlExpression> { x }, x.ExpectedType);
        }

        private static SqlFunctionCall Exp(SqlExpression x)
        {
            return SqlQueryFactory.CreateFunctionCall("EXP", new List<SqlExpression> { x }, x.ExpectedType);
        }

        private static SqlFunctionCall Sqrt(SqlExpression x)
        {
            return SqlQueryFactory.CreateFunctionCall("SQRT", new List<SqlExpression> { x }, x.ExpectedType);
        }

        /// <summary>
        /// TO_HEX turns a number into its hexadecimal text, which HexToBinary then expands digit by
        /// digit.
        /// </summary>
        private static SqlFunctionCall ToHex(SqlExpression x)
        {
            return SqlQueryFactory.CreateFunctionCall("TO_HEX", new List<SqlExpression> { x }, DataValueType.String);
        }

        /// <summary>
        /// Expands hexadecimal text into binary text by wrapping it in sixteen nested REPLACE
        /// calls, one per digit, each swapping a digit for its four bits.
        /// </summary>
        private static SqlExpression HexToBinary(SqlExpression hexExpression)
        {
            var digits = new[]
            {
                ("0", "0000"),
                ("1", "0001"),
                ("2", "0010"),
                ("3", "0011"),
                ("4", "0100"),
                ("5", "0101"),
                ("6", "0110"),
                ("7", "0111"),
                ("8", "1000"),
                ("9", "1001"),
                ("a", "1010"),
                ("b", "1011"),
                ("c", "1100"),
                ("d", "1101"),
                ("e", "1110"),
                ("f", "1111"),
            };
            SqlExpression binExp = hexExpression;
            // The order matters: "0" and "1" are replaced first, before any replacement writes
            // zeros or ones into the text, so those bits are never expanded a second time. The
            // later digits are not affected because the inserted text holds only 0 and 1. The
            // table lists the letters in lowercase only.
            foreach (var (item, binary) in digits)
            {
                binExp = Replace(binExp, SqlExpressionBuilder.Const(item), SqlExpressionBuilder.Const(binary));
            }

            return binExp;
        }

        /// <summary>
        /// REPLACE(text, match, substitute) swaps every occurrence of match, typed as a string.
        /// </summary>
        private static SqlFunctionCall Replace(SqlExpression text, SqlExpression matchExpression,
            SqlExpression substitute)
        {
            return SqlQueryFactory.CreateFunctionCall("REPLACE", new List<SqlExpression>() { text, matchExpression, substitute },
                DataValueType.String);
        }

        /// <summary>
        /// REGEXP_COUNT gives the number of matches of regex in text; BIT_COUNT and REGEXP_CONTAINS
        /// both rely on it.
        /// </summary>
        private static SqlFunctionCall RegexpCount(SqlExpression text, SqlExpression regex)
        {
            return SqlQueryFactory.CreateFunctionCall("REGEXP_COUNT", new List<SqlExpression> { text, regex },
                DataValueType.Int);
        }

        /// <summary>
        /// NULLIF(x1, x2) is null when the two are equal, else x1; SafeDiv and COVAR_SAMP use it to
        /// turn a zero divisor into null.
        /// </summary>
        private static SqlFunctionCall NullIf(SqlExpression x1, SqlExpression x2)
        {
            return SqlQueryFactory.CreateFunctionCall("NULLIF", new List<SqlExpression>() { x1, x2 }, x1.ExpectedType);
        }

        /// <summary>
        /// Joins terms as text, each one cast to TEXT, by recursing on the tail: for terms a, b, c
        /// it builds CAST(a) || (CAST(b) || CAST(c)).
        /// </summary>
        private static SqlExpression ConcatMany(params SqlExpression[] terms)
        {
            switch (terms.Length)
            {
                // An empty list gives an empty string constant, and one term gives just its TEXT
                // cast with no concatenation.
                case 0:
                    return SqlExpressionBuilder.Const(string.Empty);
                case 1:
                    return SqlExpressionBuilder.Cast(terms[0], "TEXT", null);
                default:
                {
                    var second = ConcatMany(terms.Skip(1).ToArray());
                    return SqlQueryFactory.CreateConcatenationExpression(SqlExpressionBuilder.Cast(terms[0], "TEXT", null), second, DataValueType.String);
                }
            }
        }

        /// <summary>
        /// Divides by NULLIF(denominator, 0), so a zero divisor makes the quotient null instead of
        /// raising a division error: 6 over 3 gives 2, 6 over 0 gives null.
        /// </summary>
        private static SqlExpression SafeDiv(SqlExpression numerator, SqlExpression denominator)
        {
            return SqlExpressionBuilder.Div(numerator, NullIf(denominator, SqlExpressionBuilder.Const(0)));
        }

        /// <summary>
        /// SUBSTRING counts positions from 1; the ENDS_WITH, STARTS_WITH and BINBYSUBSTRING
        /// rewrites compute their start positions on that basis.
        /// </summary>
        private static SqlExpression Substring(SqlExpression contentString, SqlExpression startIndex,
            SqlExpression substringLength)
        {
            return SqlQueryFactory.CreateFunctionCall("SUBSTRING",
                new List<SqlExpression> { contentString, startIndex, substringLength }, DataValueType.String);
        }

        /// <summary>
        /// TEXTLEN gives the character count of the text, typed as Int.
        /// </summary>
        private static SqlExpression TextLen(SqlExpression textExpression)
        {
            return SqlQueryFactory.CreateFunctionCall("TEXTLEN",
                new List<SqlExpression> { textExpression }, DataValueType.Int);
        }

        /// <summary>
        /// ABS here is typed Int; BINBYSUBSTRING uses it to turn a negative start index into a
        /// length.
        /// </summary>
        private static SqlExpression Abs(SqlExpression numericExpression)
        {
            return SqlQueryFactory.CreateFunctionCall("ABS",
                new List<SqlExpression> { numericExpression }, DataValueType.Int);
        }

        /// <summary>
        /// COVAR_POP becomes AVG(x * y) - AVG(x) * AVG(y), each AVG keeping the call's DISTINCT
        /// flag. For x = 1, 2, 3 and y = 2, 4, 6 that is 28/3 - 2 * 4 = 4/3.
        /// </summary>
        private void VisitCovarPopFunction(SqlSetFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters[0];
            var y = sqlFunctionCall.Parameters[1];

            var avgX_Y = SqlQueryFactory.CreateAvgFunction(
                SqlQueryFactory.CreateMultiplyExpression(x, y, DataValueType.Double),
                sqlFunctionCall.Distinct, DataValueType.Double);

            var avgX = SqlQueryFactory.CreateAvgFunction(x, sqlFunctionCall.Distinct, DataValueType.Double);

            var avgY = SqlQueryFactory.CreateAvgFunction(y, sqlFunctionCall.Distinct,
                DataValueType.Double);

            var avgX_AvgY =
                SqlQueryFactory.CreateMultiplyExpression(avgX, avgY, DataValueType.Double);

            var covarPop = SqlQueryFactory.CreateSubtractExpression(avgX_Y, avgX_AvgY, DataValueType.Double);
            // The new AVG aggregates have no custom name, so accepting the expression copies them
            // through the base visitor and leaves the result on the stack.
            covarPop.Accept(this);
        }

        private void VisitCovarSampFunction(SqlSetFunctionCall sqlFunctionCall)
        {
            // n is COUNT(x * y), accepted first so that its copy can be popped off the stack and
            // used twice below.
            SqlExpressionBuilder
                .SetFunction("COUNT", DataValueType.Int, false,
                    SqlExpressionBuilder.Mul(sqlFunctionCall.Parameters[0], sqlFunctionCall.Parameters[1])).Accept(this);
            var n = (SqlExpression)Stack.Pop();
            var nMinus1 = SqlQueryFactory.CreateSubtractExpression(n,
                SqlQueryFactory.CreateValue(1L, DataValueType.Int, new ExternalTypeInfo("INTEGER")), DataValueType.Int);

            // COVAR_POP is accepted through this visitor, so it is expanded by
            // VisitCovarPopFunction before its copy is popped.
            SqlExpressionBuilder
                .SetFunction("COVAR_POP", sqlFunctionCall.ExpectedType, sqlFunctionCall.Distinct,
                    sqlFunctionCall.Parameters.ToArray()).Accept(this);
            var coVarPop = Stack.Pop();

            // The sample covariance is n * COVAR_POP / (n - 1). For example, with 4 rows and a
            // population covariance of 2 the result is 8 / 3. Only rows where both x and y are
            // non-null are counted in n, and a single row gives null.
            var covarSamp = SqlQueryFactory.CreateDivideExpression(
                SqlQueryFactory.CreateMultiplyExpression(n, (SqlExpression)coVarPop, DataValueType.Double),
                NullIf(nMinus1, SqlExpressionBuilder.Const(0)),
                DataValueType.Double);
            // The quotient is pushed directly rather than accepted, because n and COVAR_POP on it
            // are already transformed copies.
            Stack.Push(covarSamp);
        }

        /// <summary>
        /// Builds the bucket number as CASE WHEN operand IS NULL THEN NULL ELSE GREATEST(0, 1 +
        /// LEAST(count, FLOOR((operand - min) / ((max - min) / count)))) END.
        /// </summary>
        private void VisitWidthBucketFunction(SqlFunctionCall sqlFunctionCall)
        {
            // Exactly four arguments are needed; any other count throws ArgumentException before
            // anything is built.
            if (sqlFunctionCall.Parameters.Count != 4)
            {
                throw new ArgumentException("The Width_Bucket function requires four parameters.");
            }

            var operand         = sqlFunctionCall.Parameters[0];
            var rangeMin        = sqlFunctionCall.Parameters[1];
            var rangeMax        = sqlFunctionCall.Parameters[2];
            var bucketCount     = sqlFunctionCall.Parameters[3];
            var isNullCondition = SqlQueryFactory.CreateIsNullExpression(operand, operand.ExpectedType);
            var nullWhen        = SqlQueryFactory.CreateWhenClause(isNullCondition, SqlQueryFactory.CreateNull(DataValueType.Int));

            // With min 0, max 10 and 4 buckets each bucket spans 2.5: operand 5 gives FLOOR(2) =
            // 2, then 3; operand 12 gives FLOOR(4.8) = 4, capped at 4 by LEAST, then 5; operand -1
            // gives FLOOR(-0.4) = -1, then 0, which GREATEST keeps.
            SqlExpression CalculateBucketNumber()
            {
                var bucketRange = SqlQueryFactory.CreateDivideExpression(
                    SqlQueryFactory.CreateSubtractExpression(rangeMax, rangeMin, DataValueType.Double),
                    bucketCount, DataValueType.Double);
                var bucketNumber = SqlQueryFactory.CreateDivideExpression(
                    SqlQueryFactory.CreateSubtractExpression(operand, rangeMin, DataValueType.Double),
                    bucketRange, DataValueType.Double);
                var bucketFloor = SqlExpressionBuilder.Function("FLOOR", DataValueType.Int,
                    bucketNumber);
                var leastBucket = SqlQueryFactory.CreateFunctionCall("LEAST",
                    new List<SqlExpression> { bucketCount, bucketFloor }, DataValueType.Int);
                var greatestBarLeftBound = SqlQueryFactory.CreateAddExpression(
                    SqlExpressionBuilder.Const(1), leastBucket, DataValueType.Int);
                var floor = SqlExpressionBuilder.Function("GREATEST",
                    DataValueType.Int,
                    SqlExpressionBuilder.Const(0), greatestBarLeftBound);
                return floor;
            }

            var caseExpression = SqlQueryFactory.CreateCaseExpression(
                new List<SqlWhenClause>() { nullWhen }, CalculateBucketNumber(), DataValueType.Int);
            caseExpression.Accept(this);
        }

        /// <summary>
        /// Takes text from the start for a positive index and from the end for a negative one, with
        /// the length given by ABS(index).
        /// </summary>
        private void VisitBinBySubstringFunction(SqlFunctionCall functionCall)
        {
            var contentExpression = functionCall.Parameters[0];
            var startIndexExpression = functionCall.Parameters[1];

            // The first argument serves as the ELSE value, so a non-negative index starts at
            // position 1; a negative index starts at 1 + TEXTLEN + index. For "abcdef" and -2 that
            // is 1 + 6 - 2 = 5, giving "ef"; for 3 it gives "abc"; for 0 the length is 0.
            var substringStartIndex = SqlExpressionBuilder.Case(SqlExpressionBuilder.Const(1),
                (SqlExpressionBuilder.Lt(startIndexExpression, SqlExpressionBuilder.Const(0)),
                    SqlExpressionBuilder.Add(SqlExpressionBuilder.Add(SqlExpressionBuilder.Const(1),
                        TextLen(contentExpression)), startIndexExpression)));
            Substring(contentExpression, substringStartIndex, Abs(startIndexExpression)).Accept(this);
        }

        /// <summary>
        /// COUNTIF becomes COUNT(CASE WHEN condition THEN 1 END), so it counts the rows of the
        /// outer query's group that pass its WHERE and the condition; rows where the condition is
        /// false or null give null, which COUNT skips.
        /// </summary>
        private void VisitCountIfFunction(SqlSetFunctionCall sqlSetFunctionCall)
        {
            SqlExpressionBuilder.SetFunction("COUNT", DataValueType.Int, false,
                SqlExpressionBuilder.Case(null, (sqlSetFunctionCall.Parameter, SqlExpressionBuilder.Const(1)))).Accept(this);
        }

        /// <summary>
        /// TIMESTAMP_MICROS, _MILLIS and _SECONDS add the number to the epoch in their unit: 1500
        /// for MILLIS is 1.5 seconds after the epoch.
        /// </summary>
        private void VisitTimestampMicrosFunction(SqlFunctionCall sqlFunctionCall)
        {
            var units = SqlExpressionBuilder.Const("microseconds");
            var number = sqlFunctionCall.Parameters.First();
            DateAdd(units, number, UnixStartTime).Accept(this);
        }

        private void VisitTimestampMillisFunction(SqlFunctionCall sqlFunctionCall)
        {
            var units = SqlExpressionBuilder.Const("milliseconds");
            var number = sqlFunctionCall.Parameters.First();
            DateAdd(units, number, UnixStartTime).Accept(this);
        }

        private void VisitTimestampSecondsFunction(SqlFunctionCall sqlFunctionCall)
        {
            var units = SqlExpressionBuilder.Const("seconds");
            var number = sqlFunctionCall.Parameters.First();
            DateAdd(units, number, UnixStartTime).Accept(this);
        }

        /// <summary>
        /// UNIX_DATE, _MICROS, _MILLIS and _SECONDS do the reverse: DATEDIFF from the epoch to the
        /// argument in the matching unit, so a timestamp 90 seconds after the epoch gives 90 for
        /// UNIX_SECONDS.
        /// </summary>
        private void VisitUnixDateFunction(SqlFunctionCall sqlFunctionCall)
        {
            var units = SqlExpressionBuilder.Const("day");
            var date2 = sqlFunctionCall.Parameters.First();
            DateDiff(units, UnixStartTime, date2).Accept(this);
        }

        private void VisitUnixMicrosFunction(SqlFunctionCall sqlFunctionCall)
        {
            var units = SqlExpressionBuilder.Const("microseconds");
            var date2 = sqlFunctionCall.Parameters.First();
            DateDiff(units, UnixStartTime, date2).Accept(this);
        }

        private void VisitUnixMillisFunction(SqlFunctionCall sqlFunctionCall)
        {
            var units = SqlExpressionBuilder.Const("milliseconds");
            var date2 = sqlFunctionCall.Parameters.First();
            DateDiff(units, UnixStartTime, date2).Accept(this);
        }

        private void VisitUnixSecondsFunction(SqlFunctionCall sqlFunctionCall)
        {
            var units = SqlExpressionBuilder.Const("seconds");
            var date2 = sqlFunctionCall.Parameters.First();
            DateDiff(units, UnixStartTime, date2).Accept(this);
        }

        /// <summary>
        /// The second argument is the unit and is placed first in DATEADD and DATEDIFF.
        /// </summary>
        private void VisitTimestampTruncFunction(SqlFunctionCall sqlFunctionCall)
        {
            var timestampExpression = sqlFunctionCall.Parameters[0];
            var unitsExpression = sqlFunctionCall.Parameters[1];
            // Counts whole units from the epoch and adds that count back to the epoch, dropping
            // the remainder: with unit hour, a timestamp 3.5 hours after the epoch gives 3 and so
            // the epoch plus 3 hours.
            var truncExpression = DateAdd(unitsExpression, DateDiff(unitsExpression, UnixStartTime, timestampExpression),
                UnixStartTime);
            truncExpression.Accept(this);
        }

        /// <summary>
        /// CORR is the population covariance over the product of the population standard
        /// deviations. For x = 1, 2, 3 and y = 2, 4, 6: 4/3 divided by sqrt(2/3) * sqrt(8/3) = 4/3
        /// gives 1. SafeDiv makes a zero spread yield null.
        /// </summary>
        private void VisitCorrFunction(SqlSetFunctionCall sqlSetFunctionCall)
        {
            var x = sqlSetFunctionCall.Parameters[0];
            var y = sqlSetFunctionCall.Parameters[1];
            var corr = SafeDiv(
                SqlExpressionBuilder.Sub(Avg(SqlExpressionBuilder.Mul(x, y)), SqlExpressionBuilder.Mul(Avg(x), Avg(y))),
                SqlExpressionBuilder.Mul(StddevPop(x), StddevPop(y)));
            corr.Accept(this);
        }

        /// <summary>
        /// Counts set bits by turning the number into hex, the hex into a string of 0s and 1s, and
        /// counting the "1" matches: 10 is "a", then "1010", then 2.
        /// </summary>
        private void VisitBitCountFunction(SqlFunctionCall sqlFunctionCall)
        {
            var hexBase = ToHex(sqlFunctionCall.Parameters.First());

            var numOnesInBinaryRepresentation = RegexpCount(HexToBinary(hexBase), SqlExpressionBuilder.Const("1"));
            numOnesInBinaryRepresentation.Accept(this);
        }

        private void VisitEndsWithFunction(SqlFunctionCall sqlFunctionCall)
        {
            var textExpression = sqlFunctionCall.Parameters[0];
            var endSubstring       = sqlFunctionCall.Parameters[1];
            // The suffix is compared literally with the same number of characters taken from
            // the end of the text.
            var suffixLength       = TextLen(endSubstring);
            // Start is TEXTLEN(text) - TEXTLEN(suffix) + 1: for "report.csv" and ".csv" that is 10
            // - 4 + 1 = 7, and the four characters from there are ".csv", so the result is true.
            var endSubstring2      = Substring(textExpression,
                SqlExpressionBuilder.Add(SqlExpressionBuilder.Sub(TextLen(textExpression), suffixLength), SqlExpressionBuilder.Const(1)),
                suffixLength);
            var endsWithFunctionCopy = SqlExpressionBuilder.Eq(endSubstring2, endSubstring);

            endsWithFunctionCopy.Accept(this);
        }

        private void VisitStartsWithFunction(SqlFunctionCall sqlFunctionCall)
        {
            var textExpression = sqlFunctionCall.Parameters[0];
            var searchSubstring      = sqlFunctionCall.Parameters[1];
            // The prefix is compared literally with the same number of characters from the start
            // of the text, in the same way as ENDS_WITH.
            var startSubstring2      = Substring(textExpression, SqlExpressionBuilder.Const(1), TextLen(searchSubstring));

            var startsWithFunctionCopy = SqlExpressionBuilder.Eq(startSubstring2, searchSubstring);

            startsWithFunctionCopy.Accept(this);
        }

        private void VisitIsNaNFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters.First();
            // The argument is cast to REAL before it is compared with the NaN constant.
            var asReal = SqlExpressionBuilder.Cast(x, "REAL", null);
            var isNaN = SqlExpressionBuilder.Eq(asReal, NaN);
            isNaN.Accept(this);
        }

        private void VisitIsInfFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters.First();
            // Unlike IS_NAN, the argument is compared with the two infinity constants without a
            // cast.
            var isInfExpression = SqlExpressionBuilder.Or(SqlExpressionBuilder.Eq(x, PositiveInfinity),
                SqlExpressionBuilder.Eq(x, NegativeInfinity));
            isInfExpression.Accept(this);
        }

        private void VisitFromHexFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters.First();
            // STRTOL with base 16 reads hexadecimal text as a number, so "ff" gives 255; typed
            // Long.
            var fromHexFunctionCopy = SqlQueryFactory.CreateFunctionCall("STRTOL",
                new List<SqlExpression>() { x, SqlExpressionBuilder.Const(16) }, DataValueType.Long);
            fromHexFunctionCopy.Accept(this);
        }

        private void VisitACosHFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters.First();
            // ACOSH(x) = LN(x + SQRT(x * x - 1)); x = 1 gives LN(1) = 0.
            var acosh = Ln(SqlExpressionBuilder.Add(x, Sqrt(SqlExpressionBuilder.Sub(SqlExpressionBuilder.Mul(x, x), SqlExpressionBuilder.Const(1)))));
            // Visit is called directly: acosh is an LN call, so the function-call overload runs,
            // finds no custom name and copies it through the base visitor onto the stack.
            Visit(acosh);
        }

        private void VisitDateFunction(SqlFunctionCall sqlFunctionCall)
        {
            var year = sqlFunctionCall.Parameters[0];
            var month = sqlFunctionCall.Parameters[1];
            var day = sqlFunctionCall.Parameters[2];
            // Builds CAST(year || '-' || month || '-' || day AS DATE), with each part cast to TEXT
            // by ConcatMany.
            var dateFunctionCopy = SqlExpressionBuilder.Cast(ConcatMany(year, SqlExpressionBuilder.Const("-"), month, SqlExpressionBuilder.Const("-"), day), "DATE", null);

            dateFunctionCopy.Accept(this);
        }

        private void VisitDateFromUnixDateFunction(SqlFunctionCall sqlFunctionCall)
        {
            var date = sqlFunctionCall.Parameters.First();
            // Adds the day count to the epoch text and casts the result to DATE: 1 gives the day
            // after the epoch.
            var dateFunction = SqlExpressionBuilder.Cast(
                DateAdd(SqlExpressionBuilder.Const("days"), date, SqlExpressionBuilder.Const("1970-01-01")), "DATE", null);
            dateFunction.Accept(this);
        }
        private void VisitASinHFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters.First();
            // ASINH(x) = LN(x + SQRT(x * x + 1)); x = 0 gives LN(1) = 0. Visited directly, as in
            // ACOSH.
            var expression = SqlExpressionBuilder.Add(x, Sqrt(SqlExpressionBuilder.Add(SqlExpressionBuilder.Mul(x, x), SqlExpressionBuilder.Const(1))));
            var result = Ln(expression);
            Visit(result);
        }

        private void VisitATanHFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters.First();
            // ATANH(x) = LN((1 + x) / (1 - x)) / 2: x = 0.5 gives LN(3) / 2, about 0.549. At x = 1
            // the divisor is 0, so SafeDiv returns null and so does the whole expression.
            var expression = SqlExpressionBuilder.Div(
                Ln(SafeDiv(SqlExpressionBuilder.Add(SqlExpressionBuilder.Const(1), x), SqlExpressionBuilder.Sub(SqlExpressionBuilder.Const(1), x))),
                SqlExpressionBuilder.Const(2));
            expression.Accept(this);
        }

        private void VisitCosHFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x         = sqlFunctionCall.Parameters.First();
            // COSH(x) = (EXP(x) + EXP(-x)) / 2, so x = 0 gives 1.
            var expression = SqlExpressionBuilder.Div(
                SqlExpressionBuilder.Add(Exp(x), Exp(SqlExpressionBuilder.Minus(x))),
                SqlExpressionBuilder.Const(2));
            expression.Accept(this);
        }

        private void VisitSinHFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x         = sqlFunctionCall.Parameters.First();
            // SINH(x) = (EXP(x) - EXP(-x)) / 2, so x = 0 gives 0.
            var expression = SqlExpressionBuilder.Div(
                SqlExpressionBuilder.Sub(Exp(x), Exp(SqlExpressionBuilder.Minus(x))),
                SqlExpressionBuilder.Const(2));
            expression.Accept(this);
        }

        private void VisitDivFunction(SqlFunctionCall sqlFunctionCall)
        {
            var dividend  = sqlFunctionCall.Parameters[0];
            var divisor   = sqlFunctionCall.Parameters[1];
            // Both operands are cast to INTEGER so the division is integer division: 7 and 2 give
            // 3. A zero divisor gives null through SafeDiv.
            var divCopy = SafeDiv(
                SqlExpressionBuilder.Cast(dividend, "INTEGER", null),
                SqlExpressionBuilder.Cast(divisor, "INTEGER", null));
            divCopy.Accept(this);
        }

        /// <summary>
        /// The plain quotient is taken in REAL with SafeDiv, and the CASE below supplies NaN or an
        /// infinity for the special operand pairs it lists.
        /// </summary>
        private void VisitIeeeDivideFunction(SqlFunctionCall sqlFunctionCall)
        {
            var dividend = sqlFunctionCall.Parameters[0];
            var divisor       = sqlFunctionCall.Parameters[1];
            var divQuotient    = SafeDiv(
                SqlExpressionBuilder.Cast(dividend, "REAL", null),
                SqlExpressionBuilder.Cast(divisor, "REAL", null));
            // The first argument is the ELSE value, and the WHEN branches are tested in order, so
            // 0 / 0 gives NaN before the a / 0 branches are reached. 5 / 0 gives +Infinity, -5 / 0
            // gives -Infinity, and 6 / 3 falls through to the ELSE value 2.
            var ieeeQuotient = SqlExpressionBuilder.Case(
                divQuotient,
                (SqlExpressionBuilder.And( // 0 / 0
                    SqlExpressionBuilder.Eq(dividend, SqlExpressionBuilder.Const(0)),
                    SqlExpressionBuilder.Eq(divisor, SqlExpressionBuilder.Const(0))),
                    NaN),
                (SqlExpressionBuilder.And( // 0 / NaN
                    SqlExpressionBuilder.Eq(dividend, SqlExpressionBuilder.Const(0)),
                    SqlExpressionBuilder.Eq(divisor, NaN)),
                    NaN),
                (SqlExpressionBuilder.And( // NaN / NaN
                    SqlExpressionBuilder.Eq(dividend, NaN),
                    SqlExpressionBuilder.Eq(divisor, NaN)),
                    NaN),
                (SqlExpressionBuilder.And( // x / (+Infinity or -Infinity)
                    SqlExpressionBuilder.Or(
                        SqlExpressionBuilder.Eq(dividend, PositiveInfinity),
                        SqlExpressionBuilder.Eq(dividend, NegativeInfinity)),
                    SqlExpressionBuilder.Or(
                        SqlExpressionBuilder.Eq(divisor, PositiveInfinity),
                        SqlExpressionBuilder.Eq(divisor, NegativeInfinity))),
                    NaN),
                (SqlExpressionBuilder.And( // (+Infinity) / a | a > 0
                    SqlExpressionBuilder.Eq(dividend, PositiveInfinity),
                    SqlExpressionBuilder.Gt(divisor, SqlExpressionBuilder.Const(0))),
                    PositiveInfinity),
                (SqlExpressionBuilder.And( // (+Infinity) / a | a < 0
                    SqlExpressionBuilder.Eq(dividend, PositiveInfinity),
                    SqlExpressionBuilder.Lt(divisor, SqlExpressionBuilder.Const(0))),
                    NegativeInfinity),
                (SqlExpressionBuilder.And( // (-Infinity) / a | a > 0
                    SqlExpressionBuilder.Eq(dividend, NegativeInfinity),
                    SqlExpressionBuilder.Gt(divisor, SqlExpressionBuilder.Const(0))),
                    NegativeInfinity),
                (SqlExpressionBuilder.And( // (-Infinity) / a | a < 0
                    SqlExpressionBuilder.Eq(dividend, NegativeInfinity),
                    SqlExpressionBuilder.Lt(divisor, SqlExpressionBuilder.Const(0))),
                    PositiveInfinity),
                (SqlExpressionBuilder.And( // a / 0 | a > 0
                    SqlExpressionBuilder.Gt(dividend, SqlExpressionBuilder.Const(0)),
                    SqlExpressionBuilder.Eq(divisor, SqlExpressionBuilder.Const(0))),
                    PositiveInfinity),
                (SqlExpressionBuilder.And( // a / 0 | a < 0
                    SqlExpressionBuilder.Lt(dividend, SqlExpressionBuilder.Const(0)),
                    SqlExpressionBuilder.Eq(divisor, SqlExpressionBuilder.Const(0))),
                    NegativeInfinity)
                );
            ieeeQuotient.Accept(this);
        }

        private void VisitSafeDivideFunction(SqlFunctionCall sqlFunctionCall)
        {
            var dividend = sqlFunctionCall.Parameters[0];
            var divisor       = sqlFunctionCall.Parameters[1];
            // No casts here: the arguments keep their own types, and a zero divisor gives null.
            var divCopy = SafeDiv(dividend, divisor);
            divCopy.Accept(this);
        }

        private void VisitTanHFunction(SqlFunctionCall sqlFunctionCall)
        {
            var x = sqlFunctionCall.Parameters.First();
            // ELSE 0 covers x = 0, and a null x as well, since every comparison with null is
            // false. Beyond 32 in either direction the result is fixed at 1 or -1. The positive
            // branch uses EXP(-2x) and the negative branch EXP(2x), so the exponent is always
            // negative and EXP never exceeds 1. x = 1 gives (1 - 0.1353) / (1 + 0.1353), about
            // 0.7616.
            var tanh = SqlExpressionBuilder.Case(
                SqlExpressionBuilder.Const(0),
                (SqlExpressionBuilder.Gt(x, SqlExpressionBuilder.Const(32)),
                    SqlExpressionBuilder.Const(1)),
                (SqlExpressionBuilder.Lt(x, SqlExpressionBuilder.Const(-32)),
                    SqlExpressionBuilder.Const(-1)),
                (SqlExpressionBuilder.Gt(x, SqlExpressionBuilder.Const(0)),
                SqlExpressionBuilder.Div(
                        SqlExpressionBuilder.Sub(
                            SqlExpressionBuilder.Const(1),
                            Exp(SqlExpressionBuilder.Mul(SqlExpressionBuilder.Const(-2), x))),
                        SqlExpressionBuilder.Add(
                            SqlExpressionBuilder.Const(1),
                            Exp(SqlExpressionBuilder.Mul(SqlExpressionBuilder.Const(-2), x))))),
                (SqlExpressionBuilder.Lt(x, SqlExpressionBuilder.Const(0)),
                    SqlExpressionBuilder.Div(
                        SqlExpressionBuilder.Sub(
                            Exp(SqlExpressionBuilder.Mul(SqlExpressionBuilder.Const(2), x)),
                            SqlExpressionBuilder.Const(1)),
                        SqlExpressionBuilder.Add(
                            Exp(SqlExpressionBuilder.Mul(SqlExpressionBuilder.Const(2), x)),
                            SqlExpressionBuilder.Const(1))))
            );
            tanh.Accept(this);
        }

        private void VisitRegexpContainsFunction(SqlFunctionCall sqlFunctionCall)
        {
            var text = sqlFunctionCall.Parameters[0];
            var regex = sqlFunctionCall.Parameters[1];
            // True when the regex matches at least once: for text "abc" and regex "b",
            // REGEXP_COUNT is 1.
            var regexContains = SqlExpressionBuilder.Gt(RegexpCount(text, regex), SqlExpressionBuilder.Const(0));
            regexContains.Accept(this);
        }
    }
}
