using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Elteno.Dxp.Application.Visuals.Maps;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A WMS layer reads the service's capabilities document as WmsLayer.GetRawServiceData does;
	/// a version 1.3.0 service names the coordinate system of its bounding boxes in the CRS
	/// attribute, where version 1.1.1 uses SRS.
	/// </summary>
	public class WebMapServiceCapabilitiesTests
	{
		private const string Capabilities130 =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
			"<WMS_Capabilities version=\"1.3.0\" xmlns=\"http://www.opengis.net/wms\">" +
			"<Capability><Layer queryable=\"0\"><Title>Roads</Title>" +
			"<CRS>EPSG:4326</CRS><CRS>EPSG:3857</CRS>" +
			"<BoundingBox CRS=\"EPSG:3857\" minx=\"-20000\" miny=\"-10000\" maxx=\"20000\" maxy=\"10000\"/>" +
			"</Layer></Capability></WMS_Capabilities>";

		[Fact]
		public void BoundingBoxOfAVersion130Service_IsFoundByItsCrs()
		{
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreComments = true };
			WmsCapabilities capabilities;
			using (var reader = XmlReader.Create(new StringReader(Capabilities130), settings))
			{
				capabilities = (WmsCapabilities)new XmlSerializer(typeof(WmsCapabilitiesNewNamespace)).Deserialize(reader);
			}

			WebMapServiceBoundingBox box = capabilities.Capability.Layer.BoxForCrsCode("EPSG:3857");
			Assert.NotNull(box);
			Assert.Equal("EPSG:3857", box.Crs);
			Assert.Equal(-20000, box.MinX);
			Assert.Equal(10000, box.MaxY);
		}
	}
}
