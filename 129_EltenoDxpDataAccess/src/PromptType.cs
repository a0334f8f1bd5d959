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
		MultipleValuesAllowedButNotRequired
	}
}
