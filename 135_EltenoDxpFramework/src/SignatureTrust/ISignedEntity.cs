namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// <see cref="ITrustSignature"/>
	/// </summary>
	internal interface ISignedEntity 
	{
		/// <summary>
		/// <see cref="ITrustSignature"/>
		/// </summary>
		SignatureInfo SignatureInfo { get; }
	}
}
