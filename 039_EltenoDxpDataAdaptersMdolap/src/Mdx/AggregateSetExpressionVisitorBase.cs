/*
 * Turns a tree of sub-cube expressions into MDX set expressions: each Visit overload leaves
 * exactly one result on a shared stack, and composite nodes call Accept on each child, pop its
 * result and fold the results together with CROSSJOIN, INTERSECT, EXCEPT or UNION. Ground
 * single-hierarchy conjunctions are built into member sets by BuildSetExpression. When shared
 * members exist, single-hierarchy results can be wrapped in a CASE that yields the hierarchy's
 * current member whenever the computed set is empty.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx {
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	internal abstract class AggregateSetExpressionVisitorBase : SubCubeExpressionVisitor {
		private readonly MdxTranslationEnvironment environment;
		/// <summary>
		/// Decides whether multi-hierarchy results are wrapped by
		/// BuildSharedMemberConditionalExpression; single-hierarchy AND/OR visits always pass false
		/// instead.
		/// </summary>
		private readonly bool sharedMembersExists;
		/// <summary>
		/// Carries each child's result back to its parent: every Visit pushes one expression, and
		/// the caller pops it right after Accept.
		/// </summary>
		private readonly Stack<Expression> stack = new Stack<Expression>();
		/// <summary>
		/// Gives every named set created by this instance a distinct name; it is never reset.
		/// </summary>
		private ulong axisSetNameCounter;

		[SuppressMessage("Microsoft.Design", "CA1012:AbstractTypesShouldNotHaveConstructors")]
		protected AggregateSetExpressionVisitorBase(MdxTranslationEnvironment environment, bool sharedMembersExists) {
			this.environment = environment;
			this.sharedMembersExists = sharedMembersExists;
		}

		protected Stack<Expression> Stack {
			get { return stack; }
		}

		protected MdxTranslationEnvironment Environment {
			get { return environment; }
		}

		protected bool SharedMembersExists {
			get { return sharedMembersExists; }
		}

		public override void Visit(SubCubeGroundSingleHierarchyAndExpression node) {
			stack.Push(BuildSetExpression(node));
		}

		public override void Visit(SubCubeSingleHierarchyAndExpression node) {
			VisitAndExpression(node, false);
		}

		/// <summary>
		/// Operands are crossjoined in their given order and each result is wrapped using its first
		/// hierarchy when shared members exist; with no operands null is pushed.
		/// </summary>
		public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node) {
			Expression setExpr = null;
			foreach (var child in node.Operands) {
				child.Accept(this);
				var expr = stack.Pop();
				if (sharedMembersExists) {
					expr = BuildSharedMemberConditionalExpression(expr, child.Type.First());
				}

				setExpr = setExpr == null ? expr : new FunctionCall("CROSSJOIN", new List<Expression>(2) { setExpr, expr });
			}

			stack.Push(setExpr);
		}

		public override void Visit(SubCubeMultiHierarchyAndExpression node) {
			VisitAndExpression(node, sharedMembersExists);
		}

		public override void Visit(SubCubeSingleHierarchyOrExpression node) {
			VisitOrExpression(node, false);
		}

		public override void Visit(SubCubeMultiHierarchyOrExpression node) {
			VisitOrExpression(node, sharedMembersExists);
		}

		/// <summary>
		/// The complement is taken against the crossjoin of all leaf members of every hierarchy in
		/// the node's type, e.g. hierarchies A and B give EXCEPT(CROSSJOIN(DESCENDANTS(A, last
		/// level of A, LEAVES), DESCENDANTS(B, ...)), operand).
		/// </summary>
		public override void Visit(SubCubeNotExpression node) {
			var levelSets =
				node.Type.Select(h =>
					new FunctionCall("DESCENDANTS",
						new HierarchyReference(h),
						new LevelReference(h.Levels.Last()),
						Flag.Leaves)).Cast<Expression>().ToList();

			var levelSet = levelSets.Aggregate((Expression)null,
				(current, expr) => current != null ? new FunctionCall("CROSSJOIN", new List<Expression>(2) {current, expr}) : expr);

			node.Operand.Accept(this);
			var subSubCube = stack.Pop();

			if (sharedMembersExists && node.Operand.Type.IsSingleHierarchy) {
				subSubCube = BuildSharedMemberConditionalExpression(subSubCube, node.Operand.Type.First());
			}

			stack.Push(new FunctionCall("EXCEPT", new List<Expression> { levelSet, subSubCube }));
		}

		/// <summary>
		/// The full space is the leaves of each hierarchy crossjoined together; an empty type
		/// pushes null.
		/// </summary>
		public override void Visit(SubCubeTrueExpression node) {
			Expression setExpr = null;
			foreach (var hierarchy in node.Type) {
				var levels = hierarchy.Levels;
				var expr = new FunctionCall("DESCENDANTS",
					new HierarchyReference(hierarchy),
					new LevelReference(levels.Last()),
					Flag.Leaves);

				setExpr = setExpr == null ? expr : new FunctionCall("CROSSJOIN", new List<Expression>(2) { setExpr, expr });
			}

			stack.Push(setExpr);
		}


		public override void Visit(SubCubeFalseExpression node) {
			stack.Push(new SetLiteral());
		}

		/// <summary>
		/// Negated operands are unwrapped so that their inner set can be subtracted instead of
		/// being complemented separately.
		/// </summary>
		protected virtual void VisitAndExpression<T>(SubCubeCompositeExpression<T> subCubeAndExpression, bool considerSharedMembers)
			where T : SubCubeExpression {
			var positiveTerms = new List<SubCubeExpression>();
			var negativeTerms = new List<SubCubeExpression>();
			foreach (var term in subCubeAndExpression.Operands) {
				var notTerm = term as SubCubeNotExpression;
				if (notTerm == null) {
					positiveTerms.Add(term);
				}
				else {
					negativeTerms.Add(notTerm.Operand);
				}
			}

			// When every operand is negated, the first operand is visited whole as a NOT, giving
			// all leaves minus its inner set, and its inner set is dropped from the subtractions;
			// e.g. AND(NOT a, NOT b) becomes EXCEPT(EXCEPT(all leaves, a), b). At least one
			// operand is assumed here.
			if (positiveTerms.Count == 0) {
				positiveTerms.Add(subCubeAndExpression.Operands.First());
				negativeTerms.RemoveAt(0);
			}

			// The structural comparer collapses structurally equal sets, and the fold below
			// follows the comparer's order rather than operand order.
			var positiveSets = new SortedSet<Expression>(new ExpressionStructuralComparer());
			foreach (var term in positiveTerms) {
				term.Accept(this);

				var expr = stack.Pop();
				if (considerSharedMembers && term.Type.IsSingleHierarchy) {
					expr = BuildSharedMemberConditionalExpression(expr, term.Type.First());
				}

				positiveSets.Add(expr);
			}

			var negativeSets = new SortedSet<Expression>(new ExpressionStructuralComparer());
			foreach (var term in negativeTerms) {
				term.Accept(this);

				var expr = stack.Pop();
				if (considerSharedMembers && term.Type.IsSingleHierarchy) {
					expr = BuildSharedMemberConditionalExpression(expr, term.Type.First());
				}

				negativeSets.Add(expr);
			}

			Expression accumulator = null;

			foreach (var expression in positiveSets) {
				accumulator = accumulator == null ? expression : new FunctionCall("INTERSECT", new List<Expression>(2) { accumulator, expression });
			}

			// Subtractions run after every intersection, so they remove members from the complete
			// intersection.
			foreach (var expression in negativeSets) {
				accumulator = new FunctionCall("EXCEPT", new List<Expression>(2) { accumulator, expression });
			}

			stack.Push(accumulator);
		}

		/// <summary>
		/// Operands are unioned after structural duplicates are removed; no operands pushes null.
		/// </summary>
		protected virtual void VisitOrExpression(SubCubeCompositeExpression<SubCubeExpression> disjunction, bool considerSharedMembers) {
			var subSets = new SortedSet<Expression>(new ExpressionStructuralComparer());
			foreach (var child in disjunction.Operands) {
				child.Accept(this);
				var expr = stack.Pop();
				if (considerSharedMembers && child.Type.IsSingleHierarchy) {
					expr = BuildSharedMemberConditionalExpression(expr, child.Type.First());
				}

				subSets.Add(expr);
			}

			Expression accumulator = null;
			foreach (var set in subSets) {
				accumulator = accumulator == null ? set : new FunctionCall("UNION", new List<Expression>(2) { accumulator, set });
			}

			stack.Push(accumulator);
		}

		/// <summary>
		/// Each operand compares one hierarchy (Left) with a member list (Right), possibly negated,
		/// and the operands are combined as a running intersection.
		/// </summary>
		protected virtual Expression BuildSetExpression(SubCubeGroundSingleHierarchyAndExpression node) {
			Expression setExpr = null;
			Expression defaultExpr = null;
			SortedSet<HierarchyLevelDefinition> levels = null;

			foreach (var pair in node.Operands) {
				var expr = pair.Value;
				var isNegated = expr.Negated;
				var operand = expr.Right;

				// A positive comparison with no members matches nothing, so the whole conjunction
				// is the empty set.
				if (!isNegated && !operand.Any()) {
					return new SetLiteral();
				}

				// The hierarchy is looked up once, from the first operand, and its levels and
				// default set are reused for every later operand.
				if (levels == null) {
					var hierarchy = Environment.Metadata.LookUpHierarchy(expr.Left.HierarchyUniqueName);
					var currentMember = new FunctionCall("CURRENTMEMBER", new HierarchyReference(hierarchy));
					levels = hierarchy.Levels;
					if (levels.Count > 1) {
						var bottomLevelReference = new LevelReference(levels.Last());
						// The default set is the starting point when the first term is negated, so
						// EXCEPT has something to subtract from.
						defaultExpr = new FunctionCall("DESCENDANTS", currentMember, bottomLevelReference, Flag.Leaves);
					}
					else {
						defaultExpr = new FunctionCall("MEMBERS", currentMember);
					}
				}

				// With more than one level, each member expands to its leaves; e.g. positive {m1,
				// m2} then negated {m3} gives EXCEPT(UNION(DESCENDANTS(m1, bottom, LEAVES),
				// DESCENDANTS(m2, ...)), DESCENDANTS(m3, ...)).
				if (levels.Count > 1) {
					var bottomLevelReference = new LevelReference(levels.Last());
					var lvlSet = new List<Expression>(operand.Select(m => new FunctionCall("DESCENDANTS", m, bottomLevelReference, Flag.Leaves)));
					if (isNegated) {
						setExpr = lvlSet.Aggregate(setExpr ?? defaultExpr, (current, memberExpression) => new FunctionCall("EXCEPT", new List<Expression>() { current, memberExpression }));
					}
					else {
						// Aggregate without a seed is reached only with at least one member,
						// because an empty positive list already returned above.
						var unionSet = lvlSet.Aggregate((current, memberExpression) => new FunctionCall("UNION", new List<Expression>() { current, memberExpression }));
						setExpr = (setExpr == null) ? unionSet : new FunctionCall("INTERSECT", setExpr, unionSet);
					}
				}
				else {
					// With a single level the members are used directly as a literal set.
					Expression levelSet = new SetLiteral(operand.Cast<Expression>().ToList());
					if (isNegated) {
						setExpr = new FunctionCall("EXCEPT", new List<Expression>() { setExpr ?? defaultExpr, levelSet });
					}
					else {
						setExpr = setExpr == null ? levelSet : new FunctionCall("INTERSECT", new List<Expression>() { setExpr, levelSet });
					}
				}
			}

			return setExpr;
		}

		/// <summary>
		/// Produces a CASE on the set's COUNT: 0 yields a set holding the hierarchy's
		/// CURRENTMEMBER, otherwise the set is reused by name.
		/// </summary>
		protected virtual Expression BuildSharedMemberConditionalExpression(Expression set, HierarchyDefinition hierarchy) {
			// A literal that is empty, or that has any constant, member reference or dotted
			// expression ending in CURRENTMEMBER, is returned unwrapped.
			var literal = set as SetLiteral;
			if (literal != null) {
				if (literal.Elements.Count == 0) {
					return set;
				}

				foreach (var element in literal.Elements) {
					if ((element is ConstantValue) || (element is HierarchyMemberReference)) {
						return set;
					}

					var dotExpr = element as DotExpression;
					if (dotExpr != null) {
						var baseElement = dotExpr.Components.Last() as Property;
						if (baseElement != null && baseElement.Name.Equals("CURRENTMEMBER", System.StringComparison.OrdinalIgnoreCase)) {
							return set;
						}
					}
				}
			}

			// e.g. a counter of 0 names the set [__--axisset0--__] and moves the counter to 1 for
			// the next wrap.
			string setName = string.Format(CultureInfo.InvariantCulture, "[__--axisset{0}--__]", axisSetNameCounter++);

			// The set is defined under its name inside COUNT so that the ELSE branch can refer to
			// it by name.
			var cond = new FunctionCall("COUNT",
				new SetDefinitionExpression(set, setName));

			var when = new WhenClause(new IntegerValue(0), new SetLiteral(new Expression[] { new DotExpression(new HierarchyReference(hierarchy), new Property("CURRENTMEMBER")) }));
			var then = new SetReference(setName);

			return new SimpleCaseExpression(cond, new[] { when }, then);
		}
	}
}
