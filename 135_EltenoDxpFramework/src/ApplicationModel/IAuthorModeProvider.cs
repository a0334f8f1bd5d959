namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// A service that tells whether the analysis is being edited (author mode) rather than only
	/// viewed.
	/// </summary>
	internal interface IAuthorModeProvider
	{
		/// <summary>
		/// Gets whether the analysis is in author mode.
		/// </summary>
		bool IsInAuthorMode { get; }
	}
}
