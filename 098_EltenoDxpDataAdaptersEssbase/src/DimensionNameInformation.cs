/*
 * Carries a dimension's name, alias, unique name and description as read-only strings, with each
 * null argument replaced by an empty string.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase
{
	internal sealed class DimensionNameInformation
	{
		public DimensionNameInformation(string name, string alias, string uniqueName, string description)
		{
			Name = name ?? string.Empty;
			Alias = alias ?? string.Empty;
			UniqueName = uniqueName ?? string.Empty;
			Description = description ?? string.Empty;
		}

		public string Name { get; private set; }

		public string Alias { get; private set; }

		public string UniqueName { get; private set; }

		public string Description { get; private set; }
	}
}
