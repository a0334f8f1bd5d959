namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// An object that can write itself as JSON, e.g. to be passed to a web view.
	/// </summary>
	internal interface IJsonable
	{
		/// <summary>Returns the JSON text of this object.</summary>
		string ToJson();
	}
}
