using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Modeling.Olap
{
	/// <summary>
	/// Internal common code used for traversing and finding nodes in trees.
	/// </summary>
	internal static class HierarchyNodeTraverser
	{
		/// <summary>
		/// Enumerates the sub-tree starting at the passed node in depth-first order.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node">The node to start from. It is included in the enumeration. Can be <c>null</c>.</param>
		/// <returns></returns>
		public static IEnumerable<IHierarchyTreeNode<T>> Enumerate<T>(this IHierarchyTreeNode<T> node) where T : class, IHierarchyTreeNode<T>
		{
			if (node == null)
			{
				yield break;
			}

			Stack<IHierarchyTreeNode<T>> nodesInProgress = new Stack<IHierarchyTreeNode<T>>(new[] { node });

			do
			{
				// Each node is yielded before its children are pushed, so a caller that stops
				// early never causes the children of the last yielded node to be read.
				IHierarchyTreeNode<T> currentNode = nodesInProgress.Pop();
				yield return currentNode;

				// Children are pushed in reverse so that the first child is popped first, giving
				// pre-order with siblings in their natural order.
				foreach (T child in currentNode.ChildrenEnumerable.Reverse())
				{
					nodesInProgress.Push(child);
				}
			} while (nodesInProgress.Any());
		}

		/// <summary>
		/// Finds the first node in the sub-tree starting at the passed node in depth-first order the satisfies the predicate.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="predicate"></param>
		/// <returns></returns>
		public static IHierarchyTreeNode<T> FindDepthFirst<T>(IHierarchyTreeNode<T> node, Predicate<IHierarchyTreeNode<T>> predicate) where T : class, IHierarchyTreeNode<T>
		{
			IHierarchyTreeNode<T> result = Enumerate(node).FirstOrDefault(n => predicate(n.Content));
			return result;
		}

		/// <summary>
		/// Traverses through all parents, excluding the passed node itself, and calls action for each parent.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="action"></param>
		public static void TraverseParents<T>(this IHierarchyTreeNode<T> node, Action<T> action) where T : class, IHierarchyTreeNode<T>
		{
			foreach (var parent in EnumerateAncestors(node))
			{
				action(parent.Content);
			}
		}

		/// <summary>
		/// Indicates whether any of the parent nodes fulfils the predicate.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="predicate"></param>
		/// <returns></returns>
		public static bool AnyParent<T>(IHierarchyTreeNode<T> node, Predicate<T> predicate) where T : class, IHierarchyTreeNode<T>
		{
			return EnumerateAncestors(node).Any(n => predicate(n.Content));
		}

		/// <summary>
		/// Enumerates the ancestors of a node.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <returns></returns>
		public static IEnumerable<IHierarchyTreeNode<T>> EnumerateAncestors<T>(IHierarchyTreeNode<T> node)
			where T : class, IHierarchyTreeNode<T>
		{
			return EnumerateAncestors(node, null);
		}

		/// <summary>
		/// Enumerates the ancestors of a node and calculates an index path from <paramref name="node"/> to the root node.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="indexPath"></param>
		/// <returns></returns>
		public static IList<IHierarchyTreeNode<T>> EnumerateAncestors<T>(IHierarchyTreeNode<T> node, out IList<int> indexPath) where T : class, IHierarchyTreeNode<T>
		{
			List<int> fetchedIndexPath = new List<int>();
			IEnumerable<IHierarchyTreeNode<T>> unpairedAncestors = EnumerateAncestors(node, fetchedIndexPath);
			indexPath = fetchedIndexPath;
			// ToList forces the lazy walk to finish, which is what fills fetchedIndexPath and
			// reverses it; returning the lazy sequence would hand back an empty or unreversed
			// path.
			return unpairedAncestors.ToList();
		}

		/// <summary>
		/// Gets the content of the first parent that fulfills the <paramref name="predicate"/>.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="predicate"></param>
		/// <returns>The content of the node, or <c>null</c> if no node matches.</returns>
		public static T FindFirstParent<T>(IHierarchyTreeNode<T> node, Predicate<T> predicate)
			where T : class, IHierarchyTreeNode<T>
		{
			return EnumerateAncestors(node).Select(n => n.Content).FirstOrDefault(n => predicate(n));
		}

		/// <summary>
		/// Traverses through all nodes, depth-first, including the passed node itself.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="action"></param>
		public static void Traverse<T>(this IHierarchyTreeNode<T> node, Action<T> action)
			where T : class, IHierarchyTreeNode<T>
		{
			foreach (var n in Enumerate(node))
			{
				action(n.Content);
			}
		}

		/// <summary>
		/// Traverses through all nodes, depth-first, including the passed node itself.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="action"></param>
		/// <param name="followChildren">Do not include the children of a node if this predicate returns <c>false</c>.</param>
		public static void Traverse<T>(this IHierarchyTreeNode<T> node, Action<T> action, Predicate<T> followChildren) where T : class, IHierarchyTreeNode<T>
		{
			Robustness.ValidateArgumentNotNull("action", action);
			Traverse(node, null, action, followChildren);
		}

		/// <summary>
		/// Traverses through all nodes, depth-first, including the passed node itself.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="action"></param>
		/// <param name="followChildren">Do not include the children of a node if this predicate returns <c>false</c>.</param>
		public static void Traverse<T>(this IHierarchyTreeNode<T> node, Action<IHierarchyTreeNode<T>, int[]> action, Predicate<T> followChildren)
			where T : class, IHierarchyTreeNode<T>
		{
			Robustness.ValidateArgumentNotNull("action", action);
			Traverse(node, action, null, followChildren);
		}

		/// <summary>
		/// Clones a branch of a tree.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="createBranchFrom"></param>
		/// <param name="branchRoot"></param>
		/// <param name="converter"></param>
		/// <returns>A clone of the node.</returns>
		public static T CloneBranch<T>(MutableNode<T> createBranchFrom, out T branchRoot, Func<T, T> converter)
			where T : MutableNode<T>
		{
			return CloneBranch(createBranchFrom, out branchRoot, converter, _ => true);
		}

		/// <summary>
		/// Clones a branch of a tree, and converts it to another class type. <typeparamref name="T"/> must implement <see cref="IHierarchyTreeNode{T}"/> and <typeparamref name="TV"/> must extend <see cref="MutableNode{TV}"/>.
		/// </summary>
		/// <typeparam name="T"><typeparamref name="T"/> must implement <see cref="IHierarchyTreeNode{T}"/>.</typeparam>
		/// <typeparam name="TV"><typeparamref name="TV"/> must extend <see cref="MutableNode{TV}"/>.</typeparam>
		/// <param name="createBranchFrom"></param>
		/// <param name="cloner"></param>
		/// <returns></returns>
		public static TV ConvertBranch<T, TV>(this IHierarchyTreeNode<T> createBranchFrom, Func<T, TV> cloner)
			where T : class, IHierarchyTreeNode<T>
			where TV : MutableNode<TV>
		{
			TV branchRoot;
			return CloneBranch(createBranchFrom, out branchRoot, cloner, _ => true);
		}

		/// <summary>
		/// Clones a branch of a tree, and converts it to another class type. <typeparamref name="T"/> must implement <see cref="IHierarchyTreeNode{T}"/> and <typeparamref name="TV"/> must extend <see cref="MutableNode{TV}"/>.
		/// </summary>
		/// <typeparam name="T"><typeparamref name="T"/> must implement <see cref="IHierarchyTreeNode{T}"/>.</typeparam>
		/// <typeparam name="TV"><typeparamref name="TV"/> must extend <see cref="MutableNode{TV}"/>.</typeparam>
		/// <param name="createBranchFrom"></param>
		/// <param name="cloner"></param>
		/// <param name="branchRoot"></param>
		/// <returns></returns>
		public static TV ConvertBranch<T, TV>(this IHierarchyTreeNode<T> createBranchFrom, Func<T, TV> cloner, out TV branchRoot)
			where T : class, IHierarchyTreeNode<T>
			where TV : MutableNode<TV>
		{
			return CloneBranch(createBranchFrom, out branchRoot, cloner, _ => true);
		}

		/// <summary>
		/// Gets a copy of the branch including all its parents.
		/// </summary>
		/// <param name="createBranchFrom"></param>
		/// <param name="branchRoot"></param>
		/// <returns>A copy of the node, with all parents and content are copies, but the content of the children are not.</returns>
		public static MutableHierarchyNode CloneBranch(MutableNode<MutableHierarchyNode> createBranchFrom, out MutableHierarchyNode branchRoot)
		{
			return CloneBranch(createBranchFrom, out branchRoot, n => n.CreateShallowCopy(), _ => true);
		}

		/// <summary>
		/// Gets a copy of the branch including all its parents, with a predicate for decided which nodes are to be included.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="createBranchFrom"></param>
		/// <param name="predicate"></param>
		/// <param name="cloner"></param>
		/// <returns>A copy of the node, with all parents and children meeting the predicate.</returns>
		public static T CloneBranch<T>(MutableNode<T> createBranchFrom, Predicate<T> predicate, Func<T, T> cloner) where T : MutableNode<T>
		{
			T branchRoot;
			return CloneBranch(createBranchFrom, out branchRoot, cloner, predicate);
		}

		/// <summary>
		/// Gets a copy of the branch including all its parents, with a predicate for decided which nodes are to be included.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TV"></typeparam>
		/// <param name="createBranchFrom"></param>
		/// <param name="branchRoot">The root that creation started from.</param>
		/// <param name="creator"></param>
		/// <param name="predicate"></param>
		/// <returns>The created branch, just as Clone would have.</returns>
		public static TV CloneBranch<T, TV>(IHierarchyTreeNode<T> createBranchFrom, out TV branchRoot, Func<T, TV> creator, Predicate<T> predicate)
			where T : class, IHierarchyTreeNode<T>
			where TV : MutableNode<TV>
		{
			// Children are copied breadth-first from the start node downward, applying the
			// predicate to each child; a child that fails is dropped together with its whole
			// subtree, since it is never queued.
			IHierarchyTreeNode<T> branchRootContent = createBranchFrom;

			// The start node is always converted, whatever the predicate says about it.
			TV resultRoot = creator(branchRootContent.Content);

			Queue<KeyValuePair<IHierarchyTreeNode<T>, MutableNode<TV>>> nodes = new Queue<KeyValuePair<IHierarchyTreeNode<T>, MutableNode<TV>>>();
			nodes.Enqueue(new KeyValuePair<IHierarchyTreeNode<T>, MutableNode<TV>>(branchRootContent, resultRoot));

			while (nodes.Count > 0)
			{
				var parentPair = nodes.Dequeue();
				foreach (var child in parentPair.Key.ChildrenEnumerable)
				{
					if (predicate(child.Content))
					{
						var clonedChild = creator(child.Content);
						parentPair.Value.Children.Add(clonedChild);
						nodes.Enqueue(new KeyValuePair<IHierarchyTreeNode<T>, MutableNode<TV>>(child.Content, clonedChild.Content));
					}
				}
			}

			// Ancestors are then copied upward one by one, each new copy taking the previous one
			// as its only child, so the result holds a single path to the top above the copied
			// subtree.
			TV finalBranchRootContent = resultRoot;

			//Filter according to predicate.
			IHierarchyTreeNode<T> currentNode = branchRootContent;
			while (currentNode.Parent != null)
			{
				// An ancestor that fails the predicate is skipped rather than cutting the chain,
				// so the next passing ancestor adopts the branch directly.
				if (predicate(currentNode.Parent.Content))
				{
					var copy = creator(currentNode.Parent.Content);
					copy.Children.Add(finalBranchRootContent);
					finalBranchRootContent = copy;
				}
				currentNode = currentNode.Parent.Content;
			}

			// branchRoot is the topmost copy, while the return value is the copy of the start node
			// inside that chain; both are the same when the start node has no parent.
			branchRoot = finalBranchRootContent;
			return resultRoot;
		}

		/// <summary>
		/// Performs a wildcard search in the specified hierarchy and finds all match nodes
		/// in the hierarchy (recursively) whose name contains given string. Also adds all siblings of each search result
		/// and all ancestors to their children.
		/// </summary>
		/// <returns>a unique set of all nodes in the matching branches.</returns>
		public static HashSet<string> FindAll(string searchPattern, HierarchyNode searchIn, out MutableHierarchyNode node)
		{
			// This overload includes the siblings of a match when the match's parent reports
			// IsHierarchy.
			return FindAll(searchPattern, searchIn, n => n.ShallowCopy, n => n.Text, n => n.Parent.IsHierarchy, out node);
		}

		/// <summary>
		/// Performs a wildcard search in the specified hierarchy and finds all match nodes
		/// in the hierarchy (recursively) whose name contains given string. Also adds all siblings of each search result
		/// and all ancestors to their children.
		/// </summary>
		/// <typeparam name="T">The type of the node contained in the hierarchy.</typeparam>
		/// <typeparam name="TV">The blueprint of how the branch will be copied.</typeparam>
		/// <param name="searchPattern">The string to search for.</param>
		/// <param name="searchIn">Search in nodes below this node.</param>
		/// <param name="cloner">A template for how to clone the branch the search is performed in.</param>
		/// <param name="node">How the branch that is searched in looks like after the search.</param>
		/// <returns>a unique set of all nodes in the matching branches.</returns>
		public static HashSet<string> FindAll<T, TV>(string searchPattern, IHierarchyTreeNode<T> searchIn, Func<T, TV> cloner, out TV node)
			where T : class, IHierarchyTreeNode<T> where TV : MutableNode<TV>
		{
			return FindAll(searchPattern, searchIn, cloner, n => n.Text, _ => false, out node);
		}

		/// <summary>
		/// Gets the index path for a node
		/// </summary>
		public static int[] GetPathArray<T>(this IHierarchyTreeNode<T> node) where T : class, IHierarchyTreeNode<T>
		{
			IList<int> indexPath;
			EnumerateAncestors(node, out indexPath);
			return indexPath.ToArray();
		}

		private static IEnumerable<IHierarchyTreeNode<T>> EnumerateAncestors<T>(IHierarchyTreeNode<T> node, List<int> indexPath)
			where T : class, IHierarchyTreeNode<T>
		{
			if (node == null)
			{
				yield break;
			}

			IHierarchyTreeNode<T> currentNode = node;

			while (currentNode.Parent != null)
			{
				// The parent is yielded before its index is recorded, so the index path is
				// complete only once the enumeration has been run to the end, which is why the
				// public overload materializes the list first.
				yield return currentNode.Parent;
				if (indexPath != null)
				{
					// The index is taken of the child within its parent's children, so each entry
					// says which child was followed at that level; entries are added from the node
					// upward, e.g. a node that is child 2 of a node that is child 0 of the root
					// yields [2, 0] before reversal.
					indexPath.Add(currentNode.Parent.ChildrenEnumerable.IndexOf(currentNode.Content));
				}
				currentNode = currentNode.Parent;
			}

			//The default and most common case is the root node at 0, hence this check.
			if (indexPath != null && indexPath.Count > 1)
			{
				// Reversal turns the upward walk into a root-to-node path, e.g. [2, 0] becomes [0,
				// 2]; a path of zero or one entry reads the same either way, so it is left as is.
				indexPath.Reverse();
			}
		}

		private static void Traverse<T>(IHierarchyTreeNode<T> node, Action<IHierarchyTreeNode<T>, int[]> pathAction, Action<T> noPathAction, Predicate<T> followChildren)
			where T : class, IHierarchyTreeNode<T>
		{
			Robustness.ValidateArgumentNotNull("followChildren", followChildren);
			if (node == null)
			{
				return;
			}
			// The root starts with the one-element path [0], so every path includes the root's own
			// position and a child of the root at index 3 gets [0, 3].
			Stack<Tuple<IHierarchyTreeNode<T>, int[]>> nodesWithPath = new Stack<Tuple<IHierarchyTreeNode<T>, int[]>>(new[] { new Tuple<IHierarchyTreeNode<T>, int[]>(node, new int[1]) });

			do
			{
				var nodeWithPath = nodesWithPath.Pop();
				var current = nodeWithPath.Item1;
				var path = nodeWithPath.Item2;
				if (pathAction != null)
				{
					pathAction(current.Content, path);
				}
				else if (noPathAction != null)
				{
					noPathAction(current.Content);
				}

				// Children of a node are skipped when followChildren returns false, but the node
				// itself has already been passed to the action.
				if (followChildren(current.Content))
				{
					// Indexes are paired with children before reversing, so each path keeps the
					// child's real position while the stack still pops the first child first.
					foreach (var child in current.ChildrenEnumerable.Select((child, index) => new { child, index }).Reverse())
					{
						if (pathAction != null)
						{
							// Each child gets its own fresh array because a path may be kept by
							// the action; sharing one array would let later siblings overwrite
							// earlier paths.
							var childPath = new int[path.Length + 1];
							Array.Copy(path, childPath, path.Length);
							childPath[childPath.Length - 1] = child.index;
							nodesWithPath.Push(new Tuple<IHierarchyTreeNode<T>, int[]>(child.child, childPath));
						}
						else
						{
							// Without a path action no paths are built, so children carry null
							// instead of an array.
							nodesWithPath.Push(new Tuple<IHierarchyTreeNode<T>, int[]>(child.child, null));
						}
					}
				}
			} while (nodesWithPath.Any());
		}

		private static HashSet<string> FindAll<T, TV>(string searchPattern, IHierarchyTreeNode<T> searchIn, Func<T, TV> cloner,
			Func<TV, string> getTextFromNode, Predicate<TV> shouldIncludeSiblings, out TV node)
			where T : class, IHierarchyTreeNode<T> where TV : MutableNode<TV>
		{
			Func<TV, bool> match = n =>
			{
				string text = getTextFromNode(n);
				// A null text never matches; matching is a case-insensitive substring test in the
				// current culture, so an empty pattern matches every node with text.
				return text != null && text.IndexOf(searchPattern, StringComparison.CurrentCultureIgnoreCase) != -1;
			};

			// The search runs on a converted copy, so marking never touches the source tree.
			node = ConvertBranch(searchIn, cloner);

			// Every node is unmarked first, since the cloner may carry over a marked state from
			// the source.
			Traverse(node, n => n.IsMarked = false);

			return MarkAllFoundNodes(Enumerate(node).Select(n => n.Content).Where(match), getTextFromNode, shouldIncludeSiblings);
		}

		private static HashSet<string> MarkAllFoundNodes<T>(IEnumerable<T> foundElements, Func<T, string> getTextFromNode, Predicate<T> shouldIncludeSiblings)
			where T : MutableNode<T>
		{
			var foundNodes = new HashSet<string>();
			foreach (var node in foundElements)
			{
				node.IsMarked = true;
				foundNodes.Add(getTextFromNode(node));
				// Ancestor texts are added so that every match keeps the path to the top visible;
				// the set holds texts, so nodes sharing a text count once.
				TraverseParents(node, n => foundNodes.Add(getTextFromNode(n)));
				// Siblings are added only for nodes that have a parent and for which the predicate
				// holds; the public generic overload passes a predicate that is always false.
				if (node.Parent != null && shouldIncludeSiblings(node))
				{
					foreach (var n in node.Parent.ChildrenEnumerable)
					{
						foundNodes.Add(n.Content.Text);
					}
				}
			}

			return foundNodes;
		}
	}
}
