/*
 * Wraps a string dictionary that ignores case in its keys behind IDictionary, and every member
 * that would change it throws NotSupportedException. Each constructor, whether it takes a
 * dictionary, a sequence of pairs, an XML element or JSON through the nested converter, copies the
 * input into a new OrdinalIgnoreCase dictionary. The static constructor registers that JSON
 * converter with the product serializer before the type is first used. WriteToXml writes items
 * under the same "Attribute" element name that the XmlElement constructor reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents a read-only set of attributes. The set is case-insensitive with
	/// respect to the names of the attributes. Note that keys may appear multiple
	/// times and that they may differ in casing.
	/// This class also implements the IXmlSerializableObject interface, so that
	/// attributes may be serialized as XML in a consistent way.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class ReadOnlyAttributes : IDictionary<string, string>, IXmlSerializableObject
	{
		public const string XmlLocalName = "ReadOnlyAttributes";

		private const string ItemXmlElement = "Attribute";

		private readonly Dictionary<string, string> backingDictionary;

		/// <summary>
		/// A static constructor runs once, before the first instance is created or any static
		/// member is used. This makes sure that JSON serialization knows the converter.
		/// </summary>
		static ReadOnlyAttributes()
		{
			Elteno.Dxp.Json.JsonSerializer.RegisterConverter(new ReadOnlyAttributesJsonConverter());
		}

		public ReadOnlyAttributes() : this(new Dictionary<string, string>())
		{
		}

		public ReadOnlyAttributes(IDictionary<string, string> attributes)
		{
			Robustness.ValidateArgumentNotNull("attributes", attributes);

			// The copy uses the comparer that ignores case, so input keys that differ only in
			// case, such as "A" and "a", collide and throw ArgumentException.
			backingDictionary = new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);
		}

		public ReadOnlyAttributes(IEnumerable<KeyValuePair<string, string>> attributes)
		{
			Robustness.ValidateArgumentNotNull("attributes", attributes);

			// ToDictionary throws ArgumentException if two keys are equal when case is ignored.
			backingDictionary = attributes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Passing ItemXmlElement keeps reading matched with WriteToXml, which writes the same item
		/// element name.
		/// </summary>
		public ReadOnlyAttributes(XmlElement element) : this(element.ReadStringDictionary(ItemXmlElement))
		{
		}

		public int Count
		{
			get
			{
				return backingDictionary.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				return backingDictionary.Keys;
			}
		}

		public ICollection<string> Values
		{
			get
			{
				return backingDictionary.Values;
			}
		}

		public IEqualityComparer<string> Comparer
		{
			get
			{
				return backingDictionary.Comparer;
			}
		}

		public string this[string key]
		{
			get
			{
				// The lookup ignores case, and a missing key throws KeyNotFoundException. Use
				// TryGetValue when a key may be absent.
				return backingDictionary[key];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public void Add(KeyValuePair<string, string> item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Compares keys without regard to case but compares values exactly. {"A":"x"} equals
		/// {"a":"x"}, but {"A":"x"} does not equal {"A":"X"}. Checking Count first and then looking
		/// up every key of other means each pair has a match.
		/// </summary>
		internal bool ContentEquals(ReadOnlyAttributes other)
		{
			if (Count != other.Count)
			{
				return false;
			}

			foreach (KeyValuePair<string, string> item in other)
			{
				if (!TryGetValue(item.Key, out string value) || value != item.Value)
				{
					return false;
				}
			}

			return true;
		}

		bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
		{
			// The dictionary's own comparer matches the key, ignoring case, and the value must be
			// equal.
			return ((ICollection<KeyValuePair<string, string>>)backingDictionary).Contains(item);
		}

		void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<string, string>>)backingDictionary).CopyTo(array, arrayIndex);
		}

		public bool Remove(KeyValuePair<string, string> item)
		{
			throw new NotSupportedException();
		}

		public void Add(string key, string value)
		{
			throw new NotSupportedException();
		}

		public bool ContainsKey(string key)
		{
			return backingDictionary.ContainsKey(key);
		}

		public bool Remove(string key)
		{
			throw new NotSupportedException();
		}

		public bool TryGetValue(string key, out string value)
		{
			return backingDictionary.TryGetValue(key, out value);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)backingDictionary).GetEnumerator();
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return backingDictionary.GetEnumerator();
		}

		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStringDictionary(XmlLocalName, ItemXmlElement, backingDictionary);
		}

		private class ReadOnlyAttributesJsonConverter : JsonConverter<ReadOnlyAttributes>
		{
			/// <summary>
			/// Writes each attribute as one property of a flat JSON object, with the key as the
			/// property name.
			/// </summary>
			public override void WriteJson(JsonWriter writer, ReadOnlyAttributes value, Newtonsoft.Json.JsonSerializer serializer)
			{
				writer.WriteStartObject();

				foreach (var pair in value)
				{
					writer.WritePropertyName(pair.Key);
					serializer.Serialize(writer, pair.Value);
				}

				writer.WriteEndObject();
			}

			public override ReadOnlyAttributes ReadJson(JsonReader reader, Type objectType, ReadOnlyAttributes existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
			{
				JObject jObject = JObject.Load(reader);
				// This dictionary is case-sensitive, so "a" and "A" both survive here. The
				// constructor below then throws when it copies them with the comparer that ignores
				// case.
				var attributes = new Dictionary<string, string>();
				foreach (JProperty property in jObject.Properties())
				{
					// A JSON null value becomes a null string.
					attributes.Add(property.Name, (string)property.Value);
				}
				return new ReadOnlyAttributes(attributes);
			}
		}
	}
}
