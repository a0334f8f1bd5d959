using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Containes a named collection of values
	/// </summary>
	/// <remarks>Used to transport enumeration columns and selected prompt values</remarks>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class NamedValues : IXmlSerializableObject
	{
		/// <summary>
		/// The name of the created XML.
		/// </summary>
		public const string XmlLocalName = "NamedValues";
		private const string NameXml = "Name";
		private const string ValueTypeXml = "ValueType";
		private const string ValuesXml = "Values";
		private const string ValueXml = "Value";
		private const string AttributesXml = "Attributes";
		private const string AttributeXml = "Attribute";
		private readonly string name;
		private readonly IReadOnlyList<PromptValue> values;
		private readonly DataValueType valueType;
		private readonly ReadOnlyAttributes attributes;

		internal NamedValues(string name, DataValueType valueType, IEnumerable<PromptValue> values, IDictionary<string, string> attributes)
		{
			Robustness.ValidateArgumentNotNull("name", name);
			Robustness.ValidateArgumentNotNull("valueType", valueType);
			Robustness.ValidateArgumentNotNull("values", values);
			Robustness.ValidateArgumentNotNull("attributes", attributes);

			this.name = name;
			this.valueType = valueType;
			this.values = values.ToList();
			this.attributes = new ReadOnlyAttributes(attributes);
		}

		internal NamedValues(XmlElement element)
		{
			// A missing Name or ValueType element falls back to an empty string.
			name = element.ReadElementString(NameXml, string.Empty);
			valueType = DataValueType.FromTypeName(element.ReadElementString(ValueTypeXml, string.Empty));

			var promptValues = new List<PromptValue>();

			IDictionary<string, string> attributesDictionary;

			// Check if this is a NamedValues in new format, or old format with the wrong serialization (3.3.2 and earlier).
			var newFormatPromptValueElements = element.SelectElements("Values/PromptValue").ToList();
			// Elements written in the new layout are detected by PromptValue children; without
			// any, the older Value-only layout is read.
			if (newFormatPromptValueElements.Any()) // 3.3.3 format
			{
				// Each value's invariant string is collected so that the attribute entries
				// WriteToXml adds for compatibility can be left out of the real attributes.
				var formattedValues = new HashSet<string>();

				foreach (var promptValueElement in newFormatPromptValueElements)
				{
					var v = new PromptValue(promptValueElement, valueType);
					promptValues.Add(v);
					formattedValues.Add(Convert.ToString(v.Value, CultureInfo.InvariantCulture));
				}

				// We have already read all displaynames of values from PromptValue-elements. Additional 
				// Attribute-elements should only be for attributes set outside the have values.
				attributesDictionary = element.ReadStringKeyValuePairs("Attributes/Attribute")
					.Where(kvp => !formattedValues.Contains(kvp.Key))
					.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			}
			else
			{
				// Reading NamedValues serialized with 3.3.2 or earlier
				attributesDictionary = element.ReadStringDictionary("Attributes/Attribute");
				promptValues = new List<PromptValue>();

				// In the older layout, display names were stored as attributes keyed by the value
				// text; each matching entry is moved out of the attributes and onto its value.
				var valueElements = element.SelectElements("Values/Value");

				foreach (var valueElement in valueElements)
				{
					var valueParser = new InvariantPromptValueParser(valueElement.InnerText);

					var value = valueType.Accept<object>(valueParser);

					var formattedName = Convert.ToString(value, CultureInfo.InvariantCulture);
					string displayName;

					// If no matching attribute exists, displayName stays null.
					if (attributesDictionary.TryGetValue(formattedName, out displayName))
						attributesDictionary.Remove(formattedName);

					var promptValue = new MutablePromptValue
					{
						Value = value,
						DisplayName = displayName
					};

					promptValues.Add(promptValue.AsImmutable());
				}
			}

			values = promptValues.AsReadOnly();
			attributes = new ReadOnlyAttributes(attributesDictionary);
		}

		/// <summary>
		/// The value collection name
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The collection of values
		/// </summary>
		public IReadOnlyList<PromptValue> Values
		{
			get { return values; }
		}

		/// <summary>
		/// The value type of the collection values
		/// </summary>
		public DataValueType ValueType
		{
			get { return valueType; }
		}

		/// <summary>
		/// The attributes of the value collection
		/// </summary>
		public ReadOnlyAttributes Attributes
		{
			get { return attributes; }
		}

		/// <summary>
		/// Creates a mutable version of this object.
		/// </summary>
		/// <returns>A mutable version of this object.</returns>
		public MutableNamedValues AsMutable()
		{
			// Values is shared, not copied; that is harmless because the list itself is read-only.
			var result = new MutableNamedValues
						 {
							 Name = Name,
							 ValueType = ValueType,
							 Values = Values
						 };

			foreach (var pair in attributes)
			{
				result.Attributes[pair.Key] = pair.Value;
			}

			return result;
		}

		/// <summary>
		/// Writes the object to XML.
		/// </summary>
		/// <param name="writer">The XML writer to write to.</param>
		public void WriteToXml(XmlWriter writer)
		{
			// Add values as attributes to retain compatibility with 3.3.2.
			var writeAttributes = new List<KeyValuePair<string, string>>(attributes);
			writeAttributes.AddRange(Values.Select(v => new
															 {
																 StringValue = v.Value as string,
																 DisplayName = v.DisplayName
															 })
															 .Where(v => v.StringValue != null)
															 .Select(v => new KeyValuePair<string, string>(v.StringValue, v.DisplayName)));

			writer.WriteStartElement(XmlLocalName);
			writer.WriteElementString(ValueTypeXml, valueType.ToString());
			writer.WriteElementStringEncoded(NameXml, Name);
			// Attributes are written before Values; the reader looks both sections up by path, so
			// it does not depend on this order.
			writer.WriteStringKeyValuePairs(AttributesXml, AttributeXml, writeAttributes);

			writer.WriteStartElement(ValuesXml);
			foreach (var value in values)
			{
				// Each value is written twice: once as a PromptValue element and once as a plain
				// Value element with its invariant text for the older reader.
				value.WriteToXml(writer, ValueType);
				// Needed for 3.3.2 retaining.
				writer.WriteElementString(ValueXml, Convert.ToString(value.Value, CultureInfo.InvariantCulture));
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		internal SqlParameterValue AsSqlParameterValue()
		{
			return SqlQueryFactory.CreateParameterValue(ValueType, Values.Select(v => v.Value));
		}
	}
}
