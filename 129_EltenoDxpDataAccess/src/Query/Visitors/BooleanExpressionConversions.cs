/*
 * Rewrites a copy of a query tree so that truth values are encoded as integers, 1 for true, 0 for
 * false and NULL for unknown, wherever a value is needed, and as predicates wherever a condition
 * is needed. Each Visit override here rebuilds its node from rewritten children and pushes the
 * result on the Stack inherited from CopyVisitor, and Transform(SqlQuery) starts this walk and
 * returns the visitor's Result. Value contexts such as select columns, comparisons, aggregates and
 * case results wrap a predicate p as CASE WHEN p THEN 1 WHEN NOT p THEN 0 ELSE NULL. Condition
 * contexts such as WHERE, AND, OR and NOT compare integer or value-like boolean operands with 0.
 * The nested NeedsConvert visitor decides which boolean-typed expressions are values rather than
 * predicates.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors {
	/// <summary>
	/// Ensures that boolean expression remains boolean in all contexts.
	/// </summary>
	[DataAccessApi]
	public sealed class BooleanExpressionConversions : CopyVisitor {
		/// <summary>
		/// Integer encoding of false; also the right operand of every "&gt; 0", "= 0" and "&lt;&gt;
		/// 0" test this class builds.
		/// </summary>
		private const int FalseCode = 0;
		/// <summary>
		/// Integer encoding of true, used as the THEN result of the generated CASE expressions.
		/// </summary>
		private const int TrueCode = 1;

		/// <summary>
		/// Inspects the given <paramref name="sqlQuery"/> data source for boolean expressions, converting
		/// them, as necessary, so that all operands that expect booleans also get
		/// boolean expression.
		///
		/// Some examples:
		///	1. boolean literal values are converted to compatible constants
		///	2. boolean functions (unless their values are used for other non-boolean purposes
		///	   are converted to equivalent predicates)
		/// </summary>
		public static SqlQuery Transform(SqlQuery sqlQuery) {
			// A fresh visitor per call keeps its stack and Result apart from any other
			// transformation.
			var visitor = new BooleanExpressionConversions();
			sqlQuery.Accept(visitor);
			return (SqlQuery) visitor.Result;
		}

		/// <summary>
		/// If <paramref name="columnReference"/> references a boolean
		/// expression, the boolean expression is converted so that it
		/// can be included in a recordset. This means that the expression needs
		/// to result in an integer (boolean expressions don't exist as such in a
		/// recordset)
		/// </summary>
		public override void Visit(SqlColumnReference columnReference) {
			// The original expression's type decides whether the column is boolean, while the
			// rewritten type tells whether it is still a predicate.
			var expr = Transform(columnReference.Expression);

			if (DataValueType.Bool == columnReference.Expression.ExpectedType) {
				// Still a predicate after rewriting, so a CASE maps it to 1, 0 or NULL; an operand
				// that already became an integer, such as the literal TRUE becoming 1, skips this
				// and is only cast.
				if (DataValueType.Bool == expr.ExpectedType) {
					// A bare boolean column or other value-like boolean gets "> 0" first so the
					// WHEN conditions are real predicates.
					expr = ToComparisonIfNeeded(expr);
					var whenClauses = new List<SqlWhenClause>(2);
					whenClauses.Add(SqlQueryFactory.CreateWhenClause(expr, CreateTrueConstant()));
					whenClauses.Add(SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateNotExpression(expr, DataValueType.Bool), CreateFalseConstant()));
					var defaultResult = CreateNullConstant(DataValueType.Bool);
					expr = SqlQueryFactory.CreateCaseExpression(whenClauses, defaultResult, DataValueType.Int);
				}
				// Both paths end in a cast to the bit type typed Bool, e.g. TRUE becomes a cast of
				// 1.
				expr = SqlQueryFactory.CreateCast(expr, SqlQueryFactory.CreateBitType(), DataValueType.Bool);
			}

			// The alias is carried over unchanged so the output column keeps its name.
			Stack.Push(SqlQueryFactory.CreateAliasColumnReference(expr, columnReference.Alias));
		}

		/// <summary>
		/// Visits the <paramref name="whereClause"/>, making sure the criterium
		/// expression has correct specific relational structure.
		/// </summary>
		public override void Visit(SqlWhereClause whereClause) {
			// The criterion must be a predicate: an integer or value-like boolean criterion such
			// as a bare bit column c becomes c > 0.
			var expr = VisitAndTransformToComparison(whereClause.Expression);
			Stack.Push(SqlQueryFactory.CreateWhereClause(expr));
		}


		/// <summary>
		/// Visits the <paramref name="havingClause"/>, making sure the <c>SqlHavingClause's</c>
		/// criterium expression has correct specific relational structure.
		/// </summary>
		public override void Visit(SqlHavingClause havingClause) {
			var expr = Transform(havingClause.Expression);
			// Unlike WHERE, only criteria that are integer-typed after rewriting get "> 0";
			// criteria still typed boolean are kept as they are.
			if (DataValueType.Int == expr.ExpectedType) {
				expr = SqlQueryFactory.CreateGreaterThanExpression(expr, CreateFalseConstant(), DataValueType.Bool);
			}
			Stack.Push(SqlQueryFactory.CreateHavingClause(expr));
		}

		public override void Visit(SqlTruthValue value) {
			// TRUE and FALSE become the integers 1 and 0; an unknown truth value becomes an
			// integer-typed NULL, so all three stay in the integer encoding.
			if (value.Value.HasValue) {
				Stack.Push((bool) value.Value ? CreateTrueConstant() : CreateFalseConstant());
			} else {
				Stack.Push(CreateNullConstant(DataValueType.Int));
			}
		}


		public override void Visit(SqlNotExpression notExpression) {
			Stack.Push(HandleNotExpression(notExpression));
		}

		public override void Visit(SqlBinaryExpression binaryOperatorExpression) {
			// AND, OR and relational operators are rebuilt here; non-relational operators fall
			// through to the base copy.
			switch (binaryOperatorExpression.OperatorName) {
				case "AND":
					// AND operands are compared with "> 0" where needed, whereas OR and NOT
					// operands use "<> 0".
					Stack.Push(HandleAndExpression(binaryOperatorExpression));
					return;
				case "OR":
					Stack.Push(HandleOrExpression(binaryOperatorExpression));
					return;
				default:
					if (binaryOperatorExpression.IsRelational) {
						SqlExpression left;
						SqlExpression right;

						// Boolean operands are turned into 1/0/NULL integers so they can be
						// compared as values.
						HandleRelationalOperands(binaryOperatorExpression, out left, out right);

						// A null out parameter marks a comparison with a NULL literal; the
						// surviving side comes from that NULL operand and replaces the whole
						// comparison, so x = NULL becomes the NULL alone.
						if (left == null) {
							Stack.Push(right);
						} else if (right == null) {
							Stack.Push(left);
						} else {
							// Operator name and expected type are kept; only the operands are
							// replaced.
							Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpression(binaryOperatorExpression.OperatorName, left, right, binaryOperatorExpression.ExpectedType));
						}
						return;
					}
					break;
			}

			// The base visit runs only for binary expressions that have not pushed a result
			// above.
			base.Visit(binaryOperatorExpression);
		}

		public override void Visit(SqlIsExpression sqlIsExpression) {
			var leftExpr = Transform(sqlIsExpression.Left);

			// The IS test is applied to a predicate, so an integer-encoded operand is first
			// compared with 0.
			if (DataValueType.Int == leftExpr.ExpectedType) {
				// IS UNKNOWN on an integer operand becomes IS NULL, since NULL is how unknown is
				// encoded here.
				if (!sqlIsExpression.Right.Value.HasValue) {
					Stack.Push(SqlQueryFactory.CreateIsNullExpression(leftExpr, DataValueType.Bool));
					return;
				}
				leftExpr = sqlIsExpression.Right.Value.Value
					? SqlQueryFactory.CreateGreaterThanExpression(leftExpr, CreateFalseConstant(), DataValueType.Bool)
					: SqlQueryFactory.CreateEqualsExpression(leftExpr, CreateFalseConstant(), DataValueType.Bool);
			}
			Stack.Push(SqlQueryFactory.CreateIsExpression(leftExpr, sqlIsExpression.Right, DataValueType.Bool));
		}

		public override void Visit(SqlIsNotExpression sqlIsNotExpression) {
			var leftExpr = Transform(sqlIsNotExpression.Left);

			// An unknown right side turns the test into IS NOT NULL, as in the IS visit.
			if (DataValueType.Int == leftExpr.ExpectedType) {
				if (!sqlIsNotExpression.Right.Value.HasValue) {
					Stack.Push(SqlQueryFactory.CreateIsNotNullExpression(leftExpr, DataValueType.Bool));
					return;
				}
				// With an int operand, the operand becomes "> 0" for "IS NOT TRUE" and "<> 0" for
				// "IS NOT FALSE". The IS NOT test is then applied to that comparison.
				leftExpr = sqlIsNotExpression.Right.Value.Value
					? SqlQueryFactory.CreateGreaterThanExpression(leftExpr, CreateFalseConstant(), DataValueType.Bool)
					: SqlQueryFactory.CreateNotEqualsExpression(leftExpr, CreateFalseConstant(), DataValueType.Bool);
			}
			Stack.Push(SqlQueryFactory.CreateIsNotExpression(leftExpr, sqlIsNotExpression.Right, DataValueType.Bool));
		}

		public override void Visit(SqlIsNullExpression sqlIsNullExpression) {
			var expr = Transform(sqlIsNullExpression.Expression);

			// A boolean predicate is first mapped to 1/0/NULL so the null test sees an integer; a
			// column name is tested as it stands.
			if (DataValueType.Bool == sqlIsNullExpression.Expression.ExpectedType && !(expr is SqlColumnName)) {
				expr = BoolExpressionAsCaseExpression(expr);
			}
			Stack.Push(SqlQueryFactory.CreateIsNullExpression(expr, sqlIsNullExpression.ExpectedType));
		}

		public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression) {
			var expr = Transform(sqlIsNotNullExpression.Expression);

			if (DataValueType.Bool == sqlIsNotNullExpression.Expression.ExpectedType && !(expr is SqlColumnName)) {
				expr = BoolExpressionAsCaseExpression(expr);
			}

			Stack.Push(SqlQueryFactory.CreateIsNotNullExpression(expr, sqlIsNotNullExpression.ExpectedType));
		}

		public override void Visit(SqlCoalesceExpression sqlCoalesceExpression) {
			// Only a boolean COALESCE is rebuilt; others are copied by the base visit.
			if (DataValueType.Bool == sqlCoalesceExpression.ExpectedType) {
				var newParams = new List<SqlExpression>(sqlCoalesceExpression.Parameters.Count);
				foreach (var parameter in sqlCoalesceExpression.Parameters) {
					newParams.Add(Transform(parameter));
				}

				// The rewritten arguments are combined as integers, then mapped back to 1, 0 or
				// NULL; e.g. arguments NULL and 5 give 5, which is > 0, so the result is 1.
				var expr = SqlQueryFactory.CreateCoalesceFunction(newParams, DataValueType.Int);
				var leftExpr = SqlQueryFactory.CreateGreaterThanExpression(expr, CreateFalseConstant(), DataValueType.Bool);
				var rightExpr = SqlQueryFactory.CreateEqualsExpression(expr, CreateFalseConstant(), DataValueType.Bool);
				var whenClauses = new List<SqlWhenClause>(2) { SqlQueryFactory.CreateWhenClause(leftExpr, CreateTrueConstant()), SqlQueryFactory.CreateWhenClause(rightExpr, CreateFalseConstant()) };
				Stack.Push(SqlQueryFactory.CreateCaseExpression(whenClauses, CreateNullConstant(DataValueType.Int), DataValueType.Int));
			} else {
				base.Visit(sqlCoalesceExpression);
			}
		}


		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression) {
			var conditionExpr = Transform(sqlSimpleCaseExpression.Condition);

			// The operand and each WHEN value are compared as values, so predicates among them
			// become integer CASE expressions.
			if (DataValueType.Bool == conditionExpr.ExpectedType) {
				conditionExpr = BoolExpressionAsCaseExpression(conditionExpr);
			}

			var whenClauses = new List<SqlWhenClause>();
			foreach (var whenClause in sqlSimpleCaseExpression.WhenClauses) {
				var condition = Transform(whenClause.Condition);

				if (DataValueType.Bool == condition.ExpectedType) {
					condition = BoolExpressionAsCaseExpression(condition);
				}

				var result = Transform(whenClause.Result);

				// Results follow the same rule so every branch yields the integer encoding rather
				// than a predicate.
				if (DataValueType.Bool == result.ExpectedType) {
					result = BoolExpressionAsCaseExpression(result);
				}

				whenClauses.Add(SqlQueryFactory.CreateWhenClause(condition, result));
			}

			SqlExpression elseClause;
			// A missing ELSE stays absent rather than becoming an explicit NULL.
			if (sqlSimpleCaseExpression.ElseClause != null) {
				elseClause = Transform(sqlSimpleCaseExpression.ElseClause);

				if (DataValueType.Bool == elseClause.ExpectedType) {
					elseClause = BoolExpressionAsCaseExpression(elseClause);
				}
			} else {
				elseClause = null;
			}

			// The case type follows the rewritten results: the ELSE if present, otherwise the last
			// WHEN result, and the original type only when there are no clauses.
			var caseType = elseClause != null ? elseClause.ExpectedType : whenClauses.Count > 0 ? whenClauses[whenClauses.Count - 1].Result.ExpectedType : sqlSimpleCaseExpression.ExpectedType;
			Stack.Push(SqlQueryFactory.CreateCaseExpression(conditionExpr, whenClauses, elseClause, caseType));
		}

		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression) {
			// Stays null only when there are no WHEN clauses and no ELSE, in which case the
			// original type is used.
			DataValueType expectedType = null;
			var whenClauses = new List<SqlWhenClause>();
			foreach (var whenClause in sqlSearchedCaseExpression.WhenClauses) {
				var condition = Transform(whenClause.Condition);

				// WHEN conditions stay predicates; only a bare boolean column, which is a value,
				// is compared with 0.
				if (condition is SqlColumnName && DataValueType.Bool == whenClause.Condition.ExpectedType) {
					condition = SqlQueryFactory.CreateGreaterThanExpression(condition, CreateFalseConstant(), DataValueType.Bool);
				}

				var result = Transform(whenClause.Result);

				if (DataValueType.Bool == result.ExpectedType) {
					result = BoolExpressionAsCaseExpression(result);
				}

				whenClauses.Add(SqlQueryFactory.CreateWhenClause(condition, result));
				// The case type follows the last rewritten result, overridden by the ELSE below
				// when present.
				expectedType = result.ExpectedType;
			}

			SqlExpression elseClause;
			if (sqlSearchedCaseExpression.ElseClause != null) {
				elseClause = Transform(sqlSearchedCaseExpression.ElseClause);
				if (DataValueType.Bool == elseClause.ExpectedType) {
					elseClause = BoolExpressionAsCaseExpression(elseClause);
				}

				expectedType = elseClause.ExpectedType;
			} else {
				elseClause = null;
			}

			Stack.Push(SqlQueryFactory.CreateCaseExpression(whenClauses, elseClause, expectedType ?? sqlSearchedCaseExpression.ExpectedType));
		}

		public override void Visit(SqlWhenClause sqlWhenClause) {
			// WHEN clauses are rebuilt inside the two case visits, so reaching one on its own
			// means it was walked outside its case expression.
			throw new InvalidOperationException("SqlWhenClauses should not be visited");
		}

		public override void Visit(SqlFunctionCall sqlFunctionCall) {
			// The name is compared case-insensitively; the call must supply at least two
			// parameters, the value and its substitute.
			if (sqlFunctionCall.Name.ToUpperInvariant() == "SN") {
				Stack.Push(HandleSubstituteNullFunction(sqlFunctionCall.Parameters[0], sqlFunctionCall.Parameters[1], sqlFunctionCall.ExpectedType));
				return;
			}
			base.Visit(sqlFunctionCall);
		}

		public override void Visit(SqlSetFunctionCall sqlSetFunctionCall) {
			switch (sqlSetFunctionCall.Name.ToUpperInvariant()) {
				case "FIRST":
				case "LAST":
				case "MIN":
				case "MAX":
					var newParameter = Transform(sqlSetFunctionCall.Parameter);
					// These aggregates return one of their input values, so a boolean argument is
					// first mapped to 1/0/NULL and the call takes the resulting integer type.
					if (DataValueType.Bool == newParameter.ExpectedType) {
						newParameter = BoolExpressionAsCaseExpression(newParameter);
					}

					Stack.Push(SqlQueryFactory.CreateSetFunctionCall(sqlSetFunctionCall.Name, newParameter, sqlSetFunctionCall.Distinct, newParameter.ExpectedType));
					return;
			}
			base.Visit(sqlSetFunctionCall);
		}

		private static SqlExpression BoolExpressionAsCaseExpression(SqlExpression expression) {
			// A NULL literal needs no CASE and is returned as is.
			if (expression is SqlNull) {
				return expression;
			}

			// A bare boolean column is a value, so it is compared with 0 to give a predicate; any
			// other input is used as the predicate directly.
			var r = expression is SqlColumnName && DataValueType.Bool == expression.ExpectedType ? SqlQueryFactory.CreateGreaterThanExpression(expression, CreateFalseConstant(), DataValueType.Bool) : expression;
			var whenClauses = new List<SqlWhenClause>(2);
			whenClauses.Add(SqlQueryFactory.CreateWhenClause(r, CreateTrueConstant()));
			whenClauses.Add(SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateNotExpression(r, DataValueType.Bool), CreateFalseConstant()));
			// Trace for a column c: c = 2 gives 2 > 0 and 1; c = 0 gives NOT (0 > 0) and 0; a NULL
			// c matches neither WHEN and falls to NULL.
			var defaultResult = SqlQueryFactory.CreateNull(DataValueType.Int);
			var caseExpression = SqlQueryFactory.CreateCaseExpression(whenClauses, defaultResult, DataValueType.Int);
			// The CASE is wrapped in a cast to the integer type, typed Int.
			return SqlQueryFactory.CreateCast(caseExpression, SqlQueryFactory.CreateIntegerType(), DataValueType.Int);
		}

		private static SqlNull CreateNullConstant(DataValueType t) {
			return SqlQueryFactory.CreateNull(t);
		}

		private static SqlIntegerValue CreateFalseConstant() {
			return SqlQueryFactory.CreateValue(FalseCode, DataValueType.Int);
		}

		private static SqlIntegerValue CreateTrueConstant() {
			return SqlQueryFactory.CreateValue(TrueCode, DataValueType.Int);
		}

		private SqlExpression HandleSubstituteNullFunction(SqlExpression inputExpression, SqlExpression nullSubstitutionExpression, DataValueType expectedType) {
			// The substitute(a,b) function can be instead be
			// implemented in terms of the builtin coalesce function:
			// substitute(a,b): coalesce(a, b)

			// This is convenient, because when asked for the boolean case,
			// we can easily implement it as a Case expression

			var expr = Transform(inputExpression);
			var nullSubstitutionExpr = Transform(nullSubstitutionExpression);

			// The CASE form is used only when both arguments were boolean before rewriting;
			// otherwise it is a plain COALESCE with the call's expected type.
			if (DataValueType.Bool != inputExpression.ExpectedType || DataValueType.Bool != nullSubstitutionExpression.ExpectedType) {
				return SqlQueryFactory.CreateCoalesceFunction(new List<SqlExpression>(2) {expr, nullSubstitutionExpr}, expectedType);
			}

			SqlExpression trueExpr;
			SqlExpression falseExpr;
			// An input that became an integer is tested with "> 0" and "= 0"; a predicate input is
			// tested directly and negated.
			if (DataValueType.Int == expr.ExpectedType) {
				trueExpr = SqlQueryFactory.CreateGreaterThanExpression(expr, CreateFalseConstant(), DataValueType.Bool);
				falseExpr = SqlQueryFactory.CreateEqualsExpression(expr, CreateFalseConstant(), DataValueType.Bool);
			} else {
				trueExpr = expr;
				falseExpr = SqlQueryFactory.CreateNotExpression(expr, DataValueType.Bool);
			}

			// A NULL input matches neither WHEN and yields the substitute: with substitute 0, a
			// NULL input gives 0, while an input of 3 gives 1.
			return SqlQueryFactory.CreateCaseExpression(new List<SqlWhenClause>(2) {SqlQueryFactory.CreateWhenClause(trueExpr, CreateTrueConstant()), SqlQueryFactory.CreateWhenClause(falseExpr, CreateFalseConstant())}, nullSubstitutionExpr, DataValueType.Int);
		}

		private void HandleRelationalOperands(SqlBinaryExpression relationalExpression, out SqlExpression left, out SqlExpression right) {
			// Both sides are rewritten before either is checked.
			left = Transform(relationalExpression.Left);
			right = Transform(relationalExpression.Right);

			if (DataValueType.Bool == left.ExpectedType) {
				left = BoolExpressionAsCaseExpression(left);
			}

			if (DataValueType.Bool == right.ExpectedType) {
				right = BoolExpressionAsCaseExpression(right);
			}

			// Optimize away boolean "= NULL", "<> NULL"
			if (relationalExpression.Left is SqlNull) {
				// The original operands are checked, not the rewritten ones; with NULL on the left
				// the right side is dropped and the caller keeps only the left.
				right = null;
			} else if (relationalExpression.Right is SqlNull) {
				left = null;
			}
		}

		private SqlExpression HandleAndExpression(SqlBinaryExpression andExpression) {
			// Each side becomes a predicate, with integer or value-like boolean operands compared
			// by "> 0".
			SqlExpression left = VisitAndTransformToComparison(andExpression.Left);
			SqlExpression right = VisitAndTransformToComparison(andExpression.Right);
			return SqlQueryFactory.CreateAndExpression(left, right, DataValueType.Bool);
		}

		private SqlExpression HandleOrExpression(SqlBinaryExpression orExpression) {
			// OR operands use "<> 0" instead, so an integer operand of -1 counts as true here but
			// as false under AND's "> 0".
			SqlExpression left = VisitAndTransformToInequality(orExpression.Left);
			SqlExpression right = VisitAndTransformToInequality(orExpression.Right);
			return SqlQueryFactory.CreateOrExpression(left, right, DataValueType.Bool);
		}

		private SqlExpression HandleNotExpression(SqlUnaryExpression notExpression) {
			// NOT applies to the "<> 0" form of a value-like operand, e.g. NOT (c <> 0) for a bit
			// column c.
			return SqlQueryFactory.CreateNotExpression(VisitAndTransformToInequality(notExpression.Expression), DataValueType.Bool);
		}

		private SqlExpression VisitAndTransformToComparison(SqlExpression expression) {
			return ToComparisonIfNeeded(Transform(expression));
		}

		private SqlExpression VisitAndTransformToInequality(SqlExpression expression) {
			return ToInequalityIfNeeded(Transform(expression));
		}

		private static SqlExpression ToComparisonIfNeeded(SqlExpression expression) {
			if (!NeedsConversionToComparison(expression)) {
				return expression;
			}

			return SqlQueryFactory.CreateGreaterThanExpression(expression, CreateFalseConstant(), DataValueType.Bool);
		}

		private static SqlExpression ToInequalityIfNeeded(SqlExpression expression) {
			if (!NeedsConversionToComparison(expression)) {
				return expression;
			}

			return SqlQueryFactory.CreateNotEqualsExpression(expression, CreateFalseConstant(), DataValueType.Bool);
		}

		private static bool NeedsConversionToComparison(SqlExpression expression) {
			return NeedsConvert.Eval(expression);
		}

		private class NeedsConvert : DefaultingSqlQueryVisitor<bool> {
			public static bool Eval(SqlExpression node) {
				// Integer-typed expressions always need a comparison; expressions that are neither
				// integer nor boolean never do.
				if (node.ExpectedType == DataValueType.Int) {
					return true;
				}

				if (node.ExpectedType != DataValueType.Bool) {
					return false;
				}

				// For boolean-typed nodes the node kind decides, and kinds without an override
				// fall to DefaultValue.
				var visitor = new NeedsConvert();
				return node.Accept(visitor);
			}

			/// <summary>
			/// False means the node is already a predicate, such as a comparison or an AND/OR.
			/// </summary>
			protected override bool DefaultValue() {
				return false;
			}

			/// <summary>
			/// Column names, subqueries, case expressions, function calls and set function calls
			/// yield boolean values rather than conditions, so each needs a comparison with 0.
			/// </summary>
			public override bool Visit(SqlColumnName columnName) {
				return true;
			}

			public override bool Visit(SqlSubquery sqlSubquery) {
				return true;
			}

			public override bool Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression) {
				return true;
			}

			public override bool Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression) {
				return true;
			}

			public override bool Visit(SqlSetFunctionCall sqlSetFunctionCall) {
				return true;
			}

			public override bool Visit(SqlFunctionCall sqlFunctionCall) {
				return true;
			}
		}
	}
}
