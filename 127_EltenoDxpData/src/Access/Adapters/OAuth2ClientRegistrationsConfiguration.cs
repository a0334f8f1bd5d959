using System.Xml.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// A registration entry.
	/// </summary>
	[EltenoInternal]
	public sealed class OAuth2ClientRegistrationElement
	{
		/// <summary>
		/// Gets or sets the issuer URL as an attribute (expected).
		/// </summary>
		[XmlAttribute("issuer")]
		public string Issuer { get; set; }

		/// <summary>
		/// Gets or sets the client information as an element (expected).
		/// </summary>
		[XmlElement("client-information")]
		public string ClientInformation { get; set; }
	}

	/// <summary>
	/// Defines the machine configuration for OAuth2 <a href="https://tools.ietf.org/html/rfc7591">dynamic client registrations</a>.
	/// </summary>
	[XmlType("registrations")]
	[EltenoInternal]
	public sealed class OAuth2ClientRegistrationsConfiguration
	{
		/// <summary>
		/// Gets or sets the registration entries.
		/// </summary>
		[XmlElement("registration")]
		public OAuth2ClientRegistrationElement[] Registrations { get; set; }
	}
}
