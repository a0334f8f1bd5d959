namespace Elteno.Dxp.Data.Adapters.Redshift.Authentication
{
    /// <summary>
    /// The available authentication methods 
    /// </summary>
    internal enum RedshiftAuthenticationMethod
    {
        /// <summary>
        /// Standard database username and password authentication
        /// </summary>
        Standard, 
        /// <summary>
        /// AWS profile and optional username and password authentication
        /// </summary>
        AwsProfile, 
        /// <summary>
        /// AWS IAM credentials authentication
        /// </summary>
        AwsIamCredentials, 
        /// <summary>
        /// Active Directory Federation Services authentication
        /// </summary>
        Adfs, 
        /// <summary>
        /// Azure Active Directory authentication
        /// </summary>
        AzureAd, 
        /// <summary>
        /// Okta authentication
        /// </summary>
        Okta, 
        /// <summary>
        /// PingFederate authentication
        /// </summary>
        PingFederate
    }
}
