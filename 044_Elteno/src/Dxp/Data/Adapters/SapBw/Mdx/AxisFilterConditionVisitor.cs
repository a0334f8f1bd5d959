using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.SapBw.Mdx
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	/// <summary>
	///     Visitor that generates an MDX condition expression filtering the members of the selected hierarchies
	///     according to a subcube expression.
	/// </summary>
	/// <example>
	///     <code>
	/// Expression condition = AxisFilterConditionVisitor.GenerateExpression(subCubeExpression, selectedHierarchiesWithLevels);
	/// </code>
	/// </example>
	internal class AxisFilterConditionVisitor : SubCubeExpressionVisitor
	{
		#region fields

		/// <summary>
		/// Keys are the hierarchies shown on the axes. Each value holds that hierarchy's shown
		/// levels, ordered so that the first entry is the lowest level and the last the highest, as
		/// used by the ground-node visitor.
		/// </summary>
		private readonly IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> selectedHierarchiesWithLevels;

		/// <summary>
		/// Each Visit pushes exactly one expression. Composite handlers pop each operand's result
		/// right after visiting it, so once the top-level visit finishes, a single result remains.
		/// </summary>
		private readonly Stack<Expression> stack = new Stack<Expression>();

		#endregion

		#region constructor / destructor

		/// <summary>
		///     Constructs a new <see cref="AxisFilterConditionVisitor" />.
		/// </summary>
		/// <param name="selectedHierarchiesWithLevels">
		///     Dictionary of hierarchy definitions and corresponding hierarchy level
		///     definitions.
		/// </param>
		private AxisFilterConditionVisitor(IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> selectedHierarchiesWithLevels)
		{
			this.selectedHierarchiesWithLevels = selectedHierarchiesWithLevels;
		}

		#endregion

		#region operations

		/// <summary>
		///     Generates the MDX condition expression for the specified subcube <paramref name="expression" />.
		/// </summary>
		/// <param name="expression">The subcube expression.</param>
		/// <param name="selectedHierarchiesWithLevels">
		///     Dictionary of hierarchy definitions and corresponding hierarchy level
		///     definitions.
		/// </param>
		/// <returns>The generated MDX expression.</returns>
		public static Expression GenerateExpression(SubCubeExpression expression, IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> selectedHierarchiesWithLevels)
		{
			AxisFilterConditionVisitor visitor = new AxisFilterConditionVisitor(selectedHierarchiesWithLevels);
			expression.Accept(visitor);
			// The root visit leaves exactly one expression on the stack, and that expression is
			// the result. A fresh visitor is built per call, so the stack is never shared between
			// calls.
			return visitor.stack.Pop();
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeGroundSingleHierarchyAndExpression" />.</param>
		public override void Visit(SubCubeGroundSingleHierarchyAndExpression node)
		{
			HierarchyDefinition hierarchy = node.Type.First();
			OrderedHierarchyLevelDefinitionsCollection levels;

			// Check if hierarchy is one of the selected dimensions.
			if (this.selectedHierarchiesWithLevels.TryGetValue(hierarchy, out levels) == false)
			{
				// Hierarchy not found in selected dimensions. All members will match the filter.
				stack.Push(new TruthValue(true));
				// A filter on a hierarchy that is not shown cannot restrict the shown members, so
				// it reduces to true. A surrounding AND then drops it, and a surrounding OR
				// collapses to true.
				return;
			}

			HierarchyLevelDefinition lowestLevel = levels.First();
			HierarchyLevelDefinition highestLevel = levels.Last();
			// True when the first and last shown levels share a level number, in which case the
			// current member is always on that single level.
			bool sameLevelNumber = (lowestLevel.LevelNumber == highestLevel.LevelNumber);

			List<Expression> conditions = new List<Expression>();
			foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> operand in node.Operands)
			{
				InHierarchyLevelMembersExpression c = operand.Value;

				bool isNegated = c.Negated;

				SortedSet<HierarchyMemberReference> selectedMembers = c.Right;

				// If there isn't any included member, no members will match the filter.
				if ((isNegated == false) && (selectedMembers.Any() == false))
				{
					// Returning here skips every remaining operand, so the whole ground node
					// reduces to false and no partial AND chain is pushed. Exactly one value is
					// pushed on every path through this method, and the enclosing AND/OR and NOT
					// visitors rely on that when they pop.
					stack.Push(new TruthValue(false));
					return;
				}
				int levelNumber = c.Left.LevelNumber;

				Expression dotExpression;

				// The first entry of the ordered level collection is treated as the lowest level
				// and the last as the highest, so level numbers are assumed to grow from the first
				// entry to the last. The branches below test deeper than the last level, shallower
				// than the first, equal to the first, equal to the last, and strictly between
				// them, in that order.
				if (levelNumber > highestLevel.LevelNumber)
				{
					// Condition on a level that is "deeper" (levelNumber) than the lowest selected level.
					dotExpression = this.CreateSetLiteral(new List<Expression>(selectedMembers));

					// negated
					//   count(descendants(member, level, LEAVES) EXCEPT {excluded members}) <> 0
					//
					// positive
					//   count(descendants(member, level) INTERSECT {included members}) <> 0
					dotExpression = isNegated ?
						this.CreateExcept(CreateDescendantsLeaves(CreateCurrentMember(hierarchy), c.Left), dotExpression)
						: this.CreateIntersection(CreateDescendants(CreateCurrentMember(hierarchy), c.Left), dotExpression);
					// Here the count is compared with zero directly, not through
					// CreateConditionExpression, so isNegated does not flip the comparison. The
					// negation is carried by the choice between EXCEPT and INTERSECT instead: a
					// member passes if at least one leaf below it is not excluded, or if at least
					// one descendant is included.
					conditions.Add(this.CreateZeroEqualityTest(CreateCountExpression(dotExpression), false));
				}
				else if (levelNumber < lowestLevel.LevelNumber)
				{
					// Condition on a level that is "shallower" (levelNumber) than the lowest selected level.

					dotExpression = this.CreateSetLiteral(new List<Expression>(selectedMembers));

					// negated
					//   count({ancestor(member, level)} INTERSECT {excluded members}) = 0
					//
					// positive
					//   count({ancestor(member, level)} INTERSECT {included members}) <> 0
					conditions.Add(this.CreateConditionExpression(
						this.CreateIntersection(
							this.CreateSetLiteral(CreateAncestor(CreateCurrentMember(hierarchy), c.Left)),
								dotExpression), isNegated));
				}
				else if (levelNumber == lowestLevel.LevelNumber)
				{
					// Condition on the lowest selected level.
					if (sameLevelNumber)
					{
						// When every selected level has the same number, the current member
						// already sits on the filtered level, so a plain membership test is
						// enough. For example, with levels {2} and a filter on level 2, {current}
						// INTERSECT {selected} must be non-empty, or empty when negated.
						conditions.Add(this.CreateConditionExpression(
							this.CreateIntersection(this.CreateSetLiteral(this.CreateCurrentMember(hierarchy)),
								this.CreateSetLiteral(new List<Expression>(selectedMembers))), isNegated));
					}
					else
					{
						// condition is
						// count({{currentMember} INTERSECT {members}, {ancestor(currentMember, level)} INTERSECT {members}})
						Expression dotExpressionPart0 = this.CreateIntersection(this.CreateSetLiteral(this.CreateCurrentMember(hierarchy)),
								this.CreateSetLiteral(new List<Expression>(selectedMembers)));

						Expression dotExpressionPart1 = this.CreateIntersection(this.CreateSetLiteral(CreateAncestor(CreateCurrentMember(hierarchy), c.Left)),
								this.CreateSetLiteral(new List<Expression>(selectedMembers)));
						// When the selected levels span several numbers, the current member may
						// sit above or on the filtered level. The first part catches a current
						// member that is itself selected. The second part catches one whose
						// ancestor at the filtered level is selected. The count covers both parts
						// together.
						conditions.Add(this.CreateConditionExpression(
							this.CreateSetLiteral(new List<Expression>() { dotExpressionPart0, dotExpressionPart1 }), isNegated));
					}
				}
				else if (levelNumber == highestLevel.LevelNumber)
				{
					List<Expression> ascendants = new List<Expression>();
					foreach (HierarchyMemberReference selectedMember in selectedMembers)
					{
						// The ascendants of each selected member are collected, so a current
						// member on any shown level along a selected member's path passes, not
						// only the selected member itself. The lowestLevel argument is ignored by
						// CreateAncestors as shown.
						ascendants.Add(CreateAncestors(selectedMember, lowestLevel));
					}

					conditions.Add(this.CreateConditionExpression(this.CreateIntersection(this.CreateSetLiteral(CreateCurrentMember(hierarchy)), this.CreateSetLiteral(ascendants)), isNegated));

				}
				else
				{
					// The filtered level lies strictly between the lowest and highest shown
					// levels. For each selected member this adds the member's ascendants and its
					// descendants down to the highest shown level, so current members above, on,
					// or below the filtered level can all match.
					List<Expression> sets = new List<Expression>();

					foreach (HierarchyMemberReference member in selectedMembers)
					{
						sets.Add(CreateAncestors(member, lowestLevel));
						sets.Add(CreateDescendantsSelfAndBefore(member, highestLevel));
					}

					conditions.Add(this.CreateConditionExpression(
						this.CreateIntersection(this.CreateSetLiteral(CreateCurrentMember(hierarchy)),
							this.CreateSetLiteral(sets)),
								isNegated));
				}
			}

			// Conditions from all operands are joined left to right with AND, so two operands A
			// and B give AndExpression(A, B), and a third C gives AndExpression(AndExpression(A,
			// B), C). The null seed makes the first condition stand alone rather than being
			// wrapped in an AND with nothing. If the node has no operands, the seed is returned
			// unchanged and null is pushed.
			Expression andExpression = conditions.Aggregate((Expression)null, (current, mdxExpr) =>
			{
				if (current != null)
				{
					return new AndExpression(current, mdxExpr);
				}
				return mdxExpr;
			});

			stack.Push(andExpression);
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeSingleHierarchyAndExpression" />.</param>
		public override void Visit(SubCubeSingleHierarchyAndExpression node)
		{
			stack.Push(this.CreateAndExpression(node));
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeSimpleMultiHierarchyAndExpression" />.</param>
		public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node)
		{
			stack.Push(this.CreateAndExpression(node));
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeMultiHierarchyAndExpression" />.</param>
		public override void Visit(SubCubeMultiHierarchyAndExpression node)
		{
			stack.Push(this.CreateAndExpression(node));
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeSingleHierarchyOrExpression" />.</param>
		public override void Visit(SubCubeSingleHierarchyOrExpression node)
		{
			stack.Push(this.CreateOrExpression(node));
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeMultiHierarchyOrExpression" />.</param>
		public override void Visit(SubCubeMultiHierarchyOrExpression node)
		{
			stack.Push(this.CreateOrExpression(node));
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeNotExpression" />.</param>
		public override void Visit(SubCubeNotExpression node)
		{
			node.Operand.Accept(this);
			// Constant operands are folded, so a NOT over true becomes the constant false. This
			// lets enclosing AND/OR handlers keep short-circuiting on constants instead of
			// receiving a NotExpression.
			Expression operand = this.stack.Pop();
			TruthValue asTruthValue = operand as TruthValue;

			if (asTruthValue != null)
			{
				this.stack.Push(new TruthValue(!asTruthValue.Value));
				return;
			}
			this.stack.Push(new NotExpression(operand));
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeTrueExpression" />.</param>
		public override void Visit(SubCubeTrueExpression node)
		{
			this.stack.Push(new TruthValue(true));
		}

		/// <summary>
		///     Visits the specified <paramref name="node" /> for generation of an MDX selection query for the specified subcube.
		///     The generated query is added to the internal stack.
		/// </summary>
		/// <param name="node">A <see cref="SubCubeFalseExpression" />.</param>
		public override void Visit(SubCubeFalseExpression node)
		{
			this.stack.Push(new TruthValue(false));
		}

		#endregion

		#region helper methods

		/// <summary>
		///     Creates the MDX query expression corresponding to an <b>and</b> subcube expression.
		/// </summary>
		/// <param name="node">The subcube expression to create an MDX query expression for.</param>
		/// <returns>
		///     The generated MDX expression corresponding to an <b>and</b> subcube expression.
		/// </returns>
		protected virtual Expression CreateAndExpression(SubCubeCompositeExpression<SubCubeExpression> node)
		{
			Expression andExpression = null;

			foreach (SubCubeExpression operand in node.Operands)
			{
				operand.Accept(this);
				Expression operandReduced = this.stack.Pop();
				TruthValue asTruthValue = operandReduced as TruthValue;

				if (asTruthValue != null)
				{
					if (asTruthValue.Value)
					{
						continue;
					}
					// A false operand makes the whole conjunction false, so the remaining operands
					// are never visited and the expression built so far is discarded.
					return asTruthValue;
				}

				andExpression = andExpression == null ? operandReduced : new AndExpression(andExpression, operandReduced);
			}
			// Null means every operand reduced to true, or there were none, so the conjunction is
			// true.
			return andExpression ?? new TruthValue(true);
		}

		/// <summary>
		///     Creates the MDX query expression corresponding to an <b>or</b> subcube expression.
		/// </summary>
		/// <param name="node">The subcube expression to create an MDX query expression for.</param>
		/// <returns>
		///     The generated MDX expression corresponding to an <b>or</b> subcube expression.
		/// </returns>
		protected virtual Expression CreateOrExpression(SubCubeCompositeExpression<SubCubeExpression> node)
		{
			Expression orExpression = null;

			foreach (SubCubeExpression operand in node.Operands)
			{
				operand.Accept(this);
				Expression operandReduced = stack.Pop();
				TruthValue asTruthValue = operandReduced as TruthValue;

				if (asTruthValue != null)
				{
					if (!asTruthValue.Value)
					{
						continue;
					}
					// A true operand makes the whole disjunction true, so the remaining operands
					// are never visited.
					return asTruthValue;
				}
				orExpression = orExpression == null ? operandReduced : new OrExpression(orExpression, operandReduced);
			}
			// Null means every operand reduced to false, or there were none, so the disjunction is
			// false.
			return orExpression ?? new TruthValue(false);
		}

		/// <summary>
		///     Creates a condition testing the number of elements in the specified set.
		/// </summary>
		/// <param name="setExpression">The set expression to count the elements of.</param>
		/// <param name="isNegated">
		///     If set to <see langword="true" /> the condition tests that the set is empty, otherwise that it is not empty.
		/// </param>
		/// <returns>The generated condition.</returns>
		protected virtual Expression CreateConditionExpression(Expression setExpression, bool isNegated)
		{
			// For a negated condition a member passes when the set is empty (COUNT = 0). Otherwise
			// it passes when the set has at least one element (COUNT <> 0).
			Expression countExpression = new FunctionCall("COUNT", new List<Expression>{setExpression});
			Expression zero = new IntegerValue(0);

			return isNegated ?
				this.CreateEquals(countExpression, zero)
				: this.CreateNotEquals(countExpression, zero);
		}

		/// <summary>
		///     Generates an MDX expression comparing a given expression value with 0.
		/// </summary>
		/// <param name="expression">Expression holding a value.</param>
		/// <param name="isNegated">
		///     If set to <see langword="true" /> generates a condition that the expression value is 0, otherwise that it
		///     is <b>not</b> 0.
		/// </param>
		/// <returns>
		///     An MDX expression comparing the specified expression with the value <see langword="0" />.
		/// </returns>
		protected virtual Expression CreateZeroEqualityTest(Expression expression, bool isNegated)
		{
			Expression zero = new IntegerValue(0);

			return isNegated ?
				this.CreateEquals(expression, zero)
				: this.CreateNotEquals(expression, zero);
		}

		/// <summary>
		///     Creates the <b>DESCENDANTS</b> MDX function call expression.
		/// </summary>
		/// <param name="member">An expression denoting the member.</param>
		/// <param name="level">The level of the descendants.</param>
		/// <returns>A new <see cref="Expression">MDX expression</see>.</returns>
		protected virtual Expression CreateDescendants(Expression member, LevelReference level)
		{
			return new FunctionCall("DESCENDANTS", new List<Expression> {member, level});
		}

		/// <summary>
		///     Creates the <b>DESCENDANTS</b> MDX function call expression with the <c>LEAVES</c> flag.
		/// </summary>
		/// <param name="member">An expression denoting the member.</param>
		/// <param name="level">The level of the descendants.</param>
		/// <returns>A new <see cref="Expression">MDX expression</see>.</returns>
		protected virtual Expression CreateDescendantsLeaves(Expression member, LevelReference level)
		{
			return new FunctionCall("DESCENDANTS", new List<Expression> { member, level, Flag.Leaves });
		}

		/// <summary>
		/// Creates the <b>ANCESTOR</b>MDX function call expression
		///  (with signature - Expression, Expression):(Expression).
		/// </summary>
		/// <param name="member">An expression denoting the member.</param>
		/// <param name="level">An expression denoting the level given by the level number.</param>
		/// <returns>
		///     A new <see cref="Expression">MDX expression</see>.
		/// </returns>
		protected virtual Expression CreateAncestor(Expression member, LevelReference level)
		{
			return new FunctionCall("ANCESTOR", new List<Expression> { member, level });
		}
		/// <summary>
		/// Creates the <b>ANCESTOR</b>MDX function call expression
		///  (with signature - Expression, Expression):(Expression).
		/// </summary>
		/// <param name="member">An expression denoting the member.</param>
		/// <param name="level">An expression denoting the level given by the level number.</param>
		/// <returns>
		///     A new <see cref="Expression">MDX expression</see>.
		/// </returns>
		protected virtual Expression CreateAncestor(Expression member, Expression level)
		{
			return new FunctionCall("ANCESTOR", new List<Expression> { member, level });
		}

		/// <summary>
		///     Creates the <b>ASCENDANTS</b> MDX function call expression for the specified member.
		/// </summary>
		/// <param name="member">An expression denoting the member.</param>
		/// <param name="level">The hierarchy level definition.</param>
		/// <returns>A new <see cref="Expression">MDX expression</see>.</returns>
		protected virtual Expression CreateAncestors(Expression member, HierarchyLevelDefinition level)
		{
			// Only the member is passed to ASCENDANTS, and the level parameter is not used.
			return new FunctionCall("ASCENDANTS", new List<Expression> {member});
		}

		/// <summary>
		///     Creates the expression for the dot expression constructed by the correct expression for the specified
		///     <paramref name="hierarchy" />, and the <c>.CURRENTMEMBER</c> property.
		/// </summary>
		/// <param name="hierarchy">The hierarchy definition.</param>
		/// <returns>The constructed dot expression.</returns>
		protected virtual Expression CreateCurrentMember(HierarchyDefinition hierarchy)
		{
			return new DotExpression(new HierarchyReference(hierarchy), new Property("CURRENTMEMBER"));
		}

		/// <summary>
		/// Create an expression for the returning the level of a specific hierarchy.
		/// Example: [Customer.By Customer].CURRENTMEMBER.LEVEL
		/// </summary>
		/// <param name="hierarchy">The hierarchy definition.</param>
		/// <returns>The constructed dot expression.</returns>
		protected virtual Expression CreateLevel(HierarchyDefinition hierarchy)
		{
			return new DotExpression(CreateCurrentMember(hierarchy), new Property("LEVEL"));
		}

		/// <summary>
		///     Creates an intersection of the two specified input sets.
		/// </summary>
		/// <param name="left">The left input set.</param>
		/// <param name="right">The right input set.</param>
		/// <returns>Returns the intersection of the two specified input sets.</returns>
		protected virtual Expression CreateIntersection(Expression left, Expression right)
		{
			return new FunctionCall("INTERSECT", new List<Expression>() { left, right });
		}

		/// <summary>
		///     Creates the difference of the two specified input sets.
		/// </summary>
		/// <param name="left">Left operand.</param>
		/// <param name="right">Right operand.</param>
		/// <returns>Returns the elements of the left set that are not in the right set.</returns>
		protected virtual Expression CreateExcept(Expression left, Expression right)
		{
			return new FunctionCall("EXCEPT", new List<Expression>() { left, right });
		}

		/// <summary>
		///     Creates an if expression that executes the <paramref name="thenExpression" /> if the specified
		///     <paramref name="condition" /> is true, else executes the <paramref name="elseExpression" />.
		/// </summary>
		/// <param name="condition">The condition to evaluate.</param>
		/// <param name="thenExpression">The then case.</param>
		/// <param name="elseExpression">The else case.</param>
		/// <returns>Returns an if expression that executes the <paramref name="thenExpression" /> if the specified <paramref name="condition" /> is true, else executes the <paramref name="elseExpression" />.</returns>
		protected virtual Expression CreateIf(Expression condition, Expression thenExpression, Expression elseExpression)
		{
			return new FunctionCall("IIF", new List<Expression> {condition, thenExpression, elseExpression});
		}

		/// <summary>
		///     Creates an expression for the number of elements in the specified set.
		/// </summary>
		/// <param name="setExpression">The set expression to count the elements of.</param>
		/// <returns>Returns an expression for the number of elements in the specified set.</returns>
		protected virtual Expression CreateCountExpression(Expression setExpression)
		{
			return new FunctionCall("COUNT", new List<Expression> {setExpression});
		}

		/// <summary>
		///     Creates an equality expression between two expressions.
		/// </summary>
		/// <param name="left">Left operand.</param>
		/// <param name="right">Right operand.</param>
		/// <returns>Equality condition.</returns>
		protected virtual Expression CreateEquals(Expression left, Expression right)
		{
			return new EqualsExpression(left, right);
		}

		/// <summary>
		///     Creates an inequality expression between two expressions.
		/// </summary>
		/// <param name="left">Left operand.</param>
		/// <param name="right">Right operand.</param>
		/// <returns>Inequality condition.</returns>
		protected virtual Expression CreateNotEquals(Expression left, Expression right)
		{
			return new NotEqualsExpression(left, right);
		}

		/// <summary>
		///     Creates a less-than expression between two expressions.
		/// </summary>
		/// <param name="left">Left operand.</param>
		/// <param name="right">Right operand.</param>
		/// <returns>Less-than condition.</returns>
		protected virtual Expression CreateLessThan(Expression left, Expression right)
		{
			return new LessThanExpression(left, right);
		}

		/// <summary>
		///     Creates a less-than-or-equal expression between two expressions.
		/// </summary>
		/// <param name="left">Left operand.</param>
		/// <param name="right">Right operand.</param>
		/// <returns>Less-than-or-equal condition.</returns>
		protected virtual Expression CreateLessThanOrEquals(Expression left, Expression right)
		{
			return new LessThanOrEqualToExpression(left, right);
		}

		/// <summary>
		///     Creates an set literal containing the specified <paramref name="singleElement" />.
		/// </summary>
		/// <param name="singleElement">The element in the literal.</param>
		/// <returns>Returns an set literal containing the specified <paramref name="singleElement" />.</returns>
		protected virtual Expression CreateSetLiteral(Expression singleElement)
		{
			return new SetLiteral(new List<Expression> { singleElement });
		}

		/// <summary>
		/// Creates a set literal containing the specified <paramref name="elements"/>.
		/// </summary>
		/// <param name="elements">The elements to create the literal from.</param>
		/// <returns>Returns a set literal containing the specified <paramref name="elements"/>.</returns>
		protected virtual Expression CreateSetLiteral(IList<Expression> elements)
		{
			return new SetLiteral(elements);
		}

		private static Expression CreateDescendantsSelfAndBefore(Expression member, HierarchyLevelDefinition level)
		{
			// The SelfAndBefore flag takes the member itself and every descendant down to the
			// given level, not only the members on that level.
			return new FunctionCall("DESCENDANTS", new List<Expression> { member, new LevelReference(level), Flag.SelfAndBefore });
		}

		#endregion
	}
}
