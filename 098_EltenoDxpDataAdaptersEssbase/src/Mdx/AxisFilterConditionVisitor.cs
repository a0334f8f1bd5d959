/*
 * Turns a sub-cube filter tree into one MDX boolean expression over each hierarchy's current
 * member, for use as an axis filter condition. GenerateExpression builds a visitor around a map
 * from selected hierarchies to their ordered levels, walks the tree, and pops the one result. Each
 * Visit pushes exactly one expression onto the shared stack, and composite nodes pop each
 * operand's result right after visiting it. Constant truth values are folded as they meet: AND
 * stops at false, OR stops at true, and NOT inverts constants. For leaf nodes, the filtered level
 * is compared with the first and last selected levels, which picks a descendants, ancestor or
 * generation-number test.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Essbase.Mdx;
using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;

internal class AxisFilterConditionVisitor : SubCubeExpressionVisitor
{
	/// <summary>
	/// Hierarchies on the axis mapped to their selected levels in order; a filtered hierarchy
	/// missing from this map yields an unconstrained true condition.
	/// </summary>
	private readonly IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection>
		selectedHierarchiesWithLevels;

	/// <summary>
	/// Shared result stack: every Visit pushes one entry and every caller pops it straight after
	/// Accept, so only the root result is left at the end.
	/// </summary>
	private readonly Stack<Expression> stack = new Stack<Expression>();

	private AxisFilterConditionVisitor(
		IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> selectedHierarchiesWithLevels)
	{
		this.selectedHierarchiesWithLevels = selectedHierarchiesWithLevels;
	}

	public static Expression GenerateExpression(SubCubeExpression expression,
		IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> selectedHierarchiesWithLevels)
	{
		AxisFilterConditionVisitor axisFilterConditionVisitor = new AxisFilterConditionVisitor(selectedHierarchiesWithLevels);
		expression.Accept(axisFilterConditionVisitor);
		// The root Visit leaves exactly one entry, which is the finished condition.
		return axisFilterConditionVisitor.stack.Pop();
	}

	public override void Visit(SubCubeGroundSingleHierarchyAndExpression node)
	{
		// Only the first hierarchy in the node's type is used as the key and as the target of
		// every CURRENTMEMBER call below.
		HierarchyDefinition key = node.Type.First();
		if (!selectedHierarchiesWithLevels.TryGetValue(key, out var levels))
		{
			stack.Push(new TruthValue(value: true));
		}
		else
		{
			// levels is ordered, so First and Last give the shallowest and deepest selected
			// levels; equal numbers mean one level is selected.
			HierarchyLevelDefinition firstLevel = levels.First();
			HierarchyLevelDefinition lastLevel = levels.Last();
			bool singleLevel = firstLevel.LevelNumber == lastLevel.LevelNumber;
			List<Expression> conditions = new List<Expression>();
			foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> operand in node.Operands)
			{
				InHierarchyLevelMembersExpression levelMembers = operand.Value;
				bool negated = levelMembers.Negated;
				SortedSet<HierarchyMemberReference> right = levelMembers.Right;
				// A non-negated filter with an empty member list can match nothing, so the whole
				// node becomes false; returning here keeps the stack at one pushed value.
				if (!negated && !right.Any())
				{
					stack.Push(new TruthValue(value: false));
					return;
				}
				int levelNumber = levelMembers.Left.LevelNumber;
				List<Expression> ancestors = new List<Expression>();
				// Filter level deeper than every selected level: a kept member must have a
				// descendant at that level in the list, or, when negated, a leaf descendant there
				// outside the list. Both cases test for a nonzero count.
				if (levelNumber > lastLevel.LevelNumber)
				{
					Expression expression = CreateSetLiteral(new List<Expression>(right));
					expression = (negated ? CreateExcept(CreateDescendantsLeaves(CreateCurrentMember(key), levelMembers.Left), expression) : CreateIntersection(CreateDescendants(CreateCurrentMember(key), levelMembers.Left), expression));
					conditions.Add(CreateZeroEqualityTest(CreateCountExpression(expression), false));
				}
				else if (levelNumber < firstLevel.LevelNumber)
				{
					Expression memberSet = CreateSetLiteral(new List<Expression>(right));
					conditions.Add(CreateConditionExpression(CreateIntersection(CreateSetLiteral(CreateAncestor(CreateCurrentMember(key), levelMembers.Left)), memberSet), negated));
				}
				else if (levelNumber == firstLevel.LevelNumber)
				{
					// With one selected level the current member is at the filter level itself, so
					// it is compared directly with the list.
					if (singleLevel)
					{
						conditions.Add(CreateConditionExpression(CreateIntersection(CreateSetLiteral(CreateCurrentMember(key)), CreateSetLiteral(new List<Expression>(right))), negated));
					}
					else
					{
						// Several levels start at the filter level, so the current member may be
						// at it or below. IIF compares GEN_NUMBER with the external level number
						// and counts either the member itself or its ancestor at the filter level.
						Expression genNumber = CreateGenNumber(CreateCurrentMember(key));
						Expression externalLevel = new IntegerValue(levelMembers.Left.ExternalLevelNumber);
						Expression currentMemberCount = CreateCountExpression(CreateIntersection(CreateSetLiteral(CreateCurrentMember(key)), CreateSetLiteral(new List<Expression>(right))));
						Expression ancestorCount = CreateCountExpression(CreateIntersection(CreateSetLiteral(CreateAncestor(CreateCurrentMember(key), levelMembers.Left)), CreateSetLiteral(new List<Expression>(right))));
						conditions.Add(CreateZeroEqualityTest(CreateIf(CreateEquals(genNumber, externalLevel), currentMemberCount, ancestorCount), negated));
					}
				}
				else if (levelNumber == lastLevel.LevelNumber)
				{
					// Filter level is the deepest selected level and differs from the first. Each
					// listed member is expanded with ANCESTORS at the first selected level, and
					// the current member must fall in the combined set.
					foreach (HierarchyMemberReference item in right)
					{
						ancestors.Add(CreateAncestors(item, firstLevel));
					}
					conditions.Add(CreateConditionExpression(CreateIntersection(CreateSetLiteral(CreateCurrentMember(key)), CreateSetLiteral(ancestors)), negated));
				}
				else
				{
					// Filter level strictly between the first and last selected levels. A nested
					// IIF covers three cases: above the level (lower GEN_NUMBER), the current
					// member must be an ancestor of a listed member at its own level; at the
					// level, it must be listed; below, its ancestor at the filter level must be
					// listed.
					Expression genNumber = CreateGenNumber(CreateCurrentMember(key));
					Expression externalLevel = new IntegerValue(levelMembers.Left.ExternalLevelNumber);
					Expression isAboveLevel = CreateLessThan(genNumber, externalLevel);
					Expression isAtLevel = CreateEquals(genNumber, externalLevel);
					foreach (HierarchyMemberReference member in right)
					{
						ancestors.Add(CreateAncestor(member, CreateLevel(key)));
					}
					Expression ancestorsCount = CreateCountExpression(CreateIntersection(CreateSetLiteral(ancestors), CreateSetLiteral(CreateCurrentMember(key))));
					Expression currentMemberCount = CreateCountExpression(CreateIntersection(CreateSetLiteral(new List<Expression>(right)), CreateSetLiteral(CreateCurrentMember(key))));
					Expression ancestorCount = CreateCountExpression(CreateIntersection(CreateSetLiteral(CreateAncestor(CreateCurrentMember(key), levelMembers.Left)), CreateSetLiteral(new List<Expression>(right))));
					conditions.Add(CreateZeroEqualityTest(CreateIf(isAboveLevel, ancestorsCount, CreateIf(isAtLevel, currentMemberCount, ancestorCount)), negated));
				}
			}
			// The per-level conditions are chained left to right with AndExpression; a single
			// condition is pushed unwrapped.
			Expression result = conditions.Aggregate(null, delegate(Expression current, Expression mdxExpr)
			{
				return (current != null) ? new AndExpression(current, mdxExpr) : mdxExpr;
			});
			stack.Push(result);
		}
	}

	/// <summary>
	/// Single-hierarchy, simple multi-hierarchy and multi-hierarchy AND nodes share one conjunction
	/// builder.
	/// </summary>
	public override void Visit(SubCubeSingleHierarchyAndExpression node)
	{
		stack.Push(CreateAndExpression(node));
	}

	public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node)
	{
		stack.Push(CreateAndExpression(node));
	}

	public override void Visit(SubCubeMultiHierarchyAndExpression node)
	{
		stack.Push(CreateAndExpression(node));
	}

	/// <summary>
	/// Both OR node kinds share the disjunction builder.
	/// </summary>
	public override void Visit(SubCubeSingleHierarchyOrExpression node)
	{
		stack.Push(CreateOrExpression(node));
	}

	public override void Visit(SubCubeMultiHierarchyOrExpression node)
	{
		stack.Push(CreateOrExpression(node));
	}

	public override void Visit(SubCubeNotExpression node)
	{
		// The operand is visited first and its result popped, so a constant can be inverted rather
		// than wrapped in NotExpression.
		node.Operand.Accept(this);
		Expression expression = stack.Pop();
		if (expression is TruthValue truthValue)
		{
			stack.Push(new TruthValue(!truthValue.Value));
		}
		else
		{
			stack.Push(new NotExpression(expression));
		}
	}

	public override void Visit(SubCubeTrueExpression node)
	{
		stack.Push(new TruthValue(value: true));
	}

	public override void Visit(SubCubeFalseExpression node)
	{
		stack.Push(new TruthValue(value: false));
	}

	/// <summary>
	/// A false operand returns at once, and later operands are never visited. True operands are
	/// dropped. If nothing remains, the result is true; for example [true, X, Y] becomes And(X, Y).
	/// </summary>
	protected virtual Expression CreateAndExpression(SubCubeCompositeExpression<SubCubeExpression> node)
	{
		Expression expression = null;
		foreach (SubCubeExpression operand in node.Operands)
		{
			operand.Accept(this);
			Expression operandExpression = stack.Pop();
			if (operandExpression is TruthValue truthValue)
			{
				if (!truthValue.Value)
				{
					return truthValue;
				}
			}
			else
			{
				expression = ((expression != null) ? new AndExpression(expression, operandExpression) : operandExpression);
			}
		}
		return expression ?? new TruthValue(value: true);
	}

	/// <summary>
	/// Mirror of CreateAndExpression: a true operand returns at once, false operands are dropped,
	/// and if nothing remains the result is false.
	/// </summary>
	protected virtual Expression CreateOrExpression(SubCubeCompositeExpression<SubCubeExpression> node)
	{
		Expression expression = null;
		foreach (SubCubeExpression operand in node.Operands)
		{
			operand.Accept(this);
			Expression operandExpression = stack.Pop();
			if (operandExpression is TruthValue truthValue)
			{
				if (truthValue.Value)
				{
					return truthValue;
				}
			}
			else
			{
				expression = ((expression != null) ? new OrExpression(expression, operandExpression) : operandExpression);
			}
		}
		return expression ?? new TruthValue(value: false);
	}

	/// <summary>
	/// Tests whether a set is non-empty: COUNT &lt;&gt; 0, or COUNT = 0 when negated.
	/// </summary>
	protected virtual Expression CreateConditionExpression(Expression setExpression, bool isNegated)
	{
		Expression left = new FunctionCall("COUNT", new List<Expression> { setExpression });
		Expression right = new IntegerValue(0L);
		if (isNegated)
		{
			return CreateEquals(left, right);
		}
		return CreateNotEquals(left, right);
	}

	/// <summary>
	/// Same comparison as CreateConditionExpression, but for an expression that is already a count
	/// or an IIF over counts.
	/// </summary>
	protected virtual Expression CreateZeroEqualityTest(Expression expression, bool isNegated)
	{
		Expression right = new IntegerValue(0L);
		if (isNegated)
		{
			return CreateEquals(expression, right);
		}
		return CreateNotEquals(expression, right);
	}

	protected virtual Expression CreateDescendants(Expression member, LevelReference level)
	{
		return new FunctionCall("DESCENDANTS", new List<Expression> { member, level });
	}

	/// <summary>
	/// Adds the LEAVES flag, so only leaf descendants at or above the given level are returned.
	/// </summary>
	protected virtual Expression CreateDescendantsLeaves(Expression member, LevelReference level)
	{
		return new FunctionCall("DESCENDANTS", new List<Expression>
		{
			member,
			level,
			Flag.Leaves
		});
	}

	protected virtual Expression CreateDescendants(Expression member, Expression level)
	{
		return new FunctionCall("DESCENDANTS", new List<Expression> { member, level });
	}

	protected virtual Expression CreateAncestor(Expression member, LevelReference level)
	{
		return new FunctionCall("ANCESTOR", new List<Expression> { member, level });
	}

	protected virtual Expression CreateAncestor(Expression member, Expression level)
	{
		return new FunctionCall("ANCESTOR", new List<Expression> { member, level });
	}

	/// <summary>
	/// Wraps the level definition in a LevelReference so it can be passed as a function argument.
	/// </summary>
	protected virtual Expression CreateAncestors(Expression member, HierarchyLevelDefinition level)
	{
		return new FunctionCall("ANCESTORS", new List<Expression>
		{
			member,
			new LevelReference(level)
		});
	}

	protected virtual Expression CreateCurrentMember(HierarchyDefinition hierarchy)
	{
		return new FunctionCall("CURRENTMEMBER", new List<Expression>
		{
			new HierarchyReference(hierarchy)
		});
	}

	/// <summary>
	/// GEN_NUMBER is read as a property of the member via dot notation and compared with external
	/// level numbers above.
	/// </summary>
	protected virtual Expression CreateGenNumber(Expression left)
	{
		return new DotExpression(left, new Property("GEN_NUMBER"));
	}

	/// <summary>
	/// Gives the current member's own level, so ancestors of listed members are taken at the depth
	/// of the member under test.
	/// </summary>
	protected virtual Expression CreateLevel(HierarchyDefinition hierarchy)
	{
		return new FunctionCall("LEVEL", new List<Expression>
		{
			CreateCurrentMember(hierarchy)
		});
	}

	protected virtual Expression CreateIntersection(Expression left, Expression right)
	{
		return new FunctionCall("INTERSECT", new List<Expression> { left, right });
	}

	protected virtual Expression CreateExcept(Expression left, Expression right)
	{
		return new FunctionCall("EXCEPT", new List<Expression> { left, right });
	}

	protected virtual Expression CreateIf(Expression condition, Expression thenExpression, Expression elseExpression)
	{
		return new FunctionCall("IIF", new List<Expression> { condition, thenExpression, elseExpression });
	}

	protected virtual Expression CreateCountExpression(Expression setExpression)
	{
		return new FunctionCall("COUNT", new List<Expression> { setExpression });
	}

	protected virtual Expression CreateEquals(Expression left, Expression right)
	{
		return new EqualsExpression(left, right);
	}

	protected virtual Expression CreateNotEquals(Expression left, Expression right)
	{
		return new NotEqualsExpression(left, right);
	}

	protected virtual Expression CreateLessThan(Expression left, Expression right)
	{
		return new LessThanExpression(left, right);
	}

	protected virtual Expression CreateLessThanOrEquals(Expression left, Expression right)
	{
		return new LessThanOrEqualToExpression(left, right);
	}

	/// <summary>
	/// Wraps one member or set expression in braces so it can be used with INTERSECT and EXCEPT.
	/// </summary>
	protected virtual Expression CreateSetLiteral(Expression singleElement)
	{
		return new SetLiteral(new List<Expression> { singleElement });
	}

	protected virtual Expression CreateSetLiteral(IList<Expression> elements)
	{
		return new SetLiteral(elements);
	}
}
