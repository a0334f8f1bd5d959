using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	/// <summary>
	/// Finds the referenced levels per hierarchy in a subcube expression.
	/// </summary>
	internal class UsedLevelsVisitor : SubCubeExpressionVisitor
	{
		#region [ Member Variables ]

		private readonly Dictionary<string, OrderedHierarchyLevelDefinitionsCollection> referencedLevels = new Dictionary<string, OrderedHierarchyLevelDefinitionsCollection>();

		#endregion

		#region [ Constructors ]

		/// <summary>
		/// Protected so instances come through Compute, which starts from an empty map.
		/// </summary>
		protected UsedLevelsVisitor()
		{
		}

		#endregion

		#region [ Methods ]

		#region [ Static Methods ]

		/// <summary>
		/// Entry point of the visitor.
		/// </summary>
		/// <param name="expression">The subcube expression.</param>
		/// <returns>The referenced levels per hierarchy unique name.</returns>
		public static IDictionary<string, OrderedHierarchyLevelDefinitionsCollection> Compute(SubCubeExpression expression)
		{
			var visitor = new UsedLevelsVisitor();
			expression.Accept(visitor);
			return visitor.referencedLevels;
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
				OrderedHierarchyLevelDefinitionsCollection allUsedLevelsForCurrentLevelsHierarchy;
				// The per-hierarchy collection is created on first sight of that hierarchy.
				if (!referencedLevels.TryGetValue(level.HierarchyUniqueName, out allUsedLevelsForCurrentLevelsHierarchy))
				{
					allUsedLevelsForCurrentLevelsHierarchy = new OrderedHierarchyLevelDefinitionsCollection();
					referencedLevels[level.HierarchyUniqueName] = allUsedLevelsForCurrentLevelsHierarchy;
				}
				// Duplicate handling and ordering are left to the collection.
				allUsedLevelsForCurrentLevelsHierarchy.Add(level.UnderlyingLevel);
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
			// Levels under a NOT are collected like any others.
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
