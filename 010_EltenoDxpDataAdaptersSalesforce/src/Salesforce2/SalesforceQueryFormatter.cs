/*
 * Turns a query tree into SOQL text, or into the URL that runs it. FormatQuery runs a new
 * SalesforceQueryFormatterVisitor over the query. Visit(SqlQuery) either records a report URL and
 * stops, or lets the base formatter write the statement and then appends GROUP BY, ORDER BY and
 * LIMIT itself. Function calls named with the SalesforceRelations markers are expanded into dotted
 * paths, parent-to-child subqueries or child-to-parent field lists, depending on the relation
 * type. In bulk mode the bare SOQL text is returned and the GROUP BY, ORDER BY and LIMIT steps are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
	/// <summary>
	/// Constructs SOQL queries out of the query tree.
	/// </summary>
	internal static class SalesforceQueryFormatter
	{
        /// <summary>
        /// A visitor is created per call because it accumulates text and the execution URL. With
        /// useBulk the text is returned as is, even for a report table, where Visit(SqlQuery)
        /// appends nothing. Otherwise a report URL takes precedence over the table query URL built
        /// from the text.
        /// </summary>
        public static string FormatQuery(SqlQuery query, DataSchema schema, SalesforceUrls urls, bool useBulk, SalesforceRelationType relationType)
        {
            var formatter = new SalesforceQueryFormatterVisitor(schema, query.Parameters, SqlQueryFormatter.PreparedStatementMode.None, urls, useBulk, relationType);
            query.Accept(formatter);
            string queryText = formatter.Result;

            if (useBulk)
            {
                return queryText;
            }

            return formatter.ExecutionUrl ?? urls.TableQuery(queryText);
        }

		/// <summary>
		/// Creates SOQL queries from SQL-92 query trees.
		/// </summary>
        private class SalesforceQueryFormatterVisitor : SqlQueryFormatterVisitor
        {
            /// <summary>
            /// Used here only for report URLs; FormatQuery builds the table query URL from the
            /// finished text.
            /// </summary>
            private readonly SalesforceUrls urls;
            /// <summary>
            /// When set, Visit(SqlQuery) writes no GROUP BY, ORDER BY or LIMIT.
            /// </summary>
            private readonly bool useBulk;
            /// <summary>
            /// Chooses how custom relation markers are expanded, and with CustomRelation suppresses
            /// GROUP BY and ORDER BY.
            /// </summary>
            private readonly SalesforceRelationType relationType;
            /// <summary>
            /// Stays null unless the queried table is a standard or custom report; FormatQuery
            /// reads it through ExecutionUrl after the visit.
            /// </summary>
            private string executionUrl;

            public SalesforceQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, SqlQueryFormatter.PreparedStatementMode mode, SalesforceUrls urls, bool useBulk, SalesforceRelationType relationType)
                : base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, mode, schema, parameters)
            {
                this.urls = urls;
                this.useBulk = useBulk;
                this.relationType = relationType;
            }

            public string ExecutionUrl
            {
                get
                {
                    return executionUrl;
                }
            }

            #region SqlQueryVisitor overrides

            /// <summary>
            /// Writes the Salesforce object name from the table's SalesforceObjectName schema
            /// attribute instead of the schema table name, unquoted and checked by
            /// SimplifyIdentifier.
            /// </summary>
            public override void Visit(SqlTableNameReference tableName)
            {
                var sfObjectName = DataSchema.Tables[tableName.TableName.Name].Attributes["SalesforceObjectName"];
                Append(SimplifyIdentifier(sfObjectName));
            }

            /// <summary>
            /// Only the expressions are written, with no DISTINCT keyword; Visit(SqlQuery)
            /// expresses DISTINCT as GROUP BY.
            /// </summary>
            public override void Visit(SqlSelectClause selectClause)
            {
                //We need to append a SELECT-clause also if there are no columns since there may be an OrderBy-clause.
                IndentSection();
                Append("SELECT ");
                AppendColumnReferences(selectClause.Columns);
            }

            /// <summary>
            /// Reports are recognised from the attributes of a plain table reference and end the
            /// visit with no SOQL written. Other queries get their custom relation columns merged,
            /// the base formatter writes the statement, and, outside bulk mode, the clauses this
            /// class writes itself follow in the order GROUP BY, ORDER BY, LIMIT.
            /// </summary>
            public override void Visit(SqlQuery query)
            {
                var tableReference = query.FromClause.TableReference as SqlTableNameReference;
                var isCustomReport = false;
                string reportUrl = string.Empty;
                string sfObjectName = string.Empty;
                var isStandardReport = false;
                if (tableReference != null)
                {
                    var table = DataSchema.Tables[tableReference.TableName.Name];
                    isCustomReport = table.Attributes.ContainsKey("IsCustomReport");
                    isStandardReport = table.Attributes.ContainsKey("IsStandardReport");
                    table.Attributes.TryGetValue("ReportURL", out reportUrl);
                    sfObjectName = table.Attributes["SalesforceObjectName"];
                }

                // The standard report is checked first, so a table carrying both attributes is
                // treated as a standard report.
                if (isStandardReport)
                {
                    this.executionUrl = urls.StandardReportQuery(reportUrl);
                    return;
                }
                if (isCustomReport)
                {
                    this.executionUrl = urls.CustomReportQuery(sfObjectName);
                    return;
                }
                
                // Merging runs only when some selected column's expression is exactly of type
                // SqlFunctionCall, since GetType() does not match derived types.
                if (query.SelectClause.Columns.Any(e => e.Expression.GetType() == typeof(SqlFunctionCall)))
                {
                    query = MergeCustomRelationFunctionCalls(query, relationType);
                }

                base.Visit(query);

                // Example: DISTINCT with TOP 5000 ends in GROUP BY over the columns and LIMIT
                // 2000, while TOP 300 without DISTINCT ends in LIMIT 300.
                if (!useBulk)
                {
                    if (relationType != SalesforceRelationType.CustomRelation)
                    {
                        if (query.SelectClause.Distinct)
                        {
                            // The GROUP BY list is the select list, in the same order.
                            AppendGroupBy(query.SelectClause.Columns);    
                        }

                        if (query.OrderByClause != null)
                        {
                            // ORDER BY names refer to select aliases, so this map turns each alias
                            // back into its expression. Columns without an alias are left out, and
                            // for a repeated alias the last column wins.
                            Dictionary<string, SqlExpression> temp = new Dictionary<string, SqlExpression>();
                            foreach (var item in query.SelectClause.Columns)
                            {
                                if (!String.IsNullOrEmpty(item.Alias))
                                {
                                    temp[item.Alias] = item.Expression;
                                }
                            }
                            AppendOrderBy(query.OrderByClause, temp);
                        }
                    }

                    // "TOP added afterwards, preventing SOQL queries to be created when TOP is not allowed
                    if (query.SelectClause.TopClause.HasValue)
                    {
                        // With DISTINCT the single LIMIT written is at most 2000.
                        AppendTopClause(query.SelectClause.Distinct ? Math.Min(query.SelectClause.TopClause.Value, 2000) : query.SelectClause.TopClause.Value);
                    }
                    else if (query.SelectClause.Distinct)
                    {
                        // With DISTINCT a LIMIT 2000 is written.
                        AppendTopClause(2000);
                    }
                }
            }

            public override void Visit(SqlIsNullExpression nullExpression)
            {
                //Turns "... IS NULL" to "... = NULL" which is required by Salesforce.
                //Replacing the expression is at this stage possible since it is a SqlQueryVisitor so the
                //SqlIsNullExpression instance in the sub tree doesn't needs replaced.
                var emptyRef = SqlQueryFactory.CreateNull();
                var isExpr = SqlQueryFactory.CreateEqualsExpression
                    (nullExpression.Expression, emptyRef, DataValueType.Bool);
                // The cast selects the SqlBinaryExpression overload, so the comparison is written
                // like any other equality.
                Visit((SqlBinaryExpression)isExpr);
            }

            /// <summary>
            /// For the standard marker, each string parameter goes through AppendIdentifier and the
            /// parts are joined with dots, so the parameters Account, Name give the path
            /// Account.Name. The custom marker becomes a subquery or a list of dotted fields,
            /// depending on relationType, and writes nothing for other relation types. All other
            /// function calls go to the base formatter.
            /// </summary>
            public override void Visit(SqlFunctionCall functionCall)
            {
                if (functionCall.Name == SalesforceRelations.RelationQualifiedNameMarker)
                {
                    string delimiter = String.Empty;
                    // Every parameter must be a SqlStringValue, or Cast throws.
                    foreach (SqlStringValue identifier in functionCall.Parameters.Cast<SqlStringValue>())
                    {
                        Append(delimiter);
                        AppendIdentifier(identifier.Value);
                        delimiter = ".";
                    }
                }
                else if (functionCall.Name == SalesforceRelations.CustomRelationQualifiedNameMarker)
                {
                    if (relationType == SalesforceRelationType.CustomRelation)
                    {
                        CreateParentToChildQuery(functionCall);
                    }
                    else if (relationType == SalesforceRelationType.ChildToParentRelation)
                    {
                        CreateChildToParentQuery(functionCall);
                    }
                }
                else
                {
                    base.Visit(functionCall);
                }
            }

            /// <summary>
            /// The table part of the column is dropped, and only the simplified column name is
            /// written.
            /// </summary>
            public override void Visit(SqlColumnName columnName)
            {
                Append(SimplifyIdentifier(columnName.ColumnName));
            }

            /// <summary>
            /// Backslashes are doubled before quotes are escaped, so the backslash added for a
            /// quote is not doubled again: O'Brien becomes 'O\'Brien', and a\b becomes 'a\\b'.
            /// </summary>
            public override void Visit(SqlStringValue value)
            {
                AppendStringLiteralEscapeCharacter();

                //Elteno writes backslash by default using identifiers as backslash is supported also for Access and SQLServer.
                //But Salesforce don't support it resulting in an exception so we replace the string here instead.
                //Single quote is currently not supported either. Single quote is escaped.
                Append(value.Value.ReplaceOrdinal("\\", "\\\\").ReplaceOrdinal("'", "\\'"));

                AppendStringLiteralEscapeCharacter();
            }

            /// <summary>
            /// Written unquoted with the invariant culture, so the separators never follow the
            /// current locale.
            /// </summary>
            public override void Visit(SqlDateValue value)
            {
                Append(((SqlTimeRelatedConstantValue)value).Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Written unquoted, with milliseconds and a literal Z; no time-zone conversion is done
            /// here.
            /// </summary>
            public override void Visit(SqlDateTimeValue value)
            {
                Append(((SqlTimeRelatedConstantValue)value).Value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Writes nothing, so the base formatter emits no ORDER BY; Visit(SqlQuery) writes it
            /// later through AppendOrderBy.
            /// </summary>
            public override void Visit(SqlOrderByClause orderByClause)
            {
                //Apparently in Salesforce only the first column specified in the ORDER BY statement is used for sorting
                //yet it is allowed to specify more (they are just ignored) so we disable support for this the easy way...
            }

            #endregion

            #region SqlQueryFormatterVisitor overrides

            protected override string CustomFormatIdentifier(string value)
            {
                //In Elteno a valid identifier only contains the characters A-Z, a-z, 0-9 and _ which
                //is what Salesforce supports as well. The only difference is that Salesforce does not
                //allow spaces in identifiers.
                return value;
            }

            /// <summary>
            /// Writes only the expressions, comma separated, and never the aliases; AppendGroupBy
            /// reuses this method.
            /// </summary>
            protected override void AppendColumnReferences(IList<SqlColumnReference> columnReferences)
            {
                for (int index = 0; index < columnReferences.Count; index++)
                {
                    columnReferences[index].Expression.Accept(this);

                    if (index < columnReferences.Count - 1)
                        Append(", ");
                }
            }

            /// <summary>
            /// The invariant culture keeps the number free of group separators, so 2000 is written
            /// as 2000.
            /// </summary>
            protected override void AppendTopClause(int numberOfRows)
            {
                Append(" LIMIT ");
                Append(numberOfRows.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            #endregion

            /// <summary>
            /// Only with CustomRelation, custom marker columns that share a relation name
            /// (parameter 0) are folded into the first such column's function call, which is
            /// changed in place by appending each later field (parameter 1). For example, marker
            /// calls (Rel, A) and (Rel, B) become one call (Rel, A, B). Every other column is kept,
            /// the merged columns are placed after them, and the new query copies all the other
            /// clauses.
            /// </summary>
            private static SqlQuery MergeCustomRelationFunctionCalls(SqlQuery query, SalesforceRelationType relationType)
            {
                var dict = new Dictionary<string, SqlColumnReference>();
                var columns = query.SelectClause.Columns;

                // Collects the columns of the new select clause, beginning with every column that
                // is not merged.
                var columnsToRemove = new List<SqlColumnReference>();
                foreach(var c in columns)
                {
                    if (c.Expression is SqlFunctionCall fc)
                    {
                        if (fc.Name == SalesforceRelations.CustomRelationQualifiedNameMarker &&
                            relationType == SalesforceRelationType.CustomRelation)
                        {
                            var relationName = (SqlStringValue)fc.Parameters[0];

                            // Removing and re-adding keeps one entry per relation, holding a new
                            // reference that wraps the grown call under the first column's alias.
                            if (dict.TryGetValue(relationName.Value, out var value))
                            {
                                //Previous column found, add child field into the same function
                                dict.Remove(relationName.Value);

                                var valueFc = (SqlFunctionCall)value.Expression;
                                valueFc?.Parameters.Add(fc.Parameters[1]);

                                var newRef = SqlQueryFactory.CreateAliasColumnReference(valueFc, value.Alias);
                                dict.Add(relationName.Value, newRef);
                            }
                            else
                            {
                                // No other column in this relation, store column where we can merge same relation columns
                                var newRef = SqlQueryFactory.CreateAliasColumnReference(c.Expression, c.Alias);
                                dict.Add(relationName.Value, newRef);
                            }
                        }
                        else
                        {
                            columnsToRemove.Add(c);
                        }
                    }
                    else
                    {
                        columnsToRemove.Add(c);
                    }
                }

                columnsToRemove.AddRange(dict.Values);

                return SqlQueryFactory.CreateQuery(
                    SqlQueryFactory.CreateSelectClause(columnsToRemove, query.SelectClause.Distinct, query.SelectClause.TopClause), query.FromClause, query.WhereClause, query.GroupByClause, query.HavingClause, query.OrderByClause, query.Parameters);
            }

            /// <summary>
            /// Returns the identifier only if every character is a letter, digit or underscore. A
            /// space or dot throws a query transformation error, Char.IsLetterOrDigit also accepts
            /// non-ASCII letters, and an empty input gives an empty result.
            /// </summary>
            private static string SimplifyIdentifier(string identifier)
            {
                var sb = new StringBuilder();
                foreach (char ch in identifier.ToCharArray())
                {
                    if (Char.IsLetterOrDigit(ch) || ch == '_')
                    {
                        sb.Append(ch);
                    }
                    else
                    {
                        throw new DataAdapterMethodException(DataAdapterMethodError.CreateQueryTransformationError("Unsupported table or column name."));
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// Writes the fields from parameter 1 onward, comma separated, then FROM and parameter
            /// 0, inside parentheses; parameters (Rel, A, B) give (SELECT A, B FROM Rel), with each
            /// identifier passed through AppendIdentifier.
            /// </summary>
            private void CreateParentToChildQuery(SqlFunctionCall functionCall)
            {
                var column = functionCall.Parameters.Cast<SqlStringValue>().ToList();
    
                AppendLeftParenthesis();
                AppendWithPadding("SELECT", false, true);

                
                string delimiter = string.Empty;
                foreach (SqlStringValue identifier in column.Skip(1))
                {
                    Append(delimiter);
                    AppendIdentifier(identifier.Value);
                    delimiter = ", ";
                }
                AppendWithPadding("FROM", true, true);
                AppendIdentifier(column[0].Value);
                AppendRightParenthesis();
            }

            /// <summary>
            /// Writes each field from parameter 1 onward, prefixed with parameter 0 and a dot,
            /// comma separated: (Owner, Name, Email) gives Owner.Name, Owner.Email. With only
            /// parameter 0, nothing is written.
            /// </summary>
            private void CreateChildToParentQuery(SqlFunctionCall functionCall)
            {
                var delimiter = string.Empty;
                var column = functionCall.Parameters.Cast<SqlStringValue>().ToList();

                foreach (SqlStringValue identifier in column.Skip(1))
                {
                    Append(delimiter);
                    AppendIdentifier(column[0].Value);
                    Append(".");
                    AppendIdentifier(identifier.Value);
                    delimiter = ", ";
                }
            }

            private void AppendGroupBy(IList<SqlColumnReference> columns)
            {
                Append(" GROUP BY ");
                AppendColumnReferences(columns);
            }

            /// <summary>
            /// Each ordered column is resolved through the alias map and its expression is written,
            /// so an ORDER BY name without a matching select alias makes the dictionary indexer
            /// throw. Only ascending and descending write a direction.
            /// </summary>
            private void AppendOrderBy(SqlOrderByClause orderByClause, Dictionary<string, SqlExpression> aliasToExpression)
            {
                Format();

                AppendWithPadding("ORDER BY", true, true);

                bool skipPadding = true;
                foreach (SqlOrderBySpecification orderedColumn in orderByClause.OrderedColumns)
                {
                    if (skipPadding)
                    {
                        skipPadding = false;
                    }
                    else
                    {
                        AppendWithPadding(",", false, true);
                    }
                    aliasToExpression[orderedColumn.Column].Accept(this);

                    switch (orderedColumn.SortOrder)
                    {
                        case SqlOrderBySpecification.SortOrdering.Ascending:
                            Append(" ASC");
                            break;
                        case SqlOrderBySpecification.SortOrdering.Descending:
                            Append(" DESC");
                            break;
                    }
                }
            }
        }
	}
}
