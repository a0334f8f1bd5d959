/*
 * Translates a sub-cube filter tree into one MDX set expression for an axis by visiting each node
 * and pushing exactly one expression per node onto a shared stack, which parent visits pop right
 * after calling Accept on a child. The constructor merges selected and referenced hierarchy levels
 * into a shallowest and deepest level per hierarchy, and these bound the member sets built for
 * true, negated and single-hierarchy nodes. Conjunctions become INTERSECT and EXCEPT chains,
 * disjunctions UNION chains, separate hierarchies cross products, and negation subtracts from the
 * full leaf set of the node's hierarchies. GenerateExpression decides once whether level
 * optimizations apply, runs the visit and pops the final result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
using NotExpression = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query.NotExpression;

namespace Elteno.Dxp.Data.Adapters.Ssas.Mdx {
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	/// <summary>
	/// This class is currently only used for the filtering over the union set
	/// of all references and all selections. This is even more complicated when
	/// the result of that function is the input for other function calls. E.g.
	/// when the Cartesian product of two axes is the filter we need to be able
	/// to distribute the calculation of the subcube filter amongst the "parts"
	/// of the Cartesian product so that we get the expected result of the
	/// complete filter on the axis rather than on the complete cross join.
	/// </summary>
	internal class SubCubeAxisExpressionVisitor : SubCubeExpressionVisitor {
		/// <summary>
		/// Set once in GenerateExpression; when false, BuildExpression drills its result down to
		/// the hierarchy's deepest level.
		/// </summary>
		private bool levelOptimizationsPossible;
		/// <summary>
		/// Holds child results between a child's Accept and the parent's Pop; each Visit pushes
		/// exactly one expression, so the stack is balanced after every visit.
		/// </summary>
		private readonly Stack<Expression> stack = new Stack<Expression>();

		protected SubCubeAxisExpressionVisitor(IEnumerable<KeyValuePair<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection>> selectedHierarchiesWithLevels, IEnumerable<KeyValuePair<string, OrderedHierarchyLevelDefinitionsCollection>> referencedHierarchiesWithLevels, MdxTranslationEnvironment environment) {
			Environment = environment;
			MinLevels = new Dictionary<string, HierarchyLevelDefinition>();
			MaxLevels = new Dictionary<string, HierarchyLevelDefinition>();
			foreach (var h in selectedHierarchiesWithLevels) {
				// A selected hierarchy starts with both bounds at the deepest selected level;
				// referenced levels below can only widen this range.
				MinLevels[h.Key.UniqueIdentifier] = h.Value.Max;
				MaxLevels[h.Key.UniqueIdentifier] = h.Value.Max;
			}
			foreach (var x in referencedHierarchiesWithLevels) {
				var min = x.Value.Min;
				HierarchyLevelDefinition m;
				// Lowers the shallowest level when a reference reaches higher up, e.g. selected
				// deepest level 3 and referenced levels 1 to 4 give a minimum of level 1.
				if (!MinLevels.TryGetValue(x.Key, out m) || min.LevelNumber < m.LevelNumber) {
					MinLevels[x.Key] = min;
				}
				var max = x.Value.Max;
				HierarchyLevelDefinition m1;
				// Raises the deepest level in the same way, so the example above ends with a
				// maximum of level 4.
				if (!MaxLevels.TryGetValue(x.Key, out m1) || max.LevelNumber > m1.LevelNumber) {
					MaxLevels[x.Key] = max;
				}
			}
		}

		protected MdxTranslationEnvironment Environment { get; private set; }

		protected IDictionary<string, HierarchyLevelDefinition> MinLevels { get; private set; }
		protected IDictionary<string, HierarchyLevelDefinition> MaxLevels { get; private set; }

		public static Expression GenerateExpression(
			SubCubeExpression expression,
			IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> selectedHierarchiesWithLevels,
			IDictionary<String, OrderedHierarchyLevelDefinitionsCollection> referencedHierarchiesWithLevels,
			MdxTranslationEnvironment environment) {
			var sec = new SubCubeAxisExpressionVisitor(selectedHierarchiesWithLevels, referencedHierarchiesWithLevels, environment) {
				levelOptimizationsPossible = SubCubeLevelOptimizationDecider.UseSubCubeLevelOptimizations(expression)
			};
			expression.Accept(sec);
			// The pop yields the root node's expression because the root pushes last and every
			// child result has already been popped.
			return sec.stack.Pop();
		}

		/// <summary>
		/// Create expression where the hierarchy is the left side
		/// </summary>
		public override void Visit(SubCubeGroundSingleHierarchyAndExpression node) {
			stack.Push(BuildExpression(node));
		}

		/// <summary>
		/// Create expression with an in set expression where hierarchy is not the left side
		/// </summary>
		public override void Visit(SubCubeSingleHierarchyAndExpression node) {
			stack.Push(CreateAndMdx(node));
		}

		/// <summary>
		/// Cross-multiplies the operands' sets left to right, e.g. a, b, c gives (a * b) * c; with
		/// no operands the pushed value is null.
		/// </summary>
		public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node) {
			Expression expr = null;
			foreach (var subCubeExpression in node.Operands) {
				subCubeExpression.Accept(this);
				var subExp = stack.Pop();
				expr = expr == null ? subExp : new MultiplyExpression(expr, subExp);
			}
			stack.Push(expr);
		}

		public override void Visit(SubCubeMultiHierarchyAndExpression node) {
			stack.Push(CreateAndMdx(node));
		}

		public override void Visit(SubCubeSingleHierarchyOrExpression node) {
			stack.Push(CreateOrMdx(node));
		}

		public override void Visit(SubCubeMultiHierarchyOrExpression node) {
			stack.Push(CreateOrMdx(node));
		}

		/// <summary>
		/// Builds the full set for the node's hierarchies and subtracts the operand's set from it,
		/// giving EXCEPT(universe, operand).
		/// </summary>
		public override void Visit(SubCubeNotExpression node) {
			var constExprs = new List<Expression>();
			foreach (var hier in node.Type) {
				var lvls = hier.Levels;
				HierarchyLevelDefinition minLevel;
				if (!MinLevels.TryGetValue(hier.UniqueIdentifier, out minLevel)) {
					minLevel = lvls.First();
				}
				var lvlMin = new LevelReference(minLevel);
				// Multi-level hierarchies use the leaves between the shallowest and deepest known
				// levels; a single-level hierarchy uses its only level's members.
				if (lvls.Count > 1) {
					HierarchyLevelDefinition maxLevel;
					if (!MaxLevels.TryGetValue(hier.UniqueIdentifier, out maxLevel)) {
						maxLevel = lvls.Last();
					}
					var lvlMax = new LevelReference(maxLevel);
					constExprs.Add(new FunctionCall("DESCENDANTS", lvlMin, lvlMax, Flag.Leaves));
				} else {
					constExprs.Add(lvlMin);
				}
			}
			// Chains the per-hierarchy sets with nested CROSSJOIN calls, so three hierarchies give
			// CROSSJOIN(CROSSJOIN(h1, h2), h3).
			Expression constExpr = constExprs.Aggregate((Expression)null, (current, expr) => current != null ? new FunctionCall("CROSSJOIN", new List<Expression> { current, expr }) : expr);

			node.Operand.Accept(this);
			var expr2 = stack.Pop();

			stack.Push(new FunctionCall("EXCEPT", new List<Expression> { constExpr, expr2 }));
		}

		public override void Visit(SubCubeTrueExpression node) {
			Expression expr = null;
			foreach (var hier in node.Type) {
				var lvls = hier.Levels;
				Expression exp;
				// Multi-level hierarchies take every leaf from the top of the hierarchy down to
				// the deepest known level, falling back to the last level in the collection.
				if (lvls.Count > 1) {
					HierarchyLevelDefinition maxLevel;
					if (!MaxLevels.TryGetValue(hier.UniqueIdentifier, out maxLevel)) {
						maxLevel = lvls.Last();
					}
					exp = new FunctionCall("DESCENDANTS", new HierarchyReference(hier), new LevelReference(maxLevel), Flag.Leaves);
				} else {
					HierarchyLevelDefinition minLevel;
					if (!MinLevels.TryGetValue(hier.UniqueIdentifier, out minLevel)) {
						minLevel = lvls.First();
					}
					exp = new LevelReference(minLevel);
				}
				if (expr == null) {
					expr = exp;
				} else {
					expr = new MultiplyExpression(expr, exp);
				}
			}
			stack.Push(expr);
		}

		/// <summary>
		/// An always-false filter selects nothing, so an empty set literal is pushed.
		/// </summary>
		public override void Visit(SubCubeFalseExpression node) {
			stack.Push(new SetLiteral());
		}

		/// <summary>
		/// Intersects the non-negated operands, then subtracts the inner set of each negated
		/// operand, e.g. AND(a, NOT b, c) gives EXCEPT(INTERSECT(a, c), b).
		/// </summary>
		protected virtual Expression CreateAndMdx<T>(SubCubeCompositeExpression<T> subCubeExpression) where T : SubCubeExpression {
			var notExpressions = new List<Expression>();
			var otherExpressions = new List<Expression>();
			foreach (var subCubeOperand in subCubeExpression.Operands) {
				var subCubeNotExpression = subCubeOperand as SubCubeNotExpression;
				if (subCubeNotExpression == null) {
					subCubeOperand.Accept(this);
					var expr = stack.Pop();
					otherExpressions.Add(expr);
				} else {
					subCubeNotExpression.Operand.Accept(this);
					var expr = stack.Pop();
					notExpressions.Add(expr);
				}
			}

			// With only negated operands there is nothing to subtract from, so the first operand
			// is visited whole, giving EXCEPT(universe, first inner set), and its inner set is
			// dropped from the list; AND(NOT a, NOT b) thus gives EXCEPT(EXCEPT(U, a), b). An
			// empty operand list makes First throw.
			if (otherExpressions.Count == 0) {
				subCubeExpression.Operands.First().Accept(this);
				var expr = stack.Pop();

				otherExpressions.Add(expr);
				notExpressions.RemoveAt(0);
			}

			var intersectExpression =
				otherExpressions.Aggregate((Expression)null,
				                           (current, expr) => current != null ? new FunctionCall("INTERSECT", new List<Expression> { current, expr }) : expr);
			return notExpressions.Aggregate(intersectExpression,
			                                (current, expr) => new FunctionCall("EXCEPT", new List<Expression> { current, expr }));
		}

		/// <summary>
		/// Unions the operand sets left to right, so a, b, c gives UNION(UNION(a, b), c); no
		/// operands returns null.
		/// </summary>
		protected virtual Expression CreateOrMdx(SubCubeCompositeExpression<SubCubeExpression> subCubeExpression) {
			Expression expr = null;
			foreach (var subCubeOperand in subCubeExpression.Operands) {
				subCubeOperand.Accept(this);
				var unionExpression = stack.Pop();
				expr = expr == null ? unionExpression : new FunctionCall("UNION", new List<Expression> { expr, unionExpression });
			}
			return expr;
		}

		/// <summary>
		/// Walks the level and member pairs of one hierarchy in order, refining a running set by
		/// INTERSECT or EXCEPT and drilling down with DESCENDANTS whenever the member level
		/// changes.
		/// </summary>
		protected virtual Expression BuildExpression(SubCubeGroundSingleHierarchyAndExpression node) {
			SortedSet<HierarchyLevelDefinition> levels = null;
			HierarchyLevelDefinition maxLevel = null;
			int lastLevelNumber = -1;

			Expression leftHandExpression = null;
			foreach (var levelHierarchyMembersExpressionPair in node.Operands) {
				var subCubeRightExpression = levelHierarchyMembersExpressionPair.Value;
				var isNotExpression = subCubeRightExpression.Negated;
				var hierarchyMemberReferenceCollection = subCubeRightExpression.Right;
				// An empty non-negated member list makes the whole conjunction empty, so the empty
				// set is returned at once.
				if (!isNotExpression && !hierarchyMemberReferenceCollection.Any()) {
					return new SetLiteral();
				}

				// Hierarchy data and the starting set are fixed by the first operand only.
				if (levels == null) {
					var hierarchyDefinition = Environment.Metadata.LookUpHierarchy(subCubeRightExpression.Left.HierarchyUniqueName);
					levels = hierarchyDefinition.Levels;
					// if MaxLevel does not exist levels must only contain 1 level => maxlevel is unused
					if (!MaxLevels.TryGetValue(hierarchyDefinition.UniqueIdentifier, out maxLevel) && levels.Count > 1) {
						maxLevel = levels.Last();
					}

					// A negated first operand has nothing to subtract from yet, so the running set
					// starts as all members of the shallowest known level.
					if (isNotExpression) {
						HierarchyLevelDefinition minLevel;
						if (!MinLevels.TryGetValue(hierarchyDefinition.UniqueIdentifier, out minLevel)) {
							minLevel = levels.First();
						}
						leftHandExpression = new LevelReference(minLevel);
						lastLevelNumber = minLevel.LevelNumber;
					}
				}

				var set = new SetLiteral(hierarchyMemberReferenceCollection);
				// The current level is taken from the first member; with no members, the operand's
				// own level is used.
				var lastLevel = hierarchyMemberReferenceCollection.Count == 0 ? subCubeRightExpression.Left : hierarchyMemberReferenceCollection.First().OwnerLevel;
				if (leftHandExpression == null) {
					leftHandExpression = set;
				} else {
					// Drilling down brings the running set to the new level before combining, e.g.
					// {A} at level 1 then NOT {B, C} at level 2 gives EXCEPT(DESCENDANTS(A, level
					// 2, LEAVES), {B, C}); a one-member set literal is unwrapped to that member
					// first.
					if (lastLevel.LevelNumber != lastLevelNumber) {
						var setLiteral = leftHandExpression as SetLiteral;
						if (setLiteral != null && setLiteral.Elements.Count == 1) {
							leftHandExpression = setLiteral.Elements.First();
						}
						leftHandExpression = new FunctionCall("DESCENDANTS", new List<Expression> { leftHandExpression, lastLevel, Flag.Leaves });
					}
					leftHandExpression = new FunctionCall(isNotExpression ? "EXCEPT" : "INTERSECT", new List<Expression> { leftHandExpression, set });
				}
				lastLevelNumber = lastLevel.LevelNumber;
			}

			// Without level optimizations the result is extended to the leaves of the deepest
			// known level, e.g. a result at level 2 with a maximum of level 3 becomes
			// DESCENDANTS(result, level 3, LEAVES).
			if (!levelOptimizationsPossible && maxLevel != null && maxLevel.LevelNumber != lastLevelNumber) {
				var setLiteral = leftHandExpression as SetLiteral;
				if (setLiteral != null && setLiteral.Elements.Count == 1) {
					leftHandExpression = setLiteral.Elements.First();
				}
				leftHandExpression = new FunctionCall("DESCENDANTS", new List<Expression> { leftHandExpression, new LevelReference(maxLevel), Flag.Leaves });
			}
			return leftHandExpression;
		}

	}
}
