/*
 * Translates query expression trees into Essbase MDX text by overriding the visitor methods of
 * MdxExpressionBuilder. Each Visit renders its child nodes through AcceptAndPop and pushes its own
 * MDX fragment through PushFormattedInvariant, so a parent node composes its children's strings.
 * Level membership and column keys are expressed with ANCESTOR/DESCENDANTS of the hierarchy's
 * current member. Boolean literals become the comparisons "1 = 1" and "1 = 0". Searched CASE
 * expressions are collapsed when a WHEN condition renders as always true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Essbase.Mdx {
	internal class EssbaseMdxExpressionBuilder : MdxExpressionBuilder {
		/// <summary>
		/// Serves as the always-true filter, and AppendCaseStatement compares rendered WHEN
		/// conditions against this exact text.
		/// </summary>
		private const string TrueStatement = "1 = 1";
		#region QueryVisitor Members
		
		public override void Visit(IsNullExpression node) {
			PushFormattedInvariant("ISEMPTY({0})", AcceptAndPop(node.Left));
		}

		public override void Visit(IsHierarchyLevelMemberExpression node) {
			// When the query is not grouped by this hierarchy, the membership test is replaced by
			// an always-true condition.
			if (!IsGroupingBy(((Identifier)node.Right.Hierarchy).UniqueName)) {
				PushFormattedInvariant(TrueStatement);
			} else {
				var levelDefinition = node.Right.OwnerLevel.Level;
				var hierarchy = levelDefinition.ParentHierarchy as MdolapHierarchyMetadata;
				// With several levels, the current member may sit above or below the target level,
				// so the ancestor and descendants at that level are gathered and tested for
				// overlap with the member set.
				if (levelDefinition.ParentHierarchy.Levels.Count > 1) {
					PushFormattedInvariant("{0}COUNT(INTERSECT({{ANCESTOR({1}.CURRENTMEMBER, {2}), DESCENDANTS({1}.CURRENTMEMBER, {2})}}, {{{3}}})) > 0",
						node.Negated ? "NOT " : string.Empty,
						hierarchy != null ? hierarchy.ParentDimension.UniqueIdentifier : levelDefinition.ParentHierarchy.UniqueIdentifier,
						levelDefinition.LevelUniqueName, 
						node.Right.UniqueName);
				} else {
					// A single-level hierarchy needs no level navigation, so the current member is
					// compared directly with IS.
					PushFormattedInvariant("{0}{1}.CURRENTMEMBER IS {2}", 
						node.Negated ? "NOT " : string.Empty,
						hierarchy != null ? hierarchy.ParentDimension.UniqueIdentifier : levelDefinition.ParentHierarchy.UniqueIdentifier,
						node.Right.UniqueName);
				}
			}
		}

		public override void Visit(LevelReference node) {
			PushFormattedInvariant("{0}", node.Level.LevelUniqueName);
		}
		
		public override void Visit(ConcatenationExpression node) {
			var left = AcceptAndPop(node.Left);
			var right = AcceptAndPop(node.Right);
			
			PushFormattedInvariant("CONCAT({0},{1})", left, right);
		}
		
		public override void Visit(PowerExpression node) {
			var left = AcceptAndPop(node.Left);
			var right = AcceptAndPop(node.Right);
			
			PushFormattedInvariant("POWER({0},{1})", left, right);
		}

		public override void Visit(CoalesceExpression node) {
			var parameters = node.Parameters;
			// A null or empty parameter list pushes nothing.
			if (parameters == null) {
				return;
			}
			var countParameters = parameters.Count;
			if (countParameters == 0) {
				return;
			}
			if (countParameters == 1) {
				PushFormattedInvariant("{0}", AcceptAndPop(node.Parameters[0]));
			} else {
				StringBuilder formula = new StringBuilder();
				// Each parameter except the last opens one IIF, and its rendered text appears
				// twice. For the parameters a, b and c, the output is "IIF(NOT ISEMPTY(a), a,
				// IIF(NOT ISEMPTY(b), b, c))".
				for (int i = 0; i < parameters.Count - 1; i++) {
					formula.AppendFormat(CultureInfo.InvariantCulture, "IIF(NOT ISEMPTY({0}), {0}, ", AcceptAndPop(parameters[i]));
				}
				// The last parameter is the innermost fallback. Parameters.Count - 1 closing
				// parentheses close every IIF opened by the loop.
				formula.Append(AcceptAndPop(parameters[parameters.Count - 1])).Append(new string(')', parameters.Count - 1));
				PushFormattedInvariant("{0}", formula);
			}
		}

		public override void Visit(SimpleCaseExpression node) {
			AppendCaseStatement(node.WhenClauses, node.ElseClause, node.Condition);
		}

		public override void Visit(SearchedCaseExpression node) {
			AppendCaseStatement(node.WhenClauses, node.ElseClause, null);
		}

		public override void Visit(WhenClause node) {
			PushFormattedInvariant("WHEN {0} THEN {1} ", AcceptAndPop(node.Condition), AcceptAndPop(node.Result));
		}

		public override void Visit(Null node) {
			// Null is rendered as the first item of an empty set. The doubled braces are escapes
			// for the format call.
			PushFormattedInvariant("{{}}.ITEM(0)");
		}

		public override void Visit(ColumnKeyExpression node) {
			LevelReference levelReference = node.ColumnReference as LevelReference;
			if (levelReference != null) {
				var level = levelReference.Level;
				var hierarchy = level.ParentHierarchy;
				if (hierarchy.Levels.Count == 1) {
					// Use the correct dimension member when working with a flat dimension
					PushFormattedInvariant("{0}.CURRENTMEMBER", hierarchy.UniqueIdentifier);
				} else {
					// Takes the first member of the ancestor-or-descendants set at the group-by
					// level.
					PushFormattedInvariant("{{ANCESTOR({0}.CURRENTMEMBER, {1}), DESCENDANTS({0}.CURRENTMEMBER, {1})}}.ITEM(0)", hierarchy.UniqueIdentifier, level.MdxGroupByLevelName);
				}
			} else {
				PushFormattedInvariant("{0}", AcceptAndPop(node.ColumnReference));
			}
		}

		public override void Visit(TruthValue node) {
			PushFormattedInvariant(node.Value ? TrueStatement : "1 = 0");
		}
		#endregion
		
		#region MdxExpressionBuilder Members
		protected override void PushDefaultAggregation(Expression expression) {
			// A level reference has no value of its own, so its default aggregation is a count of
			// members. Any other expression is rendered unchanged.
			if (expression is LevelReference) {
				PushCount(expression);
			} else {
				expression.Accept(this);
			}
		}
		
		protected override void PushUniqueConcatenate(Expression expression) {
			throw ExceptionHelper.NotSupported("UniqueConcatenate is not implemented.");
		}
		
		protected override void PushCount(Expression expression) {
			var levelReference = expression as LevelReference;
			if (levelReference != null) {
				// Counts only the non-empty members of the referenced level.
				PushFormattedInvariant("NONEMPTYCOUNT({0}.MEMBERS)", levelReference.Level.UniqueIdentifier);
			} else if (expression is MeasureReference) {
				throw new NotImplementedException("Count is not yet implemented for measures.");
			} else {
				throw new NotImplementedException("Count is not yet implemented for custom expressions.");
			}
		}
		#endregion

		protected void AppendCaseStatement(IList<WhenClause> whenClauses, Expression elseClause, Expression condition) {
			IEnumerable<string> whenClausesStr;

			if (condition != null) {
				// For a simple CASE, each clause is rendered by Visit(WhenClause).
				whenClausesStr = AcceptAndPop(whenClauses);
			} else {
				var tmpWhenClausesStr = new List<string>(whenClauses.Count);
				foreach (var whenClausesIt in whenClauses) {
					var whenCondition = AcceptAndPop(whenClausesIt.Condition);
					var whenResult = AcceptAndPop(whenClausesIt.Result);

					// For a searched CASE, the first clause whose condition renders as exactly "1
					// = 1" replaces the whole CASE with its result. Earlier clauses, later clauses
					// and the ELSE are all dropped.
					if (TrueStatement.Equals(whenCondition, StringComparison.Ordinal)) {
						PushFormattedInvariant("{0}", whenResult);

						return;
					}
			
					tmpWhenClausesStr.Add(string.Format(CultureInfo.InvariantCulture, "WHEN {0} THEN {1} ", whenCondition, whenResult));
				}
				whenClausesStr = tmpWhenClausesStr;
			}

			// A simple CASE with the condition x, one clause and an else produces text such as
			// "CASE x WHEN a THEN b ELSE c END".
			PushFormattedInvariant("CASE {0}{1}{2}END",
				condition == null ? string.Empty : AcceptAndPop(condition) + " ",
			string.Join(string.Empty, whenClausesStr),
			elseClause == null ? string.Empty : "ELSE " + AcceptAndPop(elseClause) + " ");
		}
	}
}
