/*
 * Declares internal enumerations that list the choices of Thrift transport, authentication method
 * and target system for the Spark SQL adapter.
 */
namespace Elteno.Dxp.Data.Adapters.SparkSql
{
    internal enum SparkSqlThriftTransportType
    {
        Default,
        Binary,
        Sasl,
        Http
    }

    internal enum SparkSqlAuthenticationType
    {
        NoAuthentication,
        KerberosAuthentication,
        UserNameAuthentication,
        /// <remarks>Only use for serialization.</remarks>
        [System.Obsolete("Only to be used for serialization.")]
        UserNamePasswordAuthentication,
        /// <remarks>Only use for serialization.</remarks>
        [System.Obsolete("Only to be used for serialization.")]
        UserNamePasswordAuthenticationSsl,
        /// <summary>
        /// Unlike the two members above, this one carries no Obsolete attribute, so code can
        /// reference it without an obsolete warning.
        /// </summary>
        UserNamePasswordAuthentication2,
        WindowsAzureHDInsightService
    }

    internal enum SparkSqlSystem
    {
        SparkSql,
        SnappyData
    }
}
