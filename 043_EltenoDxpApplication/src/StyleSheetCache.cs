using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// This class caches string values that are expected to be held by a number of panels and visuals.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class StyleSheetCache
	{
		/// <summary>
		/// Storing the hash code lets lookups skip entries whose strings cannot match without
		/// dereferencing them.
		/// </summary>
		private class StringHashCodePair
		{
			public int HashCode { get; set; }
			public DisposableWeakReference<string> Reference { get; set; }
		}

		private readonly object lockObject = new object();

		private List<StringHashCodePair> items = new List<StringHashCodePair>();

		public string GetCachedValue(string value)
		{
			// Null and empty strings are returned as is and never enter the cache.
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			var hashCode = value.GetHashCodeOrdinal();
			lock (lockObject)
			{
				// Make sure that no items have disposed references or unreachable references.

				foreach (var item in items.Where((w) => !w.Reference.TryGetTarget(out var _)))
				{
					item.Reference.Dispose();
				}
				items = items.Where((w) => w.Reference.TryGetTarget(out var _)).ToList();
				// Equal hash codes do not prove equal strings, so each candidate is compared
				// ordinally before reuse.
				foreach (var cachedReference in items.Where(i => i.HashCode == hashCode).Select((i) => i.Reference))
				{
					string cachedValue;
					if (cachedReference.TryGetTarget(out cachedValue))
					{
						if (string.Equals(value, cachedValue, System.StringComparison.Ordinal))
						{
							// The string is already in the cache.
							return cachedValue;
						}
					}
				}
				// Only a weak reference is held, so caching a string never keeps it alive on its
				// own.
				items.Add(new StringHashCodePair { Reference = new DisposableWeakReference<string>(value), HashCode = hashCode });
				return value;
			}
		}
	}
}
