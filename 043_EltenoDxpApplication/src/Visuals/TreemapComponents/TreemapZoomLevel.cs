/*
 * Holds one level of a treemap zoom path: a name, a value, the CategoryKey path to that level and
 * whether it is the current level. All of these are set once in the constructor.
 */
namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	using Elteno.Dxp.Data;

	internal class TreemapZoomLevel
	{
		private string name;
		private string value;
		private CategoryKey path;
		private bool isCurrent;

		public string Name => this.name;

		public string Value => this.value;

		public CategoryKey Path => this.path;

		public bool IsCurrent => this.isCurrent;

		public TreemapZoomLevel(string name, string value, CategoryKey path, bool isCurrent)
		{
			this.name = name;
			this.value = value;
			this.path = path;
			this.isCurrent = isCurrent;
		}
	}
}
