using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Additional information about the data source provided by the data source when the credentials were requested.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class AdapterDisplayInfo
	{
		private const string EntriesKey = "Entries";
		private const string KeyKey = "Key";
		private const string ValueKey = "Value";

		private readonly IEnumerable<LocalizedKeyValuePair> localizedKeyValuePairs;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterDisplayInfo"/> class with an empty display info.
		/// </summary>
		public AdapterDisplayInfo() => localizedKeyValuePairs = Array.Empty<LocalizedKeyValuePair>();

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterDisplayInfo"/> class with a collection of
		/// <see cref="LocalizedKeyValuePair"/> instances.
		/// These key-value pairs can be used by the Elteno client to present data source-specific information to end-users.
		/// </summary>
		/// <param name="localizedKeyValuePairs">The key-value pairs used by the Elteno client to present data source-specific
		/// information to end-users.</param>
		public AdapterDisplayInfo(IEnumerable<LocalizedKeyValuePair> localizedKeyValuePairs)
			=> this.localizedKeyValuePairs = localizedKeyValuePairs.ToList().AsReadOnly();

		/// <summary>
		/// Rebuilds the pairs written by ToJsonBundle; a missing Entries list yields empty display
		/// info, and a missing key or value becomes null.
		/// </summary>
		internal AdapterDisplayInfo(JsonBundle bundle)
		{
			var list = new List<LocalizedKeyValuePair>();

			var entryBundles = bundle.GetBundles(EntriesKey);
			if (entryBundles != null)
			{
				foreach (var entryBundle in entryBundles)
				{
					var key = entryBundle.GetString(KeyKey, null);
					var value = entryBundle.GetString(ValueKey, null);

					list.Add(new LocalizedKeyValuePair(key, value));
				}
			}

			// Stored read-only so the object stays immutable after construction.
			localizedKeyValuePairs = list.AsReadOnly();
		}

		/// <summary>
		/// Gets the key-value pairs used by the Elteno Client to
		/// present data source-specific information to end-users.
		/// </summary>
		public IEnumerable<LocalizedKeyValuePair> LocalizedKeyValuePairs => localizedKeyValuePairs;

		/// <summary>
		/// Writes every pair under "Entries", even when there are none, so the bundle always has
		/// that key.
		/// </summary>
		internal JsonBundle ToJsonBundle()
		{
			var list = new List<JsonBundle>();

			foreach (var localizedKeyValuePair in localizedKeyValuePairs)
			{
				var entryBundle = new JsonBundle();
				entryBundle[KeyKey] = localizedKeyValuePair.Key;
				entryBundle[ValueKey] = localizedKeyValuePair.Value;
				list.Add(entryBundle);
			}

			return new JsonBundle()
			{
				[EntriesKey] = list
			};
		}
	}
}
