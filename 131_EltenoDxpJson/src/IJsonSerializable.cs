namespace Elteno.Dxp.Json
{
	/// <summary>
	/// An object that writes itself as JSON text.
	/// </summary>
	public interface IJsonSerializable
	{
		/// <summary>
		/// Writes this object as JSON text.
		/// </summary>
		string ToJson();
	}
}
