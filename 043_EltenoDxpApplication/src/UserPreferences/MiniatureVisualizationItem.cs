using Elteno.Dxp.Application.Visuals.Miniatures;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// A miniature visualization type with the title it is shown with, as listed by
	/// <see cref="VisualizationPreferences.AvailableMiniatureVisualizations"/>.
	/// </summary>
	internal sealed class MiniatureVisualizationItem
	{
		/// <summary>
		/// Creates the item.
		/// </summary>
		public MiniatureVisualizationItem(MiniatureVisualizationType miniatureVisualizationType, string title)
		{
			MiniatureVisualizationType = miniatureVisualizationType;
			Title = title;
		}

		/// <summary>
		/// Gets the miniature visualization type.
		/// </summary>
		public MiniatureVisualizationType MiniatureVisualizationType { get; }

		/// <summary>
		/// Gets the title of the type.
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// Gets the title, as shown in a list.
		/// </summary>
		public override string ToString()
		{
			return Title;
		}
	}
}
