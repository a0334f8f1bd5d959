using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// The persistence scope of a preference, whether it should be synchronized with
	/// the server or not.
	/// </summary>
    [ApiVersion("2.0")]
    public enum PreferencePersistenceScope
    {
        /// <summary>
        /// The preference will only be kept on the client.
        /// </summary>
        [ApiVersion("2.0")]
	    Local,

        /// <summary>
        /// The preference will be synchronized with the server.
        /// </summary>
        [ApiVersion("2.0")]
        Server
    }
}
