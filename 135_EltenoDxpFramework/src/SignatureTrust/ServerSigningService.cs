using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class ServerSigningService : ServerSigningServiceBase
    {
        private readonly UserTrustService trustService;

        public ServerSigningService()
        {
            trustService = new UserTrustService();
        }

        /// <summary>
        /// The returned array holds exactly the signature data.
        /// </summary>
        public override byte[] Sign(string manifest)
        {
            using (var chunks = trustService.Sign(manifest))
            {
                // ChunkedMemoryStream keeps its data in blocks, so there is no single
                // internal buffer to hand out; the data is copied into one array.
                return chunks.ToArray();
            }
        }
    }
}
