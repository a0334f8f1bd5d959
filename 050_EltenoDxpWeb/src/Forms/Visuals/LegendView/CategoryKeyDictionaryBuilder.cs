using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	/// <summary>
	/// Class to help reuse id:s from previously created dictionaries.
	/// </summary>
	internal class CategoryKeyDictionaryBuilder
	{
		private readonly Dictionary<CategoryKey, long> keyToId = new Dictionary<CategoryKey, long>();
		private readonly Dictionary<CategoryKey, long> oldKeyValues;
		/// <summary>
		/// The counter is static, so new ids are unique across all builders in the process and
		/// never collide with ids from an earlier dictionary built by this class.
		/// </summary>
		private static long nextId;
		private bool hasNullKey;
		/// <summary>
		/// Null keys cannot be dictionary keys, so they share this single id and are added back in
		/// Build.
		/// </summary>
		private const int NullId = -1;

		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="oldKeyValues">The id:s in the old values that should try to be reused. Must not be null.</param>
		public CategoryKeyDictionaryBuilder(Dictionary<long, CategoryKey> oldKeyValues)
		{
			this.oldKeyValues = new Dictionary<CategoryKey, long>();
			foreach (KeyValuePair<long, CategoryKey> e in oldKeyValues)
			{
				// Entries with a null key are skipped; null is always mapped to NullId instead.
				if (e.Value != null)
				{
					this.oldKeyValues[e.Value] = e.Key;
				}
			}
		}

		/// <summary>
		/// Returns a dictionary with all the id:s previously returned by StoreCategoryKey together with the corresponding CategoryKey.
		/// </summary>
		public Dictionary<long, CategoryKey> Build()
		{
			lock (keyToId)
			{
				var d = new Dictionary<long, CategoryKey>();
				if (hasNullKey)
				{
					d.Add(NullId, null);
				}

				foreach (KeyValuePair<CategoryKey, long> e in keyToId)
				{
					d.Add(e.Value, e.Key);
				}

				return d;
			}
		}

		/// <summary>
		/// Stores the given Category Key if needed and returns the id of it.
		/// </summary>
		/// <param name="key">The key. Null keys are saved separately so any number of null keys can exist in the dictionary.</param>
		public long StoreCategoryKey(CategoryKey key)
		{
			lock (keyToId)
			{
				if (key == null)
				{
					this.hasNullKey = true;
					return NullId;
				}

				long id;
				if (this.keyToId.TryGetValue(key, out id))
				{
					return id;
				}

				// Keys from the previous dictionary keep their old id, so the client can match
				// items between renders.
				if (this.oldKeyValues.TryGetValue(key, out id))
				{
					this.keyToId.Add(key, id);
					return id;
				}

				id = ++nextId;
				this.keyToId.Add(key, id);
				return id;
			}
		}
	}
}
