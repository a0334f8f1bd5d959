namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Data.Formatters;

	/// <summary>
	/// Interface for converting a value from one data type to another.
	/// </summary>
	internal interface IConverter
	{
		/// <summary>
		/// Converts the incoming value to a string based upon the information in the incoming data formatter.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="fromFormatter">The formatter where the value comes from.</param>
		/// <param name="toFormatter">The formatter where to convert the value to.</param>
		/// <returns>Returns the value converted to the string type.</returns>
		object ConvertValue(object value, IDataFormatter fromFormatter, IDataFormatter toFormatter);

		/// <summary>
		/// Converts the incoming value to a string based upon the information in the incoming data formatter.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="fromFormatter">The formatter where the value comes from.</param>
		/// <param name="toFormatter">The formatter where to convert the value to.</param>
		/// <param name="fromType">The DataType to be converted from.</param>
		/// <param name="toType">The new DataType the value is to be converted to.</param>
		/// <returns>Returns the value converted to the string type.</returns>
		object ConvertValue(object value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);
	}
}
