/*
 * Holds an immutable search score for one hierarchy node: its own value, a minimum score for its
 * children, and a map of the children whose scores differ. Each entry in that map is itself a
 * score object, so scores nest down the tree.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Search.Parser;
using Elteno.Dxp.Internal.Search.SyntaxTree;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Filters
{
	[DoNotUseOutsideAssembly]
	internal class HierarchyFilterSearchScore {
		private readonly int value;
		private readonly int minimumChildSearchScore;
		private readonly ImmutableDictionary<DistinctDataValue,HierarchyFilterSearchScore> childrenWithDifferentSearchScores;

		public HierarchyFilterSearchScore(int value, Dictionary<DistinctDataValue,HierarchyFilterSearchScore> childrenWithDifferentSearchScores, int minimumChildSearchScore) {
			this.value = value;
			// A null dictionary stays null rather than becoming empty, so callers must null-check
			// ChildrenWithDifferentSearchScores. Otherwise the entries are wrapped in an
			// ImmutableDictionary.
			this.childrenWithDifferentSearchScores = childrenWithDifferentSearchScores == null ? null : new ImmutableDictionary<DistinctDataValue, HierarchyFilterSearchScore>(childrenWithDifferentSearchScores);
			this.minimumChildSearchScore = minimumChildSearchScore;
		}

		public int Value => value;
		public int MinimumChildSearchScore => minimumChildSearchScore;
		public ImmutableDictionary<DistinctDataValue, HierarchyFilterSearchScore> ChildrenWithDifferentSearchScores 
			=> childrenWithDifferentSearchScores;
	}
}
