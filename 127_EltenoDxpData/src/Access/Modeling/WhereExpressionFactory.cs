using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Modeling
{
    internal class WhereExpressionFactory
    {
        private readonly DataTableSchema schema;
        private readonly bool useKeyOf;
        private readonly bool fillEmptyWithNull;

        /// <param name="schema">The schema of the table that the expressions filter.</param>
        /// <param name="useKeyOf">Whether columns are compared through KEYOF(...).</param>
        /// <param name="fillEmptyWithNull">Whether an empty list of values is filled with a null
        /// value, giving an IS NULL test instead of no condition (drivers that need a value for
        /// every filter throw on an empty one).</param>
        public WhereExpressionFactory(DataTableSchema schema, bool useKeyOf = false, bool fillEmptyWithNull = false)
        {
            this.schema = schema;
            this.useKeyOf = useKeyOf;
            this.fillEmptyWithNull = fillEmptyWithNull;
        }

        /// <summary>
        /// Creates an expression AND Operator expression between all the expressions of the whereExpressionItems.
        /// </summary>
        /// <param name="expressions">A list of SqlExpression objects to and operator together</param>
        /// <returns>A SqlExpression for the And Operator expression between all the expressions else null if no whereExpressionItems</returns>
        public static SqlExpression CreateAndExpression(IEnumerable<SqlExpression> expressions)
        {
            SqlExpression anded = null;
            foreach (var exp in expressions)
            {
                // The first expression starts the chain and each later one is folded on the left,
                // so a, b, c becomes ((a AND b) AND c); an empty sequence returns null.
                anded = anded == null ? exp : SqlQueryFactory.CreateAndExpression(anded, exp, DataValueType.Bool);
            }
            return anded;
        }

        /// <summary>
        /// Creates an expression And Operator expression between all the generated where expression items.
        /// </summary>
        /// <param name="items">A list of all the where expression items that should be generated and then AND'ed together.</param>
        /// <returns>A SqlExpression for the And Operator expression between all the generated where expression items else null if no whereExpressionItems.</returns>
        public SqlExpression CreateAndExpression(IEnumerable<IWhereExpressionItem> items)
        {
            // Items that produce no condition are dropped before joining, so one empty item does
            // not remove the others.
            return CreateAndExpression(items.Select(i => i.CreateWhereExpression(this)).Where(e => e != null));
        }

        /// <summary>
        /// Creates the WhereExpression for a list of prompt definitions.
        /// Expects all the prompt definitions to be a prompt value definition type.
        /// All Expressions will be And'ed together.
        /// </summary>
        /// <param name="promptDefinitions">The list of prompt definitions.</param>
        /// <returns>The WhereExpression for the prompt definitions.</returns>
        public SqlExpression CreateAndExpression(IEnumerable<PromptDefinition> promptDefinitions)
        {
            return CreateAndExpression(promptDefinitions.Select(CreateWhereExpression).Where(e => e != null));
        }

        /// <summary>
        /// Creates the WhereExpression for a prompt definition.
        /// Expects the prompt definition to be a prompt value definition type.
        /// </summary>
        /// <param name="promptDefinition">The prompt definition.</param>
        /// <returns>The WhereExpression for the prompt definition.</returns>
        public SqlExpression CreateWhereExpression(PromptDefinition promptDefinition)
        {
            var values = promptDefinition.SelectedValues.Select(v => (object)v.Value).ToList();
            switch (promptDefinition.SelectedPromptType)
            {
                case PromptType.Range:
                    // A range prompt reads the first two selected values as the lower and upper
                    // bounds; fewer than two values throws here.
                    return CreateInclusiveRange(promptDefinition.Name, values[0], values[1]);
                case PromptType.Multiple:
                case PromptType.Single:
                case PromptType.FreeText:
                    // These prompt types are always treated as a positive match on the chosen
                    // values.
                    return CreateInOrEqualsExpression(promptDefinition.Name, values, true);
                default:
                    // Any prompt type not listed above is rejected rather than ignored.
                    throw new EnumNotImplementedException<PromptType>(promptDefinition.SelectedPromptType);
            }
        }

        public SqlExpression CreateBranchExpression(DataHierarchyNode parent)
        {
            // Use the LimitExpressionFactory to get the expression for the branch
            return new LimitExpressionFactory(this).CreateExpression(parent);
        }

        /// <summary>
        /// Creates the WhereExpression for a list of limit nodes that should be listed by "IN" or "=".
        /// Expects the nodes to have the same Metadata Node.
        /// </summary>
        /// <param name="nodes">A list of data nodes to create where expressions from.</param>
        /// <param name="isPositive">Allow the expression to be positive or negative.</param>
        /// <returns>The WhereExpression for a list of branch datanodes.</returns>
        public SqlExpression CreateShallowExpression(IList<DataHierarchyNode> nodes, bool isPositive)
        {
            // The column is taken from the first node only, so every node must share the same
            // metadata node.
            if (nodes.Count == 0) return null;
            return CreateInOrEqualsExpression(nodes.First().MetadataNode.Value, nodes.Select(o => o.DataValue.Value).ToList(), isPositive);
        }
        /// <summary>
        /// Creates the WhereExpression that limits the column to be between two valuess
        /// </summary>
        /// <param name="columnName">Name of the column to create the Where expression from.</param>
        /// <param name="fromValue">From value.</param>
        /// <param name="toValue">To value.</param>
        /// <returns>The WhereExpression for column name where the values</returns>
        public SqlExpression CreateInclusiveRange(string columnName, object fromValue, object toValue)
        {
            // Both bounds are inclusive; for bounds 5 and 10 the result is col >= 5 AND col <= 10.
            var columnSchema = GetColumnOrThrow(schema, columnName);
            // The range compares the plain column even when useKeyOf is set, unlike the equality,
            // IN and null tests.
            var sqlColumn = SqlQueryFactory.CreateQualifiedColumnName(schema.Name, columnSchema.Name, columnSchema.ValueType);
            var leftValue = SqlQueryFactory.CreateConstantValue(fromValue, columnSchema.ValueType);
            var lowerLimit = SqlQueryFactory.CreateGreaterThanOrEqualExpression(sqlColumn, leftValue, DataValueType.Bool);
            var rightValue = SqlQueryFactory.CreateConstantValue(toValue, columnSchema.ValueType);
            var upperLimit = SqlQueryFactory.CreateLessThanOrEqualExpression(sqlColumn, rightValue, DataValueType.Bool);
            return SqlQueryFactory.CreateAndExpression(lowerLimit, upperLimit, DataValueType.Bool);
        }

        /// <summary>
        /// Creates an InExpression or an EqualsExpression based on the number of values
        /// </summary>
        /// <param name="columnName">Name of the column to create the Where expression from</param>
        /// <param name="values">List of values to return in the result set</param>
        /// <param name="positive">Allow the expression to be positive or negative</param>
        /// <returns>In Expression or Equals Expression</returns>
        public SqlExpression CreateInOrEqualsExpression(string columnName, IReadOnlyCollection<object> values, bool positive)
        {
            // An empty list yields no condition at all, not one that matches nothing; callers that
            // AND conditions together skip the null. With fillEmptyWithNull it is filled with a
            // null value instead.
            if (values.Count == 0)
            {
                if (!fillEmptyWithNull) return null;
                values = new object[] { null };
            }
            var nonNullValues = values.Where(v => v != null).ToList();
            // A null in the list means the caller asked for empty values; SQL IN and = never match
            // NULL, so the null is split out and tested with IS NULL instead.
            var keepNull = values.Count > nonNullValues.Count;
            // Only nulls were given, so the whole condition is a single IS NULL or IS NOT NULL
            // test.
            if (keepNull && nonNullValues.Count == 0) return CreateNullExpression(columnName, positive);
            SqlExpression sqlExpression;
            // A single value gives a plain = or <> instead of a one-element IN list.
            if (nonNullValues.Count == 1) sqlExpression = CreateEqualsExpression(columnName, nonNullValues.First(), positive);
            else sqlExpression = CreateInExpression(columnName, nonNullValues, positive);
            // Positive filters become (col IN (...) OR col IS NULL); negated ones become (col NOT
            // IN (...) AND col IS NOT NULL), so that rows with empty values are excluded along
            // with the listed values.
            if (keepNull)
                return AddNullToInOrEqualsExpression(columnName, positive, sqlExpression);
            return sqlExpression;
        }

        /// <summary>
        /// Unknown column names throw instead of producing a condition on a missing column.
        /// </summary>
        private static DataColumnSchema GetColumnOrThrow(DataTableSchema table, string columnName)
        {
            if (!table.Columns.ContainsKey(columnName))
            {
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "Could not find column ({0}) in the schema", columnName));
            }

            return table.Columns[columnName];
        }

        private SqlExpression CreateEqualsExpression(string columnName, object value, bool positive)
        {
            var columnSchema = GetColumnOrThrow(schema, columnName);
            var desiredValue = SqlQueryFactory.CreateConstantValue(value, columnSchema.ValueType);
            var sqlColumn = GetColumnNameOrKeyOf(columnSchema);
            return positive
                       ? SqlQueryFactory.CreateEqualsExpression(sqlColumn, desiredValue, DataValueType.Bool)
                       : SqlQueryFactory.CreateNotEqualsExpression(sqlColumn, desiredValue, DataValueType.Bool);
        }


        private SqlExpression CreateInExpression(string columnName, IEnumerable<object> values, bool positive)
        {
            var columnSchema = GetColumnOrThrow(schema, columnName);
            IList<SqlExpression> whereValues = new List<SqlExpression>();
            foreach (var item in values)
            {
                whereValues.Add(SqlQueryFactory.CreateConstantValue(item, columnSchema.ValueType));
            }

            // The negation flag passed here is the inverse of positive, so false yields NOT IN.
            return SqlQueryFactory.CreateInExpression(GetColumnNameOrKeyOf(columnSchema), whereValues, !positive, DataValueType.Bool);
        }

        private SqlExpression CreateNullExpression(string columnName, bool positive)
        {
            var columnSchema = GetColumnOrThrow(schema, columnName);
            var sqlColumn = GetColumnNameOrKeyOf(columnSchema);
            return positive
                ? SqlQueryFactory.CreateIsNullExpression(sqlColumn, DataValueType.Bool)
                : SqlQueryFactory.CreateIsNotNullExpression(sqlColumn, DataValueType.Bool);
        }

        private SqlExpression AddNullToInOrEqualsExpression(string columnName, bool positive, SqlExpression inOrEqualsExpression)
        {
            SqlExpression nullExpression = CreateNullExpression(columnName, positive);
            return positive
                ? SqlQueryFactory.CreateOrExpression(inOrEqualsExpression, nullExpression, DataValueType.Bool)
                : SqlQueryFactory.CreateAndExpression(inOrEqualsExpression, nullExpression, DataValueType.Bool);
        }

        private SqlExpression GetColumnNameOrKeyOf(DataColumnSchema columnSchema)
        {
            SqlColumnName column = SqlQueryFactory.CreateQualifiedColumnName(schema.Name, columnSchema.Name, columnSchema.ValueType, columnSchema);
            // When useKeyOf is set, the column is wrapped in KEYOF(...) so that the comparison is
            // made on that function's result instead of the raw column value.
            SqlExpression expression = useKeyOf ? SqlQueryFactory.CreateFunctionCall("KEYOF", new List<SqlExpression> { column }, columnSchema.ValueType) : (SqlExpression)column;
            return expression;
        }
    }
}
