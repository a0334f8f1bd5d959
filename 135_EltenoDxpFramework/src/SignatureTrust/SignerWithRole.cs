using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// A signer together with the role it signed in. Trust is given per signer and role.
	/// </summary>
	internal sealed class SignerWithRole
	{
		private readonly SignerIdentity signer;
		private readonly AuthorRole authorRole;

		public SignerWithRole(SignerIdentity signer, AuthorRole authorRole)
		{
			this.signer = signer;
			this.authorRole = authorRole;
		}

		public SignerIdentity Signer => this.signer;

		public AuthorRole AuthorRole => this.authorRole;

		/// <summary>
		/// The signer and role as a bundle for the web view: the signer's own bundle under "Signer"
		/// and the role identifier under "RoleIdentifier"; <see cref="CreateFromBundle"/> reads it back.
		/// </summary>
		public JsonBundle ToBundle()
		{
			return new JsonBundle()
			{
				["Signer"] = this.signer?.ToBundle(),
				["RoleIdentifier"] = this.authorRole?.RoleIdentifier
			};
		}

		/// <summary>
		/// Reads a signer and role written by <see cref="ToBundle"/>: a certificate signer from its
		/// encoded certificate, a user signer from its user id and cluster id.
		/// </summary>
		public static SignerWithRole CreateFromBundle(JsonBundle bundle)
		{
			var signerBundle = bundle.GetBundle("Signer");
			SignerIdentity signer;
			if (signerBundle.GetBool("IsCertificateIdentity", false))
			{
				signer = new CertificateSignerIdentity(signerBundle.GetString("EncodedCertificate", null));
			}
			else
			{
				signerBundle.TryGetGuid("ClusterId", out var clusterId);
				signer = new UserSignerIdentity(signerBundle.GetString("UserId", null), clusterId);
			}

			return new SignerWithRole(signer, new AuthorRole(bundle.GetString("RoleIdentifier")));
		}

		public override bool Equals(object obj)
		{
			var other = obj as SignerWithRole;
			return other != null && Equals(this.signer, other.signer) && Equals(this.authorRole, other.authorRole);
		}

		public override int GetHashCode()
		{
			return 397 * (this.signer?.GetHashCode() ?? 0) + (this.authorRole?.GetHashCode() ?? 0);
		}
	}
}
