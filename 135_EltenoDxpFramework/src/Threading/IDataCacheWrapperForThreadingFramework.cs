using System;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Cache used by the threading framework; dispose it to release the cached entries.
	/// </summary>
	internal interface IDataCacheWrapperForThreadingFramework : IDisposable
	{
		/// <summary>
		/// Stores the value under the key, replacing any existing entry.
		/// </summary>
		void Set(CacheableObject key, CacheableObject value);

		/// <summary>
		/// Sets a custom max age overriding the <see cref="Elteno.Dxp.Framework.Preferences.DataStoragePreference.MaxMemoryCacheAge"/> preference. 
		/// Setting the max age to 0 is the equivalent of calling Remove. Setting the value
		/// to <see cref="TimeSpan.MaxValue"/> is the equivalent of removing a custom max age for the key, effectively reverting to 
		/// using the value in <see cref="Elteno.Dxp.Framework.Preferences.DataStoragePreference.MaxMemoryCacheAge"/>
		/// </summary>
		/// <param name="key">The key to add a max age for</param>
		/// <param name="maxAge">The age to set. <see cref="TimeSpan.MaxValue"/> and 0 are the most useful values, but normally
		/// the max age would be set to some value like 5 seconds or 10 minutes.</param>
		void SetMaxAge(CacheableObject key, TimeSpan maxAge);

		/// <summary>
		/// Does nothing when the key is absent.
		/// </summary>
		void Remove(CacheableObject key);

		/// <summary>
		/// Returns false when the key has no custom max age, in which case DefaultMaxAge applies.
		/// </summary>
		bool TryGetMaxAge(CacheableObject key, out TimeSpan maxAge);

		/// <summary>
		/// Returns false on a miss, including when an entry has expired.
		/// </summary>
		bool TryGetValue(CacheableObject key, out CacheableObject value);

		void Clear();

		int Count { get; }

		/// <summary>
		/// Used for every key that has no custom max age.
		/// </summary>
		TimeSpan DefaultMaxAge { get; set; }
	}
}
