using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Generic operation type used for supported methods, format etc.
	/// </summary>
	[EltenoInternal]
	[XmlType]
	public class WebMapServiceOperationType
	{
		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		public int ByteSize
		{
			get
			{
				int size = Marshal.SizeOf(typeof(IntPtr));
				int totalLength = this.Format?.Sum(x => x.Length) ?? 0;
				// A null Format array adds nothing beyond the fixed overhead.
				return size * 6 + 2 * totalLength;
			}
		}

		/// <summary>
		/// Gets or sets the format.
		/// </summary>
		[XmlElement]
		public string[] Format { get; set; }
	}
}
