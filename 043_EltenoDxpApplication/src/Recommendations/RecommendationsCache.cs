using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Recommendations
{
    /// <summary>
    /// Recommendation cache per document view and page.
    /// </summary>
    internal class RecommendationsCache
    {
        /// <summary>
        /// Keyed by document view id, then page id, then recommendation id.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentDictionary<Guid, ConcurrentDictionary<string, Recommendation>>>
            recommendations = new ConcurrentDictionary<int, ConcurrentDictionary<Guid, ConcurrentDictionary<string, Recommendation>>>();

        /// <summary>
        /// Adds the given recommendations to the cache.
        /// </summary>
        /// <param name="id">Unique id for request</param>
        /// <param name="owner">Page id</param>
        /// <param name="recommendation">Recommendation</param>
        internal void Add(string id, Guid owner, Recommendation recommendation)
        {
            // Entries always go under the current view, so Add must run where DocumentView.Current
            // is set.
            var viewId = DocumentView.Current.Id;
            recommendations
                .GetOrAdd(viewId, documentViewId => new ConcurrentDictionary<Guid, ConcurrentDictionary<string, Recommendation>>())
                .GetOrAdd(owner, pageId => new ConcurrentDictionary<string, Recommendation>())[id] = recommendation;
        }

        /// <summary>
        /// Clears all recommendations for the specified owner.
        /// </summary>
        /// <param name="owner">Owner id</param>
        internal void Clear(Guid owner)
        {
            var viewId = DocumentView.Current.Id;
            if (recommendations.TryGetValue(viewId, out var pageCache))
            {
                // Only the owner's entries in the current view are removed; the same owner under
                // other views is kept.
                pageCache.TryRemove(owner, out _);
            }
        }

        /// <summary>
        /// Gets the cached recommendation with the given id.
        /// </summary>
        /// <param name="id">Recommendation id</param>
        internal Recommendation Get(string id)
        {
            // Searches every view and page, returning the first match; ids are assumed unique
            // across views.
            foreach (var viewCache in recommendations.Values)
            {
                foreach (var pageCache in viewCache.Values)
                {
                    if (pageCache.TryGetValue(id, out var rec))
                    {
                        return rec;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a list of invalid recommendations in the cache.
        /// </summary>
        public string[] GetInvalidIds(Guid owner)
        {
            var ids = new List<string>();

            if (recommendations.TryGetValue(DocumentView.Current.Id, out var pageCache) && pageCache.TryGetValue(owner, out var viewCache))
            {
                foreach (var key in viewCache.Keys)
                {
                    // TryGetValue again because another thread may remove the key after it was
                    // listed.
                    if (viewCache.TryGetValue(key, out var rec) && !rec.IsValid)
                    {
                        ids.Add(key);
                    }
                }
            }

            return ids.ToArray();
        }
    }
}
