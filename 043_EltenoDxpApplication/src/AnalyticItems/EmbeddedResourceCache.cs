using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// EmbeddedResourceCache
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class EmbeddedResourceCache
	{
		/// <summary>
		/// Resources are keyed by content hash, so identical content is stored once and shared.
		/// </summary>
		readonly Dictionary<string, ImmutableEmbeddedResource> dictionary = new Dictionary<string, ImmutableEmbeddedResource>();

		/// <summary>
		/// Values in the cache
		/// </summary>
		public IEnumerable<ImmutableEmbeddedResource> Values
		{
			// A copy is returned so callers can enumerate without holding the lock.
			get
			{
				List<ImmutableEmbeddedResource> result = new List<ImmutableEmbeddedResource>();
				lock (dictionary) {
					result.AddRange(dictionary.Values);
				}
				return result;
			}
		}

		/// <summary>
		/// Add an embedded resource to the cache
		/// </summary>
		public ImmutableEmbeddedResource Add(ImmutableEmbeddedResource embeddedResource)
		{
			string hash = embeddedResource.Hash;

			lock (dictionary) {
				// If a resource with the same hash exists, the existing instance is returned and
				// the new one is dropped; callers must use the returned object.
				if (dictionary.TryGetValue(hash, out ImmutableEmbeddedResource existingEmbeddedResource)) {
					return existingEmbeddedResource;
				}
				else {
					dictionary.Add(hash, embeddedResource);
					return embeddedResource;
				}
			}
		}

		/// <summary>
		/// Create a new embedded resource; if a similar one exists in the cache, that one is returned
		/// </summary>
		public ImmutableEmbeddedResource Create(Action<Stream> contentWriter)
		{
			return Add(new ImmutableEmbeddedResource(contentWriter));
		}

		/// <summary>
		/// Returns an embedded resource stored in this cache
		/// </summary>
		public ImmutableEmbeddedResource Get(string hash)
		{
			lock (dictionary) {
				// Throws KeyNotFoundException when the hash has not been added.
				return dictionary[hash];
			}
		}
	}
}
