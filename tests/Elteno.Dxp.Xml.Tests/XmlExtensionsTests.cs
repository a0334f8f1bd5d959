/*
 * Tests the XmlWriter and XmlElement extension helpers by writing values under a root element,
 * parsing the text again and reading them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Xml;
using Xunit;

namespace Elteno.Dxp.Xml.Tests
{
	public class XmlExtensionsTests
	{
		/// <summary>
		/// The callback writes inside a "root" element, and the text is reloaded through
		/// XmlDocument, so the readers see XML that has passed a real parse.
		/// </summary>
		private static XmlElement Write(Action<XmlWriter> write)
		{
			var text = new StringWriter();
			using (var writer = XmlWriter.Create(text))
			{
				writer.WriteStartElement("root");
				write(writer);
				writer.WriteEndElement();
			}
			var document = new XmlDocument();
			document.LoadXml(text.ToString());
			return document.DocumentElement;
		}

		[Fact]
		public void ValuesThatXmlCanNotHoldRoundTripThroughTheEncoding()
		{
			var values = new[] { "a\u0001b", "_x0041_", "plain" };
			// The entry with the empty key is expected to be dropped, as the dictionary assertion
			// below shows.
			var dictionary = new Dictionary<string, string> { { "key\u0002", "value_x" }, { "", "dropped" } };

			var root = Write(writer =>
			{
				writer.WriteArrayAttribute("items", values, o => (string)o);
				writer.WriteArrayAttribute("none", new string[0], o => (string)o);
				writer.WriteAttributeIfNotDefault("flag", true, false);
				writer.WriteArrayElement("list", new[] { 1, 2, 3 }, o => o.ToString());
				// The same empty attribute is written twice without error, and "none" is absent
				// afterwards, so an empty array writes no attribute at all.
				writer.WriteArrayAttribute("none", new string[0], o => (string)o);
				writer.WriteStringDictionary("dict", "item", dictionary);
			});

			Assert.Equal(values, root.ReadArrayAttribute("items", (string s, out object r) => { r = s; return true; }).Cast<string>());
			Assert.Equal(new object[] { 1, 2, 3 }, root.ReadArrayElement("list", (string s, out object r) => { r = int.Parse(s); return true; }));
			Assert.False(root.HasAttribute("none"));
			Assert.Equal(new Dictionary<string, string> { { "key\u0002", "value_x" } }, root.ReadStringDictionary("dict/item"));
			Assert.True(root.ReadAttribute("flag", false));
		}

		[Fact]
		public void RequiredValuesThatAreMissingAreRefused()
		{
			var root = Write(writer => writer.WriteAttributeString("id", ""));

			// An empty attribute is refused as a Guid, just like a missing element.
			Assert.Throws<InvalidOperationException>(() => root.ReadAttributeGuid("id"));
			Assert.Throws<InvalidOperationException>(() => root.ReadElementGuid("missing"));
			Assert.Throws<InvalidOperationException>(() => root.SelectRequiredElement("missing"));
			Assert.Equal("default", root.ReadElementString("missing", "default"));
			Assert.Empty(root.ReadArrayElement("missing", (string s, out object r) => { r = s; return true; }));
		}
	}
}
