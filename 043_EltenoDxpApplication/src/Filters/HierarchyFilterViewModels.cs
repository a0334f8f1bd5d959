/*
 * Defines the immutable snapshot a hierarchy filter is displayed from: a read-only chunked list of
 * view nodes plus the ids of sub-hierarchies that are missing. Each node record carries its
 * display text, index, id, value path, node type, expansion, search-match, progress and error
 * state. A node's depth is derived from the length of its path rather than stored.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using System.Linq.Expressions;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Search.Parser;
using Elteno.Dxp.Internal.Search.SyntaxTree;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Filters {
	[Immutable]
    internal class HierarchyFilterView {
	    private readonly ChunkedList<HierarchyFilterViewNode> viewNodes; 
		private readonly ImmutableList<HierarchyNodeId> missingSubHierarchies;
        public ChunkedList<HierarchyFilterViewNode> ViewNodes => viewNodes;
		public ImmutableList<HierarchyNodeId> MissingSubHierarchies => missingSubHierarchies;

        public HierarchyFilterView() : this(new ChunkedList<HierarchyFilterViewNode>(), new List<HierarchyNodeId>()) {
            
        }

        public HierarchyFilterView(ChunkedList<HierarchyFilterViewNode> viewNodes) : this(viewNodes, new List<HierarchyNodeId>()) {

        }
        /// <summary>
        /// The list passed in is made read-only in place, so the caller can no longer modify that
        /// same instance after handing it over. The partial sub-hierarchy ids become
        /// MissingSubHierarchies.
        /// </summary>
        public HierarchyFilterView(ChunkedList<HierarchyFilterViewNode> viewNodes, List<HierarchyNodeId> partialSubHierarchies) {
	        viewNodes.MakeReadOnly();
	        this.viewNodes = viewNodes;
	        this.missingSubHierarchies = new ImmutableList<HierarchyNodeId>(partialSubHierarchies);
        }
    }

    internal class HierarchyFilterViewNode {
	    private readonly string formattedValue;
	    private readonly int nodeIndex;
	    private readonly HierarchyNodeId nodeId;
	    private readonly ImmutableList<DistinctDataValue> nodePath;
	    private readonly  bool isExpanded;
	    private readonly bool isInProgress;
	    private readonly  HierarchyFilterViewNodeType hierarchyFilterViewNodeType;
	    private readonly bool nodeMatchesSearch;
	    private readonly  ViewHandleError error;
	    
	    /// <summary>
	    /// error defaults to null, meaning the node carries no error. nodePath is stored as given
	    /// and must not be null for Level to work.
	    /// </summary>
	    public HierarchyFilterViewNode(string formattedValue, int nodeIndex, HierarchyNodeId nodeId, ImmutableList<DistinctDataValue> nodePath, HierarchyFilterViewNodeType hierarchyFilterViewNodeType, bool isExpanded, bool nodeMatchesSearch, bool isInProgress, ViewHandleError error = null) {
		    this.formattedValue = formattedValue;
		    this.nodeIndex = nodeIndex;
		    this.nodeId = nodeId;
		    this.nodePath = nodePath;
		    this.hierarchyFilterViewNodeType = hierarchyFilterViewNodeType;
		    this.isExpanded = isExpanded;
		    this.nodeMatchesSearch = nodeMatchesSearch;
		    this.isInProgress = isInProgress;
		    this.error = error;
	    }
	    public ViewHandleError Error => error;
	    public bool NodeMatchesSearch => nodeMatchesSearch;
	    public string FormattedValue => formattedValue;
	    public int NodeIndex => nodeIndex;
	    public ImmutableList<DistinctDataValue> NodePath => nodePath;

	    public HierarchyFilterViewNodeType HierarchyFilterViewNodeType => hierarchyFilterViewNodeType;
	    /// <summary>
	    /// Level is zero-based, taken from the path length. A one-value path (a top-level node)
	    /// gives 0 and a three-value path gives 2; an empty path gives -1, and a null path throws
	    /// NullReferenceException.
	    /// </summary>
	    public int Level => nodePath.Count - 1;
	    public HierarchyNodeId NodeId => nodeId;
	    public bool IsExpanded => isExpanded;
	    public bool IsInProgress => isInProgress;
    }
}
