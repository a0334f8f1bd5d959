namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Transforms a block of values of one type into values of another type.
	/// </summary>
	/// <typeparam name="S">The type of the source values.</typeparam>
	/// <typeparam name="T">The type of the transformed values.</typeparam>
	/// <param name="count">The number of values to transform.</param>
	/// <param name="rowIndexes">The row indexes of the values.</param>
	/// <param name="values">The values to transform.</param>
	/// <param name="transformedValues">The array receiving the transformed values.</param>
	[ApiVersion("2.0")]
	public delegate void DataValueTransform<S, T>(int count, int[] rowIndexes, S[] values, ref T[] transformedValues);
}
