/*
 * Rewrites a SQL query tree so that Boolean-typed expressions appear only in forms HANA accepts.
 * Predicates used as values are wrapped as CASE WHEN p THEN TRUE WHEN NOT p THEN FALSE ELSE NULL
 * END, bare Boolean columns used as conditions become explicit comparisons, and aggregates over
 * Booleans go through integers. The static Transform entry point creates a fresh visitor and lets
 * the query accept it. Each override either defers to the base visitor when the node's types are
 * not Boolean, or builds a replacement node and pushes it on the inherited Stack. Helpers run the
 * inherited Transform on child nodes first, so rewriting works bottom-up, and a per-instance set
 * of generated CASE expressions keeps nodes built here from being wrapped twice.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Hana
{
	/// <summary>
	/// Transformation of Boolean expressions to be accepted by HANA class.
	/// </summary>
	public sealed class HanaBooleanExpressionTransformation : CopyVisitor
	{
		/// <summary>
		/// Holds the CASE expressions this instance has built, both in
		/// BoolExpressionAsCaseExpression and in the set-function rewrite.
		/// BoolExpressionAsCaseExpression returns a member unchanged, so a value already converted
		/// is not wrapped again when an enclosing node passes it back in.
		/// </summary>
		private readonly HashSet<SqlExpression> generatedCaseExpressions = new HashSet<SqlExpression>();

		/// <summary>
		/// Transforms a SQL query by replacing absolute Boolean expressions with CASE expressions.
		/// </summary>
		/// <param name="sqlQuery">The SQL query to transform.</param>
		/// <returns>
		/// The transformed SQL query if the SQL query contains Boolean expressions; otherwise the
		/// original SQL query.
		/// </returns>
		public static SqlQuery Transform(SqlQuery sqlQuery)
		{
			// A new instance per call keeps generatedCaseExpressions from carrying over between
			// queries; the visitor leaves its outcome in Result, which is cast back to SqlQuery.
			var transformation = new HanaBooleanExpressionTransformation();
			sqlQuery.Accept(transformation);
			return (SqlQuery)transformation.Result;
		}

		public override void Visit(SqlColumnReference columnReference)
		{
			// A select-list item whose expression is missing or not Boolean keeps the base
			// handling.
			if (columnReference.Expression == null || IsNotBool(columnReference.Expression))
			{
				base.Visit(columnReference);
				return;
			}

			// These forms already stand as Boolean values rather than bare predicates, so the item
			// is not wrapped in a CASE.
			if (columnReference.Expression is SqlNull || columnReference.Expression is SqlColumnName ||
				columnReference.Expression is SqlCoalesceExpression || columnReference.Expression is SqlCastExpression || 
                columnReference.Expression is SqlSystemSpecificCastExpression || columnReference.Expression is SqlTruthValue 
                || columnReference.Expression is SqlSearchedCaseExpression || columnReference.Expression is SqlSimpleCaseExpression)
			{
				base.Visit(columnReference);
				return;
			}

			var functionCall = columnReference.Expression as SqlFunctionCall;
			// An SN call is excluded in the same way as the value forms above.
			if (functionCall != null && functionCall.Name == "SN")
			{
				base.Visit(columnReference);
				return;
			}

			// Any other Boolean expression, such as a > 1, becomes CASE WHEN a > 1 THEN TRUE WHEN
			// NOT (a > 1) THEN FALSE ELSE NULL END, and the original alias is kept.
			Stack.Push(SqlQueryFactory.CreateAliasColumnReference(
				BoolExpressionAsCaseExpression(Transform(columnReference.Expression)), columnReference.Alias));
		}

		public override void Visit(SqlWhereClause whereClause)
		{
			if (whereClause.Expression == null || IsNotBool(whereClause.Expression))
			{
				base.Visit(whereClause);
				return;
			}

			// The WHERE condition is transformed like an AND/OR operand, so a bare Boolean column
			// c becomes TO_INT(c) <> 0, and a CASE, CAST or COALESCE becomes a comparison with
			// TRUE.
			var whereExpression = TransformLogicalExpressionOperand(whereClause.Expression);
			var truthValue = whereExpression as SqlTruthValue;
			if (truthValue != null)
			{
				// A constant condition folds away. TRUE passes a null expression, which drops the
				// filter, while FALSE or an unknown literal becomes the always-false comparison 1
				// = 0.
				whereExpression = truthValue.Value == true ? null : 
					SqlQueryFactory.CreateEqualsExpression(
						SqlQueryFactory.CreateValue(1, DataValueType.Int, new ExternalTypeInfo("INTEGER")), 
						SqlQueryFactory.CreateValue(0, DataValueType.Int, new ExternalTypeInfo("INTGEGER")), 
						DataValueType.Bool);
			}

			Stack.Push(SqlQueryFactory.CreateWhereClause(whereExpression));
		}

		public override void Visit(SqlBetweenExpression sqlBetweenExpression)
		{
			if (IsNotBool(sqlBetweenExpression.Expression))
			{
				base.Visit(sqlBetweenExpression);
				return;
			}

			// All three operands go through TransformPredicateOperand, so Boolean predicates among
			// them become CASE values, while columns, literals, NULL and non-Boolean operands stay
			// as they are.
			var left = TransformPredicateOperand(sqlBetweenExpression.Expression);
			var lower = TransformPredicateOperand(sqlBetweenExpression.LowerBound);
			var upper = TransformPredicateOperand(sqlBetweenExpression.UpperBound);

			Stack.Push(SqlQueryFactory.CreateBetweenExpression(left, lower, upper, sqlBetweenExpression.ExpectedType));
		}

		public override void Visit(SqlBinaryExpression binaryOperatorExpression)
		{
			// Among non-relational operators only AND and OR are rewritten; any other operator
			// takes the base route.
			if (!binaryOperatorExpression.IsRelational)
			{
				switch (binaryOperatorExpression.OperatorName)
				{
					case "AND":
					case "OR":
						// Each side of AND/OR must be a real predicate, so
						// TransformLogicalExpressionOperand turns value-like Boolean operands into
						// comparisons.
						var left = TransformLogicalExpressionOperand(binaryOperatorExpression.Left);
						var right = TransformLogicalExpressionOperand(binaryOperatorExpression.Right);
						Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpression(binaryOperatorExpression.OperatorName, left,
							right, binaryOperatorExpression.ExpectedType));
						return;

					default:
						base.Visit(binaryOperatorExpression);
						return;
				}
			}

			SqlExpression left1;
			SqlExpression right1;
			// For comparisons such as =, Boolean predicate operands become CASE values, so that (a
			// > 1) = b compares two Boolean values.
			HandleRelationalOperands(binaryOperatorExpression, out left1, out right1);
			// If one rewritten side comes back null, only the other side is pushed, instead of
			// building a comparison with a missing operand.
			if (left1 == null)
			{
				Stack.Push(right1);
				return;
			}

			if (right1 == null)
			{
				Stack.Push(left1);
				return;
			}

			Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpression(binaryOperatorExpression.OperatorName, left1, right1,
				binaryOperatorExpression.ExpectedType));
		}

		public override void Visit(SqlCastExpression sqlCastExpression)
		{
			if (IsNotBool(sqlCastExpression.Expression))
			{
				base.Visit(sqlCastExpression);
				return;
			}

			// The cast operand is rewritten first. Unless it is already a column, a literal truth
			// value or NULL, it is wrapped as a CASE so that the cast receives a value rather than
			// a predicate.
			var transformedExpression = Transform(sqlCastExpression.Expression);
			if (!(transformedExpression is SqlColumnName || transformedExpression is SqlTruthValue || transformedExpression is SqlNull))
			{
				transformedExpression = BoolExpressionAsCaseExpression(transformedExpression);
			}

			// The target data type is passed through the inherited Transform as a node of its own.
			var transformedDatatype = Transform(sqlCastExpression.DataType);

			Stack.Push(SqlQueryFactory.CreateCast(transformedExpression, transformedDatatype, sqlCastExpression.ExpectedType));
		}

		public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
		{
			// With no parameter list the node is left to the base visitor.
			if (sqlCoalesceExpression.Parameters == null)
			{
				base.Visit(sqlCoalesceExpression);
				return;
			}

			// A two-argument COALESCE over Booleans is treated like SN, with the second argument
			// as the replacement for NULL. If either transformed argument is not Boolean, the node
			// is rebuilt as a plain COALESCE of the transformed arguments.
			if (sqlCoalesceExpression.Parameters != null && sqlCoalesceExpression.Parameters.Count == 2)
			{
				var transformedExpression = Transform(sqlCoalesceExpression.Parameters[0]);
				var transformedNullExpression = Transform(sqlCoalesceExpression.Parameters[1]);
				if (IsNotBool(transformedExpression) || IsNotBool(transformedNullExpression))
				{
					Stack.Push(SqlQueryFactory.CreateCoalesceFunction(new List<SqlExpression> { transformedExpression, transformedNullExpression }, 
						sqlCoalesceExpression.ExpectedType));
					return;
				}

				HandleBooleanSn(transformedExpression, transformedNullExpression);
				return;
			}

			// Any other argument count requires every argument to be Boolean. The first
			// non-Boolean argument abandons the rewrite in favour of base handling, and the list
			// built so far is discarded.
			var transformedParameters = new List<SqlExpression>();
			foreach (var parameter in sqlCoalesceExpression.Parameters)
			{
				if (IsNotBool(parameter))
				{
					base.Visit(sqlCoalesceExpression);
					return;
				}

				var transformed = Transform(parameter);
				if (transformed is SqlColumnName || transformed is SqlTruthValue || transformed is SqlNull)
				{
					transformedParameters.Add(transformed);
				}
				else
				{
					transformedParameters.Add(BoolExpressionAsCaseExpression(transformed));
				}
			}

			Stack.Push(SqlQueryFactory.CreateCoalesceFunction(transformedParameters, sqlCoalesceExpression.ExpectedType));
		}

		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			// SN takes an expression and its replacement for NULL; calls with another name or
			// another number of arguments use base handling.
			if (sqlFunctionCall.Name == "SN" && sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 2)
			{
				// Both arguments are transformed before the Boolean check below, so that check
				// sees the rewritten types.
				var transformedExpression = Transform(sqlFunctionCall.Parameters[0]);
				var transformedNullExpression = Transform(sqlFunctionCall.Parameters[1]);

				// do not transform the SqlNull to a Case in "SN"
				// but add a CoalesceExpression to make sure SQL interperter 
				// can detect that we interpert the expression as Bool
				if (IsNotBool(transformedExpression) || IsNotBool(transformedNullExpression))
				{
					Stack.Push(SqlQueryFactory.CreateCoalesceFunction(new List<SqlExpression> { transformedExpression, transformedNullExpression }, sqlFunctionCall.ExpectedType));
					return;
				}

				HandleBooleanSn(transformedExpression, transformedNullExpression);
				return;
			}

			base.Visit(sqlFunctionCall);
		}

		public override void Visit(SqlInQueryExpression sqlInQueryExpression)
		{
			if (IsNotBool(sqlInQueryExpression.Left))
			{
				base.Visit(sqlInQueryExpression);
				return;
			}

			// The left operand of IN (subquery) is made a value. The subquery is then visited with
			// this same visitor, which must leave exactly one SqlQuery on the Stack for the pop
			// and cast that follow.
			var left = TransformPredicateOperand(sqlInQueryExpression.Left);
			sqlInQueryExpression.Right.Accept(this);

			var right = (SqlQuery) Stack.Pop();
			Stack.Push(SqlQueryFactory.CreateInExpression(left, right, sqlInQueryExpression.Negated,
				sqlInQueryExpression.ExpectedType));
		}

		public override void Visit(SqlInValuesExpression sqlInValuesExpression)
		{
			// Only an all-Boolean IN list is rewritten: a non-Boolean left side, a null list or
			// any non-Boolean list item hands the node to the base visitor.
			if (IsNotBool(sqlInValuesExpression.Left) || sqlInValuesExpression.Right == null)
			{
				base.Visit(sqlInValuesExpression);
				return;
			}

			var transformedRightList = new List<SqlExpression>();
			foreach (var exp in sqlInValuesExpression.Right)
			{
				if (IsNotBool(exp))
				{
					base.Visit(sqlInValuesExpression);
					return;
				}

				// Each list item becomes a value, so in x IN (a > 1, b) the predicate a > 1 turns
				// into a CASE while the column b stays as it is.
				transformedRightList.Add(TransformPredicateOperand(exp));
			}

			var e = TransformPredicateOperand(sqlInValuesExpression.Left);
			Stack.Push(SqlQueryFactory.CreateInExpression(e, transformedRightList, sqlInValuesExpression.Negated, sqlInValuesExpression.ExpectedType));
		}

		public override void Visit(SqlIsExpression sqlIsExpression)
		{
			// A bare Boolean column is valid on the left of IS, so it is not rewritten.
			if ((sqlIsExpression.Left is SqlColumnName) || IsNotBool(sqlIsExpression.Left))
			{
				base.Visit(sqlIsExpression);
				return;
			}

			// The left side is made a value. When it collapses to a literal, the test is decided
			// here: TRUE IS FALSE gives FALSE, and TRUE IS TRUE gives TRUE.
			SqlExpression left = TransformPredicateOperand(sqlIsExpression.Left);
			var truthValue = left as SqlTruthValue;
			if (truthValue != null)
			{
				var value = (truthValue.Value == sqlIsExpression.Right.Value);
				Stack.Push(SqlQueryFactory.CreateTruthValue(value, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")));
			}
			else
			{
				Stack.Push(SqlQueryFactory.CreateIsExpression(left, sqlIsExpression.Right, DataValueType.Bool));
			}
		}

		public override void Visit(SqlIsNotExpression sqlIsNotExpression)
		{
			if ((sqlIsNotExpression.Left is SqlColumnName) || IsNotBool(sqlIsNotExpression.Left))
			{
				base.Visit(sqlIsNotExpression);
				return;
			}

			SqlExpression left = TransformPredicateOperand(sqlIsNotExpression.Left);
			var truthValue = left as SqlTruthValue;
			if (truthValue != null)
			{
				// The negation of the IS folding above, so TRUE IS NOT FALSE gives TRUE.
				var value = !(truthValue.Value == sqlIsNotExpression.Right.Value);
				Stack.Push(SqlQueryFactory.CreateTruthValue(value, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")));
			}
			else
			{
				Stack.Push(SqlQueryFactory.CreateIsNotExpression(left, sqlIsNotExpression.Right, DataValueType.Bool));
			}
		}

		public override void Visit(SqlIsNullExpression sqlIsNullExpression)
		{
			if (sqlIsNullExpression.Expression is SqlColumnName || IsNotBool(sqlIsNullExpression.Expression))
			{
				base.Visit(sqlIsNullExpression);
				return;
			}

			// When the operand reduces to a literal, IS NULL is decided here from whether the
			// literal holds a value: an unknown literal gives TRUE, and TRUE or FALSE gives FALSE.
			var left = TransformPredicateOperand(Transform(sqlIsNullExpression.Expression));
			var truthValue = left as SqlTruthValue;
			if (truthValue != null)
			{
				Stack.Push(SqlQueryFactory.CreateTruthValue(!truthValue.Value.HasValue, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")));
				return;
			}

			Stack.Push(SqlQueryFactory.CreateIsNullExpression(left, sqlIsNullExpression.ExpectedType));
		}

		public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
		{
			if (sqlIsNotNullExpression.Expression is SqlColumnName || IsNotBool(sqlIsNotNullExpression.Expression))
			{
				base.Visit(sqlIsNotNullExpression);
				return;
			}

			var left = TransformPredicateOperand(Transform(sqlIsNotNullExpression.Expression));
			var truthValue = left as SqlTruthValue;
			if (truthValue != null)
			{
				// The mirror of IS NULL: a literal TRUE or FALSE gives TRUE, and an unknown
				// literal gives FALSE.
				Stack.Push(SqlQueryFactory.CreateTruthValue(truthValue.Value.HasValue, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")));
				return;
			}

			Stack.Push(SqlQueryFactory.CreateIsNotNullExpression(left, sqlIsNotNullExpression.ExpectedType));
		}

		public override void Visit(SqlRowValueExpression sqlRowValueExpression)
		{
			if (sqlRowValueExpression.Components == null)
			{
				base.Visit(sqlRowValueExpression);
				return;
			}

			var transformedComponents = new List<SqlExpression>();
			foreach (var component in sqlRowValueExpression.Components)
			{
				// A row value is rewritten only when every component is Boolean. Each component
				// that is not a column, a literal or NULL becomes a CASE value.
				if (IsNotBool(component))
				{
					base.Visit(sqlRowValueExpression);
					return;
				}

				var transformed = Transform(component);
				if (transformed is SqlColumnName || transformed is SqlTruthValue || transformed is SqlNull)
				{
					transformedComponents.Add(transformed);
				}
				else
				{
					transformedComponents.Add(BoolExpressionAsCaseExpression(transformed));
				}
			}

			Stack.Push(SqlQueryFactory.CreateRowValueExpression(transformedComponents));
		}

        /// <summary>
        /// Transforms the set functions when they take boolean expressions as parameter.
        /// <para>The boolean parameter is turned into an integer CASE expression (1 when true, 0 when false),
        /// and the aggregated integer is compared with 0 to give a boolean result.</para>
        /// </summary>
		public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
		{
            // Because Hana don't support aggregation of boolean, expression should be transformed to int 
			if (sqlSetFunctionCall.Parameters.Count != 1 || IsNotBool(sqlSetFunctionCall.Parameter))
			{
				// Only a single-argument aggregate over a Boolean argument is rewritten.
				base.Visit(sqlSetFunctionCall);
				return;
			}

			// 1 and 0 are the per-row values fed to the aggregate, and falseConstant is also the
			// value the aggregate result is compared with.
			SqlIntegerValue trueConstant = SqlQueryFactory.CreateValue(1, DataValueType.Int, new ExternalTypeInfo("INTEGER"));
			SqlIntegerValue falseConstant = SqlQueryFactory.CreateValue(0, DataValueType.Int, new ExternalTypeInfo("INTEGER"));

			SqlExpression condition;
			// A literal argument is mapped directly, without building a CASE: TRUE to 1, FALSE to
			// 0 and unknown to NULL.
			SqlTruthValue transformedParameter = sqlSetFunctionCall.Parameter as SqlTruthValue;
			if (transformedParameter != null)
			{
				if (transformedParameter.Value.HasValue)
				{
					condition = transformedParameter.Value.Value ? trueConstant : falseConstant;
				}
				else
				{
					condition = SqlQueryFactory.CreateNull();
				}
			}
			else
			{
				SqlExpression test;
				// A bare column b becomes the predicate b = TRUE so that CreateCaseExpression can
				// negate it; any other argument is transformed and used as the predicate.
				if (sqlSetFunctionCall.Parameter is SqlColumnName)
				{
					test = SqlQueryFactory.CreateEqualsExpression(
							sqlSetFunctionCall.Parameter,
							SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")),
							DataValueType.Bool);
				}
				else
				{
					test = Transform(sqlSetFunctionCall.Parameter);
				}

				// Per row this yields 1, 0, or NULL when the predicate is unknown. For b over the
				// rows TRUE, FALSE, TRUE, SUM gives 2 and MAX gives 1.
				condition = CreateCaseExpression(test, trueConstant, falseConstant);
			}

			SqlSetFunctionCall transformedCondition = SqlQueryFactory.CreateSetFunctionCall(sqlSetFunctionCall.Name,
				condition, sqlSetFunctionCall.Distinct, DataValueType.Int);

			// The aggregate is compared with 0 twice: non-zero gives TRUE and zero gives FALSE. A
			// NULL aggregate result matches neither branch and falls to ELSE NULL. In the SUM
			// example above, 2 <> 0 yields TRUE.
			List<SqlWhenClause> whenClauses = new List<SqlWhenClause>(2);
			whenClauses.Add(
				SqlQueryFactory.CreateWhenClause(
					SqlQueryFactory.CreateNotEqualsExpression(
						transformedCondition,
						falseConstant,
						DataValueType.Bool),
					SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN"))));
			whenClauses.Add(
				SqlQueryFactory.CreateWhenClause(
					SqlQueryFactory.CreateEqualsExpression(
						transformedCondition,
						falseConstant,
						DataValueType.Bool),
					SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN"))));

			SqlNull elseExpression = SqlQueryFactory.CreateNull(DataValueType.Bool);

			SqlSearchedCaseExpression caseExpression = SqlQueryFactory.CreateCaseExpression(whenClauses, elseExpression, DataValueType.Bool);
			// Registered so that an enclosing node calling BoolExpressionAsCaseExpression on it
			// gets it back unwrapped.
			generatedCaseExpressions.Add(caseExpression);
			Stack.Push(caseExpression);
		}

		public override void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
		{
			if (IsNotBool(sqlSystemSpecificCastExpression.Expression))
			{
				base.Visit(sqlSystemSpecificCastExpression);
				return;
			}

			// The operand is rewritten and, unless it is already a simple value, wrapped as a
			// CASE. The node is then rebuilt through CreateCast with the original data type and
			// expected type.
			var expression = Transform(sqlSystemSpecificCastExpression.Expression);
			if (!(expression is SqlColumnName || expression is SqlTruthValue || expression is SqlNull))
			{
				expression = BoolExpressionAsCaseExpression(expression);
			}

			Stack.Push(SqlQueryFactory.CreateCast(expression, sqlSystemSpecificCastExpression.DataType,
				sqlSystemSpecificCastExpression.ExpectedType));
		}

		public override void Visit(SqlNotExpression notExpression)
		{
			if (notExpression.Expression == null || IsNotBool(notExpression.Expression))
			{
				base.Visit(notExpression);
				return;
			}

			// The operand is transformed first, so the choice below sees the rewritten node.
			var operand = Transform(notExpression.Expression);

			SqlExpression e;
			var column = operand as SqlColumnName;
			if (column != null)
			{
				// NOT on a bare Boolean column c becomes TO_INT(c) = 0, the counterpart of the
				// TO_INT(c) <> 0 form used for AND/OR operands.
				e = SqlQueryFactory.CreateEqualsExpression(
					SqlQueryFactory.CreateFunctionCall("TO_INT", new List<SqlExpression> { column }, DataValueType.Int),
					SqlQueryFactory.CreateValue(0, DataValueType.Int, new ExternalTypeInfo("INT")),
					DataValueType.Bool);
			}
			else
			{
				// Other operands are made into predicates first, so NOT applied to a CASE, CAST or
				// COALESCE x reads NOT (x = TRUE).
				e = SqlQueryFactory.CreateNotExpression(HandleTransformedLogicalExpressionOperand(operand), notExpression.ExpectedType);
			}

			Stack.Push(e);
		}

		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			SqlExpression elseExpression;
			// A Boolean ELSE that is not already a column, a literal, NULL or a CASE is wrapped as
			// a CASE value; a non-Boolean ELSE is only transformed.
			if (sqlSearchedCaseExpression.ElseClause != null)
			{
				elseExpression = Transform(sqlSearchedCaseExpression.ElseClause);
				if (IsBool(sqlSearchedCaseExpression.ElseClause) && 
                    !(elseExpression is SqlColumnName || elseExpression is SqlTruthValue || elseExpression is SqlNull 
                    || elseExpression is SqlSimpleCaseExpression || elseExpression is SqlSearchedCaseExpression))
				{
					elseExpression = BoolExpressionAsCaseExpression(elseExpression);
				}
			}
			else
			{
				elseExpression = null;
			}

			var transformedWhenClauses = new List<SqlWhenClause>(sqlSearchedCaseExpression.WhenClauses.Count);
			foreach (var whenClause in sqlSearchedCaseExpression.WhenClauses)
			{
				// Each WHEN clause is rebuilt by TryTransformWhenClause; a null result gives up
				// the rewrite and falls back to base handling.
				var transformedWhenClause = TryTransformWhenClause(whenClause);
				if (transformedWhenClause == null)
				{
					base.Visit(sqlSearchedCaseExpression);
					return;
				}
				transformedWhenClauses.Add(transformedWhenClause);
			}

			Stack.Push(SqlQueryFactory.CreateCaseExpression(transformedWhenClauses, elseExpression,
				sqlSearchedCaseExpression.ExpectedType));
		}

		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			SqlExpression transformedElseClause;
			if (sqlSimpleCaseExpression.ElseClause != null)
			{
				// Unlike the searched form, a non-Boolean ELSE sends the whole simple CASE to base
				// handling.
				if (IsNotBool(sqlSimpleCaseExpression.ElseClause))
				{
					base.Visit(sqlSimpleCaseExpression);
					return;
				}

				transformedElseClause = Transform(sqlSimpleCaseExpression.ElseClause);
				if (!(transformedElseClause is SqlColumnName || transformedElseClause is SqlTruthValue ||
					transformedElseClause is SqlNull || transformedElseClause is SqlSimpleCaseExpression ||
					transformedElseClause is SqlSearchedCaseExpression))
				{
					transformedElseClause = BoolExpressionAsCaseExpression(transformedElseClause);
				}
			}
			else
			{
				transformedElseClause = null;
			}

			var transformedWhenClauses = new List<SqlWhenClause>(sqlSimpleCaseExpression.WhenClauses.Count);
			foreach (var whenClause in sqlSimpleCaseExpression.WhenClauses)
			{
				var transformedWhenClause = TryTransformWhenClause(whenClause);
				if (transformedWhenClause == null)
				{
					base.Visit(sqlSimpleCaseExpression);
					return;
				}
				transformedWhenClauses.Add(transformedWhenClause);
			}

			// The operand compared by the simple CASE is transformed after the clauses, with no
			// Boolean wrapping.
			var transformedCondition = Transform(sqlSimpleCaseExpression.Condition);
			Stack.Push(SqlQueryFactory.CreateCaseExpression(transformedCondition, transformedWhenClauses, transformedElseClause,
				sqlSimpleCaseExpression.ExpectedType));
		}

		/// <summary>
		/// Both type tests read only the declared ExpectedType of a node, not its shape.
		/// </summary>
		private static bool IsNotBool(SqlExpression expression)
		{
			return DataValueType.Bool != expression.ExpectedType;
		}

		private static bool IsBool(SqlExpression expression)
		{
			return DataValueType.Bool == expression.ExpectedType;
		}

		/// <summary>
		/// True for nodes that are predicates in SQL rather than plain values: relational
		/// comparisons, CASE forms, BETWEEN, IN, IS NULL and IS NOT NULL. HandleRelationalOperands
		/// wraps only these, so Boolean columns and literals in a comparison stay as they are.
		/// </summary>
		private static bool IsBooleanPredicate(SqlExpression expression)
		{
			var binaryExpression = expression as SqlBinaryExpression;
			if (binaryExpression != null)
			{
				return binaryExpression.IsRelational;
			}

			return expression is SqlSearchedCaseExpression ||
				expression is SqlSimpleCaseExpression ||
				expression is SqlBetweenExpression ||
				expression is SqlInOperator ||
				expression is SqlIsNullExpression ||
				expression is SqlIsNotNullExpression;
		}

		private static SqlSearchedCaseExpression CreateCaseExpression(SqlExpression condition, SqlConstantValue trueConstant, SqlConstantValue falseConstant)
		{
			// The FALSE branch needs the negated condition. When the condition is already NOT x, x
			// is used directly instead of NOT NOT x.
			var notCondition = condition as SqlNotExpression;
			SqlExpression caseCondition;
			if (notCondition != null)
			{
				caseCondition = notCondition.Expression;
			}
			else
			{
				caseCondition = SqlQueryFactory.CreateNotExpression(condition, DataValueType.Bool);
			}

			// WHEN cond THEN true WHEN NOT cond THEN false. An unknown condition matches neither
			// branch, so ELSE NULL keeps three-valued logic: a > 1 with a NULL gives NULL, not
			// FALSE.
			var whenClauses = new List<SqlWhenClause>(2);
			whenClauses.Add(SqlQueryFactory.CreateWhenClause(condition, trueConstant));
			whenClauses.Add(SqlQueryFactory.CreateWhenClause(caseCondition, falseConstant));

			SqlNull elseExpression = SqlQueryFactory.CreateNull(DataValueType.Bool);
			return SqlQueryFactory.CreateCaseExpression(whenClauses, elseExpression, DataValueType.Bool);
		}

		/// <summary>
		/// Turns a bare column into the comparison column = TRUE so it can stand as a WHEN
		/// condition; any other expression is returned as given.
		/// </summary>
		private static SqlExpression ToWhenCondition(SqlExpression condition)
		{
			if (condition is SqlColumnName)
			{
				return SqlQueryFactory.CreateEqualsExpression(
					condition,
					SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")),
					DataValueType.Bool);
			}

			return condition;
		}

		/// <summary>
		/// Makes a transformed Boolean operand usable where a predicate is required: value-like
		/// forms are compared with TRUE, a column c becomes TO_INT(c) &lt;&gt; 0, and predicates
		/// pass through unchanged.
		/// </summary>
		private static SqlExpression HandleTransformedLogicalExpressionOperand(SqlExpression operand)
		{
			if (operand is SqlCoalesceExpression || operand is SqlCastExpression ||
				operand is SqlSearchedCaseExpression || operand is SqlSimpleCaseExpression)
			{
				return SqlQueryFactory.CreateEqualsExpression(
						operand,
						SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")),
						DataValueType.Bool);
			}

			var column = operand as SqlColumnName;
			if (column != null)
			{
				return SqlQueryFactory.CreateNotEqualsExpression(
					SqlQueryFactory.CreateFunctionCall("TO_INT", new List<SqlExpression> { column }, DataValueType.Int),
					SqlQueryFactory.CreateValue(0, DataValueType.Int, new ExternalTypeInfo("INT")),
					DataValueType.Bool);
			}

			return operand;
		}

		/// <summary>
		/// Both operands are transformed before either is checked; only Bool-typed predicates, as
		/// judged by IsBooleanPredicate, become CASE values.
		/// </summary>
		private void HandleRelationalOperands(SqlBinaryExpression relationalExpression, out SqlExpression left, out SqlExpression right)
		{
			left = Transform(relationalExpression.Left);
			right = Transform(relationalExpression.Right);

			if (DataValueType.Bool == left.ExpectedType && IsBooleanPredicate(left))
			{
				left = BoolExpressionAsCaseExpression(left);
			}

			if (DataValueType.Bool == right.ExpectedType && IsBooleanPredicate(right))
			{
				right = BoolExpressionAsCaseExpression(right);
			}
		}

		/// <summary>
		/// Pushes the rewritten SN or two-argument COALESCE onto the Stack instead of returning it,
		/// so each caller returns right after the call.
		/// </summary>
		private void HandleBooleanSn(SqlExpression transformedExpression, SqlExpression transformedNullExpression)
		{
			SqlExpression nullExpression;

			// do not transform the SqlNull to a Case in "SN"
			// but add a CoalesceExpression to make sure SQL interperter 
			// can detect that we are interperting the expression as Bool
			if (transformedNullExpression is SqlColumnName || transformedNullExpression is SqlNull)
			{
				nullExpression = transformedNullExpression;
			}
			else if (transformedNullExpression is SqlTruthValue truthValue)
			{
				// With a FALSE replacement the result is CASE WHEN expr THEN TRUE ELSE FALSE END,
				// so both FALSE and NULL inputs give FALSE without a COALESCE. A column, NULL,
				// TRUE or unknown replacement is kept as it is.
				if (truthValue.Value.HasValue && !truthValue.Value.Value)
				{
					var whenClauses = new List<SqlWhenClause>(1)
					{
						SqlQueryFactory.CreateWhenClause(ToWhenCondition(transformedExpression),
							SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")))
					};
					var falseValue = SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN"));
					Stack.Push(SqlQueryFactory.CreateCaseExpression(whenClauses, falseValue, DataValueType.Bool));
					return;
				}

				nullExpression = transformedNullExpression;
			}
			else
			{
				// Any other replacement becomes a CASE value.
				nullExpression = BoolExpressionAsCaseExpression(transformedNullExpression);
			}

			SqlExpression expression;
			if (transformedExpression is SqlColumnName || transformedExpression is SqlTruthValue || transformedExpression is SqlNull)
			{
				expression = transformedExpression;
			}
			else
			{
				expression = BoolExpressionAsCaseExpression(transformedExpression);
			}

			// Otherwise the result is a Bool-typed COALESCE. For example, SN(a > 1, TRUE) becomes
			// COALESCE(CASE WHEN a > 1 THEN TRUE WHEN NOT (a > 1) THEN FALSE ELSE NULL END, TRUE).
			Stack.Push(SqlQueryFactory.CreateCoalesceFunction(new List<SqlExpression> { expression, nullExpression }, DataValueType.Bool));
		}

		/// <summary>
		/// Rewrites one WHEN clause. A Boolean result becomes a value unless it is already a
		/// column, a literal, NULL or a CASE, and the condition is made into a predicate.
		/// </summary>
		private SqlWhenClause TryTransformWhenClause(SqlWhenClause whenClause)
		{
			var transformedResult = Transform(whenClause.Result);
			if (IsBool(whenClause.Result) && !(transformedResult is SqlColumnName || transformedResult is SqlTruthValue || 
                transformedResult is SqlNull || transformedResult is SqlSimpleCaseExpression || transformedResult is SqlSearchedCaseExpression))
			{
				transformedResult = BoolExpressionAsCaseExpression(transformedResult);
			}

			var transformedCondition = Transform(whenClause.Condition);
			if (transformedCondition is SqlColumnName || transformedCondition is SqlSearchedCaseExpression ||
				transformedCondition is SqlSimpleCaseExpression || transformedCondition is SqlCoalesceExpression)
			{
				// The condition is a boolean value rather than a predicate,
				// so an equal test against true is done.
				transformedCondition = SqlQueryFactory.CreateEqualsExpression(transformedCondition,
					SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")), DataValueType.Bool);
			}

			return SqlQueryFactory.CreateWhenClause(transformedCondition, transformedResult);
		}

		/// <summary>
		/// Transforms an operand of a predicate such as BETWEEN, IN or IS into a value. Non-Boolean
		/// results, columns, literals and NULL pass through, and other Boolean expressions become
		/// CASE values.
		/// </summary>
		private SqlExpression TransformPredicateOperand(SqlExpression operand)
		{
			var expression = Transform(operand);
			
			if (IsNotBool(expression))
			{
				return expression;
			}
			
			if (expression is SqlColumnName || expression is SqlTruthValue || expression is SqlNull)
			{
				return expression;
			}

			return BoolExpressionAsCaseExpression(expression);
		}

		/// <summary>
		/// Transforms an operand of AND, OR or WHERE. Non-Boolean results are returned as they are,
		/// and Boolean ones are made into predicates by HandleTransformedLogicalExpressionOperand.
		/// </summary>
		private SqlExpression TransformLogicalExpressionOperand(SqlExpression operand)
		{
			var expression = Transform(operand);
			
			if (IsNotBool(expression))
			{
				return expression;
			}
			
			return HandleTransformedLogicalExpressionOperand(expression);
		}

		/// <summary>
		/// Wraps a Boolean expression as a three-branch CASE value unless this instance already
		/// generated it; a bare column is first turned into column = TRUE.
		/// </summary>
		private SqlExpression BoolExpressionAsCaseExpression(SqlExpression expression)
		{
			if (generatedCaseExpressions.Contains(expression))
			{
				return expression;
			}

			var caseExpression = CreateCaseExpression(ToWhenCondition(expression),
				SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")),
				SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool, new ExternalTypeInfo("BOOLEAN")));
			// Registering the result means a second call on the same node, for example when an
			// enclosing visit passes it back up, returns it unchanged.
			generatedCaseExpressions.Add(caseExpression);
			return caseExpression;
		}
	}
}
