/*
 * Collects the names of columns that the Select part of a select statement uses outside any
 * aggregation. Descent goes only through function calls whose method category is ColumnMethod.
 * Function calls of any other category, for example aggregations, stop the walk, so the columns
 * inside them are not collected. Names gather in a set that a caller reads through Columns.
 */
using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Finds all used column that are not inside an aggregation function. Start visiting at TypecheckedSelectStatement.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ColumnsNotInsideAggregationMethodFinder : TypecheckedSqlAstVisitor
    {
        /// <summary>
        /// A set, so a column referenced several times is stored once.
        /// </summary>
        private readonly Set<string> columns = new Set<string>();

        private readonly bool includeColumnPropertyColumns;

        public ColumnsNotInsideAggregationMethodFinder(bool includeColumnPropertyColumns)
        {
            this.includeColumnPropertyColumns = includeColumnPropertyColumns;
        }

        public Set<string> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Only the Select list is visited; any other clause of the statement is ignored.
        /// </summary>
        public override void Visit(TypecheckedSelectStatement ss)
        {
            ss.Select.Accept(this);
        }

        public override void Visit(TypecheckedFunctionCall fc)
        {
            // When the flag is false, calls to ColumnProperty, DocumentProperty or
            // AnalysisProperty are skipped whole, matched case-insensitively, so
            // "columnproperty(...)" is skipped too.
            if (!includeColumnPropertyColumns && fc.Parsed.FunctionName.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (!includeColumnPropertyColumns &&
                (fc.Parsed.FunctionName.Equals("DocumentProperty", StringComparison.OrdinalIgnoreCase) ||
                 fc.Parsed.FunctionName.Equals("AnalysisProperty", StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // Category is compared by reference identity against the shared ColumnMethod instance.
            if (ReferenceEquals(fc.ImplementationMethod.MethodCategory, DataMethodCategory.ColumnMethod))
            {
                foreach (TypecheckedColumnExpression arg in fc.Arguments)
                {
                    arg.Accept(this);
                }
            }
        }

        public override void Visit(TypecheckedColumnObject column)
        {
            // Only the Name part of the qualified column name is stored, so equal names from
            // different qualifiers collapse into one entry.
            columns.Add(column.Parsed.QualifiedColumnName.Name);
        }
    }
}
