/*
 * Identifies by host name the server a root certificate came from, and reads and writes that host
 * as an Origin XML element for the offline cache. Equality and hashing are ordinal on the host
 * string.
 */
using System.Xml;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust;

/// <summary>
/// Information identifying a server a root certificate originates from.
/// </summary>
internal sealed class RootCertificateServerOrigin
{
    private readonly string serverHost;

    public RootCertificateServerOrigin(string serverHost)
    {
        this.serverHost = serverHost;
    }

    public string ServerHost => this.serverHost;

    /// <summary>
    /// Offline there is no current server to name, so null is returned; online, the host of the
    /// server's public URI is used.
    /// </summary>
    public static RootCertificateServerOrigin? Create(ConnectivityService connectivityService)
    {
        if (!connectivityService.IsOnline)
        {
            return null;
        }

        return new RootCertificateServerOrigin(connectivityService.ServerPublicUri.Host);
    }

    /// <summary>
    /// A missing Origin child returns null, while an Origin element without a ServerHost attribute
    /// yields an origin with an empty host.
    /// </summary>
    public static RootCertificateServerOrigin? Read(XmlNode entryElement)
    {
        XmlElement? originElement = entryElement.SelectSingleNode("Origin") as XmlElement;
        if (originElement == null)
        {
            return null;
        }

        return new RootCertificateServerOrigin(
            originElement.ReadAttribute("ServerHost", string.Empty));
    }

    public void Write(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("Origin");
        // An empty host writes no attribute, and Read turns the missing attribute back into an
        // empty string, so the round trip keeps the value.
        xmlWriter.WriteAttributeIfNotDefault("ServerHost", this.serverHost, string.Empty);
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Hosts are compared ordinally and case-sensitively, so hosts that differ only in case are
    /// different origins; GetHashCode uses the same ordinal rule.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is not RootCertificateServerOrigin other)
            return false;

        return this.serverHost.EqualsOrdinal(other.serverHost);
    }

    public override int GetHashCode()
    {
        return this.serverHost.GetHashCodeOrdinal();
    }
}
