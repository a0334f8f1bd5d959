namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Defines how column calculations should interact with the user in terms of input
	/// that is required, but missing.
	/// </summary>
	[ApiVersion("2.0")]
	public enum DataSourcePromptMode
	{
		/// <summary>
		/// Do not use prompting. If any prompting is needed, report an error. Parameters that are not supplied are set to null.
		/// </summary>
		[ApiVersion("2.0")]
		None,

		/// <summary>
		/// Prompt for required inputs only. Parameters that are not supplied are set to null.
		/// </summary>
		[ApiVersion("2.0")]
		RequiredOnly,

		/// <summary>
		/// Prompt for all inputs, both for required and for ones that are optional.
		/// </summary>
		[ApiVersion("2.0")]
		All
	}
}
