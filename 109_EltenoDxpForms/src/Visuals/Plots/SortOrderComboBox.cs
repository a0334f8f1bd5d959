using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Properties;


namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Converts between the SortByCategories enum and CategoryKey when used in a combobox
	/// </summary>
	internal class SortOrderComboBox : StreamingComboBox<CategoryKey, SortByCategories>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SortOrderComboBox()
		{			
		}

		/// <summary>
		/// Wether or not to clear the selection on non streaming updates
		/// </summary>
		protected override bool ClearSelectedForNonStreamingUpdates
		{
			// False keeps the current selection through non-streaming updates.
			get { return false; }
		}

		/// <summary>
		/// Text on the first item in the combobox(used to clear the ordering for combintion charts)
		/// </summary>
		protected override string DefaultItemText
		{
			// Comes from resources, so it follows the localized strings.
			get { return Resources.NoneString; }
		}
	}
}
