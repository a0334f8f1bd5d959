namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Selections;

	/// <summary>
	/// A object that can produce iterators over data node properties.
	/// </summary>
	[Internal.ApiVersion("2.0")]
	public interface IDataNodeProducer
	{
		/// <summary>
		/// Produces the next <see cref="DataNode"/> in the data hierarchy.
		/// </summary>
		/// <returns>The next <see cref="DataNode"/> in the data hierarchy.</returns>
		[Internal.ApiVersion("2.0")]
		DataNode Next();
	}
}
