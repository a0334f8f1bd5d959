namespace Elteno.Dxp.Services
{
	/// <summary>
	/// The protocol named for <see cref="AuthenticationScheme.IntegratedWindowsAuthentication"/>;
	/// <see cref="None"/> for every other scheme, or when the manifest names no protocol.
	/// </summary>
	internal enum AuthenticationSchemeSubType
	{
		/// <summary>No protocol named.</summary>
		None,

		/// <summary>Kerberos.</summary>
		Kerberos,

		/// <summary>NTLM.</summary>
		Ntlm
	}
}
