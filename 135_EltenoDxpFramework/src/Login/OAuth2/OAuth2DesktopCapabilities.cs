using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
    /// <summary>
    /// Capabilities for OAuth2 when executing within the Elteno desktop client.
    /// </summary>
    internal class OAuth2DesktopCapabilities : IOAuth2Capabilities
    {
        /// <summary>
        /// Gets a value indicating whether the client is a public client (as opposed to a confidential client).
        /// </summary>
        /// <remarks>
        /// Always returns <c>true</c>, as Elteno client should always use the flow PKCE with a public client-id.
        /// </remarks>
        public bool IsPublicClient => true;
    }
}
