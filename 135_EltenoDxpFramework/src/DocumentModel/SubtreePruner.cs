/*
 * Keeps only the listed nodes, compared by reference: any other Node is pruned, and non-Node
 * objects never are.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal sealed class SubtreePruner : PrunerBase
	{
		private readonly Set<Node> subTreeNodes;

		public SubtreePruner(IEnumerable<Node> nodeSet)
		{
			subTreeNodes = new Set<Node>(ReferenceEqualityComparer<Node>.Default);
			subTreeNodes.AddRange(nodeSet);
		}

		public override bool ShallPrune(object obj)
		{
			return obj is Node node && !subTreeNodes.Contains(node);
		}
	}
}
