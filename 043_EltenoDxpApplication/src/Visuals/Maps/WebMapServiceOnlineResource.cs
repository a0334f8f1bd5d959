using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Represents an online resource url.
	/// </summary>
	[EltenoInternal]
	[XmlType("OnlineResource")]
	public class WebMapServiceOnlineResource
	{
		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		public int ByteSize
		{
			get
			{
				var size = Marshal.SizeOf(typeof(IntPtr));
				// A null Url counts only the fixed per-object overhead.
				return size * 6 + 2 * (this.Url?.Length ?? 0);
			}
		}

		/// <summary>
		/// Gets or sets the url.
		/// </summary>
		[XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
		public string Url { get; set; }
	}
}
