using System;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// An identity for either a user or a certificate.
	/// </summary>
	internal abstract class SignerIdentity
	{
		internal abstract bool IsCertificateIdentity { get; }

		public abstract void Visit(Action<UserSignerIdentity> userIdentityAction, Action<CertificateSignerIdentity> certificateIdentityAction);

		public abstract JsonBundle ToBundle();
	}
}
