/*
 * Abstract source of the two root certificate lists passed to RootCertificatesOfflineCache.Update.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal abstract class ServerRootCertificatesServiceBase
    {
        public abstract List<ServerRootCertificate> GetCertificateAuthorityRootCertificates();
  
        public abstract List<ServerRootCertificate> GetAllTrustedRootCertificates();
    }
}
