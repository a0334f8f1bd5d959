using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Provides string serialization constants for the PromptDefinition types.
	/// </summary>
	[DataAccessApi]
	public enum PromptType {
		///<summary>
		/// The prompt asks the user for a range of values in the form of a lower bound value and an upper bound value.
		///</summary>
		Range,
		/// <summary>
		/// The prompt asks the user for a single value.
		/// </summary>
		Single,
		/// <summary>
		/// The prompt asks the user for one or more values.
		/// </summary>
		Multiple,
		/// <summary>
		/// The prompt asks the user to type a value in a text box.
		/// </summary>
		FreeText,
		///<summary>
		/// The prompt asks the user to navigate a hierarchy and to choose values from within it.
		/// </summary>
		Hierarchical,
		///<summary>
		/// The prompt takes its values from a document property; no list of values is loaded for it.
		/// </summary>
		Document,
		/// <summary>Values picked from a list, with a minimum and maximum count set by the user.</summary>
		InValues,
		/// <summary>A single value searched for in a column.</summary>
		InSearchColumn,
		/// <summary>Several values may be picked, but none is required.</summary>
		MultipleValuesAllowedButNotRequired,
		/// <summary>The prompt filters the column's values.</summary>
		Filter,
		/// <summary>The prompt looks values up in the column to choose from.</summary>
		Lookup,
		/// <summary>The prompt passes its value to the query as a parameter.</summary>
		Parameter,
		/// <summary>The prompt filters out the values chosen.</summary>
		ExcludeFilter,
		/// <summary>Values are picked from a list.</summary>
		List,
		/// <summary>A minimum and a maximum bound the values.</summary>
		MinMax,
		/// <summary>Several minimum and maximum pairs bound the values.</summary>
		ListOfMinMax,
		/// <summary>Values are picked from the values that the column holds.</summary>
		ExistingValues,
		/// <summary>The prompt takes the marked rows.</summary>
		Mark,
		/// <summary>The prompt takes the rows that are not marked.</summary>
		Unmark
	}
}
