using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// A single exception reported by a Web Map Service.
	/// </summary>
	[EltenoInternal]
	[XmlType("ServiceException")]
	public class WebMapServiceServiceException
	{
		/// <summary>
		/// Gets or sets the exception code.
		/// </summary>
		[XmlAttribute("code")]
		public string Code { get; set; }

		/// <summary>
		/// Gets or sets the exception message.
		/// </summary>
		[XmlText]
		public string Value { get; set; }
	}
}
