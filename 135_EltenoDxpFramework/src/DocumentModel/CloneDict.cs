using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Bookkeeping for one clone operation: it maps originals to their clones so each shared node
	/// is cloned only once.
	/// </summary>
	internal class CloneDict
	{
		private readonly CloneTransformations transformations;

		private Dictionary<Node, Node> originalToCloneMap;
		/// <summary>
		/// For objects that are not Nodes, so references between them also resolve to a single
		/// clone.
		/// </summary>
		private Dictionary<object, object> unknownOriginalToCloneMap;
		private List<IExplicitlyClonable> clonables;

		private Set<Node> nodesBeingCloned;		// The node on which MemberwiseClone() is called in Node.Clone()
		/// <summary>
		/// Lets a clone tell references inside the copied subtree, which point at the clone, from
		/// references outside it, which keep the original.
		/// </summary>
		private Set<Node> allNodesInSubtreeBeingCloned; //All nodes in the subtree below nodesBeingCloned, including those.

		/// <summary>
		/// Starts the bookkeeping for cloning the subtree rooted in the given node; every node of
		/// that subtree counts as part of the clone.
		/// </summary>
		public CloneDict(Node root, CloneTransformations transformations)
		{
			this.transformations = transformations;
			this.originalToCloneMap = new Dictionary<Node, Node>(ReferenceEqualityComparer<Node>.Default);
			this.unknownOriginalToCloneMap = new Dictionary<object, object>(ReferenceEqualityComparer<object>.Default);
			this.clonables = new List<IExplicitlyClonable>();
			this.nodesBeingCloned = new Set<Node>(ReferenceEqualityComparer<Node>.Default);
			this.allNodesInSubtreeBeingCloned = new Set<Node>(ReferenceEqualityComparer<Node>.Default);
			root.ForEachNodeInSubTree(node => this.allNodesInSubtreeBeingCloned.Add(node));
		}

		public bool IsPartOfSubtreeBeingCloned(Node node)
		{
			return allNodesInSubtreeBeingCloned.Contains(node);
		}

		public Dictionary<Node, Node> OriginalToCloneMap
		{
			get { return originalToCloneMap; }
		}
		
		public Dictionary<object, object> UnknownOriginalToCloneMap
		{
			get { return unknownOriginalToCloneMap; }
		}

		public List<IExplicitlyClonable> Clonables
		{
			get { return clonables; }
		}

		public CloneTransformations Transformations
		{
			get { return transformations; }
		}

		public void PushNodeToClone(Node node)
		{
			// Must be paired with PopNodeToClone for the same node; a Set does not count repeated
			// pushes, so nesting the same node is not tracked.
			nodesBeingCloned.Add(node);
		}

		public void PopNodeToClone(Node node)
		{
			nodesBeingCloned.Remove(node);
		}

		public bool IsBeingCloned(Node node)
		{
			return nodesBeingCloned.Contains(node);
		}
	} 
}
