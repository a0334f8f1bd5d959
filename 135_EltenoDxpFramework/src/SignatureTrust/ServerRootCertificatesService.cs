/*
 * Fetches the Elteno server CA root certificates and all trusted root certificates through
 * UserTrustService as JWK sets, and turns both into ServerRootCertificate lists. Create returns
 * null when offline, so this service exists only while connected.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    using System.Collections.Generic;

    using static UserTrustService;

    internal sealed class ServerRootCertificatesService : ServerRootCertificatesServiceBase
    {
        private readonly UserTrustService trustService;

        /// <summary>
        /// Private, so the only way to get an instance is through Create and its online check.
        /// </summary>
        private ServerRootCertificatesService()
        {
            trustService = new UserTrustService();
        }

        public static ServerRootCertificatesService Create(ConnectivityService connectivityService)
        {
            if (!connectivityService.IsOnline)
            {
                return null;
            }

            return new ServerRootCertificatesService();
        }

        private static List<ServerRootCertificate> GetRootCertificatesFromJwkSet(JwkSet jwkSet)
        {
            var res = new List<ServerRootCertificate>();
            foreach (var cert in jwkSet.Keys)
            {
                var certs = cert.X5C;
                // Only keys whose X5C chain holds exactly one certificate are taken; a key with
                // [leaf, root] (count 2) or an empty chain is skipped.
                if (certs.Count == 1)
                {
                    var rootCertificate = new ServerRootCertificate(certs[0]);
                    res.Add(rootCertificate);
                }
            }

            return res;
        }

        public override List<ServerRootCertificate> GetCertificateAuthorityRootCertificates()
        {
            var jwkSet = trustService.GetEltenoServerCaCerts();
            return GetRootCertificatesFromJwkSet(jwkSet);
        }

        public override List<ServerRootCertificate> GetAllTrustedRootCertificates()
        {
            var jwkSet = trustService.GetAllTrustedCaCerts();
            return GetRootCertificatesFromJwkSet(jwkSet);
        }
    }
}
