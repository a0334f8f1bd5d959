using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// A legend url type.
	/// </summary>
	[EltenoInternal]
	[XmlType("LegendURL")]
	public class WebMapServiceLegendUrl
	{
		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		public int ByteSize
		{
			get
			{
				int size = Marshal.SizeOf(typeof(IntPtr));
				// Width and height are counted as two ints; Format is counted at 2 bytes per
				// character.
				return size * 6 + 2 * sizeof(int) + 2 * (this.Format?.Length ?? 0) + (this.OnlineResource?.ByteSize ?? 0);
			}
		}

		/// <summary>
		/// Gets or sets the format.
		/// </summary>
		public string Format { get; set; }

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		[XmlAttribute("height")]
		public int Height { get; set; }

		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		[XmlAttribute("width")]
		public int Width { get; set; }

		/// <summary>
		/// Gets or sets the online resource.
		/// </summary>
		public WebMapServiceOnlineResource OnlineResource { get; set; }
	}
}
