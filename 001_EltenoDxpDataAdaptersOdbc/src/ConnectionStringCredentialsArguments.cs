using System;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Specifies the type of credentials to set on a connection string.
    /// </summary>
    [Flags]
    public enum ConnectionStringCredentialsArguments {

        /// <summary>
        /// No credentials.
        /// </summary>
        None = 0,

        /// <summary>
        /// User id.
        /// </summary>
        UserId = 1,

        /// <summary>
        /// Password.
        /// </summary>
        Password = 2,

        /// <summary>
        /// Username and password.
        /// </summary>
        UsernameAndPassword = UserId | Password,
    }
}
