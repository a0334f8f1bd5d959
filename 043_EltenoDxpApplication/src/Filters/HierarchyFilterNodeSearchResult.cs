/*
 * Holds one node's search outcome in a sparse result tree: its own score, the lowest score among
 * its children, and only those children that differ from it in match state or in score.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Filters
{
    internal class HierarchyFilterNodeSearchResult
    {
        /// <summary>
        /// A score above zero means the node matched, which is the test Value exposes.
        /// </summary>
        private readonly int searchScore;
        private readonly int minimumChildSearchScore;
        /// <summary>
        /// Holds the children whose match state differs from this node's or that have such
        /// descendants; the searcher passes null for leaves.
        /// </summary>
        private readonly ImmutableDictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> childrenWithDifferentSearchResult;
        /// <summary>
        /// Holds the children that keep this node's match state but differ in score or have
        /// descendants that do.
        /// </summary>
        private readonly ImmutableDictionary<DistinctDataValue, HierarchyFilterSearchScore> childrenWithDifferentSearchScores;

        public HierarchyFilterNodeSearchResult(int searchScore, Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> childrenWithDifferentSearchResult, Dictionary<DistinctDataValue, HierarchyFilterSearchScore> childrenWithDifferentSearchScores, int minimumChildSearchScore)
        {
            this.searchScore = searchScore;
            // A null argument stays null rather than becoming an empty dictionary.
            this.childrenWithDifferentSearchResult = childrenWithDifferentSearchResult == null ? null : new ImmutableDictionary<DistinctDataValue, HierarchyFilterNodeSearchResult>(childrenWithDifferentSearchResult);
            this.childrenWithDifferentSearchScores = childrenWithDifferentSearchScores == null ? null : new ImmutableDictionary<DistinctDataValue, HierarchyFilterSearchScore>(childrenWithDifferentSearchScores);
            this.minimumChildSearchScore = minimumChildSearchScore;
        }

        public bool Value
        {
            get { return searchScore > 0; }
        }

        public int SearchScore
        {
            get { return searchScore; }
        }

        public ImmutableDictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> ChildrenWithDifferentSearchResult
        {
            get { return childrenWithDifferentSearchResult; }
        }

        public ImmutableDictionary<DistinctDataValue, HierarchyFilterSearchScore> ChildrenWithDifferentSearchScores
        {
            get { return childrenWithDifferentSearchScores; }
        }

        /// <summary>
        /// The lowest score among the direct children only; the searcher sets Int32.MaxValue for
        /// leaves and for levels with no children.
        /// </summary>
        public int MinimumChildSearchScore
        {
            get
            {
                return minimumChildSearchScore;
            }
        }
    }
}
