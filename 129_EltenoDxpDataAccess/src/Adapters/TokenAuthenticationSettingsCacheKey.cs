using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Represents a key for registering cached authentication settings with a proxy so that the authentication settings can be retrieved on
	/// a later stage when a token has been acquired. The key also contains a display string that is shown to the user in a user interface when
	/// a token or some other login form is required.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class TokenAuthenticationSettingsCacheKey
	{
		/// <summary>
		/// The hash is computed once from Key with ordinal comparison, matching the ordinal Key
		/// equality in Equals.
		/// </summary>
		private readonly int hashCode;

		private TokenAuthenticationSettingsCacheKey(string key, string displayString)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(key), key);
			Robustness.ValidateArgumentNotNull(nameof(displayString), displayString);
			Key = key;
			hashCode = key.GetHashCodeOrdinal();
			DisplayString = displayString;
		}

		/// <summary>
		/// Gets a string that can be displayed to the user.
		/// </summary>
		public string DisplayString { get; }

		/// <summary>
		/// Gets a string that can be use to lookup the settings with.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// Determines whether <paramref name="obj"/> has the same <see cref="Key"/> as this instance.
		/// </summary>
		/// <returns>
		/// <c>true</c> if <paramref name="obj"/> is a <see cref="TokenAuthenticationSettingsCacheKey"/> and its <see cref="Key"/> is the same as this instance,
		/// otherwise <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			var other = obj as TokenAuthenticationSettingsCacheKey;
			// Only Key takes part in equality; two keys with different display strings are equal.
			return other != null && Key == other.Key;
		}

		/// <summary>
		/// Gets the hash code of the <see cref="Key"/>.
		/// </summary>
		public override int GetHashCode()
		{
			return hashCode;
		}

		/// <summary>
		/// Creates a new token authentication settings cache key based on the type identifier and an additional key string.
		/// </summary>
		/// <param name="typeIdentifier">the type identifier (that gets used as a start of the cache key).</param>
		/// <param name="key">an additional unique part of the key (after the type identifier).</param>
		/// <param name="displayString">the display string to use.</param>
		/// <returns>the created cache key.</returns>
		public static TokenAuthenticationSettingsCacheKey Create(DataAdapterTypeIdentifier typeIdentifier, string key, string displayString)
		{
			Robustness.ValidateArgumentNotNull(nameof(typeIdentifier), typeIdentifier);
			// The type name and key are joined with no separator, so name "Ab"+key "c" and name
			// "A"+key "bc" give the same key "Abc".
			return new TokenAuthenticationSettingsCacheKey(typeIdentifier.Name + key, displayString);
		}

		/// <summary>
		/// Creates a new token authentication settings cache key based only on the given type identifier.
		/// </summary>
		/// <param name="typeIdentifier">the type identifier to use as key.</param>
		/// <returns>the created cache key.</returns>
		public static TokenAuthenticationSettingsCacheKey Create(DataAdapterTypeIdentifier typeIdentifier)
		{
			Robustness.ValidateArgumentNotNull(nameof(typeIdentifier), typeIdentifier);
			// The display string is generated here; only Key matters for lookups.
			return new TokenAuthenticationSettingsCacheKey(typeIdentifier.Name, $"Cache key for '{typeIdentifier}'.");
		}

		/// <summary>
		/// Restores a token authentication settings cache key from a JSON bundle.
		/// </summary>
		/// <param name="bundle">the JSON bundle to restore from.</param>
		/// <returns>the restored cache key.</returns>
		public static TokenAuthenticationSettingsCacheKey Create(JsonBundle bundle)
		{
			Robustness.ValidateArgumentNotNull(nameof(bundle), bundle);
			// The bundle must hold a non-empty "Key" and a non-null "DisplayString", or the
			// constructor throws.
			return new TokenAuthenticationSettingsCacheKey(bundle.GetString("Key"), bundle.GetString("DisplayString"));
		}

		internal JsonBundle ToJsonBundle()
		{
			return new JsonBundle
			{
				{ "Key", Key },
				{ "DisplayString", DisplayString }
			};
		}
	}
}
