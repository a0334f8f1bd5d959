/*
 * Tree-walking helpers for document nodes: finding the topmost node, the nearest owner of a given
 * type, and the matching nodes below a node.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.DocumentModel {
	internal static class NodeExtensions {
		public static Node GetRoot(this Node node) {
			Node result = node;
			// Stops at the first owner that is not a Node, so the result is the highest Node
			// reached even if non-Node owners lie above it.
			while (result.NodeInternals.Owner is Node owner) {
				result = owner;
			}
			return result;
		}

		public static T GetAncestorOrSelf<T>(this Node node) where T : class {
			// Starts at the node itself and follows Owner links, returning null when none matches.
			for (IDocumentNodeOwner isNode = node; isNode != null; isNode = isNode.Owner) {
				if (isNode is T node2) {
					return node2;
				}
			}
			return default;
		}

		/// <summary>
		/// Predicate defaults to always returning true.
		/// </summary>
		/// <returns>immutable list of nodes in the subtree that satisfy the predicate</returns>
		public static IEnumerable<T> FindNodesInSubtree<T>(this Node node, Predicate<T> predicate = null) where T:class {
			if(predicate == null) {
				predicate = (c => true);
			}
			List<T> result = new List<T>();
			node.ForEachNonFrozenNodeInSubTree(child => {
				if(child is T castChild) {
					if(predicate(castChild)) {
						result.Add(castChild);
					}
				}
			});
			return result;
		}

	}
}
