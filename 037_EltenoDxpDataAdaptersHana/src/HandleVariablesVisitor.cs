/*
 * Walks a SQL query and applies the HANA variable and parameter metadata of each referenced table,
 * using the query's own parameter values. Execute creates a visitor, lets the query accept it and
 * copies the collected per-table placeholder text into the out dictionary. When any filter was
 * produced, Execute returns a new query whose WHERE clause is the old one ANDed with that filter.
 * For each table, the first visit decides the path: a table with no variables but with
 * function-call syntax gets a comma-separated argument list, variables with a placeholder name
 * become PLACEHOLDER assignments, and the rest become equality, IN or BETWEEN conditions on their
 * filtered columns. visitedTables, placeHoldersSql and filterCondition accumulate across all
 * visits of one Execute call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    internal class HandleVariablesVisitor : SqlQueryWalker
    {
        private readonly AdapterDataSchema dataSchema;
        private readonly HanaAdapterSchemaInfo schemaInfo;
        private readonly SqlParameterCollection actualParameters;
        /// <summary>
        /// Each table name is handled once, so a table referenced twice, as in a self-join, does
        /// not get its placeholders or filters twice; filters use the alias of the first reference
        /// only.
        /// </summary>
        private readonly SortedSet<string> visitedTables = new SortedSet<string>();
        private readonly Dictionary<string, StringBuilder> placeHoldersSql = new Dictionary<string, StringBuilder>();

        /// <summary>
        /// Null until the first variable condition is built; later conditions are ANDed onto it.
        /// </summary>
        private SqlExpression filterCondition;

        private HandleVariablesVisitor(AdapterDataSchema dataSchema, SqlParameterCollection actualParameters)
        {
            this.dataSchema = dataSchema;
            // Null when the schema info is not HANA-specific; the lookup below then yields null
            // and every table is skipped.
            schemaInfo = dataSchema.AdapterSchemaInfo as HanaAdapterSchemaInfo;
            this.actualParameters = actualParameters;
        }

        /// <summary>
        /// The out dictionary is always created, and it is empty when no table produced placeholder
        /// text.
        /// </summary>
        public static SqlQuery Execute(SqlQuery query, AdapterDataSchema dataSchema, out IDictionary<string, string> placeHolderSqlDictionary)
        {
            var visitor = new HandleVariablesVisitor(dataSchema, query.Parameters);
            query.Accept(visitor);
            placeHolderSqlDictionary = new Dictionary<string, string>();
            foreach (var pair in visitor.placeHoldersSql)
            {
                placeHolderSqlDictionary[pair.Key] = pair.Value.ToString();
            }

            if (visitor.filterCondition == null)
            {
                // With no filter, the same query instance is returned unchanged.
                return query;
            }
            
            //add filter conditions
            var whereExpression = query.WhereClause?.Expression == null ? visitor.filterCondition :
                    SqlQueryFactory.CreateAndExpression(query.WhereClause.Expression, visitor.filterCondition, DataValueType.Bool);
            // Only the WHERE clause is replaced; all other clauses and the parameter collection
            // are passed through.
            return SqlQueryFactory.CreateQuery(query.SelectClause, query.FromClause, SqlQueryFactory.CreateWhereClause(whereExpression), query.GroupByClause, query.HavingClause, query.OrderByClause, query.Parameters);
        }

        public override void Visit(SqlTableNameReference tableNameReference)
        {
            string tableName = tableNameReference.TableName.Name;
            if (visitedTables.Contains(tableName))
            {
                return;
            }
            visitedTables.Add(tableName);
            var tableMetaData = schemaInfo?.LookupMetadata(tableName);
            if (tableMetaData == null)
            {
                return;
            }
            
            var variables = tableMetaData.Variables;
            // A table without variables produces output only when it uses function-call syntax;
            // otherwise nothing is recorded for it.
            if (variables.Count == 0)
            {
                if (tableMetaData.FunctionCallSyntax)
                {
                    if (!placeHoldersSql.TryGetValue(tableName, out StringBuilder sql))
                    {
                        sql = new StringBuilder(256);
                        placeHoldersSql[tableName] = sql;
                    }
                    bool firstPlaceholder = true;
                    foreach (var parameter in tableMetaData.Parameters)
                    {
                        // The separator is added before every parameter after the first, even one
                        // without a value, so positions are kept. For parameters A, B and C, with
                        // B missing and A and C formatted as 1 and 3, the text becomes "1, , 3".
                        if (!firstPlaceholder)
                        {
                            sql.Append(", ");
                        }
                        firstPlaceholder = false;
                        SqlParameterValue actualParameter = null;
                        bool parameterFound = actualParameters != null && actualParameters.TryGetValue(parameter.Name, out actualParameter);
                        if (!parameterFound)
                        {
                            continue;
                        }

                        var arguments = new List<string>();
                        foreach (var c in actualParameter.AsSqlConstantValues())
                        {
                            string arg = HanaQueryFormatter.FormatConstant(c);
                            // An empty formatted constant becomes the literal null here, whereas
                            // HandleInputParameter wraps it in quotes instead.
                            if (string.IsNullOrEmpty(arg))
                            {
                                arg = "null";
                            }
                            arguments.Add(arg);
                        }
                        // One value is written bare and several as a parenthesised list without
                        // spaces, such as (1,2); a parameter with no values gives ().
                        if (arguments.Count == 1)
                        {
                            sql.Append(arguments[0]);
                        }
                        else
                        {
                            sql.Append('(').Append(string.Join(",", arguments)).Append(')');
                        }
                    }
                }

                return;
            }

            foreach (var variableDeclaration in variables)
            {
                // With no matching actual parameter the value is null: input parameters are then
                // skipped, while HandleVariable may fall back to a default.
                if (actualParameters == null || !actualParameters.TryGetValue(variableDeclaration.Name, out SqlParameterValue actualParameter))
                {
                    actualParameter = null;
                }
                if (variableDeclaration.IsInputParameter)
                {
                    HandleInputParameter(tableName, variableDeclaration, actualParameter);
                }
                else
                {
                    HandleVariable(tableName, tableNameReference.Alias, variableDeclaration, actualParameter);
                }
            }
        }

        private void HandleInputParameter(string tableName, HanaVariableMetadata variableDeclaration, SqlParameterValue actualParameter)
        {
            List<string> arguments = new List<string>();
            // Without a value, the input parameter adds nothing, not even a separator.
            if (actualParameter == null)
            {
                return;
            }
            foreach (var c in actualParameter.AsSqlConstantValues())
            {
                string arg = HanaQueryFormatter.FormatConstant(c);
                // Every argument is wrapped in single quotes unless it already starts with one; a
                // constant formatted as 42 becomes '42', and an empty one becomes ''.
                if (string.IsNullOrEmpty(arg) || arg[0] != '\'')
                {
                    arg = "'" + arg + "'";
                }
                arguments.Add(arg);
            }

            if (!placeHoldersSql.TryGetValue(tableName, out StringBuilder sql))
            {
                sql = new StringBuilder(256);
                placeHoldersSql[tableName] = sql;
            }
            else
            {
                // A comma separates this entry from earlier placeholder entries of the same table.
                sql.Append(", ");
            }
            // For a variable named P with one value formatted as 5, this appends
            // PLACEHOLDER."$$P$$" => '5'.
            sql.Append("PLACEHOLDER.\"$$").Append(variableDeclaration.Name).Append("$$\" => ");
            if (arguments.Count == 1)
            {
                sql.Append(arguments[0]);
            }
            else
            {
                sql.Append('(').Append(string.Join(",", arguments)).Append(')');
            }
        }

        private void HandleVariable(string tableName, string alias, HanaVariableMetadata variableDeclaration, SqlParameterValue actualParameter)
        {
            List<SqlExpression> arguments;
            // Values come from the actual parameter first, then from the default of a mandatory
            // variable; an optional variable without a value adds no filter.
            if (actualParameter != null)
            {
                arguments = new List<SqlExpression>(actualParameter.AsSqlConstantValues());
            }
            else if (variableDeclaration.IsMandatory)
            {
                string defaultValue = variableDeclaration.DefaultValue;
                // Without a parameter, a mandatory variable needs a non-empty default that is not
                // an expression; otherwise the query is rejected with NotSupportedException.
                if (string.IsNullOrEmpty(defaultValue) || variableDeclaration.IsDefaultValueAnExpression)
                {
                    throw new NotSupportedException("SAP HANA mandatory variables must have a constant default value.");
                }
                arguments = new List<SqlExpression>(2)
                {
                    SqlQueryFactory.CreateValue(defaultValue, variableDeclaration.ValueType)
                };
                // Interval and Range need two bounds; the single default serves as both.
                if (variableDeclaration.TypeOfSelection != HanaVariableMetadata.SelectionType.SingleValue)
                {
                    arguments.Add(SqlQueryFactory.CreateValue(defaultValue, variableDeclaration.ValueType));
                }
            }
            else
            {
                return;
            }

            foreach (var filterColumnName in variableDeclaration.FilteredColumns)
            {
                // If the table or the column is not in the data schema, the column is built
                // without schema information and takes the variable's value type.
                if (!dataSchema.DataSchema.Tables.TryGet(tableName, out DataTableSchema table) ||
                    !table.Columns.TryGet(filterColumnName, out DataColumnSchema filterColumn))
                {
                    filterColumn = null;
                }
                // The column is qualified by the alias when there is one, otherwise by the table
                // name.
                SqlColumnName column = SqlQueryFactory.CreateQualifiedColumnName(string.IsNullOrEmpty(alias) ? tableName : alias, filterColumnName, filterColumn != null
                                                                                                  ? filterColumn.ValueType
                                                                                                  : variableDeclaration.ValueType,
                                                                                 filterColumn);
                SqlExpression condition;
                switch (variableDeclaration.TypeOfSelection)
                {
                    case HanaVariableMetadata.SelectionType.SingleValue:
                        // One value gives column = value, and several give an IN list.
                        condition = arguments.Count == 1
                                   ? SqlQueryFactory.CreateEqualsExpression(column, arguments[0], DataValueType.Bool)
                                   : SqlQueryFactory.CreateInExpression(column, arguments, false, DataValueType.Bool);
                        break;
                    case HanaVariableMetadata.SelectionType.Interval:
                        // Interval and Range both use only the first two arguments, so they need
                        // at least two values; any further values are ignored.
                        condition = SqlQueryFactory.CreateBetweenExpression(column, arguments[0], arguments[1], DataValueType.Bool);
                        break;
                    case HanaVariableMetadata.SelectionType.Range:
                        condition = SqlQueryFactory.CreateBetweenExpression(column, arguments[0], arguments[1], DataValueType.Bool);
                        break;
                    default:
                        throw new InvalidOperationException("Unhandled switch: " + variableDeclaration.TypeOfSelection);
                }
                // Conditions from all filtered columns of all variables and tables are joined with
                // AND; a variable with no filtered columns adds none.
                filterCondition = filterCondition == null ? condition : SqlQueryFactory.CreateAndExpression(filterCondition, condition, DataValueType.Bool);
            }
        }
    }
}
