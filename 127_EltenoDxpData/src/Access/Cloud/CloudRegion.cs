/*
 * Holds a cloud region's name and display name; ToString shows them as "DisplayName (Name)".
 */
namespace Elteno.Dxp.Data.Access.Cloud
{
	internal sealed class CloudRegion
	{
		public string Name { get; }

		public string DisplayName { get; }

		public CloudRegion(string name, string displayName)
		{
			Name = name;
			DisplayName = displayName;
		}

		public override string ToString()=> $"{DisplayName} ({Name})";
	}
}
