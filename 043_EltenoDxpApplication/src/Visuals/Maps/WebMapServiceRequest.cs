using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Represents a capabilities requests sent to a server.
	/// </summary>
	[EltenoInternal]
	[XmlType("Request")]
	public class WebMapServiceRequest
	{
		/// <summary>
		/// Specifies this classes memory footprint in the cache
		/// </summary>
		internal int ByteSize
		{
			get
			{
				// Each missing operation adds zero, so an empty request has size 0.
				return
					(this.GetMap?.ByteSize ?? 0) + (this.GetFeatureInfo?.ByteSize ?? 0);
			}
		}

		/// <summary>
		/// Gets or sets the supported formats.
		/// </summary>
		public WebMapServiceOperationType GetFeatureInfo { get; set; }

		/// <summary>
		/// Gets or sets the supported get map operation type.
		/// </summary>
		public WebMapServiceOperationType GetMap { get; set; }
	}
}
