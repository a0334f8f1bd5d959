namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Gives the values of the named parameters that a document was opened with, to the document
	/// and the data that it loads. A document manager holds one and hands it out as a service.
	/// </summary>
	public abstract class ParameterManager
	{
		/// <summary>
		/// Gets the value of the named parameter as <typeparamref name="T"/>; false where no such
		/// parameter is set.
		/// </summary>
		public abstract bool TryGetParameterValue<T>(string parameterName, out T value);
	}
}
