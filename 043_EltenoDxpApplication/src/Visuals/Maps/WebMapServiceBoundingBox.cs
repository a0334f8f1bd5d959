using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// A bounding box in a given coordinate reference system.
	/// </summary>
	[EltenoInternal]
	[XmlType("BoundingBox")]
	public class WebMapServiceBoundingBox
	{
		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		public int ByteSize
		{
			get
			{
				var size = Marshal.SizeOf(typeof(IntPtr));
				// Six doubles are counted with the coordinates; a 64-bit box with Crs "EPSG:3857"
				// gives 48 + 48 + 18 = 114.
				return size * 6 + 6 * sizeof(double) + 2 * (this.Crs?.Length ?? 0);
			}
		}

		/// <summary>
		/// Gets or sets the crs code of the bounding box.
		/// </summary>
		[XmlAttribute("SRS")]
		public string Crs { get; set; }

		/// <summary>
		/// Gets or sets the crs code when given in the CRS attribute.
		/// </summary>
		[XmlAttribute("CRS")]
		public string CrsAttribute
		{
			get { return null; }
			set { if (value != null) this.Crs = value; }
		}

		/// <summary>
		/// Gets or sets the maximum x coordinate.
		/// </summary>
		[XmlAttribute("maxx")]
		public double MaxX { get; set; }

		/// <summary>
		/// Gets or sets the maximum y coordinate.
		/// </summary>
		[XmlAttribute("maxy")]
		public double MaxY { get; set; }

		/// <summary>
		/// Gets or sets the minimum x coordinate.
		/// </summary>
		[XmlAttribute("minx")]
		public double MinX { get; set; }

		/// <summary>
		/// Gets or sets the minimum y coordinate.
		/// </summary>
		[XmlAttribute("miny")]
		public double MinY { get; set; }

		/// <summary>
		/// Gets or sets the x resolution.
		/// </summary>
		[XmlAttribute("resx")]
		public double ResX { get; set; }

		/// <summary>
		/// Gets or sets the y resolution.
		/// </summary>
		[XmlAttribute("resy")]
		public double ResY { get; set; }
	}
}
