/*
 * Extension methods that read values out of XmlElement and XmlNode trees and write matching values
 * through an XmlWriter, in reader and writer pairs that must agree on layout. Most string values
 * pass through XmlStringConvert.Encode on write and Decode on read, while booleans, integers and
 * guids use XmlConvert directly. Arrays are joined with ';' by TryCreateStringArray and split
 * again by ReadStringArray, using caller-supplied formatter and parser delegates for each item.
 * The 'Item', 'Key' and 'Value' names are shared by the dictionary and key-value writers and
 * readers. Several readers are lazy iterators, so their lookups and any exceptions happen only
 * during enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Xml
{
	[DataAccessApi]
	public static class XmlExtensions
	{
		#region Public delegates

		public delegate string FormattingDelegate(object obj);
		public delegate bool ParsingDelegate(string str, out object result);

		#endregion

		#region Public static functions and classes

		/// <summary>
		/// Lazily yields only the nodes of type T and skips the others, so a list that mixes
		/// elements and text nodes can be walked as elements alone.
		/// </summary>
		public static IEnumerable<T> Enumerate<T>(this XmlNodeList nodeList) where T : XmlNode
		{
			for (var i = 0; i < nodeList.Count; i++)
			{
				if (nodeList[i] is T node)
					yield return node;
			}
		}

		/// <summary>
		/// Reads a semicolon separated single string value and creates an array of objects.
		/// </summary>
		/// <param name="xmlElement">The extended XmlElement.</param>
		/// <param name="localName">Attribute's local name.</param>
		/// <param name="parser">The parser.</param>
		public static IEnumerable<object> ReadArrayAttribute(this XmlElement xmlElement, string localName, ParsingDelegate parser)
		{
			// Because the method is an iterator, this runs on the first MoveNext rather than at
			// the call. An absent attribute reads as the empty string from GetAttribute and is
			// still decoded and split.
			var values = XmlStringConvert.Decode(xmlElement.GetAttribute(localName));

			// Decoding happens before the ';' split, so the split sees decoded text.
			foreach (var parsed in ReadStringArray(values, parser)) yield return parsed;
		}

		/// <summary>
		/// Reads a semicolon separated single string value and creates an array of objects.
		/// </summary>
		/// <param name="xmlElement">The extended XmlElement.</param>
		/// <param name="localName">Element's local name.</param>
		/// <param name="parser">The parser.</param>
		public static IEnumerable<object> ReadArrayElement(this XmlElement xmlElement, string localName, ParsingDelegate parser)
		{
			// localName is evaluated as an XPath relative to xmlElement. No match, or a match that
			// is not an element, yields an empty sequence instead of throwing.
			if (!(xmlElement.SelectSingleNode(localName) is XmlElement element))
				yield break;

			// InnerText concatenates all descendant text, so nested markup inside the element is
			// flattened into the value.
			var values = XmlStringConvert.Decode(element.InnerText);

			foreach (var parsed in ReadStringArray(values, parser)) yield return parsed;
		}

		public static bool ReadAttribute(this XmlElement xmlElement, string localName, bool defaultValue)
		{
			// Only an absent attribute falls back to defaultValue. A present but malformed value
			// makes XmlConvert.ToBoolean throw FormatException; "true", "false", "1" and "0" are
			// accepted.
			if (xmlElement.HasAttribute(localName))
				return XmlConvert.ToBoolean(xmlElement.GetAttribute(localName));

			return defaultValue;
		}

		public static int ReadAttribute(this XmlElement xmlElement, string localName, int defaultValue)
		{
			// A present value that is not an integer, or that overflows Int32, throws instead of
			// returning defaultValue.
			if (xmlElement.HasAttribute(localName))
				return XmlConvert.ToInt32(xmlElement.GetAttribute(localName));

			return defaultValue;
		}

		/// <summary>
		/// No enum constraint is declared, so a non-enum TEnum fails only at run time inside
		/// Enum.Parse. The parse is case-sensitive, accepts names, comma-separated flag names or
		/// numbers, and throws on anything else.
		/// </summary>
		public static TEnum ReadAttribute<TEnum>(this XmlElement xmlElement, string localName, TEnum defaultValue)
		{
			if (xmlElement.HasAttribute(localName))
				return (TEnum)Enum.Parse(typeof(TEnum), xmlElement.GetAttribute(localName));

			return defaultValue;
		}

		public static string ReadAttribute(this XmlElement xmlElement, string localName, string defaultValue)
		{
			// A present but empty attribute does not fall back to the default; it goes through
			// Decode like any other value.
			if (xmlElement.HasAttribute(localName))
				return ReadAttribute(xmlElement, localName);

			return defaultValue;
		}

		public static string ReadAttribute(this XmlElement xmlElement, string localName)
		{
			// GetAttribute returns an empty string for a missing attribute, so this overload
			// cannot tell missing from empty.
			return XmlStringConvert.Decode(xmlElement.GetAttribute(localName));
		}

		public static Guid ReadAttributeGuid(this XmlElement element, string localName)
		{
			string value = element.GetAttribute(localName);
			// Missing and empty attributes both throw here, since GetAttribute reports both as an
			// empty string. The value is not decoded, which matches WriteAttributeGuid writing it
			// unencoded.
			if (String.IsNullOrEmpty(value))
				throw ExceptionHelper.InvalidOperation("Attempt to read guid from empty attribute '{0}'.", localName);
			return XmlConvert.ToGuid(value);
		}

		public static Guid ReadElementGuid(this XmlNode node, string xpath)
		{
			// xpath is relative to node, and a match that is an attribute or text node counts as
			// missing.
			var findingResult = node.SelectSingleNode(xpath);
			if (!(findingResult is XmlElement element))
				throw ExceptionHelper.InvalidOperation("Attempt to read guid from non existing element '{0}'.", xpath);
			var value = element.InnerText;
			if (String.IsNullOrEmpty(value))
				throw ExceptionHelper.InvalidOperation("Attempt to read guid from empty element '{0}'.", xpath);
			return XmlConvert.ToGuid(value);
		}

		public static TEnum ReadElementEnum<TEnum>(this XmlNode node, string xpath, TEnum defaultValue) where TEnum : struct
		{
			// ReadElementString returns null here for a missing or empty element, which selects
			// defaultValue.
			var s = node.ReadElementString(xpath, null);
			// Unlike the boolean reader and Enum.Parse, an unparsable value also yields
			// defaultValue instead of throwing. A numeric string parses even when no member has
			// that value.
			if (s == null || !Enum.TryParse(s, out TEnum value))
				return defaultValue;
			return value;
		}

		public static bool ReadElementBoolean(this XmlNode node, string xpath, bool defaultValue)
		{
			var value = node.ReadElementString(xpath, null);
			if (value == null)
				return defaultValue;
			// Only absence falls back to the default; a present non-boolean string throws
			// FormatException.
			return XmlConvert.ToBoolean(value);
		}

		public static string ReadElementString(this XmlNode node, string xpath, string defaultValue)
		{
			var findingResult = node.SelectSingleNode(xpath);
			if (!(findingResult is XmlElement element))
				return defaultValue;
			var value = element.InnerText;
			// An empty element is treated the same as a missing one, so WriteElementStringEncoded
			// with an empty string reads back as defaultValue.
			if (String.IsNullOrEmpty(value))
				return defaultValue;
			return XmlStringConvert.Decode(value);
		}

		public static IDictionary<string, string> ReadStringDictionary(this XmlElement element, string xpath)
		{
			var result = new Dictionary<string, string>();
			// xpath must select the entry elements themselves: for example, the container name,
			// then '/', then the entry name given to WriteStringDictionary.
			foreach (var item in element.SelectElements(xpath))
			{
				var key = item.ReadAttribute(DictionaryXmlKey, (string)null);
				// The empty-string default matches WriteStringDictionary, which omits the Value
				// attribute when the value is null or empty.
				var value = item.ReadAttribute(DictionaryXmlValue, String.Empty);

				// Entries without a usable key are dropped, and a repeated key makes
				// Dictionary.Add throw ArgumentException.
				if (!String.IsNullOrEmpty(key))
					result.Add(key, value);
			}
			return result;
		}

		/// <summary>
		/// Uses the same entry format as ReadStringDictionary, but is lazy, keeps document order
		/// and yields every duplicate key.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, string>> ReadStringKeyValuePairs(this XmlElement element, string xpath)
		{
			foreach (var item in element.SelectElements(xpath))
			{
				var key = item.ReadAttribute(DictionaryXmlKey, (string)null);
				var value = item.ReadAttribute(DictionaryXmlValue, String.Empty);

				if (!String.IsNullOrEmpty(key))
					yield return new KeyValuePair<string, string>(key, value);
			}
		}

		public static IEnumerable<XmlElement> SelectElements(this XmlNode node, string xpath)
		{
			var nodeList = node.SelectNodes(xpath);
			// Guarded because SelectNodes may return null, in which case callers get an empty
			// sequence.
			if (nodeList == null)
				yield break;

			foreach (var item in nodeList)
			{
				// Attributes, text and other non-element matches of the xpath are skipped.
				if (item is XmlElement element)
				{
					yield return element;
				}
			}
		}

		/// <summary>
		/// Selects a mandatory single element aborting immediately if the element can not be found.
		/// </summary>
		/// <param name="node">The extended XmlNode.</param>
		/// <param name="xpath">The xpath.</param>
		public static XmlElement SelectRequiredElement(this XmlNode node, string xpath)
		{
			var findingResult = node.SelectSingleNode(xpath);
			// Throws both when nothing matches and when the first match is not an element.
			if (!(findingResult is XmlElement element))
				throw ExceptionHelper.InvalidOperation("Attempt to select non existing required node '{0}'.", xpath);
			return element;
		}

		public static void WriteArrayAttribute(this XmlWriter writer, string localName, IEnumerable values, FormattingDelegate formatter)
		{
			// An empty values sequence writes no attribute at all, so ReadArrayAttribute later
			// sees the attribute as absent. Example: {1, 2, 3} with ToString as the formatter
			// writes the encoding of "1;2;3".
			if (TryCreateStringArray(values, formatter, out var parsedValues))
				writer.WriteAttributeString(localName, XmlStringConvert.Encode(parsedValues));
		}

		public static void WriteArrayElement(this XmlWriter writer, string localName, IEnumerable values, FormattingDelegate formatter)
		{
			if (TryCreateStringArray(values, formatter, out var parsedValues))
			{
				writer.WriteStartElement(localName);
				// WriteValue escapes markup characters. In the empty case no element is written,
				// which ReadArrayElement turns into an empty sequence.
				writer.WriteValue(XmlStringConvert.Encode(parsedValues));
				writer.WriteEndElement();
			}
		}

		public static void WriteAttributeGuid(this XmlWriter writer, string localName, Guid value)
		{
			// Written unencoded, matching ReadAttributeGuid and ReadElementGuid, which parse
			// without decoding.
			writer.WriteAttributeString(localName, XmlConvert.ToString(value));
		}

		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string localName, string value, string defaultValue)
		{
			// Uses ordinal string equality. When value equals defaultValue nothing is written, so
			// the reader must supply the same default to get the value back.
			if (value != defaultValue)
			{
				writer.WriteAttributeString(localName, XmlStringConvert.Encode(value));
			}
		}

		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string localName, bool value, bool defaultValue)
		{
			if (value != defaultValue)
			{
				// Written through XmlConvert without encoding, in the form the bool and int
				// ReadAttribute overloads parse directly.
				writer.WriteAttributeString(localName, XmlConvert.ToString(value));
			}
		}

		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string localName, int value, int defaultValue)
		{
			if (value != defaultValue)
			{
				writer.WriteAttributeString(localName, XmlConvert.ToString(value));
			}
		}

		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string localName, Enum value, Enum defaultValue)
		{
			// Enum.CompareTo throws ArgumentException when the two values are of different enum
			// types, and a null value throws before any comparison.
			if (value.CompareTo(defaultValue) != 0)
			{
				// "G" writes the member name, comma-separated flag names, or the number when no
				// name matches; Enum.Parse accepts all of these.
				writer.WriteAttributeString(localName, XmlStringConvert.Encode(value.ToString("G")));
			}
		}

		public static void WriteAttributeIfNotNullOrEmpty(this XmlWriter writer, string localName, string value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				writer.WriteAttributeString(localName, XmlStringConvert.Encode(value));
			}
		}

		/// <summary>
		/// Writes a xml element containing an A list of XmlWritable objects
		/// </summary>
		/// <param name="writer">XmlWriter to write to</param>
		/// <param name="localName">Name of element containing list</param>
		/// <param name="items">List of items.</param>
		public static void WriteElement(this XmlWriter writer, string localName, IEnumerable<IXmlSerializableObject> items)
		{
			writer.WriteStartElement(localName);

			// Each item writes its own markup directly inside the container with no wrapper, so
			// readers must recognise items by their own root elements.
			foreach (var item in items)
				item.WriteToXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// These element and attribute names are shared by the dictionary and key-value writers and
		/// readers. Renaming them breaks the reading of XML already written.
		/// </summary>
		private const string DictionaryXmlItem = "Item";
		private const string DictionaryXmlKey = "Key";
		private const string DictionaryXmlValue = "Value";

		public static void WriteElement<T>(this XmlWriter writer, string localName, IEnumerable<KeyValuePair<string, T>> items) where T : IXmlSerializableObject
		{
			writer.WriteStartElement(localName);

			foreach (var item in items)
			{
				writer.WriteStartElement(DictionaryXmlItem);
				// Each pair becomes an Item element that carries the key as an attribute and has
				// the value's own XML as its only child, which is the layout
				// ReadElementKeyValuePairs expects.
				writer.WriteAttributeString(DictionaryXmlKey, item.Key);
				item.Value.WriteToXml(writer);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads a list of key value pairs.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, T>> ReadElementKeyValuePairs<T>(this XmlElement element, string localName, Func<XmlElement, T> parser) where T : IXmlSerializableObject
		{
			// Example: localName "Entries" gives "Entries/Item", the layout that WriteElement<T>
			// writes with the same localName.
			var xpath = localName + "/" + DictionaryXmlItem;
			var itemElements = element.SelectElements(xpath);
			foreach (var itemElement in itemElements)
			{
				// A missing Key attribute reads as the decoded empty string rather than failing.
				var key = itemElement.ReadAttribute(DictionaryXmlKey);
				// Every child node counts, so whitespace text kept in the loaded document around
				// the value element pushes the count above one and throws.
				if (itemElement.ChildNodes.Count != 1)
				{
					if (itemElement.ChildNodes.Count > 1)
					{
						throw new InvalidOperationException("xpath: " + xpath + " have no root element. This method expects to be able to navigate to the item that should be parsed.");
					}
					else
					{
						throw new InvalidOperationException("xpath: " + xpath + " have no children. This method expects to be able to navigate to the item that should be parsed.");
					}
				}
				// A single text or comment child also fails here, because the parser must receive
				// an element.
				if (!(itemElement.FirstChild is XmlElement itemChildElement))
					throw new InvalidOperationException("The xpath: " + xpath + " first child is not a XmlElement");
				// Exceptions from these checks and from the parser surface only while enumerating,
				// since this is an iterator.
				var value = parser(itemChildElement);
				yield return new KeyValuePair<string, T>(key, value);
			}
		}

		public static void WriteElementGuid(this XmlWriter writer, string localName, Guid value)
		{
			// Written unencoded, matching ReadElementGuid.
			writer.WriteElementString(localName, XmlConvert.ToString(value));
		}

		public static void WriteElementBool(this XmlWriter writer, string localName, bool value)
		{
			writer.WriteElementString(localName, XmlConvert.ToString(value));
		}

		public static void WriteElementStringIfNotNullOrEmpty(this XmlWriter writer, string localName, string value)
		{
			// Skipping null and empty values writes no element, which ReadElementString maps back
			// to its default.
			if (string.IsNullOrEmpty(value))
				return;

			writer.WriteElementString(localName, XmlStringConvert.Encode(value));
		}

		public static void WriteElementStringEncoded(this XmlWriter writer, string localName, string value)
		{
			// Unlike the conditional variant, this always writes the element, even for an empty
			// string.
			writer.WriteElementString(localName, XmlStringConvert.Encode(value));
		}

		public static void WriteStringDictionary(this XmlWriter writer, string localName, string elementLocalName, IDictionary<string, string> dict)
		{
			writer.WriteStartElement(localName);

			// Entries come out in the dictionary's enumeration order. A null or empty key or value
			// leaves its attribute out, and ReadStringDictionary later drops entries that have no
			// key.
			foreach (var item in dict)
			{
				writer.WriteStartElement(elementLocalName);

				writer.WriteAttributeIfNotNullOrEmpty(DictionaryXmlKey, item.Key);
				writer.WriteAttributeIfNotNullOrEmpty(DictionaryXmlValue, item.Value);

				writer.WriteEndElement();	// elementLocalName
			}

			writer.WriteEndElement();	// localName
		}

		public static void WriteStringKeyValuePairs(this XmlWriter writer, string localName, string elemenLocalName, IEnumerable<KeyValuePair<string, string>> kvps)
		{
			writer.WriteStartElement(localName);

			// Keeps the sequence's order and any duplicate keys, which ReadStringKeyValuePairs
			// returns as written.
			foreach (var item in kvps)
			{
				writer.WriteStartElement(elemenLocalName);

				writer.WriteAttributeIfNotNullOrEmpty(DictionaryXmlKey, item.Key);
				writer.WriteAttributeIfNotNullOrEmpty(DictionaryXmlValue, item.Value);

				writer.WriteEndElement();	// elemenLocalName
			}

			writer.WriteEndElement();	// localName
		}

		#endregion

		#region Private static functions and classes

		private static IEnumerable<object> ReadStringArray(string values, ParsingDelegate parser)
		{
			// Split keeps empty pieces, so "a;;b" passes "a", "" and "b" to the parser. Items for
			// which the parser returns false are dropped: for example, an int parser on "1;x;3"
			// yields 1 and 3.
			foreach (var str in values.Split(';'))
			{
				if (parser(str, out object parsed)) yield return parsed;
			}
		}

		private static bool TryCreateStringArray(IEnumerable values, FormattingDelegate formatter, out string result)
		{
			var builder = new StringBuilder();

			// first stays true until an item is seen, so it also records whether values was empty.
			var first = true;

			foreach (var item in values)
			{
				// A separator goes before every item except the first, so {a, b, c} builds
				// "a;b;c".
				if (!first)
				{
					builder.Append(';');
				}
				else
				{
					first = false;
				}

				var formatted = formatter(item);

				// A null from the formatter appends nothing, which leaves an empty slot between
				// separators.
				builder.Append(formatted);
			}

			result = builder.ToString();
			// Returns false only for an empty sequence, which lets the writers skip output
			// entirely.
			return !first;
		}

		#endregion
	}
}
