/*
 * Wraps one XML element so that values can be read from it by XPath, with a default returned when
 * the element is missing. The constructor reads the reader's current element into a document once.
 * Later calls query its root, using the namespace prefixes that were passed in. Each typed read
 * goes through ReadStringValue. The numeric and bool reads turn their default into XmlConvert text
 * and parse the result back, so a present element must hold text in that format.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks
{
	/// <summary>
	/// Extension of the normal XML reader to be able to get values at specific xpath. To be used in the XmlDeserialize method.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TaskXmlReader
	{
		/// <summary>
		/// Shared by every query, so XPath in any call may use only the prefixes registered in the
		/// constructor.
		/// </summary>
		private readonly XmlNamespaceManager nsm;
		private readonly XmlNode root;
		/// <summary>
		/// Creates an instance of TaskXmlReader.
		/// </summary>
		/// <param name="namespaces">The namespaces in the xml.</param>
		public TaskXmlReader(XmlReader reader, params KeyValuePair<string, string>[] namespaces)
		{
			// Takes the reader's current node with all its markup and moves the reader past it.
			string readerXml = reader.ReadOuterXml();
			XmlDocument doc = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(readerXml);
			XmlNamespaceManager tempnsm = new XmlNamespaceManager(doc.NameTable);
			foreach (KeyValuePair<string, string> prefixAndURI in namespaces)
				tempnsm.AddNamespace(prefixAndURI.Key, prefixAndURI.Value);
			nsm = tempnsm;
			root = doc.DocumentElement;

			// A document with no root element cannot be queried by any later call, so construction
			// fails here instead.
			if (root == null)
			{
				throw new XmlException(Localization.FormatInvariant("Invalid xml format."));
			}
		}

		public bool HasElement(string elementXpath)
		{
			// Gives false when the XPath matches nothing or matches a node that is not an element,
			// such as an attribute.
			return root.SelectSingleNode(elementXpath, nsm) is XmlElement;
		}

		public string ReadStringValue(string elementXpath, string defaultValue)
		{
			XmlElement element = root.SelectSingleNode(elementXpath, nsm) as XmlElement;

			if (element != null)
				return XmlStringConvert.Decode(element.InnerText);

			return defaultValue;
		}

		public T ReadEnum<T>(string elementXpath, T defaultValue)
		{
			// The default goes in as its name, so a missing element parses back to the same value.
			string valueAsString = ReadStringValue(elementXpath, defaultValue.ToString());

			// This covers an element that is present but empty, which then yields the default
			// instead of reaching Enum.Parse.
			if (string.IsNullOrEmpty(valueAsString))
				return defaultValue;

			// The match is case-sensitive. A name that is not a member of T throws instead of
			// returning the default.
			return (T)Enum.Parse(typeof(T), valueAsString);
		}

		public bool ReadBool(string elementXpath, bool defaultValue)
		{
			return XmlConvert.ToBoolean(ReadStringValue(elementXpath, XmlConvert.ToString(defaultValue)));
		}

		public List<T> ReadList<T>(string elementXpath, Func<string, T> parser, List<T> defaultValue)
		{
			// A missing parent gives back the caller's list object itself. A parent with no
			// children gives a new empty list.
			XmlElement parentElement = root.SelectSingleNode(elementXpath, nsm) as XmlElement;
			if (parentElement == null)
				return defaultValue;

			List<T> returnList = new List<T>(parentElement.ChildNodes.Count);
			// Each child node is cast to XmlElement, so the parent must hold only element
			// children.
			foreach (XmlElement element in parentElement.ChildNodes)
			{
				returnList.Add(parser(element.InnerText));
			}
			return returnList;
		}

		public decimal ReadDecimal(string elementXpath, decimal defaultValue)
		{
			return XmlConvert.ToDecimal(ReadStringValue(elementXpath, XmlConvert.ToString(defaultValue)));
		}

		public double ReadDouble(string elementXpath, double defaultValue)
		{
			return XmlConvert.ToDouble(ReadStringValue(elementXpath, XmlConvert.ToString(defaultValue)));
		}

		public int ReadInt32(string elementXpath, int defaultValue)
		{
			return XmlConvert.ToInt32(ReadStringValue(elementXpath, XmlConvert.ToString(defaultValue)));
		}
	}
}
