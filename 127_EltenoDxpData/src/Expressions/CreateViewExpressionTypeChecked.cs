using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Expressions
{
    /// <summary>
    /// A type-checked create view expression. Call <see cref="TypeCheckedAndExecutableExpression{T}.CreateExecutableExpression()"/> to create a version that can be executed
    /// against storage.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal sealed class CreateViewExpressionTypeChecked : TypeCheckedAndExecutableExpression<TypeCheckedCreateViewExpression>
    {
        /// <summary>
        /// Type-checked create view expression. Its view name and column names come from the parsed
        /// tree, and its column properties come from the typechecked query.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal CreateViewExpressionTypeChecked(TypeCheckedCreateViewExpression typeCheckedAst, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
            : base(typeCheckedAst, originalExpressionGenerator, usedPreprocessorVariables)
        {
        }

        /// <summary>
        /// Gets the name of the view created by this expression.
        /// </summary>
        public string ViewName => TypecheckedSyntaxTree.Parsed.ViewName;

        /// <summary>
        /// Gets the column names for the view.
        /// </summary>
        public ImmutableList<string> ViewColumnNames => TypecheckedSyntaxTree.Parsed.ViewColumnNames;

        /// <summary>
        /// Gets the properties for the columns created through this expression.
        /// </summary>
        public ImmutableList<ImmutableDataColumnProperties> ColumnProperties => TypecheckedSyntaxTree.Query.Select.Properties;

        /// <summary>
        /// Gets column origins for the order of columns created by this expression.
        /// </summary>
        public ImmutableList<ColumnOrigin> ColumnOrigins => TypecheckedSyntaxTree.Query.Select.ColumnOrigins;

        public IList<ColumnExpressionTypeChecked> ColumnExpressions
        {
            // Each read builds a new list of wrappers, one per select column. Each wrapper gets no
            // preprocessor variables, and its text comes from that column's own ToString.
            get
            {
                List<ColumnExpressionTypeChecked> result = new List<ColumnExpressionTypeChecked>();
                foreach (TypecheckedColumnExpression columnExpression in TypecheckedSyntaxTree.Query.Select.Columns)
                {
                    // This goes through the ColumnExpressionTypeChecked constructor, so a
                    // hierarchy reference in the select list throws here.
                    result.Add(new ColumnExpressionTypeChecked(columnExpression, columnExpression.ToString, UsedPreprocessorVariables.None));
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the columns referenced by this expression, except those used by unpivot.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Set<ParsedColumnObject> ColumnNamesExceptUnpivot
        {
            get
            {
                var visitor = new Visitors.Parsed.AllColumnsExceptUnpivotFinder();
                TypecheckedSyntaxTree.Accept(visitor);
                return visitor.Columns;
            }
        }

        /// <summary>
        /// A query without a group by clause has a null GroupBy.
        /// </summary>
        internal bool HasGroupBy => TypecheckedSyntaxTree.Query.GroupBy != null;

        /// <summary>
        /// Create a create view expression from a query expression.
        /// </summary>
        ///
        /// <param name="viewName">the name of the view created by the resulting create view expression.</param>
        /// <param name="query">the query that make up the body of the resulting create view expression.</param>
        public static CreateViewExpressionTypeChecked CreateFromQuery(string viewName, QueryExpressionTypeChecked query)
        {
            // Casting to the base type exposes TypecheckedSyntaxTree, whose parsed form becomes
            // the body of the new view.
            var parsedAst = new ParsedCreateViewExpression(viewName, ((TypecheckedExpression<TypecheckedSelectStatement>)query).TypecheckedSyntaxTree.Parsed);

            var typecheckedAst = new TypeCheckedCreateViewExpression(parsedAst, ((TypecheckedExpression<TypecheckedSelectStatement>)query).TypecheckedSyntaxTree);

            // The view's text is regenerated from the new parsed tree, while the query's
            // preprocessor variables are kept.
            return new CreateViewExpressionTypeChecked(typecheckedAst, parsedAst.ToString, query.UsedPreprocessorVariables);
        }

        internal void ValidateFunctionCalls(bool isGroupBy)
        {
            TypecheckedSyntaxTree.Accept(new ValidateFunctionCalls(isGroupBy));
        }

        /// <summary>
        /// Stops at the first column that aggregates. Each call rebuilds the column wrappers.
        /// </summary>
        internal bool ContainsAggregationMethod()
        {
            foreach (ColumnExpressionTypeChecked expression in this.ColumnExpressions)
            {
                if (expression.ContainsAggregationMethod())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each result column name to its properties (item 1) and its column origin (item 2).
        /// </summary>
        [DoNotUseOutsideAssembly]
        /// <returns>
        /// unpivot column name -> item 1 : data properties
        /// </returns>
        internal Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>
            CreateUnpivotColumnDefinitions()
        {
            var definitions = new Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>();
            // use raw column name as result name, but always use alias if available
            foreach (TypecheckedColumnExpression column in TypecheckedSyntaxTree.Query.Select.Columns)
            {
                // Unpivot output must select plain column objects. Any other kind of column
                // expression means the tree was not produced as expected.
                var realColumn = column as SyntaxTree.Typechecked.TypecheckedColumnObject;
                if (realColumn == null)
                {
                    throw new InvalidOperationException("Unpivot expression generated with unexpected syntax tree.");
                }
                string resultName = realColumn.Alias != null
                    ? realColumn.Alias.Parsed.Name
                    : realColumn.Parsed.QualifiedColumnName.Name;

                // The first column with a given name wins, and later duplicates are skipped
                // without error. For example, aliases "A", "A", "B" give two entries.
                if (!definitions.ContainsKey(resultName))
                {
                    definitions.Add(resultName, new Pair<ImmutableDataColumnProperties, ColumnOrigin>(realColumn.Properties, realColumn.ColumnOrigin));
                }
            }

            return definitions;
        }
    }
}
