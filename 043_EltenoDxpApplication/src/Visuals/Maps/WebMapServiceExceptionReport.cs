using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Class that represents exceptions that can occur when interacting with a Web Map Service
	/// </summary>
	[EltenoInternal]
	[XmlRoot(ElementName = "ServiceExceptionReport")]
	[XmlType("ServiceExceptionReport")]
	public class WebMapServiceExceptionReport
	{
	  /// <summary>
	  /// The exceptions.
	  /// </summary>
		[XmlElement]
	public WebMapServiceServiceException[] ServiceException { get; set; }
	}
}
