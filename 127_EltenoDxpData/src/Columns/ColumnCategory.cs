namespace Elteno.Dxp.Data.Columns
{
	/// <summary>
	/// Automatic is the default value zero and means the category has not been decided yet.
	/// </summary>
	internal enum ColumnCategory
	{
		/// <summary>
		/// The category is not known.
		/// </summary>
		Automatic,
		/// <summary>
		/// Numeric values (no currency symbols, no decimal/thousands separator or units of measure).
		/// </summary>
		Numbers,
		/// <summary>
		/// Numeric values (includes currency symbols, decimal/thousands separator and/or units of measure).
		/// </summary>
		Currency,
		/// <summary>
		/// Date and/or time values.
		/// </summary>
		Time,
		/// <summary>
		/// Latitude/longitude coordinates.
		/// </summary>
		Location,
		/// <summary>
		/// A discrete string values, such as groups or categories.
		/// </summary>
		Categories,
		/// <summary>
		/// A discrete string values, such as IDs or other identifiers.
		/// </summary>
		Identifiers,
		/// <summary>
		/// Other string values.
		/// </summary>
		Text,
		/// <summary>
		/// Image/Icon values.
		/// </summary>
		Images,
		/// <summary>
		/// Binary values.
		/// </summary>
		Binary
	}
}
