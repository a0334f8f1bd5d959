using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.ClouderaHive.Properties;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive
{
    /// <summary>
    /// ClouderaHiveAuthenticationMethods
    /// </summary>
    internal sealed class ClouderaHiveAuthenticationMethods : DataAdapterAuthenticationMethods
    {
        /// <summary>
        /// No authentication
        /// </summary>
        public static readonly DataAdapterAuthenticationMethod NoAuthentication =
            None("0", () => Resources.NoAuthentication);

        /// <summary>
        /// Kerberos authentication..
        /// </summary>
        public static readonly DataAdapterAuthenticationMethod KerberosAuthentication =
            Windows("1", () => Resources.KerberosAuthentication);

        /// <summary>
        /// User name authentication
        /// </summary>
        public static readonly DataAdapterAuthenticationMethod UserNameAuthentication =
            Basic("2", () => Resources.UserNameAuthentication);

        /// <summary>
        /// User name password authentication
        /// </summary>
        public static readonly DataAdapterAuthenticationMethod UserNamePasswordAuthentication =
            Basic("3", () => Resources.UserNamePasswordAuthentication);

        /// <summary>
        /// User name password with SSL authentication
        /// </summary>
        public static readonly DataAdapterAuthenticationMethod UserNamePasswordWithSslAuthentication =
            Basic("4", () => Resources.UserNamePasswordWithSSLAuthentication);

        /// <summary>
        /// Constructor for ClouderaHiveAuthenticationMethods
        /// </summary>
        public ClouderaHiveAuthenticationMethods() : base(new[]
        {
            NoAuthentication, KerberosAuthentication, UserNameAuthentication, UserNamePasswordAuthentication,
            UserNamePasswordWithSslAuthentication
        })
        {
        }
    }
}
