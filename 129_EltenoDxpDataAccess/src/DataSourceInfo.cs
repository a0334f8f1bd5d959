using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Attributes of the data source that an adapter connects to, such as its server and database.
	/// The names are case-insensitive. Some of the names (the origin identity keys) tell which
	/// data source the data comes from.
	/// </summary>
	[DataAccessApi]
	public sealed class DataSourceInfo {

		private readonly Dictionary<string, string> attributes;

		private readonly string[] originIdentityKeys;

		/// <summary>
		/// The names that identify the origin of the data unless an adapter names others.
		/// </summary>
		public static readonly IEnumerable<string> DefaultOriginIdentityKeys = new[] { DataSourceInfoKeys.Server, DataSourceInfoKeys.Database };

		/// <summary>
		/// Creates an empty data source info.
		/// </summary>
		public DataSourceInfo() : this(new Dictionary<string, string>()) {
		}

		/// <summary>
		/// Creates a data source info with the given attributes and the default origin identity keys.
		/// </summary>
		public DataSourceInfo(IDictionary<string, string> attributes) : this(attributes, DefaultOriginIdentityKeys) {
		}

		/// <summary>
		/// Creates a data source info with the given attributes; the values of
		/// <paramref name="originIdentityKeys"/> identify the origin of the data.
		/// </summary>
		public DataSourceInfo(IDictionary<string, string> attributes, IEnumerable<string> originIdentityKeys) {
			Robustness.ValidateArgumentNotNull("attributes", attributes);
			Robustness.ValidateArgumentNotNull("originIdentityKeys", originIdentityKeys);

			this.attributes = new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);
			this.originIdentityKeys = originIdentityKeys.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
		}

		/// <summary>
		/// Reads a data source info written by <see cref="ToJsonBundle"/>.
		/// </summary>
		public DataSourceInfo(JsonBundle bundle) {
			Robustness.ValidateArgumentNotNull("bundle", bundle);

			this.attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var attributesBundle = bundle.GetBundle(AttributesName);
			if (attributesBundle != null) {
				foreach (var key in attributesBundle.GetKeys()) {
					this.attributes[key] = attributesBundle.GetString(key, null);
				}
			}

			this.originIdentityKeys = bundle.ContainsKey(OriginIdentityKeysName)
				? bundle.GetStringArray(OriginIdentityKeysName)
				: DefaultOriginIdentityKeys.ToArray();
		}

		private const string AttributesName = "Attributes";

		private const string OriginIdentityKeysName = "OriginIdentityKeys";

		/// <summary>
		/// Gets all attributes.
		/// </summary>
		public IReadOnlyDictionary<string, string> Attributes => this.attributes;

		/// <summary>
		/// Gets the server, or <see langword="null"/> when there is none.
		/// </summary>
		public string ServerName => this.attributes.TryGetValue(DataSourceInfoKeys.Server, out var server) ? server : null;

		/// <summary>
		/// Gets the attributes that identify the origin of the data, in the order of the origin identity keys.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> OriginIdentity {
			get {
				foreach (var key in this.originIdentityKeys) {
					if (this.attributes.TryGetValue(key, out var value)) {
						yield return new KeyValuePair<string, string>(key, value);
					}
				}
			}
		}

		/// <summary>
		/// Gets the attributes to store as properties of a library item, so that items can be
		/// recognised without loading their content.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> GetLibraryProperties() {
			return this.attributes.Where(pair => pair.Value != null);
		}

		/// <summary>
		/// Writes this data source info to a bundle that <see cref="DataSourceInfo(JsonBundle)"/> reads.
		/// </summary>
		public JsonBundle ToJsonBundle() {
			var attributesBundle = new JsonBundle();
			foreach (var pair in this.attributes) {
				attributesBundle[pair.Key] = pair.Value;
			}

			var bundle = new JsonBundle();
			bundle[AttributesName] = attributesBundle;
			bundle[OriginIdentityKeysName] = this.originIdentityKeys;
			return bundle;
		}
	}
}
