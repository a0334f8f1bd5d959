using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// This class and it's sub classes is used to generate an XML representation of a capabilities request response from a WMS layer.
	/// It's a custom class as it does not match the specifications correctly.
	/// </summary>
	[EltenoInternal]
	[XmlType("Layer")]
	public class WebMapServiceLayerDescription
	{		
		/// <summary>
		/// The supported crs codes, same as SRS. Only one of SRS or Crs will be generated per layer.
		/// </summary>
		[XmlElement("CRS")]
		public string[] Crs { get; set; }

		/// <summary>
		/// Gets or sets a fixed height if specified.
		/// </summary>
		[XmlAttribute("fixedHeight")]
		public int FixedHeight { get; set; }

		/// <summary>
		/// Gets or sets a fixed width if specified.
		/// </summary>
		[XmlAttribute("fixedWidth")]
		public int FixedWidth { get; set; }

		/// <summary>
		/// Gets or sets the bounding box in the lon lat coordinate system.
		/// </summary>
		[XmlElement("LatLonBoundingBox")]
		public WebMapServiceBoundingBox LatLonBoundingBox { get; set; }

		/// <summary>
		/// Gets or sets the layer description that contains sublayers.
		/// </summary>
		[XmlElement]
		public WebMapServiceLayerDescription[] Layer { get; set; }

		/// <summary>
		/// Gets or sets a machine readable name string.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the abstract of the layer.
		/// </summary>
		public string Abstract { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the layer is queryable.
		/// </summary>
		[XmlIgnore]
		public int Queryable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the layer is queryable.
		/// </summary>
		[XmlAttribute("queryable")]
		public bool IsQueryable
		{
			get
			{
				// Any non-zero Queryable value reads as true.
				return Convert.ToBoolean(this.Queryable);
			}

			set
			{
				// True is stored as 1 and false as 0.
				this.Queryable = Convert.ToInt16(value);
			}
		}

		/// <summary>
		/// The styles for this layer.
		/// </summary>
		[XmlElement]
		public WebMapServiceStyle[] Style { get; set; }

		/// <summary>
		/// The supported srs codes.
		/// </summary>
		[XmlElement("SRS")]
		public string[] Srs { get; set; }

		/// <summary>
		/// Gets or sets a human readable string in Title As written in the WMS capabilities request: "Layer descriptions that does not have has had a name will have an empty title".
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the bounding boxes in local crs representations.
		/// </summary>
		[XmlElement]
		public WebMapServiceBoundingBox[] BoundingBox { get; set; }

		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		internal int ByteSize
		{
			get
			{
				var size = Marshal.SizeOf(typeof(IntPtr));

				// The estimate recurses through every sublayer, so its cost grows with the depth
				// and width of the layer tree.
				return size * 6 + 16 +
					   2 * (this.Name?.Length ?? 0)
			   + 2 * (this.Title?.Length ?? 0)
			   + (this.Style?.Sum(s => s.ByteSize) ?? 0)
			   + 2 * (this.Srs?.Sum(x => x.Length) ?? 0)
			   + 2 * (this.Crs?.Sum(x => x.Length) ?? 0)
			   + (this.LatLonBoundingBox?.ByteSize ?? 0)
			   + (this.BoundingBox?.Sum(b => b.ByteSize) ?? 0)
			   + (this.Layer?.Sum(l => l.ByteSize) ?? 0);
			}
		}

		/// <summary>
		/// Gets the sublayers or an empty array.
		/// </summary>
		internal WebMapServiceLayerDescription[] Sublayers
		{
			get
			{
				return this.Layer ?? Array.Empty<WebMapServiceLayerDescription>();
			}
		}

		/// <summary>
		/// Gets the supported srs as an array regardless if they are in CRS or SRS.
		/// </summary>
		internal string[] SupportedCrsCodes
		{
			get
			{
				// When both lists are present, Srs wins and Crs is ignored.
				return this.Srs ?? this.Crs ?? Array.Empty<string>();
			}
		}

		/// <summary>
		/// Gets the bounding box for the specified crs.
		/// </summary>
		/// <param name="crsCode">The crs to retrieve the bounding box for.</param>
		/// <returns>The bounding box, or null if it cannot be retrieved.</returns>
		internal WebMapServiceBoundingBox BoxForCrsCode(string crsCode)
		{
			// The match is an exact, case-sensitive comparison, and a box with a null Crs throws
			// here.
			var localBox = this.BoundingBox?.FirstOrDefault(x => x.Crs.EqualsOrdinal(crsCode));

			// The lat/lon box is used as a fallback only for "EPSG:4326" when no local box for
			// that code exists.
			if (localBox == null && crsCode.EqualsOrdinal("EPSG:4326"))
			{
				return this.LatLonBoundingBox;
			}

			return localBox;
		}
	}
}
