/*
 * Records the host name of the server a trust entry came from. It is built from the connectivity
 * service when online, and saved to and read from XML as an Origin element with a ServerHost
 * attribute. Equality compares host strings with EqualsOrdinal and the hash uses the same string,
 * so instances can serve as dictionary or set keys.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;
using System.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class ModsTrustServerOrigin
	{
		private readonly string serverHost;

		public ModsTrustServerOrigin(string serverHost)
		{
			this.serverHost = serverHost;
		}

		public string ServerHost
		{
			get
			{
				return serverHost;
			}
		}

		public static ModsTrustServerOrigin Create(ConnectivityService connectivityService)
		{
			if (!connectivityService.IsOnline)
			{
				// If we return null then a server origin won't be stored on disk, meaning there will not be a possibility to trust them later while offline.
				return null;
			}
			// Only the host part of the public endpoint URI is kept; scheme, port and path are
			// dropped.
			return new ModsTrustServerOrigin(connectivityService.Server.PublicEndpointUri.Host);
		}

		/// <summary>
		/// Returns null when the entry has no Origin child element; a missing ServerHost attribute
		/// is read as an empty string.
		/// </summary>
		public static ModsTrustServerOrigin Read(XmlNode entryElement)
		{
			XmlNode serverOriginElement = entryElement.SelectSingleNode("Origin");
			if (!(serverOriginElement is XmlElement xmlElement))
			{
				return null;
			}
			string serverHost = xmlElement.ReadAttribute("ServerHost", string.Empty);
			return new ModsTrustServerOrigin(serverHost);
		}

		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Origin");
			// An empty host is omitted, which Read turns back into an empty string.
			xmlWriter.WriteAttributeIfNotDefault("ServerHost", serverHost, string.Empty);
			xmlWriter.WriteEndElement();
		}

		public override bool Equals(object obj)
		{
			var otherOrigin = obj as ModsTrustServerOrigin;
			if (otherOrigin == null)
			{
				return false;
			}
			return this.serverHost.EqualsOrdinal(otherOrigin.serverHost);

		}

		public override int GetHashCode()
		{
			return serverHost.GetHashCode();
		}
	}
}
