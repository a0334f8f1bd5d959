namespace Elteno.Dxp.Data.Adapters.Impala
{
    /// <summary>
    /// The authentication methods supported when connecting to Impala.
    /// </summary>
    internal enum ImpalaAuthenticationType
    {
        /// <summary>
        /// The order of members sets their numeric values; reordering changes any stored or
        /// compared numbers.
        /// </summary>
        NoAuthentication,
        KerberosAuthentication,
        UserNameAuthentication,
        UserNamePasswordAuthentication
    }

    /// <summary>
    /// The transport types supported when connecting to Impala.
    /// </summary>
    internal enum ImpalaTransportType
    {
        /// <summary>
        /// Sasl and Http share this enum with Binary, so each connection uses exactly one transport
        /// type.
        /// </summary>
        Binary,
        Sasl,
        Http
    }
}
