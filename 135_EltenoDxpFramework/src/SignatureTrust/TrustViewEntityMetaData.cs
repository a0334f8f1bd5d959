/*
 * Read-only holder of an entity's name, icon, description and type display name for the trust
 * view; the constructor takes icon second, before description.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal class TrustViewEntityMetaData
	{
		private readonly string name;
		private readonly string description;
		private readonly string typeDisplayName;
		private readonly string icon;

		public TrustViewEntityMetaData(string name, string icon, string description, string typeDisplayName)
		{
			this.name = name;
			this.icon = icon;
			this.description = description;
			this.typeDisplayName = typeDisplayName;
		}

		public string Name => this.name;

		public string TypeDisplayName => this.typeDisplayName;

		public string Description => this.description;

		public string Icon => this.icon;
	}
}
