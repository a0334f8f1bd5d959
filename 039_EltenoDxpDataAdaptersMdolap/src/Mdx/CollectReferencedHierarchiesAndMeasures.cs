/*
 * Records the unique names of measures and hierarchies that an expression refers to, by walking it
 * with a QueryWalker. AddTo wraps the caller's two sets in a walker and sends it into the
 * expression. Measure references fill one set; hierarchy and level references fill the other.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	internal sealed class CollectReferencedHierarchiesAndMeasures : QueryWalker
	{
		private readonly SortedSet<string> referencedMeasureNames;
		private readonly SortedSet<string> referencedHierarchyNames;

		private CollectReferencedHierarchiesAndMeasures(SortedSet<string> referencedMeasureNames, SortedSet<string> referencedHierarchyNames)
		{
			this.referencedMeasureNames = referencedMeasureNames;
			this.referencedHierarchyNames = referencedHierarchyNames;
		}

		/// <summary>
		/// The caller's sets are filled in place, so repeated calls add to them and each name is
		/// kept once.
		/// </summary>
		public static void AddTo(SortedSet<string> referencedMeasureNames, SortedSet<string> referencedHierarchyNames, Expression expression)
		{
			var collectReferencedHierarchiesAndMeasures = new CollectReferencedHierarchiesAndMeasures(referencedMeasureNames, referencedHierarchyNames);
			expression.Accept(collectReferencedHierarchiesAndMeasures);
		}

		public override void Visit(MeasureReference node)
		{
			this.referencedMeasureNames.Add(node.UniqueName);
		}

		public override void Visit(HierarchyReference node)
		{
			this.referencedHierarchyNames.Add(node.UniqueName);
		}

		/// <summary>
		/// A level counts as a use of its hierarchy, so the hierarchy's unique name is stored, not
		/// the level's.
		/// </summary>
		public override void Visit(LevelReference node)
		{
			this.referencedHierarchyNames.Add(node.HierarchyUniqueName);
		}

		public override void Visit(ConvertExpression node)
		{
			node.Operand.Accept(this);
		}
	}
}
