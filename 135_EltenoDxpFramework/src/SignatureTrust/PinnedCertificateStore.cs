/*
 * A certificate store that only supplies a display name from the resources; it never returns a
 * user certificate, whatever bytes it is given.
 */
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// This class represents a pinned certificate store.
    /// </summary>
    internal sealed class PinnedCertificateStore : CertificateStore
    {
        public override string GetName()
        {
            return Properties.Resources.PinnedCertificateStore_Name;
        }

        public override UserCertificate? GetUserCertificate(byte[] rootCertificateBytes, byte[] certificateBytes)
        {
            return null;
        }
    }
}
