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
