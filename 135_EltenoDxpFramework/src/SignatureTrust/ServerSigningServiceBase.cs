/*
 * Abstract signer turning a manifest string into signature bytes.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal abstract class ServerSigningServiceBase
    {
        public abstract byte[] Sign(string manifest);
    }
}
