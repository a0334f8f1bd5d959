/*
 * Rewrites a SQL tree into a simplified copy by evaluating constant subexpressions and pruning
 * what they make redundant. As a CopyVisitor, each Visit override processes its children, pops
 * their rebuilt forms off the shared Stack and pushes one replacement node, so every visit leaves
 * exactly one node for its caller. Binary operators, NOT, IN lists, searched CASE, COALESCE and SN
 * calls are folded bottom-up through the static Handle helpers, which treat a SqlTruthValue whose
 * Value is null as unknown and keep it. Once the whole query is copied, Visit(SqlQuery) drops a
 * WHERE that folded to true and removes constant GROUP BY columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors {

	/// <summary>
	/// Visitor for performing constant folding and propagation.
	/// </summary>
	[DataAccessApi]
	public sealed class ConstantFoldingAndPropagation : CopyVisitor {

		/// <summary>
		/// The constructor too hidden to be called manually.
		/// </summary>
		private ConstantFoldingAndPropagation() {
			
		}

		/// <summary>
		/// Creates a new SQL query, where the constant folding and/or propagation has 
		/// been applied if possible.
		/// </summary>
		/// <param name="query">The query to act on.</param>
		/// <returns>A new SQL query, with updated constant folding and propagation.</returns>
		public static SqlQuery Execute(SqlQuery query) {
			// Delegates to the generic overload with T fixed to SqlQuery.
			return Execute<SqlQuery>(query);
		}

		/// <summary>
		/// Creates a new SQL query node, where the constant folding and/or propagation has 
		/// been applied if possible.
		/// </summary>
		/// <typeparam name="T">The type of node.</typeparam>
		/// <param name="node">The node to act on.</param>
		/// <returns>A new SQL node, with updated constant folding and propagation.</returns>
		public static T Execute<T>(T node) where T : SqlTreeNode {
			// A fresh visitor per call, so the Stack starts empty and nothing carries over between
			// runs; the private constructor makes this the only place instances are created.
			ConstantFoldingAndPropagation v = new ConstantFoldingAndPropagation();
			node.Accept(v);
			// Result is read only after Accept has finished the whole traversal. The cast throws
			// InvalidCastException when folding changed the node's kind, e.g. a
			// SqlBinaryExpression for 2 < 5 comes back as a SqlTruthValue, so T must be a type the
			// folded result still has, such as SqlExpression.
			return (T) v.Result;
		}

		/// <summary>
		/// Visits a query.
		/// </summary>
		/// <param name="query">The query to process.</param>
		public override void Visit(SqlQuery query) {
			// The base copy runs first, so the WHERE and GROUP BY inspected below are already
			// folded; the rebuilt query sits on top of Stack and Peek reads it without removing
			// it.
			base.Visit(query);

			SqlQuery transformedQuery = (SqlQuery) Stack.Peek();

			if (transformedQuery.WhereClause != null) {
				// Creates a new query (if possible) if the where clause contains a constant value.
				SqlTruthValue constantValue = transformedQuery.WhereClause.Expression as SqlTruthValue;
				if (constantValue != null) {
					if (constantValue.Value != null) {
						// Only a WHERE folded to a known true is dropped; a false or unknown truth
						// value stays in place.
						if (constantValue.Value.Value) {
							// Remove useless constraint.
							Stack.Pop();
							// Pop then push swaps the top of Stack, so the caller still finds
							// exactly one node for this query.
							Stack.Push(SqlQueryFactory.CreateQuery(transformedQuery.SelectClause,
							                                       transformedQuery.FromClause,
							                                       null, // Remove where clause.
							                                       transformedQuery.GroupByClause,
							                                       transformedQuery.HavingClause,
							                                       transformedQuery.OrderByClause,
							                                       transformedQuery.Parameters));
						}
					}
				}
			}

			if (transformedQuery.GroupByClause != null) {
				// Note that we only remove constant grouping columns and not grouping expressions.
				Func<SqlColumnReference, bool> isConstant =
					(c => c.Expression is SqlConstantValue || c.Expression is SqlNull);

				// Keeps only grouping columns whose expression is neither a constant value nor
				// NULL; for GROUP BY a, 1 this leaves [a].
				List<SqlColumnReference> modifiedColumns =
					transformedQuery.GroupByClause.Columns.Where(c => !isConstant(c)).ToList();

				// The query is rebuilt only when at least one column was removed; otherwise the
				// copied node stays on Stack untouched.
				if (modifiedColumns.Count != transformedQuery.GroupByClause.Columns.Count) {
					// If every column was constant, e.g. GROUP BY 1, the clause becomes null
					// rather than an empty clause.
					SqlGroupByClause newGroupByClause = modifiedColumns.Count == 0
					                                    	? null
					                                    	: SqlQueryFactory.CreateGroupByClause(modifiedColumns);
					Stack.Pop();
					Stack.Push(SqlQueryFactory.CreateQuery(transformedQuery.SelectClause,
					                                       transformedQuery.FromClause,
					                                       transformedQuery.WhereClause,
					                                       newGroupByClause,
					                                       transformedQuery.HavingClause,
					                                       transformedQuery.OrderByClause,
					                                       transformedQuery.Parameters));
				}
			}
		}

		/// <summary>
		/// Visits n IN (expr1, ..., exprn).
		/// </summary>
		/// <param name="sqlInValuesExpression">The expression to process.</param>
		public override void Visit(SqlInValuesExpression sqlInValuesExpression) {

			// With an empty list IN is false and NOT IN is true, so the result is just the Negated
			// flag; Left is not visited at all.
			if (sqlInValuesExpression.Right.Count == 0) {
				// This will become false
				Stack.Push(SqlQueryFactory.CreateTruthValue(sqlInValuesExpression.Negated, DataValueType.Bool, null));
				return;
			}

			if (sqlInValuesExpression.Left.ExpectedType == DataValueType.Bool &&
				 sqlInValuesExpression.Right.Count == 1) {

				// Fold n IN (true)  to (n) or n IN (false) to NOT (n)

				sqlInValuesExpression.Right[0].Accept(this);
				// Right[0] is folded only to see what it becomes; that node is popped here, and if
				// it cannot be used base.Visit copies the whole expression again.
				SqlTruthValue rightTruth = Stack.Pop() as SqlTruthValue;

				// A non-truth item or an unknown truth value cannot be folded, so the expression
				// is copied with its shape unchanged.
				if (rightTruth == null || rightTruth.Value == null) {
					base.Visit(sqlInValuesExpression);
					return;
				}

				bool neg = sqlInValuesExpression.Negated;

				// Traced: n IN (true) gives true == true and keeps n; n NOT IN (false) gives false
				// == false and keeps n; n IN (false) and n NOT IN (true) give NOT n.
				bool useAsIs = rightTruth.Value.Value == !neg;

				if (useAsIs) {
					sqlInValuesExpression.Left.Accept(this);
				} else {
					// The NOT is built around the unvisited Left and then visited, so
					// Visit(SqlNotExpression) folds Left and HandleNot can collapse a double
					// negation or flip a constant.
					SqlQueryFactory.CreateNotExpression(sqlInValuesExpression.Left, DataValueType.Bool).Accept(this);
				}

				return;
			}

			if (sqlInValuesExpression.Left.ExpectedType == DataValueType.Bool &&
				 sqlInValuesExpression.Right.Count > 1) {

				// Fold n IN (true, ..., false, ...)
				List<SqlTruthValue> rights = new List<SqlTruthValue>();

				// Each item is folded and popped; a result that is not a truth value becomes null
				// in the list through the as cast.
				foreach (SqlExpression item in sqlInValuesExpression.Right) {
					item.Accept(this);
					rights.Add(Stack.Pop() as SqlTruthValue);
				}

				if (rights.Any(v => (v == null || v.Value == null))) {
					base.Visit(sqlInValuesExpression);
					return;
				}

				// Despite their names, anyTrue means every item is true and anyFalse means every
				// item is false.
				bool anyTrue = rights.All(v => (v.Value != null && v.Value.Value));
				bool anyFalse = rights.All(v => (v.Value != null && !v.Value.Value));

				// Neither holds only for a mix such as (true, false), which folds to TRUE for IN
				// and FALSE for NOT IN without looking at Left.
				if (!anyFalse && !anyTrue) {
					// This will become true
					SqlQueryFactory.CreateTruthValue(!sqlInValuesExpression.Negated, DataValueType.Bool, null).Accept(this);
				} else {
					// Just evaluate left.
					bool neg = sqlInValuesExpression.Negated;
					// Examples: n IN (true, true) keeps n; n NOT IN (true, true) becomes NOT n; n
					// NOT IN (false, false) keeps n.
					bool useAsIs = (anyTrue && !neg) || (neg && anyFalse);

					if (useAsIs) {
						sqlInValuesExpression.Left.Accept(this);
					} else {
						SqlQueryFactory.CreateNotExpression(sqlInValuesExpression.Left, DataValueType.Bool).Accept(this);
					}
				}

				return;
			}

			// Non-boolean Left operands fall back to a plain copy.
			base.Visit(sqlInValuesExpression);
		}

		/// <summary>
		/// Visits a NOT expression.
		/// </summary>
		/// <param name="notExpression">The expression to process.</param>
		public override void Visit(SqlNotExpression notExpression) {
			// The operand is folded first so HandleNot sees its simplified form, e.g. NOT (1 = 1)
			// becomes NOT TRUE and then FALSE.
			notExpression.Expression.Accept(this);
			SqlExpression transformed = (SqlExpression) Stack.Pop();
			Stack.Push(HandleNot(transformed, notExpression.ExpectedType));
		}

		/// <summary>
		/// Visits a COALESCE expression.
		/// </summary>
		/// <param name="sqlCoalesceExpression">The expression to process.</param>
		public override void Visit(SqlCoalesceExpression sqlCoalesceExpression) {
			base.Visit(sqlCoalesceExpression);
			SqlCoalesceExpression transformed = (SqlCoalesceExpression) Stack.Pop();
			// Only the first argument matters: when it folded to a SqlConstantValue the whole call
			// is replaced by that constant and the later arguments are dropped; a call with no
			// arguments is pushed back as copied.
			if (transformed.Parameters.Count > 0) {
				SqlConstantValue constant = transformed.Parameters[0] as SqlConstantValue;
				if (constant != null) {
					Stack.Push(constant);
					return;
				}
			}

			Stack.Push(transformed);
		}

		/// <summary>
		/// Visits a function call.
		/// </summary>
		/// <param name="sqlFunctionCall">The function call to process.</param>
		public override void Visit(SqlFunctionCall sqlFunctionCall) {

			// The name is compared case-insensitively, so sn and SN are both caught; other
			// functions are copied by the base visitor.
			if (sqlFunctionCall.Name.ToUpperInvariant() == "SN") {
				List<SqlExpression> transformedParameters = new List<SqlExpression>();
				// All parameters are folded and kept for the rebuilt call, although only the first
				// decides whether the call is replaced.
				foreach (SqlExpression parameter in sqlFunctionCall.Parameters) {
					parameter.Accept(this);
					transformedParameters.Add((SqlExpression) Stack.Pop());
				}

				// The call needs at least one parameter, since with none the [0] index throws
				// ArgumentOutOfRangeException; when the first folded to a constant, the call is
				// replaced by that constant.
				SqlConstantValue constant = transformedParameters[0] as SqlConstantValue;

				if (constant != null) {
					Stack.Push(constant);
				} else {
					Stack.Push(SqlQueryFactory.CreateFunctionCall(sqlFunctionCall.Name, transformedParameters, sqlFunctionCall.ExpectedType));
				}

				return;
			}

			base.Visit(sqlFunctionCall);
		}

		/// <summary>
		/// Visits a binary expression.
		/// </summary>
		/// <param name="binaryOperatorExpression">The binary expression to process.</param>
		public override void Visit(SqlBinaryExpression binaryOperatorExpression) {
			// Both operands are folded before the operator is inspected, so the helpers only see
			// simplified children; each Accept leaves one node that is popped straight away.
			binaryOperatorExpression.Left.Accept(this);
			SqlExpression left = (SqlExpression) Stack.Pop();
			binaryOperatorExpression.Right.Accept(this);
			SqlExpression right = (SqlExpression) Stack.Pop();

			// Operator names are matched as exact strings; any other operator, or a different
			// casing such as and, is rebuilt from the folded operands without further folding.
			switch (binaryOperatorExpression.OperatorName) {
				case "AND":
					Stack.Push(HandleAnd(left, right, binaryOperatorExpression.ExpectedType));
					break;
				case "OR":
					Stack.Push(HandleOr(left, right, binaryOperatorExpression.ExpectedType));
					break;
				case "=":
					Stack.Push(HandleEquals(left, right, binaryOperatorExpression.ExpectedType));
					break;
				case "<>":
					Stack.Push(HandleNotEquals(left, right, binaryOperatorExpression.ExpectedType));
					break;
				case "<=":
				case ">=":
				case "<":
				case ">":
					Stack.Push(HandleRelationalExpression(binaryOperatorExpression.OperatorName, left, right, binaryOperatorExpression.ExpectedType));
					break;
				default:
					Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpression(binaryOperatorExpression.OperatorName, left, right, 
						binaryOperatorExpression.ExpectedType));
					break;
			}
		}

		/// <summary>
		/// Visits a searched CASE expression.
		/// </summary>
		/// <param name="sqlSearchedCaseExpression">A searched CASE expression.</param>
		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression) {

			List<SqlWhenClause> whens = new List<SqlWhenClause>();
			// When clauses are handled in order, matching the first-match rule of CASE that the
			// cut below relies on.
			foreach (SqlWhenClause when in sqlSearchedCaseExpression.WhenClauses) {
				when.Accept(this);
				SqlWhenClause whenTransformed = (SqlWhenClause) Stack.Pop();

				SqlTruthValue v = whenTransformed.Condition as SqlTruthValue;
				if (v != null) {
					if (v.Value != null) {
						if (v.Value.Value) {
							if (whens.Count > 0) {
								// A WHEN folded to TRUE matches whenever it is reached, so its
								// result becomes the ELSE of the kept clauses and everything after
								// it, including the original ELSE, is never visited. Example: CASE
								// WHEN FALSE THEN 1 WHEN x THEN 2 WHEN TRUE THEN 3 ELSE 4 END
								// becomes CASE WHEN x THEN 2 ELSE 3 END.
								Stack.Push(SqlQueryFactory.CreateCaseExpression(whens, whenTransformed.Result, sqlSearchedCaseExpression.ExpectedType));
							} else {
								// With no earlier clause kept, the CASE reduces to that result
								// alone.
								Stack.Push(whenTransformed.Result);
							}
							return;
						} else {
							// A WHEN folded to FALSE can never match and is dropped.
							continue;
						}
					}
				}

				// Unknown truth values and non-constant conditions are kept.
				whens.Add(whenTransformed);
			}

			SqlExpression elseTransformed;
			if (sqlSearchedCaseExpression.ElseClause != null) {
				sqlSearchedCaseExpression.ElseClause.Accept(this);
				elseTransformed = (SqlExpression) Stack.Pop();
			} else {
				elseTransformed = null;
			}

			if (whens.Count == 0) {
				// If every WHEN was dropped, the CASE is its ELSE, or a NULL of the expected type
				// when there is no ELSE.
				Stack.Push(elseTransformed ?? SqlQueryFactory.CreateNull(sqlSearchedCaseExpression.ExpectedType));
				return;
			}

			Stack.Push(SqlQueryFactory.CreateCaseExpression(whens, elseTransformed, sqlSearchedCaseExpression.ExpectedType));
		}

		/// <summary>
		/// Handles logical and, i.e. "AND"
		/// </summary>
		/// <param name="left">The expression on the left hand side of AND</param>
		/// <param name="right">The expression on the right hand side of AND</param>
		/// <param name="expectedType">The expected type of the result</param>
		/// <returns>A new expression that represents 'left AND right'</returns>
		private static SqlExpression HandleAnd(SqlExpression left, SqlExpression right, DataValueType expectedType) {
			SqlTruthValue leftTruth = left as SqlTruthValue;
			SqlTruthValue rightTruth = right as SqlTruthValue;

			if (leftTruth != null) {
				if (leftTruth.Value != null) {
					// A known left decides: TRUE AND x is x, FALSE AND x is that FALSE itself.
					return leftTruth.Value.Value ? right : left;
				}

				if (rightTruth != null) {
					if (rightTruth.Value != null) {
						// With an unknown left, a TRUE right leaves the unknown and a FALSE right
						// wins; an unknown right returns the left unknown.
						return rightTruth.Value.Value ? left : right;
					}

					return left;
				}

				// An unknown left with a non-truth right stays an AND.
				return SqlQueryFactory.CreateAndExpression(left, right, expectedType);
			}

			// Mirror of the known-left case: x AND TRUE is x, x AND FALSE is FALSE.
			if (rightTruth != null && rightTruth.Value != null) {
				return rightTruth.Value.Value ? left : right;
			}

			// Two NULL literals fold to NULL; a single NULL operand is left inside the AND.
			if (left is SqlNull && right is SqlNull) {
				return SqlQueryFactory.CreateNull(expectedType);
			}

			return SqlQueryFactory.CreateAndExpression(left, right, expectedType);
		}

		/// <summary>
		/// Handles logical or, i.e. "OR"
		/// </summary>
		/// <param name="left">The expression on the left hand side of OR</param>
		/// <param name="right">The expression on the right hand side of OR</param>
		/// <param name="expectedType">The expected type of the result</param>
		/// <returns>A new expression that represents 'left OR right'</returns>
		private static SqlExpression HandleOr(SqlExpression left, SqlExpression right, DataValueType expectedType) {
			SqlTruthValue leftTruth = left as SqlTruthValue;
			SqlTruthValue rightTruth = right as SqlTruthValue;

			if (leftTruth != null) {
				if (leftTruth.Value != null) {
					// TRUE OR x is that TRUE itself, FALSE OR x is x.
					return leftTruth.Value.Value ? left : right;
				}

				if (rightTruth != null) {
					if (rightTruth.Value != null) {
						// With an unknown left, a TRUE right wins and a FALSE right leaves the
						// unknown; an unknown right returns the left.
						return rightTruth.Value.Value ? right : left;
					}

					return left;
				}

				return SqlQueryFactory.CreateOrExpression(left, right, expectedType);
			}

			// x OR TRUE is TRUE, x OR FALSE is x.
			if (rightTruth != null && rightTruth.Value != null) {
				return rightTruth.Value.Value ? right : left;
			}

			if (left is SqlNull && right is SqlNull) {
				return SqlQueryFactory.CreateNull(expectedType);
			}

			return SqlQueryFactory.CreateOrExpression(left, right, expectedType);
		}

		/// <summary>
		/// Handles equals, i.e. "="
		/// </summary>
		/// <param name="left">The expression on the left hand side of =</param>
		/// <param name="right">The expression on the right hand side of =</param>
		/// <param name="expectedType">The expected type of the result</param>
		/// <returns>A new expression that represents 'left = right'</returns>
		private static SqlExpression HandleEquals(SqlExpression left, SqlExpression right, DataValueType expectedType) {
			SqlTruthValue leftTruth = left as SqlTruthValue;
			// A truth value compared with an expression folds: TRUE = e is e, FALSE = e is NOT e
			// via HandleNot, and an unknown truth value makes the result unknown. A SqlColumnName
			// on the other side is excluded, so TRUE = col stays a comparison.
			if (leftTruth != null && (!(right is SqlColumnName))) {
				if (leftTruth.Value != null) {
					return leftTruth.Value.Value ? right : HandleNot(right, expectedType);
				}

				return left;
			}

			SqlTruthValue rightTruth = right as SqlTruthValue;
			// The same folding with the truth value on the right.
			if (rightTruth != null && (!(left is SqlColumnName))) {
				if (rightTruth.Value != null) {
					return rightTruth.Value.Value ? left : HandleNot(left, expectedType);
				}

				return right;
			}

			// Any NULL operand makes the comparison NULL.
			if (left is SqlNull || right is SqlNull) {
				return SqlQueryFactory.CreateNull(expectedType);
			}

			SqlIntegerValue leftInt = left as SqlIntegerValue;
			if (leftInt != null) {
				SqlIntegerValue rightInt = right as SqlIntegerValue;
				if (rightInt != null) {
					// Two integer literals are compared directly, e.g. 3 = 3 becomes TRUE and 3 =
					// 4 FALSE; other literal kinds are not evaluated.
					return SqlQueryFactory.CreateTruthValue(leftInt.Value == rightInt.Value, expectedType, null);
				}
			}

			return SqlQueryFactory.CreateEqualsExpression(left, right, expectedType);
		}

		/// <summary>
		/// Handles not equals, i.e. "&lt;&gt;"
		/// </summary>
		/// <param name="left">The expression on the left hand side of &lt;&gt;</param>
		/// <param name="right">The expression on the right hand side of &lt;&gt;</param>
		/// <param name="expectedType">The expected type of the result</param>
		/// <returns>A new expression that represents 'left &lt;&gt; right'</returns>
		private static SqlExpression HandleNotEquals(SqlExpression left, SqlExpression right, DataValueType expectedType) {
			SqlTruthValue leftTruth = left as SqlTruthValue;
			// Inverse of equals: TRUE <> e is NOT e, FALSE <> e is e, unknown stays unknown, and
			// column names are excluded as in HandleEquals.
			if (leftTruth != null && (!(right is SqlColumnName))) {
				if (leftTruth.Value != null) {
					return leftTruth.Value.Value ? HandleNot(right, expectedType) : right;
				}

				return left;
			}

			SqlTruthValue rightTruth = right as SqlTruthValue;
			if (rightTruth != null && (!(left is SqlColumnName))) {
				if (rightTruth.Value != null) {
					return rightTruth.Value.Value ? HandleNot(left, expectedType) : left;
				}

				return right;
			}

			if (left is SqlNull || right is SqlNull) {
				return SqlQueryFactory.CreateNull(expectedType);
			}

			SqlIntegerValue leftInt = left as SqlIntegerValue;
			if (leftInt != null) {
				SqlIntegerValue rightInt = right as SqlIntegerValue;
				if (rightInt != null) {
					// E.g. 3 <> 4 becomes TRUE and 3 <> 3 FALSE.
					return SqlQueryFactory.CreateTruthValue(leftInt.Value != rightInt.Value, expectedType, null);
				}
			}

			return SqlQueryFactory.CreateNotEqualsExpression(left, right, expectedType);
		}

		/// <summary>
		/// Handles unary not, i.e. "not"
		/// </summary>
		/// <param name="operand">The operand</param>
		/// <param name="expectedType">The expected type of the result</param>
		/// <returns>A new expression that represents 'not operand'</returns>
		private static SqlExpression HandleNot(SqlExpression operand, DataValueType expectedType) {
			SqlTruthValue truthValue = operand as SqlTruthValue;
			if (truthValue != null) {
				if (truthValue.Value == null) {
					// NOT of an unknown is unknown, so the same node is returned.
					return truthValue;
				}

				// NOT of a known value is the flipped constant, built with the requested expected
				// type.
				return SqlQueryFactory.CreateTruthValue(!truthValue.Value.Value, expectedType, null);
			}

			SqlNotExpression innerNot = operand as SqlNotExpression;
			if (innerNot != null) {
				// NOT NOT e collapses to e; the inner expression is returned as is, without
				// another folding pass.
				return innerNot.Expression;
			}

			// NOT NULL stays the NULL node, returned unchanged; any other operand is wrapped in a
			// new NOT.
			if (!(operand is SqlNull)) {
				return SqlQueryFactory.CreateNotExpression(operand, expectedType);
			}

			return operand;
		}

		/// <summary>
		/// Handles relational operators, i.e. "&lt;", "&gt;", "&gt;=", and "&lt;="
		/// </summary>
		/// <param name="operatorString">The operator string.</param>
		/// <param name="left">The expression on the left hand side of the operator</param>
		/// <param name="right">The expression on the right hand side of the operator</param>
		/// <param name="expectedType">The expected type of the result</param>
		/// <returns>A new expression that represents 'left &lt;op&gt; right'</returns>
		private static SqlExpression HandleRelationalExpression(string operatorString, SqlExpression left, SqlExpression right,
		                                                           DataValueType expectedType) {
			// Only two integer literals are evaluated, e.g. 2 < 5 becomes TRUE and 5 <= 2 FALSE;
			// anything else, NULL operands included, is rebuilt unchanged.
			SqlIntegerValue leftInt = left as SqlIntegerValue;
			if (leftInt != null) {
				SqlIntegerValue rightInt = right as SqlIntegerValue;
				if (rightInt != null) {
					switch (operatorString) {
						case "<":
							return SqlQueryFactory.CreateTruthValue(leftInt.Value < rightInt.Value, expectedType, null);
						case "<=":
							return SqlQueryFactory.CreateTruthValue(leftInt.Value <= rightInt.Value, expectedType, null);
						case ">":
							return SqlQueryFactory.CreateTruthValue(leftInt.Value > rightInt.Value, expectedType, null);
						case ">=":
							return SqlQueryFactory.CreateTruthValue(leftInt.Value >= rightInt.Value, expectedType, null);
					}
				}
			}

			return SqlQueryFactory.CreateBinaryOperatorExpression(operatorString, left, right, expectedType);
		}
	}
}
