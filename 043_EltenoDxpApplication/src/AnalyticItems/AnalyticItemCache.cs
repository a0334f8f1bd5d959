using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using System.IO;
using System;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// Caches various elements to improve performance when issues are created or updated. Cached values are invalidated
	/// based on the current validity key. For instance for an issue, the generation is the validity key.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AnalyticItemCache {
		/// <summary>
		/// A generic method that creates an <see cref="ImmutableEmbeddedResource"/> or returns a cached instance if one is available.
		/// </summary>
		/// <param name="embeddedResourceCache">The cache where the result should be stored.</param>
		/// <param name="cacheKey">An arbitrary string identifying the current object. This key identifies the object whose resource is cached. A cached value with the same cache key may not be reused if the validity key doesn't match.</param>
		/// <param name="validityKey">Another key which must match for a cached value to be reused.</param>
		/// <param name="contentWriter">The function that creates the resource based on the current cache key.</param>
		/// <returns>The created or cached resource.</returns>
		public ImmutableEmbeddedResource CreateEmbeddedResource(EmbeddedResourceCache embeddedResourceCache, string cacheKey, object validityKey, Action<Stream> contentWriter) {
			KeyValuePair<object, string> cachedResource;
			// The validity key is compared by reference with ==, so boxed values such as ints
			// never compare equal and always lead to a rebuild.
			if (cache.TryGetValue(cacheKey, out cachedResource) && cachedResource.Key == validityKey) {
				return embeddedResourceCache.Get(cachedResource.Value);
			}
			ImmutableEmbeddedResource resource = embeddedResourceCache.Create(contentWriter);
			// Only the resource hash is stored; the resource itself is fetched again from the
			// embedded resource cache on a hit.
			cache[cacheKey] = new KeyValuePair<object, string>(validityKey, resource.Hash);
			return resource;
		}
		/// <summary>
		/// Associates an <see cref="AnalyticItem"/> with the given document node and based on the
		/// document nodes current generation.
		/// </summary>
		/// <param name="documentNode"></param>
		/// <param name="item"></param>
		/// <remarks>
		/// The cache is cleared when the generation of the document in the history changes.
		/// </remarks>
		public void RegisterAnalyticItem(DocumentNode documentNode, AnalyticItem item) {
			int generation;
			// Without a generation on the node, the command history's current generation is used.
			if (!Node.TryGetGeneration(documentNode, out generation)) {
				generation = documentNode.Context.GetService<AnalysisApplication>().DocumentManager.CommandHistory.CurrentGenerationNumber;
			}

			string key = documentNode.DocumentNodeId.ToString();
			// Node entries share this dictionary with embedded-resource entries and are keyed by
			// the node id string.
			cache[key] = new KeyValuePair<object, string>(generation, item.Hash);
			analyticItems[item.Hash] = item;
		}
		/// <summary>
		/// Try to get cached analytic item from the document node.
		/// </summary>
		/// <param name="documentNode"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		/// <remarks>
		/// If the document node previously has been added using <see cref="RegisterAnalyticItem"/> it
		/// is verified that the generation still is the same ie. the history hasn't changed.
		/// </remarks>
		public bool TryGetAnalyticItem<T>(DocumentNode documentNode, out T item) where T : AnalyticItem {
			string key = documentNode.DocumentNodeId.ToString();
			int generation;
			object cachedGeneration;
			string value;
			// Equals is used here rather than ==, so a boxed int generation matches by value.
			if (Node.TryGetGeneration(documentNode, out generation) && TryGetCachedValue(key, out cachedGeneration, out value) && cachedGeneration.Equals(generation)) {
				// The stored item is cast with as; an item of another type gives false rather than
				// an exception.
				item = analyticItems[value] as T;
				return item != null;
			}
			item = null;
			return false;
		}

		private bool TryGetCachedValue(string cacheKey, out object validityKey, out string value) {
			KeyValuePair<object, string> cachedResource;
			if (cache.TryGetValue(cacheKey, out cachedResource)) {
				validityKey = cachedResource.Key;
				value = cachedResource.Value;
				return true;
			}
			validityKey = null;
			value = null;
			return false;
		}

		private readonly Dictionary<string, AnalyticItem> analyticItems = new Dictionary<string, AnalyticItem>();
		private readonly Dictionary<string, KeyValuePair<object, string>> cache = new Dictionary<string, KeyValuePair<object, string>>();
	}
}
