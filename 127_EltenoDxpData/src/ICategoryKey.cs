namespace Elteno.Dxp.Data
{
	using System.Collections.Generic;

	/// <summary>
	/// An immutable key that identifies the "category" of a row, or more e.g. a group of values in a column.
	/// </summary>
	internal interface ICategoryKey : System.IComparable<ICategoryKey>
	{
		/// <summary>
		/// Gets a value indicating whether the list this key represents is empty.
		/// </summary>
		bool IsEmpty { get; } 

		/// <summary>
		/// Gets the number of elements in the list in this key.
		/// </summary>
		int Length { get; }

		/// <summary>
		/// Gets the elements in the list that this key represents.
		/// </summary>
		IList<object> Parts { get; }

		/// <summary>
		/// Gets the string representation of the key.
		/// </summary>
		/// <returns>The string representation of this key.</returns>
		string ToString();
	}
}
