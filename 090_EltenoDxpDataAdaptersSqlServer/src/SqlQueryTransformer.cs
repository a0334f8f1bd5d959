/*
 * Rewrites a query tree for SQL Server by running a copy visitor over it, and Transform returns
 * the rebuilt root. Each shown Visit override either pushes one node onto the shared Stack or
 * hands over to the base visit, because callers Accept a child and then Pop its replacement.
 * Columns marked with IMAGE, NTEXT or TEXT external types are wrapped in casts, while null tests
 * on bare columns keep the column uncast. SPLIT calls are expanded into a CASE built from
 * CHARINDEX, LEFT, RIGHT, LEN, REPLACE and REVERSE, and SUBSTRING calls get their third argument
 * clamped at zero.
 */
namespace Elteno.Dxp.Data.Adapters.SqlServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Access.Query.Visitors;

    /// <summary>
    /// SqlQueryTransformer adds SQL Server specific nodes to the given query.
    /// </summary>
    internal sealed class SqlQueryTransformer : CopyVisitor
    {
        /// <summary>
        /// Instances are only made by Transform, so each transformer's Stack serves a single
        /// traversal.
        /// </summary>
        private SqlQueryTransformer()
        {
        }

        public static SqlQuery Transform(SqlQuery query)
        {
            SqlQueryTransformer transformer = new SqlQueryTransformer();
            query.Accept(transformer);
            // Result is converted with as, so a root that does not rebuild to a SqlQuery yields
            // null rather than an exception.
            return transformer.Result as SqlQuery;
        }

        public override void Visit(SqlUnpivotExpression unpivotExpression)
        {
            // The input table goes through the visitor so its columns get the same rewrites, while
            // ValueColumn and PivotColumn are reused as they are and never receive casts.
            unpivotExpression.InputTable.Accept(this);
            SqlTableReference copyInputTableReference = (SqlTableReference) this.Stack.Pop();
            SqlColumnName copyValueColumn = unpivotExpression.ValueColumn;
            SqlColumnName copyPivotColumn = unpivotExpression.PivotColumn;
           
            List<SqlColumnReference> narrowedColumnsCopy = new List<SqlColumnReference>();
            // Narrowed columns are visited one at a time and popped straight away, which keeps
            // their order and lets TEXT-like columns become casts.
            foreach (SqlColumnReference narrowed in unpivotExpression.NarrowedColumns)
            {
                narrowed.Accept(this);
                narrowedColumnsCopy.Add((SqlColumnReference) this.Stack.Pop());
            }

            this.Stack.Push(SqlQueryFactory.CreateUnpivotExpression(copyInputTableReference, copyValueColumn, copyPivotColumn, narrowedColumnsCopy, unpivotExpression.Alias));
        }

        public override void Visit(SqlIsNullExpression sqlIsNullExpression)
        {
            // A bare column is put back directly instead of being visited, so an IMAGE, NTEXT or
            // TEXT column is tested for NULL without the cast that Visit(SqlColumnName) would add;
            // any other operand goes through the base visit.
            if (sqlIsNullExpression.Expression is SqlColumnName columnName)
            {
                this.Stack.Push(SqlQueryFactory.CreateIsNullExpression(columnName, sqlIsNullExpression.ExpectedType));
                return;
            }

            base.Visit(sqlIsNullExpression);
        }

        public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
        {
            // Same rule as for IS NULL: a bare column skips the cast rewrite, and anything else is
            // visited normally.
            if (sqlIsNotNullExpression.Expression is SqlColumnName columnName)
            {
                this.Stack.Push(SqlQueryFactory.CreateIsNotNullExpression(columnName, sqlIsNotNullExpression.ExpectedType));
                return;
            }

            base.Visit(sqlIsNotNullExpression);
        }

        public override void Visit(SqlColumnName columnName)
        {
            // A missing ExternalDataType attribute, or a null value for it, falls to the default
            // branch and leaves the column unchanged; matching ignores case, so "ntext" and
            // "NTEXT" both lead to a cast.
            if (!columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out string externalType))
            {
                externalType = string.Empty;
            }

            switch (externalType?.ToUpperInvariant() ?? string.Empty)
            {
                case "IMAGE":
                    this.Stack.Push(SqlQueryFactory.CreateCast(columnName, "varbinary(max)", DataValueType.String));
                    break;
                case "NTEXT":
                    this.Stack.Push(SqlQueryFactory.CreateCast(columnName, "nvarchar(max)", DataValueType.String));
                    break;
                case "TEXT":
                    this.Stack.Push(SqlQueryFactory.CreateCast(columnName, "varchar(max)", DataValueType.String));
                    break;
                default:
                    // The original column node is pushed as is, so the source tree and the result
                    // tree share it.
                    this.Stack.Push(columnName);
                    break;
            }
        }

        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            switch (sqlFunctionCall.Name.ToUpperInvariant())
            {
                case "SPLIT":
                    // SPLIT is expanded only when its third argument is an integer literal between
                    // -10 and 10 other than zero, where a negative value counts fields from the
                    // end; the bound keeps the nested CHARINDEX chain from VisitSplitCallRecursive
                    // short.
                    if (sqlFunctionCall.Parameters[2] is SqlIntegerValue s && Math.Abs(s.Value) <= 10 && s.Value != 0)
                    {
                        this.VisitSplitCall(sqlFunctionCall.Parameters[0], sqlFunctionCall.Parameters[1], s.Value);
                        return;
                    }

                    // Unsupported split arguments give NULL, cast to NVARCHAR as a compromise.
                    this.Visit(SqlQueryFactory.CreateCast(SqlQueryFactory.CreateNull(), "NVARCHAR", DataValueType.String));
                    // Returning here skips base.Visit, so the original SPLIT arguments are never
                    // visited, and the freshly built NULL cast, visited through this, is the only
                    // node pushed.
                    return;

                case "SUBSTRING":
                    {
                        // Emulate a negative start value like this:
                        // if start < 0 then 0 else start
                        SqlWhenClause whenStartIsNegative = SqlQueryFactory.CreateWhenClause(
                            SqlQueryFactory.CreateLessThanExpression(
                                sqlFunctionCall.Parameters[2],
                                SqlQueryFactory.CreateValue(0L)),
                            SqlQueryFactory.CreateValue(0L));
                        // The third argument is replaced on the source node itself, so the input
                        // query also holds the CASE afterwards, and base.Visit below then handles
                        // the call with it; for example, -3 becomes 0 while 5 stays 5.
                        sqlFunctionCall.Parameters[2] = SqlQueryFactory.CreateCaseExpression(
                            new[]
                            {
                                whenStartIsNegative
                            },
                            sqlFunctionCall.Parameters[2],
                            DataValueType.String);
                        break;
                    }
            }

            // Reached for SUBSTRING and for any other function name; SPLIT always returns above.
            base.Visit(sqlFunctionCall);
        }

        /// <summary>
        /// Builds the 1-based position where field number index starts in column+delim, for use as
        /// a CHARINDEX start; index 1 gives 0, which CHARINDEX treats like 1. For "a,b,c" with ",",
        /// index 2 is CHARINDEX(',', 'a,b,c,', 0)+1 = 3 and index 3 is CHARINDEX(',', 'a,b,c,',
        /// 3)+1 = 5, the starts of "b" and "c".
        /// </summary>
        private static SqlExpression VisitSplitCallRecursive(SqlExpression columnName, SqlExpression delim, long index)
        {
            if (index == 1)
            {
                return SqlQueryFactory.CreateValue(0L);
            }

            SqlExpression prev = VisitSplitCallRecursive(columnName, delim, index - 1);
            SqlExpression delimInsertedIntoColumn = SqlQueryFactory.CreateAddExpression(
                columnName,
                delim,
                DataValueType.String);
            SqlExpression safeLength = CreateSafeLengthExpression(delim);

            return SqlQueryFactory.CreateAddExpression(
                SqlQueryFactory.CreateFunctionCall("CHARINDEX", new SqlExpression[] { delim, delimInsertedIntoColumn, prev }, DataValueType.Int),
                safeLength,
                DataValueType.Int);
        }

        /// <summary>
        /// Gives the length of the expression with trailing spaces counted and NULL as 0. SQL
        /// Server LEN drops trailing spaces, so an underscore is put on each side and 2 is taken
        /// off. For example, 'ab ' becomes '_ab _', LEN 5, result 3, and NULL becomes '__', result
        /// 0.
        /// </summary>
        private static SqlExpression CreateSafeLengthExpression(SqlExpression stringExpression)
        {
            SqlExpression protectedLength = SqlQueryFactory.CreateFunctionCall(
                "ISNULL",
                new SqlExpression[] { stringExpression, SqlQueryFactory.CreateValue(string.Empty) },
                DataValueType.String);
            protectedLength = SqlQueryFactory.CreateAddExpression(
                SqlQueryFactory.CreateValue("_"), // Avoid NULLs from LEN()
                protectedLength,
                DataValueType.String);
            protectedLength = SqlQueryFactory.CreateAddExpression(
                protectedLength,
                SqlQueryFactory.CreateValue("_"),
                DataValueType.String);
            protectedLength = SqlQueryFactory.CreateFunctionCall(
                "LEN",
                new SqlExpression[] { protectedLength },
                DataValueType.Int);
            return SqlQueryFactory.CreateSubtractExpression(protectedLength, SqlQueryFactory.CreateValue(2L), DataValueType.Int);
        }

        /// <summary>
        /// Pushes a CASE that yields field number |index| of the column split by delim, or a NULL
        /// cast to NVARCHAR when that field does not exist. A negative index reverses both strings
        /// first, counts from the start, and reverses the answer back, so -1 picks the last field.
        /// The delimiter is appended to the column (s below), so every field, the last included,
        /// ends with a delimiter.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Microsoft.Security:CA2100", Justification = "Static strings only.")]
        private void VisitSplitCall(SqlExpression columnName, SqlExpression delim, long index)
        {
            // Both arguments are visited before use so that column casts apply inside the
            // expansion; each Accept is followed by its Pop to keep the Stack balanced.
            columnName.Accept(this);
            columnName = (SqlExpression) this.Stack.Pop();
            delim.Accept(this);
            delim = (SqlExpression) this.Stack.Pop();

            if (index < 0)
            {
                delim = SqlQueryFactory.CreateFunctionCall("REVERSE", new SqlExpression[] { delim }, DataValueType.String);
                columnName = SqlQueryFactory.CreateFunctionCall("REVERSE", new SqlExpression[] { columnName }, DataValueType.String);
            }

            SqlExpression delimInsertedIntoColumn = SqlQueryFactory.CreateAddExpression(columnName, delim, DataValueType.String);

            SqlExpression safeLength = CreateSafeLengthExpression(delimInsertedIntoColumn);
            SqlExpression safeDelimLength = CreateSafeLengthExpression(delim);

            SqlExpression left;
            // First field: rightPart is all of s, and RIGHT(s, L-1) drops the first character, so
            // CHARINDEX there returns the first delimiter's position in s minus one, which is the
            // field length. For 'a,b,c,' L is 6, ',b,c,' gives 1, and LEFT yields 'a'.
            if (Math.Abs(index) == 1)
            {
                SqlFunctionCall rightPart = SqlQueryFactory.CreateFunctionCall(
                    "RIGHT",
                    new SqlExpression[] { delimInsertedIntoColumn, safeLength },
                    DataValueType.String);
                SqlExpression lengthMRight = SqlQueryFactory.CreateSubtractExpression(safeLength, SqlQueryFactory.CreateValue(1L), DataValueType.Int);
                SqlFunctionCall rightRightPart = SqlQueryFactory.CreateFunctionCall(
                    "RIGHT",
                    new SqlExpression[] { delimInsertedIntoColumn, lengthMRight },
                    DataValueType.String);
                SqlFunctionCall leftStringPosition = SqlQueryFactory.CreateFunctionCall(
                    "CHARINDEX",
                    new SqlExpression[] { delim, rightRightPart, SqlQueryFactory.CreateValue(0L) },
                    DataValueType.Int);
                // Left part from the start in the right part. No reason to be careful with the length in the left part (meaning it should never be negative).
                left = SqlQueryFactory.CreateFunctionCall("LEFT", new SqlExpression[] { rightPart, leftStringPosition }, DataValueType.String);
            }
            else
            {
                // Later fields: prevPos is the position of delimiter |index|-1 in s, RIGHT keeps
                // what follows it, and LEFT cuts at the next delimiter. For index 2 on 'a,b,c,',
                // prevPos is 2 and 6-2-1 = 3, RIGHT(s,4) is 'b,c,', CHARINDEX(',', ',c,') is 1, so
                // LEFT gives 'b'.
                SqlExpression prev = VisitSplitCallRecursive(columnName, delim, Math.Abs(index) - 1);
                SqlFunctionCall prevPos = SqlQueryFactory.CreateFunctionCall("CHARINDEX", new SqlExpression[] { delim, delimInsertedIntoColumn, prev }, DataValueType.Int);
                SqlExpression lenMPreviousMDelim =
                    SqlQueryFactory.CreateSubtractExpression(SqlQueryFactory.CreateSubtractExpression(safeLength, prevPos, DataValueType.Int), safeDelimLength, DataValueType.Int);
                // Length, from after previous delim, to (and including) the next delim.
                SqlExpression lengthPlusOneToNextDelim = SqlQueryFactory.CreateAddExpression(lenMPreviousMDelim, SqlQueryFactory.CreateValue(1L), DataValueType.Int);

                SqlFunctionCall rightInputUpToAfterPreviousDelim = SqlQueryFactory.CreateFunctionCall(
                    "RIGHT",
                    new SqlExpression[] { delimInsertedIntoColumn, lengthPlusOneToNextDelim },
                    DataValueType.String);
                SqlFunctionCall rightInputAfterPreviousDelim = SqlQueryFactory.CreateFunctionCall(
                                    "RIGHT",
                                    new SqlExpression[] { delimInsertedIntoColumn, lenMPreviousMDelim },
                                    DataValueType.String);
                SqlFunctionCall leftStringPosition = SqlQueryFactory.CreateFunctionCall(
                    "CHARINDEX",
                    new SqlExpression[] { delim, rightInputAfterPreviousDelim, SqlQueryFactory.CreateValue(0L) },
                    DataValueType.Int);
                left = SqlQueryFactory.CreateFunctionCall("LEFT", new SqlExpression[] { rightInputUpToAfterPreviousDelim, leftStringPosition }, DataValueType.String);
            }

            SqlExpression lengthOfPreviousParts = SqlQueryFactory.CreateMultiplyExpression(
                safeDelimLength,
                SqlQueryFactory.CreateValue(Math.Abs(index) - 1),
                DataValueType.Int);

            // Do slightly more stuff using the input column here, avoid doing that stuff twice (checking > 0 + actually getting the value out)
            SqlExpression lengthMinusAllPrevious = SqlQueryFactory.CreateSubtractExpression(safeLength, lengthOfPreviousParts, DataValueType.Int);
            SqlExpression safeLengthWithoutDelims = CreateSafeLengthExpression(
                SqlQueryFactory.CreateFunctionCall(
                    "REPLACE",
                    new SqlExpression[] { delimInsertedIntoColumn, delim, SqlQueryFactory.CreateValue(string.Empty) },
                    DataValueType.String));
            // For a negative index this tests the reversed column, which is NULL only when the
            // column itself is NULL.
            SqlExpression isInputNotNull = SqlQueryFactory.CreateIsNotNullExpression(columnName, DataValueType.Bool);
            // Each delimiter shortens the REPLACE result by its length, so L minus
            // delimLength*(|index|-1) exceeds the delimiter-free length only when s holds at least
            // |index| delimiters, that is, when the field exists. For 'a,b,c,' and index 3, 6-2 =
            // 4 > 3 is true; for index 4, 6-3 = 3 > 3 is false, giving NULL.
            SqlExpression doesAfterPreviousDelimExist = SqlQueryFactory.CreateGreaterThanExpression(lengthMinusAllPrevious, safeLengthWithoutDelims, DataValueType.Bool);
            SqlExpression isInputNotNullAndAfterPreviousDelimExistsAndContainsDelim =
                SqlQueryFactory.CreateAndExpression(isInputNotNull, doesAfterPreviousDelimExist, DataValueType.Bool);
            // Avoid returning anything if delimiter is empty when it's asked for.
            isInputNotNullAndAfterPreviousDelimExistsAndContainsDelim = SqlQueryFactory.CreateAndExpression(
                SqlQueryFactory.CreateNotEqualsExpression(
                    safeLengthWithoutDelims,
                    SqlQueryFactory.CreateValue(0L),
                    DataValueType.Int),
                isInputNotNullAndAfterPreviousDelimExistsAndContainsDelim,
                DataValueType.Bool);

            // The added check also yields NULL when nothing is left once delimiters are removed,
            // for example an empty column, where s is just ',' and its delimiter-free length is 0.
            SqlWhenClause isInputNotNullAndAfterPreviousDelimExistsAndContainsDelimClause = SqlQueryFactory.CreateWhenClause(
                isInputNotNullAndAfterPreviousDelimExistsAndContainsDelim,
                left);

            SqlExpression withClauses = SqlQueryFactory.CreateCaseExpression(
                new[]
                {
                    isInputNotNullAndAfterPreviousDelimExistsAndContainsDelimClause
                },
                SqlQueryFactory.CreateCast(
                    SqlQueryFactory.CreateNull(),
                    "NVARCHAR",
                    DataValueType.String), // Just cast to something.
                DataValueType.String);

            if (index < 0)
            {
                // Answer currently reversed, so reverse back.
                withClauses = SqlQueryFactory.CreateFunctionCall("REVERSE", new SqlExpression[] { withClauses }, DataValueType.String);
            }

            // This single CASE, reversed back when needed, is the node that replaces the SPLIT
            // call.
            this.Stack.Push(withClauses);
        }
    }
}
