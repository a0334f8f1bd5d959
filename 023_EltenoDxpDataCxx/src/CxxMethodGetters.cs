using System;
using System.Linq;

namespace Elteno.Dxp.Data.Cxx
{
	#region Reader methods
	/// <summary>
	/// Callback to get methods for reading data as needed when running a managed operator in the native code.
	/// </summary>
	/// <typeparam name="TValueType">Data type of the column to read as.</typeparam>
	/// <param name="reader">Native reader we are proceeding to read from.</param>
	/// <returns>A method to call to read a column.</returns>
	internal delegate ReaderMethod<TValueType> ReaderMethodGetter<TValueType>(CxxReader reader);

	/// <summary>
	/// Callback to read a column as needed when runnng a managed operator in the native code.
	/// </summary>
	/// <typeparam name="TValueType">Data type of the column to read as.</typeparam>
	/// <param name="cursor">Cursor position for native reader.</param>
	/// <param name="values">Array of values to read into.</param>
	/// <param name="validFlags">Array of validity flags to read into.</param>
	/// <param name="available">Number of valid elements in above arrays.</param>
	internal delegate void ReaderMethod<TValueType>(ulong cursor, TValueType[] values, bool[] validFlags, ulong available);

	/// <summary>
	/// Callback to get methods for reading data from a native array reader.
	/// </summary>
	/// <typeparam name="TValueType">Data type of the values to read as.</typeparam>
	/// <param name="reader">Native array reader we are proceeding to read from.</param>
	/// <returns>A method to call to read the values.</returns>
	internal delegate ArrayReaderMethod<TValueType> ArrayReaderMethodGetter<TValueType>(CxxArrayReader reader);

	/// <summary>
	/// Callback to read the values of a native array reader.
	/// </summary>
	/// <typeparam name="TValueType">Data type of the values to read as.</typeparam>
	/// <param name="values">Array of values to read into.</param>
	internal delegate void ArrayReaderMethod<TValueType>(TValueType[] values);
	#endregion

	#region Writter methods
	/// <summary>
	///  Callback to get methods for writing data as needed when running a managed operator in the native code.
	/// </summary>
	/// <typeparam name="TValueType">Data type of the column to write.</typeparam>
	/// <param name="writer">Native writer we are proceeding to write to.</param>
	/// <returns>A method to call to write a column.</returns>
	internal delegate WriterMethod<TValueType> WriterMethodGetter<TValueType>(CxxWriter writer);

	/// <summary>
	/// Callback to write a column as needed when runnng a managed operator in the native code.
	/// </summary>
	/// <typeparam name="TValueType">Data type of the column to read write.</typeparam>
	/// <param name="cursor">Cursor position for native writer.</param>
	/// <param name="values">Array of values to write from.</param>
	/// <param name="valid">Array of validity flags to write from.</param>
	/// <param name="available">Number of valid elements in above arrays.</param>
	internal delegate void WriterMethod<TValueType>(ulong cursor, TValueType[] values, bool[] valid, ulong available);
	#endregion

	#region Comparers
	/// <summary>
	/// Callback to comparer functions as needed when running a managed comparer in the native code.
	/// </summary>
	/// <typeparam name="TI">Data type to compare.</typeparam>
	/// <param name="x">First item to compare.</param>
	/// <param name="y">Second item to compare.</param>
	internal delegate int ComparerFunction<in TI>(TI x, TI y);

	/// <summary>
	/// Callback to get methods for performing comparisons as needed when running a managed comparer in the
	/// native code.
	/// </summary>
	/// <typeparam name="TI">Data type of the values to compare.</typeparam>
	/// <param name="comparer">Native comparer we are proceeding to compare with.</param>
	/// <returns>A method to call to perform comparisons on I.</returns>
	internal delegate ComparerFunction<TI> ComparerGetter<in TI>(CxxComparer comparer);
	#endregion
}
