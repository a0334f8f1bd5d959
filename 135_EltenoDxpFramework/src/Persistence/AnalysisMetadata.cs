/*
 * Holds an analysis's description, format version and a map from string keys to string-array
 * values, and moves them to and from JSON. Values arrive through the SetProperty overloads or the
 * IPropertySink members, and ToBundle writes them out. Read takes the AnalysisMetadata.json entry
 * from a zip stream and hands its text to Convert. Convert rebuilds an instance in two passes: one
 * for the scalar fields and one for the property map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Top level metadata of an analysis
	/// </summary>
	internal sealed class AnalysisMetadata : IPropertySink
	{
		public static class JsonKeys
		{
			public const string Description = nameof(Description);
			public const string FormatVersion = nameof(FormatVersion);
			public const string Properties = nameof(Properties);
			public const string Key = nameof(Key);
			public const string Value = nameof(Value);
		}

		/// <summary>
		/// Properties of the analysis
		/// </summary>
		public static class Properties
		{
			/// <summary>
			/// Framework property names carry EltenoPropertyPrefix, so TableCount is
			/// "Elteno.TableCount", while EmbedAllSourceData has no prefix.
			/// </summary>
			public const string TableCount = EltenoPropertyPrefix + nameof(TableCount);
			public const string ColumnCount = EltenoPropertyPrefix + nameof(ColumnCount);
			public const string PageCount = EltenoPropertyPrefix + nameof(PageCount);
			public const string EmbeddedMod = EltenoPropertyPrefix + nameof(EmbeddedMod);
			public const string EmbedAllSourceData = nameof(EmbedAllSourceData);
			private const string Prefix = EltenoPropertyPrefix;
		}

		/// <summary>
		/// Each key maps to one value array, and setting a key again replaces the earlier array
		/// rather than appending to it.
		/// </summary>
		private readonly Dictionary<string, string[]> properties = new Dictionary<string, string[]>();

		public string Description { get; set; }

		public string FormatVersion { get; set; }

		public const string EltenoPropertyPrefix = "Elteno.";

		public void SetProperty(string key, params string[] values)
		{
			properties[key] = values;
		}

		/// <summary>
		/// Invariant culture keeps the stored text the same on every machine, e.g. 1234 becomes
		/// "1234" with no group separator.
		/// </summary>
		public void SetProperty(string key, int value)
		{
			SetProperty(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public void SetProperty(string key, ulong value)
		{
			SetProperty(key, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Returns the dictionary itself, so changing properties while enumerating the result
		/// throws.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string[]>> GetProperties()
		{
			return properties;
		}

		public JsonBundle ToBundle()
		{
			JsonBundle EntryToBundle(KeyValuePair<string, string[]> prop)
			{
				return new JsonBundle()
					.Add(JsonKeys.Key, prop.Key)
					.Add(JsonKeys.Value, prop.Value);
			}

			// A null description or format version is written as an empty string, and each
			// property becomes a bundle with Key and Value entries.
			return new JsonBundle
			{
				[JsonKeys.Description] = Description ?? string.Empty,
				[JsonKeys.FormatVersion] = FormatVersion ?? string.Empty,
				[JsonKeys.Properties] = GetProperties().Select(EntryToBundle).ToArray()
			};
		}

		void IPropertySink.SetProperty(string name, string value)
		{
			SetProperty(name, value);
		}

		void IPropertySink.SetProperty(string name, List<string> values)
		{
			SetProperty(name, values.ToArray());
		}

		void IPropertySink.RemoveProperty(string name)
		{
			properties.Remove(name);
		}

		internal static AnalysisMetadata Read(Stream stream)
		{
			using (var zipReader = new ZipReader(stream, false))
			using (var metadataStream = zipReader.Stream4Entry("AnalysisMetadata.json"))
			{
				// Returns null when the zip has no AnalysisMetadata.json entry.
				return metadataStream == null ? null : Convert(InternalIOUtilities.CreateStreamReader(metadataStream, false).ReadToEnd());
			}
		}

		internal static AnalysisMetadata Convert(string json)
		{
			var metadata = JsonSerializer.Deserialize<AnalysisMetadata>(json);

			// The typed deserialization only fills the scalar fields. The property list is read by
			// parsing the same text again as a bundle and replaying each Key/Value pair through
			// SetProperty, so a repeated key keeps its last value.
			if (JsonBundle.Deserialize(json).TryGet(JsonKeys.Properties, out IEnumerable<JsonBundle> properties))
			{
				properties.ForEach(property =>
				{
					string key = property.GetString(JsonKeys.Key, null);
					string[] value = property.GetStringArray(JsonKeys.Value, true);
					metadata.SetProperty(key, value);
				});
			}

			return metadata;
		}
	}
}
