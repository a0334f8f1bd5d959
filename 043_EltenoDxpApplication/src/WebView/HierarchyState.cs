/*
 * Holds one view of a hierarchy tree: the current node, the nodes shown, the keys of expanded
 * nodes, and the expanded keys saved from before a search. Collections are wrapped in read-only or
 * immutable types and every setter is private, so any change means building a new instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Represents the immutable state of the current hierarchy tree to be displayed.
	/// </summary>
	[Immutable]
	internal sealed class HierarchyState
	{
		public HierarchyState(
			HierarchyNode currentNode,
			IList<HierarchyNode> visibleNodes,
			IEnumerable<string> expandedNodes,
			IEnumerable<string> expandedNodesBeforeSearch,
			bool isSearching)
		{
			CurrentNode = currentNode;
			// ReadOnlyCollection throws on a null list, so visibleNodes must not be null, unlike
			// the before-search argument below.
			VisibleItems = new ReadOnlyCollection<HierarchyNode>(visibleNodes);
			ExpandedNodes = new ImmutableSet<string>(expandedNodes);
			// A null argument stays null here, so readers must tell "nothing saved" apart from an
			// empty set.
			ExpandedNodesBeforeSearch = expandedNodesBeforeSearch != null ? new ImmutableSet<string>(expandedNodesBeforeSearch) : null;
			IsSearching = isSearching;
		}

		/// <summary>
		/// Empty default state: nothing visible, nothing expanded, not searching; unlike the other
		/// constructor, the before-search set is empty rather than null.
		/// </summary>
		public HierarchyState()
		{
			VisibleItems = new ReadOnlyCollection<HierarchyNode>(new List<HierarchyNode>());
			ExpandedNodes = new ImmutableSet<string>();
			ExpandedNodesBeforeSearch = new ImmutableSet<string>();
			IsSearching = false;
			CurrentNode = null;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "Immutable class")]
		public ReadOnlyCollection<HierarchyNode> VisibleItems { get; private set; }

		[SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "Immutable class")]
		public HierarchyNode CurrentNode { get; private set; }

		[SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "Immutable class")]
		public ImmutableSet<string> ExpandedNodes { get; private set; }

		[SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "Immutable class")]
		public ImmutableSet<string> ExpandedNodesBeforeSearch { get; private set; }

		[SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "Immutable class")]
		public bool IsSearching { get; private set; }
	}
}
