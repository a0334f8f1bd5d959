using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// Read-only view of the trust settings taken from preferences.
	/// </summary>
	internal interface IModsTrustPreferences
	{
		/// <summary>
		/// The <see cref="ApplicationProperty.ModsTrustSignerDisplayNameTemplates"/> in preferences.
		/// </summary>
		string[] SignerDisplayNameTemplates { get; }


		/// <summary>
		/// The <see cref="ApplicationProperty.ModsTrustRequireValidSignatureToAllowTrust"/> in preferences.
		/// </summary>
		bool RequireValidSignatureToAllowTrust { get; }
	}
}
