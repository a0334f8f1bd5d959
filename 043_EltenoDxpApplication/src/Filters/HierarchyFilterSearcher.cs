/*
 * Runs a text search over every node of a hierarchy and returns a sparse tree of per-node scores.
 * Search parses the expression, turns it into one integer score expression per level, and builds a
 * cursor that yields each node's key and score; the root's score comes from evaluating the
 * expression on an empty path. SearchRecursively then walks the cursor depth first, comparing each
 * node with its parent so that only differences are stored, and it sums how many nodes went into
 * the result dictionaries. The score and key cursors are created from the builder before Build is
 * called.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Search.SyntaxTree;

namespace Elteno.Dxp.Application.Filters
{
    [DoNotUseOutsideAssembly]
    static class HierarchyFilterSearcher
    {
        public static HierarchyFilterSearchResult Search(CxxDataHierarchyImpl hierarchyImpl, string searchExpression, bool searchAllLevels, int searchLevel, bool includeNullValuesInFilter)
        {
            SearchExpression expr = null;
            if (!string.IsNullOrEmpty(searchExpression))
            {
                var fixedExpr = ExpressionParser.FixSearchExpression(searchExpression);
                try
                {
                    expr = ExpressionParser.ParseColumnSearchExpression(fixedExpr, false);
                }
                catch (ExpressionException)
                {
                    // An unparsable expression yields no search result.
                }
            }

            // An empty, unparsable or invalid expression, like an invalid hierarchy below, gives a
            // null result instead of an exception.
            if (expr == null || !expr.IsValid)
            {
                return null;
            }

            if (!hierarchyImpl.IsValid)
            {
                return null;
            }

            var levelExpressions = new List<string>();
            var keyLevelExpressions = new List<QualifiedName>();
            var columnLevelExpressions = new List<QualifiedName>();
            var levelDataOrigins = new List<ColumnOrigin>();

            // The four lists are index-aligned, with one entry per level, because the visitor and
            // the cursor builder receive them side by side.
            for (int level = 0; level < hierarchyImpl.LevelCount; level++)
            {
                levelExpressions.Add(hierarchyImpl.GetLevelDisplayName(level));
                keyLevelExpressions.Add(hierarchyImpl.GetLevelKeyColumnName(level));
                columnLevelExpressions.Add(hierarchyImpl.GetLevelColumnName(level));
                levelDataOrigins.Add(hierarchyImpl.GetLevelOrigin(level));
            }
            var visitor = new GenerateHierarchySearchExpressionVisitor(
                includeNullValuesInFilter,
                levelExpressions,
                keyLevelExpressions,
                columnLevelExpressions,
                false,
                searchAllLevels,
                searchLevel
            );
            var filterLevelExpressions = new List<string>();
            // The visitor yields one expression per level; wrapping each in Integer(...) lets the
            // score cursor read it as an int, and a result above zero counts as a match.
            foreach (var levelExpr in expr.SyntaxTree.Accept(visitor))
            {
                filterLevelExpressions.Add("Integer(" + levelExpr + ")");
            }

            var builder = hierarchyImpl.CreateHierarchyCursorBuilder();
            var searchScoreCursor = builder.Create<int>(filterLevelExpressions, levelDataOrigins);
            var keyCursor = builder.CreateKeys();
            using (var cursor = builder.Build())
            {
                // The empty path stands for the root above the first level. Its score comes from
                // the expression alone and is the baseline the first level is compared with.
                var emptyPathSearchVisitor = new HierarchySearchEmptyPathSearchScoreVisitor(false);
                var emptyPathSearchScore = expr.SyntaxTree.Accept(emptyPathSearchVisitor);
                var parentMatched = emptyPathSearchScore > 0;
                Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> result;
                Dictionary<DistinctDataValue, HierarchyFilterSearchScore> searchScores;
                var minSearchScore = SearchRecursively(cursor, keyCursor, searchScoreCursor, parentMatched, emptyPathSearchScore, out result, out searchScores, out var searchResultSize);
                return new HierarchyFilterSearchResult(new HierarchyFilterNodeSearchResult(emptyPathSearchScore, result, searchScores, minSearchScore), searchResultSize);
            }
        }

        /// <summary>
        /// Reads every sibling at the cursor's current level and recurses into non-leaf nodes
        /// between MoveDown and MoveUp. A node goes into searchResult when its match state differs
        /// from parentMatched or any child's did. Otherwise it goes into searchScores when its
        /// score differs from parentSearchScore or any child's did, and otherwise it is left out.
        /// Returns the lowest score among these siblings only, or Int32.MaxValue when there are
        /// none.
        /// </summary>
        private static int SearchRecursively(CxxHierarchyCursor cxxHierarchyCursor, CxxHierarchyNodeCursorBase keyCursor, CxxHierarchyNodeCursor<int> searchScoreCursor, bool parentMatched, int parentSearchScore, out Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> searchResult, out Dictionary<DistinctDataValue, HierarchyFilterSearchScore> searchScores, out int searchResultSize)
        {
            searchResult = new Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult>();
            searchScores = new Dictionary<DistinctDataValue, HierarchyFilterSearchScore>();
            var minSearchScore = Int32.MaxValue;
            searchResultSize = 0;
            while (cxxHierarchyCursor.MoveNext())
            {
                // An invalid key value becomes the null key; Dictionary.Add throws
                // ArgumentException if two siblings yield the same key.
                var key = new DistinctDataValue(keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null);
                var isLeaf = cxxHierarchyCursor.IsLeaf();
                var currentSearchScore = searchScoreCursor.CurrentValue;
                var currentState = currentSearchScore > 0;
                
                if (currentSearchScore < minSearchScore)
                {
                    minSearchScore = currentSearchScore;
                }

                // Example with a parent score of 3, which is matched: a leaf scoring 0 is
                // unmatched and goes into searchResult; a leaf scoring 5 keeps the match but
                // differs in score and goes into searchScores; a leaf scoring 3 is omitted.
                if (isLeaf)
                {
                    if (currentState != parentMatched)
                    {
                        searchResult.Add(key, new HierarchyFilterNodeSearchResult(currentSearchScore, null, null, Int32.MaxValue));
                        searchResultSize += 1;
                    }
                    else if (currentSearchScore != parentSearchScore)
                    {
                        searchScores.Add(key, new HierarchyFilterSearchScore(currentSearchScore, null, Int32.MaxValue));    
                    }
                }
                else
                {
                    cxxHierarchyCursor.MoveDown();
                    Dictionary<DistinctDataValue, HierarchyFilterSearchScore> childrenSearchScores;
                    Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> childResult;
                    int childSizeInResult;
                    // The child level is compared against this node's state and score, not against
                    // the parent's.
                    var childMinSearchScore = SearchRecursively(cxxHierarchyCursor, keyCursor, searchScoreCursor, currentState, currentSearchScore, out childResult, out childrenSearchScores, out childSizeInResult);
                    cxxHierarchyCursor.MoveUp();
                    if (currentState != parentMatched || childResult.Count > 0)
                    {
                        searchResult.Add(key, new HierarchyFilterNodeSearchResult(currentSearchScore, childResult, childrenSearchScores, childMinSearchScore));
                        // Adds the child's own count plus one for this node.
                        searchResultSize += childSizeInResult;
                        searchResultSize += 1;
                    }
                    else if (currentSearchScore != parentSearchScore || childrenSearchScores.Count > 0)
                    {
                        searchScores.Add(key, new HierarchyFilterSearchScore(currentSearchScore, childrenSearchScores, childMinSearchScore));
                    }
                }
            }

            return minSearchScore;
        }
    }
}
