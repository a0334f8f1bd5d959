using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// The user and server a trust entry came from. Both values are written only when they are not
	/// empty.
	/// </summary>
	internal sealed class TrustOrigin
	{
		private readonly string userName;
		private readonly string serverHost;

		public TrustOrigin(string userName, string serverHost)
		{
			this.userName = userName;
			this.serverHost = serverHost;
		}

		public string ServerHost => this.serverHost;

		public string UserName => this.userName;

		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("ModTrustee");
			xmlWriter.WriteAttributeIfNotDefault("UserName", this.userName, string.Empty);
			xmlWriter.WriteAttributeIfNotDefault("ServerHost", this.serverHost, string.Empty);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// A missing ModTrustee element gives null, which is how entries without an origin
		/// round-trip. Missing attributes become empty strings.
		/// </summary>
		public static TrustOrigin Read(XmlNode entryElement)
		{
			var trustOriginElement = entryElement.SelectSingleNode("ModTrustee") as XmlElement;
			if (trustOriginElement == null)
			{
				return null;
			}

			string userName = trustOriginElement.ReadAttribute("UserName", string.Empty);
			string serverHost = trustOriginElement.ReadAttribute("ServerHost", string.Empty);
			return new TrustOrigin(userName, serverHost);
		}
	}
}
