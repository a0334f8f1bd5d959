namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Status result of a signature verification check
	/// </summary>
	internal enum SignatureStatus
	{
		/// <summary>
		/// The signature was present and verified.
		/// </summary>
		Signed,

		/// <summary>
		/// No signature was present.
		/// </summary>
		Unsigned,
		
		/// <summary>
		/// A signature was present but failed verification.
		/// </summary>
		Invalid,

		/// <summary>
		/// Verification could not reach a verdict.
		/// </summary>
		Unknown
	}
}
