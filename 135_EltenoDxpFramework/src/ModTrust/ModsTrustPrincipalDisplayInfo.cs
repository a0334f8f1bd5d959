/*
 * Immutable holder for a principal's display name, composite name and email, which
 * ModsTrustSignerDisplayNameFormatter.Format reads to build signer display text; values are stored
 * as given, with no checks.
 */
namespace Elteno.Dxp.Framework.ModTrust
{
	internal class ModsTrustPrincipalDisplayInfo
	{
		private readonly string displayName;
		private readonly string compositeName;
		private readonly string email;

		public ModsTrustPrincipalDisplayInfo(string displayName, string compositeName, string email)
		{
			this.displayName = displayName;
			this.compositeName = compositeName;
			this.email = email;
		}

		public string DisplayName
		{
			get { return this.displayName; }
		}

		public string CompositeName
		{
			get { return this.compositeName; }
		}

		public string Email
		{
			get { return this.email; }
		}
	}
}
