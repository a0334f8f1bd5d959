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
        /// The returned array may be longer than the signature data, because GetBuffer returns the
        /// whole internal buffer.
        /// </summary>
        public override byte[] Sign(string manifest)
        {
            using (var chunks = trustService.Sign(manifest))
            {
                /*
				 * Using GetBuffer to avoid a temporary doubling of required (native) memory
				 * 
				 * We're guaranteed not to get hurt from the fact that the buffer may be too
				 * big, because the stream will not expand above the position where we stopped
				 * writing. (The Stream.Position is here the size of the data.)
				 * 
				 * (We could of course use chunks.ToArray(), which would be a safer approach.)
				 */
                return chunks.GetBuffer();
            }
        }
    }
}
