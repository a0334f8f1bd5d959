using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Visitors
{
    /// <summary>
    /// Finds column pairs in a JOIN condition.
    /// </summary>
    internal sealed class ColumnPairFinder : SqlQueryWalker
    {
        private readonly string leftTableName;
        /// <summary>
        /// Each pair is stored with the column from the named table first and the other column
        /// second.
        /// </summary>
        private readonly List<ValueTuple<SqlColumnName, SqlColumnName>> columnPairs = new List<ValueTuple<SqlColumnName, SqlColumnName>>();

        private ColumnPairFinder(string leftTableName)
        {
            this.leftTableName = leftTableName;
        }

        /// <summary>
        /// Finds column pairs in a JOIN condition.
        /// </summary>
        /// <param name="leftTableName">Left table of the JOIN operation that contains the condition.</param>
        /// <param name="joinCondition">JOIN condition with column pairs to find.</param>
        public static List<ValueTuple<SqlColumnName, SqlColumnName>> FindPairs(string leftTableName, SqlExpression joinCondition)
        {
            var pairFinder = new ColumnPairFinder(leftTableName);
            // Only relational comparisons whose two sides are both plain columns are collected;
            // other relational forms throw.
            joinCondition.Accept(pairFinder);
            return pairFinder.columnPairs;
        }

        /// <summary>
        /// Visits a <see cref="SqlBinaryExpression"/>.
        /// </summary>
        /// <param name="binaryOperatorExpression">The <see cref="SqlBinaryExpression"/>.</param>
        public override void Visit(SqlBinaryExpression binaryOperatorExpression)
        {
            // Non-relational nodes, such as AND, are walked into so that every comparison in a
            // chain like a = b AND c = d is collected.
            if (!binaryOperatorExpression.IsRelational)
            {
                base.Visit(binaryOperatorExpression);
                return;
            }

            if (binaryOperatorExpression.Left is SqlColumnName left && binaryOperatorExpression.Right is SqlColumnName right)
            {
                // The column whose table name equals the given name goes first; in every other
                // case the sides are swapped, so a comparison that names neither table still
                // yields a pair.
                columnPairs.Add(left.TableName == leftTableName ? (left, right) : (right, left));
                return;
            }

            // A relational comparison with anything other than two columns, such as a = 5, ends
            // the search with NotSupported rather than being skipped.
            throw ExceptionHelper.NotSupported("Unsupported JOIN condition.");
        }
    }
}
