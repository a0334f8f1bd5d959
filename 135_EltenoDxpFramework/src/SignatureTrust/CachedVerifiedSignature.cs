using System;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// A signature whose CMS structure and certificate have been verified.
	/// </summary>
	internal sealed class CachedVerifiedSignature
	{
		public CachedVerifiedSignature(DateTime signingTime, CachedVerifiedCertificate cachedVerifiedCertificate)
		{
			SigningTime = signingTime;
			CachedVerifiedCertificate = cachedVerifiedCertificate;
		}

		public DateTime SigningTime { get; }

		public CachedVerifiedCertificate CachedVerifiedCertificate { get; }
	}
}
