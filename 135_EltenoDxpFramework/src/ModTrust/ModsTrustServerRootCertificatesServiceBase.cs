/*
 * Abstract source of server root certificates: certificate-authority roots, and all trusted roots.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ModTrust
{
    abstract class ModsTrustServerRootCertificatesServiceBase
	{
		public abstract List<ModsTrustServerRootCertificate> GetCertificateAuthorityRootCertificates();
		public abstract List<ModsTrustServerRootCertificate> GetAllTrustedRootCertificates();
	}
}
