using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// The role in which an author signed an entity, identified by a string shared with the server.
	/// </summary>
	internal sealed class AuthorRole
	{
		public static readonly AuthorRole Developer = new AuthorRole("Developer");
		public static readonly AuthorRole Configurator = new AuthorRole("Configurator");
		public static readonly AuthorRole DataScience = new AuthorRole("DataScience");

		private readonly string roleIdentifier;

		public AuthorRole(string roleIdentifier)
		{
			this.roleIdentifier = roleIdentifier;
		}

		public string RoleIdentifier => this.roleIdentifier;

		public override bool Equals(object obj)
		{
			var other = obj as AuthorRole;
			return other != null && this.roleIdentifier.EqualsOrdinal(other.roleIdentifier);
		}

		public override int GetHashCode()
		{
			return this.roleIdentifier.GetHashCodeOrdinal();
		}

		public override string ToString()
		{
			return this.roleIdentifier;
		}
	}
}
