using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	/// <summary>
	/// Traverses a query and produces, for every expression nodes, an external type expression.
	/// </summary>
	[Internal.DataAccessApi]
	public class ExternalTypeAnnotationVisitor : SqlQueryVisitor<TypeExpressionNode>
	{
		private readonly DataSchema dataSchema;
		private readonly ExternalTypeArbiter typeArbiter;

		private readonly Stack<TableNode> tableStack = new Stack<TableNode>();
		private readonly Dictionary<SqlTreeNode, TypeExpressionNode> typeMap = new Dictionary<SqlTreeNode, TypeExpressionNode>();
		private readonly Dictionary<TypeExpressionNode, IList<SqlTreeNode>> nodeMap = new Dictionary<TypeExpressionNode, IList<SqlTreeNode>>();

		/// <summary>
		/// Creates a new ExternalTypeAnnotationVisitor.
		/// </summary>
		protected ExternalTypeAnnotationVisitor(DataSchema dataSchema, ExternalTypeArbiter typeArbiter)
		{
			this.dataSchema = dataSchema;
			this.typeArbiter = typeArbiter;
		}

		/// <summary>
		/// Tries to create a version of the supplied inputTree supplemented with type information.
		/// </summary>
		public static bool TryAnnotate<T>(T inputTree, ExternalTypeArbiter typeArbiter, DataSchema dataSchema, out T outputTree) where T : SqlTreeNode
		{
			var visitor = new ExternalTypeAnnotationVisitor(dataSchema, typeArbiter);

			inputTree.Accept(visitor);

			return InjectExternalTypeInformationVisitor.TryInject(inputTree, visitor.typeMap, out outputTree);
		}

		/// <summary>
		/// Visits a SqlQuery object and return an expression node.
		/// </summary>
		/// <param name="query">The SqlQuery object to accept.</param>
		public override TypeExpressionNode Visit(SqlQuery query)
		{
			// FROM must be visited and pushed before SELECT, WHERE, GROUP BY and HAVING, because
			// the column references in those clauses resolve through the table stack.
			var fromClauseNode = (TableNode)query.FromClause.Accept(this);
			tableStack.Push(fromClauseNode);

			var selectNode = (SelectQueryNode)query.SelectClause.Accept(this);

			selectNode.WhereClauseNode = query.WhereClause != null ? query.WhereClause.Accept(this) : null;
			// The cast assumes the GROUP BY visit returns a SelectQueryNode, which its own Visit
			// method does.
			selectNode.GroupByClauseNode = query.GroupByClause != null ? (SelectQueryNode) query.GroupByClause.Accept(this) : null;
			selectNode.HavingClauseNode = query.HavingClause != null ? query.HavingClause.Accept(this) : null;

			// ORDER BY is traversed only for its side effects. Its visitor and the specification
			// visitor return null, so no type is attached to the select node.
			query.OrderByClause?.Accept(this);

			tableStack.Pop();

			// The select node is recorded twice, once for the SELECT clause and again here for the
			// whole query, so both source nodes map to the same type node.
			return Record(selectNode, query);
		}

		/// <summary>
		/// Visits a SqlSelectClause object and return an expression node.
		/// </summary>
		/// <param name="selectClause">The SqlSelectClause object to accept.</param>
		public override TypeExpressionNode Visit(SqlSelectClause selectClause)
		{
			var columnNodes = new SelectQueryNode();
			foreach (var column in selectClause.Columns)
			{
				// Columns are keyed by alias. How a repeated or missing alias is handled is up to
				// SelectQueryNode.Add.
				columnNodes.Add(column.Alias, column.Accept(this));
			}

			return Record(columnNodes, selectClause);
		}

		/// <summary>
		/// Visits a SqlFromClause object and return an expression node.
		/// </summary>
		/// <param name="fromClause">The SqlFromClause object to accept.</param>
		public override TypeExpressionNode Visit(SqlFromClause fromClause)
		{
			var tableReferenceNode = fromClause.TableReference.Accept(this);

			return Record(tableReferenceNode, fromClause);
		}

		/// <summary>
		/// Visits a SqlWhereClause object and return an expression node.
		/// </summary>
		/// <param name="whereClause">The SqlWhereClause object to accept.</param>
		public override TypeExpressionNode Visit(SqlWhereClause whereClause)
		{

			var filterNode = whereClause.Expression.Accept(this);

			return Record(filterNode, whereClause);
		}

		/// <summary>
		/// Visits a SqlGroupByClause object and return an expression node.
		/// </summary>
		/// <param name="groupByClause">The SqlGroupByClause object to accept.</param>
		public override TypeExpressionNode Visit(SqlGroupByClause groupByClause)
		{
			var columnNodes = new SelectQueryNode();

			foreach (var column in groupByClause.Columns)
			{
				columnNodes.Add(column.Alias, column.Accept(this));
			}

			return Record(columnNodes, groupByClause);
		}

		/// <summary>
		/// Visits a SqlOrderByClause object and return an expression node.
		/// </summary>
		/// <param name="orderByClause">The SqlOrderByClause object to accept.</param>
		public override TypeExpressionNode Visit(SqlOrderByClause orderByClause)
		{

			foreach (var orderBy in orderByClause.OrderedColumns)
			{
				orderBy.Accept(this);
			}

			return null;
		}

		/// <summary>
		/// Visits a SqlOrderBySpecification object and return an expression node.
		/// </summary>
		/// <param name="orderBySpecification">The SqlOrderBySpecification object to accept.</param>
		public override TypeExpressionNode Visit(SqlOrderBySpecification orderBySpecification)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlHavingClause object and return an expression node.
		/// </summary>
		/// <param name="havingClause">The SqlHavingClause object to accept.</param>
		public override TypeExpressionNode Visit(SqlHavingClause havingClause)
		{
			var filterNode = havingClause.Expression.Accept(this);

			return Record(filterNode, havingClause);
		}

		/// <summary>
		/// Visits a SqlParameterCollection object and return an expression node.
		/// </summary>
		/// <param name="parameters">The SqlParameterCollection object to accept.</param>
        public override TypeExpressionNode Visit(SqlParameterCollection parameters)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlNotExpression object and return an expression node.
		/// </summary>
		/// <param name="notExpression">The SqlNotExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlNotExpression notExpression)
		{
			var expressionNode = notExpression.Expression.Accept(this);

			return Record(new OperatorNode("NOT", expressionNode), notExpression);
		}

		/// <summary>
		/// Visits a SqlUnaryMinusExpression object and return an expression node.
		/// </summary>
		/// <param name="unaryMinusExpression">The SqlUnaryMinusExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlUnaryMinusExpression unaryMinusExpression)
		{
			var expressionNode = unaryMinusExpression.Expression.Accept(this);

			// Like the other operators, unary minus is passed through Record, so its type is
			// solved and stored for this source node.
			return Record(new OperatorNode("-", expressionNode), unaryMinusExpression);
		}

		/// <summary>
		/// Visits a SqlIsExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlIsExpression">The SqlIsExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlIsExpression sqlIsExpression)
		{
			var dataTypeNodes = new List<TypeExpressionNode>(2)
			{
				sqlIsExpression.Left.Accept(this),
				sqlIsExpression.Right.Accept(this),
			};

			return Record(new OperatorNode("IS", dataTypeNodes), sqlIsExpression);
		}

		/// <summary>
		/// Visits a SqlIsNotExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlIsNotExpression">The SqlIsNotExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlIsNotExpression sqlIsNotExpression)
		{
			var dataTypeNodes = new List<TypeExpressionNode>(2)
			{
				sqlIsNotExpression.Left.Accept(this),
				sqlIsNotExpression.Right.Accept(this)
			};

			return Record(new OperatorNode("IS NOT", dataTypeNodes), sqlIsNotExpression);
		}

		/// <summary>
		/// Visits a SqlIsNullExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlIsNullExpression">The SqlIsNullExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlIsNullExpression sqlIsNullExpression)
		{
			var expressionNode = sqlIsNullExpression.Expression.Accept(this);

			return Record(new OperatorNode("IS NULL", expressionNode), sqlIsNullExpression);
		}

		/// <summary>
		/// Visits a SqlIsNotNullExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlIsNotNullExpression">The SqlIsNotNullExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
		{
			var expressionNode = sqlIsNotNullExpression.Expression.Accept(this);

			return Record(new OperatorNode("IS NOT NULL", expressionNode), sqlIsNotNullExpression);
		}

		/// <summary>
		/// Visits a SqlInQueryExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlInQueryExpression">The SqlInQueryExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlInQueryExpression sqlInQueryExpression)
		{
			var dataTypeNodes = new List<TypeExpressionNode>(2)
			{
				sqlInQueryExpression.Left.Accept(this),
				sqlInQueryExpression.Right.Accept(this)
			};

			// The "###" prefix marks internal operator names that have no direct SQL keyword, here
			// IN with a subquery on the right.
			return Record(new OperatorNode("###INQUERY", dataTypeNodes), sqlInQueryExpression);
		}

		/// <summary>
		/// Visits a SqlInValuesExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlInValuesExpression">The SqlInValuesExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlInValuesExpression sqlInValuesExpression)
		{
			// The capacity is the number of listed values plus one for the left operand, for
			// example 3 values give 4 slots. The left operand is always at index 0.
			var dataTypeNodes = new List<TypeExpressionNode>(sqlInValuesExpression.Right.Count + 1);
			dataTypeNodes.Add(sqlInValuesExpression.Left.Accept(this));

			foreach (var value in sqlInValuesExpression.Right)
			{
				dataTypeNodes.Add(value.Accept(this));
			}

			return Record(new OperatorNode("IN", dataTypeNodes), sqlInValuesExpression);
		}

		/// <summary>
		/// Visits a SqlBetweenExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlBetweenExpression">The SqlBetweenExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlBetweenExpression sqlBetweenExpression)
		{
			var dataTypeNodes = new List<TypeExpressionNode>(3)
			{
				sqlBetweenExpression.Expression.Accept(this),
				sqlBetweenExpression.LowerBound.Accept(this),
				sqlBetweenExpression.UpperBound.Accept(this)
			};

			return Record(new OperatorNode("BETWEEN", dataTypeNodes), sqlBetweenExpression);
		}

		/// <summary>
		/// Visits a SqlLikeExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlLikeExpression">The SqlLikeExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlLikeExpression sqlLikeExpression)
		{
			// The list has room for three entries but holds only two unless an escape character is
			// present.
			var dataTypeNodes = new List<TypeExpressionNode>(3)
			{
				sqlLikeExpression.MatchExpression.Accept(this),
				sqlLikeExpression.Pattern.Accept(this)
			};

			if (sqlLikeExpression.EscapeCharacter != null)
			{
				dataTypeNodes.Add(sqlLikeExpression.EscapeCharacter.Accept(this));
			}

			return Record(new OperatorNode("LIKE", dataTypeNodes), sqlLikeExpression);
		}

		/// <summary>
		/// Visits a SqlCoalesceExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlCoalesceExpression">The SqlCoalesceExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlCoalesceExpression sqlCoalesceExpression)
		{
			var dataTypeNodes = new List<TypeExpressionNode>(sqlCoalesceExpression.Parameters.Count);

			foreach (var expression in sqlCoalesceExpression.Parameters)
			{
				dataTypeNodes.Add(expression.Accept(this));
			}

			// COALESCE is typed as the internal "###COALESCE" operator rather than as a function
			// call, so that its signature comes from the operator path and not from the function
			// signatures.
			return Record(new OperatorNode("###COALESCE", dataTypeNodes), sqlCoalesceExpression);
		}

		/// <summary>
		/// Visits a SqlCastExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlCastExpression">The SqlCastExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlCastExpression sqlCastExpression)
		{
			var inner = sqlCastExpression.Expression.Accept(this);
			return Record(new CastNode(inner, sqlCastExpression.DataType), sqlCastExpression);
		}

		/// <summary>
		/// Visits a SqlSystemSpecificCastExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlSystemSpecificCastExpression">The SqlSystemSpecificCastExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
		{
			var inner = sqlSystemSpecificCastExpression.Expression.Accept(this);
			return Record(new SystemSpecificCastNode(inner, sqlSystemSpecificCastExpression.DataType), sqlSystemSpecificCastExpression);
		}

		/// <summary>
		/// Visits a SqlSimpleCaseExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlSimpleCaseExpression">The SqlSimpleCaseExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			var condition = sqlSimpleCaseExpression.Condition.Accept(this);

			var whenClauses = new List<OperatorNode>(sqlSimpleCaseExpression.WhenClauses.Count);
			foreach (SqlWhenClause clause in sqlSimpleCaseExpression.WhenClauses)
			{
				// Each WHEN visit returns an OperatorNode, so this cast holds as long as the
				// SqlWhenClause visitor keeps returning one.
				whenClauses.Add((OperatorNode)clause.Accept(this));
			}

			var elseClause = sqlSimpleCaseExpression.ElseClause != null ? sqlSimpleCaseExpression.ElseClause.Accept(this) : null;

			return Record(new SimpleCaseNode(condition, whenClauses, elseClause), sqlSimpleCaseExpression);
		}

		/// <summary>
		/// Visits a SqlSearchedCaseExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlSearchedCaseExpression">The SqlSearchedCaseExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			var whens = new List<OperatorNode>(sqlSearchedCaseExpression.WhenClauses.Count);
			foreach (SqlWhenClause clause in sqlSearchedCaseExpression.WhenClauses)
			{
				whens.Add((OperatorNode)clause.Accept(this));
			}

			var elseClause = sqlSearchedCaseExpression.ElseClause != null ? sqlSearchedCaseExpression.ElseClause.Accept(this) : null;

			return Record(new CaseNode(whens, elseClause), sqlSearchedCaseExpression);
		}

		/// <summary>
		/// Visits a SqlWhenClause object and return an expression node.
		/// </summary>
		/// <param name="sqlWhenClause">The SqlWhenClause object to accept.</param>
		public override TypeExpressionNode Visit(SqlWhenClause sqlWhenClause)
		{
			var condition = sqlWhenClause.Condition.Accept(this);

			var results = sqlWhenClause.Result.Accept(this);

			// A WHEN is modelled as an unnamed operator over its condition and its result, in that
			// order.
			return Record(new OperatorNode(string.Empty, condition, results), sqlWhenClause);
		}

		/// <summary>
		/// Visits a SqlRowValueExpression object and return an expression node.
		/// </summary>
		/// <param name="sqlRowValueExpression">The SqlRowValueExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlRowValueExpression sqlRowValueExpression)
		{
			var dataTypes = new List<TypeExpressionNode>(sqlRowValueExpression.Components.Count);

			foreach (var component in sqlRowValueExpression.Components)
			{
				dataTypes.Add(component.Accept(this));
			}

			// A row value becomes the "(,,,)" operator whose operands are the component types in
			// order.
			return Record(new OperatorNode("(,,,)", dataTypes), sqlRowValueExpression);
		}

		/// <summary>
		/// Visits a SqlTableName object and return an expression node.
		/// </summary>
		/// <param name="tableName">The SqlTableName object to accept.</param>
		public override TypeExpressionNode Visit(SqlTableName tableName)
		{
			// This looks up the schema table by its exact name. What happens when the name is
			// missing depends on the indexer of the Tables collection.
			var schema = dataSchema.Tables[tableName.Name];
			return Record(new ExternalTableNode(tableName.Name, schema), tableName);
		}

		/// <summary>
		/// Visits a SqlNull object and return an expression node.
		/// </summary>
		/// <param name="sqlNull">The SqlNull object to accept.</param>
		public override TypeExpressionNode Visit(SqlNull sqlNull)
		{
			return Record(new NullNode(), sqlNull);
		}

		/// <summary>
		/// Visits a SqlStringValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlStringValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlStringValue value)
		{
			// A literal becomes a type variable seeded with the value's expected type, so its
			// concrete external type can be chosen later from context.
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlIntegerValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlIntegerValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlIntegerValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlDecimalValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlDecimalValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlDecimalValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlFloatingPointValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlFloatingPointValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlFloatingPointValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlTruthValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlTruthValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlTruthValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlLiteralValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlLiteralValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlLiteralValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlDateValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlDateValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlDateValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlTimeValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlTimeValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlTimeValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlTimeSpanValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlTimeSpanValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlTimeSpanValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlDateTimeValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlDateTimeValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlDateTimeValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlBinaryValue object and return an expression node.
		/// </summary>
		/// <param name="value">The SqlBinaryValue object to accept.</param>
		public override TypeExpressionNode Visit(SqlBinaryValue value)
		{
			return Record(new TypeVariableNode(value.ExpectedType), value);
		}

		/// <summary>
		/// Visits a SqlColumnName object and return an expression node.
		/// </summary>
		/// <param name="columnName">The SqlColumnName object to accept.</param>
		public override TypeExpressionNode Visit(SqlColumnName columnName)
		{
			// Columns resolve against the table on top of the stack, so a column is typed against
			// the most recently visited FROM clause. Each query pops its table when it finishes,
			// so after a subquery the outer table is on top again. With an empty stack, Peek throws
			// InvalidOperationException.
			var currentTable = this.tableStack.Peek();

			// A mismatch only counts when both sides carry a table name. An unqualified column, or
			// a table with no name, skips the check and is looked up directly.
			if (!string.IsNullOrWhiteSpace(currentTable.TableName)
				&& !string.IsNullOrWhiteSpace(columnName.TableName)
				&& string.CompareOrdinal(currentTable.TableName, columnName.TableName) != 0)
			{
				throw new InvalidOperationException($"Table name mismatch: {currentTable.TableName} != {columnName.TableName}");
			}

			return Record(currentTable.LookupColumnType(columnName.ColumnName), columnName);
		}

		/// <summary>
		/// Visits a SqlColumnReference object and return an expression node.
		/// </summary>
		/// <param name="columnReference">The SqlColumnReference object to accept.</param>
		public override TypeExpressionNode Visit(SqlColumnReference columnReference)
		{
			return Record(columnReference.Expression.Accept(this), columnReference);
		}

		/// <summary>
		/// Visits a SqlInnerJoinOperation object and return an expression node.
		/// </summary>
		/// <param name="innerJoinOperation">The SqlInnerJoinOperation object to accept.</param>
		public override TypeExpressionNode Visit(SqlInnerJoinOperation innerJoinOperation)
		{
			return VisitJoinOperation(innerJoinOperation);
		}

		/// <summary>
		/// Visits a SqlLeftOuterJoinOperation object and return an expression node.
		/// </summary>
		/// <param name="leftOuterJoinOperation">The SqlLeftOuterJoinOperation object to accept.</param>
		public override TypeExpressionNode Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
		{
			return VisitJoinOperation(leftOuterJoinOperation);
		}

		/// <summary>
		/// Visits a SqlRightOuterJoinOperation object and return an expression node.
		/// </summary>
		/// <param name="rightOuterJoinOperation">The SqlRightOuterJoinOperation object to accept.</param>
		public override TypeExpressionNode Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
		{
			return VisitJoinOperation(rightOuterJoinOperation);
		}

		/// <summary>
		/// Visits a SqlFullOuterJoinOperation object and return an expression node.
		/// </summary>
		/// <param name="fullOuterJoinOperation">The SqlFullOuterJoinOperation object to accept.</param>
		public override TypeExpressionNode Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
		{
			return VisitJoinOperation(fullOuterJoinOperation);
		}

		/// <summary>
		/// Visits a SqlCrossJoinOperation object and return an expression node.
		/// </summary>
		/// <param name="crossJoinOperation">The SqlCrossJoinOperation object to accept.</param>
		public override TypeExpressionNode Visit(SqlCrossJoinOperation crossJoinOperation)
		{
			return VisitJoinOperation(crossJoinOperation);
		}

		/// <summary>
		/// Visits a SqlSubquery object and return an expression node.
		/// </summary>
		/// <param name="selectSubquery">The SqlSubquery object to accept.</param>
		public override TypeExpressionNode Visit(SqlSubquery selectSubquery)
		{
			var queryNode = selectSubquery.Query.Accept(this);

			return Record(queryNode, selectSubquery);
		}

		/// <summary>
		/// Visits a SqlSubqueryTableReference object and return an expression node.
		/// </summary>
		/// <param name="subqueryTableReference">The SqlSubqueryTableReference object to accept.</param>
		public override TypeExpressionNode Visit(SqlSubqueryTableReference subqueryTableReference)
		{
			// The cast requires the subquery visit to produce a TableNode.
			var inner = (TableNode)subqueryTableReference.Subquery.Accept(this);

			return Record(new WrappedTableNode(subqueryTableReference.Alias, inner), subqueryTableReference);
		}

		/// <summary>
		/// Visits a SqlSelectTableReference object and return an expression node.
		/// </summary>
		/// <param name="selectSubquery">The SqlSelectTableReference object to accept.</param>
		public override TypeExpressionNode Visit(SqlSelectTableReference selectSubquery)
		{
			var subqueryNode = selectSubquery.Query.Accept(this);

			return Record(subqueryNode, selectSubquery);
		}

		/// <summary>
		/// Visits a SqlUnionOperation object and return an expression node. The columns of a union
		/// take the names and types of its left operand, so the left table node stands for the union;
		/// the right operand is visited so that its expressions are typed too.
		/// </summary>
		/// <param name="sqlUnionOperation">The SqlUnionOperation object to accept.</param>
		public override TypeExpressionNode Visit(SqlUnionOperation sqlUnionOperation)
		{
			var left = sqlUnionOperation.Left.Accept(this);
			sqlUnionOperation.Right.Accept(this);

			return Record(left, sqlUnionOperation);
		}

		/// <summary>
		/// Visits a SqlCorrespondingOnSpecification object; it names columns only, so no type is attached.
		/// </summary>
		/// <param name="sqlCorrespondingOnSpecification">The SqlCorrespondingOnSpecification object to accept.</param>
		public override TypeExpressionNode Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlCorrespondingColumnSpecification object; it names a column only, so no type is attached.
		/// </summary>
		/// <param name="sqlCorrespondingColumnSpecification">The SqlCorrespondingColumnSpecification object to accept.</param>
		public override TypeExpressionNode Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlUnpivotExpression object and return an expression node: the unpivoted table is
		/// typed through its input table.
		/// </summary>
		/// <param name="unpivotExpression">The SqlUnpivotExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlUnpivotExpression unpivotExpression)
		{
			var input = unpivotExpression.InputTable.Accept(this);

			return Record(input, unpivotExpression);
		}

        /// <summary>
		/// Visits a SqlTableNameReference object and return an expression node.
		/// </summary>
		/// <param name="tableNameReference">The SqlTableNameReference object to accept.</param>
		public override TypeExpressionNode Visit(SqlTableNameReference tableNameReference)
		{
			var tableName = (TableNode)tableNameReference.TableName.Accept(this);

			// Create a new subnode for the alias.
			if (!string.IsNullOrWhiteSpace(tableNameReference.Alias))
			{
				// With an alias, the table node is wrapped so that columns are seen under the
				// alias name. Without one, the bare table node is used.
				tableName = new WrappedTableNode(tableNameReference.Alias, tableName);
			}

			return Record(tableName, tableNameReference);
		}

		/// <summary>
		/// Visits a SqlFunctionCall object and return an expression node.
		/// </summary>
		/// <param name="sqlFunctionCall">The SqlFunctionCall object to accept.</param>
		public override TypeExpressionNode Visit(SqlFunctionCall sqlFunctionCall)
		{
			var parameters = new List<TypeExpressionNode>(sqlFunctionCall.Parameters.Count);

			foreach (var expression in sqlFunctionCall.Parameters)
			{
				parameters.Add(expression.Accept(this));
			}

			// Special case: "SN" is an alias for "###COALESCE".
			if (sqlFunctionCall.Name.ToUpperInvariant() == "SN")
			{
				return Record(new OperatorNode("###COALESCE", parameters), sqlFunctionCall);
			}
			else
			{
				return Record(new FunctionNode(sqlFunctionCall.Name, parameters), sqlFunctionCall);
			}
		}

		/// <summary>
		/// Visits a SqlSetFunctionCall object and return an expression node.
		/// </summary>
		/// <param name="sqlSetFunctionCall">The SqlSetFunctionCall object to accept.</param>
		public override TypeExpressionNode Visit(SqlSetFunctionCall sqlSetFunctionCall)
		{
			// Set function parameters are visited in order. Any DISTINCT or ALL modifier is not
			// carried into the FunctionNode.
			var parameters = new List<TypeExpressionNode>();
			foreach (var expression in sqlSetFunctionCall.Parameters)
			{
				parameters.Add(expression.Accept(this));
			}

			return Record(new FunctionNode(sqlSetFunctionCall.Name, parameters), sqlSetFunctionCall);
		}

		/// <summary>
		/// Visits a SqlBitType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlBitType object to accept.</param>
		public override TypeExpressionNode Visit(SqlBitType type)
		{
			// Data type nodes have no value type of their own. Casts read their target from the
			// DataType property instead of visiting it.
			return null;
		}

		/// <summary>
		/// Visits a SqlCharType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlCharType object to accept.</param>
		public override TypeExpressionNode Visit(SqlCharType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlVarcharType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlVarcharType object to accept.</param>
		public override TypeExpressionNode Visit(SqlVarcharType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlIntegerType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlIntegerType object to accept.</param>
		public override TypeExpressionNode Visit(SqlIntegerType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlLongType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlLongType object to accept.</param>
		public override TypeExpressionNode Visit(SqlLongType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlFloatType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlFloatType object to accept.</param>
		public override TypeExpressionNode Visit(SqlFloatType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlDoubleType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlDoubleType object to accept.</param>
		public override TypeExpressionNode Visit(SqlDoubleType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlNumericType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlNumericType object to accept.</param>
		public override TypeExpressionNode Visit(SqlNumericType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlDecimalType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlDecimalType object to accept.</param>
		public override TypeExpressionNode Visit(SqlDecimalType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlDateTimeType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlDateTimeType object to accept.</param>
		public override TypeExpressionNode Visit(SqlDateTimeType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlDateType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlDateType object to accept.</param>
		public override TypeExpressionNode Visit(SqlDateType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlTimeType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlTimeType object to accept.</param>
		public override TypeExpressionNode Visit(SqlTimeType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlTimeSpanType object and return an expression node.
		/// </summary>
		/// <param name="type">The SqlTimeSpanType object to accept.</param>
		public override TypeExpressionNode Visit(SqlTimeSpanType type)
		{
			return null;
		}

		/// <summary>
		/// Visits a SqlBinaryExpression object and return an expression node.
		/// </summary>
		/// <param name="binaryOperatorExpression">The SqlBinaryExpression object to accept.</param>
		public override TypeExpressionNode Visit(SqlBinaryExpression binaryOperatorExpression)
		{
			var operatorNode = new OperatorNode(binaryOperatorExpression.OperatorName,
						binaryOperatorExpression.Left.Accept(this),
						binaryOperatorExpression.Right.Accept(this));

			return Record(operatorNode, binaryOperatorExpression);
		}

		/// <summary>
		/// Visits an SqlJoinOperation and returns the format of the result type.
		/// </summary>
		private TypeExpressionNode VisitJoinOperation(SqlJoinOperation sqlJoinOperation)
		{
			// Both sides of the join must produce table nodes, so a join operand that yields any
			// other node will throw here.
			var left = (TableNode) sqlJoinOperation.Left.Accept(this);
			var right = (TableNode) sqlJoinOperation.Right.Accept(this);

			// A cross join has no condition, so its condition stays null.
			var condition = sqlJoinOperation.Condition != null ? sqlJoinOperation.Condition.Accept(this) : null;

			return Record(new JoinedTableNode(left, right, condition), sqlJoinOperation);
		}

		private TypeExpressionNode Record(TypeExpressionNode type, SqlTreeNode astNode)
		{
			// Record solves the node eagerly and with a null first argument, so a node that cannot
			// be solved yet keeps its result type and cast unset rather than failing; the tree is
			// still recorded and handed on.
			ExternalTypeInfo resultType;
			string targetDataType;
			if (type.TrySolve(null, this.typeArbiter, out resultType, out targetDataType))
			{
				type.ResultType = resultType;
				type.ExplicitCastDataType = targetDataType;
			}

			// Each source node maps to exactly one type node. Visiting the same source node twice
			// overwrites the earlier entry, and that map is what TryInject later applies to the
			// tree.
			this.typeMap[astNode] = type;
			IList<SqlTreeNode> nodes;
			// The reverse map lets one type node collect every source node that shares it, for
			// example a FROM clause and the table reference it wraps both map to the same
			// TableNode.
			if (!this.nodeMap.TryGetValue(type, out nodes))
			{
				nodes = new List<SqlTreeNode>();
				this.nodeMap[type] = nodes;
			}
			nodes.Add(astNode);

			return type;
		}
	}
}
