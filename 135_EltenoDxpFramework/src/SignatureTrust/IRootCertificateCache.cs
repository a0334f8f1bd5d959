using System.Collections.Generic;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Provide access to add-ins that supply additional root certificates.
    /// </summary>
    internal interface IRootCertificateCache
    {
        /// <summary>
        /// Return all known root certificates, including those from add-ins.
        /// </summary>
        /// <returns>All known root certificates, including those from add-ins.</returns>
        IDictionary<ServerRootCertificate, RootCertificateOrigin> GetRootCertificates();
    }
}
