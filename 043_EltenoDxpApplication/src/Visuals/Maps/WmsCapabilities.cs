using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Class that represents a cacheable Web Map Service service
	/// </summary>
	[EltenoInternal]
	public class WmsCapabilities : IDataCacheValueType
	{
		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		public int ByteSize
		{
			get
			{
				// Version and each child are null-checked, so a partially parsed response still
				// gives a size.
				return Marshal.SizeOf(typeof(IntPtr)) * 6 + 2 * (this.Version != null ? this.Version.Length : 0) + (this.Service != null ? this.Service.ByteSize : 0) + (this.Capability != null ? this.Capability.ByteSize : 0);
			}
		}

		/// <summary>
		/// Gets or sets the capability of this service
		/// </summary>
		public WebMapServiceCapability Capability { get; set; }

		/// <summary>
		/// Gets a value indicating whether this service instance is immutable
		/// </summary>
		public bool Immutable
		{
			// Always true, telling the data cache that this value is not changed after it is
			// stored.
			get { return true; }
		}

		/// <summary>
		/// Gets or sets the service description
		/// </summary>
		public WebMapServiceService Service { get; set; }

		/// <summary>
		/// Specifies this classes memory footprint in the cache (inherited from IDataCacheValueType)
		/// </summary>
		public int SizeWithChildren
		{
			get
			{
				return this.ByteSize;
			}
		}

		/// <summary>
		/// Gets or sets the Version of the service
		/// </summary>
		[XmlAttribute("version")]
		public string Version { get; set; }
	}

	/// <summary>
	/// Class that represents a capabilities response from a WMS layer
	/// </summary>
	[EltenoInternal]
	[XmlRoot(ElementName = "WMT_MS_Capabilities")]
	[XmlType("WMT_MS_Capabilities")]
	public class WmsCapabilitiesOldNamespace : WmsCapabilities
	{
	}

	/// <summary>
	/// Class that represents a capabilities response from a WMS layer
	/// </summary>
	[EltenoInternal]
	[XmlRoot(ElementName = "WMS_Capabilities", Namespace = "http://www.opengis.net/wms")]
	[XmlType("WMS_Capabilities")]
	public class WmsCapabilitiesNewNamespace : WmsCapabilities
	{
	}
}
