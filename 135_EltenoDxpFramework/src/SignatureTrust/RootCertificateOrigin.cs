/*
 * Records where a root certificate came from and derives two flags at construction. A null server
 * origin means the current server distributed the certificate, and it counts as issued by that
 * server only when it is also not an additional root certificate.
 */
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.SignatureTrust;

/// <summary>
/// Information about the origin for root certificates.
/// </summary>
internal sealed class RootCertificateOrigin
{
    public RootCertificateOrigin(RootCertificateServerOrigin? serverOrigin, bool isAdditionalRootCertificate)
    {
        this.serverOrigin = serverOrigin;
        this.isAdditionalRootCertificate = isAdditionalRootCertificate;
        // For example, origin null and additional false gives both derived flags true; origin null
        // and additional true gives distributed true and issued false; any non-null origin gives
        // both false.
        this.isDistributedByCurrentServer = this.serverOrigin is null;
        this.isIssuedByCurrentServer = this.isDistributedByCurrentServer && !this.isAdditionalRootCertificate;
    }

    public RootCertificateServerOrigin? ServerOrigin => this.serverOrigin;

    public bool IsAdditionalRootCertificate => this.isAdditionalRootCertificate;

    public bool IsDistributedByCurrentServer => this.isDistributedByCurrentServer;

    public bool IsIssuedByCurrentServer => this.isIssuedByCurrentServer;

    /// <summary>
    /// The name to display for the origin of a root certificate.
    /// </summary>
    public string GetName()
    {
        // Without a server origin, the name is the plain server store resource; otherwise the
        // server host is inserted into the offline store format string.
        if (this.serverOrigin is null)
            return Properties.Resources.SignatureTrust_ServerCertificateStore;

        return string.Format(Properties.Resources.SignatureTrust_ServerCertificateStoreOffline, this.serverOrigin.ServerHost);
    }

    private readonly RootCertificateServerOrigin? serverOrigin;
    private readonly bool isAdditionalRootCertificate;
    private readonly bool isDistributedByCurrentServer;
    private readonly bool isIssuedByCurrentServer;
}
