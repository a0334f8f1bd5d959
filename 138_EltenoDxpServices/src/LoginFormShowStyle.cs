namespace Elteno.Dxp.Services
{
	/// <summary>
	/// When the client shows its login dialog, as the server manifest's client-login/show-login-dialog says.
	/// </summary>
	internal enum LoginFormShowStyle
	{
		/// <summary>Shown unless the user chose to sign in automatically.</summary>
		Standard,

		/// <summary>Always shown.</summary>
		Always,

		/// <summary>Never shown; the saved or integrated sign-in is used.</summary>
		Never
	}
}
