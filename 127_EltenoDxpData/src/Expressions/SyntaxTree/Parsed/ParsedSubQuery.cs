/*
 * Represents a parenthesized SELECT used as a table source. Construction enforces that the
 * subquery and each of its select columns can be referred to by name from outside. Its height is
 * one more than the inner query's. It prints as the query wrapped in indented parentheses followed
 * by the alias, and visitors reach it through AcceptCore's call back to Visit(this).
 */
using System;
using System.Text;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    sealed class ParsedSubQuery : ParsedTableDefinition
    {
        private readonly ParsedSelectStatement query;

        /// <summary>
        /// Creates a new ParsedSubQuery
        /// </summary>
        /// <param name="query">the query to execute</param>
        /// <param name="alias">the alias to which the subquery will be referenced</param>
        /// <exception cref="ExpressionParseException">if a query with no alias is provided</exception>
        public ParsedSubQuery(ParsedSelectStatement query, ParsedAlias alias) : base(alias, 1 + query.Height)
        {
            // A missing alias, or one whose name is null or empty, is rejected with an
            // ExpressionParseException that carries a localized user message.
            if ((alias == null) || String.IsNullOrEmpty(alias.Name))
            {
                Exception cause = ExceptionHelper.SetUserMessage(new ExpressionParseException("A subquery needs to have an alias"), Resources.Expression_SubQueryLackingAlias, query);
                throw cause;
            }

            // The first column whose ImplicitAlias is null or empty stops construction with an
            // ExpressionParseException, and the message includes that column's text.
            foreach (var columnObject in query.SelectClause.Columns)
            {
                if (String.IsNullOrEmpty(columnObject.ImplicitAlias))
                {
                    Exception cause = ExceptionHelper.SetUserMessage(new ExpressionParseException(Localization.FormatInvariant("The expression '{0}' needs to have an alias to be referrable outside the subquery", columnObject.ToString())), Resources.Expression_SelectExpressionUnreachableOutsideSubQuery, columnObject);
                    throw cause;
                }
            }

            this.query = query;
        }

        public ParsedSelectStatement Query
        {
            get
            {
                return query;
            }
        }

        /// <summary>
        /// Builds a fresh subquery over the same query instead of changing this one, so the alias
        /// and column checks run again.
        /// </summary>
        public override ParsedTableDefinition As(String alias)
        {
            return new ParsedSubQuery(query, new ParsedAlias(alias));
        }

        /// <summary>
        /// Layout: a newline, then '(', then the query on a new line one indent deeper, then a
        /// newline and ')' at the original indent. The sealed base PrettyPrint then appends the
        /// alias.
        /// </summary>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            context.NewLineAndIndent(resultStringBuilder);
            resultStringBuilder.Append('(');
            context.IncreaseIndent();
            context.NewLineAndIndent(resultStringBuilder);
            Query.PrettyPrint(context, resultStringBuilder);
            context.DecreaseIndent();
            context.NewLineAndIndent(resultStringBuilder);
            resultStringBuilder.Append(')');
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
