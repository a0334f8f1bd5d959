namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Data.Selections;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Contract for objects that define base table selections
	/// </summary>
	internal interface IBaseTableSelectionProvider
	{
		/// <summary>
		/// Gets the marking selection
		/// </summary>
		Selection MarkingSelection { get;  }
		/// <summary>
		/// Gets the list of marked items
		/// </summary>
		IndexSet MarkingIndexSet { get; }
		/// <summary>
		/// Gets the highlighting selection
		/// </summary>
		Selection HighlightingSelection { get; }
		/// <summary>
		/// Gets a value indicating whether all items in the set are marked
		/// </summary>
		bool AllItemsInSelectionAreMarked { get; }
	}
}
