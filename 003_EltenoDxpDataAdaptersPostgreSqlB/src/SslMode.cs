namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    /// <summary>
    /// Whether, and with what priority, a secure SSL/TLS connection is negotiated with the server
    /// (the libpq sslmode values). Adapter settings store the mode as its integer value.
    /// </summary>
    public enum SslMode
    {
        /// <summary>Only an unencrypted connection is tried.</summary>
        Disable,

        /// <summary>An unencrypted connection is tried first, then an SSL connection.</summary>
        Allow,

        /// <summary>An SSL connection is tried first, then an unencrypted connection.</summary>
        Prefer,

        /// <summary>Only an SSL connection is tried.</summary>
        Require,

        /// <summary>Only an SSL connection, with a server certificate signed by a trusted authority.</summary>
        VerifyCA,

        /// <summary>As VerifyCA, and the server host name must match the certificate.</summary>
        VerifyFull,

        /// <summary>Only an SSL connection is tried, and connecting fails when the server offers none
        /// (written as require).</summary>
        RequireOrThrow
    }
}
