/*
 * Builds a new query tree that mirrors a given one node by node, using double dispatch: each
 * node's Accept calls the matching Visit overload here. Every overload first copies its children
 * by calling Accept on each and popping that child's copy at once, then pushes exactly one new
 * node built from those copies and the node's own settings, mostly through SqlQueryFactory.
 * Because each overload leaves exactly one node behind, a parent can always pop its child's copy
 * right after the child's Accept returns, and after a top-level Accept the finished copy sits on
 * top of the stack for Result. A null child is passed on as a null argument rather than visited.
 * Transform wraps the accept-and-pop step for subclasses, and three private helpers share it among
 * binary expressions, joins and unions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;


namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	/// <summary>
	/// This class creates a deep copy of a query by using the SqlQueryVisitor interface.
	/// </summary>
    [DataAccessApi]
	public class CopyVisitor : SqlQueryVisitor
	{
		/// <summary>
		/// Working stack shared by every overload and helper. Intermediate copies live in method
		/// locals, not here: each child copy is popped immediately, so one top-level visit raises
		/// the depth by at most one above where it started. For NOT (x IS NULL) the copy of x is
		/// pushed (depth 1) and popped by the IS NULL overload (0), which pushes its own node (1);
		/// the NOT overload pops and pushes (1), so only the outermost copy remains.
		/// </summary>
		readonly Stack<SqlTreeNode> stack = new Stack<SqlTreeNode>();

		/// <summary>
		/// Protected, so copies are made through a subclass instance. The stack starts empty, so
		/// Result throws InvalidOperationException until something has been visited.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Nothing runs the risk of being called.")]
		protected CopyVisitor() { }

		/// <summary>
		/// Gets the copied query.
		/// </summary>
		public SqlTreeNode Result {
			// Peek leaves the copy on the stack, so Result can be read repeatedly. A later
			// top-level Accept on the same instance pushes on top of it, so Result then returns
			// the newest copy while older ones stay below. Copies made through Transform have
			// already been popped and do not show up here.
			get { return stack.Peek(); }
		}

		/// <summary>
		/// Gets the copy visitors node stack.
		/// </summary>
		protected Stack<SqlTreeNode> Stack {
			// Same object as the private field, so subclass overrides that use it must keep the
			// rule: pop one node per visited child and push exactly one node of their own.
			get { return stack; }
		}

		/// <summary>
		/// Internal use only
		/// </summary>
		protected T Transform<T>(T node) where T : SqlTreeNode
		{
			// Accept dispatches into the overload for the node's runtime type, which pushes one
			// copy; popping it returns the copy and restores the stack to its depth before the
			// call. A null node throws NullReferenceException here.
			node.Accept(this);
			// If an override pushes nothing, this Pop takes an unrelated node or throws
			// InvalidOperationException on an empty stack; if the copy is not a T, the cast throws
			// InvalidCastException.
			return (T)Stack.Pop();
		}

        #region SqlQueryVisitor Members

        /// <summary>
		/// Accept an SqlQuery visitor.
		/// </summary>
		/// <param name="query">The SqlQuery.</param>
		public override void Visit(SqlQuery query)
		{
			// Clauses are copied in a fixed order: select, from, where, group by, having, order
			// by, then parameters. Each optional clause is accepted only when present and popped
			// only when present, so a missing clause pushes and pops nothing and reaches
			// CreateQuery as null.
			query.SelectClause?.Accept(this);
			SqlSelectClause selectClause = query.SelectClause == null ? null : (SqlSelectClause)stack.Pop();

			query.FromClause?.Accept(this);
			SqlFromClause fromClause = query.FromClause == null ? null : (SqlFromClause)stack.Pop();

			query.WhereClause?.Accept(this);
			SqlWhereClause whereClause = query.WhereClause == null ? null : (SqlWhereClause)stack.Pop();

			query.GroupByClause?.Accept(this);
			SqlGroupByClause groupByClause = query.GroupByClause == null ? null : (SqlGroupByClause)stack.Pop();

			query.HavingClause?.Accept(this);
			SqlHavingClause havingClause = query.HavingClause == null ? null : (SqlHavingClause)stack.Pop();
			
			query.OrderByClause?.Accept(this);
			SqlOrderByClause orderByClause = query.OrderByClause == null ? null : (SqlOrderByClause)stack.Pop();
			
			// Parameters is accepted without a null check, so a query must always carry a
			// collection. Visit(SqlParameterCollection) pushes that same collection object, which
			// is popped here.
			query.Parameters.Accept(this);
			SqlParameterCollection parameters = (SqlParameterCollection)stack.Pop();

			// Every child copy has been popped by now, so the stack is back at its entry depth and
			// this push leaves exactly one node more, the new query.
			stack.Push(SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, groupByClause, havingClause, orderByClause, parameters));
		}

		/// <summary>
		/// Accept an SqlSelectClause visitor.
		/// </summary>
		/// <param name="selectClause">The SqlSelectClause.</param>
		public override void Visit(SqlSelectClause selectClause)
		{
			List<SqlColumnReference> columns;
			// A null column list is passed on as null, while an empty list yields a new empty
			// list; three columns yield a new list of three copies in the same order.
			if (selectClause.Columns != null)
			{
				columns = new List<SqlColumnReference>();
				foreach (var selectedColumns in selectClause.Columns)
				{
					selectedColumns.Accept(this);
					// Popping right after each Accept pairs every column with its own copy;
					// pushing all copies first and popping afterwards would reverse their order.
					columns.Add((SqlColumnReference)stack.Pop());
				}
			}
			else
			{
				columns = null;
			}
			// Distinct and TopClause go to the factory as they are; TopClause is not visited, so
			// only the columns pass through the copy step.
			stack.Push(SqlQueryFactory.CreateSelectClause(columns, selectClause.Distinct, selectClause.TopClause));
		}

		/// <summary>
		/// Accept an SqlFromClause visitor.
		/// </summary>
		/// <param name="fromClause">The SqlFromClause.</param>
		public override void Visit(SqlFromClause fromClause)
		{
			// Whatever kind of table reference this is, its overload pushes one node, which is
			// cast back to SqlTableReference here.
			fromClause.TableReference?.Accept(this);
			SqlTableReference table = fromClause.TableReference == null ? null : (SqlTableReference)stack.Pop();
			stack.Push(SqlQueryFactory.CreateFromClause(table));
		}

		/// <summary>
		/// Accept an SqlWhereClause visitor.
		/// </summary>
		/// <param name="whereClause">The SqlWhereClause.</param>
		public override void Visit(SqlWhereClause whereClause)
		{
			// The where expression can be any expression tree; its copy is built bottom-up by the
			// nested Visit calls, and only the outermost new node is left for this method to pop.
			whereClause.Expression?.Accept(this);
			SqlExpression expression = whereClause.Expression == null ? null : (SqlExpression)stack.Pop();

			stack.Push(SqlQueryFactory.CreateWhereClause(expression));
		}

		/// <summary>
		/// Accept an SqlGroupByClause visitor.
		/// </summary>
		/// <param name="groupByClause">The SqlGroupByClause.</param>
		public override void Visit(SqlGroupByClause groupByClause)
		{
			List<SqlColumnReference> columns;

			// Same null-versus-empty handling as the select list: null stays null, an empty list
			// becomes a new empty list.
			if (groupByClause.Columns != null)
			{
				columns = new List<SqlColumnReference>();
				foreach (var c in groupByClause.Columns)
				{
					c.Accept(this);
					columns.Add((SqlColumnReference)stack.Pop());
				}
			}
			else
			{
				columns = null;
			}

			stack.Push(SqlQueryFactory.CreateGroupByClause(columns));
		}

		/// <summary>
		/// Accept an SqlOrderByClause visitor.
		/// </summary>
		/// <param name="orderByClause">The SqlOrderByClause.</param>
		public override void Visit(SqlOrderByClause orderByClause)
		{
			List<SqlOrderBySpecification> orderedColumns;
			// Each sort key goes through Visit(SqlOrderBySpecification), and the loop keeps the
			// keys in their original order.
			if (orderByClause.OrderedColumns != null)
			{
				orderedColumns = new List<SqlOrderBySpecification>();
				foreach (var orderBySpec in orderByClause.OrderedColumns)
				{
					orderBySpec.Accept(this);
					orderedColumns.Add((SqlOrderBySpecification)stack.Pop());
				}
			}
			else
			{
				orderedColumns = null;
			}
			stack.Push(SqlQueryFactory.CreateOrderByClause(orderedColumns));
		}

		/// <summary>
		/// Accept an SqlOrderBySpecification visitor.
		/// </summary>
		/// <param name="orderBySpecification">The SqlOrderBySpecification.</param>
		public override void Visit(SqlOrderBySpecification orderBySpecification)
		{
		    // Column is a plain string rather than a node, so nothing is visited; the new
		    // specification gets the same column text and sort order.
		    string column = orderBySpecification.Column;
			stack.Push(SqlQueryFactory.CreateOrderBySpecification(column, orderBySpecification.SortOrder));
		}


		/// <summary>
		/// Accept an SqlHavingClause visitor.
		/// </summary>
		/// <param name="havingClause">The SqlHavingClause.</param>
		public override void Visit(SqlHavingClause havingClause)
		{
			// Copied exactly like the where clause: a missing expression becomes a null argument
			// to the factory.
			havingClause.Expression?.Accept(this);
			SqlExpression expression = havingClause.Expression == null ? null : (SqlExpression)stack.Pop();
			stack.Push(SqlQueryFactory.CreateHavingClause(expression));
		}

		/// <summary>
		/// Accept an SqlNotExpression visitor.
		/// </summary>
		/// <param name="notExpression">The NotExpression.</param>
		public override void Visit(SqlNotExpression notExpression)
		{
			// The single-operand wrappers (not, unary minus, is null, is not null) all copy their
			// operand first and then pass ExpectedType along unchanged.
			notExpression.Expression?.Accept(this);
			SqlExpression expression = notExpression.Expression == null ? null : (SqlExpression)stack.Pop();
			stack.Push(SqlQueryFactory.CreateNotExpression(expression, notExpression.ExpectedType));
		}

		/// <summary>
		/// Accept an SqlUnaryMinusExpression visitor.
		/// </summary>
		/// <param name="unaryMinusExpression">The SqlUnaryMinusExpression.</param>
		public override void Visit(SqlUnaryMinusExpression unaryMinusExpression)
		{
			unaryMinusExpression.Expression?.Accept(this);
			SqlExpression expression = unaryMinusExpression.Expression == null ? null : (SqlExpression)stack.Pop();
			stack.Push(SqlQueryFactory.CreateUnaryMinusExpression(expression, unaryMinusExpression.ExpectedType));
		}

		/// <summary>
		/// Accept an SqlIsExpression visitor.
		/// </summary>
		/// <param name="sqlIsExpression">The sqlIsExpression.</param>
		public override void Visit(SqlIsExpression sqlIsExpression)
		{
			// Left is popped as a general expression, but Right is cast to SqlTruthValue, so the
			// right side's copy must come back as that type or the cast throws
			// InvalidCastException.
			sqlIsExpression.Left?.Accept(this);
			SqlExpression left = sqlIsExpression.Left == null ? null : (SqlExpression)stack.Pop();

			sqlIsExpression.Right?.Accept(this);
			SqlTruthValue right = sqlIsExpression.Right == null ? null : (SqlTruthValue)stack.Pop();

			stack.Push(SqlQueryFactory.CreateIsExpression(left, right, sqlIsExpression.ExpectedType));
		}

		/// <summary>
		/// Accept an SqlIsNotExpression visitor.
		/// </summary>
		/// <param name="sqlIsNotExpression">The sqlIsNotExpression.</param>
		public override void Visit(SqlIsNotExpression sqlIsNotExpression)
		{
			// Same shape as the IS expression, assembled with the IS NOT factory method.
			sqlIsNotExpression.Left?.Accept(this);
			SqlExpression left = sqlIsNotExpression.Left == null ? null : (SqlExpression)stack.Pop();

			sqlIsNotExpression.Right?.Accept(this);
			SqlTruthValue right = sqlIsNotExpression.Right == null ? null : (SqlTruthValue)stack.Pop();

			stack.Push(SqlQueryFactory.CreateIsNotExpression(left, right, sqlIsNotExpression.ExpectedType));
		}

		/// <summary>
		/// Accept an SqlIsNullExpression visitor.
		/// </summary>
		/// <param name="sqlIsNullExpression">The sqlIsNullExpression.</param>
		public override void Visit(SqlIsNullExpression sqlIsNullExpression)
		{
			// One operand, copied before the new node is built around it.
			sqlIsNullExpression.Expression?.Accept(this);
			SqlExpression expression = sqlIsNullExpression.Expression == null ? null : (SqlExpression)stack.Pop();

			stack.Push(SqlQueryFactory.CreateIsNullExpression(expression, sqlIsNullExpression.ExpectedType));
		}

		/// <summary>
		/// Accept an SqlIsNotNullExpression visitor.
		/// </summary>
		/// <param name="sqlIsNotNullExpression">The sqlIsNotNullExpression.</param>
		public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
		{
			sqlIsNotNullExpression.Expression?.Accept(this);
			SqlExpression expression = sqlIsNotNullExpression.Expression == null ? null : (SqlExpression)stack.Pop();
			stack.Push(SqlQueryFactory.CreateIsNotNullExpression(expression, sqlIsNotNullExpression.ExpectedType));
		}

        /// <summary>
        /// Accept an SqlInQueryExpression visitor.
        /// </summary>
        /// <param name="sqlInQueryExpression">The sqlInQueryExpression.</param>
        public override void Visit(SqlInQueryExpression sqlInQueryExpression)
        {
            // Right is a whole query, so copying it runs Visit(SqlQuery) recursively, including
            // that query's own parameter collection.
            sqlInQueryExpression.Left?.Accept(this);
            SqlExpression left = sqlInQueryExpression.Left == null ? null : (SqlExpression)stack.Pop();

            sqlInQueryExpression.Right?.Accept(this);
            // Negated and ExpectedType go to the factory as they are; only the operand and the
            // query are visited.
            SqlQuery right = sqlInQueryExpression.Right == null ? null : (SqlQuery)stack.Pop();
            stack.Push(SqlQueryFactory.CreateInExpression(left, right, sqlInQueryExpression.Negated, sqlInQueryExpression.ExpectedType));
        }

        /// <summary>
        /// Accept an SqlInValuesExpression visitor.
        /// </summary>
        /// <param name="sqlInValuesExpression">The sqlInValuesExpression.</param>
        public override void Visit(SqlInValuesExpression sqlInValuesExpression)
        {
            // Left is copied first, then the value list item by item in order; for x IN (1, 2, 3)
            // the new list holds three value copies. A null list stays null.
            sqlInValuesExpression.Left?.Accept(this);
            SqlExpression left = sqlInValuesExpression.Left == null ? null : (SqlExpression)stack.Pop();

            List<SqlExpression> right;
            if (sqlInValuesExpression.Right != null)
            {
                right = new List<SqlExpression>();
                foreach (var expr in sqlInValuesExpression.Right)
                {
                    expr.Accept(this);
                    right.Add((SqlExpression)stack.Pop());
                }
            }
            else
            {
                right = null;
            }
            stack.Push(SqlQueryFactory.CreateInExpression(left, right, sqlInValuesExpression.Negated, sqlInValuesExpression.ExpectedType));
        }

        /// <summary>
        /// Accept an SqlBetweenExpression visitor.
        /// </summary>
        /// <param name="sqlBetweenExpression">The sqlBetweenExpression.</param>
        public override void Visit(SqlBetweenExpression sqlBetweenExpression)
        {
            // Tested expression, lower bound and upper bound are visited in that order; each is
            // popped before the next is visited, so the three copies land in the right arguments.
            sqlBetweenExpression.Expression?.Accept(this);
            SqlExpression expression = sqlBetweenExpression.Expression == null ? null : (SqlExpression)stack.Pop();

            sqlBetweenExpression.LowerBound?.Accept(this);
            SqlExpression lowerBound = sqlBetweenExpression.LowerBound == null ? null : (SqlExpression)stack.Pop();

            sqlBetweenExpression.UpperBound?.Accept(this);
            SqlExpression upperBound = sqlBetweenExpression.UpperBound == null ? null : (SqlExpression)stack.Pop();

            stack.Push(SqlQueryFactory.CreateBetweenExpression(expression, lowerBound, upperBound, sqlBetweenExpression.ExpectedType));
        }

        /// <summary>
        /// Accept an SqlLikeExpression visitor.
        /// </summary>
        /// <param name="sqlLikeExpression">The sqlLikeExpression.</param>
        public override void Visit(SqlLikeExpression sqlLikeExpression)
        {
			// MatchExpression and Pattern are visited without a null check, so both must be
			// present; only the escape character is optional. This overload goes through the Stack
			// property, which is the same object as the field.
			sqlLikeExpression.MatchExpression.Accept(this);
			SqlExpression matchExpression = (SqlExpression)Stack.Pop();

			sqlLikeExpression.Pattern.Accept(this);
			SqlExpression pattern = (SqlExpression)Stack.Pop();

			sqlLikeExpression.EscapeCharacter?.Accept(this);
			SqlExpression escapeCharacter = sqlLikeExpression.EscapeCharacter == null ? null : (SqlExpression)Stack.Pop();

			Stack.Push(SqlQueryFactory.CreateLikeExpression(matchExpression, pattern, escapeCharacter, sqlLikeExpression.Negated, sqlLikeExpression.ExpectedType));
		}

        /// <summary>
        /// Accept an SqlCoalesceExpression visitor.
        /// </summary>
        /// <param name="sqlCoalesceExpression">The sqlCoalesceExpression.</param>
        public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
        {
            // Arguments are copied in order; a null argument list stays null.
            List<SqlExpression> parameters;
            if (sqlCoalesceExpression.Parameters != null)
            {
                parameters = new List<SqlExpression>();
                foreach (var p in sqlCoalesceExpression.Parameters)
                {
                    p.Accept(this);
                    parameters.Add((SqlExpression)stack.Pop());
                }
            }
            else
            {
                parameters = null;
            }
            stack.Push(SqlQueryFactory.CreateCoalesceFunction(parameters, sqlCoalesceExpression.ExpectedType));
        }

		/// <summary>
		/// Accept an SqlCastExpression visitor.
		/// </summary>
		/// <param name="sqlCastExpression">The sqlCastExpression.</param>
		public override void Visit(SqlCastExpression sqlCastExpression)
		{
			// Unlike the system-specific cast below, the target data type here is itself a node
			// and is copied through one of the type overloads.
			sqlCastExpression.Expression?.Accept(this);
            SqlExpression expression = sqlCastExpression.Expression == null ? null : (SqlExpression)stack.Pop();

			sqlCastExpression.DataType?.Accept(this);
			SqlDataType dataType = sqlCastExpression.DataType == null ? null : (SqlDataType)stack.Pop();

            stack.Push(SqlQueryFactory.CreateCast(expression, dataType, sqlCastExpression.ExpectedType));
		}

		/// <summary>
		/// Accept a system-specific SqlCastExpression visitor.
		/// </summary>
		/// <param name="sqlSystemSpecificCastExpression">The sqlSystemSpecificCastExpression.</param>
		public override void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
		{
			// Only the operand is copied; DataType is handed to CreateCast as it is, not visited.
			sqlSystemSpecificCastExpression.Expression?.Accept(this);
			SqlExpression expression = sqlSystemSpecificCastExpression.Expression == null ? null : (SqlExpression)stack.Pop();

			stack.Push(SqlQueryFactory.CreateCast(expression, sqlSystemSpecificCastExpression.DataType, sqlSystemSpecificCastExpression.ExpectedType));
		}

        /// <summary>
        /// Accept an SqlSimpleCaseExpression visitor.
        /// </summary>
        /// <param name="sqlSimpleCaseExpression">The sqlSimpleCaseExpression.</param>
        public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
        {
            // Copies the tested value first, then each WHEN clause in order, then the ELSE result.
            // This uses the CreateCaseExpression overload with a leading condition argument, while
            // the searched form below calls the one without it.
            sqlSimpleCaseExpression.Condition?.Accept(this);
            SqlExpression condition = sqlSimpleCaseExpression.Condition == null ? null : (SqlExpression)stack.Pop();

            List<SqlWhenClause> whenClauses;
            if (sqlSimpleCaseExpression.WhenClauses != null)
            {
                whenClauses = new List<SqlWhenClause>();
                foreach (var whenClause in sqlSimpleCaseExpression.WhenClauses)
                {
                    whenClause.Accept(this);
                    whenClauses.Add((SqlWhenClause)stack.Pop());
                }
            }
            else
            {
                whenClauses = null;
            }

            SqlExpression elseClause;
            // The explicit if/else has the same effect as the ?. pattern used elsewhere: Accept
            // and Pop happen together or not at all.
            if (sqlSimpleCaseExpression.ElseClause != null)
            {
                sqlSimpleCaseExpression.ElseClause.Accept(this);
                elseClause = (SqlExpression)stack.Pop();
            }
            else
            {
                elseClause = null;
            }
            stack.Push(SqlQueryFactory.CreateCaseExpression(condition, whenClauses, elseClause, sqlSimpleCaseExpression.ExpectedType));
        }

        /// <summary>
        /// Accept an SqlSearchedCaseExpression visitor.
        /// </summary>
        /// <param name="sqlSearchedCaseExpression">The sqlSearchedCaseExpression.</param>
        public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
        {
            // No tested value here; only the WHEN clauses and the optional ELSE result are copied,
            // with the same null-versus-empty handling as the simple form.
            List<SqlWhenClause> whenClauses;
            if (sqlSearchedCaseExpression.WhenClauses != null)
            {
                whenClauses = new List<SqlWhenClause>();
                foreach (var whenClause in sqlSearchedCaseExpression.WhenClauses)
                {
                    whenClause.Accept(this);
                    whenClauses.Add((SqlWhenClause)stack.Pop());
                }
            }
            else
            {
                whenClauses = null;
            }

            SqlExpression elseClause;
            if (sqlSearchedCaseExpression.ElseClause != null)
            {
                sqlSearchedCaseExpression.ElseClause.Accept(this);
                elseClause = (SqlExpression)stack.Pop();
            }
            else
            {
                elseClause = null;
            }
            stack.Push(SqlQueryFactory.CreateCaseExpression(whenClauses, elseClause, sqlSearchedCaseExpression.ExpectedType));
        }

        /// <summary>
        /// Accept an SqlWhenClause visitor.
        /// </summary>
        /// <param name="sqlWhenClause">The sqlWhenClause.</param>
        public override void Visit(SqlWhenClause sqlWhenClause)
        {
            // Condition, then result; the finished clause is what the two case overloads pop in
            // their loops.
            sqlWhenClause.Condition?.Accept(this);
            SqlExpression condition = sqlWhenClause.Condition == null ? null : (SqlExpression)stack.Pop();

            sqlWhenClause.Result?.Accept(this);
            SqlExpression result = sqlWhenClause.Result == null ? null : (SqlExpression)stack.Pop();

            stack.Push(SqlQueryFactory.CreateWhenClause(condition, result));
        }

        /// <summary>
        /// Accept an SqlRowValueExpression visitor.
        /// </summary>
        /// <param name="sqlRowValueExpression">The sqlRowValueExpression.</param>
        public override void Visit(SqlRowValueExpression sqlRowValueExpression)
        {
            List<SqlExpression> components;
            // Components are copied in order, so a row of two expressions becomes a new row of two
            // copies; a null list stays null.
            if (sqlRowValueExpression.Components != null)
            {
                components = new List<SqlExpression>();
                foreach (var component in sqlRowValueExpression.Components)
                {
                    component.Accept(this);
                    components.Add((SqlExpression)stack.Pop());
                }
            }
            else
            {
                components = null;
            }
            stack.Push(SqlQueryFactory.CreateRowValueExpression(components));
        }

		/// <summary>
		/// Accept an SqlTableName visitor.
		/// </summary>
		/// <param name="tableName">The SqlTableName.</param>
		public override void Visit(SqlTableName tableName)
		{
            // Only Name is read; the table name node is rebuilt from it.
            stack.Push(SqlQueryFactory.CreateTableName(tableName.Name));
		}

		/// <summary>
		/// Accept an SqlNull visitor.
		/// </summary>
		/// <param name="sqlNull">The visited SqlNull</param>
		public override void Visit(SqlNull sqlNull)
		{
			// Only ExpectedType is carried over to the new null.
			stack.Push(SqlQueryFactory.CreateNull(sqlNull.ExpectedType));
		}

        /// <summary>
        /// Accept an SqlStringValue visitor.
        /// </summary>
        /// <param name="value">The SqlStringValue</param>
        public override void Visit(SqlStringValue value)
        {
            // String, integer, decimal, floating-point and binary values are rebuilt through
            // CreateValue from Value plus ExpectedType and ExpectedExternalTypeInfo, so both type
            // settings survive the copy.
            stack.Push(SqlQueryFactory.CreateValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept an SqlIntegerValue visitor.
        /// </summary>
        /// <param name="value">The SqlIntegerValue</param>
        public override void Visit(SqlIntegerValue value)
        {
            stack.Push(SqlQueryFactory.CreateValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept an SqlDecimalValue visitor.
        /// </summary>
        /// <param name="value">The SqlDecimalValue</param>
        public override void Visit(SqlDecimalValue value)
        {
            stack.Push(SqlQueryFactory.CreateValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept an SqlFloatingPointValue visitor.
        /// </summary>
        /// <param name="value">The SqlFloatingPointValue</param>
        public override void Visit(SqlFloatingPointValue value)
        {
            stack.Push(SqlQueryFactory.CreateValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept an SqlTruthValue visitor.
        /// </summary>
        /// <param name="value">The SqlTruthValue</param>
        public override void Visit(SqlTruthValue value)
        {
            // A truth value whose nullable Value is empty is not rebuilt as a truth value: the
            // copy comes from CreateNull with the same ExpectedType, and ExpectedExternalTypeInfo
            // is not passed in that branch. With Value true or false, all three settings are kept.
            stack.Push(value.Value.HasValue ? SqlQueryFactory.CreateTruthValue(value.Value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo) : SqlQueryFactory.CreateNull(value.ExpectedType));
        }

        /// <summary>
        /// Accept an SqlLiteralValue visitor.
        /// </summary>
        /// <param name="value">The SqlLiteralValue</param>
        public override void Visit(SqlLiteralValue value)
        {
            // Literal values have their own factory method rather than CreateValue, still with
            // both type settings.
            stack.Push(SqlQueryFactory.CreateLiteralValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept a date value visitor.
        /// </summary>
        /// <param name="value">The SqlDateValue</param>
        public override void Visit(SqlDateValue value)
        {
            // Date, time, time span and date-time values each use a dedicated factory method
            // instead of the generic CreateValue.
            stack.Push(SqlQueryFactory.CreateDateValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept a time value visitor.
        /// </summary>
        /// <param name="value">The SqlTimeValue</param>
        public override void Visit(SqlTimeValue value)
        {
            stack.Push(SqlQueryFactory.CreateTimeValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept a binary value visitor.
        /// </summary>
        /// <param name="value">The SqlBinaryValue</param>
        public override void Visit(SqlBinaryValue value)
        {
            stack.Push(SqlQueryFactory.CreateValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept a time span value visitor.
        /// </summary>
        /// <param name="value">The SqlTimeSpanValue</param>
        public override void Visit(SqlTimeSpanValue value)
        {
            stack.Push(SqlQueryFactory.CreateTimeSpanValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept a date time value visitor.
        /// </summary>
        /// <param name="value">The SqlDateTimeValue</param>
        public override void Visit(SqlDateTimeValue value)
        {
            stack.Push(SqlQueryFactory.CreateDateTimeValue(value.Value, value.ExpectedType, value.ExpectedExternalTypeInfo));
        }

        /// <summary>
        /// Accept an SqlColumnName visitor.
        /// </summary>
        /// <param name="columnName">The SqlColumnName</param>
        public override void Visit(SqlColumnName columnName)
        {
             // Not rebuilt through the factory: the node produces its own copy through
             // CreateClone.
             stack.Push(columnName.CreateClone());
        }

        /// <summary>
        /// Accept an SqlColumnReference visitor.
        /// </summary>
        /// <param name="columnReference">The SqlColumnReference.</param>
        public override void Visit(SqlColumnReference columnReference)
        {
            SqlExpression expression;
            // The expression under a column reference is optional; a reference without one is
            // rebuilt with a null expression and the same Alias.
            if (columnReference.Expression != null)
            {
                columnReference.Expression.Accept(this);
                expression = (SqlExpression)stack.Pop();
            }
            else
            {
                expression = null;
            }
            stack.Push(SqlQueryFactory.CreateAliasColumnReference(expression, columnReference.Alias));
        }

        /// <summary>
        /// Accept an SqlInnerJoinOperation visitor.
        /// </summary>
        /// <param name="innerJoinOperation">The SqlInnerJoinOperation.</param>
        public override void Visit(SqlInnerJoinOperation innerJoinOperation)
        {
            // All join kinds share VisitJoinOperation for their left, right and condition copies
            // and differ only in the factory method that assembles the result.
            VisitJoinOperation(innerJoinOperation, out SqlTableReference left, out SqlTableReference right, out SqlExpression condition);
            stack.Push(SqlQueryFactory.CreateInnerJoin(left, right, condition));
        }

        /// <summary>
        /// Accept an SqlLeftOuterJoinOperation visitor.
        /// </summary>
        /// <param name="leftOuterJoinOperation">The SqlLeftOuterJoinOperation.</param>
        public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
        {
            VisitJoinOperation(leftOuterJoinOperation, out SqlTableReference left, out SqlTableReference right, out SqlExpression condition);
            stack.Push(SqlQueryFactory.CreateLeftOuterJoin(left, right, condition));
        }

        /// <summary>
        /// Accept an SqlRightOuterJoinOperation visitor.
        /// </summary>
        /// <param name="rightOuterJoinOperation">The SqlRightOuterJoinOperation.</param>
        public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
        {
            VisitJoinOperation(rightOuterJoinOperation, out SqlTableReference left, out SqlTableReference right, out SqlExpression condition);
            stack.Push(SqlQueryFactory.CreateRightOuterJoin(left, right, condition));
        }

        /// <summary>
        /// Accept an SqlFullOuterJoinOperation visitor.
        /// </summary>
        /// <param name="fullOuterJoinOperation">The SqlFullOuterJoinOperation.</param>
        public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
        {
            VisitJoinOperation(fullOuterJoinOperation, out SqlTableReference left, out SqlTableReference right, out SqlExpression condition);
            stack.Push(SqlQueryFactory.CreateFullOuterJoin(left, right, condition));
        }

        /// <summary>
        /// Accept an SqlCrossJoinOperation visitor.
        /// </summary>
        /// <param name="crossJoinOperation">The SqlCrossJoinOperation.</param>
        public override void Visit(SqlCrossJoinOperation crossJoinOperation)
        {
            // A cross join still passes a condition argument; when the source has none, it is
            // null.
            VisitJoinOperation(crossJoinOperation, out SqlTableReference left, out SqlTableReference right, out SqlExpression condition);
            stack.Push(SqlQueryFactory.CreateCrossJoin(left, right, condition));
        }

        /// <summary>
        /// Accept an SqlUnionOperation visitor.
        /// </summary>
        /// <param name="sqlUnionOperation">The SqlUnionOperation.</param>
        public override void Visit(SqlUnionOperation sqlUnionOperation)
        {
            // Left and right inputs are copied before the CORRESPONDING specification; Distinct is
            // carried over as is.
            VisitBinaryTableReferenceOperator(sqlUnionOperation, out SqlTableReference left, out SqlTableReference right);
            SqlCorrespondingOnSpecification corresponding;
            if (sqlUnionOperation.CorrespondingSpecification != null)
            {
                sqlUnionOperation.CorrespondingSpecification.Accept(this);
                corresponding = (SqlCorrespondingOnSpecification)stack.Pop();
            }
            else
            {
                corresponding = null;
            }

            stack.Push(SqlQueryFactory.CreateUnion(left, right, sqlUnionOperation.Distinct, corresponding));
        }

        /// <summary>
        /// Accept an SqlCorrespondingOnSpecification visitor.
        /// </summary>
        /// <param name="sqlCorrespondingOnSpecification">The SqlCorrespondingOnSpecification.</param>
        public override void Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification)
        {
            List<SqlCorrespondingColumnSpecification> columns;
            // Each column pair goes through Visit(SqlCorrespondingColumnSpecification) in order; a
            // null list stays null.
            if (sqlCorrespondingOnSpecification.CorrespondingColumns != null)
            {
                columns = new List<SqlCorrespondingColumnSpecification>();
                foreach (var corresponding in sqlCorrespondingOnSpecification.CorrespondingColumns)
                {
                    corresponding.Accept(this);
                    columns.Add((SqlCorrespondingColumnSpecification)stack.Pop());
                }
            }
            else
            {      
                columns = null;
            }
            stack.Push(SqlQueryFactory.CreateCorrespondingOnSpecification(columns));
        }

        /// <summary>
        /// Accept an SqlCorrespondingColumnSpecification visitor.
        /// </summary>
        /// <param name="sqlCorrespondingColumnSpecification">The SqlCorrespondingColumnSpecification.</param>
        public override void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
        {
            SqlColumnName left;
            // Both column names go through Visit(SqlColumnName), so each side becomes a clone;
            // ResultColumnName is passed on without visiting.
            if (sqlCorrespondingColumnSpecification.FirstColumnName != null)
            {
                sqlCorrespondingColumnSpecification.FirstColumnName.Accept(this);
                left = (SqlColumnName)stack.Pop();
            }
            else
            {
                left = null;
            }

            SqlColumnName right;
            if (sqlCorrespondingColumnSpecification.SecondColumnName != null)
            {
                sqlCorrespondingColumnSpecification.SecondColumnName.Accept(this);
                right = (SqlColumnName)stack.Pop();
            }
            else
            {
                right = null;
            }

            stack.Push(SqlQueryFactory.CreateCorrespondingColumnSpecification(left, right, sqlCorrespondingColumnSpecification.ResultColumnName));
        }

        /// <summary>
        /// Accept an SqlUnpivotExpression visitor.
        /// </summary>
        /// <param name="unpivotExpression">The SqlUnpivotExpression.</param>
        public override void Visit(SqlUnpivotExpression unpivotExpression)
        {
            SqlTableReference table;
            // Input table, value column and pivot column are copied in that order, each optional,
            // then the narrowed columns as column references; Alias is passed on as is.
            if (unpivotExpression.InputTable != null)
            {
                unpivotExpression.InputTable.Accept(this);
                table = (SqlTableReference)stack.Pop();
            }
            else
            {
                table = null;
            }

            SqlColumnName value;
            if (unpivotExpression.ValueColumn != null)
            {
                unpivotExpression.ValueColumn.Accept(this);
                value = (SqlColumnName)stack.Pop();
            }
            else
            {
                value = null;
            }

            SqlColumnName pivot;
            if (unpivotExpression.PivotColumn != null)
            {
                unpivotExpression.PivotColumn.Accept(this);
                pivot = (SqlColumnName)stack.Pop();
            }
            else
            {
                pivot = null;
            }

            List<SqlColumnReference> columns;
            if (unpivotExpression.NarrowedColumns != null)
            {
                columns = new List<SqlColumnReference>();
                foreach(var narrowed in unpivotExpression.NarrowedColumns)
                {
                    narrowed.Accept(this);
                    columns.Add((SqlColumnReference)stack.Pop());
                }
            }
            else
            {
                columns = null;
            }

            stack.Push(SqlQueryFactory.CreateUnpivotExpression(table, value, pivot, columns, unpivotExpression.Alias));
        }

        /// <summary>
        /// Accept an SqlSubquery visitor.
        /// </summary>
        /// <param name="selectSubquery">The SqlSubquery.</param>
        public override void Visit(SqlSubquery selectSubquery)
        {
            SqlQuery query;
            // The inner query is copied through Visit(SqlQuery), so a nested query has every
            // clause copied before it is wrapped again.
            if (selectSubquery.Query != null)
            {
                selectSubquery.Query.Accept(this);
                query = (SqlQuery)stack.Pop();
            }
            else
            {
                query = null;
            }

            stack.Push(SqlQueryFactory.CreateSubquery(query));
        }

        /// <summary>
        /// Accept an SqlSubqueryTableReference visitor.
        /// </summary>
        /// <param name="subqueryTableReference">The SqlSubqueryTableReference.</param>
        public override void Visit(SqlSubqueryTableReference subqueryTableReference)
        {
            SqlTableReference subquery;
            // The copied inner subquery is cast to SqlTableReference, so its overload must produce
            // a node of that type.
            if (subqueryTableReference.Subquery != null)
            {
                subqueryTableReference.Subquery.Accept(this);
                subquery = (SqlTableReference)stack.Pop();
            }
            else
            {
                subquery = null;
            }

            stack.Push(SqlQueryFactory.CreateSubqueryTableReference(subquery, subqueryTableReference.Alias));
        }

        /// <summary>
        /// Accept an SqlSelectTableReference visitor.
        /// </summary>
        /// <param name="selectSubquery">The SqlSelectTableReference.</param>
        public override void Visit(SqlSelectTableReference selectSubquery)
        {
           SqlQuery query;
            // Same as the subquery case, but the copied query is wrapped with
            // CreateSelectTableReference.
            if (selectSubquery.Query != null)
            {
                selectSubquery.Query.Accept(this);
                query = (SqlQuery)stack.Pop();
            }
            else
            {
                query = null;
            }

            stack.Push(SqlQueryFactory.CreateSelectTableReference(query));
        }

        /// <summary>
        /// Accept an SqlTableNameReference visitor.
        /// </summary>
        /// <param name="tableNameReference">The SqlTableNameReference.</param>
        public override void Visit(SqlTableNameReference tableNameReference)
        {

            SqlTableName tableName;
            // The table name node is copied through Visit(SqlTableName) and paired with the same
            // Alias.
            if (tableNameReference.TableName != null)
            {
                tableNameReference.TableName.Accept(this);
                tableName = (SqlTableName)stack.Pop();
            }
            else
            {
                tableName = null;
            }
            stack.Push(SqlQueryFactory.CreateTableNameReference(tableName, tableNameReference.Alias));
        }

        /// <summary>
        /// Accept an SqlFunctionCall visitor.
        /// </summary>
        /// <param name="sqlFunctionCall">The SqlFunctionCall.</param>
        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            // Name is kept; arguments are copied in order, and a null list stays null.
            List<SqlExpression> parameters;
            if (sqlFunctionCall.Parameters != null)
            {
                parameters = new List<SqlExpression>();
                foreach (var parameter in sqlFunctionCall.Parameters)
                {
                    parameter.Accept(this);
                    parameters.Add((SqlExpression)stack.Pop());
                }
            }
            else
            {
                parameters = null;
            }
            stack.Push(SqlQueryFactory.CreateFunctionCall(sqlFunctionCall.Name, parameters, sqlFunctionCall.ExpectedType));
        }

        /// <summary>
        /// Accept an SqlSetFunctionCall visitor.
        /// </summary>
        /// <param name="sqlSetFunctionCall">The SqlSetFunctionCall.</param>
        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            // Unlike the plain function call, Parameters is iterated without a null check, so a
            // set function call must carry a list; an empty one yields a new empty list. Distinct
            // is passed through.
            var parameters = new List<SqlExpression>();
            foreach (var parameter in sqlSetFunctionCall.Parameters)
            {
                parameter.Accept(this);
                parameters.Add((SqlExpression)stack.Pop());
            }
            stack.Push(SqlQueryFactory.CreateMultipleArgumentSetFunctionCall(sqlSetFunctionCall.Name, parameters, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
        }

		/// <summary>
		/// Accept an SqlBitType visitor.
		/// </summary>
		/// <param name="type">The type</param>
		public override void Visit(SqlBitType type)
		{
			// The type overloads read nothing from the visited node; each copy comes from a
			// parameterless factory method alone.
			stack.Push(SqlQueryFactory.CreateBitType());
		}

        /// <summary>
        /// Accept a Char type visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlCharType type)
        {
            stack.Push(SqlQueryFactory.CreateCharacterType());
        }

        /// <summary>
        /// Accept a Varchar type visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlVarcharType type)
        {
            stack.Push(SqlQueryFactory.CreateVarcharType());
        }

		/// <summary>
		/// Accept an SqlIntegerType visitor.
		/// </summary>
		/// <param name="type">The type</param>
		public override void Visit(SqlIntegerType type)
		{
			stack.Push(SqlQueryFactory.CreateIntegerType());
		}

		/// <summary>
		/// Accept an SqlLongType visitor.
		/// </summary>
		/// <param name="type">The type</param>
		public override void Visit(SqlLongType type)
		{
			stack.Push(SqlQueryFactory.CreateLongType());
		}

        /// <summary>
        /// Accept an SqlFloatType visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlFloatType type)
        {
            stack.Push(SqlQueryFactory.CreateFloatType());
        }

        /// <summary>
        /// Accept an SqlDoubleType visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlDoubleType type)
        {
            stack.Push(SqlQueryFactory.CreateDoubleType());
        }

        /// <summary>
        /// Accept an SqlNumericType visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlNumericType type)
        {
            stack.Push(SqlQueryFactory.CreateNumericType());
        }

        /// <summary>
        /// Accept an SqlDecimalType visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlDecimalType type)
        {
            stack.Push(SqlQueryFactory.CreateDecimalType());
        }

		/// <summary>
		/// Accept an SqlDateTimeType visitor.
		/// </summary>
		/// <param name="type">The type</param>
		public override void Visit(SqlDateTimeType type)
		{
			stack.Push(SqlQueryFactory.CreateDateTimeType());
		}

        /// <summary>
        /// Accept an SqlDateType visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlDateType type)
        {
            stack.Push(SqlQueryFactory.CreateDateType());
        }

        /// <summary>
        /// Accept an SqlTimeType visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlTimeType type)
        {
            stack.Push(SqlQueryFactory.CreateTimeType());
        }

        /// <summary>
        /// Accept an SqlTimeSpanType visitor.
        /// </summary>
        /// <param name="type">The type</param>
        public override void Visit(SqlTimeSpanType type)
        {
            stack.Push(SqlQueryFactory.CreateTimeSpanType());
        }

        /// <summary>
        /// Accept an SqlBinaryExpression visitor.
        /// </summary>
        /// <param name="binaryOperatorExpression">The SqlBinaryExpression.</param>
        public override void Visit(SqlBinaryExpression binaryOperatorExpression)
        {
            VisitBinaryExpression(binaryOperatorExpression, out SqlExpression left, out SqlExpression right);
            // Built with the constructor rather than the factory, keeping OperatorName and
            // ExpectedType; for a + 1 the helper has already copied the left and right operands.
            stack.Push(new SqlBinaryExpression(binaryOperatorExpression.OperatorName, left, right, binaryOperatorExpression.ExpectedType));
        }

        /// <summary>
        /// Accept a SqlParameterCollection visitor
        /// </summary>
        /// <param name="parameters">Parameter collection</param>
        public override void Visit(SqlParameterCollection parameters)
        {
            // The visited collection object itself is pushed, and no new collection is built here;
            // Visit(SqlQuery) pops it and passes it to CreateQuery.
            stack.Push(parameters);
        }
        #endregion

        /// <summary>
        /// Copies left, then right, each only when present, and returns them through out parameters
        /// rather than the stack, so the caller finds the stack at its entry depth.
        /// </summary>
        void VisitBinaryExpression(SqlBinaryExpression binaryExpression, out SqlExpression left, out SqlExpression right)
        {
            if (binaryExpression.Left != null)
            {
                binaryExpression.Left.Accept(this);
                left = (SqlExpression)stack.Pop();
            }
            else
                left = null;

            if (binaryExpression.Right != null)
            {
                binaryExpression.Right.Accept(this);
                right = (SqlExpression)stack.Pop();
            }
            else
                right = null;
        }

        /// <summary>
        /// Shared by all five join overloads. Left, right and condition are visited in that order,
        /// and each copy is popped at once, so on return the stack is at its entry depth and the
        /// caller pushes the finished join.
        /// </summary>
        void VisitJoinOperation(SqlJoinOperation sqlJoinOperation, out SqlTableReference left, out SqlTableReference right, out SqlExpression condition)
        {

            if (sqlJoinOperation.Left != null)
            {
                sqlJoinOperation.Left.Accept(this);
                left = (SqlTableReference)stack.Pop();
            }
            else
                left = null;

            if( sqlJoinOperation.Right != null)
            {
                sqlJoinOperation.Right.Accept(this);
                right = (SqlTableReference)stack.Pop();
            }
            else
                right = null;

            if (sqlJoinOperation.Condition != null)
            {
                sqlJoinOperation.Condition.Accept(this);
                condition = (SqlExpression)stack.Pop();
            }
            else
                condition = null;
        }

        /// <summary>
        /// Used by the union overload; same left-then-right pattern as the join helper, without a
        /// condition.
        /// </summary>
        void VisitBinaryTableReferenceOperator(SqlBinaryTableReference sqlBinaryTableReference, out SqlTableReference left, out SqlTableReference right)
        {
            if (sqlBinaryTableReference.Left != null)
            {
                sqlBinaryTableReference.Left.Accept(this);
                left = (SqlTableReference)stack.Pop();
            }
            else
                left = null;

            if (sqlBinaryTableReference.Right != null)
            {
                sqlBinaryTableReference.Right.Accept(this);
                right = (SqlTableReference)stack.Pop();
            }
            else
                right = null;
        }
	}
}
