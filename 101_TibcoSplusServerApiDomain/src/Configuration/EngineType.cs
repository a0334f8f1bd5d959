namespace Tibco.SplusServer.Api.Domain.Configuration
{
	/// <summary>
	/// This enum should stay in sync with the
	/// EngineType enum in the server code.
	/// </summary>
	public enum EngineType
	{
		/// <summary>
		/// Member order sets the underlying values, so new members go at the end.
		/// </summary>
		Splus,
		R,
		SNEXT,
		DALDATRO,
		MATLAB,
		SAS
	}
}
