using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	internal class AggregateSetExpressionVisitor : AggregateSetExpressionVisitorBase
	{
		private readonly SortedSet<string> axisHierarchyNames;
		private readonly Dictionary<string, int> referencedMaxLevels = new Dictionary<string, int>();

		public AggregateSetExpressionVisitor(MdxTranslationEnvironment environment, bool sharedMembersExists, SortedSet<string> axisHierarchyNames, IEnumerable<KeyValuePair<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection>> selectedHierarchiesWithLevels, IEnumerable<KeyValuePair<string, OrderedHierarchyLevelDefinitionsCollection>> referencedHierarchiesWithLevels) : base(environment, sharedMembersExists)
		{
			this.axisHierarchyNames = axisHierarchyNames;

			SelectedHierarchiesWithLevels = new Dictionary<HierarchyDefinition, SortedSet<HierarchyLevelDefinition>>();
			MaxLevels = new Dictionary<string, HierarchyLevelDefinition>();

			foreach (var entry in selectedHierarchiesWithLevels)
			{
				SelectedHierarchiesWithLevels[entry.Key] = entry.Value;
				this.MaxLevels[entry.Key.UniqueIdentifier] = entry.Value.Max;
			}

			foreach (var entry in referencedHierarchiesWithLevels)
			{
				var hierarchyMax = entry.Value.Max;
				this.referencedMaxLevels[entry.Key] = hierarchyMax.LevelNumber;
				HierarchyLevelDefinition max;
				// Keeps the deeper of the selected and referenced maximum level; e.g. selected
				// level 2 and referenced level 4 give 4.
				if (!MaxLevels.TryGetValue(entry.Key, out max) || hierarchyMax.LevelNumber > max.LevelNumber)
				{
					this.MaxLevels[entry.Key] = hierarchyMax;
				}
			}
		}

		/// <summary>
		/// All the hierarchies in the current datafunction for current data type with all it's selected levels.
		/// </summary>
		protected IDictionary<HierarchyDefinition, SortedSet<HierarchyLevelDefinition>> SelectedHierarchiesWithLevels { get; private set; }

		/// <summary>
		/// The top level for each hierarchy referenced by the subcube expression.
		/// The top level is determined by the selected levels and any levels in the subcube conditions.
		/// The key is the unique identifier of the hierarchy.
		/// The value is the hierarchy level.
		/// </summary>
		protected IDictionary<string, HierarchyLevelDefinition> MaxLevels { get; private set; }

		public Expression GenerateExpression(SubCubeExpression expression, out IDictionary<string, int> referencedMaxLevelsMap)
		{
			expression.Accept(this);
			// Populate the newly visited levels
			referencedMaxLevelsMap = referencedMaxLevels;
			var result = Stack.Pop();
			// Shared-member wrapping applies only when the subcube touches exactly one hierarchy.
			return SharedMembersExists && expression.Type.IsSingleHierarchy ? BuildSharedMemberConditionalExpression(result, expression.Type.First()) : result;
		}

		public override void Visit(SubCubeTrueExpression node)
		{
			foreach (var currentHierarchy in node.Type)
			{
				var currentID = currentHierarchy.UniqueIdentifier;
				int referencedMaxLevel;
				// A hierarchy not seen yet starts at -1 so any level number, including 0, is
				// recorded.
				if (!referencedMaxLevels.TryGetValue(currentID, out referencedMaxLevel))
				{
					//Indicates that current hierarchy is not yet been referenced by the set
					referencedMaxLevel = -1;
				}
				var levelNumber = currentHierarchy.Levels.Last().LevelNumber;
				if (levelNumber > referencedMaxLevel)
				{
					//Store the highest referenced level for the current hierarchy
					referencedMaxLevels[currentID] = levelNumber;
				}
			}
			base.Visit(node);
		}

		protected override Expression BuildSetExpression(SubCubeGroundSingleHierarchyAndExpression node)
		{
			Expression groundCondition = null;
			Expression singletonCondition = null;
			SortedSet<HierarchyLevelDefinition> hierarchyLevels = null;
			LevelReference maxLevel = null;
			bool hierarchyIsInAxis = false;
			// Stays at Int32.MinValue when the hierarchy has no selected levels, so every level
			// comparison against it fails.
			var singletonCurrentMemberLevel = Int32.MinValue;

			foreach (var entry in node.Operands)
			{
				var operand = entry.Value;
				var negated = operand.Negated;
				var members = operand.Right;

				// A positive condition with no members can match nothing, so the whole conjunction
				// collapses to an empty set.
				if (!negated && !members.Any())
				{
					return new SetLiteral();
				}

				//This if clause is supposed to apply only once, before iterating the first equality condition
				if (hierarchyLevels == null)
				{
					var hierarchy = Environment.Metadata.LookUpHierarchy(operand.Left.HierarchyUniqueName);
					// Throws if the hierarchy is absent from MaxLevels; the constructor fills it
					// from both selected and referenced hierarchies.
					maxLevel = new LevelReference(MaxLevels[hierarchy.UniqueIdentifier]);

					SortedSet<HierarchyLevelDefinition> selectedLevels;
					if (SelectedHierarchiesWithLevels.TryGetValue(hierarchy, out selectedLevels))
					{
						singletonCurrentMemberLevel = selectedLevels.Max.LevelNumber;
					}

					hierarchyIsInAxis = axisHierarchyNames.Contains(hierarchy.UniqueIdentifier);
					Expression singletonCurrentMember;
					if (hierarchyIsInAxis)
					{
						singletonCurrentMember = new DotExpression(new HierarchyReference(hierarchy), new Property("CURRENTMEMBER"));
					}
					else
					{
						singletonCurrentMember = new HierarchyReference(hierarchy);
					}
					hierarchyLevels = hierarchy.Levels;

					// If the condition refers to a level that's higher than or equal to the selected level, there's no need to do a comparison
					// since we're already working at a lower level, which should be checked anyway for other conditions.
					if (hierarchyIsInAxis && operand.Left.LevelNumber <= singletonCurrentMemberLevel && maxLevel.LevelNumber <= singletonCurrentMemberLevel)
					{
						singletonCondition = new SetLiteral(new List<Expression>(capacity: 1) { singletonCurrentMember });
					}
					else
					{
						singletonCondition = new FunctionCall("DESCENDANTS", singletonCurrentMember, maxLevel, Flag.Leaves);
					}

					// On an axis, positive conditions intersect with the current member's set; off
					// an axis the first positive set is used alone.
					if (hierarchyIsInAxis && !negated)
					{
						groundCondition = singletonCondition;
					}
				}

				// Runs for every operand, including the first, so an operand above the selected
				// level on an axis hierarchy resets the result to the bare current member and
				// drops earlier intersections.
				if (hierarchyIsInAxis && operand.Left.LevelNumber <= singletonCurrentMemberLevel && maxLevel.LevelNumber <= singletonCurrentMemberLevel)
				{
					groundCondition = singletonCondition;
				}
				else if (hierarchyLevels.Count > 1)
				{
					// When the condition is already at the max level its members are compared as
					// is; otherwise each member is expanded to its leaves at that level so both
					// sides of INTERSECT or EXCEPT share one level.
					var explodingToMaxLevel = operand.Left.LevelNumber == maxLevel.LevelNumber;
					var operands = explodingToMaxLevel
									   ? members.Cast<Expression>().ToList()
									   : new List<Expression>(members.Select(m => new FunctionCall("DESCENDANTS", m, maxLevel, Flag.Leaves)));

					// A single expanded member stays a bare DESCENDANTS call instead of being
					// wrapped in a one-element set literal.
					var staticSetExpression = explodingToMaxLevel || operands.Count != 1 ? (Expression)new SetLiteral(operands) : operands[0];
					if (negated)
					{
						// A negated first operand has no positive set yet, so the exclusion starts
						// from the singleton set (current member or its leaf descendants) of this
						// hierarchy.
						groundCondition = new FunctionCall("EXCEPT", new List<Expression>
						{
							groundCondition ?? singletonCondition,
							staticSetExpression
						});
					}
					else
					{
						groundCondition = groundCondition == null ? staticSetExpression : new FunctionCall("INTERSECT", groundCondition, staticSetExpression);
					}
				}
				else
				{
					var staticSetExpression = new SetLiteral(members.Cast<Expression>().ToList());
					if (negated)
					{
						groundCondition = new FunctionCall("EXCEPT", new List<Expression>
						{
							groundCondition ?? singletonCondition,
							staticSetExpression
						});
					}
					else
					{
						groundCondition = groundCondition == null ? staticSetExpression : new FunctionCall("INTERSECT", groundCondition, staticSetExpression);
					}
				}

			}

			return groundCondition;
		}
	}
}
