/*
 * Turns a SqlQuery tree into SQL-92 text for an ODBC data source by walking the tree with a
 * visitor that appends to one StringBuilder. FormatQuery builds a fresh private Formatter from the
 * injected dialect pieces, lets the query accept it, and returns the accumulated text. The
 * Formatter writes clause keywords, operators and punctuation itself. It hands casts, joins,
 * unions, function calls, literal values, types, identifiers and table or column names to the
 * injected formatters. The interface-typed formatters receive the Formatter back as an
 * IQueryFormatAppender, so their output lands in the same buffer. Tables backed by a custom query
 * are inlined as parenthesized subqueries with parameter values substituted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Odbc.Formatting;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Holds the dialect-specific collaborators for one ODBC connection style and copies them into
    /// every Formatter it creates. It keeps no per-query state of its own.
    /// </summary>
    internal class Sql92EntryQueryFormatter : IQueryFormatter
    {
        private readonly ICastFormatter castFormatter;
        private readonly IFunctionCallFormatter functionCallFormatter;
        private readonly ISetFunctionCallFormatter setFunctionCallFormatter;
        /// <summary>
        /// Decides where a row limit goes. Top writes "TOP n" right after SELECT or DISTINCT. Limit
        /// writes " LIMIT n" after the whole query. With any other value neither form is written.
        /// </summary>
        private readonly TopLimitStyle topLimitStyle;
        private readonly IJoinFormatter joinFormatter;
        private readonly TableReferenceFormatter tableReferenceFormatter;
        private readonly IdentifierFormatter identifierFormatter;
        private readonly ValueFormatter valueFormatter;
        private readonly TypeFormatter typeFormatter;
        private readonly ColumnReferenceFormatter columnReferenceFormatter;

        /// <summary>
        /// Stores the collaborators as given, without checks.
        /// </summary>
        public Sql92EntryQueryFormatter(ICastFormatter castFormatter, IFunctionCallFormatter functionCallFormatter, ISetFunctionCallFormatter setFunctionCallFormatter, TopLimitStyle topLimitStyle, IJoinFormatter joinFormatter, TableReferenceFormatter tableReferenceFormatter, IdentifierFormatter identifierFormatter, ValueFormatter valueFormatter, TypeFormatter typeFormatter, ColumnReferenceFormatter columnReferenceFormatter)
        {
            this.castFormatter = castFormatter;
            this.functionCallFormatter = functionCallFormatter;
            this.setFunctionCallFormatter = setFunctionCallFormatter;
            this.topLimitStyle = topLimitStyle;
            this.joinFormatter = joinFormatter;
            this.tableReferenceFormatter = tableReferenceFormatter;
            this.identifierFormatter = identifierFormatter;
            this.valueFormatter = valueFormatter;
            this.typeFormatter = typeFormatter;
            this.columnReferenceFormatter = columnReferenceFormatter;
        }

        /// <summary>
        /// Each call gets its own Formatter and therefore its own buffer, so text from one query
        /// never carries into the next. The query's parameters go along so that custom-query tables
        /// can substitute values, and the schema supplies the ODBC names of the tables. Result is
        /// read only after Accept returns, once the whole tree has been appended.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Internal method")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Internal method")]
        public string FormatQuery(SqlQuery query, AdapterDataSchema schema)
        {
            var formatter = new Formatter(schema, query.Parameters, castFormatter, functionCallFormatter, setFunctionCallFormatter, topLimitStyle, joinFormatter, tableReferenceFormatter, identifierFormatter,columnReferenceFormatter,valueFormatter,typeFormatter);
            query.Accept(formatter);
            return formatter.Result();
        }

        /// <summary>
        /// Visitor that renders each node type into builder, in the order the nodes are visited. It
        /// also implements IQueryFormatAppender, so the cast, join and function formatters can
        /// write text and recurse into child nodes through Append, keeping all output in this one
        /// buffer. The SELECT list is rendered by a second Formatter that shares the same
        /// collaborators.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Internal class.")]
        private class Formatter : SqlQueryWalker, IQueryFormatAppender
        {
            private const int BufferSize = 1024;
            /// <summary>
            /// The single output buffer. Every Append call, and the value, type, identifier, table
            /// and column formatters, write into it directly.
            /// </summary>
            private readonly StringBuilder builder = new StringBuilder(1024);
            private readonly AdapterDataSchema adapterDataSchema;
            private readonly SqlParameterCollection parameters;
            private readonly TableReferenceFormatter tableReferenceFormatter;
            private readonly ColumnReferenceFormatter columnReferenceFormatter;
            private readonly IdentifierFormatter idFormatter;
            private readonly ValueFormatter valueFormatter;
            private readonly TypeFormatter typeFormatter;
            private readonly IJoinFormatter joinFormatter;
            private readonly ICastFormatter castFormatter;
            private readonly IFunctionCallFormatter functionCallFormatter;
            private readonly ISetFunctionCallFormatter setFunctionCallFormatter;
            private readonly TopLimitStyle topLimitStyle;

            /// <summary>
            /// Only copies references; each new instance starts with an empty buffer.
            /// </summary>
            public Formatter(AdapterDataSchema adapterDataSchema, SqlParameterCollection parameters, ICastFormatter castFormatter, IFunctionCallFormatter functionCallFormatter, ISetFunctionCallFormatter setFunctionCallFormatter, TopLimitStyle topLimitStyle, IJoinFormatter joinFormatter, TableReferenceFormatter tableReferenceFormatter, IdentifierFormatter identifierFormatter,ColumnReferenceFormatter columnReferenceFormatter, ValueFormatter valueFormatter, TypeFormatter typeFormatter)
            {
                this.adapterDataSchema = adapterDataSchema;
                this.parameters = parameters;
                this.tableReferenceFormatter = tableReferenceFormatter;
                this.idFormatter = identifierFormatter;
                this.columnReferenceFormatter = columnReferenceFormatter;
                this.valueFormatter = valueFormatter;
                this.typeFormatter = typeFormatter;
                this.joinFormatter = joinFormatter;
                this.castFormatter = castFormatter;
                this.functionCallFormatter = functionCallFormatter;
                this.setFunctionCallFormatter = setFunctionCallFormatter;
                this.topLimitStyle = topLimitStyle;
            }

            /// <summary>
            /// Returns the text written so far. The select clause reads it after each column to
            /// collect that column's text from its helper formatter.
            /// </summary>
            public string Result()
            {
                return builder.ToString();
            }

            public override void Visit(SqlQuery query)
            {
                // The base walk writes the query's clauses first, so with the Limit style the
                // limit is appended after everything the walk wrote. For example, a TopClause of
                // 10 gives "SELECT ... FROM ... LIMIT 10".
                base.Visit(query);

                if(topLimitStyle == TopLimitStyle.Limit)
                {
                    if(query.SelectClause.TopClause.HasValue)
                    {
                        Append(" LIMIT " + query.SelectClause.TopClause.Value.ToString());
                    }
                }

            }

            public override void Visit(SqlSelectClause selectClause)
            {
                // Writes "SELECT ", an optional "DISTINCT ", and then, for the Top style, "TOP n "
                // using the invariant culture. So TOP 5 with DISTINCT yields "SELECT DISTINCT TOP
                // 5 ".
                Append("SELECT ");

                if(selectClause.Distinct)
                {
                    Append("DISTINCT ");
                }

                if(topLimitStyle == TopLimitStyle.Top)
                {
                    if(selectClause.TopClause.HasValue)
                    {
                        Append("TOP ");
                        Append(selectClause.TopClause.Value.ToString(CultureInfo.InvariantCulture));
                        Append(" ");
                    }
                }

                // Each column is rendered into this separate formatter so that its text can be
                // placed after the comma, which has to reach this builder first. The helper is
                // cleared after each column so texts do not accumulate. For example, columns A and
                // B give "SELECT A,B", with A and B written as the helper rendered them and joined
                // by a bare comma.
                var formatter = new Formatter(this.adapterDataSchema, this.parameters, castFormatter, functionCallFormatter, setFunctionCallFormatter, topLimitStyle, joinFormatter, tableReferenceFormatter, this.idFormatter, columnReferenceFormatter, valueFormatter, typeFormatter);
                bool first = true;
                foreach(var column in selectClause.Columns)
                {
                    column.Accept(formatter);
                    if(!first)
                        Append(",");
                    Append(formatter.Result());
                    formatter.Clear();
                    first = false;
                }
            }

            public override void Visit(SqlFromClause fromClause)
            {
                // Only the keyword is written here. The table references and joins come from the
                // base walker dispatching back into this visitor's overrides.
                Append(" FROM ");
                base.Visit(fromClause);
            }

            public override void Visit(SqlWhereClause whereClause)
            {
                // The keyword carries its own leading space so that it follows the FROM text
                // directly. Only the predicate tree is visited after it.
                Append(" WHERE ");
                whereClause.Expression.Accept(this);
            }

            public override void Visit(SqlGroupByClause groupByClause)
            {
                Append(" GROUP BY ");
                bool first = true;
                // Items are separated by ", ". Each item goes through the SqlColumnReference
                // override and so appears in parentheses, for example "GROUP BY (x), (y)".
                foreach (SqlColumnReference expr in groupByClause.Columns)
                {
                    if(!first)
                        Append(", ");
                    first = false;
                    expr.Accept(this);
                }
            }

            public override void Visit(SqlOrderByClause orderByClause)
            {
                Append(" ORDER BY ");

                bool first = true;
                // Items are separated by ", ". Each specification appends its own direction
                // keyword, padded with spaces.
                foreach (var expr in orderByClause.OrderedColumns)
                {
                    if(!first)
                        Append(", ");
                    first = false;
                    expr.Accept(this);
                }
            }

            public override void Visit(SqlOrderBySpecification orderBySpecification)
            {
                // The column is written as a plain identifier through the identifier formatter,
                // not as a table-qualified column. For example, Name ascending and Id descending
                // produce " ORDER BY Name ASC , Id DESC ", apart from identifier quoting. Any
                // SortOrder other than these two cases throws EnumNotImplementedException.
                AppendIdentifier(orderBySpecification.Column);
                switch(orderBySpecification.SortOrder)
                {
                    default:
                        throw new EnumNotImplementedException<SqlOrderBySpecification.SortOrdering>(orderBySpecification.SortOrder, "Visit");
                    case SqlOrderBySpecification.SortOrdering.Ascending:
                        Append(" ASC ");
                        break;
                    case SqlOrderBySpecification.SortOrdering.Descending:
                        Append(" DESC ");
                        break;
                }
            }

            public override void Visit(SqlHavingClause havingClause)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlNotExpression notExpression)
            {
                // The operand is always parenthesized so that NOT covers the whole expression. NOT
                // over a AND b gives "NOT ((a AND b))", because the binary expression adds its own
                // parentheses.
                Append("NOT (");
                notExpression.Expression.Accept(this);
                Append(")");
            }

            public override void Visit(SqlUnaryMinusExpression unaryMinusExpression)
            {
                // Parenthesizing the operand keeps nested negations apart. A minus over a minus
                // gives "-(-(x))" instead of "--x", which SQL would read as the start of a line
                // comment.
                Append("-(");
                unaryMinusExpression.Expression.Accept(this);
                Append(")");
            }

            public override void Visit(SqlIsExpression sqlIsExpression)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlIsNotExpression sqlIsNotExpression)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlIsNullExpression sqlIsNullExpression)
            {
                // The operand is written first and the postfix test follows it. A binary operand
                // keeps its own parentheses, for example "(a + b) IS NULL".
                sqlIsNullExpression.Expression.Accept(this);
                Append(" IS NULL");
            }

            public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
            {
                sqlIsNotNullExpression.Expression.Accept(this);
                Append(" IS NOT NULL");
            }

            public override void Visit(SqlInQueryExpression sqlInQueryExpression)
            {
                // The left side comes first, then an optional NOT, then the subquery side inside
                // parentheses, for example "x NOT IN (...)".
                sqlInQueryExpression.Left.Accept(this);
                if (sqlInQueryExpression.Negated)
                {
                    Append(" NOT");
                }
                Append(" IN (");
                sqlInQueryExpression.Right.Accept(this);
                Append(")");
            }

            public override void Visit(SqlInValuesExpression sqlInValuesExpression)
            {
                sqlInValuesExpression.Left.Accept(this);
                if (sqlInValuesExpression.Negated)
                {
                    Append(" NOT");
                }
                Append(" IN (");
                bool first = true;
                // Values are joined by a bare comma, giving for example "x IN (1,2,3)". When
                // Negated is set, NOT is inserted before IN.
                foreach (SqlExpression expr in sqlInValuesExpression.Right)
                {
                    if (!first)
                    {
                        Append(",");
                    }
                    expr.Accept(this);
                    first = false;
                }
                Append(")");
            }

            public override void Visit(SqlBetweenExpression sqlBetweenExpression)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlLikeExpression sqlLikeExpression)
            {
                sqlLikeExpression.MatchExpression.Accept(this);
                if(sqlLikeExpression.Negated)
                {
                    Append(" NOT");
                }
                Append(" LIKE ");
                // The pattern and the optional escape are visited like any other expression, so
                // literal text is rendered by the value formatter. When EscapeCharacter is null,
                // the ESCAPE part is left out.
                sqlLikeExpression.Pattern.Accept(this);

                if(sqlLikeExpression.EscapeCharacter != null)
                {
                    Append(" ESCAPE ");
                    sqlLikeExpression.EscapeCharacter.Accept(this);
                }
            }

            public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                // The cast formatter writes the whole cast expression. It receives this visitor as
                // the appender it writes through.
                castFormatter.Format(sqlCastExpression, this);
            }

            public override void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
            {
                // In a simple CASE the compared expression follows CASE, each WHEN clause adds "
                // WHEN v THEN r ", and ELSE is optional. The extra spaces around the keywords keep
                // them apart from the neighbouring text.
                Append(" CASE ");
                sqlSimpleCaseExpression.Condition.Accept(this);
                foreach(SqlWhenClause whenClause in sqlSimpleCaseExpression.WhenClauses)
                {
                    whenClause.Accept(this);
                }
                if(sqlSimpleCaseExpression.ElseClause != null)
                {
                    Append("ELSE ");
                    sqlSimpleCaseExpression.ElseClause.Accept(this);
                }
                Append(" END ");
            }

            public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
            {
                // A searched CASE has no leading expression; each WHEN clause carries its own
                // condition.
                Append(" CASE ");
                foreach(SqlWhenClause whenClause in sqlSearchedCaseExpression.WhenClauses)
                {
                    whenClause.Accept(this);
                }
                if(sqlSearchedCaseExpression.ElseClause != null)
                {
                    Append("ELSE ");
                    sqlSearchedCaseExpression.ElseClause.Accept(this);
                }
                Append(" END ");
            }

            public override void Visit(SqlWhenClause sqlWhenClause)
            {
                // Shared by both CASE forms. The trailing space separates the result from the next
                // WHEN, ELSE or END.
                Append(" WHEN ");
                sqlWhenClause.Condition.Accept(this);
                Append(" THEN ");
                sqlWhenClause.Result.Accept(this);
                Append(" ");
            }

            public override void Visit(SqlRowValueExpression sqlRowValueExpression)
            {
                Append("(");
                // Components are separated by ", ", giving for example "(a, b)".
                AppendCommaSeparated(sqlRowValueExpression.Components);
                Append(")");
            }

            public override void Visit(SqlTableName tableName)
            {
                // Writes the name as a bare identifier. Catalog and schema qualification happen in
                // the SqlTableNameReference visit.
                AppendIdentifier(tableName.Name);
            }

            public override void Visit(SqlNull sqlNull)
            {
                // Padded with spaces so that NULL cannot fuse with neighbouring tokens, as in
                // "THEN NULL".
                Append(" NULL ");
            }

            public override void Visit(SqlStringValue value)
            {
                // Literal values are written by the value formatter straight into builder, without
                // going through Append.
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlIntegerValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlDecimalValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlFloatingPointValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlTruthValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlLiteralValue value)
            {
                // The generic literal is left to the base walker's handling.
                base.Visit(value);
            }

            public override void Visit(SqlDateValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlTimeValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlTimeSpanValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlDateTimeValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlBinaryValue value)
            {
                valueFormatter.Format(value, builder);
            }

            public override void Visit(SqlColumnName columnName)
            {
                // The column reference formatter receives the table name and the column name and
                // decides on qualification and quoting.
                columnReferenceFormatter.Format(builder, columnName.TableName, columnName.ColumnName);
            }

            public override void Visit(SqlColumnReference columnReference)
            {
                // The expression is wrapped in parentheses, and an alias follows only when it is
                // present and not redundant. Column Price with alias Price gives "(Price)" with no
                // AS. Alias Cost gives "(Price) AS Cost". Any non-column expression that has an
                // alias always gets AS.
                Append("(");
                columnReference.Expression.Accept(this);
                Append(")");
                if (!string.IsNullOrEmpty(columnReference.Alias))
                {
                    if (!(columnReference.Expression is SqlColumnName columnName) || columnName.ColumnName != columnReference.Alias)
                    {
                        Append(" AS ");
                        AppendIdentifier(columnReference.Alias);
                    }
                }

            }

            public override void Visit(SqlInnerJoinOperation innerJoinOperation)
            {
                // All join kinds and unions go to the one join formatter. It receives this visitor
                // as the appender, so the operands render into the same buffer.
                joinFormatter.Format(innerJoinOperation, this);
            }

            public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
            {
                joinFormatter.Format(leftOuterJoinOperation, this);
            }

            public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
            {
                joinFormatter.Format(rightOuterJoinOperation, this);
            }

            public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
            {
                joinFormatter.Format(fullOuterJoinOperation, this);
            }

            public override void Visit(SqlCrossJoinOperation crossJoinOperation)
            {
                joinFormatter.Format(crossJoinOperation, this);
            }

            public override void Visit(SqlUnionOperation sqlUnionOperation)
            {
                joinFormatter.Format(sqlUnionOperation, this);
            }
            public override void Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlUnpivotExpression unpivotExpression)
            {
                throw new NotImplementedException("Not implemented yet!");
            }

            public override void Visit(SqlSubquery selectSubquery)
            {
                // An expression subquery is parenthesized with no alias.
                Append("(");
                selectSubquery.Query.Accept(this);
                Append(")");
            }

            public override void Visit(SqlSubqueryTableReference subqueryTableReference)
            {
                // A derived table is a parenthesized query followed by an AS alias, which is
                // always written.
                Append("(");
                base.Visit(subqueryTableReference);
                Append(")");
                Append(" AS ");
                AppendIdentifier(subqueryTableReference.Alias);
            }

            public override void Visit(SqlSelectTableReference selectSubquery)
            {
                // The body is rendered by the base walker.
                base.Visit(selectSubquery);
            }

            public override void Visit(SqlTableNameReference tableNameReference)
            {
                string name = tableNameReference.TableName.Name;
                // Resolves the referenced name against the data schema. The lookup result goes to
                // Robustness.Validate, with a message naming the table, before tableSchema is used
                // below.
                Robustness.Validate(adapterDataSchema.DataSchema.Tables.TryGet(name, out DataTableSchema tableSchema), "Missing table schema: '" + name + "'.");

                if (tableSchema.IsCustomQuery)
                {
                    // A custom-query table is formatted with the parameters, wrapped in
                    // parentheses and always aliased, as in "(SELECT ...) AS t".
                    string query = FormatCustomQuery(tableSchema.CustomQuery, this.parameters);
                    Append("(");
                    Append(query);
                    Append(")");
                    Append(" AS ");
                    AppendIdentifier(tableNameReference.Alias);
                }
                else
                {
                    // A physical table passes its ODBC catalog, schema and table attributes to the
                    // table reference formatter. AS is added only when the alias differs from the
                    // stored ODBC table name: Orders with alias Orders gets no AS, and alias o
                    // gives "... AS o". The comparison is ordinal, so alias "orders" still gets
                    // AS.
                    this.tableReferenceFormatter.Format(builder,tableSchema.Attributes["ODBC.TableCatalog"], tableSchema.Attributes["ODBC.SchemaName"], tableSchema.Attributes["ODBC.TableName"]);
                    if(tableSchema.Attributes["ODBC.TableName"] != tableNameReference.Alias)
                    {
                        Append(" AS ");
                        AppendIdentifier(tableNameReference.Alias);
                    }
                }
            }
            
            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                // Scalar function calls and set-function calls are rendered entirely by their own
                // formatters, which write through this appender.
                functionCallFormatter.TryFormat(sqlFunctionCall, this);
            }

            public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
            {
                this.setFunctionCallFormatter.TryFormat(sqlSetFunctionCall, this);
            }

            public override void Visit(SqlBitType type)
            {
                // Each SQL type node is rendered by the type formatter directly into builder, for
                // example as the target of a cast.
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlCharType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlVarcharType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlIntegerType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlLongType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlFloatType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlDoubleType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlNumericType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlDecimalType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlDateTimeType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlDateType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlTimeType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlTimeSpanType type)
            {
                typeFormatter.Format(type, builder);
            }

            public override void Visit(SqlBinaryExpression binaryOperatorExpression)
            {
                // Every binary operation is fully parenthesized, so the tree's grouping survives
                // without relying on operator precedence: (a + b) * c gives "((a + b) * c)".
                // OperatorName is inserted verbatim between single spaces.
                Append("(");
                binaryOperatorExpression.Left.Accept(this);
                Append(" ");
                Append(binaryOperatorExpression.OperatorName);
                Append(" ");
                binaryOperatorExpression.Right.Accept(this);
                Append(")");
            }
            

            /// <summary>
            /// Appends raw text with no escaping; collaborators use it for keywords and
            /// punctuation.
            /// </summary>
            public void Append(string content)
            {
                builder.Append(content);
            }

            /// <summary>
            /// Dispatches the node back into this visitor, so collaborators render child nodes by
            /// the same rules.
            /// </summary>
            public void Append(SqlTreeNode node)
            {
                node.Accept(this);
            }

            /// <summary>
            /// Replaces any parameters in the query with their value.
            /// </summary>
            private static string FormatCustomQuery(string query, SqlParameterCollection parameters)
            {
                // A separate general formatter is used here, with double-quoted identifiers,
                // single-quoted strings, no layout, no prepared-statement placeholders and an
                // empty schema. OdbcException is thrown when TryFormatCustomQuery fails or its
                // names list comes back non-empty.
                var formatter = new SqlQueryFormatterVisitor(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, SqlQueryFormatter.PreparedStatementMode.None, (new MutableDataSchema()).AsImmutable(), parameters);
                if (!formatter.TryFormatCustomQuery(query, out IList<string> names, out IList<string> _) || names.Any())
                {
                    throw new OdbcException("Could not format custom query.");
                }
                return formatter.Result;
            }

            private void AppendCommaSeparated(IEnumerable<SqlExpression> expressions)
            {
                // The separator starts empty and becomes ", " after the first item, so three items
                // give "a, b, c" with no leading or trailing comma. An empty input writes nothing.
                string separator = string.Empty;
                foreach(var expression in expressions)
                {
                    Append(separator);
                    separator = ", ";
                    expression.Accept(this);
                }
            }

            /// <summary>
            /// Used only by the select clause, to reset its helper formatter between columns.
            /// </summary>
            private void Clear()
            {
                builder.Clear();
            }

            private void AppendIdentifier(string name)
            {
                // The rules for quoting and escaping identifiers belong to idFormatter.
                this.idFormatter.Format(builder, name);
            }
        }

    }
}
