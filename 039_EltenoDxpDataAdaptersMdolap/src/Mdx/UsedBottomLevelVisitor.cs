using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	/// <summary>
	/// Finds the most detailed referenced hierarchy levels in a subcube expression.
	/// </summary>
	internal class UsedBottomLevelVisitor : SubCubeExpressionVisitor
	{
		#region [ Member Variables ]

		private readonly Dictionary<string, HierarchyLevelDefinition> referencedMaxLevels = new Dictionary<string, HierarchyLevelDefinition>();

		#endregion

		#region [ Constructors ]

		/// <summary>
		/// Seeds the map with the deepest selected level per hierarchy, so filter levels only
		/// replace it when deeper. A null dictionary seeds nothing; a hierarchy with an empty level
		/// list is stored with a null level.
		/// </summary>
		private UsedBottomLevelVisitor(IDictionary<HierarchyDefinition, List<HierarchyLevelDefinition>> selectedHierarchiesWithLevels)
		{
			foreach (var selectedHierarchyWithLevels in selectedHierarchiesWithLevels ?? new Dictionary<HierarchyDefinition, List<HierarchyLevelDefinition>>())
			{
				HierarchyLevelDefinition deepestLevel = null;
				foreach (HierarchyLevelDefinition level in selectedHierarchyWithLevels.Value)
				{
					if (deepestLevel == null)
					{
						deepestLevel = level;
					}
					else
					{
						// On equal LevelNumber the first level listed is kept.
						if (level.LevelNumber > deepestLevel.LevelNumber)
						{
							deepestLevel = level;
						}
					}
				}
				referencedMaxLevels[selectedHierarchyWithLevels.Key.UniqueIdentifier] = deepestLevel;
			}
		}

		#endregion

		#region [ Methods ]

		#region [ Static Methods ]

		/// <summary>
		/// Entry point of the visitor.
		/// </summary>
		/// <param name="expression">The subcube expression.</param>
		/// <param name="selectedHierarchiesWithLevels"> The list of hierarchies with levels that the request contains. </param>
		/// <returns>The deepest referenced level per hierarchy unique name.</returns>
		public static IDictionary<string, HierarchyLevelDefinition> Compute(SubCubeExpression expression, IDictionary<HierarchyDefinition, List<HierarchyLevelDefinition>> selectedHierarchiesWithLevels)
		{
			var visitor = new UsedBottomLevelVisitor(selectedHierarchiesWithLevels);
			expression.Accept(visitor);
			return visitor.referencedMaxLevels;
		}

		#endregion

		#region [ Visitor Methods ]

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeGroundSingleHierarchyAndExpression node)
		{
			foreach (LevelReference level in node.Operands.Keys)
			{
				HierarchyLevelDefinition foundMaxLevel;
				// Replaces the stored level only when none exists or the filter level is strictly
				// deeper.
				if (!referencedMaxLevels.TryGetValue(level.HierarchyUniqueName, out foundMaxLevel) || foundMaxLevel == null || foundMaxLevel.LevelNumber < level.LevelNumber)
				{
					referencedMaxLevels[level.HierarchyUniqueName] = level.UnderlyingLevel;
				}
			}
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeSingleHierarchyAndExpression node)
		{
			AcceptOperands(node);
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node)
		{
			AcceptOperands(node);
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeMultiHierarchyAndExpression node)
		{
			AcceptOperands(node);
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeSingleHierarchyOrExpression node)
		{
			AcceptOperands(node);
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeMultiHierarchyOrExpression node)
		{
			AcceptOperands(node);
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeNotExpression node)
		{
			// Levels under a NOT still count as used.
			node.Operand.Accept(this);
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeTrueExpression node)
		{
		}

		/// <summary>
		/// Visits the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Visit(SubCubeFalseExpression node)
		{
		}

		/// <summary>
		/// Accepts the visitor on the operands.
		/// </summary>
		/// <param name="node">The node whose operands to accept the visitor on.</param>
		protected virtual void AcceptOperands(SubCubeCompositeExpression<SubCubeExpression> node)
		{
			foreach (SubCubeExpression operand in node.Operands)
			{
				operand.Accept(this);
			}
		}

		#endregion

		#endregion
	}
}
