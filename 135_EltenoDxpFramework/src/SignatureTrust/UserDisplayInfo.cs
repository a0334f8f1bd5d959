/*
 * Read-only set of strings used to show a user: a display name, a composite name and an email
 * address, each kept exactly as passed in.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal class UserDisplayInfo
	{
		private readonly string displayName;
		private readonly string compositeName;
		private readonly string email;

		public UserDisplayInfo(string displayName, string compositeName, string email)
		{
			this.displayName = displayName;
			this.compositeName = compositeName;
			this.email = email;
		}


		public string DisplayName => this.displayName;

		public string CompositeName => this.compositeName;

		public string Email => this.email;
	}
}
