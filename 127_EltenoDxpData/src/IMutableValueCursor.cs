namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Enumerator with the extra capability to get a mutable data value.
	/// </summary>
	/// <typeparam name="T">The type to get a data value from.</typeparam>
	internal interface IMutableValueCursor<T>
	{
		/// <summary>
		/// Gets the current value, mutable if the value is mutable.
		/// </summary>
		DataValue<T> MutableDataValue { get; }
	}
}
