using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Information about what formats the exception is available in.
	/// </summary>
	[EltenoInternal]
	public class WebMapServiceException
	{
		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		public int ByteSize
		{
			get
			{
				// The pointer size is 4 or 8 bytes depending on whether the process is 32-bit or
				// 64-bit.
				int size = Marshal.SizeOf(typeof(IntPtr));
				int totalLength = this.Format?.Sum(x => x.Length) ?? 0;
				// Strings are counted at 2 bytes per character. For example, 64-bit with
				// "text/xml" gives 8*6 + 2*8 = 64.
				return size * 6 + 2 * totalLength;
			}
		}

		/// <summary>
		/// Gets or sets format of the exception.
		/// </summary>
		[XmlElement]
		public string[] Format { get; set; }
	}
}
