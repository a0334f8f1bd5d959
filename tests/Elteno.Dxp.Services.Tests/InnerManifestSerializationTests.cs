/*
 * Builds an InnerManifest through its non-public constructor from a small XML document with no
 * web-socket setting, then round-trips it through BinaryFormatter. ClientWebSocketsMaxMessageSize
 * must equal the type's default both before and after, and the library versioning flag read from
 * the XML must survive.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.XPath;
using Xunit;

namespace Elteno.Dxp.Services.Tests
{
	public class InnerManifestSerializationTests
	{
		[Fact]
		public void StoredInnerManifestKeepsTheDefaultWebSocketMessageSize()
		{
			var document = new XPathDocument(new StringReader(
				"<inner-manifest><library><versioning><enabled>true</enabled></versioning></library></inner-manifest>"));
			// The constructor taking an XPathDocument is not public, so it is found by reflection
			// with its exact parameter list.
			var manifest = (InnerManifest)typeof(InnerManifest)
				.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(XPathDocument) }, null)
				.Invoke(new object[] { document });
			Assert.Equal(InnerManifest.DefaultWebSocketsMaxMessageSizePath, manifest.ClientWebSocketsMaxMessageSize);

			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, manifest);
				stream.Position = 0;
				var restored = (InnerManifest)formatter.Deserialize(stream);

				Assert.True(restored.LibraryVersioningEnabled);
				Assert.Equal(InnerManifest.DefaultWebSocketsMaxMessageSizePath, restored.ClientWebSocketsMaxMessageSize);
			}
		}
	}
}
