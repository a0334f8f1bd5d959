/*
 * Certificate store for certificates that chain to a server-provided root: its name comes from the
 * root's origin, and it returns user certificates only for roots that are not marked as
 * additional.
 */
using System;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class ServerCertificateStore : CertificateStore
    {
        private readonly RootCertificateOrigin rootCertificateOrigin;

        public ServerCertificateStore(RootCertificateOrigin rootCertificateOrigin)
        {
            this.rootCertificateOrigin = rootCertificateOrigin;
        }

        public override string GetName()
        {
            return rootCertificateOrigin.GetName();
        }

        public override UserCertificate GetUserCertificate(byte[] rootCertificateBytes, byte[] certificateBytes)
        {
            // Roots marked as additional give no user certificate, so callers get null.
            if (rootCertificateOrigin.IsAdditionalRootCertificate)
            {
                return null;
            }

            return new UserCertificate(Convert.ToBase64String(rootCertificateBytes),
                Convert.ToBase64String(certificateBytes));
        }
    }
}
