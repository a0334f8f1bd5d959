/*
 * Turns a SQL query tree into a request URL with query options instead of SQL text. The select
 * clause writes the base URL and a select= column list, and the from clause writes nothing. The
 * where clause becomes &$filter=, with eq, ne, ge, le, gt and lt comparisons against fields/
 * paths. DISTINCT, ORDER BY, relational operators outside the six listed, and null booleans throw
 * NotSupportedException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Elteno.Dxp.Data.Access.Query;
using static Elteno.Dxp.Data.Access.Query.SqlQueryFormatter;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
    internal class SharepointQueryFormatter : SqlQueryFormatterVisitor
    {
        /// <summary>
        /// Written at the start of every select clause, ahead of any column list and filter.
        /// </summary>
        private readonly string baseUrl;

        public SharepointQueryFormatter(string baseUrl)
            : base(
                identifierEscapeCharacter: IdentifierEscapeCharacterType.DoubleQuote,
                stringLiteralEscapeCharacter: StringLiteralEscapeCharacterType.DoubleQuote,
                formatting: Formatting.None)
        {
            this.baseUrl = baseUrl;
        }

        public override void Visit(SqlSelectClause selectClause)
        {
            // Checked before anything is written, so a DISTINCT query fails with no partial
            // output.
            if (selectClause.Distinct)
            {
                throw new System.NotSupportedException("The SharePoint API does not support DISTINCT SELECT clauses.");
            }
            this.Append(this.baseUrl);
            // With no columns, only the base URL is written and no select= part follows.
            if (selectClause.Columns.Count > 0)
            {
                this.AppendLeftParenthesis();
                this.Append("select=");
                this.AppendColumnReferences(selectClause.Columns);
                this.AppendRightParenthesis();
            }
        }

        public override void Visit(SqlColumnName columnName)
        {
            string columnNameString = columnName.ColumnName;

            // A column named value is replaced by its table name, and then everything up to the
            // last ¤ is dropped. For example, table A¤Title with column value gives Title. A name
            // without ¤ stays whole, because LastIndexOf returns -1 and Substring then starts at
            // 0.
            if (columnNameString == "value")
            {
                columnNameString = columnName.TableName;
            }

            columnNameString = columnNameString.Substring(columnNameString.LastIndexOf("¤", System.StringComparison.Ordinal) + 1);
            this.AppendIdentifier(columnNameString);
        }

        public override void Visit(SqlFromClause fromClause)
        {
            // Emits nothing, so no table name from the FROM clause reaches the URL.
            return;
        }

        public override void Visit(SqlWhereClause whereClause)
        {
            // The flag marks that the expression being visited sits directly under the filter, and
            // it is cleared once that expression has been written.
            this.IsDirectlyInsideWhereClause = true;
            this.Append("&$filter=");
            this.AppendLeftParenthesis();
            whereClause.Expression.Accept(this);
            this.AppendRightParenthesis();
            this.IsDirectlyInsideWhereClause = false;
        }

        /// <summary>
        /// IN turns into comparisons joined by or: for values 1 and 2 the output is (fields/col eq
        /// 1 or fields/col eq 2). NOT IN uses ne joined by and. The left side is visited again for
        /// each value, and an empty list writes only the parentheses.
        /// </summary>
        public override void Visit(SqlInValuesExpression sqlInValuesExpression)
        {
            var right = sqlInValuesExpression.Right;
            var rightCount = right.Count;

            this.AppendLeftParenthesis();
            foreach (var rightExpression in right)
            {
                this.AppendFieldsPrefix();
                sqlInValuesExpression.Left.Accept(this);
                this.Append(sqlInValuesExpression.Negated ? " ne " : " eq ");
                rightExpression.Accept(this);
                // Counts down so the joiner goes between values but not after the last one.
                if (--rightCount > 0)
                {
                    this.Append(sqlInValuesExpression.Negated ? " and " : " or ");
                }
            }
            this.AppendRightParenthesis();
        }

        public override void Visit(SqlBinaryExpression binaryOperatorExpression)
        {
            string op = binaryOperatorExpression.OperatorName;
            var supportedOperators = new HashSet<string>(new[] { "=", "<>", ">=", "<=", ">", "<" });
            // Non-relational operators, and relational ones with no column on either side, fall
            // through to the base formatter.
            if (binaryOperatorExpression.IsRelational)
            {
                if (!supportedOperators.Contains(op))
                {
                    throw new System.NotSupportedException("Operator '" + op + "' is not supported.");
                }

                // Only a side that is a column gets the fields/ prefix. For example, Price >= 5 is
                // written as fields/ before the Price identifier, then ge, then 5, all inside
                // parentheses.
                if (binaryOperatorExpression.Left is SqlColumnName || binaryOperatorExpression.Right is SqlColumnName)
                {
                    this.AppendLeftParenthesis();
                    AppendFieldsPrefixIfColumnNameAndAccept(binaryOperatorExpression.Left);
                    switch (op)
                    {
                        case "=": this.Append(" eq "); break;
                        case "<>": this.Append(" ne "); break;
                        case ">=": this.Append(" ge "); break;
                        case "<=": this.Append(" le "); break;
                        case ">": this.Append(" gt "); break;
                        case "<": this.Append(" lt "); break;
                    }
                    AppendFieldsPrefixIfColumnNameAndAccept(binaryOperatorExpression.Right);
                    this.AppendRightParenthesis();

                    return;
                }
            }

            base.Visit(binaryOperatorExpression);
        }

        public override void Visit(SqlTruthValue value)
        {
            if (value.Value != null)
            {
                // Booleans are written as 1 and 0, not true or false.
                this.Append(value.Value.Value ? "1" : "0");
            }
            else
            {
                throw new System.NotSupportedException("A boolean parameter should not be empty.");
            }
        }

        public override void Visit(SqlOrderByClause orderByClause)
        {
            throw new System.NotSupportedException("The SharePoint API does not support ORDER BY clauses.");
        }

        /// <summary>
        /// Identifiers and string literals are URL-encoded since they land inside a query string,
        /// and literals have single quotes doubled and are then wrapped in single quotes, for example
        /// O'Neil becomes 'O%27%27Neil'.
        /// </summary>
        protected override string CustomFormatIdentifier(string value)
        {
            return WebUtility.UrlEncode(value);
        }

        protected override string CustomFormatStringLiteral(string value)
        {
            return Localization.FormatInvariant("'{0}'", WebUtility.UrlEncode(value.Replace("'", "''")));
        }

        protected override void AppendColumnReferences(IList<SqlColumnReference> columnReferences)
        {
            // Columns are separated by commas, with none after the last. Each column's expression
            // is visited, so plain columns go through the value and ¤ renaming in
            // Visit(SqlColumnName).
            var columnCount = columnReferences.Count;
            foreach (var columnReference in columnReferences)
            {
                columnReference.Expression.Accept(this);
                if (--columnCount > 0)
                {
                    this.Append(",");
                }
            }
        }

        private void AppendFieldsPrefix() 
        {
            Append("fields/");
        }

        /// <summary>
        /// Used for both sides of a comparison, so literals and other non-column expressions are
        /// written without the fields/ prefix.
        /// </summary>
        private void AppendFieldsPrefixIfColumnNameAndAccept(SqlExpression exp)
        {
            if (exp is SqlColumnName)
            {
                AppendFieldsPrefix();
            }

            exp.Accept(this);
        }
	}
}
