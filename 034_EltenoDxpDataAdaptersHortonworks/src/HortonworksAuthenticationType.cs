namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
	/// <summary>
	/// Authentication type used for authentication with Hortonworks.
	/// </summary>
	internal enum HortonworksAuthenticationType
	{
		/// <summary>
		/// No authentication.
		/// </summary>
		NoAuthentication = 0,

		/// <summary>
		/// Kerberos authentication.
		/// </summary>
		Kerberos = 1,

		/// <summary>
		/// User name authentication.
		/// </summary>
		UserName = 2,

		/// <summary>
		/// User name and password authentication.
		/// </summary>
		UserNamePassword = 3,

        /// <summary>
        /// User name and password authentication over SSL.
        /// </summary>
        [System.Obsolete("Use UserNamePassword and the UseSsl flag instead.")]
        UserNamePasswordSsl = 4,

        /// <summary>
        /// Azure HD Insight authentication.
        /// </summary>
        AzureHdInsight = 6
    }
}
