namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A producer that produces the next object in a data sequences.
	/// </summary>
	[ApiVersion("2.0")]
	public interface IDataValueProducer
	{
		/// <summary>
		/// Produces the next <see cref="DataValue"/> in the data sequences.
		/// </summary>
		/// <returns>The next <see cref="DataValue"/> in the data sequences.</returns>
		[ApiVersion("2.0")]
		DataValue Next();
	}
}
